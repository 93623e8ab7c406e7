// Stand-in for the Revit host's API (Autodesk.Revit.DB): the enum members Concept names. Not Revit: the
// numbers are the stand-in's own, negative like Revit's so that an id of a category never meets an element's.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Casework = -2000001,
        OST_Ceilings = -2000002,
        OST_Columns = -2000003,
        OST_CommunicationDevices = -2000004,
        OST_Conduit = -2000005,
        OST_ConduitFitting = -2000006,
        OST_CurtainWallMullions = -2000007,
        OST_CurtainWallPanels = -2000008,
        OST_DataDevices = -2000009,
        OST_Doors = -2000010,
        OST_DuctCurves = -2000011,
        OST_DuctFitting = -2000012,
        OST_DuctInsulations = -2000013,
        OST_DuctSystem = -2000014,
        OST_DuctTerminal = -2000015,
        OST_ElectricalEquipment = -2000016,
        OST_ElectricalFixtures = -2000017,
        OST_Entourage = -2000018,
        OST_FireAlarmDevices = -2000019,
        OST_FlexPipeCurves = -2000020,
        OST_Floors = -2000021,
        OST_Furniture = -2000022,
        OST_FurnitureSystems = -2000023,
        OST_GenericModel = -2000024,
        OST_Grids = -2000025,
        OST_IOSModelGroups = -2000026,
        OST_Levels = -2000027,
        OST_LightingDevices = -2000028,
        OST_LightingFixtures = -2000029,
        OST_Lines = -2000030,
        OST_MechanicalEquipment = -2000031,
        OST_NurseCallDevices = -2000032,
        OST_Parking = -2000033,
        OST_PipeAccessory = -2000034,
        OST_PipeCurves = -2000035,
        OST_PipeFitting = -2000036,
        OST_PipingSystem = -2000037,
        OST_Planting = -2000038,
        OST_PlumbingFixtures = -2000039,
        OST_ProjectBasePoint = -2000040,
        OST_Roofs = -2000041,
        OST_Rooms = -2000042,
        OST_RvtLinks = -2000043,
        OST_SecurityDevices = -2000044,
        OST_SpecialityEquipment = -2000046,
        OST_Stairs = -2000047,
        OST_StairsLandings = -2000048,
        OST_StairsRailing = -2000049,
        OST_StructuralColumns = -2000050,
        OST_StructuralFoundation = -2000051,
        OST_StructuralFraming = -2000052,
        OST_Topography = -2000053,
        OST_Views = -2000054,
        OST_VolumeOfInterest = -2000055,
        OST_Walls = -2000056,
        OST_Windows = -2000057
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_TYPE_NAME = -1000001,
        BASEPOINT_EASTWEST_PARAM = -1000002,
        BASEPOINT_ELEVATION_PARAM = -1000003,
        BASEPOINT_NORTHSOUTH_PARAM = -1000004,
        CURVE_ELEM_LENGTH = -1000005,
        FLOOR_HEIGHTABOVELEVEL_PARAM = -1000007,
        GENERIC_HEIGHT = -1000008,
        GENERIC_WIDTH = -1000009,
        HOST_AREA_COMPUTED = -1000010,
        HOST_PERIMETER_COMPUTED = -1000030,
        HOST_VOLUME_COMPUTED = -1000011,
        RBS_CURVE_DIAMETER_PARAM = -1000012,
        RBS_CURVE_SURFACE_AREA = -1000013,
        RBS_DUCT_BEND_ANGLE = -1000014,
        RBS_DUCT_SYSTEM_CALCULATION_PARAM = -1000016,
        RBS_EDITOR_CONTENT_BASE_ELEVATION = -1000017,
        RBS_PIPE_SYSTEM_CALCULATION_PARAM = -1000019,
        ROOF_LEVEL_OFFSET_PARAM = -1000020,
        ROOM_NAME = -1000021,
        ROOM_NUMBER = -1000022,
        SKETCH_HEIGHT_PARAM = -1000023,
        SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM = -1000024,
        SYMBOL_FAMILY_NAME_PARAM = -1000025,
        WALL_ATTR_WIDTH_PARAM = -1000026,
        WALL_USER_HEIGHT_PARAM = -1000027,
        WINDOW_HEIGHT = -1000028,
        WINDOW_WIDTH = -1000029
    }

    /// <summary>
    /// Revit also has StorageType.None = 0, which this stub lacks, so a default StorageType here
    /// names no member.
    /// </summary>
    public enum StorageType { Integer = 1, Double, String, ElementId }
    /// <summary>
    /// Revit's TransactionStatus also has Pending, Error and Proceed; this stub leaves them out.
    /// </summary>
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }
    public enum ViewFamily { Invalid, ThreeDimensional }
    public enum ViewDetailLevel { Undefined, Fine = 3 }
    public enum DisplayStyle { Undefined, Shading = 3 }
    public enum TemporaryViewMode { TemporaryHideIsolate }
    public enum WorksetKind { UserWorkset }
    public enum ParameterType { Invalid, BarDiameter = 8 }
}
