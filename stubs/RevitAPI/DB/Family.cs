// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): family documents and families.
// NewFamilyDocument seeds what a column or framing template holds; the FamilyManager keeps the family's
// parameters and types; LoadFamily brings a family document saved in this session into a project as a
// Family with one FamilySymbol per family type, carrying the family's parameter values and solids.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>
        /// A new family document, seeded as the structural column and framing templates are: levels
        /// "Lower Ref. Level" (0) and "Upper Ref Level" (4000 mm), the plan view "Lower Ref. Level" and the
        /// elevation "Front", the vertical reference planes Left, Right, Front, Back, "Center (Front/Back)",
        /// "Center (Left/Right)" (2 ft square around the origin) and one unnamed horizontal reference plane at 0.
        /// </summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            var doc = new Document { Application = this, IsFamilyDocument = true, Title = "Family1" };
            doc.SeedFamily();
            documents.Add(doc);
            return doc;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        FamilyManager familyManager;
        Family ownerFamily;

        public FamilyManager FamilyManager => IsFamilyDocument ? familyManager : null;
        public Family OwnerFamily => IsFamilyDocument ? ownerFamily : null;

        internal void SeedFamily()
        {
            familyManager = new FamilyManager(this);
            ownerFamily = AddElement(new Family { Name = Title });
            AddElement(new Level { Name = "Lower Ref. Level" });
            AddElement(new Level { Name = "Upper Ref Level" });
            AddElement(new ViewPlan { Name = "Lower Ref. Level" });
            AddElement(new View { Name = "Front" });
            const double half = 1, reach = 3;
            ReferencePlane Plane(string name, XYZ bubble, XYZ free, XYZ cut)
                => AddElement(new ReferencePlane(bubble, free, cut) { Name = name });
            Plane("Left", new XYZ(-half, reach, 0), new XYZ(-half, -reach, 0), XYZ.BasisZ);
            Plane("Right", new XYZ(half, reach, 0), new XYZ(half, -reach, 0), XYZ.BasisZ);
            Plane("Front", new XYZ(-reach, -half, 0), new XYZ(reach, -half, 0), XYZ.BasisZ);
            Plane("Back", new XYZ(-reach, half, 0), new XYZ(reach, half, 0), XYZ.BasisZ);
            Plane("Center (Front/Back)", new XYZ(-reach, 0, 0), new XYZ(reach, 0, 0), XYZ.BasisZ);
            Plane("Center (Left/Right)", new XYZ(0, reach, 0), new XYZ(0, -reach, 0), XYZ.BasisZ);
            Plane(null, new XYZ(-reach, 0, 0), new XYZ(reach, 0, 0), XYZ.BasisY);
        }

        /// <summary>
        /// Loads a family document saved earlier in this session: a Family named after the file, with its
        /// category, and one FamilySymbol per family type holding the type's parameter values and the
        /// family's solids. False, with no family, when the file was not saved in this session or a family
        /// of that name is loaded already.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            var source = Application?.Saved(filename);
            if (source == null || !source.IsFamilyDocument) return false;
            var name = Path.GetFileNameWithoutExtension(filename.Replace('\\', '/'));
            if (AllElements.OfType<Family>().Any(f => f.Name == name)) return false;

            family = AddElement(new Family { Name = name, FamilyCategory = source.OwnerFamily.FamilyCategory });
            var solids = source.AllElements.SelectMany(e => e.Geometry()).OfType<Solid>().ToList();
            var manager = source.FamilyManager;
            foreach (var type in manager.Types)
            {
                var symbol = AddElement(new FamilySymbol
                {
                    Name = string.IsNullOrWhiteSpace(type.Name) ? name : type.Name,
                    Family = family,
                    Category = family.FamilyCategory,
                });
                symbol.symbolGeometry.AddRange(solids);
                foreach (var parameter in manager.Parameters)
                    if (type.values.TryGetValue(parameter.Definition.Name, out var value))
                        symbol.Param(parameter.Definition.Name, parameter.Definition.Name).Set(value);
                family.symbolIds.Add(symbol.Id);
            }
            return true;
        }
    }

    public partial class Family
    {
        internal readonly List<ElementId> symbolIds = new List<ElementId>();

        public Category FamilyCategory { get; set; }
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(symbolIds.Where(id => Document.GetElement(id) != null));

        internal override string Describe()
        {
            var parts = new List<string>();
            if (FamilyCategory != null) parts.Add("category " + FamilyCategory.Name);
            var manager = Document.FamilyManager;
            if (manager != null)
                parts.AddRange(manager.Parameters.Where(p => manager.CurrentType.values.ContainsKey(p.Definition.Name))
                    .Select(p => p.Definition.Name + " = " + manager.CurrentType.values[p.Definition.Name].ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)));
            return parts.Count == 0 ? null : string.Join(", ", parts);
        }
    }

    public partial class Category
    {
        public static Category GetCategory(Document document, ElementId categoryId) => Of((BuiltInCategory)categoryId.Value);
    }

    /// <summary>The parameters and types of a family document.</summary>
    public class FamilyManager
    {
        readonly Document document;
        readonly List<FamilyParameter> parameters = new List<FamilyParameter>();
        readonly List<FamilyType> types = new List<FamilyType>();

        internal FamilyManager(Document document)
        {
            this.document = document;
            // A template's family has one unnamed type until types are added.
            CurrentType = new FamilyType(" ");
            types.Add(CurrentType);
        }

        public FamilyParameterSet Parameters => new FamilyParameterSet(parameters);
        public FamilyTypeSet Types => new FamilyTypeSet(types);
        public FamilyType CurrentType { get; set; }

        public FamilyParameter get_Parameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);

        public FamilyParameter AddParameter(string parameterName, ForgeTypeId groupTypeId, ForgeTypeId specTypeId, bool isInstance)
        {
            if (!document.IsModifiable) throw new Exceptions.InvalidOperationException("The family document is not in a transaction.");
            if (get_Parameter(parameterName) != null)
                throw new Exceptions.ArgumentException("The parameter name \"" + parameterName + "\" is already in use.");
            var parameter = new FamilyParameter(parameterName, groupTypeId, specTypeId, isInstance);
            parameters.Add(parameter);
            return parameter;
        }

        /// <summary>A new type with the current type's values; it becomes the current type.</summary>
        public FamilyType NewType(string typeName)
        {
            if (types.Any(t => t.Name == typeName)) throw new Exceptions.ArgumentException("The type name \"" + typeName + "\" is already in use.");
            var type = new FamilyType(typeName);
            foreach (var kv in CurrentType.values) type.values[kv.Key] = kv.Value;
            types.Add(type);
            return CurrentType = type;
        }

        /// <summary>Sets the parameter's value in the current type.</summary>
        public void Set(FamilyParameter familyParameter, double value)
        {
            if (!document.IsModifiable) throw new Exceptions.InvalidOperationException("The family document is not in a transaction.");
            CurrentType.values[familyParameter.Definition.Name] = value;
        }
    }

    public partial class FamilyParameter
    {
        internal FamilyParameter(string name, ForgeTypeId group, ForgeTypeId spec, bool isInstance)
        {
            Definition = new Definition(name);
            GroupTypeId = group;
            SpecTypeId = spec;
            IsInstance = isInstance;
        }

        public Definition Definition { get; }
        public ForgeTypeId GroupTypeId { get; }
        public ForgeTypeId SpecTypeId { get; }
        public bool IsInstance { get; }
    }

    public class FamilyParameterSet : IEnumerable<FamilyParameter>
    {
        readonly List<FamilyParameter> parameters;
        internal FamilyParameterSet(IEnumerable<FamilyParameter> parameters) { this.parameters = parameters.ToList(); }
        public int Size => parameters.Count;
        public bool IsEmpty => parameters.Count == 0;
        public IEnumerator<FamilyParameter> GetEnumerator() => parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class FamilyType
    {
        internal readonly Dictionary<string, double> values = new Dictionary<string, double>();
        internal FamilyType(string name) { Name = name; }
        public string Name { get; }
    }

    public class FamilyTypeSet : IEnumerable<FamilyType>
    {
        readonly List<FamilyType> types;
        internal FamilyTypeSet(IEnumerable<FamilyType> types) { this.types = types.ToList(); }
        public int Size => types.Count;
        public IEnumerator<FamilyType> GetEnumerator() => types.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Parameter groups (Revit's GroupTypeId).</summary>
    public static partial class GroupTypeId
    {
        public static readonly ForgeTypeId Data = new ForgeTypeId("autodesk.parameter.group:data");
        public static readonly ForgeTypeId Geometry = new ForgeTypeId("autodesk.parameter.group:geometry");
    }

    /// <summary>Data types of parameters (Revit's SpecTypeId).</summary>
    public static partial class SpecTypeId
    {
        public static readonly ForgeTypeId Length = new ForgeTypeId("autodesk.spec.aec:length");
    }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>What a structural family or instance is used as.</summary>
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}
