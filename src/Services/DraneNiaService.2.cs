/*
 * Writes a "Member Number" parameter onto Revit analytical members by matching each member's curve
 * endpoints to nodes of a parsed structure object, then finding the member entry whose node_A and
 * node_B hold those node positions. Endpoints are scaled by length_conv_factor and compared within
 * tol against node coordinates remapped by settings.vertical_axis, with an unmapped comparison as
 * fallback. All writes share one transaction that commits only after every member is processed.
 * Any exception logs to the console and rolls back every write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;
using NorteTec.Util;
using static NorteTec.Util.SeldeZaNodeHandler;

namespace NorteTec.Services;
public partial class DraneNiaService {
    public static void handleMemberNumbers(Document doc, dynamic structure_obj, Level level) {
        IEnumerable<dynamic> nodes = structure_obj["nodes"];

        List<AnalyticalMember> analytical_members = BaseUtil.GetAnalyticalMembers(doc);
        dynamic members = structure_obj["members"];

        // Revit only accepts parameter changes inside a started transaction. Using a single one
        // means a failure on any member also undoes the numbers already set on earlier members.
        Transaction t = new Transaction(doc, "Give number to Members");
        t.Start();

        try {
            XYZ P1;
            XYZ P2;

            for (int i=0; i < analytical_members.Count; i++) { 
                AnalyticalMember structuralMember = analytical_members[i];
                // Members without a curve are skipped and receive no number.
                if (structuralMember.GetCurve() != null) {
                    // Endpoint 0 is the start of the curve. Dividing by length_conv_factor brings
                    // it into the units of the node coordinates before the tol distance check.
                    P1 = new XYZ(structuralMember.GetCurve().GetEndPoint(0).X / length_conv_factor, structuralMember.GetCurve().GetEndPoint(0).Y / length_conv_factor, structuralMember.GetCurve().GetEndPoint(0).Z / length_conv_factor);

                    JProperty structuralNode1 = null;

                    // For "Z", a node (x, y, z) is tested at (y, -x, z), so node (2, 5, 7) is
                    // compared at (5, -2, 7). For "Y", it is tested at (x, -z, y), so node (2, 5,
                    // 7) is compared at (2, -7, 5).
                    if (structure_obj["settings"]["vertical_axis"] == "Z") {
                        structuralNode1 = Enumerable.FirstOrDefault(Enumerable.Where(nodes, delegate (dynamic n) {    
                            if (n != null) { 
                                if (P1.DistanceTo(new XYZ(GetNodeValue(n, 1), -GetNodeValue(n, 0), GetNodeValue(n, 2))) < tol) { 
                                    return true; 
                                }
                            }
                            return false;
                        }));
                    
                    } else if (structure_obj["settings"]["vertical_axis"] == "Y") {
                        structuralNode1 = Enumerable.FirstOrDefault(Enumerable.Where(nodes, delegate (dynamic n) {
                            if (n != null) {
                                if (P1.DistanceTo(new XYZ(GetNodeValue(n, 0), -GetNodeValue(n, 2), GetNodeValue(n, 1))) < tol) { 
                                    return true;
                                }
                            }
                            return false;
                        }));
                            
                    }

                    // The unmapped comparison runs when the remapped search finds nothing, or when
                    // vertical_axis is neither "Z" nor "Y".
                    if (structuralNode1 == null) {
                        structuralNode1 = Enumerable.FirstOrDefault(Enumerable.Where(nodes, delegate (dynamic n) {
                            if (n != null) {
                                if (P1.DistanceTo(new XYZ(GetNodeValue(n, 0), GetNodeValue(n, 1), GetNodeValue(n, 2))) < tol) { 
                                    return true; 
                                }
                            }
                            return false;
                        }));
                    }

                    // node1_i becomes the 1-based position of the node whose coordinates exactly
                    // equal the matched node's. j also advances over null entries, so with nodes
                    // [a, null, c] a match on c gives 3. The index stays 0 when nothing equals.
                    int node1_i = 0, node2_i = 0, j = 1;
                    foreach (dynamic node in nodes) {
                        if (node != null) {
                            if (GetNodeValue(structuralNode1, 0) == GetNodeValue(node, 0) && GetNodeValue(structuralNode1, 1) == GetNodeValue(node, 1) && GetNodeValue(structuralNode1, 2) == GetNodeValue(node, 2)) {
                                node1_i = j; break;
                            }
                        }

                        j++;
                    }

                    // The end point goes through the same scaling, tolerance search and fallback
                    // as the start point.
                    P2 = new XYZ(structuralMember.GetCurve().GetEndPoint(1).X / length_conv_factor, structuralMember.GetCurve().GetEndPoint(1).Y / length_conv_factor, structuralMember.GetCurve().GetEndPoint(1).Z / length_conv_factor);

                    JProperty structuralNode2 = null;

                    if (structure_obj["settings"]["vertical_axis"] == "Z") {
                        structuralNode2 = Enumerable.FirstOrDefault(Enumerable.Where(nodes, delegate (dynamic n) {    
                            if (n != null) { 
                                if (P2.DistanceTo(new XYZ(GetNodeValue(n, 1), -GetNodeValue(n, 0), GetNodeValue(n, 2))) < tol) { 
                                    return true; 
                                }
                            }
                            return false;
                        }));
                    
                    } else if (structure_obj["settings"]["vertical_axis"] == "Y") {
                        structuralNode2 = Enumerable.FirstOrDefault(Enumerable.Where(nodes, delegate (dynamic n) {
                            if (n != null) {
                                if (P2.DistanceTo(new XYZ(GetNodeValue(n, 0), -GetNodeValue(n, 2), GetNodeValue(n, 1))) < tol) { 
                                    return true;
                                }
                            }
                            return false;
                        }));
                            
                    }

                    if (structuralNode2 == null) {
                        structuralNode2 = Enumerable.FirstOrDefault(Enumerable.Where(nodes, delegate (dynamic n) {
                            if (n != null) {
                                if (P2.DistanceTo(new XYZ(GetNodeValue(n, 0), GetNodeValue(n, 1), GetNodeValue(n, 2))) < tol) { 
                                    return true; 
                                }
                            }
                            return false;
                        }));
                    }

                    // j must restart at 1 because the start-node scan left it at that node's
                    // position.
                    j = 1;
                    foreach (dynamic node in nodes) {
                        if (node != null) {
                            if (GetNodeValue(structuralNode2, 0) == GetNodeValue(node, 0) && GetNodeValue(structuralNode2, 1) == GetNodeValue(node, 1) && GetNodeValue(structuralNode2, 2) == GetNodeValue(node, 2)) {
                                node2_i = j; break;
                            }
                        }

                        j++;
                    }

                    // Entries are read by the string keys "1", "2", and so on, up to the number of
                    // member entries, rather than by the enumerated entry's own key. The matching
                    // member_i is the number written.
                    int member_i = 1;

                    foreach (dynamic member in members) {
                        if (member != null && members[member_i.ToString()] != null) {
                            // Direction matters here: node_A must equal the start-node index and
                            // node_B the end-node index.
                            if (members[member_i.ToString()]["node_A"].Value == node1_i && members[member_i.ToString()]["node_B"].Value == node2_i) {
                                Parameter memberNumberParam = structuralMember.LookupParameter("Member Number");
                                // If the member has no such parameter, the search stops and the
                                // member stays unnumbered.
                                if (memberNumberParam == null) {
                                    break;
                                }

                                memberNumberParam.Set(member_i.ToString());
                                break;
                            }
                        }
                        member_i++;
                    }
                }
            }
            // Commit happens only once every analytical member has been handled.
            t.Commit();
        }
        catch (Exception ex) 
        {
            Console.WriteLine("SeldeZaObjectHandler::handleMemberNumbers:Exception");
            Console.WriteLine(ex.Message);
            Console.WriteLine(ex.StackTrace);
            // The rollback discards every number set during this call.
            t.RollBack();
        }
    }
}
