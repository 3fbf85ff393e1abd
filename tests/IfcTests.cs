/*
 * Tests the ConvertIFC command and IFCSelectionFilter against small in-memory documents. The
 * helpers build boxes, direct shapes and family instances inside a started transaction. The
 * command is run through RevitHost once the document is activated. The first test checks the new
 * line shapes, their identity text, the end points written to the log file and that the ribbon is
 * enabled afterwards. The second test checks which kinds of geometry the filter accepts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using NorteTec.Models;
using Xunit;

namespace SeldeZa.Tests
{
    public class IfcTests
    {
        /// <summary>
        /// Builds a rectangle at min.Z from four corners and extrudes it up by size.Z; the modulo
        /// joins corner 3 back to corner 0 to close the loop, so min (0,0,0) with size (10,1,3)
        /// spans (0,0,0) to (10,1,3).
        /// </summary>
        static Solid Box(XYZ min, XYZ size)
        {
            var c = new[] { min, min + new XYZ(size.X, 0, 0), min + new XYZ(size.X, size.Y, 0), min + new XYZ(0, size.Y, 0) };
            var loop = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(c[i], c[(i + 1) % 4])).ToList());
            return Solid.Prism(new List<CurveLoop> { loop }, new XYZ(0, 0, size.Z));
        }

        static DirectShape Shape(Document doc, BuiltInCategory category, params GeometryObject[] shape)
        {
            var ds = DirectShape.CreateElement(doc, new ElementId(category));
            ds.SetShape(shape);
            return ds;
        }

        /// <summary>
        /// The geometry is held by a new FamilySymbol in local coordinates and reaches the model
        /// through the instance's placement transform; the instance is always categorized as a
        /// structural column.
        /// </summary>
        static FamilyInstance Instance(Document doc, Transform placement, params GeometryObject[] symbolGeometry)
        {
            var symbol = doc.AddElement(new FamilySymbol());
            symbol.symbolGeometry.AddRange(symbolGeometry);
            return doc.AddElement(new FamilyInstance { Symbol = symbol, Category = Category.GetCategory(doc, BuiltInCategory.OST_StructuralColumns), placement = placement });
        }

        /// <summary>
        /// A single-face mesh with no solid, for elements whose only geometry is a mesh.
        /// </summary>
        static readonly Mesh Triangle = new Mesh(new[] { XYZ.Zero, XYZ.BasisX, XYZ.BasisY });

        [Fact]
        public void ConvertIfcMakesAShapeFromTheLongestEdgeOfEachPickedSolid()
        {
            var doc = new Document { Title = "IfcTest" };
            DirectShape wall, mesh;
            FamilyInstance column;
            using (var tran = new Transaction(doc))
            {
                tran.Start();
                // The wall box's longest edge is its 10 ft length along X, so the expected centre
                // line runs at y 0.5, z 1.5, half its width and height.
                wall = Shape(doc, BuiltInCategory.OST_Walls, Box(XYZ.Zero, new XYZ(10, 1, 3)));
                // The column box is centred on its local origin and 12 ft tall; after the
                // translation its centre line runs from (20,5,0) to (20,5,12).
                column = Instance(doc, Transform.CreateTranslation(new XYZ(20, 5, 0)), Box(new XYZ(-0.5, -0.5, 0), new XYZ(1, 1, 12)));
                mesh = Shape(doc, BuiltInCategory.OST_GenericModel, Triangle);
                // A level carries no solid, so it should produce no shape.
                doc.AddElement(new Level { Name = "Level 1", Category = Category.GetCategory(doc, BuiltInCategory.OST_Levels) });
                tran.Commit();
            }
            // Snapshot of the elements before the run, so that Except leaves only what the command
            // created.
            var before = doc.AllElements.ToList();
            var log = Path.Combine("D:", "jsmith", "IfcTest.txt");
            // the log's folder is made when missing
            if (Directory.Exists(Path.GetDirectoryName(log))) Directory.Delete(Path.GetDirectoryName(log), true);
            var uiApplication = RevitHost.Program.Start();
            uiApplication.Activate(doc);

            Assert.True(RevitHost.Program.Run(uiApplication, "ConvertIFC", new Dictionary<string, string>()));

            // One line shape for the wall and one for the column, each at its element's centre; none for the mesh.
            var shapes = doc.AllElements.Except(before).Cast<DirectShape>().ToList();
            Assert.Equal(2, shapes.Count);
            var boxes = shapes.Select(s => s.get_BoundingBox(null)).ToList();
            // The shapes come back in the order their source elements were added, so the wall's
            // line comes first.
            Assert.Equal("(0, 0.5, 1.5) (10, 0.5, 1.5)", boxes[0].Min + " " + boxes[0].Max);
            Assert.Equal("(20, 5, 0) (20, 5, 12)", boxes[1].Min + " " + boxes[1].Max);
            Assert.All(shapes, s => Assert.IsAssignableFrom<Line>(s.get_Geometry(new Options()).Single()));
            // Each new shape's DATUM_TEXT holds the source category name, then a comma, and ends
            // with the source element's id.
            var identities = shapes.Select(s => s.get_Parameter(BuiltInParameter.DATUM_TEXT).AsString()).ToList();
            Assert.StartsWith("Walls,", identities[0]);
            Assert.EndsWith("," + wall.Id, identities[0]);
            Assert.StartsWith("StructuralColumns,", identities[1]);
            Assert.EndsWith("," + column.Id, identities[1]);
            // The log holds a Min and a Max line per shape, in the same order as the shapes.
            Assert.Equal(new[] { "Min 0,0.5,1.5", "Max 10,0.5,1.5", "Min 20,5,0", "Max 20,5,12" }, File.ReadAllLines(log));
            Assert.All(uiApplication.GetRibbonPanels().Single().GetItems(), item => Assert.True(item.Enabled));
        }

        [Fact]
        public void SelectionFilterAllowsElementsWithASolidOrAMesh()
        {
            var doc = new Document();
            var filter = new IFCSelectionFilter();
            using (var tran = new Transaction(doc))
            {
                tran.Start();
                var box = Box(XYZ.Zero, new XYZ(1, 2, 3));
                var line = Line.CreateBound(XYZ.Zero, XYZ.BasisZ);

                // A solid or a mesh is accepted whether it is held directly by a DirectShape or
                // through a family symbol; lines, empty symbols and levels are refused.
                Assert.True(filter.AllowElement(Shape(doc, BuiltInCategory.OST_GenericModel, box)));
                Assert.True(filter.AllowElement(Shape(doc, BuiltInCategory.OST_GenericModel, Triangle)));
                Assert.True(filter.AllowElement(Instance(doc, Transform.CreateTranslation(XYZ.BasisX), box)));
                Assert.False(filter.AllowElement(Instance(doc, Transform.Identity, line)));
                Assert.False(filter.AllowElement(Shape(doc, BuiltInCategory.OST_GenericModel, line)));
                Assert.False(filter.AllowElement(Instance(doc, Transform.Identity)));
                Assert.False(filter.AllowElement(doc.AddElement(new Level())));
                tran.Commit();
            }
        }
    }
}
