using System;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Model;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Provides data for handling cancelable method calls.
    /// </summary>
    public class EntityDataSourceMethodCallingEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDataSourceMethodCallingEventArgs" /> class.
        /// </summary>
        /// <param name="method">The <see cref="MethodDescriptor" /> with which to set the <see cref="Method" /> property.</param>
        public EntityDataSourceMethodCallingEventArgs(MethodDescriptor method, object target, object[] parameters)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            Method = method;
            Target = target;
            Parameters = parameters;
        }

        public MethodDescriptor Method
        {
            get;
            private set;
        }

        /// <summary>
        /// Target and Parameters have public setters, so a handler can change them before the
        /// method is called, or set Cancel to skip the call.
        /// </summary>
        public object Target
        {
            get;
            set;
        }

        public object[] Parameters
        {
            get;
            set;
        }
    }
}
