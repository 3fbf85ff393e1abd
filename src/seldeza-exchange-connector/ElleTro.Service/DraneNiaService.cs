/*
 * Creates Revit point loads from a parsed structure object. Each "point_loads" entry is scaled
 * into a force vector and placed either at a percentage along a member, whose ends come from the
 * "nodes" table, or at a node position. Every load runs in its own transaction, so a failure is
 * written to the console, rolled back, and the loop moves on to the next load. The first Level is
 * looked up once and then reused by both branches.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using NorteTec.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace NorteTec.Services
{
    public partial class DraneNiaService
    {
        public static void HandlePointLoads(Document doc, dynamic structure_obj,
            Dictionary<double, Autodesk.Revit.DB.ElementId> elementLevelDict,
            Dictionary<int, ElementId> member_ids)
        {

            // Get point loads, nodes, members and settings from the SeldeZa structure object
            dynamic pointLoads = structure_obj["point_loads"];
            dynamic nodes = structure_obj["nodes"];
            dynamic members = structure_obj["members"];
            dynamic settings = structure_obj["settings"];
            string vertical_axis = (string)(settings["vertical_axis"]);
            // Filled in lazily by whichever branch needs it first, then kept for every later load.
            Level level = null; // null by default

            // Add each point load
            foreach (var plateLoad in pointLoads)
            {
                // Null entries are skipped without creating anything.
                if (plateLoad != null)
                {
                    XYZ direction;
                        // Each entry's fields are read through .First, its first child token, and
                        // each magnitude is multiplied by force_conv_factor.
                        direction = new XYZ((double)(force_conv_factor * plateLoad.First["x_mag"].Value),
                                            (double)(force_conv_factor * plateLoad.First["y_mag"].Value),
                                            (double)(force_conv_factor * plateLoad.First["z_mag"].Value));
                    // Only "Member" or "m" take this branch; any other type value, including a
                    // missing one, falls through to the node branch.
                    if (plateLoad.First["type"] == "Member" || plateLoad.First["type"] == "m")
                    {
                        // This point load is applied on a member.
                        double memberEId2 = (double)plateLoad.First["E"].Value;
                        // The id is read as a double and turned into a string key, so 3.0 becomes
                        // "3" for the lookup.
                        dynamic member = members[Convert.ToString(memberEId2)];
                        dynamic nodeStart = nodes[Convert.ToString(member["node_A"].Value)];
                        dynamic nodeEnd = nodes[Convert.ToString(member["node_B"].Value)];
                        XYZ start = SeldeZaNodeHandler.ConvertNode(nodeStart, vertical_axis);
                        XYZ end = SeldeZaNodeHandler.ConvertNode(nodeEnd, vertical_axis);
                        dynamic pos = plateLoad.First["pos"].Value;

                        // The position is given as a percentage along the member
                        XYZ memberVector = end.Subtract(start);
                        // Worked example: start (0,0,0), end (10,0,0) and pos 25 give a load point
                        // of (2.5,0,0).
                        XYZ loadPoint = start.Add(memberVector.Multiply(pos / 100.0));

                        // Get the first level
                        if (level is null)
                        {
                            // This takes the first Level in collector order; if the document has
                            // none, level stays null and level.Id throws inside the try, which
                            // rolls back that load.
                            level = new FilteredElementCollector(doc)
                                .OfClass(typeof(Level))
                                .FirstElement() as Level;
                        }

                        // A separate transaction per load means one failure loses only that load.
                        Transaction tm = new Transaction(doc, "Create Point Loads From Members");
                        try
                        {
                            tm.Start();

                            SketchPlane skTm = SketchPlane.Create(doc, level.Id);

                            // If the member key has no entry, the lookup fails quietly and eTm
                            // keeps its default value.
                            member_ids.TryGetValue(Convert.ToInt32(memberEId2), out var eTm);
                            PointLoad.Create(doc,
                               eTm,
                               loadPoint,
                               direction,
                               new XYZ(0, 0, 0),
                               null);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            // After the rollback the status is no longer Started, so the finally
                            // block does not commit, even though continue still runs it.
                            tm.RollBack();
                            continue;
                        }
                        finally
                        {
                            // The commit happens here only on the success path, while the
                            // transaction is still open.
                            if (tm.GetStatus() == TransactionStatus.Started)
                            {
                                tm.Commit();
                            }
                        }
                    }
                    else
                    {
                        // This point load is applied on a node.
                        double nodeEId2 = (double)(plateLoad.First["node"].Value);
                        dynamic node = nodes[Convert.ToString(nodeEId2)];
                        XYZ pos = SeldeZaNodeHandler.ConvertNode(node, vertical_axis);

                        if (level is null)
                        {
                            level = new FilteredElementCollector(doc)
                                .OfClass(typeof(Level))
                                .FirstElement() as Level;
                        }
                        Transaction tn = new Transaction(doc, "Create Point Loads From Node");

                        try
                        {
                            tn.Start();
                            SketchPlane skTn = SketchPlane.Create(doc, level.Id);

                            // Node loads use InvalidElementId as their host, so they are not tied
                            // to any member, and the moment vector is zero.
                            PointLoad.Create(doc,
                              ElementId.InvalidElementId,
                              pos,
                              direction,
                              new XYZ(0, 0, 0),
                              null);


                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            // This mirrors the member branch: roll back, skip the commit in
                            // finally, then continue.
                            tn.RollBack();
                            continue;
                        }
                        finally
                        {
                            if (tn.GetStatus() == TransactionStatus.Started)
                            {
                                tn.Commit();
                            }
                        }
                    }
                }
            }
        }
    }
}
