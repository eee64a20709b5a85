/*
 * Serializable record of one form's window state and bounds, stored under a key together with the
 * form's type name. XmlSerializer writes each public property as an XML attribute and needs the
 * public parameterless constructor.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
    public class FormSetting
    {
        private string _key;
        private string _formTypeName;
        private FormWindowState _windowState;
        private int _left;
        private int _top;
        private int _width;
        private int _height;

        public FormSetting()
        {
        }

        [XmlAttribute]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [XmlAttribute]
        public string FormTypeName
        {
            get { return _formTypeName; }
            set { _formTypeName = value; }
        }

        [XmlAttribute]
        public FormWindowState WindowState
        {
            get { return _windowState; }
            set { _windowState = value; }
        }

        [XmlAttribute]
        public int Left
        {
            get { return _left; }
            set { _left = value; }
        }

        [XmlAttribute]
        public int Top
        {
            get { return _top; }
            set { _top = value; }
        }

        [XmlAttribute]
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        [XmlAttribute]
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Key passed through ConvertUtilities.Nullify. Because this property is internal,
        /// XmlSerializer, which writes only public members, leaves it out.
        /// </summary>
        internal string EffectiveKey
        {
            get
            {
                return ConvertUtilities.Nullify(Key, true);
            }
        }
    }
}
