/*
 * Holds a free-text comment inside a procedure. The constructors require non-null text, but the
 * text may be empty. GetDisplayName gives an indented line with the text between two
 * handler-supplied strings. Trace writes a COMMENT line with the text in quotes. CopyTo and
 * CreateNew follow the same target and empty-instance pattern as the other statements.
 */
namespace GalreTo.Model.Persistence
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Reflection;
    using GalreTo.Model.Common.Design;

    /// <summary>
    /// Represent a comment in a procedure (e.g: /* my comment */).
    /// </summary>
    public class ProcedureCommentStatement : ProcedureStatement
    {
        #region Fields

        /// <summary>
        /// Comment body. The constructors reject null, but the property setter accepts any value.
        /// </summary>
        private string _text;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent (cannot be null).</param>
        /// <param name="text">The comment text.</param>
        public ProcedureCommentStatement(ProcedureStatement parent, string text) : base(parent)
        {
            // A null text is rejected at construction, while an empty string is allowed.
            if (null == text)
            {
                throw new ArgumentNullException("text");
            }

            this.Text = text;
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view">The view (cannot be null).</param>
        /// <param name="text">The comment text.</param>
        public ProcedureCommentStatement(View view, string text)
            : base(view)
        {
            if (null == text)
            {
                throw new ArgumentNullException("text");
            }

            this.Text = text;
        }


        #endregion

        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (null == parent)
            {
                throw new ArgumentNullException("parent");
            }

            // A new comment starts with empty text, which passes the constructor's null check.
            return new ProcedureCommentStatement(parent, string.Empty);
        }

        public override ProcedureStatement CreateNew(View view)
        {
            if (null == view)
            {
                throw new ArgumentNullException("view");
            }

            return new ProcedureCommentStatement(view, string.Empty);
        }

        /// <summary>
        /// Copies into the statement passed as parent. That statement is cast to
        /// ProcedureCommentStatement, so any other type throws InvalidCastException.
        /// </summary>
        public override void CopyTo(ProcedureStatement parent, bool deep)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }

            base.CopyTo(parent, deep);

            ProcedureCommentStatement next = (ProcedureCommentStatement)parent;
            // Only the text is copied here; all other state is left to base.CopyTo.
            next.Text = this.Text;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the comment text.
        /// </summary>
        /// <value><see cref="string"/> value.</value>
        [Category("Persistence")]
        [DisplayName("Text")]
        [ModelLevel(ModelLevel.EditOnly)]
        public string Text
        {
            get { return this._text; }
            set { this._text = value; }
        }

        #endregion

        public override string GetDisplayName(int indent)
        {
            // Repeats a handler-supplied character indent times, then appends the text between two
            // handler-supplied strings and ends with a newline. An indent of 0 gives no padding,
            // and a negative indent makes the string constructor throw
            // ArgumentOutOfRangeException.
            string res = new string((char)global::SytaRa.License.Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent) + global::SytaRa.License.Handler.GetValue<string>(1221, Assembly.GetExecutingAssembly()) + this.Text + global::SytaRa.License.Handler.GetValue<string>(1560, Assembly.GetExecutingAssembly()) + Environment.NewLine;
            return res;
        }

        public override void Trace(System.CodeDom.Compiler.IndentedTextWriter writer)
        {
            // The text is placed between single quotes as it is. For text abc the line is COMMENT
            // 'abc'.
            writer.WriteLine("COMMENT '" + this.Text + "'");
        }
    }
}
