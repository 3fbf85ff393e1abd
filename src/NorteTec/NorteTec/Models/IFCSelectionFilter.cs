/*
 * Lets a Revit pick operation accept only elements whose geometry holds a Solid or a Mesh, while
 * every reference pick is rejected. AllowElement delegates to genericFilterMethod and turns any
 * exception into a rejection.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;

namespace NorteTec.Models
{
    public class IFCSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            try
            {
                return genericFilterMethod(elem);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }

        public bool genericFilterMethod(Element elem)
        {
            Options geo_Options = new Options();
            geo_Options.ComputeReferences = true;
            GeometryElement gElem = elem.get_Geometry(geo_Options);
            // Elements with no geometry are rejected.
            if (null == gElem)
            {
                return false;
            }

            // Handle nested geometry instance objects:

            if (1 == gElem.Count() && gElem.First() is GeometryInstance)
            {
                gElem = (gElem.First()
                  as GeometryInstance).GetInstanceGeometry();
            }
            foreach (GeometryObject gObj in gElem)
            {
                if (gObj is Solid || gObj is Mesh)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
