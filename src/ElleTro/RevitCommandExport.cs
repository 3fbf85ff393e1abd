/*
 * Builds an S3D model of the document and writes it as indented JSON. The analysis and design
 * commands call BuildModel as well, after setting the static unit_system that its conversions
 * read. Within BuildModel, one nodes list and one materials dictionary are passed to every
 * converter, so members, supports, plates and loads all share the same node and material
 * numbering. Sections, supports, plates and loads are numbered from 1 in the order they are
 * collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ElleTro.Extensions;
using Newtonsoft.Json;
using NorteTec.Forms;
using NorteTec.Util;
using SkyCivAPI.Models;
using Material = SkyCivAPI.Models.Material;

namespace ElleTro
{
    /// <summary>
    /// Exports the structure of the active Revit document as an S3D model (.json): nodes, members with their
    /// sections, materials and releases, supports, plates from floors and walls, and their loads.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RevitCommandExport : IExternalCommand
    {
        /// <summary>"METRIC" or "IMPERIAL": the units of the S3D model that the export conversions write.</summary>
        public static string unit_system;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            // Called with false before the work and with true in the finally, so the state is
            // restored on every return and exception.
            BaseUtil.ChangeStateAllItmes(uiApp, false);
            try
            {
                Document doc = uiApp.ActiveUIDocument?.Document;
                if (doc == null)
                {
                    return Fail("There is no open document to export.", ref message);
                }

                // Any display unit system other than metric is exported as imperial.
                unit_system = doc.DisplayUnitSystem == DisplayUnit.METRIC ? "METRIC" : "IMPERIAL";
                SkyCivModelObject model = BuildModel(doc);
                // Nodes, supports or loads alone do not count; at least one member or plate is
                // needed.
                if (model.Members.Count == 0 && model.Plates.Count == 0)
                {
                    return Fail("The document holds no analytical members or plates to export.", ref message);
                }

                string jsonPath;
                // A "json" entry in the journal data sets the output path. Otherwise
                // C:\p\Tower.rvt gives C:\p\Tower.json, and an unsaved document is resolved by its
                // title against the current directory.
                if (!commandData.JournalData.TryGetValue("json", out jsonPath))
                {
                    string documentPath = doc.PathName != "" ? doc.PathName : Path.GetFullPath(doc.Title);
                    jsonPath = Path.ChangeExtension(documentPath, ".json");
                }
                // An existing file at the path is overwritten.
                File.WriteAllText(jsonPath, JsonConvert.SerializeObject(model, Formatting.Indented));
                Console.WriteLine($"RevitCommandExport:: {model.Nodes.Count} nodes, {model.Members.Count} members, {model.Plates.Count} plates written to {jsonPath}");
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                return Fail(ex.Message, ref message);
            }
            finally
            {
                BaseUtil.ChangeStateAllItmes(uiApp, true);
            }
        }

        private static Result Fail(string reason, ref string message)
        {
            message = reason;
            new S3DExportErrorForm(reason).ShowDialog();
            return Result.Failed;
        }

        /// <summary>The S3D model of the document's structure, in the units of <see cref="unit_system"/>.</summary>
        public static SkyCivModelObject BuildModel(Document doc)
        {
            // Starts empty and is filled only through the converters it is passed to, so every
            // node index in the model refers to this list.
            var nodes = new List<Node>();
            var members = new List<Member>();
            // Keyed by Revit material id, so a material used by several sections, plates or loads
            // appears once.
            var materials = new Dictionary<ElementId, Material>();
            // Keyed by the converter's section key. Identical sections collapse into one entry
            // with one index.
            var sections = new Dictionary<string, Section>();
            // A factor for millimetres in metric models and inches otherwise; it is used only for
            // member offsets.
            double sectionLengthFactor = unit_system == "METRIC"
                ? BaseUtil.GetConversionUnit("Millimeters", "from")
                : BaseUtil.GetConversionUnit("Inches", "from");

            // Members from the analytical members, their sections from the physical elements they are associated with.
            var manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
            // Members without an analytical curve are left out and get no index.
            List<AnalyticalMember> analyticalMembers = BaseUtil.GetAnalyticalMembers(doc).Where(m => m.GetCurve() != null).ToList();
            foreach (AnalyticalMember analyticalMember in analyticalMembers)
            {
                Curve curve = analyticalMember.GetCurve();
                int nodeA = RevitExtensions.findID(curve.GetEndPoint(0).X, curve.GetEndPoint(0).Y, curve.GetEndPoint(0).Z, nodes);
                int nodeB = RevitExtensions.findID(curve.GetEndPoint(1).X, curve.GetEndPoint(1).Y, curve.GetEndPoint(1).Z, nodes);
                // Members are numbered from 1 in collection order, so member i+1 always matches
                // analyticalMembers[i].
                Member member = new Member(members.Count + 1, nodeA, nodeB, 0);

                // Without an associated physical element, physical is null, sectionPair has no
                // value, and the member gets no section or offsets.
                Element physical = doc.GetElement(manager.GetAssociatedElementId(analyticalMember.Id));
                // The proposed index is the next free one. When the key already exists, the stored
                // section is reused and the counter does not advance: W1 gets 1, W2 gets 2, a
                // second W1 reuses 1, and the next new section gets 3.
                KeyValuePair<string, Section>? sectionPair = physical?.ToSections(doc, sections.Count + 1, materials);
                if (sectionPair.HasValue)
                {
                    KeyValuePair<string, Section> section = sectionPair.Value;
                    if (sections.TryGetValue(section.Key, out Section known))
                    {
                        section = new KeyValuePair<string, Section>(section.Key, known);
                    }
                    else
                    {
                        sections.Add(section.Key, section.Value);
                    }
                    member.SectionId = section.Value.Index;

                    // A beam's offsets are read against its section's width: a section loaded by name has none.
                    FamilyInstance familyInstance = (FamilyInstance)physical;
                    // Every non-beam structural type gets offsets; beams get them only when the
                    // section has a sub-item.
                    if (familyInstance.StructuralType != StructuralType.Beam || section.Value.SectionSubItem != null)
                    {
                        double offsetAy = 0, offsetBy = 0, offsetAx = 0, offsetBx = 0, offsetAz = 0, offsetBz = 0;
                        // The section is passed by ref, so ExtractOffsets may replace the pair.
                        // The six refs return the offsets at ends A and B.
                        OffsetUtil.ExtractOffsets(sectionLengthFactor, familyInstance, ref section, familyInstance.StructuralType,
                            ref offsetAy, ref offsetBy, ref offsetAx, ref offsetBx, ref offsetAz, ref offsetBz);
                        member.Offset_Ax = offsetAx;
                        member.Offset_Ay = offsetAy;
                        member.Offset_Az = offsetAz;
                        member.Offset_Bx = offsetBx;
                        member.Offset_By = offsetBy;
                        member.Offset_Bz = offsetBz;
                    }
                }
                members.Add(member);
            }
            // Run after the loop, because releases need the complete members list, whose order
            // matches analyticalMembers.
            analyticalMembers.ToMemberReleases(nodes, members);

            var supports = new List<Support>();
            foreach (BoundaryConditions boundaryConditions in new FilteredElementCollector(doc).OfClass(typeof(BoundaryConditions)))
            {
                // One boundary condition can yield several supports, each numbered as it is
                // appended. A null result is skipped.
                IEnumerable<Support> nodeSupports = boundaryConditions.ToSupports(nodes);
                if (nodeSupports == null)
                {
                    continue;
                }
                foreach (Support support in nodeSupports)
                {
                    support.Index = supports.Count + 1;
                    supports.Add(support);
                }
            }

            var plates = new List<KeyValuePair<string, Plate>>();
            // Walls come before floors, so wall plates get the lower indices. Surfaces that give
            // no plate use up no index.
            foreach (Element surface in new FilteredElementCollector(doc).OfClass(typeof(Wall)).Concat(new FilteredElementCollector(doc).OfClass(typeof(Floor))))
            {
                KeyValuePair<string, Plate>? plate = surface.ToPlate(nodes, materials, doc, plates.Count + 1);
                if (plate.HasValue)
                {
                    plates.Add(plate.Value);
                }
            }

            var pointLoads = new List<PL>();
            var moments = new List<Moment>();
            foreach (PointLoad pointLoad in new FilteredElementCollector(doc).OfClass(typeof(PointLoad)))
            {
                pointLoads.Add(pointLoad.ToPL(nodes, doc, pointLoads.Count + 1).Value.Value);
                Moment moment = pointLoad.ToMoment(nodes, doc, moments.Count + 1)?.Value;
                // Moments with all three magnitudes zero are dropped before they are numbered, so
                // moment indices stay consecutive from 1.
                if (moment != null && (moment.XMag != 0 || moment.YMag != 0 || moment.ZMag != 0))
                {
                    moments.Add(moment);
                }
            }

            var distributedLoads = new List<DL>();
            foreach (LineLoad lineLoad in new FilteredElementCollector(doc).OfClass(typeof(LineLoad)))
            {
                // One line load can yield several distributed loads; the next free index is passed
                // as the starting number.
                distributedLoads.AddRange(lineLoad.ToDL(nodes, members, doc, distributedLoads.Count + 1, materials).Select(dl => dl.Value));
            }

            var pressures = new List<PlatePressure>();
            foreach (AreaLoad areaLoad in new FilteredElementCollector(doc).OfClass(typeof(AreaLoad)))
            {
                // The plates list is passed so each pressure can be placed on a plate already
                // collected.
                pressures.Add(areaLoad.ToPlatePressure(nodes, materials, doc, pressures.Count + 1, plates).Value.Value);
            }

            SkyCivModelObject model = new SkyCivModelObject();
            model.projectName = doc.Title;
            model.Settings.UnitSystem = unit_system;
            // Z is given as the vertical axis, matching Revit's coordinate system.
            model.Settings.Units = new APIUnits(unit_system == "METRIC" ? "metric" : "imperial");
            model.Settings.VerticalAxis = "Z";
            foreach (Node node in nodes) model.Nodes[node.Index.ToString()] = node;
            foreach (Member member in members) model.Members[member.Index.ToString()] = member;
            foreach (Section section in sections.Values) model.Sections[section.Index.ToString()] = section;
            foreach (Material material in materials.Values) model.Materials[material.Index.ToString()] = material;
            foreach (Support support in supports) model.Supports[support.Index.ToString()] = support;
            // Plates are keyed by the converter's own key, while every other collection is keyed
            // by its index as a string.
            foreach (var plate in plates) model.Plates[plate.Key] = plate.Value;
            foreach (PL pointLoad in pointLoads) model.PointLoads[pointLoad.Index.ToString()] = pointLoad;
            foreach (Moment moment in moments) model.Moments[moment.Index.ToString()] = moment;
            foreach (DL distributedLoad in distributedLoads) model.DistributedLoads[distributedLoad.Index.ToString()] = distributedLoad;
            foreach (PlatePressure pressure in pressures) model.Pressures[pressure.Index.ToString()] = pressure;
            model.SelfWeight = RevitExtensions.GetSelfWeights(doc);
            return model;
        }
    }
}
