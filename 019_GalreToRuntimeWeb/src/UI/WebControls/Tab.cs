using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Defines one tab of a <see cref="TabStrip"/>: a header and the content built from its item template.
    /// </summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class Tab : Control, INamingContainer
    {
        internal TabStrip _tabStrip;
        internal TableCell _tabsCell;
        internal TableRow _contentRow;

        /// <summary>
        /// Gets or sets the text of the tab's header.
        /// </summary>
        [DefaultValue("")]
        public virtual string HeaderText { get; set; }

        /// <summary>
        /// Gets or sets the width of the tab's header; empty means the strip's default width.
        /// </summary>
        [DefaultValue(typeof(Unit), "")]
        public virtual Unit HeaderWidth { get; set; }

        /// <summary>
        /// Gets or sets the URL of the image shown in the tab's header.
        /// </summary>
        [DefaultValue("")]
        public virtual string ImageUrl { get; set; }

        /// <summary>
        /// Gets the strip that holds this tab, once the strip has laid it out.
        /// </summary>
        [Browsable(false)]
        public TabStrip TabStrip
        {
            get
            {
                return _tabStrip;
            }
        }

        /// <summary>
        /// Gets or sets the template of the tab's content.
        /// </summary>
        [Browsable(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(Tab), BindingDirection.TwoWay)]
        public virtual ITemplate ItemTemplate { get; set; }

        /// <summary>
        /// Gets the child controls, built from the item template on first use.
        /// </summary>
        public override ControlCollection Controls
        {
            get
            {
                EnsureChildControls();
                return base.Controls;
            }
        }

        /// <summary>
        /// Builds the content from the item template.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.Controls.Clear();
            if (ItemTemplate != null)
            {
                ItemTemplate.InstantiateIn(this);
            }
        }
    }
}
