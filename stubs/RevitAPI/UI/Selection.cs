// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): picking elements in the active document.
// The stand-in's user picks every element that the selection filter allows, then finishes.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        readonly Document document;
        internal Selection(Document document) { this.document = document; }

        /// <summary>References to the elements the user picked: all the model's elements that the filter allows.</summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
            => document.AllElements.Where(e => !(e is ElementType) && selectionFilter.AllowElement(e)).Select(e => new Reference(e)).ToList();
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        public Selection.Selection Selection => new Selection.Selection(Document);
    }
}
