/*
 * Wraps a model Method for UI generation and links it to the code the CodeDom producer generated
 * for it. Several members repeat one lookup: the set class of the method's entity is searched
 * first, for a paged variant and then for the plain method, and the entity class second.
 * GetCodeMethod returns what that search finds, GetMethodOptions turns it into flags and
 * GetPagedName into a name. Other members report parameters, return type kind and display text,
 * and instances sort by display name.
 */
using System;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.UI;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Utilities;
using System.CodeDom;
using GalreTo.Runtime.Model;

namespace GalreTo.Producers.UI
{
    public class VisibleMethod : IComparable, IComparable<VisibleMethod>, INamedObject, IDisplayNamedObject
    {
        public VisibleMethod(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            this.Method = method;
        }

        public Method Method
        {
            get;
            private set;
        }

        /// <summary>
        /// Throws CodeFluentUIProducerException rather than returning null when the method has no
        /// default form.
        /// </summary>
        public Form DefaultForm
        {
            get
            {
                if (this.Method.DefaultForm == null)
                {
                    throw new CodeFluentUIProducerException(Resources.SR.GetString("noDefaultForm", this.Method.Name, this.Method.Entity.ClrFullTypeName));
                }
                return this.Method.DefaultForm;
            }
        }

        public string ReturnTypeName
        {
            get
            {
                return this.Method.ReturnTypeName;
            }
        }

        public MethodParameterCollection Parameters
        {
            get
            {
                return this.Method.Parameters;
            }
        }

        /// <summary>
        /// True for lightweight list or entity returns, or when the return type name names a set or
        /// an entity of the project; an empty return type name gives false.
        /// </summary>
        public bool ReturnsEntityOrCollection 
        {
            get
            {
                if (String.IsNullOrEmpty(this.Method.ReturnTypeName))
                {
                    return false;
                }

                if (this.Method.ReturnsLightWeightList || (this.Method.ReturnsLightWeightEntity != null))
                {
                    return true;
                }

                if (this.Method.Project.Sets[this.Method.ReturnTypeName] != null)
                {
                    return true;
                }

                return this.Method.Project.Entities[this.Method.ReturnTypeName] != null;
            }
        }

        /// <summary>
        /// Depends only on the parameter count; a method with zero parameters needs no form.
        /// </summary>
        public bool NeedsForm
        {
            get
            {
                return this.Method.Parameters.Count > 0;
            }
        }

        public virtual string Id
        {
            get
            {
                return this.Method.UniqueReadableName;
            }
        }

        /// <summary>
        /// Search order: paged method on the set class, plain method on the set class, paged method
        /// on the entity class, then plain method on the entity class. type is null when the method
        /// has no entity or no entity class is found. If the entity class exists but holds no
        /// match, type is that class while the result is null, so callers should test the result
        /// rather than type.
        /// </summary>
        public CodeMemberMethod GetCodeMethod(CodeDomProducer producer, out CodeTypeDeclaration type)
        {
            if (this.Method.Entity == null)
            {
                type = null;
                return null;
            }

            CodeMemberMethod method;
            if (this.Method.Entity.Set != null)
            {
                CodeTypeDeclaration setType = producer.GetType(this.Method.Entity.Set);
                if (setType != null)
                {
                    CodeMemberMethod setMethod = UserData.GetPageMethod(setType, this.Method);
                    if (setMethod != null)
                    {
                        type = setType;
                        return setMethod;
                    }

                    method = UserData.GetMethod(setType, this.Method);
                    if (method != null)
                    {
                        type = setType;
                        return method;
                    }
                }
            }

            type = producer.GetType(this.Method.Entity);
            if (type != null)
            {
                CodeMemberMethod method2 = UserData.GetPageMethod(type, this.Method);
                if (method2 != null)
                {
                    return method2;
                }

                method = UserData.GetMethod(type, this.Method);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// Flags accumulate: ReturnsSet when the return type names a set, Paged when the set class
        /// has a page method, and IsFactory when the matching method on the set or entity class is
        /// static. With a null producer, only ReturnsSet can be set.
        /// </summary>
        public MethodDescriptorOptions GetMethodOptions(CodeDomProducer producer)
        {
            MethodDescriptorOptions options = MethodDescriptorOptions.None;
            if ((this.Method.ReturnTypeName != null) && (this.Method.Project.Sets[this.Method.ReturnTypeName] != null))
            {
                options |= MethodDescriptorOptions.ReturnsSet;
            }

            if (producer != null)
            {
                if (this.Method.Entity != null)
                {
                    if (this.Method.Entity.Set != null)
                    {
                        CodeTypeDeclaration setType = producer.GetType(this.Method.Entity.Set);
                        if (setType != null)
                        {
                            CodeMemberMethod setMethod = UserData.GetPageMethod(setType, this.Method);
                            if (setMethod != null)
                            {
                                options |= MethodDescriptorOptions.Paged;
                            }

                            CodeMemberMethod method = UserData.GetMethod(setType, this.Method);
                            if ((method != null) && CodeDomUtilities.IsStatic(method.Attributes))
                            {
                                options |= MethodDescriptorOptions.IsFactory;
                            }
                        }
                    }

                    // Checked even when the set class already set IsFactory; OR-ing the flag a
                    // second time changes nothing.
                    CodeTypeDeclaration entityType = producer.GetType(this.Method.Entity);
                    if (entityType != null)
                    {
                        CodeMemberMethod method = UserData.GetMethod(entityType, this.Method);
                        if ((method != null) && CodeDomUtilities.IsStatic(method.Attributes))
                        {
                            options |= MethodDescriptorOptions.IsFactory;
                        }
                    }
                }
            }
            return options;
        }

        /// <summary>
        /// Falls back to Name when the producer, entity, set, set class or page method is missing;
        /// otherwise returns the generated page method's name.
        /// </summary>
        public virtual string GetPagedName(CodeDomProducer producer)
        {
            if ((producer == null) || (this.Method.Entity == null) || (this.Method.Entity.Set == null))
            {
                return this.Name;
            }

            CodeTypeDeclaration setType = producer.GetType(this.Method.Entity.Set);
            if (setType == null)
            {
                return this.Name;
            }

            CodeMemberMethod setMethod = UserData.GetPageMethod(setType, this.Method);
            if (setMethod == null)
            {
                return this.Name;
            }
            return setMethod.Name;
        }

        public virtual string Name
        {
            get
            {
                return this.Method.Name;
            }
        }

        public virtual string DisplayName
        {
            get
            {
                // Uses the default Decamelize options, unlike the explicit set in VisibleForm.
                return this.Method.Name.Decamelize();
            }
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as VisibleMethod);
        }

        /// <summary>
        /// Compares display names with culture-sensitive comparison; a non-VisibleMethod argument
        /// passed through IComparable arrives as null and throws.
        /// </summary>
        public virtual int CompareTo(VisibleMethod other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            return this.DisplayName.CompareTo(other.DisplayName);
        }
    }
}
