/*
 * Contract for an importer wizard form holding its importer descriptor and a string naming where
 * its configuration was loaded from.
 */
using System;
using GalreTo.Modeler.Configuration;

namespace GalreTo.Modeler.Design
{
    public interface IImporterWizardForm
    {
        ImporterDescriptorElement ImporterDescriptorElement { get; set; }

        String ConfigurationLoadedFrom { get; set; }
    }
}
