/*
 * Toggles a selector for the model tree-view list on and off, showing the on state with a
 * highlighted background and an inset group-box frame, and a tooltip with the selector's
 * description and XPath expression. Layout and each state change rebuild the tooltip. A click
 * first raises Filter with a cancellable SettingChangingEventArgs carrying the XPath expression,
 * and flips IsOn only if no handler cancels.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Configuration;

namespace GalreTo.Modeler.Design
{
    internal class ModelTreeViewListSelectorButton : Button
    {
        private bool _isOn = false;
        private readonly ModelTreeViewList _list;

        public ModelTreeViewListSelectorButton(ModelTreeViewList list)
        {
            this._list = list;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            this.SetToolTip();
        }

        private ToolTip _tt;

        private void SetToolTip()
        {
            // The old tooltip is disposed before a new one is made, so repeated layouts do not
            // pile up tooltips on the button.
            if (_tt != null)
            {
                _tt.RemoveAll();
                _tt.Dispose();
                _tt = null;
            }

            // With no selector assigned, the button is left with no tooltip.
            if (this.Selector == null)
                return;

            _tt = new ToolTip();
            _tt.SetToolTip(this, string.Concat(this.Selector.Description, ": ", Selector.XPathExpression, Environment.NewLine, "Click to switch on/off selector"));
        }

        public ModelTreeViewListSelector Selector
        {
            get;
            set;
        }

        public bool IsOn
        {
            get
            {
                return _isOn;
            }
            set
            {
                // Returning early on an unchanged value skips the color and tooltip updates.
                if (_isOn == value)
                {
                    return;
                }

                _isOn = value;

                if (_isOn)
                {
                    this.BackColor = SystemColors.GradientInactiveCaption;
                }
                else
                {
                    this.BackColor = SystemColors.Control;
                }

                this.SetToolTip();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (this.IsOn)
            {
                // The frame is drawn 2 pixels inside the clip area on each side, so a 100x30 clip
                // gives a 96x26 frame at offset (2,2).
                Rectangle rect = e.ClipRectangle;
                rect.Inflate(-2, -2);
                GroupBoxRenderer.DrawGroupBox(e.Graphics, rect, GroupBoxState.Disabled);
            }
        }

        public event SettingChangingEventHandler Filter;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            if (this.Filter != null)
            {
                // Selector must be set here, since its XPathExpression is read; if no handler is
                // attached, the click always toggles.
                SettingChangingEventArgs op = new SettingChangingEventArgs(this.Selector.XPathExpression, null, null, null, false);
                this.Filter(this, op);

                if (op.Cancel)
                    return;
            }

            this.IsOn = !this.IsOn;
        }
    }
}
