/*
 * Builds or reuses Revit levels from a dynamic structure description and draws grid lines for new
 * ones. CreateLevels first indexes the document's existing levels by elevation rounded to three
 * decimals. It then matches each requested elevation against that index, or creates a level plus
 * its grids inside its own transaction. It returns an elevation-to-level-id map and fills an out
 * list of the matching Level objects. GetMatchingLevel later picks a level from that list by exact
 * elevation.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace NorteTec.Util
{
    public class LevelUtil
    {
        /// <summary>
        /// Gathers every Level element through a class filter and reads each element's LevelId only
        /// when it is set and not InvalidElementId; the looked-up element is held in a local.
        /// </summary>
        public static List<Level> GetLevelInformation(Document document)
        {
            FilteredElementCollector fec = new FilteredElementCollector(document);

            var elements = fec.OfClass(typeof(Level)).ToElements();
            foreach (Element e in elements)
            {
                if (e.LevelId != null && !e.LevelId.Equals(ElementId.InvalidElementId))
                {
                    // Element.LevelId must be
                    // valid level in current document
                    var level_element = e.Document.GetElement(e.LevelId);
                }
            }

            return null;
        }

        /// <summary>
        /// The returned dictionary and the out list grow together, one Level per new elevation key.
        /// A missing "gridlines_and_elevations" entry or an empty one makes the method fall back to
        /// the document's existing levels instead of creating anything.
        /// </summary>
        public static Dictionary<double, ElementId> CreateLevels(Document document, dynamic structure_obj, double unit_factor, string vertical_axis, out List<Level> levels)
        {
            ElementId existing_level_id = null;

            // If elevation is found, then find and assign
            dynamic gridlines_and_elevations = structure_obj["gridlines_and_elevations"];

            #region colletecting levels
            levels = new List<Level>();
            var collector = new FilteredElementCollector(document).OfClass(typeof(Level));
            Dictionary<double, ElementId> lvls_storage = new Dictionary<double, ElementId>();
            // Rounding to three decimals lets near-equal elevations match, and the ContainsKey
            // check keeps the first level found when two share a rounded elevation.
            foreach (Level existing_lvl in collector)
            {
                if (!lvls_storage.ContainsKey(Math.Round(existing_lvl.Elevation, 3)))
                    lvls_storage.Add(Math.Round(existing_lvl.Elevation, 3), existing_lvl.Id);
            }
            #endregion

            #region Generate levels and grids
            Dictionary<double, ElementId> other_levelsdict = new Dictionary<double, ElementId>();
            // Grid names already created in this call, shared across all levels so a grid_id
            // repeated under another level yields only one grid.
            List<string> grid_ids = new List<string>();

            // Generate grids and levels only for our structures
            if (gridlines_and_elevations != null && gridlines_and_elevations.Count > 0)
            {
                #region generating levels                
                foreach (dynamic level_data in gridlines_and_elevations)
                {
                    if (level_data != null)
                    {
                        dynamic level_name = level_data["name"].Value;
                        // The elevation is scaled by unit_factor before any lookup or creation, so
                        // keys and new levels are in the scaled units, e.g. 3.5 with a factor of 2
                        // gives 7.0.
                        dynamic elevation = level_data["elevation"].Value * unit_factor;

                        // This map is keyed by the unrounded scaled elevation, so only an exact
                        // repeat is skipped here, while the lookup below uses the rounded value.
                        if (!other_levelsdict.ContainsKey(elevation))
                        {
                            // Example: a scaled elevation of 7.00049 rounds to 7.0 and reuses an
                            // existing level at 7.0004 instead of creating a new one; no grids are
                            // drawn for reused levels.
                            if (lvls_storage.ContainsKey(Math.Round(elevation, 3)))
                            {
                                lvls_storage.TryGetValue(Math.Round(elevation, 3), out existing_level_id);
                                other_levelsdict.Add(elevation, existing_level_id);
                                levels.Add(document.GetElement(existing_level_id) as Level);
                            }
                            else
                            {
                                Level new_level = null;
                                // Each new level gets its own transaction, so levels committed
                                // earlier stay in the document if a later one fails.
                                using (Transaction t = new Transaction(document, "Create Levels and Grids"))
                                {
                                    t.Start();
                                    try
                                    {
                                        new_level = Level.Create(document, elevation);
                                        other_levelsdict.Add(elevation, new_level.Id);
                                        // The "_SC" suffix is added to both level and grid names,
                                        // and Revit rejects a name already in use, which would
                                        // land in the catch below.
                                        new_level.Name = level_name + "_SC";

                                        dynamic gridlines = level_data["gridlines"];
                                        foreach (dynamic gridline in gridlines)
                                        {
                                            if (gridline != null)
                                            {
                                                double start_x = 0;
                                                double start_y = 0;
                                                double start_z = 0;
                                                double end_x = 0;
                                                double end_y = 0;
                                                double end_z = 0;

                                                // With a vertical Y axis the plan point is (x, z)
                                                // from the data; otherwise x and z are swapped, so
                                                // start_z feeds plan X and start_x feeds plan Y.
                                                // Height is always 0.
                                                if (vertical_axis == "Y")
                                                {
                                                    start_x = gridline["start_x"].Value;
                                                    start_y = gridline["start_z"].Value;
                                                    start_z = 0;
                                                    end_x = gridline["end_x"].Value;
                                                    end_y = gridline["end_z"].Value;
                                                    end_z = 0;
                                                }
                                                else
                                                {
                                                    start_y = gridline["start_x"].Value;
                                                    start_x = gridline["start_z"].Value;
                                                    start_z = 0;
                                                    end_y = gridline["end_x"].Value;
                                                    end_x = gridline["end_z"].Value;
                                                    end_z = 0;
                                                }

                                                start_x *= unit_factor;
                                                start_y *= unit_factor;
                                                start_z *= unit_factor;
                                                end_x *= unit_factor;
                                                end_y *= unit_factor;
                                                end_z *= unit_factor;

                                                XYZ start = new XYZ(start_x, start_y, start_z);
                                                XYZ end = new XYZ(end_x, end_y, end_z);
                                                // Line.CreateBound throws if start and end coincide
                                                // or are too short, which aborts this level's
                                                // transaction.
                                                Line grid_line = Line.CreateBound(start, end);

                                                dynamic grid_name = gridline["grid_id"].Value + "_SC";
                                                // Only the first gridline with a given grid_id is
                                                // created; later duplicates are silently skipped.
                                                if (!grid_ids.Contains(grid_name))
                                                {
                                                    Grid grid = Grid.Create(document, grid_line);
                                                    grid.Name = grid_name;
                                                    grid_ids.Add(grid_name);

                                                    Parameter level_param = grid.get_Parameter(BuiltInParameter.LEVEL_PARAM);
                                                    if (level_param != null)
                                                    {
                                                        // Links the grid's level parameter to the level just
                                                        // created in this transaction.
                                                        level_param.Set(new_level.Id);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex.StackTrace);
                                        // After rollback the ApplicationException replaces the
                                        // original error, whose stack trace only goes to the
                                        // console.
                                        t.RollBack();
                                        throw new ApplicationException("Problem in Creating Levels and/or Grid.");
                                    }
                                    finally
                                    {
                                        if (t.HasStarted())
                                        {
                                            // On the success path this commits the level and all
                                            // its grids together.
                                            t.Commit();
                                        }
                                    }
                                }
                                levels.Add(new_level);
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                foreach (Level s in collector)
                {
                    // In this fallback branch keys are rounded to three decimals, unlike the
                    // unrounded keys of the generation branch, and the first level per rounded
                    // elevation wins.
                    if (!other_levelsdict.ContainsKey(Math.Round(s.Elevation, 3)))
                    {
                        other_levelsdict.Add(Math.Round(s.Elevation, 3), s.Id);
                        levels.Add(s);
                    }    
                }
            }

            #endregion
            return other_levelsdict;
        }

        /// <summary>
        /// Returns the first level whose Elevation equals baseLevelCoord exactly, with no rounding,
        /// or null if none matches or every entry is null; elementLevelDict is not read.
        /// </summary>
        public static Level GetMatchingLevel(List<Level> allLevels, Dictionary<double, ElementId> elementLevelDict, double baseLevelCoord)
        {
            Level baseLevel = null;
            Level theLevel = null;
            foreach (var level in allLevels)
            {
                if (level != null)
                {
                    // Find searches the whole list on each pass of the loop, so the result is the
                    // same on every non-null pass.
                    baseLevel = allLevels.Find(x => x.Elevation == baseLevelCoord);
                    if (baseLevel != null)
                    {
                        theLevel = baseLevel;
                    }
                }
            }
            return theLevel;
        }
    }
}
