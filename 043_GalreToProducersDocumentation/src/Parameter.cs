#pragma warning disable IDE1006

using System;
using System.CodeDom;

namespace GalreTo.Producers.Documentation
{
    using GalreTo.Model;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Producers.Documentation.Resources;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides access to parameters' informations and helps you build methods' signatures.
    /// </summary>
    [ComVisible(true)]
    public class Parameter
    {
        #region Private Members

        private readonly CodeParameterDeclarationExpressionCollection _codeParameters;
        /// <summary>
        /// Exactly one of these two fields is set: the collection for the public constructor, a
        /// single parameter for the indexer.
        /// </summary>
        readonly CodeParameterDeclarationExpression _codeParameter;
        private readonly DocumentationProducer _producer;

        private ExtendedName _name;
        private ExtendedName _typeName;
        /// <summary>
        /// Starts at -1. In collection mode Current must be set before Name or TypeName is read, or
        /// the lookup at -1 throws.
        /// </summary>
        private int _current = -1;

        #endregion

        internal Parameter(DocumentationProducer producer, CodeParameterDeclarationExpressionCollection codeParameters)
        {
            this._codeParameters = codeParameters;
            this._producer = producer;
        }

        private Parameter(DocumentationProducer producer, CodeParameterDeclarationExpression codeParameter)
        {
            this._codeParameter = codeParameter;
            this._producer = producer;
        }

        /// <summary>
        /// Gets the number of parameters in the combining method.
        /// </summary>
        public int Count
        {
            get
            {
                if (_codeParameters != null)
                {
                    return _codeParameters.Count;
                }

                if (_codeParameter != null)
                {
                    return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the current parameter.
        /// </summary>
        public int Current
        {
            get
            {
                return _current;
            }
            set
            {
                // The cached names are cleared only when the index really changes, so setting the
                // same value again keeps them.
                if (value == _current)
                {
                    return;
                }

                _current = value;
                _name = null;
                _typeName = null;
            }
        }

        /// <summary>
        /// Gets the current parameter name in an extended form.
        /// </summary>
        public ExtendedName Name
        {
            get
            {
                if (_name == null)
                {
                    // A single-parameter instance ignores Current and always describes its own
                    // parameter.
                    _name = new ExtendedName(_producer, (_codeParameter ?? _codeParameters[Current]).Name);
                }
                return _name;
            }
        }

        /// <summary>
        /// Gets the current parameter type name in an extended form.
        /// </summary>
        public ExtendedName TypeName
        {
            get
            {
                if (_typeName == null)
                {
                    // Only the base type name is used, so generic arguments and array ranks do not
                    // appear in the text.
                    _typeName = new ExtendedName(_producer, (_codeParameter ?? _codeParameters[Current]).Type.BaseType);
                }
                return _typeName;
            }
        }

        /// <summary>
        /// Gets the parameter at the specified index.
        /// </summary>
        public Parameter this[int index]
        {
            get
            {
                // The new instance wraps only the parameter at that index; its indexer would fail
                // because it has no collection.
                return new Parameter(_producer, _codeParameters[index]);
            }
        }
    }
}
