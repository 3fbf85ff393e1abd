/*
 * Builds Revit walls, floors or slabs from the plates of a parsed structure model. For each plate
 * it looks up its node IDs in the node table, converts each node with
 * SeldeZaNodeHandler.ConvertNode, shifts the points along the plate normal by the plate offset,
 * and picks a level from the highest node. The normal of the first three points chooses the create
 * method.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using NorteTec.Util;
using Autodesk.Revit.UI;

namespace NorteTec.Services
{
    public partial class DraneNiaService
    {
        public static void HandlePlates(Document doc, dynamic structure_obj, Dictionary<double, ElementId> elementLevelDict)
        {
            int slabCounter = 1, wallCounter = 1;
            // This setting decides which coordinate counts as height when finding the top of a
            // plate.
            string axis = structure_obj["settings"]["vertical_axis"];


            foreach (dynamic obj in structure_obj["plates"])
            {
                if (obj != null)
                {
                    dynamic firstPlate = obj.First;
                    dynamic nodesContainer = structure_obj["nodes"];
                    // The plate's property name must parse as an integer, or int.Parse throws and
                    // stops the whole loop.
                    dynamic plateId = int.Parse(obj.Name);
                    dynamic offset = firstPlate["offset"].Value;
                    string[] plateIds = firstPlate["nodes"].Value.Split(',');
                    List<XYZ> platePoints = new List<XYZ>();
                    double topZ = 0.0; // Track the highest Z-value among plate nodes

                    foreach (string id in plateIds)
                    {
                        dynamic plateNode = nodesContainer[Convert.ToString(id)];
                        XYZ platePt = SeldeZaNodeHandler.ConvertNode(plateNode, axis);
                        platePt = new XYZ(platePt.X, platePt.Y, platePt.Z);

                        platePoints.Add(platePt);
                        
                        // topZ starts at 0.0, so a plate whose nodes all lie below zero reports 0.
                        if (axis == "Y")
                        {
                            if (platePt.Y > topZ) topZ = platePt.Y;
                        }
                        else 
                        {
                            if (platePt.Z > topZ) topZ = platePt.Z;
                        }

                        
                    }

                    // Calculate the normal using the cross product of two of the plate's edges
                    XYZ edge1 = platePoints[1].Subtract(platePoints[0]);
                    XYZ edge2 = platePoints[2].Subtract(platePoints[1]);
                    // Points (0,0,0),(1,0,0),(1,1,0) give edges (1,0,0) and (0,1,0), so the normal
                    // is (0,0,1), a floor.
                    XYZ normal = edge1.CrossProduct(edge2).Normalize();

                    XYZ offsetVector = normal.Multiply(offset);
                    double thickness = firstPlate["thickness"].Value;

                    for (int idx = 0; idx < platePoints.Count; idx++)
                    {
                        // With offset 0.1 and normal (0,0,1), every Z rises by 0.1.
                        platePoints[idx] = platePoints[idx].Add(offsetVector);
                    }

                    Level matchedLevel = null;

                    matchedLevel = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, topZ);                  

                    // Create the structure (wall, floor, or slab) for the plate
                    if (Math.Round(Math.Abs(normal.X), 9) == 1 || Math.Round(Math.Abs(normal.Y), 9) == 1)
                    {
                        // A diagonal horizontal normal such as (0.707,0.707,0) fails both tests
                        // and goes to CreateSlab; wall errors are not caught here.
                        CreateWall(doc, platePoints, matchedLevel, thickness);
                    }
                    else if (Math.Round(Math.Abs(normal.Z), 9) == 1)
                    {
                        // Floor creation based on normal direction
                        try{ CreateFloor(doc, structure_obj, platePoints, matchedLevel, thickness, slabCounter, plateId); slabCounter++; } catch (Exception e) {Console.WriteLine(e);}
                    }
                    else
                    {
                        // Slab creation for inclined plates
                        try {
                            // The counter advances only when creation returns; a caught exception
                            // is printed and the loop moves on.
                            CreateSlab(doc, platePoints, matchedLevel, thickness, wallCounter);
                            wallCounter++;
                        } catch(Exception e) { Console.WriteLine(e); }
                    }
                }
            }
        }
    }
}
