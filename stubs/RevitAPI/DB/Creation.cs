// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the creation objects of documents and
// of the application. Each part of the stand-in adds its New* methods to these partial classes.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
    public abstract partial class ItemFactoryBase
    {
        internal readonly DB.Document document;
        internal ItemFactoryBase(DB.Document document) { this.document = document; }
    }

    /// <summary>Creation in a project document (<c>Document.Create</c>).</summary>
    public partial class Document : ItemFactoryBase
    {
        internal Document(DB.Document document) : base(document) { }
    }

    /// <summary>Creation in a family document (<c>Document.FamilyCreate</c>).</summary>
    public partial class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DB.Document document) : base(document) { }
    }

    /// <summary>Creation of geometry objects (<c>Application.Create</c>).</summary>
    public partial class Application
    {
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        Creation.Document create;
        Creation.FamilyItemFactory familyCreate;
        public Creation.Document Create => create ?? (create = new Creation.Document(this));
        public Creation.FamilyItemFactory FamilyCreate => IsFamilyDocument ? familyCreate ?? (familyCreate = new Creation.FamilyItemFactory(this)) : null;
    }

    public partial class Element
    {
        /// <summary>Moves the element by a vector; elements with a location override it.</summary>
        internal virtual void Move(XYZ translation) { }
    }

    public static partial class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
            => document.GetElement(elementToMove)?.Move(translation);
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        Creation.Application create;
        public Creation.Application Create => create ?? (create = new Creation.Application());
    }
}
