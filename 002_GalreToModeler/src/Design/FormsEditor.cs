/*
 * Form titled with the full CLR type name of the entity it is built for, which rejects a null
 * entity; it also declares named image positions for editor actions.
 */
using System;
using System.Windows.Forms;

using GalreTo.Model;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Design
{
    public class FormsEditor : Form
    {
        public FormsEditor(Entity entity)
        {
            if (null == entity)
                throw new ArgumentNullException("entity");

            // The private setter fixes the entity once the constructor has assigned it.
            Entity = entity;

            InitializeComponent();

            Icon = ImageLibrary.CodeFluentIcon;
            // This must run after InitializeComponent, which sets the caption to the raw template
            // text; for an entity whose full type name is Shop.Order, the title becomes Entity
            // 'Shop.Order' Forms Editor.
            Text = string.Format("Entity '{0}' Forms Editor", entity.ClrFullTypeName);
        }

        /// <summary>
        /// These are internal positions 1 through 22, so other code in this assembly can use names
        /// instead of bare numbers; position 0 has no name here.
        /// </summary>
        internal const int ImageIndexNewTab = 1;
        internal const int ImageIndexSplitV = 2;
        internal const int ImageIndexSplitH = 3;
        internal const int ImageIndexCollapseZones = 4;
        internal const int ImageIndexMergeParent = 5;
        internal const int ImageIndexAddTab = 6;
        internal const int ImageIndexRemoveTab = 7;
        internal const int ImageIndexZoneNames = 8;
        internal const int ImageIndexAddColumn = 9;
        internal const int ImageIndexRemoveColumn = 10;
        internal const int ImageIndexDelete = 11;
        internal const int ImageIndexLink = 12;
        internal const int ImageIndexUnlink = 13;
        internal const int ImageIndexLink2 = 14;
        internal const int ImageIndexBlocked = 15;
        internal const int ImageIndexRecord = 16;
        internal const int ImageIndexAddCommand = 17;
        internal const int ImageIndexRemoveCommand = 18;
        internal const int ImageIndexAddZoneCommand = 19;
        internal const int ImageIndexRemoveField = 20;
        internal const int ImageIndexRemoveAllFields = 21;
        internal const int ImageIndexRenderer = 22;

        public Entity Entity
        {
            get;
            private set;
        }

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormsEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(571, 333);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormsEditor";
            this.Text = "Entity '{0}' Forms Editor";
            this.ResumeLayout(false);
        }
    }
}
