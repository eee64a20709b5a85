/*
 * Represents an object name made of an optional owner and a required name, with equality, hashing
 * and ordering that all treat a null or empty owner as no owner. Owners match without regard to
 * case, while names must match exactly.
 */
using System;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    public class PivotRunnerSchema : IComparable, IComparable<PivotRunnerSchema>, IEquatable<PivotRunnerSchema>
    {
        /// <summary>
        /// Only the name is checked here, so the owner may be null or empty, meaning no owner.
        /// </summary>
        public PivotRunnerSchema(string owner, string name)
        {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            
            Name = name;
            Owner = owner;
        }

        public virtual string Owner { get; protected set;}
        public virtual string Name  { get; protected set;}
        
        public override int GetHashCode() {
            if (string.IsNullOrEmpty(Owner)) {
                return Name.GetHashCode();
            }
            // Hashing the owner with OrdinalIgnoreCase keeps the hash the same for owners that
            // Equals treats as equal, such as "dbo" and "DBO".
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Owner) ^ Name.GetHashCode();
        }

        public override bool Equals(object obj) {
            return Equals(obj as PivotRunnerSchema);
        }

        public override string ToString() {
            return "[" + PivotRunner.NormalizeSchema(Owner) + "].[" + Name + "]";
        }
        
        int IComparable.CompareTo(object obj) {
            return CompareTo(obj as PivotRunnerSchema);
        }

        public virtual int CompareTo(PivotRunnerSchema other) {
            // An object without an owner sorts after any object that has one, so ("dbo","B") comes
            // before (null,"A").
            if (string.IsNullOrEmpty(Owner)) {
                if (!string.IsNullOrEmpty(other.Owner)) {
                    return 1;
                }
            } else {
                if (string.IsNullOrEmpty(other.Owner)) {
                    return -1;
                }
                // Owners are ordered with the string's default comparison, and names are compared
                // the same way below.
                int ownerOrder = Owner.CompareTo(other.Owner);
                if (ownerOrder != 0) {
                    return ownerOrder;
                }
            }

            return Name.CompareTo(other.Name);
        }
        
        public virtual bool Equals(PivotRunnerSchema other) {
            if (other == null) {
                return false;
            }
            if (string.IsNullOrEmpty(Owner)) {
                if (!string.IsNullOrEmpty(other.Owner)) {
                    return false;
                }
            } else {
                if (string.IsNullOrEmpty(other.Owner) || string.Compare(Owner, other.Owner, StringComparison.OrdinalIgnoreCase) != 0){
                    return false;
                }
            }

            // The name must match exactly, including case.
            return Name.Equals(other.Name);
        }
    }
}
