/*
 * A modal dialog lets the user pick a producer type from configured descriptors and adds it to a
 * project, or, when a parent producer is given, adds a sub producer to that parent. The
 * constructor fills a tree of categories and descriptors. Selecting a descriptor loads its
 * instance and shows it in a property grid, or shows a label explaining why it cannot be used, and
 * grid edits re-validate the OK button. The producer is created only in the closing handler when
 * the dialog closes with OK, and derived dialogs can adjust the result through the virtual
 * SelectObject and ConfigureProducer hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Modeler.Configuration;
using GalreTo.Modeler.Design.Producers;
using GalreTo.Model.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime;
using System.Xml;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Modeler.Design
{
    public class NewProducer : Form
    {
        /// <summary>
        /// Project that receives a new top-level producer and is passed to the descriptor lookup
        /// and loading; the constructor rejects null.
        /// </summary>
        private readonly Project _project;
        /// <summary>
        /// Set only by the closing handler on the top-level path; stays null when the dialog is
        /// cancelled or a sub producer is added.
        /// </summary>
        private Producer _producer;
        /// <summary>
        /// When non-null the dialog works in sub producer mode: the tree lists only sub producer
        /// descriptors and the result is added to this producer's SubProducers.
        /// </summary>
        private readonly Producer _parentProducer;
        private IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private TreeView treeViewProducers;
        private Label labelDescription;

        public NewProducer(Project project, Producer parentProducer)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            // Must run before the grid is built, because the grid's bounds are computed from the
            // tree's designed position.
            InitializeComponent();

            this.Icon = ImageLibrary.GalreToIcon;

            _parentProducer = parentProducer;

            // At design size the grid starts at x = 12 + 222 + 5 = 239 and is 621 - 222 - 24 - 5 =
            // 370 wide and 371 high, filling the area right of the tree; it stays hidden until a
            // usable instance is selected.
            _propertyGrid = new AdvancedPropertyGrid
            {
                AccessibleName = "Properties",
                Location = new Point(this.treeViewProducers.Left + this.treeViewProducers.Width + 5, this.treeViewProducers.Location.Y),
                Name = "propertyGridProducer",
                Size = new Size(ClientSize.Width - this.treeViewProducers.Width - 2 * this.treeViewProducers.Left - 5, this.treeViewProducers.Height),
                TabIndex = 8,
                Visible = false
            };

            _propertyGrid.PropertyValueChanged += this.OnPropertyGridPropertyValueChanged;
            Controls.Add(_propertyGrid);

            _project = project;

            if (parentProducer == null)
                this.Text = "Add new producer";
            else
                this.Text = "Add new sub producer to '" + parentProducer.DisplayName + "'";

            // Runs last because it reads _project and _parentProducer, both set above.
            LoadTreeView();
        }

        /// <summary>
        /// OK is enabled only while the grid reports its selected object as valid; called when a
        /// selection shows the grid and after each property edit.
        /// </summary>
        private void UpdateControls()
        {
            this.buttonOK.Enabled = _propertyGrid.ValidateSelectedObject();
        }

        void OnPropertyGridPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Rebuilds the tree as two levels: one root node per category, keyed and labelled by the
        /// category, with a child per descriptor keyed by Name, labelled by DisplayName and
        /// carrying the descriptor in Tag. The Tag is how the selection and closing handlers tell a
        /// descriptor node from a category node.
        /// </summary>
        private void LoadTreeView()
        {
            this.treeViewProducers.Nodes.Clear();

            Exception configurationException;
            ProducerDescriptorElement[] producers = ModelerSection.Current.GetProducers(_project, out configurationException);
            // A configuration error is shown but does not stop loading; the loop still runs over
            // the descriptors that were returned.
            if (configurationException != null)
            {
                FormUtilities.ShowError(this, GalreToRuntimeException.GetAllMessages(configurationException));
            }

            foreach (ProducerDescriptorElement producer in producers)
            {
                // Descriptors with a CodeDomSubProducer are listed only in sub producer mode, and
                // those without one only in top-level mode.
                if (_parentProducer != null && producer.CodeDomSubProducer == null)
                    continue;

                if (_parentProducer == null && producer.CodeDomSubProducer != null)
                    continue;

                // Find with false searches root nodes only, so each category gets one root node
                // that later descriptors of the same category reuse.
                TreeNode[] nodes = this.treeViewProducers.Nodes.Find(producer.Category, false);

                TreeNode node;
                if (nodes.Length == 0)
                    node = this.treeViewProducers.Nodes.Add(producer.Category, producer.Category);
                else
                    node = nodes[0];

                TreeNode subNode = node.Nodes.Add(producer.Name, producer.DisplayName);
                subNode.Tag = producer;
            }
        }

        /// <summary>
        /// The producer created by a successful OK close on the top-level path, otherwise null.
        /// </summary>
        public Producer Producer
        {
            get
            {
                return _producer;
            }
        }

        /// <summary>
        /// Decides what the right-hand area shows. A descriptor whose Name starts with
        /// "_UNSUPPORTED" (ignoring case) gets a not-available text; otherwise its instance is
        /// taken from the cache or loaded, and a license failure gets a not-activated text, an
        /// unresolved instance gets the type resolution error, and any other instance goes into the
        /// grid. Other exceptions go to the exception handler and are rethrown.
        /// </summary>
        private void treeViewProducers_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                ProducerDescriptorElement producer = e.Node.Tag as ProducerDescriptorElement;
                bool unsupportedProducer;
                bool producerError = false;
                // Cleared first so a message from an earlier selection does not linger.
                labelDescription.Visible = false;
                if (producer != null)
                {
                    unsupportedProducer = producer.Name.StartsWith("_UNSUPPORTED", StringComparison.OrdinalIgnoreCase);

                    if (!unsupportedProducer)
                    {
                        // A non-null InternalInstance means an earlier LoadInstance already ran,
                        // so the instance is reused instead of loading it again.
                        object selectedObject = producer.InternalInstance;
                        if (selectedObject == null)
                        {
                            bool isLicenseException = false;

                            try
                            {
                                producer.LoadInstance(_project);
                                selectedObject = producer.InternalInstance;
                                // A type that cannot be resolved yields an UnresolvedProducer
                                // instance, and this flag routes it to the error text below.
                                producerError = producer.Instance is UnresolvedProducer;
                            }
                            catch (TargetInvocationException ex)
                            {
                                // A license failure may arrive wrapped in a
                                // TargetInvocationException; the unwrapped exception is tested,
                                // and anything that is not a license failure is rethrown to the
                                // outer handler.
                                var exception = GalreToRuntimeException.GetInterestingException(ex);
                                if ((exception is GalreToLicenseException) || (exception is LicenseException))
                                    isLicenseException = true;
                                else
                                    throw;
                            }
                            catch (GalreToLicenseException)
                            {
                                isLicenseException = true;
                            }
                            catch (LicenseException)
                            {
                                isLicenseException = true;
                            }

                            if (isLicenseException)
                            {
                                _propertyGrid.Visible = false;
                                SelectObject(producer, null);
                                labelDescription.Text = "This producer is not activated. Contact info@vendor.example for any licensing question or issue.";
                                labelDescription.Visible = true;

                                // Returns early so the unsupported and error branches below do not
                                // overwrite the license message.
                                return;
                            }
                        }
                        else
                        {
                            producerError = selectedObject is UnresolvedProducer;
                        }
                        if(!producerError)
                        {
                            SelectObject(producer, selectedObject);
                            _propertyGrid.Visible = true;
                            UpdateControls();
                        }
                    }
                }
                else
                {
                    // A category node has no descriptor in Tag, so the grid is hidden and cleared;
                    // the unsupported test then uses the node's key, which is the category name.
                    _propertyGrid.Visible = false;
                    SelectObject(producer, null);
                    unsupportedProducer = e.Node.Name.StartsWith("_UNSUPPORTED", StringComparison.OrdinalIgnoreCase);
                }

                if (unsupportedProducer)
                {
                    _propertyGrid.Visible = false;
                    SelectObject(producer, null);

                    labelDescription.Text = "This producer is not yet available. Contact info@vendor.example for more information on the GalreTo Entities roadmap.";
                    labelDescription.Visible = true;
                }
                else if (producerError)
                {
                    _propertyGrid.Visible = false;
                    SelectObject(producer, null);

                    // null on success
                    string typeResolutionError = null;
                    try
                    {
                        // Resolves the type again only to capture why it fails; the returned type
                        // is discarded, and typeResolutionError stays null if resolution succeeds.
                        AssemblyUtilities.GetType(producer.TypeName, true);
                    }
                    catch (Exception ex)
                    {
                        typeResolutionError = GalreToRuntimeException.GetAllMessages(ex, Environment.NewLine);
                    }

                    labelDescription.Text = "This producer type name '" + producer.TypeName + "' cannot be resolved.";
                    if (typeResolutionError != null)
                    {
                        labelDescription.Text += Environment.NewLine + Environment.NewLine
                                                 + "Error:" + Environment.NewLine
                                                 + typeResolutionError;
                    }

                    labelDescription.Visible = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                // The exception is reported and then rethrown, so it still leaves the event
                // handler.
                throw;
            }
        }

        /// <summary>
        /// Overridable way to show a load failure: hides the grid and puts the full message chain,
        /// one message per line, under a fixed heading in the label.
        /// </summary>
        protected virtual void ReportProducerError(Exception e)
        {
            _propertyGrid.Visible = false;

            string producerError = GalreToRuntimeException.GetAllMessages(e, Environment.NewLine);

            labelDescription.Text = "This producer cannot be loaded.";
            if (producerError != null)
            {
                labelDescription.Text += Environment.NewLine + Environment.NewLine
                            + "Error:" + Environment.NewLine
                            + producerError;
            }

            labelDescription.Visible = true;
        }

        /// <summary>
        /// Hook for putting an object into the property grid; null clears it. The base ignores the
        /// descriptor, which overrides can use.
        /// </summary>
        protected virtual void SelectObject(ProducerDescriptorElement producer, object obj)
        {
            _propertyGrid.SelectedObject = obj;
        }

        private readonly AdvancedPropertyGrid _propertyGrid;

        /// <summary>
        /// Empty hooks called after the new producer or sub producer has been added and its
        /// configuration element filled, receiving the object shown in the grid so overrides can
        /// write settings into the XML.
        /// </summary>
        protected virtual void ConfigureProducer(object selectedObject, Producer producer, XmlElement configurationElement)
        {
        }

        protected virtual void ConfigureProducer(object selectedObject, SubProducer producer, XmlElement configurationElement)
        {
        }

        /// <summary>
        /// Acts only when the dialog closes with OK by the user or programmatically; other closes
        /// leave the project unchanged. Setting e.Cancel keeps the dialog open, so a missing
        /// selection or failed creation is reported without losing the user's place.
        /// </summary>
        private void NewProducer_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (((e.CloseReason == CloseReason.UserClosing) || (e.CloseReason == CloseReason.None)) && (this.DialogResult == DialogResult.OK))
            {
                if (this.treeViewProducers.SelectedNode == null)
                {
                    MessageBox.Show(this, "No producer was selected", "GalreTo Entities");
                    e.Cancel = true;
                    return;
                }

                // A selected category node has no descriptor and is treated like no selection.
                ProducerDescriptorElement producerDesc = this.treeViewProducers.SelectedNode.Tag as ProducerDescriptorElement;
                if (producerDesc == null)
                {
                    MessageBox.Show(this, "No producer was selected", "GalreTo Entities");
                    e.Cancel = true;
                    return;
                }

                try
                {
                    if (_parentProducer == null)
                    {
                        // Existing names are collected, with unnamed producers counted as
                        // Node.UndefinedName, so the new name, based on the display name, differs
                        // ignoring case from all of them.
                        var producerNames = new List<string>(ConvertUtilities.EvaluateCollection<string>(_project.Producers, "Name", Node.UndefinedName));

                        _producer = new Producer();
                        _producer.Name = ConvertUtilities.GetUniqueName(producerNames, producerDesc.DisplayName, StringComparison.OrdinalIgnoreCase);
                        _producer.TypeName = producerDesc.TypeName;
                        // The producer joins the project before its configuration is merged, so
                        // the catch block removes it if a later step throws.
                        _project.Producers.Add(_producer);

                        // try to set default values given from ProducerDescriptor.PlugInDescriptor
                        XmlElement _producerConfiguration = _producer.GetChildConfigurationElement();
                        XmlElement _configurationElement = Producer.GetConfigurationElement(producerDesc.Element);

                        if (_configurationElement != null)
                        {
                            // Merge Attributes of PlugInDescriptor into Producer using XmlUtilites
                            XmlUtilities.MergeAttributes(_configurationElement, _producerConfiguration);

                            // Merge Childs of PlugInDescriptor into Producer using XmlUtilities 
                            // 1, manualy copy all XmlElements from PlugInDescriptor to Producer
                            foreach (XmlNode childNode in _configurationElement.ChildNodes)
                            {
                                XmlElement childElement;
                                if ((childElement = (childNode as XmlElement)) != null)
                                {
                                    if (_producerConfiguration.OwnerDocument != null)
                                    {
                                        // ImportNode with deep = true copies the element and its
                                        // subtree into the producer's own document, where it can
                                        // then be appended; non-element children such as text and
                                        // comments are skipped.
                                        var nelement = (XmlElement)_producerConfiguration.OwnerDocument.ImportNode(childElement, true);
                                        _producerConfiguration.AppendChild(nelement);
                                    }
                                }
                            }
                        }

                        ConfigureProducer(_propertyGrid.SelectedObject, _producer, _producerConfiguration);
                    }
                    else
                    {
                        // SUB
                        var subDesc = new SubProducer(producerDesc.Element);

                        // The sub producer is built from the descriptor's element and attached to
                        // the parent before its configuration hook runs.
                        _parentProducer.SubProducers.Add(subDesc);

                        ConfigureProducer(_propertyGrid.SelectedObject, subDesc, subDesc.Element);
                    }
                }
                catch (Exception ex)
                {
                    // The failure is reported and shown, and the close is cancelled so the user
                    // can choose again or cancel.
                    var exceptionManager = ExceptionHandler.Current;
                    exceptionManager.Report(ex);

                    FormUtilities.ShowError(this, GalreToRuntimeException.GetAllMessages(ex));
                    e.Cancel = true;

                    _project.Producers.Remove(_producer);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OK and Cancel carry DialogResult values, so clicking either closes the dialog and runs
        /// the closing handler with that result; they also serve as the Enter and Esc buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.treeViewProducers = new TreeView();
            this.labelDescription = new Label();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(453, 400);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(534, 400);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // treeViewProducers
            // 
            this.treeViewProducers.AccessibleName = "Producers";
            this.treeViewProducers.HideSelection = false;
            this.treeViewProducers.Location = new Point(12, 12);
            this.treeViewProducers.Name = "treeViewProducers";
            this.treeViewProducers.Size = new Size(222, 371);
            this.treeViewProducers.TabIndex = 7;
            this.treeViewProducers.AfterSelect += new TreeViewEventHandler(this.treeViewProducers_AfterSelect);
            // 
            // labelDescription
            // 
            this.labelDescription.AccessibleName = "Label";
            this.labelDescription.Location = new Point(241, 12);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new Size(368, 371);
            this.labelDescription.TabIndex = 9;
            this.labelDescription.Text = "label1";
            this.labelDescription.Visible = false;
            // 
            // NewProducer
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(621, 435);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.treeViewProducers);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewProducer";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add New Producer";
            this.FormClosing += new FormClosingEventHandler(this.NewProducer_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
