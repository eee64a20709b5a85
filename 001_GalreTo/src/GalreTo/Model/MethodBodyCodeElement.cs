/*
 * Pairs a Method with its Body and uses the body's display name as its own.
 */
using GalreTo.Model.Code;
using SytaRa.License;
namespace GalreTo.Model
{
    internal class MethodBodyCodeElement : CodeElement
    {
        private Body _body;
        private Method _method;

        internal MethodBodyCodeElement(Method method, Body body)
        {
            Method = method;
            Body = body;
        }

        public Body Body
        {
            get
            {
                return _body;
            }
            private set
            {
                _body = value;
            }
        }

        public Method Method
        {
            get
            {
                return _method;
            }
            private set
            {
                _method = value;
            }
        }

        /// <summary>
        /// Method plays no part in this text. Body must be non-null, because it is dereferenced
        /// without a check.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return Body.DisplayName;
            }
        }
    }
}
