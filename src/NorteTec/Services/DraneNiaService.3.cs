/*
 * Turns the "supports" entries of a dynamically parsed structure object into Revit point boundary
 * conditions. For each support it finds the first member whose node_A or node_B equals the
 * support's node. It maps that member's key to a Revit element through member_ids and takes the
 * start or end of the element's analytical curve as the reference. The six-character
 * restraint_code is turned by CreateStatus into state/value pairs, and each boundary condition is
 * created in its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Newtonsoft.Json;
using NorteTec.Util;
using SkyCivAPI.Models;
using Autodesk.Revit.UI;

namespace NorteTec.Services
{
    public partial class DraneNiaService
    {      

        // Apply supports
        public static void HandleSupports(Document doc, dynamic structure_obj, Dictionary<int, ElementId> member_ids)
        {
            dynamic supports = structure_obj["supports"];

            foreach (var support in supports)
            {
                if (support != null)
                {
                    // Each support entry is read through First, so its data is the value of a
                    // name/value pair.
                    dynamic supportData = support.First;
                    // Get node id
                    double node_id = Convert.ToInt32(supportData["node"].Value);
                    // Find the member that ends at this node
                    int mem_id = 0;
                    bool useI = false;
                    int i = 0;
                    // Members are scanned in order and the loop stops at the first match. If
                    // nothing matches, mem_id stays 0, and the support is applied only if
                    // member_ids happens to contain key 0.
                    foreach (var member in structure_obj["members"])
                    {
                        // Null member entries are skipped without ending the search.
                        if (member == null)
                        {
                            i++;
                            continue;
                        }
                        dynamic memberData = member.First;
                        dynamic node_A = Convert.ToInt32(memberData["node_A"].Value);
                        dynamic node_B = Convert.ToInt32(memberData["node_B"].Value);
                        // node_A is tested before node_B, so a member whose node_A is the support
                        // node is always taken with its start point.
                        if (node_id == node_A)
                        {
                            useI = true;
                            // The member's property name is its numeric id, the same key used in
                            // member_ids.
                            mem_id = Convert.ToInt32(member.Name);
                            break;
                        }
                        if (node_id == node_B)
                        {
                            // Example: a member named "3" runs from node 5 to node 8. A support at
                            // node 8 gives mem_id 3 and useI false, so the end point is chosen
                            // below.
                            useI = false;
                            mem_id = Convert.ToInt32(member.Name);
                            break;
                        }


                    }
                    // Supports whose member has no created Revit element are skipped silently.
                    if (member_ids.ContainsKey(Convert.ToInt32(mem_id)))
                    {
                        Curve structMemberCurve = null;
                        ElementId element_id = null;
                        member_ids.TryGetValue(Convert.ToInt32(mem_id), out element_id);
                        Element member = doc.GetElement(element_id) as FamilyInstance;
                        AnalyticalElement model = BaseUtil.GetAnalyticalModel(doc, member);
                        Reference structMemberReference = null;
                        structMemberCurve = model.GetCurve();
                        if (structMemberCurve != null)
                        {
                            //Create an anlytical model selector for the curves or points we want to access this information
                            Autodesk.Revit.DB.Structure.AnalyticalModelSelector structMemberSelector = new Autodesk.Revit.DB.Structure.AnalyticalModelSelector(structMemberCurve);
                            // node_A corresponds to the curve's start point and node_B to its end
                            // point.
                            if (useI)
                            {
                                structMemberSelector.CurveSelector = Autodesk.Revit.DB.Structure.AnalyticalCurveSelector.StartPoint;
                            }
                            else
                            {
                                structMemberSelector.CurveSelector = Autodesk.Revit.DB.Structure.AnalyticalCurveSelector.EndPoint;
                            }
                            //Using the selector return a Reference
                            structMemberReference = model.GetReference(structMemberSelector);
                        }

                        // Gets restraints
                        string restraints = supportData["restraint_code"].Value;
                        // The restraint code is read by position: characters 0 to 5 map to tx, ty,
                        // tz, rx, ry and rz. It must therefore have at least six characters, or
                        // indexing throws.
                        var xrestraint = CreateStatus(restraints[0], supportData, "tx");
                        var yrestraint = CreateStatus(restraints[1], supportData, "ty");
                        var zrestraint = CreateStatus(restraints[2], supportData, "tz");
                        var rxrestraint = CreateStatus(restraints[3], supportData, "rx");
                        var ryrestraint = CreateStatus(restraints[4], supportData, "ry");
                        var rzrestraint = CreateStatus(restraints[5], supportData, "rz");

                        FindElementByName(doc, typeof(Family), "");
                        // Wrap using a transaction
                        Transaction trans = new Transaction(doc, "Create Boundary Conditions");
                        // On failure the transaction is rolled back, so its status is no longer
                        // Started and the finally block does not commit. On success the commit
                        // happens only in the finally block.
                        try
                        {
                            // Start transaction
                            trans.Start();

                            // Create bondary conditions
                            BoundaryConditions boundaryConditions = member.Document.Create.NewPointBoundaryConditions(structMemberReference, xrestraint["state"], xrestraint["value"], yrestraint["state"], yrestraint["value"], zrestraint["state"], zrestraint["value"], rxrestraint["state"], rxrestraint["value"], ryrestraint["state"], ryrestraint["value"], rzrestraint["state"], rzrestraint["value"]);
                        }
                        catch (Exception e)
                        {
                            // Log the exception.
                            Console.WriteLine(e);

                            // Cancel transaction
                            trans.RollBack();
                        }
                        finally
                        {
                            // Wrap this into finally just in case the Revit API returns an error.
                            if (trans.GetStatus() == TransactionStatus.Started) trans.Commit();
                        }
                    }
                }
            }
        }
    }
}
