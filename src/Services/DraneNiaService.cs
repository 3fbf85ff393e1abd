/*
 * Builds Revit model elements from point lists read out of structural data: walls, flat floors and
 * sloped slabs, each created in its own transaction. Each of these three looks up a type named
 * "Wall " or "Floor " plus the thickness through FindElementByName and duplicates the document
 * default when none exists. It then spreads the converted thickness evenly over the type's layers.
 * Floors and slabs also get an analytical panel linked to the physical element. Other helpers
 * rewrite end parameters of framing members from their cut values, turn a fixity letter into a
 * state and value pair, and load a JSON file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;

using Newtonsoft.Json;

namespace NorteTec.Services {
    public partial class DraneNiaService {

        /// <summary>
        /// For each member id, opens one transaction per element and moves the half-difference of
        /// the two cut parameters into whichever offset, thickness or elevation parameters the
        /// instance exposes as writable. Any exception rolls that element back and the loop
        /// continues with the next one.
        /// </summary>
        public static void HandleCutLength(Document doc, Dictionary<int, ElementId> member_ids)
        {

            foreach (ElementId id in member_ids.Values)
            {
                FamilyInstance f = doc.GetElement(id) as FamilyInstance;

                Transaction t = new Transaction(doc, "Nullify cut lengths");

                try
                {
                    t.Start();

                    var start = f.get_Parameter(BuiltInParameter.STRUCTURAL_FRAME_CUT_LENGTH);
                    var end = f.get_Parameter(BuiltInParameter.STRUCTURAL_FRAME_REL_CUT2_PARAM);

                    var startDouble = start.AsDouble();
                    var endDouble = end.AsDouble();
                    // Half of the difference between the two cut values. Example: start 0.2 and
                    // end 1.0 give 0.4, so a single-parameter branch writes 0.8 in total (negated
                    // for the offsets), and a two-parameter branch writes 0.4 to each.
                    var cut_einheitlich = (endDouble - startDouble)/2;

                    var fx = f.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);
                    var cx = f.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET);
                    var sy = f.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
                    var wy = f.get_Parameter(BuiltInParameter.LEVEL_BASE_ELEVATION);

                    // Read-only parameters are treated as absent, so the branch ladder below only
                    // picks parameters that Set can change.
                    if(fx != null)
                    {
                        if(fx.IsReadOnly)
                        {
                            fx = null;
                        }
                    }
                    if (cx != null)
                    {
                        if (cx.IsReadOnly)
                        {
                            cx = null;
                        }
                    }
                    if (sy != null)
                    {
                        if (sy.IsReadOnly)
                        {
                            sy = null;
                        }
                    }
                    if (wy != null)
                    {
                        if (wy.IsReadOnly)
                        {
                            wy = null;
                        }
                    }

                    // The first branch whose null pattern matches wins, and later branches are not
                    // checked. Wall offsets always get the negated value, while thickness and
                    // level elevation get the positive one. If no pattern matches, nothing is
                    // written and the transaction still commits.
                    if((fx != null) && (sy == null) && (wy == null))
                    {
                        f.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(-cut_einheitlich*2);
                    }
                    else if ((cx != null) && (sy == null) && (wy == null))
                    {
                        f.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(-cut_einheitlich * 2);
                    }
                    else if ((fx == null) && (cx == null) && (sy != null) && (wy == null))
                    {
                        f.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).Set(cut_einheitlich * 2);
                    }
                    else if ((fx == null) && (cx == null) && (sy == null) && (wy != null))
                    {
                        f.get_Parameter(BuiltInParameter.LEVEL_BASE_ELEVATION).Set(cut_einheitlich * 2);
                    }
                    else if ((fx != null) && (cx != null) && (sy == null) && (wy == null))
                    {
                        f.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(-cut_einheitlich);
                        f.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(-cut_einheitlich);
                    }
                    else if ((fx == null) && (cx == null) && (sy != null) && (wy != null))
                    {
                        f.get_Parameter(BuiltInParameter.LEVEL_BASE_ELEVATION).Set(cut_einheitlich);
                        f.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).Set(cut_einheitlich);
                    }
                    else if ((fx != null) && (cx == null) && (sy == null) && (wy != null))
                    {
                        f.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(-cut_einheitlich);
                        f.get_Parameter(BuiltInParameter.LEVEL_BASE_ELEVATION).Set(cut_einheitlich);
                    }
                    else if ((fx == null) && (cx != null) && (sy != null) && (wy == null))
                    {
                        f.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(-cut_einheitlich);
                        f.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).Set(cut_einheitlich);
                    }
                }
                catch (Exception ex)
                {
                    // Only rolls back a transaction that is still open, because a failure can
                    // happen before or after Start.
                    if (t.HasStarted())
                    {
                        t.RollBack();
                    }
                }
                finally
                {
                    // Commits whatever is still open after the try or catch, so each element ends
                    // in its own closed transaction before the next one starts.
                    if (t.HasStarted())
                    {
                        t.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Maps a one-letter fixity code to a dictionary with "state" and "value". 'F' and 'R'
        /// carry value 0, and 'S' reads the spring stiffness from support[axis].Value at run time.
        /// Example: code 'S' with axis "x" stores support["x"].Value. Any other letter returns an
        /// empty dictionary.
        /// </summary>
        public static Dictionary<String, Object> CreateStatus(char fixity_code, dynamic support, String axis)
        {
            Dictionary<String, Object> status = new Dictionary<String, Object>();
            if (fixity_code == 'F')
            {
                status.Add("state", TranslationRotationValue.Fixed);
                status.Add("value", 0);
            }
            else if (fixity_code == 'S')
            {
                status.Add("state", TranslationRotationValue.Spring);
                status.Add("value", support[axis].Value);
            }
            else if (fixity_code == 'R')
            {
                status.Add("state", TranslationRotationValue.Release);
                status.Add("value", 0);
            }
            return status;
        }

        /// <summary>
        /// Needs at least two points at the lowest Z within tol, and reads the first two of them as
        /// the wall base line. The height is the distance from the second base point to a point
        /// with the same X and Y above it.
        /// </summary>
        public static void CreateWall(Document doc, List<XYZ> base_list, Level level, double thickness)
        {
            // Starts from a large sentinel so that the first point always lowers it.
            double lowest_z = 100000000;
            foreach (XYZ x in base_list)
            {
                if (x.Z < lowest_z)
                {
                    lowest_z = x.Z;
                }
            }

            List<XYZ> endpoints = new List<XYZ>();
            foreach (XYZ x in base_list)
            {
                if (Math.Abs(lowest_z - x.Z) <= tol)
                {
                    // Keeps only the first two lowest points in list order; further points at that
                    // height are ignored.
                    if (endpoints.Count < 2)
                    {
                        endpoints.Add(x);
                    }
                }
            }

            XYZ topPoint = new XYZ(0, 0, 0);
            // The last matching point in the list wins. If no point shares X and Y with
            // endpoints[1], topPoint stays at the origin and the height becomes that point's
            // distance to the origin.
            foreach (XYZ x in base_list)
            {
                if (Math.Abs(endpoints[1].X - x.X) < DraneNiaService.tol && Math.Abs(endpoints[1].Y - x.Y) < DraneNiaService.tol && !x.IsAlmostEqualTo(endpoints[1]))
                {
                    topPoint = x;
                }
            }
  
            var line = Line.CreateBound(endpoints[0], endpoints[1]);
            var height = endpoints[1].DistanceTo(topPoint);
            Transaction transWall = new Transaction(doc, "Create Walls");
            try
            {
                transWall.Start();
                ElementId defaultWallType = doc.GetDefaultElementTypeId(ElementTypeGroup.WallType);
                // Reuses a type named from the thickness, for example "Wall 0.3", or creates one
                // by duplicating the document's default wall type under that name.
                Element wallType = FindElementByName(doc, typeof(WallType), "Wall " + thickness) ?? ((WallType)doc.GetElement(defaultWallType)).Duplicate("Wall " + thickness);
                // The base offset is measured from the level, so a base at Z 3.0 on a level at
                // elevation 1.0 gets offset 2.0. The two flags are flip false and structural true.
                Wall wall = Wall.Create(doc, line, wallType.Id, level.Id, height, lowest_z - level.Elevation, false, true);

                CompoundStructure structure = wall.WallType.GetCompoundStructure();
                int layer_index = 0;
                var layers = structure.GetLayers();
                int layers_count = layers.Count;
                // Every layer gets the same width, so the layers sum to the converted thickness.
                // Example: thickness 0.3 over 3 layers gives each layer 0.1 times
                // section_length_conv_factor.
                var current_thickness = (DraneNiaService.section_length_conv_factor) * thickness/layers_count;

                foreach (CompoundStructureLayer layer in layers)
                {
                    structure.SetLayerWidth(layer_index, current_thickness);
                    layer_index++;
                }

                // The structure is written back to the wall type, so every wall using this type
                // name takes these widths.
                wall.WallType.SetCompoundStructure(structure);
            }
            catch(Exception e)
            {
                Console.Write(e);
                transWall.RollBack();
            }
            finally
            {
                if (transWall.HasStarted()) {
                    transWall.Commit();
                }
            }

        }

        // ONLY CREATES PLATES OF NORMAL PLANE (XY)
        public static void CreateFloor(Document doc, dynamic structure_obj, List<XYZ> base_list, Level level, double thickness, int floor_level_index, int plate_id)
        {
            // Builds a closed loop by joining each point to the next and the last back to the
            // first, so base_list must be in boundary order with no repeated consecutive points.
            CurveLoop plate_curve_loop = new CurveLoop();
            int last_index = base_list.Count - 1;
            bool baseAtZeroZ = false;
            double fakeGroundHeight = 0;
            // Each pass overwrites baseAtZeroZ, so only the last point decides it.
            // fakeGroundHeight keeps the Z of the last point above tol, or 0 when none is.
            for (int j = 0; j < base_list.Count; j++)
            {
                if (base_list[j].Z < DraneNiaService.tol) {
                    baseAtZeroZ = true;
                } else
                {
                    baseAtZeroZ = false;
                    fakeGroundHeight = base_list[j].Z;
                }
            }

            for (int i = 0; i <= last_index; i++)
            {
                var p_current = new XYZ(base_list[i].X, base_list[i].Y, base_list[i].Z);
                XYZ p_next;
                if (i == last_index)
                {
                    p_next = new XYZ(base_list[0].X, base_list[0].Y, base_list[0].Z);
                }
                else
                {
                    p_next = new XYZ(base_list[i + 1].X, base_list[i + 1].Y, base_list[i + 1].Z);
                }
                var x = Line.CreateBound(p_current, p_next);
                plate_curve_loop.Append(x);
            }

            var findFloorType = DraneNiaService.FindElementByName(doc, typeof(FloorType), "Floor " + thickness);

            Transaction transFloor = new Transaction(doc, "Create Floors");
            try
            {
                transFloor.Start();
                // A new level is always created here and named from floor_level_index. When the
                // last point sits at zero, the floor uses the given level instead, and the new
                // level remains unused in the document.
                Level floor_level = Level.Create(doc, fakeGroundHeight);
                floor_level.Name = "floor level " + floor_level_index.ToString();

                if (baseAtZeroZ) {
                    floor_level = level;
                }

                Floor floor_obj = null;

                // Same lookup-or-duplicate rule as for walls, but it starts from the default
                // non-foundation floor type.
                ElementId typeId = (findFloorType ?? ((FloorType)doc.GetElement(Floor.GetDefaultFloorType(doc, false))).Duplicate("Floor " + thickness)).Id;
                var curveLoops = new List<CurveLoop> { plate_curve_loop };

                // Creates a structural floor with no slope arrow and slope 0, on the chosen level.
                floor_obj = Floor.Create(doc, curveLoops, typeId, floor_level.Id, true, null, 0);

                // The analytical panel uses the same loop and is associated with the physical
                // floor, so analysis and model stay linked.
                Autodesk.Revit.DB.Structure.AnalyticalPanel panel = Autodesk.Revit.DB.Structure.AnalyticalPanel.Create(doc, plate_curve_loop);
                var asscociation = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
                asscociation.AddAssociation(panel.Id, floor_obj.Id);

                IList<CurveLoop> custom_plate_loops = new List<CurveLoop>();
                custom_plate_loops.Add(plate_curve_loop);

                Dictionary<int, ElementId> custom_plates = new Dictionary<int, ElementId>();
                // Passes the plate loop and a new empty dictionary, so pressures are applied for
                // plate_id against this single loop.
                HandlePlatePressures(doc, structure_obj, level, plate_id, custom_plate_loops, custom_plates);

                CompoundStructure structure = floor_obj.FloorType.GetCompoundStructure();
                int layer_index = 0;
                var layers = structure.GetLayers();
                int layers_count = layers.Count;
                var current_thickness = (DraneNiaService.section_length_conv_factor) * thickness / layers_count;

                foreach (CompoundStructureLayer layer in layers)
                {
                    structure.SetLayerWidth(layer_index, current_thickness);
                    layer_index++;
                }

                floor_obj.FloorType.SetCompoundStructure(structure);
            }
            catch (Exception ex)
            {
                transFloor.RollBack();
            }
            finally
            {
                if (transFloor.HasStarted())
                {
                    transFloor.Commit();
                }
            }
        }

        public static void CreateSlab(Document doc, List<XYZ> base_list, Level level, double thickness, int slab_level_index)
        {
            // Scans the points once and records the lowest and highest of them. Ties on the lowest
            // Z take the last such point, because the test uses <=, and ties on the highest take
            // the first.
            bool baseAtZeroZ = false;
            double max_z = 0;
            double lowest_z = double.MaxValue;
            double highest_z = double.MinValue;

            XYZ lowest_XYZ = null;
            XYZ highest_XYZ = null;

            for (int i = 0; i < base_list.Count; i++)
            {
                if (base_list[i].Z < DraneNiaService.tol)
                {
                    baseAtZeroZ = true;
                } else
                {
                    baseAtZeroZ = false;
                }

                if (base_list[i].Z <= lowest_z)
                {
                    lowest_z = base_list[i].Z;
                    lowest_XYZ = base_list[i];
                    // max_z always ends as the lowest Z. It is used below as the flat height of
                    // the outline, the new level and the slope arrow.
                    max_z = base_list[i].Z;
                }

                if (base_list[i].Z > highest_z)
                {
                    highest_z = base_list[i].Z;
                    highest_XYZ = base_list[i];
                }
            }

            // Rise over run from the lowest to the highest point along X and along Y, with 0 when
            // that run is exactly zero.
            double SlopelowestToHighestX = highest_XYZ.Subtract(lowest_XYZ).X == 0 ? 0 : highest_XYZ.Subtract(lowest_XYZ).Z / highest_XYZ.Subtract(lowest_XYZ).X;
            double SlopelowestToHighestY = highest_XYZ.Subtract(lowest_XYZ).Y == 0 ? 0 : highest_XYZ.Subtract(lowest_XYZ).Z / highest_XYZ.Subtract(lowest_XYZ).Y;

            double SlabSlopeExtrusionEnd = 0;
            // Picks the slope value: the steeper of the two when both runs exceed tol, otherwise
            // the slope along the axis that has a run. Example: lowest (0,0,0) and highest (4,0,1)
            // give dx 4 and dy 0, so the last branch yields 0.25.
            if (Math.Abs(highest_XYZ.Subtract(lowest_XYZ).X) > DraneNiaService.tol && Math.Abs(highest_XYZ.Subtract(lowest_XYZ).Y) > DraneNiaService.tol)
            {
                SlabSlopeExtrusionEnd = Math.Abs(SlopelowestToHighestX) >= Math.Abs(SlopelowestToHighestY) ? Math.Abs(SlopelowestToHighestX) : Math.Abs(SlopelowestToHighestY);
            }else if (Math.Abs(highest_XYZ.Subtract(lowest_XYZ).X) < DraneNiaService.tol)
            {
                SlabSlopeExtrusionEnd = Math.Abs(SlopelowestToHighestY);
            }
            else if (highest_XYZ.Subtract(lowest_XYZ).Y < DraneNiaService.tol)
            {
                SlabSlopeExtrusionEnd = Math.Abs(SlopelowestToHighestX);
            }

            Line slopeParameter = null;
            // The slope arrow lies along whichever horizontal run is longer, at Z max_z. In the
            // example above it runs from (0,0,0) to (4,0,0).
            if (Math.Abs(highest_XYZ.Subtract(lowest_XYZ).X) < Math.Abs(highest_XYZ.Subtract(lowest_XYZ).Y))
            {
                slopeParameter = Line.CreateBound(new XYZ(0, lowest_XYZ.Y, max_z), new XYZ(0, highest_XYZ.Y, max_z));
            }
            else
            {
                slopeParameter = Line.CreateBound(new XYZ(lowest_XYZ.X, 0, max_z), new XYZ(highest_XYZ.X, 0, max_z));
            }

            CurveLoop plate_curve_loop = new CurveLoop();
            int last_index = base_list.Count - 1;
            for (int i = 0; i <= last_index; i++)
            {
                // Every outline point is flattened to max_z, and the slope arrow then tilts the
                // slab from this flat sketch.
                var p_current = new XYZ(base_list[i].X, base_list[i].Y, max_z);
                XYZ p_next;
                if (i == last_index)
                {
                    p_next = new XYZ(base_list[0].X, base_list[0].Y, max_z);
                }
                else
                {
                    p_next = new XYZ(base_list[i + 1].X, base_list[i + 1].Y, max_z);
                }
                var x = Line.CreateBound(p_current, p_next);
                plate_curve_loop.Append(x);
            }

            Transaction transSlab = new Transaction(doc, "Create Slabs");
            try
            {
                transSlab.Start();
                // As in CreateFloor, a level is always created, then swapped for the given level
                // when the last point lies at zero.
                Level slab_level = Level.Create(doc, max_z);
                slab_level.Name = "slab level " + slab_level_index.ToString();

                if (baseAtZeroZ) {
                    slab_level = level;
                }

                Floor slab_obj = null;
                // If creating the slab or its panel throws, the error only goes to the console. If
                // slab_obj is still null, the layer step below throws and the outer catch rolls
                // back.
                try
                {
                    var slabId = (FindElementByName(doc, typeof(FloorType), "Floor " + thickness) ?? ((FloorType)doc.GetElement(Floor.GetDefaultFloorType(doc, false))).Duplicate("Floor " + thickness)).Id;
                    var cur = new List<CurveLoop> { plate_curve_loop };
                    slab_obj = Floor.Create(doc, cur, slabId, slab_level.Id, true, slopeParameter, SlabSlopeExtrusionEnd);
                    Autodesk.Revit.DB.Structure.AnalyticalPanel panel = Autodesk.Revit.DB.Structure.AnalyticalPanel.Create(doc, plate_curve_loop);
                    var asscociation = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
                    asscociation.AddAssociation(panel.Id, slab_obj.Id);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                CompoundStructure structure = slab_obj.FloorType.GetCompoundStructure();
                int layer_index = 0;
                var layers = structure.GetLayers();
                int layers_count = layers.Count;
                var current_thickness = (DraneNiaService.section_length_conv_factor) * thickness / layers_count;

                foreach (CompoundStructureLayer layer in layers)
                {
                    structure.SetLayerWidth(layer_index, current_thickness);
                    layer_index++;
                }

                slab_obj.FloorType.SetCompoundStructure(structure);
            }
            catch (Exception ex)
            {
                transSlab.RollBack();
            }
            finally
            {
                if (transSlab.HasStarted())
                {
                    transSlab.Commit();
                }
            }
        }

        /// <summary>
        /// Reads the whole file and deserializes it into an untyped Json.NET object, which callers
        /// can index like the dynamic support and structure objects. A read or parse failure is
        /// logged and returns null.
        /// </summary>
        public static object getJson(String jsonPath)
        {
            try
            {
                return JsonConvert.DeserializeObject<object>(File.ReadAllText(jsonPath));
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception when parsing json file: " + e);
                return null;
            }
        }

        /// <summary>
        /// Returns the first element of the given class whose Name matches exactly, case-sensitive,
        /// or null when none does; the create methods rely on that null to duplicate a default
        /// type. A null name returns the first element of the class.
        /// </summary>
        public static Autodesk.Revit.DB.Element FindElementByName(Document doc, Type targetType,string targetName)
        {
            if (targetName != null)
            {
                return new FilteredElementCollector(doc).OfClass(targetType).FirstOrDefault<Element>(e => e.Name.Equals(targetName));
            }
            else
            {
                return new FilteredElementCollector(doc).OfClass(targetType).FirstOrDefault<Element>();
            }
        }
    }
}
