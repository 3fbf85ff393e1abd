// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): text notes placed in a view with a text
// note type.
namespace Autodesk.Revit.DB
{
    public class TextNoteOptions
    {
        public TextNoteOptions() { }
        public TextNoteOptions(ElementId typeId) { TypeId = typeId; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
    }

    public partial class TextNote
    {
        public XYZ Coord { get; private set; }
        public string Text { get; set; }
        public double Width { get; set; }
        public ElementId OwnerViewId { get; private set; }
        public TextNoteType TextNoteType => Document.GetElement(typeId) as TextNoteType;
        ElementId typeId;

        public override ElementId GetTypeId() => typeId;

        /// <summary>
        /// This stub accepts any width, but Revit rejects a width outside the range given by
        /// TextNote.GetMinimumAllowedWidth and GetMaximumAllowedWidth.
        /// </summary>
        public static TextNote Create(Document document, ElementId viewId, XYZ position, double width, string text, TextNoteOptions options)
        {
            if (!document.IsModifiable)
                throw new Exceptions.InvalidOperationException("Attempt to modify the model outside of transaction.");
            if (!(document.GetElement(viewId) is View))
                throw new Exceptions.ArgumentException("viewId is not a view of the document.");
            if (!(document.GetElement(options.TypeId) is TextNoteType))
                throw new Exceptions.ArgumentException("The type id in the options is not a text note type.");
            var note = new TextNote { Coord = position, Width = width, Text = text, OwnerViewId = viewId, typeId = options.TypeId };
            note.Category = Category.Of(BuiltInCategory.OST_TextNotes);
            return document.AddElement(note);
        }

        internal override string Describe() => $"\"{Text}\" at {Coord} in view {OwnerViewId}, type {typeId}";
    }
}
