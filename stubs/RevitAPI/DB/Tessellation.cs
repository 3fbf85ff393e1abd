// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the tessellated shape builder, which
// turns faces given as vertex loops into a mesh (each face split into a fan of triangles).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class TessellatedFace
    {
        public TessellatedFace(IList<XYZ> vertices, ElementId materialId)
        {
            Vertices = vertices.ToList();
            MaterialId = materialId;
        }

        public IList<XYZ> Vertices { get; }
        public ElementId MaterialId { get; }
    }

    public class TessellatedShapeBuilder
    {
        readonly List<TessellatedFace> faces = new List<TessellatedFace>();
        bool setOpen, built;
        TessellatedShapeBuilderResult result;

        public void OpenConnectedFaceSet(bool isSolid)
        {
            if (setOpen) throw new Exceptions.InvalidOperationException("A face set is already open.");
            setOpen = true;
        }

        public void AddFace(TessellatedFace face)
        {
            if (!setOpen) throw new Exceptions.InvalidOperationException("No face set is open.");
            faces.Add(face);
        }

        public void CloseConnectedFaceSet()
        {
            if (!setOpen) throw new Exceptions.InvalidOperationException("No face set is open.");
            setOpen = false;
        }

        public void Build()
        {
            if (setOpen) throw new Exceptions.InvalidOperationException("The face set is still open.");
            var triangles = new List<XYZ>();
            foreach (var face in faces)
                for (int i = 1; i + 1 < face.Vertices.Count; i++)
                    triangles.AddRange(new[] { face.Vertices[0], face.Vertices[i], face.Vertices[i + 1] });
            // The result is always one mesh of fan triangles, or an empty list; Revit's builder
            // can return a solid, depending on its target and fallback, and the isSolid flag given
            // when a set is opened is ignored here.
            result = new TessellatedShapeBuilderResult(triangles.Count == 0 ? new List<GeometryObject>() : new List<GeometryObject> { new Mesh(triangles) });
            built = true;
        }

        public TessellatedShapeBuilderResult GetBuildResult()
        {
            if (!built) throw new Exceptions.InvalidOperationException("The shape has not been built.");
            return result;
        }
    }

    public class TessellatedShapeBuilderResult
    {
        readonly IList<GeometryObject> objects;
        internal TessellatedShapeBuilderResult(IList<GeometryObject> objects) { this.objects = objects; }
        public IList<GeometryObject> GetGeometricalObjects() => objects;
    }
}
