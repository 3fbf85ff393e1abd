// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): parameters stored as values, and categories.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        BOUNDARY_DIRECTION_ROT_X = -1000,
        BOUNDARY_DIRECTION_ROT_Y = -1001,
        BOUNDARY_DIRECTION_ROT_Z = -1002,
        BOUNDARY_DIRECTION_X = -1003,
        BOUNDARY_DIRECTION_Y = -1004,
        BOUNDARY_DIRECTION_Z = -1005,
        BOUNDARY_RESTRAINT_ROT_X = -1006,
        BOUNDARY_RESTRAINT_ROT_Y = -1007,
        BOUNDARY_RESTRAINT_ROT_Z = -1008,
        BOUNDARY_RESTRAINT_X = -1009,
        BOUNDARY_RESTRAINT_Y = -1010,
        BOUNDARY_RESTRAINT_Z = -1011,
        DATUM_TEXT = -1014,
        END_EXTENSION = -1015,
        END_Y_OFFSET_VALUE = -1016,
        END_Z_OFFSET_VALUE = -1017,
        FAMILY_BASE_LEVEL_PARAM = -1018,
        FAMILY_TOP_LEVEL_PARAM = -1019,
        FLOOR_ATTR_THICKNESS_PARAM = -1020,
        LEVEL_BASE_ELEVATION = -1021,
        LEVEL_PARAM = -1022,
        LINE_COLOR = -1023,
        LINE_PEN = -1024,
        LOAD_IS_REACTION = -1025,
        LOAD_LINEAR_FORCE_FX2 = -1026,
        LOAD_LINEAR_FORCE_FY2 = -1027,
        LOAD_LINEAR_FORCE_FZ2 = -1028,
        POINT_NUMBER_PARAM = -1029,
        RBS_FINISH_ROOM_PARAM = -1030,
        START_EXTENSION = -1031,
        START_Y_OFFSET_VALUE = -1032,
        START_Z_OFFSET_VALUE = -1033,
        STRUCTURAL_FLOOR_CORE_THICKNESS = -1034,
        STRUCTURAL_FRAME_CUT_LENGTH = -1035,
        STRUCTURAL_FRAME_REL_CUT2_PARAM = -1036,
        STRUCTURAL_MATERIAL_PARAM = -1037,
        STRUCTURAL_BEND_DIR_ANGLE = -1300,
        INSTANCE_REFERENCE_LEVEL_PARAM = -1301,
        WALL_USER_HEIGHT_PARAM = -1302,
        WALL_BASE_CONSTRAINT = -1303,
        FLOOR_HEIGHTABOVELEVEL_PARAM = -1304,
        FAMILY_BASE_LEVEL_OFFSET_PARAM = -1318,
        FAMILY_TOP_LEVEL_OFFSET_PARAM = -1319,
        TEXT_SIZE = -1038,
        TEXT_STYLE_TABS = -1039,
        WALL_BASE_OFFSET = -1040,
        WALL_TOP_OFFSET = -1041,
        YZ_JUSTIFICATION = -1042,
        Y_OFFSET_VALUE = -1043,
        Z_OFFSET_VALUE = -1044,
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_GenericModel = -2000,
        OST_Levels = -2001,
        OST_Materials = -2002,
        OST_StructuralColumns = -2003,
        OST_StructuralFraming = -2004,
        OST_Walls = -2005,
        OST_Floors = -2006,
        OST_Grids = -2007,
        OST_TextNotes = -2008,
        OST_Dimensions = -2009,
        OST_CLines = -2010,
        OST_StructuralFoundation = -2011,
        OST_AnalyticalMember = -2012,
        OST_AnalyticalPanel = -2013,
        OST_PointLoads = -2014,
        OST_LineLoads = -2015,
        OST_AreaLoads = -2016,
        OST_BoundaryConditions = -2017,
        OST_Views = -2018,
        OST_Extrusions = -2019,
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public class Parameter
    {
        object stored;
        // Read-only parameters that the element works out read their value from it.
        object value { get => Element.ComputedParameter(Definition.Name) ?? stored; set => stored = value; }

        internal Parameter(Element element, string name) { Element = element; Definition = new Definition(name); }

        public Element Element { get; }
        public Definition Definition { get; }
        /// <summary>
        /// This is always false in this stub. Parameters that the element computes accept Set, but
        /// reads still return the computed value. Revit reports true for read-only parameters and
        /// does not let them be set.
        /// </summary>
        public bool IsReadOnly => false;
        public bool HasValue => value != null;
        /// <summary>
        /// The type follows whatever value is held, so it changes with each Set of another type and
        /// is None before any value. A Revit parameter keeps one fixed storage type.
        /// </summary>
        public StorageType StorageType =>
            value is double ? StorageType.Double : value is int ? StorageType.Integer :
            value is string ? StorageType.String : value is ElementId ? StorageType.ElementId : StorageType.None;

        public bool Set(double v) { value = v; return true; }
        public bool Set(int v) { value = v; return true; }
        public bool Set(string v) { value = v; return true; }
        public bool Set(ElementId v) { value = v; return true; }
        /// <summary>Sets the value from its display text (kept as the text).</summary>
        public bool SetValueString(string text) { value = text; return true; }
        /// <summary>The unit a length value shows in: the document's length unit.</summary>
        public ForgeTypeId GetUnitTypeId() => value is double ? Element.Document?.GetUnits().LengthUnit : null;

        public double AsDouble() => value is double d ? d : value is int i ? i : 0;
        public int AsInteger() => value is int i ? i : value is double d ? (int)d : 0;
        public string AsString() => value as string;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
        public string AsValueString() => Element.ValueString(this) ?? AsStoredValueString();
        // A length shows in the document's length unit, as Revit formats it.
        string AsStoredValueString() => value is double d ? (GetUnitTypeId() is ForgeTypeId unit ? UnitUtils.ConvertFromInternalUnits(d, unit) : d).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) : value?.ToString();
    }

    public class ParameterSet : List<Parameter>
    {
        public ParameterSet() { }
        internal ParameterSet(IEnumerable<Parameter> parameters) : base(parameters) { }
        public int Size => Count;
    }

    public partial class Category
    {
        static readonly Dictionary<BuiltInCategory, Category> categories = new Dictionary<BuiltInCategory, Category>();

        Category(BuiltInCategory builtIn) { Id = new ElementId(builtIn); BuiltInCategory = builtIn; Name = builtIn.ToString().Substring(4); }

        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public Material Material { get; set; }

        /// <summary>
        /// The document is ignored. One Category object per built-in value is made on first use and
        /// shared by all documents, so every value gives a category. Revit can return null for a
        /// category the document lacks.
        /// </summary>
        public static Category GetCategory(Document document, BuiltInCategory builtIn) => Of(builtIn);

        internal static Category Of(BuiltInCategory builtIn)
        {
            if (!categories.TryGetValue(builtIn, out var c)) categories[builtIn] = c = new Category(builtIn);
            return c;
        }
    }
}
