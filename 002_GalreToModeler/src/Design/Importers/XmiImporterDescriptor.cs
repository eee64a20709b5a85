using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;
using System.IO;

namespace GalreTo.Modeler.Design.Importers
{
    /// <summary>
    /// Defines a designer class for an XMI importer.
    /// </summary>
    public class XmiImporterDescriptor : DatabaseImporterDescriptor
    {
        /// <summary>
        /// Gets or sets the path to the model.
        /// </summary>
        [DisplayName("Model Path"),
        Description("Defines the path to the model file to be imported."),
        Editor(typeof(XmiFilePathEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public override string ConnectionString
        {
            // The path is stored in the inherited ConnectionString, so everything that reads
            // ConnectionString gets the model path; only the grid label, description and editor
            // change.
            get
            {
                return base.ConnectionString;
            }
            set
            {
                base.ConnectionString = value;
            }
        }

        /// <summary>
        /// Not used.
        /// </summary>
        [Browsable(false)]
        public override bool AddProducerToProject
        {
            // Hidden from the property grid; the value is still stored and serialized through the
            // base property.
            get
            {
                return base.AddProducerToProject;
            }
            set
            {
                base.AddProducerToProject = value;
            }
        }

        /// <summary>
        /// Validates <see cref="XmiImporterDescriptor"/> instance.
        /// </summary>
        /// <param name="errors">List of errors.</param>
        /// <param name="memberName">A specific member to validate</param>
        protected override void Validate(IList<string> errors, string memberName)
        {
            // The base Validate is not called here, so only the model path is checked for this
            // descriptor.
            if ((memberName == null || memberName == "ConnectionString"))
            {
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    // Reports "ModelPath" rather than "ConnectionString", so the message matches
                    // the "Model Path" name the grid shows.
                    errors.Add(Resources.SR.GetString("nullValue", "ModelPath"));
                }
            }
        }
    }
}
