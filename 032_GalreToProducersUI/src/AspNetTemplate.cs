namespace GalreTo.Producers.UI
{
    using System;
    using GalreTo.Model;

    /// <summary>
    /// Base class of the templates the ASP.NET producer runs.
    /// </summary>
    public class AspNetTemplate : BaseTemplate
    {
        /// <summary>
        /// Gets the ASP.NET producer running the template.
        /// </summary>
        protected internal AspNetProducer AspNetProducer
        {
            get
            {
                return this.Producer as AspNetProducer;
            }
        }

        /// <summary>
        /// Creates the grid column of a view property.
        /// </summary>
        /// <param name="property">The view property.</param>
        /// <returns>The column.</returns>
        public JqGridColumn NewJqGridColumn(ViewProperty property)
        {
            if (this.AspNetProducer == null)
            {
                throw new InvalidOperationException();
            }
            return this.AspNetProducer.NewJqGridColumn(this, property);
        }
    }
}
