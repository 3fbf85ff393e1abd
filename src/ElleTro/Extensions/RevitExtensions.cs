/*
 * Converts Revit elements (reference points, point boundary conditions, framing instances, walls,
 * floors, point, line and area loads, and analytical member releases) into SkyCiv API model
 * objects such as nodes, supports, materials, sections, plates, loads and fixity codes. Most
 * converters read the global RevitCommandExport.unit_system and, when it equals "METRIC", scale
 * Revit internal values with factors from BaseUtil.GetConversionUnit. A shared node list and a
 * shared material dictionary are passed in and grown in place: ToPlate appends boundary nodes and
 * materials, and ToSections adds missing materials. Later conversions find node numbers by
 * coordinate in that same list, so nodes and plates need to exist before supports, loads, plate
 * pressures and member releases are converted. New ids are taken as the current count plus one, so
 * numbering is 1-based and depends on call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using SkyCivAPI.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using NorteTec.Util;
using System.Windows.Forms;
using NorteTec.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Material = SkyCivAPI.Models.Material;

namespace ElleTro.Extensions
{
    public static class RevitExtensions
    {
        /// <summary>
        /// Builds a node at the point's position, scaled to meters only in metric mode; the index
        /// starts at 0 and is replaced by the point's POINT_NUMBER_PARAM integer when that
        /// parameter exists, so a point without it yields a node numbered 0.
        /// </summary>
        public static Node ToNode(this ReferencePoint point)
        {
            double scale = 1.0;
            // A plain string comparison on the global setting; any other value, including
            // "IMPERIAL", leaves coordinates in Revit internal units with a scale of 1.0.
            if (RevitCommandExport.unit_system == "METRIC")
            {
                scale = BaseUtil.GetConversionUnit("Meters", "from");
            }
            XYZ position = point.Position;
            Node node = new Node(
                    0,
                    position.X * scale,
                    position.Y * scale,
                    position.Z * scale
                );
            // The Revit point number becomes the node index, so coordinate lookups elsewhere in
            // this class return these numbers for reference-point nodes.
            Parameter indexParam = point.get_Parameter(BuiltInParameter.POINT_NUMBER_PARAM);
            if (indexParam != null)
            {
                node.Index = indexParam.AsInteger();
            }
            return node;
        }

        /// <summary>
        /// Turns one point boundary condition into supports on every node lying within 0.01 of its
        /// location. The restraint code has one letter per degree of freedom in the order X, Y, Z,
        /// rotation X, rotation Y, rotation Z, and a stiffness is read only where the letter is
        /// "S". For example, fixed translations with released rotations give "FFFRRR" and six zero
        /// stiffnesses. When no node matches, the result is an empty list.
        /// </summary>
        public static IEnumerable<Support> ToSupports(this BoundaryConditions bc, List<Node> nodes)
        {
            double scale = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                scale = BaseUtil.GetConversionUnit("Meters", "from");

            }
            // Line and area boundary conditions return null rather than an empty list, so callers
            // must test for null before enumerating.
            if (bc.GetBoundaryConditionsType() != BoundaryConditionsType.Point)
            {
                return null;
            }

            // Each direction gets its own builder because GetStiffNess searches only the builder
            // it is given for "S"; with one shared builder, a single spring direction would make
            // every later direction read a stiffness as well.
            StringBuilder restraint_code = new StringBuilder("");
            StringBuilder restraint_code_x = new StringBuilder("");
            StringBuilder restraint_code_y = new StringBuilder("");
            StringBuilder restraint_code_z = new StringBuilder("");
            StringBuilder restraint_code_rot_x = new StringBuilder("");
            StringBuilder restraint_code_rot_y = new StringBuilder("");
            StringBuilder restraint_code_rot_z = new StringBuilder("");

            Parameter parameter_x = bc.get_Parameter(BuiltInParameter.BOUNDARY_DIRECTION_X);
            // A direction parameter that is missing, or whose text is not one of the three
            // recognised values, adds nothing, so the final code can be shorter than six letters.
            restraint_code_x.Append(GetSupportParameter(parameter_x));
            double Tx = GetStiffNess(restraint_code_x, bc, BuiltInParameter.BOUNDARY_RESTRAINT_X);

            Parameter parameter_y = bc.get_Parameter(BuiltInParameter.BOUNDARY_DIRECTION_Y);
            restraint_code_y.Append(GetSupportParameter(parameter_y));
            double Ty = GetStiffNess(restraint_code_y, bc, BuiltInParameter.BOUNDARY_RESTRAINT_Y);

            Parameter parameter_z = bc.get_Parameter(BuiltInParameter.BOUNDARY_DIRECTION_Z);
            restraint_code_z.Append(GetSupportParameter(parameter_z));
            double Tz = GetStiffNess(restraint_code_z, bc, BuiltInParameter.BOUNDARY_RESTRAINT_Z);

            Parameter parameter_rx = bc.get_Parameter(BuiltInParameter.BOUNDARY_DIRECTION_ROT_X);
            restraint_code_rot_x.Append(GetSupportParameter(parameter_rx));
            double Rx = GetStiffNess(restraint_code_rot_x, bc, BuiltInParameter.BOUNDARY_RESTRAINT_ROT_X);

            Parameter parameter_ry = bc.get_Parameter(BuiltInParameter.BOUNDARY_DIRECTION_ROT_Y);
            restraint_code_rot_y.Append(GetSupportParameter(parameter_ry));
            double Ry = GetStiffNess(restraint_code_rot_y, bc, BuiltInParameter.BOUNDARY_RESTRAINT_ROT_Y);

            Parameter parameter_rz = bc.get_Parameter(BuiltInParameter.BOUNDARY_DIRECTION_ROT_Z);
            restraint_code_rot_z.Append(GetSupportParameter(parameter_rz));
            double Rz = GetStiffNess(restraint_code_rot_z, bc, BuiltInParameter.BOUNDARY_RESTRAINT_ROT_Z);

            // The append order fixes the layout of the code: three translations followed by three
            // rotations.
            restraint_code.Append(restraint_code_x).Append(restraint_code_y).Append(restraint_code_z).Append(restraint_code_rot_x).Append(restraint_code_rot_y).Append(restraint_code_rot_z);
            // Point is in internal units; scaling it the same way ToNode scales node coordinates
            // lets the 0.01 distance test compare values in the same unit.
            XYZ location = bc.Point * scale;
            // The Select index counts only the matched nodes, so support numbers restart at 1 on
            // every call; ToList evaluates the query once so the restraint string is captured at
            // that point.
            return nodes.Where(n => location.DistanceTo(new XYZ(n.X, n.Y, n.Z)) < 0.01).Select((n, i) => new Support(i + 1, n.Index, restraint_code.ToString(), Tx, Ty, Tz, Rx, Ry, Rz)).ToList();

        }

        /// <summary>
        /// Maps the parameter's display text to one letter: "Fixed" to "F", "Release" to "R",
        /// "Spring" to "S". A null parameter, null text or any other text gives an empty string,
        /// and the match is exact and case-sensitive.
        /// </summary>
        private static string GetSupportParameter(Parameter parameter)
        {
            if (parameter == null)
                return "";

            string ketParam = parameter.AsValueString();
            string value = "";
            if (ketParam != null)
            {
                switch (ketParam)
                {
                    case "Fixed":
                        value = "F";
                        break;
                    case "Release":
                        value = "R";
                        break;
                    case "Spring":
                        value = "S";
                        break;
                    default:
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Returns the raw AsDouble value of the given restraint parameter only when the builder
        /// contains "S"; otherwise, or when the builder or the parameter is null, it returns 0. No
        /// unit conversion is applied, so the stiffness stays in Revit internal units.
        /// </summary>
        public static double GetStiffNess(StringBuilder restraint_code, BoundaryConditions bc, BuiltInParameter builtInParameter)
        {
            double restraint_parameter = 0;
            if (restraint_code != null && restraint_code.ToString().Contains("S"))
            {
                Parameter parameter = bc.get_Parameter(builtInParameter);
                if (parameter != null)
                    restraint_parameter = parameter.AsDouble();
            }
            return restraint_parameter;
        }

        /// <summary>
        /// Picks a material id by element kind: the structural material of a family instance, the
        /// material of compound-structure layer 0 for walls and floors, and MaterialId for
        /// analytical members. MaterialUtil then builds the SkyCiv material with the given index.
        /// Any other element type returns null. Callers pass the dictionary count plus one, so a
        /// newly created material takes the next 1-based number.
        /// </summary>
        public static KeyValuePair<ElementId, Material>? ToMaterials(this Element element, Document doc, int materialIndex)
        {
            ElementId matID;
            if (element is FamilyInstance familyInstance)
            {
                matID = familyInstance.StructuralMaterialId;
                var sym = familyInstance.Symbol;
                string mapName = $"{sym.Id} - {matID}";
                Material s_mat = MaterialUtil.GetMaterial(doc, materialIndex, matID);

                return new KeyValuePair<ElementId, Material>(matID, s_mat);
            }
            else if (element is Autodesk.Revit.DB.Wall wallFam)
            {
                // Only layer 0 of the wall type's compound structure is read, so a layered wall is
                // represented by the material of that single layer.
                matID = wallFam.WallType.GetCompoundStructure().GetMaterialId(0);
                Material s_mat = MaterialUtil.GetMaterial(doc, materialIndex, matID);

                return new KeyValuePair<ElementId, Material>(matID, s_mat);
            }
            else if (element is Floor floorFam)
            {
                matID = floorFam.FloorType.GetCompoundStructure().GetMaterialId(0);
                Material s_mat = MaterialUtil.GetMaterial(doc, materialIndex, matID);

                return new KeyValuePair<ElementId, Material>(matID, s_mat);
            }
            else if (element is AnalyticalMember anaMember)
            {
                matID = anaMember.MaterialId;
                Material s_mat = MaterialUtil.GetMaterial(doc, materialIndex, matID);

                return new KeyValuePair<ElementId, Material>(matID, s_mat);
            }
            return null;


        }

        /// <summary>
        /// Builds a section for a structural family instance, keyed "symbol id - material id", so
        /// one type used with two materials yields two keys while repeats of the same pair share a
        /// key. The instance's material is first made sure to exist in the shared dictionary.
        /// Dimensions and shape then come from the structural section when one exists; otherwise
        /// the section has no sub-item and carries the instance name in LoadSection.
        /// </summary>
        public static KeyValuePair<string, Section>? ToSections(this Element element, Document doc, int sectionIndex, IDictionary<ElementId, Material> materials)
        {
            if (element is FamilyInstance familyInstance)
            {
                // Non-structural instances and every non-FamilyInstance element return null, so
                // callers must skip null results.
                if (familyInstance.StructuralType == StructuralType.NonStructural)
                    return null;
                ElementId matID = familyInstance.StructuralMaterialId;
                var sym = familyInstance.Symbol;
                string mapName = $"{sym.Id} - {matID}";

                Material matchMat = null;
                materials.TryGetValue(matID, out matchMat);

                
                // Adding on a miss keeps every section's material present in the shared dictionary
                // before the section refers to it. With three materials already stored, the new
                // one is created with index 4, and the second TryGetValue picks up that new entry.
                if (matchMat == null)
                {
                    materials.Add(element.ToMaterials(doc, materials.Count() + 1).GetValueOrDefault());
                }
                materials.TryGetValue(matID, out matchMat);
                StructuralSection structuralSection = familyInstance.Symbol.GetStructuralSection();
                Section section = null;
                SkyCivAPI.Models.SectionSubItem sectionSubItem = new SectionSubItem();
                // Replace single quotes with "ft" and double quotes with "in"
                String tempName = familyInstance.Name.Replace("'", "ft").Replace("\"", "in");
                if (tempName != null && !familyInstance.Name.Equals(tempName))
                {
                    familyInstance.Name = tempName;
                }
                // The section is named after the cleaned name, so quote characters never reach the
                // section name.
                section = new Section(sectionIndex, familyInstance.Name);
                sectionSubItem.selection = familyInstance.FindSectionSelection();
                Dictionary<string, double> dims = null;
                dims = SectionUtil.GetDimensions(familyInstance);
                sectionSubItem.Dimensions = dims;
                // matchMat stays null when no material was stored under this id, and the section
                // then keeps its default MaterialId.
                if (matchMat != null)
                {
                    section.MaterialId = matchMat.Index;
                }
                // Properties are computed from the dimension dictionary before the
                // structural-section branch may replace the dimensions and shape; Iy, Iz, J and
                // Area from this call are kept in both branches.
                SectionProperties sectionProperties = SectionUtil.GetSectionProperties(element, familyInstance, doc, matchMat, dims);
                section.Iy = sectionProperties.Iy;
                section.Iz = sectionProperties.Iz;
                section.J = sectionProperties.J;
                section.Area = sectionProperties.Area;
                sectionSubItem.Shape = sectionProperties.shape;

                if (structuralSection != null)
                {
                    // When a structural section exists, its dimensions and shape replace the ones
                    // taken from GetDimensions and GetSectionProperties.
                    DimensionInfo dimensionInfo = SectionUtil.GetSectionWiseDims(familyInstance, structuralSection, sectionProperties);
                    sectionSubItem.Dimensions = dimensionInfo.DimsDict;
                    sectionSubItem.Shape = dimensionInfo.Shape;
                    section.SectionSubItem = sectionSubItem;
                }
                else
                {
                    // Without a structural section, the instance name in LoadSection is the only
                    // shape information the section carries.
                    section.SectionSubItem = null;
                    section.LoadSection = familyInstance.Name;
                }

                return new KeyValuePair<string, Section>(mapName, section);
            }
            return null;
        }

        /// <summary>
        /// Converts a wall or floor into a plate. Each boundary point, with openings excluded, is
        /// registered as a global node unless one already lies within tolerance. The plate's
        /// outline is written as comma-separated global node numbers. Material and thickness are
        /// then set, and the plate is returned only if its outline nodes lie in one plane. Other
        /// element types, walls without an analytical model and non-planar outlines all return
        /// null.
        /// </summary>
        public static KeyValuePair<string, Plate>? ToPlate(this Element element, List<Node> nodes, IDictionary<ElementId, Material> materials, Autodesk.Revit.DB.Document doc, int plateIndex)
        {
            double scale = 1.0;
            double memberScale = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                scale = BaseUtil.GetConversionUnit("Meters", "from");
                // Thickness uses its own millimetre factor, so metric plates get coordinates in
                // meters but thickness in millimetres.
                memberScale = BaseUtil.GetConversionUnit("Millimeters", "from");
            }
            
            if (element is Autodesk.Revit.DB.Wall wall)
            {
                List<XYZ> points = wall.surfaceMinusOpenings();
                // A wall without an analytical model is rejected with null.
                if (BaseUtil.GetAnalyticalModel(doc, wall) == null)
                    return null;
                string[] openingsArray = wall.FindSurfaceOpening(doc, nodes, points);
                List<int> loop = new List<int>();
                List<Node> localNodes = new List<Node>();
                List<int> localPlateNodeOrder = new List<int>();
                foreach (XYZ point in points)
                {
                    // containsID scales the raw point itself before comparing it with the stored
                    // scaled coordinates. A new node is numbered from the current count, so with
                    // 12 nodes the next one becomes 13.
                    if (!containsID(point.X, point.Y, point.Z, nodes))
                    {
                        nodes.Add(new Node(
                                nodes.Count() + 1,
                                point.X * scale,
                                point.Y * scale,
                                point.Z * scale
                            ));
                    }
                    // Local nodes are stored scaled like the global ones, so the same test removes
                    // repeated boundary points within this single plate.
                    if (!containsID(point.X, point.Y, point.Z, localNodes))
                    {
                        int nodeIDLocal = 0;
                        if (containsID(point.X, point.Y, point.Z, nodes))
                        {
                            // The local node takes the global number found by coordinate, so the
                            // plate outline refers to global node numbers rather than positions in
                            // this plate.
                            nodeIDLocal = findID(point.X, point.Y, point.Z, nodes);
                        }
                        else
                        {
                            nodeIDLocal = localNodes.Count + 1;
                        }
                        localNodes.Add(
                            new Node(
                                nodeIDLocal,
                                point.X * scale,
                                point.Y * scale,
                                point.Z * scale
                            ));
                    }
                    if (!localPlateNodeOrder.Contains(nodes.Count()))
                    {
                        localPlateNodeOrder.Add(nodes.Count());
                    }

                }
                Plate plate = new Plate(plateIndex, "wall");
                // The hull edge lists are static and shared, so they are reset before this plate's
                // loop is computed; otherwise edges from a previously converted plate would carry
                // over.
                ConcaveHull.Hull.hull_edges = new List<ConcaveHull.Line>();
                ConcaveHull.Hull.hull_concave_edges = new List<ConcaveHull.Line>();
                loop = wall.FindOuterLoop(nodes);
                if (loop != null && loop.Count() < 3)
                {
                    List<int> localOrder = new List<int>();
                    foreach (var item in localNodes)
                    {
                        if (!localOrder.Contains(item.Index)) localOrder.Add(item.Index);
                    }
                    // The outline lists the local nodes' global numbers in first-seen order, each
                    // number once; local nodes 5, 6, 7 and 8 give "5,6,7,8".
                    plate.nodesStr = string.Join(",", localOrder.ToArray());
                }
                else
                {
                    List<int> localOrder = new List<int>();

                    foreach (var item in localNodes)
                    {
                        if (!localOrder.Contains(item.Index)) localOrder.Add(item.Index);
                    }
                    plate.nodesStr = string.Join(",", localOrder.ToArray());
                }
                // Materials are keyed by Revit material id. An unseen id is stored with index
                // count plus one, and a known id reuses its stored index, so plates sharing a
                // material share one SkyCiv material.
                var v = wall.ToMaterials(doc, materials.Count() + 1).GetValueOrDefault();
                Material w;
                if (!materials.TryGetValue(v.Key, out w))
                {
                    materials.Add(v.Key, v.Value);
                    plate.MaterialId = v.Value.Index;
                }
                else
                {
                    Material matchMat = null;
                    materials.TryGetValue(v.Key, out matchMat);
                    plate.MaterialId = matchMat.Index;
                }

                // WallType.Width is in internal feet. Imperial mode multiplies by 12 to get
                // inches, and metric mode applies the millimetre factor. A 0.5 ft wall in imperial
                // mode gives a thickness of 6.00 after rounding to two decimals.
                double thickness = wall.WallType.Width;
                if (RevitCommandExport.unit_system == "IMPERIAL")
                    thickness *= 12;
                else
                    thickness *= memberScale;

                plate.Thickness = Math.Round(thickness, 2);

                plate.Type = "mindlin";
                new FilteredElementCollector(doc).OfClass(typeof(View3D)).ToElements().FirstOrDefault(v => v != null && v.Name.Equals("{3D}"));
                string[] finalOpeningsArray = new string[openingsArray.Length];

                // Each opening entry is a comma-separated list of node numbers, and every one of
                // them is removed from the outline. An inner occurrence ",id," collapses to ",",
                // and a leading "id," or trailing ",id" is cut. With outline "1,2,3,4,9,10" and
                // opening "9,10," the outline becomes "1,2,3,4,10" and then "1,2,3,4".
                for (int i = 0; i < openingsArray.Length; i++)
                {
                    if (string.IsNullOrWhiteSpace(openingsArray[i]))
                        continue;
                    List<String> nodesIds = openingsArray[i].Split(',').ToList();
                    foreach (string id in nodesIds)
                    {
                        if (string.IsNullOrEmpty(id))
                            continue;

                        plate.nodesStr = plate.nodesStr.Replace("," + id + ",", ",");
                        if (plate.nodesStr.StartsWith(id + ","))
                            plate.nodesStr = plate.nodesStr.Substring(id.Length + 1);
                        if (plate.nodesStr.EndsWith("," + id))
                            plate.nodesStr = plate.nodesStr.Substring(0, plate.nodesStr.Length - id.Length - 1);
                    }

                    if (string.IsNullOrWhiteSpace(openingsArray[i]))
                        continue;
                    // The trailing comma is trimmed from the hole list, so "9,10," is stored as
                    // "9,10"; blank entries leave null slots that are filtered out below.
                    if (openingsArray[i].EndsWith(","))
                        openingsArray[i] = openingsArray[i].Substring(0, openingsArray[i].LastIndexOf(","));
                    finalOpeningsArray[i] = openingsArray[i];
                }
                finalOpeningsArray = finalOpeningsArray.Where(x => x != null).ToArray();
                plate.Holes = finalOpeningsArray;
                string essential = plate.nodesStr;
                // Only one trailing comma is removed before the coplanarity check against the
                // global nodes.
                if (essential.EndsWith(","))
                    essential = essential.Substring(0, essential.LastIndexOf(","));

                if (essential.IsPlatePointsInSamePlane(nodes))
                {
                    plate.nodesStr = essential;
                    // The plate is keyed by its index written as text, which ToPlatePressure later
                    // parses back with int.Parse.
                    return new KeyValuePair<string, Plate>(Convert.ToString(plateIndex), plate);
                }
                return null;
            }
            else if (element is Floor floor)
            {
                // Floors register nodes the same way as walls but skip the analytical-model check.
                // They take thickness from STRUCTURAL_FLOOR_CORE_THICKNESS, and opening node
                // numbers are not removed from the outline here.
                List<XYZ> points = floor.surfaceMinusOpenings();

                List<int> loop = new List<int>();
                List<Node> localNodes = new List<Node>();
                List<int> localPlateNodeOrder = new List<int>();
                foreach (XYZ point in points)
                {
                    if (!containsID(point.X, point.Y, point.Z, nodes))
                    {
                        nodes.Add(new Node(
                                nodes.Count() + 1,
                                point.X * scale,
                                point.Y * scale,
                                point.Z * scale
                            ));
                    }
                    if (!containsID(point.X, point.Y, point.Z, localNodes))
                    {
                        int nodeIDLocal = 0;
                        if (containsID(point.X, point.Y, point.Z, nodes))
                        {
                            nodeIDLocal = findID(point.X, point.Y, point.Z, nodes);
                        }
                        else
                        {
                            nodeIDLocal = localNodes.Count + 1;
                        }
                        localNodes.Add(
                            new Node(
                                nodeIDLocal,
                                point.X * scale,
                                point.Y * scale,
                                point.Z * scale
                            ));
                    }
                    if (!localPlateNodeOrder.Contains(nodes.Count()))
                    {
                        localPlateNodeOrder.Add(nodes.Count());
                    }

                }

                Plate plate = new Plate(plateIndex, "floor");
                ConcaveHull.Hull.hull_edges = new List<ConcaveHull.Line>();
                ConcaveHull.Hull.hull_concave_edges = new List<ConcaveHull.Line>();
                // The convex hull is computed over this floor's local nodes after the shared
                // static edge lists are cleared.
                ConcaveHull.Hull.setConvHull(localNodes);
                List<int> localOrder = new List<int>();
                foreach (var item in localNodes)
                {
                    if (!localOrder.Contains(item.Index)) localOrder.Add(item.Index);
                }
                plate.nodesStr = string.Join(",", localOrder.ToArray());
                var v = floor.ToMaterials(doc, materials.Count() + 1).GetValueOrDefault();
                Material w;
                if (!materials.TryGetValue(v.Key, out w))
                {
                    materials.Add(v.Key, v.Value);
                    plate.MaterialId = v.Value.Index;
                }
                else
                {
                    Material matchMat = null;
                    materials.TryGetValue(v.Key, out matchMat);
                    plate.MaterialId = matchMat.Index;
                }
                Parameter param = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_FLOOR_CORE_THICKNESS);
                double thickness = 0;

                // A floor without a core thickness parameter gets thickness 0; otherwise the same
                // inch or millimetre conversion as for walls applies.
                if (param != null)
                {
                    thickness = param.AsDouble();
                    if (RevitCommandExport.unit_system == "IMPERIAL")
                        thickness *= 12;
                    else
                        thickness *= memberScale;
                }

                plate.Thickness = Math.Round(thickness, 2);
                plate.Type = "mindlin";
                string[] openingsArray = floor.FindFloorOpening(nodes);
                if (openingsArray != null)
                {
                    string[] finalOpeningsArray = new string[openingsArray.Length];
                    if (openingsArray != null && openingsArray.Count() > 0)
                    {
                        // Non-blank openings are packed to the front of the array through ix, so
                        // skipped blanks leave null slots only at the end.
                        int ix = 0;
                        foreach (string item in openingsArray)
                        {
                            string i = item;
                            if (string.IsNullOrWhiteSpace(item))
                                continue;
                            if (item.EndsWith(","))
                                i = item.Substring(0, item.LastIndexOf(","));
                            finalOpeningsArray[ix] = string.Join(",", i.Split(','));
                            ix++;
                        }
                    }
                    // Null slots and entries equal to "0" are dropped before the holes are stored.
                    finalOpeningsArray = finalOpeningsArray.Where(x => x != null && x != "0").ToArray();
                    plate.Holes = finalOpeningsArray;
                }
                string essential = plate.nodesStr;
                if (essential.EndsWith(","))
                    essential = essential.Substring(0, essential.LastIndexOf(","));

                // An empty outline is rejected before the coplanarity test.
                if (essential != null && essential != "" && essential.IsPlatePointsInSamePlane(nodes))
                {
                    plate.nodesStr = essential;
                    return new KeyValuePair<string, Plate>(Convert.ToString(plateIndex), plate);
                }
                return null;
            }
            return null;

        }

        /// <summary>
        /// Creates a point load from the element's force vector, converted to kilonewtons in metric
        /// mode and kips otherwise. The node is found by the load point's coordinates in the shared
        /// list, so that node must already exist. The result is keyed by the load index as text.
        /// </summary>
        public static KeyValuePair<string, PL>? ToPL(this PointLoad element, List<Node> nodes, Autodesk.Revit.DB.Document doc, int PLindex)
        {
            double scale = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                double distScale = BaseUtil.GetConversionUnit("Meters", "from");
                scale = BaseUtil.GetConversionUnit("Kilonewtons", "from");
            }
            else
                scale = BaseUtil.GetConversionUnit("Kips", "from");

            PL pl = new PL(PLindex);
            XYZ forceVector = element.ForceVector;
            pl.X_mag = forceVector.X * scale;
            pl.Y_mag = forceVector.Y * scale;
            pl.Z_mag = forceVector.Z * scale;
            // The raw internal-unit point is passed, and NodeUtil.findID handles the matching
            // against the stored coordinates.
            pl.Node = findID(element.Point.X, element.Point.Y, element.Point.Z, nodes);
            return new KeyValuePair<string, PL>(PLindex.ToString(), pl);
        }


        /// <summary>
        /// Produces distributed loads for one line load. If a member runs exactly between the
        /// load's end nodes, or FindMember returns one, one load is made for it. When FindMember
        /// returns -1, the members between the endpoints are each loaded over their full length.
        /// Positions are percentages along the member, and DLindex increases by one for every load
        /// added.
        /// </summary>
        public static List<KeyValuePair<string, DL>> ToDL(this LineLoad element, List<Node> nodes, List<Member> members, Document doc, int DLindex, Dictionary<ElementId, Material> materials)
        {
            double forceScale = 1.0;
            double distScale = 1.0;
            List<KeyValuePair<string, DL>> dls = new List<KeyValuePair<string, DL>>();

            if (RevitCommandExport.unit_system == "METRIC")
            {
                forceScale = BaseUtil.GetConversionUnit("KilonewtonsPerMeter", "from");
                distScale = BaseUtil.GetConversionUnit("Meters", "from");

            }
            else
            {
                // Imperial mode uses this fixed force factor instead of a lookup, and distances
                // keep a scale of 1.0 in internal units.
                forceScale = 6.852176585679177E-05;
            }

            XYZ startPoint = element.StartPoint;
            XYZ endPoint = element.EndPoint;
            XYZ _startPoint = new XYZ(element.StartPoint.X * distScale, element.StartPoint.Y * distScale, element.StartPoint.Z * distScale);
            XYZ _endPoint = new XYZ(element.EndPoint.X * distScale, element.EndPoint.Y * distScale, element.EndPoint.Z * distScale);
            // FindMember gets the unscaled endpoints, while _startPoint and _endPoint hold the
            // scaled copies used for position percentages.
            int midleMember = FindMember(element, doc, startPoint, endPoint, nodes, members, materials);
            bool isIntermediateMembers = false;
            List<int> intermediateMembers = null;
            // -1 means no single member spans the load; the flag below makes each intermediate
            // member take its own end nodes as the load's extent.
            if (midleMember == -1)
            {
                intermediateMembers = MemberUtil.GetIntermediateMembers(startPoint, endPoint, nodes, members);
                isIntermediateMembers = true;
            }
            else
            {
                if (intermediateMembers == null)
                {
                    intermediateMembers = new List<int>();
                }
                intermediateMembers.Add(midleMember);
            }
            foreach (int memberInList in intermediateMembers)
            {
                Member iteratedMember = members.Where(x => x.Index == memberInList).FirstOrDefault();
                if (iteratedMember != null)
                {
                    DL dl = new DL(DLindex);
                    int nodeAIndex = iteratedMember.NodeA;
                    int nodeBIndex = iteratedMember.NodeB;
                    // First() throws InvalidOperationException if a member refers to a node number
                    // missing from the list.
                    Node nodeA = nodes.Where(n => n.Index == nodeAIndex).First();
                    Node nodeB = nodes.Where(n => n.Index == nodeBIndex).First();
                    // Using the member's own nodes as the load ends makes both offsets zero, so
                    // the position branches below are skipped and the load runs from 0 to 100.
                    if(isIntermediateMembers)
                    {
                        _startPoint = new XYZ(nodeA.X , nodeA.Y , nodeA.Z );
                        _endPoint = new XYZ(nodeB.X , nodeB.Y , nodeB.Z );
                    }
                    else
                    {
                        _startPoint = new XYZ(element.StartPoint.X * distScale, element.StartPoint.Y * distScale, element.StartPoint.Z * distScale);
                        _endPoint = new XYZ(element.EndPoint.X * distScale, element.EndPoint.Y * distScale, element.EndPoint.Z * distScale);

                    }
                    
                    // memberLength and memberLengthGrid end up as the start and end positions in
                    // percent; the defaults 0 and 100 mean full length and remain when the load
                    // ends match the member's nodes.
                    Boolean flag = false;
                    double memberLength = 0;
                    double memberLengthGrid = 100;
                    // The X axis is used when either load end is 0.005 or more away from its node
                    // in X after rounding. Example: nodes at X 0 and 10 and a load from X 2 to 6
                    // give positions 20 and 60.
                    if ((Math.Round(Math.Abs(_startPoint.X - nodeA.X), 2) != 0) || (Math.Round(Math.Abs(_endPoint.X - nodeB.X), 2) != 0))
                    {
                        double dlLength = _startPoint.X > nodeA.X ? _startPoint.X - nodeA.X : nodeA.X - _startPoint.X;
                        double memberLengthInmm = nodeB.X > nodeA.X ? nodeB.X - nodeA.X : nodeA.X - nodeB.X;
                        double postionA = (dlLength / memberLengthInmm) * 100;
                        double dlLength2 = _endPoint.X > nodeA.X ? _endPoint.X - nodeA.X : nodeA.X - _endPoint.X;
                        double memberLengthInmm2 = nodeB.X - nodeA.X;
                        double postionB = (dlLength2 / memberLengthInmm) * 100;
                        memberLength = postionA;
                        memberLengthGrid = postionB;
                    }
                    else if ((Math.Round(Math.Abs(_startPoint.Y - nodeA.Y), 2) != 0) || (Math.Round(Math.Abs(_endPoint.Y - nodeB.Y), 2) != 0))
                    {
                        double dlLength = _startPoint.Y > nodeA.Y ? _startPoint.Y - nodeA.Y : nodeA.Y - _startPoint.Y;
                        double memberLengthInmm = nodeB.Y > nodeA.Y ? nodeB.Y - nodeA.Y : nodeA.Y - nodeB.Y;
                        double postionA = (dlLength / memberLengthInmm) * 100;
                        double dlLength2 = _endPoint.Y > nodeA.Y ? _endPoint.Y - nodeA.Y : nodeA.Y - _endPoint.Y;
                        double memberLengthInmm2 = nodeB.Y - nodeA.Y;
                        double postionB = (dlLength2 / memberLengthInmm) * 100;
                        memberLength = postionA;
                        memberLengthGrid = postionB;
                    }
                    // Position A is always the smaller percentage. For a load drawn from X 6 back
                    // to 2 the positions are 60 and 20, so the flag is false and the first force
                    // vector moves to end B at 60 while the second goes to end A at 20.
                    if (memberLength < memberLengthGrid)
                    {
                        flag = true;
                    }
                    var forceVector1 = element.ForceVector1;
                    var forceVector2 = element.ForceVector2;

                    if (flag)
                    {
                        dl.X_mag_A = forceVector1.X * forceScale;
                        dl.Y_mag_A = forceVector1.Y * forceScale;
                        dl.Z_mag_A = forceVector1.Z * forceScale;
                        dl.Position_A = Math.Round(memberLength, 2);
                        dl.X_mag_B = forceVector2.X * forceScale;
                        dl.Y_mag_B = forceVector2.Y * forceScale;
                        dl.Z_mag_B = forceVector2.Z * forceScale;
                        dl.Position_B = Math.Round(memberLengthGrid, 2);
                    }
                    else
                    {
                        dl.X_mag_B = forceVector1.X * forceScale;
                        dl.Y_mag_B = forceVector1.Y * forceScale;
                        dl.Z_mag_B = forceVector1.Z * forceScale;
                        dl.Position_B = Math.Round(memberLength, 2);
                        dl.X_mag_A = forceVector2.X * forceScale;
                        dl.Y_mag_A = forceVector2.Y * forceScale;
                        dl.Z_mag_A = forceVector2.Z * forceScale;
                        dl.Position_A = Math.Round(memberLengthGrid, 2);
                    }

                    // The load group is the load case name, or an empty string when the load has
                    // no case.
                    dl.load_group = element.LoadCase != null ? element.LoadCase.Name : "";
                    dl.Axes = "Global";
                    dl.Member = iteratedMember.Index;
                    // Members with an index of zero or less produce no load, and DLindex is not
                    // advanced for them.
                    if (iteratedMember.Index > 0)
                    {
                        dls.Add(new KeyValuePair<string, DL>(DLindex.ToString(), dl));
                        DLindex++;
                    }
                }
            }
            return dls;
        }

        /// <summary>
        /// Looks up the node numbers at both load endpoints and returns the member connecting them
        /// in either direction. Otherwise it returns whatever MemberUtil.SplitMembers gives, which
        /// ToDL treats as a member number or, when -1, as the signal to gather intermediate
        /// members.
        /// </summary>
        private
            static int FindMember(LineLoad element, Document doc, XYZ startPoint, XYZ endPoint, List<Node> nodes, List<Member> members, Dictionary<ElementId, Material> materials)
        {
            double scale = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                double distScale = BaseUtil.GetConversionUnit("Meters", "from");
                
            }
            int startPointIndex = findID(startPoint.X, startPoint.Y, startPoint.Z, nodes);
            int endPointIndex = findID(endPoint.X, endPoint.Y, endPoint.Z, nodes);
            foreach (Member member in members)
            {
                if ((member.NodeA == startPointIndex && member.NodeB == endPointIndex) || (member.NodeB == startPointIndex && member.NodeA == endPointIndex))
                {
                    return member.Index;
                }
            }
            return MemberUtil.SplitMembers(startPoint, endPoint, nodes, members);
        }

        /// <summary>
        /// Builds the four selection entries family_code, family_name, section_name and name from
        /// the instance's family and name. An empty code name is stored as the literal text "null",
        /// and an empty structural family name key falls back to the family's own name.
        /// </summary>
        private static Dictionary<string, string> FindSectionSelection(this FamilyInstance fi)
        {
            Dictionary<string, string> selection = new Dictionary<string, string>();
            if (fi.Symbol.Family.StructuralCodeName.ToString() != null && fi.Symbol.Family.StructuralCodeName.ToString() != "")
            {
                selection.Add("family_code", fi.Symbol.Family.StructuralCodeName.ToString());
            }
            else
            {
                selection.Add("family_code", "null");
            }

            if (fi.Symbol.Family.StructuralFamilyNameKey.ToString() != null && fi.Symbol.Family.StructuralFamilyNameKey.ToString() != "")
            {
                selection.Add("family_name", fi.Symbol.Family.StructuralFamilyNameKey.ToString());
            }
            else
            {
                selection.Add("family_name", fi.Symbol.Family.Name);
            }

            if (fi.Symbol.Family.StructuralSectionShape.ToString() != null || fi.Symbol.Family.StructuralSectionShape.ToString() != "")
            {
                selection.Add("section_name", fi.Symbol.Family.StructuralSectionShape.ToString());
            }
            else
            {
                selection.Add("section_name", "null");
            }

            if (fi.Name.ToString() != null || fi.Name.ToString() != "")
            {
                selection.Add("name", fi.Name.ToString());
            }
            else
            {
                selection.Add("name", "null");
            }
            return selection;
        }

        /// <summary>
        /// Every coordinate lookup in this class goes through this wrapper, which always passes
        /// true as the last argument to NodeUtil.findID.
        /// </summary>
        public static int findID(double x, double y, Double z, List<Node> nodes)
        {
            return NodeUtil.findID(x, y, z, nodes, true);
        }

        /// <summary>
        /// Extension on the X coordinate. It scales the query point to meters in metric mode and
        /// reports whether any node lies within 0.01 of it on each axis separately, so callers pass
        /// raw internal coordinates while nodes hold scaled ones. The scan stops at the first match
        /// and returns false for an empty list. A scaled X that differs from node.X by 0.005
        /// matches, while a difference of 0.02 does not.
        /// </summary>
        public static bool containsID(this double x, double y, double z, List<Node> nodes)
        {
            double scale = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                scale = BaseUtil.GetConversionUnit("Meters", "from");
                
            }
            double tolerance = 0.01;
            bool containsID = false;
            for (int i = 0; i < nodes.Count(); i++)
            {
                Node node = nodes[i];
                if (Math.Abs(node.X - (x * scale)) < tolerance && Math.Abs(node.Y - (y * scale)) < tolerance && Math.Abs(node.Z - (z * scale)) < tolerance)
                {
                    var id = node.Index;
                    containsID = true;
                    break;
                }
            }
            return containsID;
        }

        /// <summary>
        /// Creates a moment on the node found at the load point, converted to kilonewton-metres in
        /// metric mode and kip-feet otherwise. When MomentVector is null it returns a pair with a
        /// null value instead of null, so callers must check Value as well as HasValue.
        /// </summary>
        public static KeyValuePair<string, Moment>? ToMoment(this PointLoad element, List<Node> nodes, Document doc, int momentIndex)
        {
            double scale = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                scale = BaseUtil.GetConversionUnit("KilonewtonMeters", "from");
            }
            else 
            {
                scale = BaseUtil.GetConversionUnit("KipFeet", "from");
            }
             
            XYZ momentVector = element.MomentVector;
            if (momentVector != null)
            {
                Moment moment = new Moment(momentIndex);
                moment.XMag = momentVector.X * scale;
                moment.YMag = momentVector.Y * scale;
                moment.ZMag = momentVector.Z * scale;
                moment.Node = findID(element.Point.X, element.Point.Y, element.Point.Z, nodes);
                moment.LoadGroup = element.LoadCaseName;
                return new KeyValuePair<string, Moment>(momentIndex.ToString(), moment);
            }
            else
            {
                return new KeyValuePair<string, Moment>(momentIndex.ToString(), null);
            }
         }

        /// <summary>
        /// Creates a pressure from ForceVector1, converted to megapascals in metric mode and kips
        /// per square foot otherwise, and links it to a plate with the same node set. Each loop's
        /// line segments contribute their start points as node numbers, which are sorted and
        /// compared with every plate's sorted outline. Loop [7,3,5,1] and plate "5,1,7,3," both
        /// become "1,3,5,7" and match.
        /// </summary>
        public static KeyValuePair<string, PlatePressure>? ToPlatePressure(this AreaLoad element, List<Node> nodes, IDictionary<ElementId, Material> materials, Document doc, int plateIndex, List<KeyValuePair<string, Plate>> plates)
        {
            double scale = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                scale = BaseUtil.GetConversionUnit("Megapascals", "from");
            }
            else
            {
                scale = BaseUtil.GetConversionUnit("KipsPerSquareFoot", "from");
            }
            
            PlatePressure platePressure = new PlatePressure(plateIndex);
            XYZ forceVector = element.ForceVector1;
            platePressure.XMag = forceVector.X * scale;
            platePressure.YMag = forceVector.Y * scale;
            platePressure.ZMag = forceVector.Z * scale;
            platePressure.LoadGroup = element.LoadCase != null ? element.LoadCase.Name : "";
            platePressure.Axes = "global";
            foreach (CurveLoop curveloop in element.GetLoops())
            {
                StringBuilder nodeBuilder = new StringBuilder("");
                CurveLoopIterator cli = curveloop.GetCurveLoopIterator();
                cli.Reset();
                while (cli.MoveNext())
                {
                    var cLoop = cli.Current;
                    // Only straight segments contribute a node, so arcs and other curves in the
                    // loop add nothing to the comparison.
                    if (cLoop is Autodesk.Revit.DB.Line)
                    {
                        Autodesk.Revit.DB.Line line = (Autodesk.Revit.DB.Line)cLoop;
                        nodeBuilder.Append(findID(line.Origin.X, line.Origin.Y, line.Origin.Z, nodes).ToString() + ",");
                    }
                }
                string nodeList = nodeBuilder.ToString();
                if (nodeList.EndsWith(","))
                    nodeList = nodeList.Substring(0, nodeList.LastIndexOf(","));
                nodeList = string.Join(
                            ",",
                            nodeList.ToString().Split(',').Select(x => int.Parse(x)).OrderBy(x => x)
                            );
                foreach (var plate in plates)
                {
                    string platePoints = "";
                    if (plate.Value.nodesStr.EndsWith(","))
                        platePoints = plate.Value.nodesStr.Substring(0, plate.Value.nodesStr.LastIndexOf(","));
                    else platePoints = plate.Value.nodesStr;
                    if (platePoints.ToString() == "") continue;
                    string platePointsSorted = string.Join(
                            ",",
                            platePoints.ToString().Split(',').Select(x => int.Parse(x)).OrderBy(x => x)
                            );
                    // When several plates match, the last one wins; when none do, PlateId keeps
                    // its default.
                    if (nodeList == platePointsSorted)
                    {
                        platePressure.PlateId = int.Parse(plate.Key);
                    }
                }
            }

            // The pressure and its key both use plateIndex, so this is the pressure's own number
            // and not the id of the plate it is linked to.
            return new KeyValuePair<string, PlatePressure>(Convert.ToString(plateIndex), platePressure);
        }


        /// <summary>
        /// Collects every PlanarFace of every Solid in the floor's geometry, read with default
        /// geometry options. Non-solid geometry objects are ignored, and faces are not filtered by
        /// orientation or by opening.
        /// </summary>
        public static List<PlanarFace> GetWallOpeningPlanarFaces(this Floor floor)
        {
            List<PlanarFace> planarFaces = new List<PlanarFace>();

            List<Autodesk.Revit.DB.Solid> solids = new List<Autodesk.Revit.DB.Solid>();

            Autodesk.Revit.DB.Options op = floor.Document.Application.Create.NewGeometryOptions();

            if (op != null)
            {

                GeometryElement geom = floor.get_Geometry(op);

                if (geom != null)
                {

                    foreach (GeometryObject go in geom)
                    {

                        if (go is Solid)
                        {

                            solids.Add(go as Solid);

                        }

                    }

                }

            }
            foreach (Autodesk.Revit.DB.Solid solid in solids)
            {
                foreach (Face face in solid.Faces)
                {

                    if (face is PlanarFace)
                    {

                        planarFaces.Add(face as PlanarFace);

                    }

                }
            }

            return planarFaces;
        }

        /// <summary>
        /// Returns a fixed single self-weight entry with id 1 named "LW1"; the document argument is
        /// not read.
        /// </summary>
        public static Dictionary<int, SelfWeight> GetSelfWeights(Document doc)
        {
            return new Dictionary<int, SelfWeight> {
                {1, new SelfWeight(1, "LW1") }
            };
        }

        /// <summary>
        /// Rounds points to six decimals, sorts them, and removes a point whenever it lies within
        /// 0.0001 of the point just before it. Because each OrderBy is stable and the last one
        /// applied takes priority, the final order is by Z, then X, then Y. For (1,0,0), (0,0,0),
        /// (1,0,0) the sorted list is (0,0,0), (1,0,0), (1,0,0), the third entry is removed, and
        /// two points remain.
        /// </summary>
        private static List<XYZ> GetDistinctPoints(List<XYZ> lstxyz)
        {
            List<XYZ> coords = new List<XYZ>();
            int point2Start = 1;
            int pointScanStart = 1;
            bool points2Remove = false;

            //Round the coordinates to 6 decimals
            foreach (XYZ xyz in lstxyz)
            {
                coords.Add(new XYZ(System.Math.Round(xyz.X, 6), System.Math.Round(xyz.Y, 6), System.Math.Round(xyz.Z, 6)));
            }

            //Sort the xyz by X, Y and Z values, the lowest to the highest
            coords = coords.OrderBy(p => p.Y).ToList();
            coords = coords.OrderBy(p => p.X).ToList();
            coords = coords.OrderBy(p => p.Z).ToList();
            points2Remove = true;

            // Only neighbours in the sorted order are compared, and the scan resumes at the
            // removed position so the point that slides into it is checked against the one that
            // was kept.
            while (points2Remove)
            {
                points2Remove = false;
                point2Start = pointScanStart;

                for (int i = point2Start; i < coords.Count; i++)
                {
                    if (System.Math.Abs(coords[i - 1].DistanceTo(coords[i])) < 0.0001)
                    {
                        //when 2 points are equal then they are sorted one right after the other
                        //one of these 2 points will be removed in the next loop
                        points2Remove = true;

                        //we don't have to rescan de whole list of points just the one right after the removed point
                        pointScanStart = i;

                        break;
                    }
                }

                if (points2Remove)
                {
                    coords.RemoveAt(pointScanStart);
                }
            }
            return coords;
        }

        /// <summary>
        /// Distance below which two curve endpoints count as the same point when
        /// SortCurvesContiguous chains curves; it is in the curves' own units.
        /// </summary>
        private const double kEpsilon = 0.005208333333333333;

        /// <summary>
        /// This method arranges the contents of a curve array into
        /// a contiguous loop of curves contained in the source array
        /// </summary>
        public static void SortCurvesContiguous(IList<Curve> curves)
        {
            //scan through all curves in array
            int len = curves.Count;
            // After pass i, curves 0 through i+1 are chained end to start. For [A: P0 to P1, C: P2
            // to P0, B: P2 to P1], pass 0 finds B's end at P1, places B reversed second and moves
            // C third; pass 1 finds C's start at P2 and leaves it in place.
            for (int i = 0; i < len; i++)
            {
                XYZ p = curves[i].GetEndPoint(1);
                // The last curve needs no successor, so its pass starts as found; closure back to
                // the first curve is never checked.
                bool bFound = (i + 1) >= len;
                for (int j = i + 1; j < len; j++)
                {
                    //does point p match start of another curve? if so lets move this one into place
                    XYZ q = curves[j].GetEndPoint(0);
                    if (kEpsilon > q.DistanceTo(p))
                    {
                        if (i + 1 != j)
                        {
                            //since we need to modify array ony within its current bounds, we will swap these out
                            Curve temp = curves[i + 1];
                            curves[i + 1] = curves[j];
                            curves[j] = temp;
                        }
                        bFound = true;
                        break;
                    }

                    //next, try comparing to the end of next curve..
                    q = curves[j].GetEndPoint(1);
                    if (kEpsilon > q.DistanceTo(p))
                    {
                        //To insert this one, we need to flip curve of interest
                        //should only have to reverse 1 of the curves
                        if (i + 1 == j)
                        {
                            //just flip it
                            curves[i + 1] = curves[j].CreateReversed();
                        }
                        else
                        {
                            //since we need to modify array ony within its current bounds, we will swap these out
                            Curve temp = curves[i + 1];
                            curves[i + 1] = curves[j].CreateReversed();
                            curves[j] = temp;
                        }
                        bFound = true;
                        break;
                    }
                }

                // The exception is thrown for the first curve whose end matches no later curve's
                // start or end.
                if (!bFound)
                {
                    //our source array of curves does not appear to form a continuous loop
                    throw new Exception("SortCurvesContiguous: non-contiguous input curves");
                }
            }
        }

        /// <summary>
        /// Copies analytical member release settings onto the matching SkyCiv members. For each
        /// member it locates the nodes at the scaled curve ends and finds the member joining them,
        /// trying NodeA to NodeB first and then the reverse. It optionally renumbers that member to
        /// its "Member Number" parameter, then writes six-letter fixity codes. Members or nodes
        /// that cannot be found are left unchanged.
        /// </summary>
        public static void ToMemberReleases(this List<AnalyticalMember> amskList, List<Node> nodes, List<Member> members)
        {
            double scale = 1.0;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                scale = BaseUtil.GetConversionUnit("Meters", "from");
            }
            for (int i = 0; i < amskList.Count; i++)
            {
                XYZ startPoint;
                XYZ endPoint;
                AnalyticalMember amskMember = amskList[i];

                Parameter memberParam = amskMember.LookupParameter("Member Number");
                int memberParamInt = 0;
                if (memberParam != null)
                {
                    // TryParse leaves 0 when the parameter is missing or not numeric, and 0 means
                    // the member keeps its current index.
                    int.TryParse(memberParam.AsValueString(), out memberParamInt);
                }

                bool fx1 = false; //Fx flag
                bool fy1 = false;
                bool fz1 = false;
                bool mx1 = false; //Mx flag
                bool my1 = false;
                bool mz1 = false;
                bool fx2 = false; //Fx flag
                bool fy2 = false;
                bool fz2 = false;
                bool mx2 = false; //Mx flag
                bool my2 = false;
                bool mz2 = false;
                IList<ReleaseConditions> releaseConditions = amskMember.GetReleaseConditions();
                // Entry 0 holds the start releases and entry 1 the end releases; missing entries
                // leave every flag false, which becomes "FFFFFF".
                if (releaseConditions != null && releaseConditions.Count > 0)
                {
                    ReleaseConditions releaseConditions1 = releaseConditions[0];
                    if (releaseConditions != null)
                    {
                        fx1 = releaseConditions1.Fx;
                        fy1 = releaseConditions1.Fy;
                        fz1 = releaseConditions1.Fz;
                        mx1 = releaseConditions1.Mx;
                        my1 = releaseConditions1.My;
                        mz1 = releaseConditions1.Mz;
                    }

                    if (releaseConditions.Count > 1)
                    {
                        ReleaseConditions releaseConditions2 = releaseConditions[1];
                        fx2 = releaseConditions2.Fx;
                        fy2 = releaseConditions2.Fy;
                        fz2 = releaseConditions2.Fz;
                        mx2 = releaseConditions2.Mx;
                        my2 = releaseConditions2.My;
                        mz2 = releaseConditions2.Mz;
                    }
                }
                if (amskMember.GetCurve() != null)
                {
                    startPoint = new XYZ(amskMember.GetCurve().GetEndPoint(0).X * scale, amskMember.GetCurve().GetEndPoint(0).Y * scale, amskMember.GetCurve().GetEndPoint(0).Z * scale);
                    Node startPointNode = nodes.Where(n => startPoint.DistanceTo(new XYZ(n.X, n.Y, n.Z)) < 0.01).FirstOrDefault();

                    endPoint = new XYZ(amskMember.GetCurve().GetEndPoint(1).X * scale, amskMember.GetCurve().GetEndPoint(1).Y * scale, amskMember.GetCurve().GetEndPoint(1).Z * scale);
                    Node endPointNode = nodes.Where(n => endPoint.DistanceTo(new XYZ(n.X, n.Y, n.Z)) < 0.01).FirstOrDefault();
                    if (startPointNode != null && endPointNode != null)
                    {
                        Member member = members.Where(m => m.NodeA == startPointNode.Index && m.NodeB == endPointNode.Index).FirstOrDefault();
                        if (member != null)
                        {
                            // A member already holding the requested number is moved to the
                            // current maximum plus one so numbers stay unique. With members 1 to 5
                            // and member 5 asking for 3, the old member 3 becomes 6 and member 5
                            // becomes 3.
                            if (memberParamInt != 0)
                            {
                                Member existingMember = members.Where(m => m.Index == memberParamInt).FirstOrDefault();
                                if (existingMember != null && !existingMember.Equals(member))
                                {
                                    existingMember.Index = members.Max(x => x.Index) + 1;
                                }
                                member.Index = memberParamInt;
                            }
                            // Letters follow Fx, Fy, Fz, Mx, My, Mz; a start that releases only Mx
                            // gives "FFFRFF".
                            member.FixityA = GetReleaseCode(fx1) + GetReleaseCode(fy1) + GetReleaseCode(fz1) + GetReleaseCode(mx1) + GetReleaseCode(my1) + GetReleaseCode(mz1);
                            member.FixityB = GetReleaseCode(fx2) + GetReleaseCode(fy2) + GetReleaseCode(fz2) + GetReleaseCode(mx2) + GetReleaseCode(my2) + GetReleaseCode(mz2);
                        }
                        else
                        {
                            // When the member runs the other way, start and end releases are
                            // swapped so FixityA still describes the member's own NodeA.
                            member = members.Where(m => m.NodeB == startPointNode.Index && m.NodeA == endPointNode.Index).FirstOrDefault();
                            if (member != null)
                            {
                                if (memberParamInt != 0)
                                {
                                    Member existingMember = members.Where(m => m.Index == memberParamInt).FirstOrDefault();
                                    if (existingMember != null)
                                    {
                                        existingMember.Index = members.Max(x => x.Index) + 1;
                                    }
                                    member.Index = memberParamInt;
                                }
                                member.FixityA = GetReleaseCode(fx2) + GetReleaseCode(fy2) + GetReleaseCode(fz2) + GetReleaseCode(mx2) + GetReleaseCode(my2) + GetReleaseCode(mz2);
                                member.FixityB = GetReleaseCode(fx1) + GetReleaseCode(fy1) + GetReleaseCode(fz1) + GetReleaseCode(mx1) + GetReleaseCode(my1) + GetReleaseCode(mz1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A released degree of freedom is written as "R" and a restrained one as "F".
        /// </summary>
        private static string GetReleaseCode(bool relaseVal)
        {
            if (relaseVal)
            {
                return "R";

            }
            else
            {
                return "F";

            }
        }

    }
}
