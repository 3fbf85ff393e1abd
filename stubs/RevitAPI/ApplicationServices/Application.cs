// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the application session that
// opens and creates documents.
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        internal readonly List<Document> documents = new List<Document>();
        /// <summary>Documents saved in this session, by full path, for LoadFamily and OpenDocumentFile.</summary>
        internal readonly Dictionary<string, Document> savedDocuments = new Dictionary<string, Document>();

        public DocumentSet Documents => new DocumentSet(documents);

        /// <summary>A new project document, seeded as a project template would seed it.</summary>
        public Document NewProjectDocument(string templateFileName)
        {
            var doc = new Document { Application = this };
            doc.SeedProject();
            documents.Add(doc);
            return doc;
        }

        public Document OpenDocumentFile(string fileName)
        {
            var full = Path.GetFullPath(fileName);
            if (savedDocuments.TryGetValue(full, out var saved)) return saved;
            var doc = NewProjectDocument(fileName);
            // A file saved outside this session opens as a new project document at its path.
            if (File.Exists(full))
            {
                doc.PathName = full;
                doc.Title = Path.GetFileNameWithoutExtension(full.Replace('\\', '/'));
            }
            return doc;
        }

        internal Document Saved(string path) => savedDocuments.TryGetValue(Path.GetFullPath(path), out var d) ? d : null;
    }

    public class DocumentSet : List<Document>
    {
        internal DocumentSet(IEnumerable<Document> documents) : base(documents) { }
        public int Size => Count;
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>What a new project document holds; later parts add to it.</summary>
        partial void SeedProjectParts();
        internal void SeedProject() => SeedProjectParts();
    }
}
