/*
 * Text box bound to one ConnectionStringObject in both directions. It shows the object's masked
 * string and refreshes it on PropertyChanged. Typed text is parsed back through Reset when Enter
 * is released or focus leaves. Empty text is never parsed, so clearing the box leaves the object
 * unchanged.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace GalreTo.Runtime.Database.Design
{
    public class ConnectionStringTextBox : TextBox
    {
        private ConnectionStringObject _connectionStringObject;

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (ConnectionStringObject != null)
            {
                if (!string.IsNullOrEmpty(Text))
                {
                    if (e.KeyCode == Keys.Return)
                    {
                        // Only Return triggers parsing; other keys just edit the text.
                        ConnectionStringObject.Reset(Text);
                    }
                }
            }

            base.OnKeyUp(e);
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            if (ConnectionStringObject != null)
            {
                if (!string.IsNullOrEmpty(Text))
                {
                    ConnectionStringObject.Reset(Text);
                }
            }

            base.OnLostFocus(e);
        }

        public ConnectionStringObject ConnectionStringObject
        {
            get { return _connectionStringObject; }
            set
            {
                // The same reference returns early, so the handler is not attached twice and the
                // text is not rewritten.
                if (_connectionStringObject == value)
                {
                    return;
                }

                if (_connectionStringObject != null)
                {
                    _connectionStringObject.PropertyChanged -= OnConnectionStringObjectPropertyChanged;
                }

                _connectionStringObject = value;

                if (_connectionStringObject != null)
                {
                    // Shows the masked form; a null object clears the box instead.
                    Text = _connectionStringObject.ToString();
                    _connectionStringObject.PropertyChanged += OnConnectionStringObjectPropertyChanged;
                }
                else
                {
                    Text = string.Empty;
                }
            }
        }

        protected virtual void OnConnectionStringObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Text = _connectionStringObject.ToString();
        }
    }
}
