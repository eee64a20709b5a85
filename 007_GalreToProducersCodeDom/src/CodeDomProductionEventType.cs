namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Enumeration of CodeDom production event type.
    /// </summary>
    public enum CodeDomProductionEventType
    {
        /// <summary>
        /// Entity creating.
        /// </summary>
        EntityCreating,
        
        /// <summary>
        /// Entity created.
        /// </summary>
        EntityCreated,

        /// <summary>
        /// Set (collection) creating.
        /// </summary>
        SetCreating,

        /// <summary>
        /// Set (collection) created.
        /// </summary>
        SetCreated,

        /// <summary>
        /// Enumeration creating.
        /// </summary>
        EnumerationCreating,

        /// <summary>
        /// Enumeration created.
        /// </summary>
        EnumerationCreated,

        /// <summary>
        /// Entity committing.
        /// </summary>
        EntityCommitting,

        /// <summary>
        /// Entity committed.
        /// </summary>
        EntityCommitted,

        /// <summary>
        /// Set (collection) committing.
        /// </summary>
        SetCommitting,

        /// <summary>
        /// Set (collection) committed.
        /// </summary>
        SetCommitted,

        /// <summary>
        /// Enumeration committing.
        /// </summary>
        EnumerationCommitting,

        /// <summary>
        /// Enumeration committed.
        /// </summary>
        EnumerationCommitted,

        /// <summary>
        /// Units producing.
        /// </summary>
        UnitsProducing,

        /// <summary>
        /// Units produced.
        /// </summary>
        UnitsProduced,

        /// <summary>
        /// Resources producing.
        /// </summary>
        ResourcesProducing,

        /// <summary>
        /// Resources produced.
        /// </summary>
        ResourcesProduced,

        /// <summary>
        /// Constants producing.
        /// </summary>
        ConstantsProducing,

        /// <summary>
        /// Constants produced.
        /// </summary>
        ConstantsProduced,

        /// <summary>
        /// Membership provider producing.
        /// </summary>
        MembershipProviderProducing,

        /// <summary>
        /// Membership provider produced.
        /// </summary>
        MembershipProviderProduced,

        /// <summary>
        /// Role provider producing.
        /// </summary>
        RoleProviderProducing,

        /// <summary>
        /// Role provider produced.
        /// </summary>
        RoleProviderProduced,

        /// <summary>
        /// Profile provider producing.
        /// </summary>
        ProfileProviderProducing,

        /// <summary>
        /// Profile provider produced.
        /// </summary>
        ProfileProviderProduced,
        
        /// <summary>
        /// BasicAuthenticationModuleProducing.
        /// </summary>
        BasicAuthenticationModuleProducing,

        /// <summary>
        /// BasicAuthenticationModuleProduced.
        /// </summary>
        BasicAuthenticationModuleProduced,

        /// <summary>
        /// Bits server producing.
        /// </summary>
        BitsServerProducing,

        /// <summary>
        /// Bits server produced.
        /// </summary>
        BitsServerProduced,

        /// <summary>
        /// Add compilation references.
        /// </summary>
        AddCompilationReferences,

        /// <summary>
        /// Compile assembly.
        /// </summary>
        CompileAssembly,

        /// <summary>
        /// Sub-producer producing.
        /// </summary>
        SubProducing,

        /// <summary>
        /// TypedObject validators creating.
        /// </summary>
        TypedObjectValidatorsCreating,

        /// <summary>
        /// TypedObject validators created.
        /// </summary>
        TypedObjectValidatorsCreated,

        /// <summary>
        /// Web service global creating.
        /// </summary>
        WebServiceGlobalCreating,

        /// <summary>
        /// Web service global created.
        /// </summary>
        WebServiceGlobalCreated,

        /// <summary>
        /// Web service entity creating.
        /// </summary>
        WebServiceEntityCreating,

        /// <summary>
        /// Web service entity created.
        /// </summary>
        WebServiceEntityCreated,

        /// <summary>
        /// Entity grid part producing.
        /// </summary>
        EntityGridPartProducing,

        /// <summary>
        /// Entity grid part produced.
        /// </summary>
        EntityGridPartProduced,

        /// <summary>
        /// Entity form part producing.
        /// </summary>
        EntityFormPartProducing,

        /// <summary>
        /// Entity form part produced.
        /// </summary>
        EntityFormPartProduced,

        /// <summary>
        /// Entity method part producing.
        /// </summary>
        EntityMethodPartProducing,

        /// <summary>
        /// Entity method part produced.
        /// </summary>
        EntityMethodPartProduced,

        /// <summary>
        /// Web part project descriptor producing.
        /// </summary>
        WebPartProjectDescriptorProducing,

        /// <summary>
        /// Web part project descriptor produced.
        /// </summary>
        WebPartProjectDescriptorProduced,

        /// <summary>
        /// Virtual control provider producing.
        /// </summary>
        VirtualControlProviderProducing,

        /// <summary>
        /// Virtual control provider produced.
        /// </summary>
        VirtualControlProviderProduced,

        /// <summary>
        /// Resource strings producing.
        /// </summary>
        SRProducing,

        /// <summary>
        /// Resource strings produced.
        /// </summary>
        SRProduced,

        /// <summary>
        /// Code comment.
        /// </summary>
        NodeCodeComment,

        /// <summary>
        /// Web membership helper user producing.
        /// </summary>
        MembershipUserProducing,

        /// <summary>
        /// Web membership helper user produced.
        /// </summary>
        MembershipUserProduced,

        /// <summary>
        /// Site task configuration producing.
        /// </summary>
        SiteCreatorTaskProducing,

        /// <summary>
        /// Site task configuration produced.
        /// </summary>
        SiteCreatorTaskProduced,

        /// <summary>
        /// Project controls producing.
        /// </summary>
        ProjectControlsProducing,

        /// <summary>
        /// Project controls produced.
        /// </summary>
        ProjectControlsProduced,

        /// <summary>
        /// Create property definition.
        /// </summary>
        CreatePropertyDefinition,

        /// <summary>
        /// MsBuild producing.
        /// </summary>
        MsBuildProducing,

        /// <summary>
        /// MsBuild produced.
        /// </summary>
        MsBuildProduced,

        /// <summary>
        /// Silverlight producing.
        /// </summary>
        SilverlightProducing,

        /// <summary>
        /// Silverlight produced.
        /// </summary>
        SilverlightProduced,

        /// <summary>
        /// EntityDataSourcePart producing.
        /// </summary>
        EntityDataSourcePartProducing,

        /// <summary>
        /// EntityDataSourcePart produced.
        /// </summary>
        EntityDataSourcePartProduced,

        /// <summary>
        /// SmartClient MainView producing.
        /// </summary>
        SmartClientMainViewProducing,

        /// <summary>
        /// SmartClient MainView produced.
        /// </summary>
        SmartClientMainViewProduced,

        /// <summary>
        /// SmartClient MainWindow producing.
        /// </summary>
        SmartClientMainWindowProducing,

        /// <summary>
        /// SmartClient MainWindow produced.
        /// </summary>
        SmartClientMainWindowProduced,

        /// <summary>
        /// SmartClient Project producing.
        /// </summary>
        SmartClientProjectProducing,

        /// <summary>
        /// SmartClient Project produced.
        /// </summary>
        SmartClientProjectProduced,

        /// <summary>
        /// Parts producing.
        /// </summary>
        PartsProducing,

        /// <summary>
        /// Parts produced.
        /// </summary>
        PartsProduced,

        /// <summary>
        /// An event of a sub-producer's own; its event arguments tell which.
        /// </summary>
        UserEvent
    }
}
