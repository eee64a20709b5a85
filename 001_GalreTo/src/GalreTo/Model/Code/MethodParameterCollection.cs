namespace GalreTo.Model.Code
{
    using System;

    using GalreTo.Model;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Diagnostics;
    using GalreTo.Runtime.Utilities;

    using System.Data;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Remoting;

    /// <summary>
    /// Represents the collection of method parameters.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class MethodParameterCollection : ChildNodeCollection<MethodParameter>
    {
        /// <summary>
        /// Gets the number of parameters that are not the return value.
        /// </summary>
        internal int CountWithoutReturnValue
        {
            get
            {
                int count = 0;
                foreach (MethodParameter parameter in this)
                {
                    if (parameter.Direction != System.Data.ParameterDirection.ReturnValue)
                        count++;
                }
                return count;
            }
        }

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodParameterCollection"/> class.
        /// </summary>
        /// <param name="method">The parent method.</param>
        internal MethodParameterCollection(Method method)
            : base(method)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodParameterCollection"/> class.
        /// </summary>
        /// <param name="entity">The parent entity.</param>
        internal MethodParameterCollection(Entity entity)
            : base(entity)
        {
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// Creates and returns an empty collection of the same type with the same settings.
        /// </summary>
        /// <returns>A <see cref="SortableBindingCollection{MethodParameter, String}"/> class.</returns>
        protected override SortableBindingCollection<MethodParameter, string> CloneEmptyCollection()
        {
            // The cast picks the Method constructor overload, since a bare null would be ambiguous
            // between the Method and Entity constructors.
            return new MethodParameterCollection((Method)null);
        }

        /// <summary>
        /// Gets the number of non return method parameters.
        /// </summary>
        /// <value>The number of non return method parameters.</value>
        internal int NonReturnCount
        {
            get
            {
                // Return-value parameters are skipped, so a method with two inputs and one return
                // parameter gives 2.
                int count = 0;

                foreach (MethodParameter p in this)
                {
                    if (p.Direction != ParameterDirection.ReturnValue)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        #endregion

        #region Protected/Internal Method(s)

        /// <summary>
        /// Clears the items.
        /// </summary>
        protected override void ClearItems()
        {
            // Each parameter goes through Remove so that its Method link is cleared and the
            // signature key is updated; the snapshot from ToArray keeps the loop from enumerating
            // a collection it is changing.
            foreach (MethodParameter parameter in ToArray())
            {
                Remove(parameter);
            }
            base.ClearItems();
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">Index in collection where item should be inserted.</param>
        /// <param name="parameter">The method parameter.</param>
        protected override void InsertItem(int index, MethodParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            Method method = this.Parent as Method;

            // A duplicate name is reported through Project.Throw and the item is not inserted; the
            // message names the entity, the method, or neither, depending on the parent.
            if (this[parameter.Name] != null)
            {
                Entity entity = this.Parent as Entity;

                if (entity != null)
                {
                    Project.Throw(parameter.Project, new CodeFluentException(Parent, MessageFormatter.Format(MessageResources.EntityParameterAlreadyExist, parameter.Name, entity.ClrFullTypeName)));
                }
                else
                {
                    method = this.Parent as Method;

                    if (method != null)
                    {
                        Project.Throw(parameter.Project, new CodeFluentException(Parent, MessageFormatter.Format(MessageResources.MethodParameterAlreadyExist, parameter.Name, method.Name)));
                    }
                    else
                    {
                        Project.Throw(parameter.Project, new CodeFluentException(Parent, MessageFormatter.Format(MessageResources.MethodParameterAlreadyExist2, parameter.Name)));
                    }
                }

                return;
            }

            // The signature key is read before the insert, so InternalKeyChange receives the old
            // key and can re-key the method under the new one.
            string signature = null;

            if (method != null)
            {
                signature = method.SignatureKey;
            }

            base.InsertItem(index, parameter);

            if (method != null)
            {
                // An existing Method link on the parameter is left as it is; only unowned
                // parameters are bound to this method.
                if (parameter.Method == null)
                {
                    parameter.Method = method;
                }
            }

            if (method != null)
            {
                method.ResetKey(signature);
            }
        }

        /// <summary>
        /// Removes the specified parameter.
        /// </summary>
        /// <param name="parameter">The method parameter to remove.</param>
        public override void Remove(MethodParameter parameter)
        {
            // As in InsertItem, the old signature is captured before the change so the method can
            // be re-keyed afterwards.
            string signature = null;
            Method method = this.Parent as Method;

            if (method != null)
            {
                signature = method.SignatureKey;
            }

            base.Remove(parameter);

            if (method != null)
            {
                // The parameter is detached only when the parent is a Method; for an entity parent
                // its Method link is left unchanged.
                parameter.Method = null;
                method.ResetKey(signature);
            }
        }

        #endregion
    }
}
