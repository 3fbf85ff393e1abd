// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): a set of elements, as commands receive
// it and as the add-in hands elements on.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ElementSet : List<Element>
    {
        public bool Insert(Element element)
        {
            if (Contains(element)) return false;
            Add(element);
            return true;
        }
    }
}
