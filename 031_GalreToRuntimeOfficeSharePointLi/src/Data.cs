using System;
using System.Collections.Generic;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// The rows of a list seen through one of its views, written as an rs:data element.
    /// </summary>
    public class Data
    {
        private readonly List<Row> _rows = new List<Row>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Data"/> class.
        /// </summary>
        public Data(List list, View view)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            List = list;
            View = view;
        }

        public List List { get; private set; }

        public View View { get; private set; }

        public IList<Row> Rows
        {
            get
            {
                return _rows;
            }
        }

        /// <summary>
        /// Gets or sets whether the Attachments field is written.
        /// </summary>
        public bool IncludeAttachmentUrls { get; set; }
    }
}
