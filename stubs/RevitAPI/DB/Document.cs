// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the document as an in-memory
// table of elements with ids, transactions that track their status, and the element collector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public class ElementId : IComparable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);
        public ElementId(long id) { Value = id; }
        public ElementId(int id) { Value = id; }
        public ElementId(BuiltInCategory category) { Value = (long)category; }
        public ElementId(BuiltInParameter parameter) { Value = (long)parameter; }
        public long Value { get; }
        public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
        public override bool Equals(object obj) => obj is ElementId o && o.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public partial class Element
    {
        internal readonly Dictionary<object, Parameter> parameters = new Dictionary<object, Parameter>();
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public virtual string Name { get; set; } = "";
        public Category Category { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        public Parameter get_Parameter(BuiltInParameter parameterId) => HasParameter(parameterId) ? Param(parameterId, parameterId.ToString()) : null;
        /// <summary>Whether the element has a built-in parameter; elements that know their set override it.</summary>
        internal virtual bool HasParameter(BuiltInParameter parameterId) => true;
        public Parameter LookupParameter(string name) => parameters.TryGetValue(name, out var p) ? p : null;
        public ParameterSet Parameters => new ParameterSet(parameters.Values.Distinct());

        /// <summary>The stored parameter under a key, made on first use.</summary>
        protected internal Parameter Param(object key, string name)
        {
            if (!parameters.TryGetValue(key, out var p))
            {
                p = new Parameter(this, name);
                parameters[key] = p;
                parameters[name] = p;
            }
            return p;
        }

        public override string ToString() => $"{GetType().Name} {Id} \"{Name}\"";
    }

    public class ElementType : Element
    {
        /// <summary>A new type of this kind under a name not yet in use; its parameters start unset, what else it copies its kind says.</summary>
        public ElementType Duplicate(string name)
        {
            // Unlike Revit, Duplicate here needs no open transaction.
            if (new FilteredElementCollector(Document).OfClass(GetType()).Any(t => t.Name == name))
                throw new Exceptions.ArgumentException("The name is already in use: " + name);
            var copy = (ElementType)Activator.CreateInstance(GetType());
            copy.Name = name;
            CopyTo(copy);
            return Document.AddElement(copy);
        }

        internal virtual void CopyTo(ElementType copy) { }
    }

    public partial class Document
    {
        readonly SortedDictionary<long, Element> elements = new SortedDictionary<long, Element>();
        long nextId = 1000;
        internal Transaction openTransaction;

        public string Title { get; internal set; } = "Project1";
        public string PathName { get; internal set; } = "";
        public bool IsFamilyDocument { get; internal set; }
        public bool IsModifiable => openTransaction != null;
        /// <summary>
        /// Always true in this stub, even after Close; in Revit a closed document is no longer
        /// valid.
        /// </summary>
        public bool IsValidObject => true;
        public ApplicationServices.Application Application { get; internal set; }

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.Value, out var e) ? e : null;

        internal IEnumerable<Element> AllElements => elements.Values;

        /// <summary>Adds an element to the table, giving it the next id.</summary>
        internal T AddElement<T>(T element) where T : Element
        {
            element.Document = this;
            element.Id = new ElementId(nextId++);
            elements[element.Id.Value] = element;
            openTransaction?.added.Add(element.Id.Value);
            return element;
        }

        /// <summary>
        /// The stub removes only the given id: it needs no open transaction (Revit throws outside
        /// one), deletes no dependent elements (Revit deletes them and returns their ids too), and
        /// is not undone by a rollback.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var removed = new List<ElementId>();
            if (elements.Remove(elementId.Value)) removed.Add(elementId);
            return removed;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds) => elementIds.SelectMany(Delete).ToList();

        /// <summary>
        /// Only elements added during the transaction are removed; changed or deleted elements stay
        /// as they are, while Revit undoes every change.
        /// </summary>
        internal void RollBack(Transaction transaction)
        {
            foreach (var id in transaction.added) elements.Remove(id);
        }

        public bool Close() => Close(false);
        /// <summary>
        /// The saveModified argument is ignored and nothing is written, and the stub always returns
        /// true.
        /// </summary>
        public bool Close(bool saveModified) { Application?.documents.Remove(this); return true; }

        public void Save() => SaveAs(PathName, new SaveAsOptions { OverwriteExistingFile = true });

        /// <summary>Writes a readable listing of the document: one line an element, then its parameters.</summary>
        public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions());
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            var full = Path.GetFullPath(filepath);
            if (File.Exists(full) && !options.OverwriteExistingFile)
                throw new Exceptions.InvalidOperationException("The file already exists: " + filepath);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            PathName = full;
            Title = Path.GetFileNameWithoutExtension(full);
            File.WriteAllText(full, Listing());
            Application?.savedDocuments.Remove(full);
            Application?.savedDocuments.Add(full, this);
        }

        public string Listing()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"# {(IsFamilyDocument ? "Family" : "Project")} document {Title}");
            foreach (var e in elements.Values)
            {
                sb.Append(e.Id).Append('\t').Append(e.GetType().Name).Append('\t').Append(e.Name);
                var detail = e.Describe();
                if (!string.IsNullOrEmpty(detail)) sb.Append('\t').Append(detail);
                sb.AppendLine();
                foreach (var p in e.parameters.Where(kv => kv.Key is string).Select(kv => kv.Value).Where(p => p.HasValue))
                    sb.Append("\t\t").Append(p.Definition.Name).Append(" = ").AppendLine(p.AsValueString() ?? "");
            }
            return sb.ToString();
        }
    }

    public partial class Element
    {
        /// <summary>What the listing that SaveAs writes shows of this element beside its name.</summary>
        internal virtual string Describe() => null;
    }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public class Transaction : IDisposable
    {
        readonly Document document;
        internal readonly List<long> added = new List<long>();

        /// <summary>
        /// The stub lets a transaction start with an empty name; Revit throws at Start when the
        /// name is empty.
        /// </summary>
        public Transaction(Document document) : this(document, "") { }
        public Transaction(Document document, string name) { this.document = document; Name = name; }

        public string Name { get; set; }
        TransactionStatus status = TransactionStatus.Uninitialized;

        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status == TransactionStatus.Started;

        public TransactionStatus Start()
        {
            if (document.openTransaction != null)
                throw new Exceptions.InvalidOperationException("A transaction is already open in this document.");
            document.openTransaction = this;
            added.Clear();
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name) { Name = name; return Start(); }

        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            document.openTransaction = null;
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            document.RollBack(this);
            document.openTransaction = null;
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    /// <summary>A rule that elements pass or not, for <c>FilteredElementCollector.WherePasses</c>.</summary>
    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        IEnumerable<Element> query;

        /// <summary>
        /// Unlike Revit, which throws when a collector is enumerated with no filter applied, this
        /// stub yields every element.
        /// </summary>
        public FilteredElementCollector(Document document) { query = document.AllElements.ToList(); }
        /// <summary>
        /// The view id is ignored, so all elements are collected, not only those visible in the
        /// view as in Revit.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document) { }

        public FilteredElementCollector OfClass(Type type) { query = query.Where(type.IsInstanceOfType); return this; }
        public FilteredElementCollector WherePasses(ElementFilter filter) { query = query.Where(filter.Passes); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { query = query.Where(e => !(e is ElementType)); return this; }

        public IList<Element> ToElements() => query.ToList();
        public ICollection<ElementId> ToElementIds() => query.Select(e => e.Id).ToList();
        public Element FirstElement() => query.FirstOrDefault();
        public int GetElementCount() => query.Count();

        public IEnumerator<Element> GetEnumerator() => query.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }
}
