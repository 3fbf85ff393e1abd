/*
 * Turns the members of a parsed structural model into Revit elements: for each member it builds or
 * reuses a section family, places a physical column or beam instance between the member's two
 * nodes, and pairs it with an analytical member. Input arrives as a dynamic JSON object whose
 * "sections", "members", "nodes", "materials" and "settings" entries are looked up by string keys.
 * Each member is handled in its own Revit transaction, while two dictionaries cache families and
 * materials across all members of one call. After the member loop, the resulting
 * member-to-instance map is passed to HandleSupports and then HandleCutLength.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using NorteTec.Util;

using static NorteTec.Util.MemberUtil;


using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Autodesk.Revit.DB.Structure.StructuralSections;
using CreateRevitFamilies.Models;
using NorteTec.Models;

namespace NorteTec.Services
{
    public partial class DraneNiaService
    {
        /// <summary>
        /// The out map is created before any work, so callers get an empty map, not null, when
        /// "members" is missing or every member is skipped. It holds only members whose transaction
        /// got as far as creating an instance.
        /// </summary>
        public static void HandleSections(Document doc, dynamic structure_obj, Dictionary<double, ElementId> elementLevelDict, out Dictionary<int, ElementId> member_ids)
        {
            var materialMap = new Dictionary<string, Material>();
            IEnumerable<dynamic> sections = structure_obj["sections"];
            // Pairs each section with its position and drops null entries. Sections are later
            // matched by their JSON property name, not by this position.
            var sectionLocations = sections.Select((section, idx) => new { v = section, i = idx })
                                           .Where(section => section != null && section.v != null)
                                           .ToList();
            var revit_sections = new List<XYZ>();
            // The vertical axis name decides which node coordinate counts as height below: "Y"
            // selects the Y coordinate and any other value selects Z.
            string planeToProjectOn = structure_obj["settings"]["vertical_axis"];
            member_ids = new Dictionary<int, ElementId>();
            // Caches families by their .rfa path key for the whole call, so a section and role
            // pair shared by many members produces a family only once.
            Dictionary<string, Family> families = new Dictionary<string, Family>();
            int count = 0;
            try
            {
                var processedFamilies = new Dictionary<int, ElementId>();
                int memberCounter = 0;
                // This try wraps the whole member loop, so an exception thrown outside the
                // per-member transaction try ends processing of all remaining members. For
                // example, a member key that int.Parse rejects lands in the catch below, yet
                // supports and cut lengths are still processed afterwards.
                try
                {
                    StructuralType structuralType = StructuralType.Beam;
                    dynamic nodes = structure_obj["nodes"];
                    if (structure_obj["members"] != null)
                    {
                        foreach (dynamic memberEntry in structure_obj["members"])
                        {
                            if (memberEntry != null)
                            {
                                // Each member entry is a JSON property whose name is the member id
                                // and whose first child is the member object.
                                dynamic member = memberEntry.First;
                                if (member.section_id == null)
                                {
                                    Console.WriteLine("SeldeZaObjectHandler:handleSections:section id is null ");
                                    continue;
                                }
                                // The section_id is compared as text with the section property
                                // names, so an id of 3 matches the section keyed "3".
                                var sectionDatas = sectionLocations.Where(x => ((JProperty)x.v).Name == member.section_id.Value.ToString()).Distinct();
                                {
                                    // Only an exact single match is used; a member with no
                                    // matching section or with several is skipped without any
                                    // message.
                                    if (sectionDatas.Count() == 1)
                                    {
                                        JToken sectionData = sectionDatas.SingleOrDefault().v.First;
                                        int member_id = int.Parse(memberEntry.Name);
                                        // Here the role is compared with "Column" ignoring case.
                                        // The checks further down instead look for the exact
                                        // string "beam", so any other value, including a
                                        // differently cased one, takes the column path there.
                                        string planarCheck = BaseUtil.GetStructuralRole(member_id, columnMembers);
                                        Document famDoc = null;
                                        FamilyCreationModel famModel = new FamilyCreationModel();

                                        famModel.RevitDoc = doc;
                                        famModel.RevitApp = revitApp;
                                        if (planarCheck.ToLower() == "Column".ToLower())
                                        {
                                            famModel.StructuralType = StructuralType.Column;
                                        }
                                        else
                                        {
                                            famModel.StructuralType = StructuralType.Beam;
                                        }
                                        // A section length unit of "mm" selects metric, and every
                                        // other unit selects imperial. The chosen
                                        // skyciv_unit_system is what CreateStructuralSection
                                        // receives below.
                                        if (structure_obj.settings.units["section_length"] == "mm")
                                        {
                                            new Units(UnitSystem.Metric);
                                            skyciv_unit_system = "METRIC";
                                            famModel.UnitSystem = "metric";
                                        }
                                        else
                                        {
                                            new Units(UnitSystem.Imperial);
                                            skyciv_unit_system = "IMPERIAL";
                                            famModel.UnitSystem = "imperial";
                                        }
                                        famModel.Section = sectionData;
                                        revit_unit_system = "IMPERIAL";
                                        // The family name joins the section name and role, so a
                                        // section named "IPE200" used as a column gives
                                        // "IPE200_Column". Beams and columns of one section
                                        // therefore get separate families.
                                        famModel.FamilyName = sectionData["name"] + "_" + famModel.StructuralType;
                                        Transaction transaction = null;
                                        // Each member gets its own transaction, so one failing
                                        // member is rolled back without undoing members already
                                        // committed.
                                        transaction = new Transaction(doc, "Processing Family");
                                        _ = transaction.Start();
                                        try
                                        {
                                            // The cache key joins the folder of the open project
                                            // with the family name and the .rfa extension. Within
                                            // one call it therefore works like a lookup by family
                                            // name alone.
                                            var key = Path.GetDirectoryName(famModel.RevitDoc.PathName) + @"\" + famModel.FamilyName + ".rfa";

                                            Family fam;
                                            if (!families.ContainsKey(key))
                                            {
                                                // Only the family from MakeFamily is kept; the
                                                // processed flag is discarded.
                                                var (processed, newFamily) = SectionToFamilyUtil.MakeFamily(famModel);
                                                fam = newFamily;
                                                families.Add(key, fam);
                                            }
                                            else
                                            {
                                                families.TryGetValue(key, out fam);
                                            }

                                            // Use already exisiting family

                                            var arbFam = famModel.FamilyName;
                                            FamilySymbol fs = null;
                                            // If the cached or newly made family is null, an
                                            // existing family with the same name in the project is
                                            // looked up instead.
                                            Family f = fam ?? FindElementByName(doc, typeof(Family), arbFam) as Family;
                                            if (f != null)
                                            {
                                                // Takes the first symbol whose category name
                                                // contains the role text. If none matches, fs is
                                                // left holding the last symbol checked. If the
                                                // family has no symbols or none was found, fs stays
                                                // null, the later IsActive access throws, and the
                                                // catch rolls back this member.
                                                foreach (ElementId s in f.GetFamilySymbolIds())
                                                {
                                                    fs = (FamilySymbol)doc.GetElement(s);
                                                    if (fs != null && fs.Category != null)
                                                    {
                                                        if (fs.Category.Name.ToLower().Contains(planarCheck.ToLower()))
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            var familyName = arbFam;
                                            StructuralSection structuralSection = new SectionUtil().CreateStructuralSection(sectionData, skyciv_unit_system);
                                            // Nodes are looked up by the string form of the
                                            // member's node ids and converted to Revit points,
                                            // using the vertical axis setting.
                                            XYZ start = SeldeZaNodeHandler.ConvertNode(nodes[Convert.ToString(member.node_A.Value)], planeToProjectOn);
                                            XYZ end = SeldeZaNodeHandler.ConvertNode(nodes[Convert.ToString(member.node_B.Value)], planeToProjectOn);

                                            Line memberLine = Line.CreateBound(start, end);
                                            // The section's material_id is matched against the
                                            // material property names below, which are parsed as
                                            // integers.
                                            int material_id = int.Parse(sectionData["material_id"].ToString());
                                            var matIter = ((IEnumerable<dynamic>)structure_obj.materials)
                                                .Select((matItem, idx) => new { v = matItem, i = idx });
                                            dynamic material = null;

                                            // Stops at the first material whose key equals
                                            // material_id. If no key matches, material stays null,
                                            // reading its name throws, and the member is rolled
                                            // back.
                                            foreach (var matTup in matIter)
                                            {
                                                if (matTup != null)
                                                {
                                                    var materialVal = matTup.v;

                                                    var materialIdx = int.Parse(materialVal.Name);

                                                    if (materialIdx == material_id)
                                                    {
                                                        material = materialVal.Value;
                                                        break;
                                                    }
                                                }
                                            }
                                            Autodesk.Revit.DB.Material revitMaterial = null;
                                            string materialName = material.name.Value;

                                            // Revit materials are cached by material name, so
                                            // members sharing a material reuse one Revit material
                                            // instead of creating it again.
                                            if (materialMap.ContainsKey(materialName))
                                            {
                                                materialMap.TryGetValue(materialName, out revitMaterial);
                                            }
                                            else
                                            {
                                                revitMaterial = MaterialUtil.CreateSteelMaterial(doc, material);
                                                materialMap.Add(materialName, revitMaterial);
                                            }

                                            MemberOffsets memberOffsets = new MemberOffsets(member);
                                            // The analytical member follows the same start and end
                                            // points as the physical instance, and the two are
                                            // linked near the end of this block.
                                            var analyticalMember = Autodesk.Revit.DB.Structure.AnalyticalMember.Create(doc, memberLine);
                                            analyticalMember.StructuralRole = planarCheck.Equals("beam") ? Autodesk.Revit.DB.Structure.AnalyticalStructuralRole.StructuralRoleBeam : Autodesk.Revit.DB.Structure.AnalyticalStructuralRole.StructuralRoleColumn;
                                            analyticalMember.AnalyzeAs = Autodesk.Revit.DB.Structure.AnalyzeAs.Lateral;
                                            analyticalMember.Category.Material = revitMaterial;
                                            var newStart = 0.0;
                                            var newEnd = 0.0;

                                            Level vLevel = null;
                                            Level hLevel = null;
                                            // For a beam only the end node's height is matched to
                                            // a level. That level, hLevel, is both the beam's
                                            // reference level and its top level.
                                            if (planarCheck.Equals("beam"))
                                            {
                                                structuralType = StructuralType.Beam;
                                                if (planeToProjectOn == "Y")
                                                {
                                                    newEnd = end.Y;
                                                }
                                                else
                                                {
                                                    newEnd = end.Z;

                                                }
                                                hLevel = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, newEnd);
                                                // A family symbol must be active before instances of
                                                // it can be created; this is done separately in each
                                                // branch.
                                                if (!fs.IsActive)
                                                {
                                                    fs.Activate();
                                                }
                                            }
                                            else
                                            {
                                                structuralType = StructuralType.Column;
                                                if (planeToProjectOn == "Y")
                                                {
                                                    newStart = start.Y;
                                                    newEnd = end.Y;

                                                }
                                                else
                                                {
                                                    newStart = start.Z;
                                                    newEnd = end.Z;

                                                }
                                                // distInFoot is computed but not used further in
                                                // this branch.
                                                double distInFoot = NodeUtil.GetDist2points(start, end);
                                                // Columns look up base and top levels only when the
                                                // level dictionary has entries. Otherwise both stay
                                                // null, and the base falls back to the project's
                                                // first level below.
                                                if (elementLevelDict.Count > 0)
                                                {
                                                    hLevel = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, newEnd);
                                                    vLevel = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, newStart);

                                                }
                                                if (!fs.IsActive)
                                                {
                                                    fs.Activate();
                                                }
                                            }
                                            // Only the column path reads vLevel. For beams it is
                                            // always null at this point, and the fallback is
                                            // simply never used.
                                            if (vLevel == null)
                                            {
                                                // The fallback is whichever Level element the
                                                // collector returns first, not the lowest level.
                                                vLevel = new FilteredElementCollector(doc)
                                                .OfClass(typeof(Autodesk.Revit.DB.Level))
                                                .FirstElement() as Level;
                                            }
                                            FamilyInstance fi = null;
                                            if (structuralType == StructuralType.Column)
                                            {
                                                // A column is placed at its start node point on the
                                                // base level. Its base and top level parameters are
                                                // then set when the instance has them.
                                                fi = doc.Create.NewFamilyInstance(start, fs, vLevel, structuralType);

                                                fi.Category.Material = revitMaterial;


                                                Parameter analyticalModel_offsetBaseParam = fi.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                                                if (analyticalModel_offsetBaseParam is not null)
                                                {
                                                    _ = analyticalModel_offsetBaseParam.Set(vLevel.Id);
                                                }
                                                Parameter analyticalModel_offsetTopParam = fi.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
                                                if (analyticalModel_offsetTopParam is not null && hLevel is not null)
                                                {
                                                    _ = analyticalModel_offsetTopParam.Set(hLevel.Id);

                                                }
                                                OffsetUtil.ApplyOffsets(famDoc, structure_obj.settings, section_length_conv_factor, fi, sectionData, structuralType, memberOffsets);
                                            }
                                            if (structuralType == StructuralType.Beam)
                                            {
                                                // A beam is placed along the member line on the
                                                // level matched to its end height.
                                                fi = doc.Create.NewFamilyInstance(memberLine, fs, hLevel, structuralType);
                                                fi.Category.Material = revitMaterial;
                                                Parameter offsetTopParam = fi.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
                                                _ = offsetTopParam?.Set(hLevel.Id);
                                            }
                                            // The structural section is set on the family symbol,
                                            // not on the instance, so it applies to every instance
                                            // of that symbol.
                                            fi.Symbol.SetStructuralSection(structuralSection);
                                            _ = fi.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM).Set(revitMaterial.Id);
                                            // This offset call runs for both columns and beams,
                                            // using the project document and the member's offset
                                            // data.
                                            OffsetUtil.ApplyOffsets(doc, structure_obj.settings, section_length_conv_factor, fi, sectionData, structuralType, memberOffsets);
                                            // The member's rotation angle comes straight from the
                                            // JSON and is applied by SetRevitAngleRotation
                                            // according to the structural type.
                                            double rotationAngle = Convert.ToDouble(member.rotation_angle.Value);
                                            SetRevitAngleRotation(fi, structuralType, rotationAngle);

                                            fi.Category.Material = revitMaterial;
                                            if (fi == null)
                                            {
                                                Console.WriteLine("SeldeZaObjectHandler:: handleSections:fi is null " + fs.FamilyName);
                                            }
                                            // The symbol and the instance are both given the
                                            // family name.
                                            fi.Symbol.Name = familyName;
                                            fi.Name = familyName;
                                            // The association links the analytical member created
                                            // above with this physical instance. This means both
                                            // must exist in the project inside the same
                                            // transaction.
                                            AnalyticalToPhysicalAssociationManager manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
                                            manager.AddAssociation(analyticalMember.Id, fi.Id);

                                            // Add throws if a member id repeats, and that rolls
                                            // back the repeated member's transaction. TryAdd on
                                            // the next line would ignore the same duplicate.
                                            member_ids.Add(member_id, fi.Id);

                                            _ = processedFamilies.TryAdd(member_id, fi.Id);
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine("Errored out");
                                            Console.WriteLine(ex);
                                            // After a rollback the status is no longer Started, so
                                            // the check below only commits members whose block
                                            // finished without an exception.
                                            _ = transaction.RollBack();
                                        }
                                        if (transaction.GetStatus() == TransactionStatus.Started)
                                        {
                                            _ = transaction.Commit();
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                count++;
                memberCounter++;
                Console.WriteLine("SeldeZaObjectHandler:: handleSeldeZaObject: in handleSections : Calling HandleSupports ");
                // HandleSupports receives the map from member id to placed instance id, covering
                // only members that reached that point.
                HandleSupports(doc, structure_obj, member_ids);
                Console.WriteLine("SeldeZaObjectHandler:: handleSeldeZaObject: in handleSections : after  HandleSupports ");

                // HandleCutLength receives processedFamilies, which is filled together with
                // member_ids and so holds the same pairs.
                HandleCutLength(doc, processedFamilies);
                Console.WriteLine("SeldeZaObjectHandler:: handleSeldeZaObject: in handleSections : after  handleCutLength ");

            }
            catch (Exception e)
            {
                Console.WriteLine("SeldeZaObjectHandler::handleSections:Exception");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

        }
    }

}
