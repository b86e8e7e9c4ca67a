/*
 * Declares a set of empty command classes that differ only in their type names; each derives from
 * CommandStubBase and carries the same two Revit attributes. None of them adds members, so
 * whatever runs when one is invoked comes from CommandStubBase. The separate types let each
 * command be referenced on its own by its class name. The using directive supplies the attribute
 * types and the TransactionMode and RegenerationOption enumerations.
 */
using Autodesk.Revit.Attributes;

namespace BonusToolsLoader
{
    /// <summary>
    /// With TransactionMode.Manual, Revit opens no transaction around the command, so any model
    /// change the inherited code makes has to sit inside a transaction it starts and commits
    /// itself. With RegenerationOption.Manual, the document is not regenerated after every
    /// individual change, so geometry that depends on earlier edits is refreshed only at commit or
    /// on an explicit regeneration call.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_73_UnusedElevationMarkers : CommandStubBase { }

    /// <summary>
    /// The class name is the only thing that tells these types apart. Renaming one changes the full
    /// type name that anything locating the command by name must use, even though its behaviour
    /// stays identical.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_74_ViewRenamer : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_75_FamilyTypeRenamer : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_77_ProjectParameters : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_78_PlanRegions : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_79_GridAlignment : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_80_RevisionList : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_81_FloorToFollowFloor : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_82_DetailGroupToViewMap : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_83_CreateAreaLines : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_84_ScopeBoxMap : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_85_LinePatterns : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_86_RenameNumberSheets : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_87_3DRoomTag : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_88_ElementProperties : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_89_OpenViews : CommandStubBase { }

    /// <summary>
    /// Each class declares both attributes for itself, so a newly added command written in this
    /// pattern needs the same pair of attributes copied onto it alongside the CommandStubBase base.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_90_CopyViewTemplates : CommandStubBase { }    

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_91_AdvancedSheetDuplication : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_92_CopyPlanRegionByParameter : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_93_GridAlignmentByParameter : CommandStubBase { }
    
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_94_ViewAndFamilySelection : CommandStubBase { }    

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_95_FamilyStandards : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_96_RoomPaintBomb : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_97_RoomPaintReport : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_98_FindPaintedElements : CommandStubBase { }

    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExtCmd_99_CopyScopeBox : CommandStubBase { }
    
    /// <summary>
    /// This class has no numeric prefix but is otherwise built exactly like the others, with the
    /// same base class, the same attributes and an empty body.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class NewBuild : CommandStubBase { }
}
