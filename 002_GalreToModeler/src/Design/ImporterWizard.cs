/*
 * Drives a multi-page import wizard and, once an import finishes, places shapes for newly imported
 * entities and enumerations onto the open modeler surfaces. The constructor records each surface's
 * shape state before any page runs. Setting Project records which types already exist. After the
 * import, RefreshShapesState compares the project against that record, adds or updates shapes on
 * the UI thread, lays them out, and restores each surface against its saved state. The progress
 * page is the finish page, and the generic Finish button is always kept disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Runtime.Design;
using GalreTo.Model.Import;
using GalreTo.Runtime;
using System.Windows.Forms;
using GalreTo.Modeler.Utilities;
using System.Windows.Threading;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Configuration;

namespace GalreTo.Modeler.Design
{
    public class ImporterWizard : WizardForm, IProjectNode, IImporterWizardForm
    {
        private ImporterWizardProgress _progress;
        private Project _project;
        private SummaryPage _summary;
        private readonly List<ModelerSurface> _surfaces;
        /// <summary>
        /// Holds one saved shape state per surface, at the same index as _surfaces. It is captured
        /// in the constructor, before the import changes anything, and is later passed back to
        /// RefreshShapesState on the matching surface.
        /// </summary>
        private readonly object[] _surfaceStates;
        /// <summary>
        /// Snapshot of the entities and enumerations in the project at the moment Project was
        /// assigned. RefreshShapesState treats any type not in this list as newly imported.
        /// </summary>
        private List<BaseType> _existingTypes;
        private readonly List<BaseType> _newTypes = new List<BaseType>();
        private IContainer components;

        public ImporterWizard()
            : this(null, null)
        {
        }

        public ImporterWizard(IEnumerable<ModelerSurface> surfaces, ImporterDescriptorElement importer)
        {
            _surfaces = new List<ModelerSurface>();
            if (surfaces != null)
                _surfaces.AddRange(surfaces);
            // The state array is sized from the copied list, so a null surfaces argument gives
            // zero states and disables shape refresh.
            _surfaceStates = new object[_surfaces.Count];
            for (int i = 0; i < _surfaceStates.Length; ++i)
                _surfaceStates[i] = _surfaces[i].GetShapesState();

            ImporterDescriptorElement = importer;
            InitializeComponent();

            Text = "Import Wizard";

            // When no importer is preselected, the wizard also includes welcome, choose and
            // save-configuration pages. Otherwise it starts at configuration and goes on through
            // summary, progress and report pages.
            if (importer == null)
            {
                AddPage(new ImporterWizardWelcome());
                AddPage(new ImporterWizardChoose());
            }

            AddPage(new ImporterWizardConfiguration());

            if (importer == null)
                AddPage(new ImporterWizardSaveConfigPage());

            _summary = new SummaryPage();
            AddPage(_summary);

            _progress = new ImporterWizardProgress();
            AddPage(_progress);

            AddPage(new ReportPage());
        }

        public override WizardPage FinishPage
        {
            get { return _progress; }
        }

        protected override void UpdateButtons()
        {
            base.UpdateButtons();
            // Runs after the base logic, so the Finish button stays disabled whatever state the
            // base class computes.
            FinishButton.Enabled = false;
        }

        /// <summary>
        /// Called from the progress page's worker after a successful import. It returns early when
        /// no project is set, no surfaces exist, or nothing new was added. The shape work is queued
        /// through the first surface's dispatcher rather than run on the calling thread.
        /// </summary>
        internal void RefreshShapesState()
        {
            if (_project == null)
                return;
            if (_surfaces.Count == 0)
                return;

            List<BaseType> newTypes = new List<BaseType>();
            foreach (Entity entity in _project.Entities)
            {
                // The lookup uses IndexOf on a list, so each check scans the whole existing-type
                // list.
                if (_existingTypes.IndexOf(entity) < 0)
                    newTypes.Add(entity);
            }
            foreach (Enumeration enumeration in _project.Enumerations)
            {
                if (_existingTypes.IndexOf(enumeration) < 0)
                    newTypes.Add(enumeration);
            }

            if (newTypes.Count == 0)
                return;

            List<Shape>[] newShapes = new List<Shape>[_surfaces.Count];
            for (int i = 0; i < newShapes.Length; ++i)
                newShapes[i] = new List<Shape>();

            WpfUtilities.BeginInvoke(_surfaces[0], DispatcherPriority.Normal,
                delegate
                    {
                        foreach (BaseType baseType in newTypes)
                        {
                            for (int i = 0; i < _surfaceStates.Length; ++i)
                            {
                                // A shape is created or updated only on surfaces where that type
                                // is a selected node, so a type can appear on some surfaces and
                                // not on others.
                                if (_surfaces[i].Surface.IsSelectedNode(baseType))
                                {
                                    ContainerShape shape = _surfaces[i].GetShape(baseType) as ContainerShape;
                                    if (shape == null)
                                        shape = _surfaces[i].AddNode(baseType) as ContainerShape;
                                    if (shape != null)
                                    {
                                        newShapes[i].Add(shape);
                                        shape.RebuildTreeView();
                                        _surfaces[i].RefreshLinks(shape);
                                    }
                                }
                            }
                        }

                        for (int i = 0; i < _surfaceStates.Length; ++i)
                        {
                            if (newShapes[i].Count == 0)
                                continue;

                            // The first new shape on each surface supplies the centre point for
                            // laying out the whole batch, and it also receives focus.
                            Shape shape = newShapes[i][0];
                            GalreTo.Modeler.Controls.GroupPanel.LayoutNewChildren(_surfaces[i].GetScaledCenter(shape), newShapes[i]);
                            _surfaces[i].RefreshShapesState(_surfaceStates[i], newShapes[i]);
                            shape.Surface.Focus(shape);
                        }
                    });
        }

        public ImporterDescriptorElement ImporterDescriptorElement { get; set; }

        public string ConfigurationLoadedFrom { get; set; }

        public Project Project
        {
            get { return _project;}
            // Assigning a project, even the same one again, rebuilds the existing-type snapshot.
            // Null leaves the snapshot empty, and RefreshShapesState then does nothing.
            set
            {
                _project = value;
                _existingTypes = new List<BaseType>();
                if (_project != null)
                {
                    foreach (Entity entity in _project.Entities)
                    {
                        _existingTypes.Add(entity);
                    }
                    foreach (Enumeration enumeration in _project.Enumerations)
                    {
                        _existingTypes.Add(enumeration);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Header.SuspendLayout();
            ((ISupportInitialize)LabelLogo).BeginInit();
            SuspendLayout();
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(529, 499);
            Name = "ImporterWizard";
            Text = "ImporterWizard";
            Header.ResumeLayout(false);
            Header.PerformLayout();
            ((ISupportInitialize)LabelLogo).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
