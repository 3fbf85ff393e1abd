/*
 * Reads the distributed loads of a JSON structure model and creates a Revit line load on each
 * loaded member. For each load it finds the member's two nodes, converts them to points, picks a
 * level, and then opens its own transaction to place the load on the member's element ID. Loads
 * whose six force components are all zero are skipped.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;
using NorteTec.Util;

namespace NorteTec.Services
{
    public partial class DraneNiaService
    {
        public static void HandleLineLoads(Document doc, dynamic structure_obj, Dictionary<double, ElementId> elementLevelDict, Dictionary<int, ElementId> member_ids)
        {

            var distributed_loads = structure_obj["distributed_loads"];
            var nodes = structure_obj["nodes"];
            var members = structure_obj["members"];
            // The axis setting is passed to SeldeZaNodeHandler.ConvertNode so that each node
            // becomes an XYZ point in Revit's coordinate frame.
            var vertical_axis = (string)structure_obj["settings"]["vertical_axis"];
            foreach (var load_set in distributed_loads)
            {


                // Entries with no child are skipped; otherwise their first child holds the load's
                // fields.
                if (load_set.First != null)
                {

                    dynamic load_data = load_set.First;
                    var member_number = (double)load_data["member"].Value;
                    // The member number comes in as a double, and its text form is the key into
                    // members; for example, 3.0 prints as "3".
                    var load_member = ((JObject)members)[member_number.ToString()];
                    //transform to xyz
                    var position_a = (Double)load_data["position_A"].Value;
                    var position_b = (Double)load_data["position_B"].Value;
                    var startnoderef = nodes[System.Convert.ToString(((JValue)load_member["node_A"]).Value)];
                    var endnoderef = nodes[System.Convert.ToString(((JValue)load_member["node_B"]).Value)];
                    var startnodepoint = SeldeZaNodeHandler.ConvertNode(startnoderef, vertical_axis);
                    var endnodepoint = SeldeZaNodeHandler.ConvertNode(endnoderef, vertical_axis);
                    XYZ position_A_xyz = startnodepoint;
                    XYZ position_B_xyz = endnodepoint;
                    var directional_vector = position_B_xyz - position_A_xyz;
                    position_A_xyz.Add(directional_vector.Multiply(position_a / 100));
                    position_A_xyz.Add(directional_vector.Multiply(position_b / 100));

                    XYZ load_vector_A = null;
                    // Each force component is scaled by line_load_conv_factor; A is the start
                    // force and B the end force.
                    load_vector_A = new XYZ(load_data["x_mag_A"].Value * line_load_conv_factor, load_data["y_mag_A"].Value * line_load_conv_factor, load_data["z_mag_A"].Value * line_load_conv_factor);
                    XYZ load_vector_B = new XYZ(load_data["x_mag_B"].Value * line_load_conv_factor, load_data["y_mag_B"].Value * line_load_conv_factor, load_data["z_mag_B"].Value * line_load_conv_factor);

                    // An all-zero load at both ends is ignored, so no level lookup or transaction
                    // happens for it.
                    if (load_vector_A.X != 0 || load_vector_A.Y != 0 || load_vector_A.Z != 0 || load_vector_B.X != 0 || load_vector_B.Y != 0 || load_vector_B.Z != 0)
                    {
                        Level load_level = null;
                        // The level is matched on the end node's Z. If nothing matches, the first
                        // Level in the document is used.
                        load_level = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, position_B_xyz.Z);
                        if (load_level == null) { load_level = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElement() as Level; }
                        Transaction tran = new Transaction(doc, "Create Line Loads From Members");
                        try
                        {
                            tran.Start();

                            SketchPlane.Create(doc, load_level.Id);
                            ElementId targetObj;
                            // The member number is rounded to an int to look up the Revit element
                            // that will host the load.
                            member_ids.TryGetValue(Convert.ToInt32(member_number), out targetObj);
                            // The load is created with the start force and a zero moment; the end
                            // force is written into the FX2, FY2 and FZ2 parameters below.
                            LineLoad new_load = LineLoad.Create(doc, targetObj, load_vector_A, new XYZ(0, 0, 0), null);
                            new_load.get_Parameter(BuiltInParameter.LOAD_IS_REACTION).Set(0);
                            {
                                new_load.get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FX2).Set(load_vector_B.X);
                                new_load.get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FY2).Set(load_vector_B.Y);
                                new_load.get_Parameter(BuiltInParameter.LOAD_LINEAR_FORCE_FZ2).Set(load_vector_B.Z);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            // On failure the transaction is rolled back, so the status check in
                            // finally no longer sees Started and skips the commit.
                            if (tran.HasStarted())
                            {
                                tran.RollBack();
                            }



                        }
                        finally
                        {
                            // A load that was created without error is committed here.
                            if (tran.GetStatus() == TransactionStatus.Started)
                            {
                                tran.Commit();
                            }
                        }

                    }
                }
            }
        }
    }
}
