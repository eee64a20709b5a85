using System;
using System.Collections;
using System.CodeDom;
using GalreTo.Model.Code;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Comparer for <see cref="CodeMemberMethod"/> objects that use <see cref="GalreTo.Model.Code.Method"/> as <see cref="UserData"/>.
    /// </summary>
    public class UserDataComparer : IComparer
    {
        #region IComparer Membres

        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first method to compare.</param>
        /// <param name="y">The second method to compare.</param>
        /// <returns>Value Condition Less than zero <i>x</i> is less than <i>y</i>. Zero <i>x</i> equals <i>y</i>. Greater than zero <i>x</i> is greater than <i>y</i>. </returns>
        public int Compare(object x, object y)
        {
            // Ordering follows the model's ModelIndex of each method, so generated methods keep
            // their declaration order in the model rather than name order.
            CodeMemberMethod method0 = x as CodeMemberMethod;

            // Anything that is not a CodeMemberMethod, including null, is rejected with
            // ArgumentException instead of sorting as smaller or larger.
            if (method0 == null)
            {
                throw new ArgumentException();
            }

            CodeMemberMethod method1 = y as CodeMemberMethod;

            if (method1 == null)
            {
                throw new ArgumentException();
            }

            // Both methods must carry a Method in their UserData; the ModelIndex comparison reads
            // it directly.
            Method m0 = UserData.GetMethod(method0);
            Method m1 = UserData.GetMethod(method1);

            return (m0.ModelIndex).CompareTo(m1.ModelIndex);
        }

        #endregion
    }
}
