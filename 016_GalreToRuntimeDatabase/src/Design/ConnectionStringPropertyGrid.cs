/*
 * Property grid that follows one ConnectionStringObject and redraws whenever that object raises
 * PropertyChanged, by assigning SelectedObject again.
 */
using System.ComponentModel;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.Database.Design
{
    public class ConnectionStringPropertyGrid : DesignPropertyGrid
    {
        private ConnectionStringObject _connectionStringObject;

        public ConnectionStringObject SelectedConnectionStringObject
        {
            get { return _connectionStringObject; }
            set
            {
                // The same reference returns early so the handler is not attached twice.
                if (_connectionStringObject == value)
                {
                    return;
                }

                if (_connectionStringObject != null)
                {
                    // Detaches from the old object so its later changes no longer refresh this
                    // grid.
                    _connectionStringObject.PropertyChanged -= OnPropertyChanged;
                }

                _connectionStringObject = value;
                SelectedObject = _connectionStringObject;

                if (_connectionStringObject != null)
                {
                    _connectionStringObject.PropertyChanged += OnPropertyChanged;
                }
            }
        }
 
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
             SelectedObject = _connectionStringObject;
        }
    }
}
