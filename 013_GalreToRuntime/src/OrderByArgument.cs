using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GalreTo.Runtime
{
    ///<seealso cref="FilterArgument"/>
    ///<seealso cref="FilterArgumentCollection"/>
    ///<seealso cref="OrderByArgumentCollection"/>
    ///<seealso cref="OrderByArgument"/>
    ///<seealso cref="ListSortDirection"/>
    [Serializable]
    [DataContract]
    public class OrderByArgument : IKeyable, ICloneable
    {
        private string _name;
        private ListSortDirection _direction;
        private string _key;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderByArgument"/> class.
        /// </summary>
        public OrderByArgument()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderByArgument"/> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <remarks>
        /// 'Name {ASC|DESC}'
        /// </remarks>
        public OrderByArgument(string expression)
        {
            if (expression == null)
            {
                // A null expression leaves Name and Key null.
                return;
            }

            // Anything of four characters or fewer is taken as a bare name, because a name plus "
            // asc" needs at least five.
            if (expression.Length > 4)
            {
                // " desc" is searched before " asc", and i must be above zero so that the name is
                // never empty. Text after the marker is dropped, so "Name DESC" gives Name,
                // Descending.
                int i = expression.IndexOf(" desc", StringComparison.CurrentCultureIgnoreCase);
                if (i > 0)
                {
                    _direction = ListSortDirection.Descending;
                    _name = expression.Substring(0, i);
                }
                else
                {
                    i = expression.IndexOf(" asc", StringComparison.CurrentCultureIgnoreCase);
                    if (i > 0)
                    {
                        _direction = ListSortDirection.Ascending;
                        _name = expression.Substring(0, i);
                    }
                    else
                    {
                        // Without a marker, the direction stays at its default, Ascending.
                        _name = expression;
                    }
                }
            }
            else
            {
                _name = expression;
            }

            SetKey();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderByArgument"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="direction">The direction.</param>
        public OrderByArgument(string name, ListSortDirection direction)
        {
            _name = name;
            _direction = direction;

            SetKey();
        }

        private void SetKey()
        {
            // The key is the name, a NUL, then the direction's name, for example
            // "Name\0Descending".
            _key = _name + '\0' + _direction;
        }

        [XmlIgnore]
        public string Key
        {
            get { return _key; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // Every setter rebuilds Key. DataContract deserialization also goes through these
                // setters, which restores Key after loading.
                _name = value;
                SetKey();
            }
        }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>The direction.</value>
        [DataMember]
        public ListSortDirection Direction
        {
            get { return _direction; }
            set
            {
                _direction = value;
                SetKey();
            }
        }

        public OrderByArgument Clone()
        {
            OrderByArgument argument = new OrderByArgument();

            argument._name = _name;
            argument._direction = _direction;
            // The key is copied, not recomputed. It already matches the copied name and direction.
            argument._key = _key;

            return argument;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
