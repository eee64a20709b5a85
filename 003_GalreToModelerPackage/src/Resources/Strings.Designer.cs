namespace GalreTo.Modeler.Package.Resources {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalreTo.Modeler.Package.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   Recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reference &apos;{0}&apos; requires .NET Framework version 3.5 (the version in use is &apos;{1}&apos;).
        /// </summary>
        internal static string AddReference {
            get {
                return ResourceManager.GetString("AddReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cannot delete dependent file &apos;{0}&apos; being opened in the editor.
        /// </summary>
        internal static string CancelDelete {
            get {
                return ResourceManager.GetString("CancelDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à You cannot edit &apos;{0}&apos; because this file is part of the &apos;{1}&apos; project which is currently being debugged.
        /// </summary>
        internal static string CancelQueryEdit {
            get {
                return ResourceManager.GetString("CancelQueryEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à File &apos;{0}&apos; has changed outside the editor. Do you want to reload &apos;{0}&apos;.
        /// </summary>
        internal static string FileChangedReload {
            get {
                return ResourceManager.GetString("FileChangedReload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à A linked project/file &apos;{0}&apos; will not be processed (support planned).
        /// </summary>
        internal static string LinkedItemsAreNotSupported {
            get {
                return ResourceManager.GetString("LinkedItemsAreNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Model.
        /// </summary>
        internal static string Model {
            get {
                return ResourceManager.GetString("Model", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Model.
        /// </summary>
        internal static string Model_Category {
            get {
                return ResourceManager.GetString("Model_Category", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The language code that determines the syntax highlighting format to be applied. Syntax highlighting colors each element of the file to make it easier for you to read. Changing this code value will not change file content..
        /// </summary>
        internal static string Object_FilePath_Description {
            get {
                return ResourceManager.GetString("Object_FilePath_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à File Path.
        /// </summary>
        internal static string Object_FilePath_DisplayName {
            get {
                return ResourceManager.GetString("Object_FilePath_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Determines if this part is projected by GalreTo Entities Producers..
        /// </summary>
        internal static string Object_IsDefaultPart_Description {
            get {
                return ResourceManager.GetString("Object_IsDefaultPart_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Default Part.
        /// </summary>
        internal static string Object_IsDefaultPart_DisplayName {
            get {
                return ResourceManager.GetString("Object_IsDefaultPart_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Determines if this part exists within the project.
        /// </summary>
        internal static string Object_IsProjectPart_Description {
            get {
                return ResourceManager.GetString("Object_IsProjectPart_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Is Project Part.
        /// </summary>
        internal static string Object_IsProjectPart_DisplayName {
            get {
                return ResourceManager.GetString("Object_IsProjectPart_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The options for automatic load of this part..
        /// </summary>
        internal static string Object_LoadOptions_Description {
            get {
                return ResourceManager.GetString("Object_LoadOptions_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Load Options.
        /// </summary>
        internal static string Object_LoadOptions_DisplayName {
            get {
                return ResourceManager.GetString("Object_LoadOptions_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Object.
        /// </summary>
        internal static string Object_ModelNode_Description {
            get {
                return ResourceManager.GetString("Object_ModelNode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Object.
        /// </summary>
        internal static string Object_ModelNode_DisplayName {
            get {
                return ResourceManager.GetString("Object_ModelNode_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Object.
        /// </summary>
        internal static string Object_ModelNodes_Description {
            get {
                return ResourceManager.GetString("Object_ModelNodes_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Object.
        /// </summary>
        internal static string Object_ModelNodes_DisplayName {
            get {
                return ResourceManager.GetString("Object_ModelNodes_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Represents a model part..
        /// </summary>
        internal static string Object_Part_Description {
            get {
                return ResourceManager.GetString("Object_Part_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Model Part.
        /// </summary>
        internal static string Object_Part_DisplayName {
            get {
                return ResourceManager.GetString("Object_Part_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Specifies the kind of resource that the project links to. This can be either the model, or any of the projects parts..
        /// </summary>
        internal static string Object_ReferenceBindingModes_Description {
            get {
                return ResourceManager.GetString("Object_ReferenceBindingModes_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reference Binding.
        /// </summary>
        internal static string Object_ReferenceBindingModes_DisplayName {
            get {
                return ResourceManager.GetString("Object_ReferenceBindingModes_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à A url to an external model..
        /// </summary>
        internal static string Object_Url_Description {
            get {
                return ResourceManager.GetString("Object_Url_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Url.
        /// </summary>
        internal static string Object_Url_DisplayName {
            get {
                return ResourceManager.GetString("Object_Url_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unable to create the editor factory for the model file &apos;{2}&apos;.  Please make sure the file is not open in another application..
        /// </summary>
        internal static string packageLoadError {
            get {
                return ResourceManager.GetString("packageLoadError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Model already contains a part named &apos;{0}&apos;..
        /// </summary>
        internal static string PartAlreadyExists {
            get {
                return ResourceManager.GetString("PartAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Parts.
        /// </summary>
        internal static string Parts {
            get {
                return ResourceManager.GetString("Parts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Patterns.
        /// </summary>
        internal static string Patterns {
            get {
                return ResourceManager.GetString("Patterns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Producers.
        /// </summary>
        internal static string Producers {
            get {
                return ResourceManager.GetString("Producers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à GalreTo Modeler.
        /// </summary>
        internal static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The default namespace used for code generation..
        /// </summary>
        internal static string Project_DefaultNamespace_Description {
            get {
                return ResourceManager.GetString("Project_DefaultNamespace_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Default Namespace.
        /// </summary>
        internal static string Project_DefaultNamespace_DisplayName {
            get {
                return ResourceManager.GetString("Project_DefaultNamespace_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The options for automatic save of this part..
        /// </summary>
        internal static string Project_SaveOptions_Description {
            get {
                return ResourceManager.GetString("Project_SaveOptions_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Save Options.
        /// </summary>
        internal static string Project_SaveOptions_DisplayName {
            get {
                return ResourceManager.GetString("Project_SaveOptions_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;{0}&apos; is Read-Only. The requested operation cannot be completed. Please check out the file and retry the action..
        /// </summary>
        internal static string ReadOnly {
            get {
                return ResourceManager.GetString("ReadOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Model already contains a reference to &apos;{0}&apos;..
        /// </summary>
        internal static string ReferenceAlreadyExists {
            get {
                return ResourceManager.GetString("ReferenceAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à References.
        /// </summary>
        internal static string References {
            get {
                return ResourceManager.GetString("References", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Resources.
        /// </summary>
        internal static string Resources {
            get {
                return ResourceManager.GetString("Resources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Storage.
        /// </summary>
        internal static string Storage_Category {
            get {
                return ResourceManager.GetString("Storage_Category", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stores.
        /// </summary>
        internal static string Stores {
            get {
                return ResourceManager.GetString("Stores", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Surfaces.
        /// </summary>
        internal static string Surfaces {
            get {
                return ResourceManager.GetString("Surfaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à User Types.
        /// </summary>
        internal static string UserTypes {
            get {
                return ResourceManager.GetString("UserTypes", resourceCulture);
            }
        }
    }
}
