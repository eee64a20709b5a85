using System;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Provides data about the data source loaded for an <see cref="EntityDataSourceControl"/>.
    /// </summary>
    public class LoadDataSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves DataSource null for a handler to assign.
        /// </summary>
        public LoadDataSourceEventArgs() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="LoadDataSourceEventArgs"/> class.
        /// </summary>
        /// <param name="dataSource">An object that an EntityDataSourceControl 
        /// can use to perform data operations</param>
        public LoadDataSourceEventArgs(object dataSource)
        {
            DataSource = dataSource;
        }

        /// <summary>
        /// Gets or sets the DataSource object that an 
        /// <see cref="EntityDataSourceControl"/> uses to perform data 
        /// operations.
        /// </summary>
        public object DataSource { get; set; }
    }
}
