/*
 * Imports a SkyCiv structural model, delivered as a zip archive, into a Revit document.
 * HandleSkyCivObject unzips the archive and parses the structure. It then takes one of two paths:
 * it opens a template and sets the document units, or it opens the Revit file from the archive and
 * clears its analytical elements and family instances. Both paths fill the shared unit-system and
 * conversion-factor fields of this partial class, which the later helpers read. It then creates
 * levels, groups members by a vertical vector, and calls the section, member-number, plate,
 * point-load and line-load handlers in that order before saving.
 */
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.Util;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Windows;
using Autodesk.Revit;
using ElleTro;

namespace NorteTec.Services
{
    public partial class DraneNiaService
    {
        
        /// <summary>
        /// Returns false when the parsed structure is null and true once the document is saved, and
        /// throws InvalidOperationException if no document was obtained. It writes the shared
        /// fields extractPathInst, m_revit, revitApp, SkyCivlevel, columnMembers, the unit-system
        /// strings and the conversion factors, so the handlers called below depend on it having set
        /// them first.
        /// </summary>
        public bool HandleSkyCivObject(string zipfileName, ExternalCommandData commandData)
        {
            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Entered  ");
            // The third value names a Revit file inside the archive; when it is null or empty, the
            // template path below is taken instead.
            var (inputDirectoryPath, structureFileNameRvt, structureFileNameRevit) = UnzipFiles(zipfileName); // unzip the skyciv structure(s) file

            // The parent of the extraction directory is the base for both the structure file path
            // and the output .rvt path.
            var structureFileName = Path.GetDirectoryName(inputDirectoryPath);
            extractPathInst = inputDirectoryPath;
            m_revit = commandData.Application;
            revitApp = commandData.Application.Application;
            // Parsed as dynamic, so the settings lookups below are resolved at run time rather
            // than checked when compiling.
            dynamic structureObject = StructureObject.Parse(structureFileName + @"\" + structureFileNameRvt); // deserializing the skyciv structure(s)

            if (structureObject == null) return false; // if null simply returning false

            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Non null structure object  ");

            Document newDoc;
            var uiApp = commandData.Application;
            var app = uiApp.Application;
            Units unts = null;
            // This first value is replaced in both branches below before anything is saved.
            var opPath = structureFileName + structureFileNameRevit;

            // With overwrite set, SaveAs replaces any existing file at the output path.
            SaveAsOptions opt = new SaveAsOptions();
            opt.OverwriteExistingFile = true;
            Transaction transaction = null;


            //Deal Units Here

            if (structureFileNameRevit == null || structureFileNameRevit == "")
            {
                // The output file is named after the base directory and placed inside it; a base
                // directory named bridge gives bridge\bridge.rvt.
                opPath = Path.GetFullPath(structureFileName) + "\\" + Path.GetFileName(structureFileName) + ".rvt";
                newDoc = uiApp.OpenAndActivateDocument(RevitApp.REVIT_FILE_TEMPLATE).Document;
                transaction = new Transaction(newDoc, "Setting Units");


                // The section_length unit decides the SkyCiv system: "mm" is treated as metric,
                // any other value as imperial.
                if (structureObject.settings.units["section_length"] == "mm")
                {
                    unts = new Units(UnitSystem.Imperial);
                    skyciv_unit_system = "METRIC";
                    revit_unit_system = "IMPERIAL";
                }
                else
                {
                    unts = new Units(UnitSystem.Metric);
                    skyciv_unit_system = "IMPERIAL";
                    revit_unit_system = "IMPERIAL";
                }

                Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Non null doc object  ");

                // Saving here ties the document to the output path, so the final newDoc.Save
                // writes to this file.
                newDoc.SaveAs(opPath, opt);

                if (skyciv_unit_system == "METRIC")
                {
                    unit_system = "METRIC";
                    unts = new Units(UnitSystem.Metric);


                    //declare the transaction
                    Transaction t = new Transaction(newDoc, "Setting Units");

                    // Starting the transaction
                    t.Start();

                    // SetUnits changes the document and so must run inside a started transaction.
                    newDoc.SetUnits(unts);



                    t.Commit();


                    // Level and section-dimension factors are fixed for metric, while the member
                    // length factor depends on the length unit.
                    level_conversion_factor = BaseUtil.GetConversionUnit(UnitsEnum.METERS, "to");
                    section_length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS, "to");
                    // Only "mm" and "m" are matched; any other length unit leaves
                    // length_conv_factor at whatever value it already held.
                    if (structureObject.settings.units["length"] == "mm")
                    {
                        length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS, "to");
                    }
                    else
                    {
                        if (structureObject.settings.units["length"] == "m")
                        {
                            length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.METERS, "to");
                        }
                    }

                    // In the metric case these load factors are literal values, whereas the
                    // imperial branch takes them from BaseUtil.
                    force_conv_factor = 3280.83;
                    line_load_conv_factor = 999.997;
                    area_load_conv_factor = 304.7990612;
                }
                else
                {
                    unit_system = "IMPERIAL";


                    //declare the transaction
                    Transaction t = new Transaction(newDoc, "Setting Units");

                    // Starting the transaction
                    t.Start();

                    unts = new Units(UnitSystem.Imperial);
                    newDoc.SetUnits(unts);

                    t.Commit();

                    // Every imperial factor comes from BaseUtil in the "to" direction.
                    length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.FEET, "to");
                    section_length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.INCHES, "to");
                    force_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.KIPS, "to");
                    line_load_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.KIPPERFEET, "to");
                    level_conversion_factor = BaseUtil.GetConversionUnit(UnitsEnum.FEET, "to");
                    area_load_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.KIPSPERSQUAREFOOT, "to");
                }

                // The first Level in the new document becomes SkyCivlevel, which
                // handleMemberNumbers receives later.
                SkyCivlevel = new FilteredElementCollector(newDoc)
                        .OfClass(typeof(Level))
                        .FirstElement() as Level;
            }
            else
            {
                // The supplied Revit file is moved to the same name and location the template
                // branch would use, so both branches save to a matching path.
                var sourceFile = Path.GetFullPath(structureFileName) + @"\" + structureFileNameRevit;

                var destinationFile = Path.GetFullPath(structureFileName) + "\\" + Path.GetFileName(structureFileName) + ".rvt";

                // The comparison ignores case, so a file already at the destination is not copied
                // onto itself and then deleted.
                if (!sourceFile.Equals(destinationFile, StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(sourceFile, destinationFile, true);
                    File.Delete(sourceFile);
                }

                opPath = destinationFile;

                newDoc = uiApp.OpenAndActivateDocument(opPath).Document;


                SkyCivlevel = new FilteredElementCollector(newDoc)
                        .OfClass(typeof(Level))
                        .FirstElement() as Level;

                //Delete all Analytical Elements

                Transaction deleteTransaction = new Transaction(newDoc, "Deleting all elements");
                // Analytical elements and family instances are collected so the imported model
                // replaces them rather than adding to them.
                var analyticalElements = (new FilteredElementCollector(newDoc)
                    .OfClass(typeof(AnalyticalElement)))
                    .Cast<AnalyticalElement>();

                var collector2 = new FilteredElementCollector(newDoc)
                    .OfClass(typeof(FamilyInstance));

                // All removals run in one transaction and commit together.
                deleteTransaction.Start();

                List<ElementId> elements = new List<ElementId>();

                foreach (var el in analyticalElements)
                {
                    try
                    {
                        elements.Add(el.Id);
                    }
                    catch (Exception)
                    {
                    }



                }

                foreach (FamilyInstance instance in collector2)
                {
                    // Instances in the Levels category are kept, and every other family instance
                    // is queued for deletion.
                    if (instance.Category.BuiltInCategory == BuiltInCategory.OST_Levels)
                    {

                    }
                    else
                    {
                        elements.Add(instance.Id);
                    }
                }


                for (int i = 0; i < elements.Count; i++)
                {
                    // Each id is looked up again before deleting, because deleting one element can
                    // also remove dependent elements that are still in the list.
                    if (newDoc.GetElement(elements[i]) != null) newDoc.Delete(elements[i]);
                }

                deleteTransaction.Commit();



                // Applies the same unit rule as the template branch, but leaves the units already
                // stored in the supplied file unchanged.
                if (structureObject.settings.units["section_length"] == "mm")
                {
                    skyciv_unit_system = "METRIC";
                    if (structureObject.settings.units["length"] == "mm")
                    {
                        length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS, "to");
                    }
                    else
                    {
                        if (structureObject.settings.units["length"] == "m")
                        {
                            length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.METERS, "to");
                        }
                    }

                    section_length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS, "to");
                    level_conversion_factor = BaseUtil.GetConversionUnit(UnitsEnum.METERS, "to");
                    force_conv_factor = 3280.83;
                    line_load_conv_factor = 999.997;
                    area_load_conv_factor = 304.7990612;
                }
                else
                {
                    skyciv_unit_system = "IMPERIAL";
                    length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.FEET, "to");
                    section_length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.INCHES, "to");
                    force_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.KIPS, "to");
                    line_load_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.KIPPERFEET, "to");
                    level_conversion_factor = BaseUtil.GetConversionUnit(UnitsEnum.FEET, "to");
                    area_load_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.KIPSPERSQUAREFOOT, "to");
                }
            }

            // For both branches, unit_system ends up holding the SkyCiv system chosen above.
            unit_system = skyciv_unit_system;

            if (newDoc == null)
            {
                throw new InvalidOperationException("Could not create new document.");
            }

            // The settings content is only written to the console in this method.
            var result = getJson(@"settings.json");
            Console.WriteLine("contents of the settings json are :" + result);
            string vertical_axis = structureObject["settings"]["vertical_axis"].Value;
            // Levels are built from the structure and scaled by level_conversion_factor. The
            // returned map, keyed by double, goes to the section, plate and load handlers, and
            // allLevels receives the created set.
            Dictionary<double, ElementId> levels = LevelUtil.CreateLevels(newDoc, structureObject, level_conversion_factor, vertical_axis, out allLevels);
            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Before Handle Sections  ");
            //Handle Sections

            var jsonStructure = "{\r\n                structure: " + structureObject + ",unfiltered_ids: null,";

            // A Z vertical axis gives the vector [0,0,1]; any other axis gives [0,1,0].
            jsonStructure += vertical_axis == "Z" ? "vector:[ 0, 0, 1 ]" : "vector:[0,1,0]";

            jsonStructure += " }";

            JObject jObject = JObject.Parse(jsonStructure);

            // Members are grouped against that vector, and the result is stored in the shared
            // columnMembers field for later use.
            columnMembers = GroupingUtil.GroupByVector(jObject);

            Dictionary<int, ElementId> easySectionsTraking = null;

            // HandleSections fills easySectionsTraking, an int-to-ElementId map that the
            // point-load and line-load handlers need, so sections must be handled before loads.
            HandleSections(newDoc, structureObject, levels, out easySectionsTraking);


            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:After Handle Sections  ");

            // Member numbers are placed using the first level found earlier, not the created level
            // map.
            handleMemberNumbers(newDoc, structureObject, SkyCivlevel);


            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Before  Handle Plates  ");

            // Plates are created after sections and before loads, using the same level map.
            HandlePlates(newDoc, structureObject, levels);

            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:After  Handle Plates  ");

            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Before  Handle Point Loads  ");


            // Point loads are matched to elements through the section tracking map.
            HandlePointLoads(newDoc, structureObject, levels, easySectionsTraking);

            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:After  Handle Point Loads  ");

            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Before  Handle Line Loads  ");

            // Line loads use the same tracking map and the conversion factors set above.
            HandleLineLoads(newDoc, structureObject, levels, easySectionsTraking);




            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:After  Handle Line Loads  ");



            opt.OverwriteExistingFile = true;
            // Save writes back to the file the document was saved as or opened from.
            newDoc.Save();

            // Returns true once the document has been saved.
            return true; // handled up until here
        }
        
    }
}
