using System;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Model;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Data for the MethodCalled event. Method and Result are read-only. Target and Parameters can
    /// be replaced by a handler.
    /// </summary>
    public class EntityDataSourceMethodCalledEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDataSourceMethodCalledEventArgs" /> class.
        /// </summary>
        /// <param name="method">The <see cref="MethodDescriptor" /> with which to set the <see cref="Method" /> property.</param>
        public EntityDataSourceMethodCalledEventArgs(MethodDescriptor method, object target, object[] parameters, object result)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            Method = method;
            Target = target;
            Parameters = parameters;
            Result = result;
        }

        public MethodDescriptor Method
        {
            get;
            private set;
        }

        public object Target
        {
            get;
            set;
        }

        /// <summary>
        /// The array is stored as passed, not copied, so changing its elements affects whoever else
        /// holds the array.
        /// </summary>
        public object[] Parameters
        {
            get;
            set;
        }

        public object Result
        {
            get;
            private set;
        }
    }
}
