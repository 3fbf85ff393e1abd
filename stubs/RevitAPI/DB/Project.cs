// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the project document's parts: what a new
// project holds (Level 1, default wall, floor and text types, the "{3D}" view), units, levels, grids,
// materials, wall and floor types with compound structures, walls and floors, locations, filters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>
        /// Every document here starts metric. In Revit a new document takes its units from its
        /// template.
        /// </summary>
        Units units = new Units(UnitSystem.Metric);
        internal readonly Dictionary<ElementTypeGroup, ElementId> defaultTypes = new Dictionary<ElementTypeGroup, ElementId>();

        public View ActiveView { get; internal set; }

        public Units GetUnits() => units;
        public void SetUnits(Units units) { this.units = units; }

        public ElementId GetDefaultElementTypeId(ElementTypeGroup defaultTypeId)
            => defaultTypes.TryGetValue(defaultTypeId, out var id) && GetElement(id) != null ? id : ElementId.InvalidElementId;

        partial void SeedProjectParts()
        {
            AddElement(new Level { Name = "Level 1", Elevation = 0 });
            var wallType = AddElement(new WallType { Name = "Generic - 200mm", structure = CompoundStructure.SingleCore(0.2 / 0.3048) });
            defaultTypes[ElementTypeGroup.WallType] = wallType.Id;
            var floorType = AddElement(new FloorType { Name = "Generic 300mm", structure = CompoundStructure.SingleCore(0.3 / 0.3048) });
            defaultTypes[ElementTypeGroup.FloorType] = floorType.Id;
            var textType = AddElement(new TextNoteType { Name = "2.5mm Arial" });
            defaultTypes[ElementTypeGroup.TextNoteType] = textType.Id;
            ActiveView = AddElement(new View3D { Name = "{3D}" });
        }

        internal static string Num(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
        internal static string Point(XYZ p) => p == null ? "-" : $"({Num(p.X)}, {Num(p.Y)}, {Num(p.Z)})";
    }

    public enum ElementTypeGroup { WallType, FloorType, TextNoteType }

    public enum UnitSystem { Metric, Imperial }
    public enum DecimalSymbol { Dot, Comma }
    public enum DigitGroupingSymbol { Dot, Comma, Space, Apostrophe, Tick }

    /// <summary>The document's units: metric shows lengths in millimetres, imperial in feet.</summary>
    public class Units
    {
        public Units(UnitSystem unitSystem) { UnitSystem = unitSystem; }
        public UnitSystem UnitSystem { get; }
        public DecimalSymbol DecimalSymbol { get; set; } = DecimalSymbol.Dot;
        public DigitGroupingSymbol DigitGroupingSymbol { get; set; } = DigitGroupingSymbol.Comma;
        internal ForgeTypeId LengthUnit => UnitSystem == UnitSystem.Metric ? UnitTypeId.Millimeters : UnitTypeId.Feet;
    }

    public partial class Level
    {
        public double Elevation { get; internal set; }

        /// <summary>A new level at an elevation, named after the levels already there.</summary>
        public static Level Create(Document document, double elevation)
        {
            int count = new FilteredElementCollector(document).OfClass(typeof(Level)).GetElementCount();
            return document.AddElement(new Level { Name = "Level " + (count + 1), Elevation = elevation });
        }

        internal override string Describe() => "elevation " + Document.Num(Elevation) + " ft";
    }

    public partial class Grid : Element
    {
        public Curve Curve { get; internal set; }

        public static Grid Create(Document document, Line line)
        {
            var grid = new Grid { Curve = line, Category = Category.Of(BuiltInCategory.OST_Grids) };
            int count = new FilteredElementCollector(document).OfClass(typeof(Grid)).GetElementCount();
            grid.Name = (count + 1).ToString();
            return document.AddElement(grid);
        }

        internal override string Describe() => "from " + Document.Point(Curve.GetEndPoint(0)) + " to " + Document.Point(Curve.GetEndPoint(1));
    }

    public partial class View3D : View { }

    public partial class TextNoteType : ElementType { }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        /// <summary>
        /// This is always true in this stub. In Revit a Color can be invalid and then reports
        /// false.
        /// </summary>
        public bool IsValid => true;
        public override string ToString() => $"RGB {Red}-{Green}-{Blue}";
    }

    public partial class Material : Element
    {
        public Color Color { get; set; } = new Color(127, 127, 127);
        public string MaterialClass { get; set; } = "";
        public string MaterialCategory { get; set; } = "";
        public ElementId StructuralAssetId { get; set; } = ElementId.InvalidElementId;

        public static ElementId Create(Document document, string name)
        {
            if (new FilteredElementCollector(document).OfClass(typeof(Material)).Any(m => m.Name == name))
                throw new Exceptions.ArgumentException("The name is already in use for a material: " + name);
            return document.AddElement(new Material { Name = name, Category = Category.Of(BuiltInCategory.OST_Materials) }).Id;
        }

        public Material Duplicate(string name)
        {
            var copy = Document.GetElement(Create(Document, name)) as Material;
            copy.Color = Color; copy.MaterialClass = MaterialClass; copy.MaterialCategory = MaterialCategory; copy.StructuralAssetId = StructuralAssetId;
            return copy;
        }

        internal override string Describe() => $"class {MaterialClass}, {Color}";
    }

    /// <summary>The element that holds a material's structural asset.</summary>
    public partial class PropertySetElement : Element
    {
        internal StructuralAsset asset;
        public StructuralAsset GetStructuralAsset() => asset;
    }

    public partial class StructuralAsset
    {
        public XYZ YoungModulus { get; set; } = XYZ.Zero;
        public XYZ PoissonRatio { get; set; } = XYZ.Zero;
        public double MinimumYieldStress { get; set; }
        public double MinimumTensileStrength { get; set; }
        public double Density { get; set; }
    }

    public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width; Function = function; MaterialId = materialId;
        }
        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
    }

    /// <summary>The layers of a wall or floor type; the types hand out copies, set back by SetCompoundStructure.</summary>
    public class CompoundStructure
    {
        readonly List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();
        int firstCore, lastCore;

        internal static CompoundStructure SingleCore(double width)
        {
            var s = new CompoundStructure();
            s.layers.Add(new CompoundStructureLayer(width, MaterialFunctionAssignment.Structure, ElementId.InvalidElementId));
            return s;
        }

        internal CompoundStructure Copy()
        {
            var s = new CompoundStructure { firstCore = firstCore, lastCore = lastCore };
            s.layers.AddRange(layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId)));
            return s;
        }

        public IList<CompoundStructureLayer> GetLayers() => layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId)).ToList();
        public int GetFirstCoreLayerIndex() => firstCore;
        public int GetLastCoreLayerIndex() => lastCore;
        public void SetLayerWidth(int layerIdx, double width)
        {
            if (layerIdx < 0 || layerIdx >= layers.Count) throw new Exceptions.ArgumentOutOfRangeException("layerIdx");
            layers[layerIdx].Width = width;
        }
        /// <summary>
        /// Unlike SetLayerWidth, GetMaterialId and SetMaterialId check no range here. A bad index
        /// throws the list's System.ArgumentOutOfRangeException rather than the Revit exception
        /// that Revit throws for an invalid layer index.
        /// </summary>
        public ElementId GetMaterialId(int layerIdx) => layers[layerIdx].MaterialId;
        public void SetMaterialId(int layerIdx, ElementId materialId) => layers[layerIdx].MaterialId = materialId;
        public double GetWidth() => layers.Sum(l => l.Width);
    }

    public partial class WallType
    {
        internal CompoundStructure structure;
        public CompoundStructure GetCompoundStructure() => structure.Copy();
        public void SetCompoundStructure(CompoundStructure structure) { this.structure = structure.Copy(); }
        internal override void CopyTo(ElementType copy) => ((WallType)copy).structure = structure.Copy();
        public double Width => structure.GetWidth();
        internal override string Describe() => "width " + Document.Num(Width) + " ft";
    }

    public partial class FloorType : ElementType
    {
        internal CompoundStructure structure;
        public CompoundStructure GetCompoundStructure() => structure.Copy();
        public void SetCompoundStructure(CompoundStructure structure) { this.structure = structure.Copy(); }
        internal override void CopyTo(ElementType copy) => ((FloorType)copy).structure = structure.Copy();
        internal override string Describe() => "thickness " + Document.Num(structure.GetWidth()) + " ft";
    }

    public abstract partial class Location { }

    public partial class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; internal set; }
        public double Rotation { get; internal set; }

        /// <summary>Rotates the point about an axis; a vertical axis through it turns the element.</summary>
        public bool Rotate(Line axis, double angle)
        {
            var t = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin);
            Point = t.OfPoint(Point);
            if (axis.Direction.IsAlmostEqualTo(XYZ.BasisZ) || axis.Direction.IsAlmostEqualTo(-XYZ.BasisZ))
                Rotation += axis.Direction.Z > 0 ? angle : -angle;
            Rotated?.Invoke(t);
            return true;
        }

        internal Action<Transform> Rotated;
    }

    public partial class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; set; }
    }

    public partial class Element
    {
        public Location Location { get; internal set; }
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        readonly ElementId categoryId;
        public ElementCategoryFilter(BuiltInCategory category) { categoryId = new ElementId(category); }
        public ElementCategoryFilter(ElementId categoryId) { this.categoryId = categoryId; }
        internal override bool Passes(Element element) => element.Category != null && element.Category.Id == categoryId;
    }

    /// <summary>A part of a transaction: a roll-back drops what was added since its start.</summary>
    public class SubTransaction : IDisposable
    {
        readonly Document document;
        HashSet<long> before;
        TransactionStatus status = TransactionStatus.Uninitialized;

        public SubTransaction(Document document) { this.document = document; }

        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status == TransactionStatus.Started;

        /// <summary>
        /// A second Start on a sub-transaction that is already started is not refused here; it only
        /// retakes the snapshot of element ids. Revit throws in that case.
        /// </summary>
        public TransactionStatus Start()
        {
            if (document.openTransaction == null) throw new Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
            before = new HashSet<long>(document.AllElements.Select(e => e.Id.Value));
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The sub-transaction has not been started.");
            return status = TransactionStatus.Committed;
        }

        /// <summary>
        /// Rolling back here only deletes elements whose ids were not in the snapshot taken by
        /// Start. Changes to existing elements and any deletions stay. Revit's roll-back undoes
        /// every change made within the sub-transaction.
        /// </summary>
        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The sub-transaction has not been started.");
            foreach (var id in document.AllElements.Select(e => e.Id).Where(id => !before.Contains(id.Value)).ToList()) document.Delete(id);
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentOutOfRangeException : System.ArgumentOutOfRangeException
    {
        public ArgumentOutOfRangeException(string paramName) : base(paramName) { }
    }
}
