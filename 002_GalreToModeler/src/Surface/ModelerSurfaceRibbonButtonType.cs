/*
 * Identifies each ribbon button on the modeler surface by an explicit int from 0 to 69, with no
 * gaps. Because every number is written out rather than left to declaration order, reordering
 * members keeps each value. A new button taking the next free number, 70, leaves the existing
 * numbers unchanged.
 */
namespace GalreTo.Modeler.Surface
{
    public enum ModelerSurfaceRibbonButtonType : int
    {
        /// <summary>
        /// Zero member, so an unset value of this type reads as no button.
        /// </summary>
        Undefined = 0,
        Cancel = 1,
        AddEntity = 2,
        AddEntityAttribute = 3,
        AddEntityForm = 4,
        AddEntityRenderer = 5,
        EntityResources = 6,
        EntityInstances = 7,
        EntityModelGrid = 8,
        AddEntityRule = 9,
        AddEnumeration = 10,
        AddEnumerationAttribute = 11,
        AddEnumerationRenderer = 12,
        EnumerationResources = 13,
        EnumerationModelGrid = 14,
        AddEnumerationValue = 15,
        AddEnumerationValueAttribute = 16,
        EnumerationValueResources = 17,
        AddMethod = 18,
        AddMethodAttribute = 19,
        AddMethodForm = 20,
        EditMethod = 21,
        MethodResources = 22,
        AddMethodRule = 23,
        AddProperty = 24,
        AddPropertyAttribute = 25,
        AddPropertyRenderer = 26,
        PropertyResources = 27,
        AddPropertyRule = 28,
        DeleteRelation = 29,
        ProjectResources = 30,
        ProjectModelGrid = 31,
        NamespaceModelGrid = 32,
        AddProjectRule = 33,
        AddInstance = 34,
        AddStore = 35,
        AddUserType = 36,
        AddReference = 37,
        AddModelPart = 38,
        AddPattern = 39,
        AddView = 40,
        AddProducer = 41,
        AddSubProducer = 42,
        MembershipEntities = 43,
        Build = 44,
        Import = 45,
        ViewInferredModel = 46,
        Cut = 47,
        Copy = 48,
        CopyAsXml = 49,
        Paste = 50,
        Delete = 51,
        HeaderFormat = 52,
        HeaderFormatChoose = 53,
        PropertyFormat = 54,
        PropertyFormatChoose = 55,
        ModelSearch = 56,
        TextSearch = 57,
        ShapeSearch = 58,
        ArrangeGroup = 59,
        ArrangeOverlappingGroups = 60,
        ArrangeSurface = 61,
        AddComment = 62,
        AutoColor = 63,
        SaveLayout = 64,
        AddProjectRelation = 65,
        AddEntityRelation = 66,
        AddPropertyRelation = 67,
        InformationWindow = 68,
        Properties = 69
    }
}
