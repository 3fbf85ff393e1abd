// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): walls and floors (slabs). Their geometry is
// the prism of their profile: a wall's footprint (its line widened by its type's width) raised by its height
// from its level plus base offset; a floor's outline at its level (tilted by its slope arrow) down by its type's
// thickness.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Wall : Element
    {
        ElementId typeId;

        public WallType WallType => Document.GetElement(typeId) as WallType;
        public override ElementId GetTypeId() => typeId;
        public bool Flipped { get; internal set; }
        public bool Structural { get; internal set; }

        /// <summary>
        /// Unlike Revit, which throws when a document is changed outside an open transaction, this
        /// stub does not check document.IsModifiable here, though its TextNote.Create does.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            if (!(document.GetElement(wallTypeId) is WallType type)) throw new Exceptions.ArgumentException("wallTypeId is not a wall type.");
            if (!(document.GetElement(levelId) is Level)) throw new Exceptions.ArgumentException("levelId is not a level.");
            if (height <= 0) throw new Exceptions.ArgumentOutOfRangeException("height");
            var wall = new Wall { typeId = wallTypeId, Name = type.Name, LevelId = levelId, Flipped = flip, Structural = structural };
            wall.Category = Category.Of(BuiltInCategory.OST_Walls);
            wall.Location = new LocationCurve(curve);
            document.AddElement(wall);
            wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).Set(levelId);
            wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(offset);
            wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(height);
            return wall;
        }

        double BaseElevation => ((Level)Document.GetElement(LevelId)).Elevation + get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble();
        double Height => get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();

        /// <summary>
        /// The prism is neither joined to nor cut by neighbouring walls, floors or openings, unlike
        /// Revit's wall geometry.
        /// </summary>
        internal override IEnumerable<GeometryObject> Geometry()
        {
            var line = ((LocationCurve)Location).Curve;
            var z = BaseElevation;
            var a = new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, z);
            var b = new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, z);
            var side = (b - a).CrossProduct(XYZ.BasisZ).Normalize() * (WallType.Width / 2);
            var loop = CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(a + side, b + side), Line.CreateBound(b + side, b - side),
                Line.CreateBound(b - side, a - side), Line.CreateBound(a - side, a + side),
            });
            yield return Solid.Prism(new List<CurveLoop> { loop }, new XYZ(0, 0, Height), f => new Reference(this));
        }

        internal override string Describe()
        {
            var line = ((LocationCurve)Location).Curve;
            return $"wall on {Document.GetElement(LevelId)?.Name}, base {Document.Num(BaseElevation)} ft, height {Document.Num(Height)} ft, " +
                   $"thickness {Document.Num(WallType.Width)} ft, line {Document.Point(line.GetEndPoint(0))} to {Document.Point(line.GetEndPoint(1))}";
        }
    }

    public partial class Floor : Element
    {
        ElementId typeId;
        List<CurveLoop> profile;
        Line slopeArrow;
        double slope;

        public FloorType FloorType => Document.GetElement(typeId) as FloorType;
        public override ElementId GetTypeId() => typeId;
        public bool Structural { get; internal set; }

        /// <summary>
        /// isFoundation is ignored in this stub, which gives the default floor type either way,
        /// while Revit gives the default foundation slab type when it is true.
        /// </summary>
        public static ElementId GetDefaultFloorType(Document document, bool isFoundation) => document.GetDefaultElementTypeId(ElementTypeGroup.FloorType);

        /// <summary>
        /// As in Wall.Create, this stub makes no transaction check, unlike Revit.
        /// </summary>
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId, bool isStructural, Line slopeArrow, double slope)
        {
            if (!(document.GetElement(floorTypeId) is FloorType type)) throw new Exceptions.ArgumentException("floorTypeId is not a floor type.");
            if (!(document.GetElement(levelId) is Level)) throw new Exceptions.ArgumentException("levelId is not a level.");
            if (profile.Count == 0 || profile.Any(l => l.IsOpen())) throw new Exceptions.ArgumentException("The profile must be closed curve loops.");
            var floor = new Floor { typeId = floorTypeId, Name = type.Name, LevelId = levelId, Structural = isStructural, profile = profile.ToList(), slopeArrow = slopeArrow, slope = slope };
            floor.Category = Category.Of(BuiltInCategory.OST_Floors);
            document.AddElement(floor);
            floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Set(0.0);
            return floor;
        }

        double TopElevation => ((Level)Document.GetElement(LevelId)).Elevation + get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble();
        double Thickness => FloorType.GetCompoundStructure().GetWidth();

        // The outline on the floor's top: at its level, raised along the slope arrow by the slope.
        XYZ OnTop(XYZ p)
        {
            double z = TopElevation;
            if (slopeArrow != null && slope != 0)
            {
                var start = slopeArrow.GetEndPoint(0);
                var run = new XYZ(slopeArrow.Direction.X, slopeArrow.Direction.Y, 0).Normalize();
                z += slope * new XYZ(p.X - start.X, p.Y - start.Y, 0).DotProduct(run);
            }
            return new XYZ(p.X, p.Y, z);
        }

        internal List<CurveLoop> TopProfile()
            => profile.Select(l => CurveLoop.Create(l.Select(c => (Curve)Line.CreateBound(OnTop(c.GetEndPoint(0)), OnTop(c.GetEndPoint(1)))).ToList())).ToList();

        internal override IEnumerable<GeometryObject> Geometry()
        {
            yield return Solid.Prism(TopProfile(), new XYZ(0, 0, -Thickness), f => new Reference(this));
        }

        internal override string Describe()
            => $"{(Structural ? "structural " : "")}floor on {Document.GetElement(LevelId)?.Name}, top {Document.Num(TopElevation)} ft, thickness {Document.Num(Thickness)} ft" +
               (slopeArrow != null && slope != 0 ? $", slope {Document.Num(slope)}" : "") +
               ", outline " + string.Join(" ", TopProfile()[0].Select(c => Document.Point(c.GetEndPoint(0))));
    }

    public partial class SketchPlane
    {
        /// <summary>A sketch plane on a level's (or reference plane's) plane.</summary>
        public static SketchPlane Create(Document document, ElementId planeId)
        {
            var host = document.GetElement(planeId);
            var plane = host is Level level ? Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, level.Elevation))
                      : (host as ReferencePlane)?.GetPlane() ?? throw new Exceptions.ArgumentException("planeId is not a level or reference plane.");
            return document.AddElement(new SketchPlane { Name = host.Name, plane = plane });
        }
    }
}
