/*
 * Static helpers for a Revit add-in. They turn an element into a readable label, build a direction
 * vector from two angles, and find the analytical counterpart of a physical element so callers can
 * read its transform or its panel and opening contours. They also produce unit conversion factors,
 * enable or disable ribbon items, collect elements for deletion and label member ids as column or
 * beam. GetAnalyticalModel goes through GetAnalyticalElementId, which fetches the document's
 * association manager when none is passed. The string and enum unit overloads map to a ForgeTypeId
 * and end in one overload that converts the value 1. The only state the class keeps is a private
 * static list of skipped types, and only GetRemovableElements reads it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System.Windows;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using static System.Net.Mime.MediaTypeNames;
using System.Collections;

namespace NorteTec.Util
{
    /// <summary>
    /// Every member the class uses is static; the public constructor creates an instance that
    /// carries no state.
    /// </summary>
    public class BaseUtil
    {
        /// <summary>
        /// Builds a one-line label: runtime type, category, family and symbol (for family
        /// instances), then id and name in angle brackets. For example, a FamilyInstance in
        /// category "Structural Columns" of family "F" whose name equals its symbol name "S", with
        /// id 123, gives "FamilyInstance Structural Columns F &lt;123 S&gt;".
        /// </summary>
        public static string ElementDescription(Element e)
        {
            // Return a placeholder string for a null reference.

            if(null == e)
            {
                return "<null>";
            }

            FamilyInstance fi = e as FamilyInstance;

            string typeName = e.GetType().Name;

            // Each optional part carries its own trailing space, so parts that are absent collapse
            // to nothing and leave no double spaces.
            string categoryName = null == e.Category ? string.Empty : e.Category.Name + " ";

            string familyName = null == fi ? string.Empty : fi.Symbol.Family.Name + " ";

            // The symbol name is left out when it equals the element name, because the name
            // already appears inside the brackets.
            string symbolName = null == fi ? string.Empty : e.Name.Equals(fi.Symbol.Name) ? string.Empty : fi.Symbol.Name + " ";

            return string.Format("{0} {1}{2}{3}<{4} {5}>", typeName, categoryName, familyName, symbolName, e.Id.Value, e.Name);
        }
        public BaseUtil()
        {
        }

        /// <summary>
        /// Types to skip.
        /// </summary>
        private static Type[] _types_to_skip = {
            typeof( BasePoint ),
            typeof( DetailLine ),
            typeof( Dimension ),
            typeof( Family ),
            typeof( FillPattern ),
            typeof( GraphicsStyle ),
            typeof( Level ),
            typeof( LinePattern ),
            typeof( ModelLine ),
            typeof( Phase ),
            typeof( PrintSetting ),
            typeof( ProjectInfo ),
            typeof( ReferencePlane ),
            typeof( Sketch ),
            typeof( SketchPlane ),
            typeof( TextNote ),
            typeof( ViewDrafting ),
            typeof( ViewPlan ),
            typeof( ViewSheet ),
            typeof( WallType )
        };

        /// <summary>
        /// Takes two angles in degrees and returns a unit vector with z up. The horizontal angle
        /// turns in the XY plane from +X toward +Y, and the vertical angle lifts the vector out of
        /// that plane. The length is 1 because (cosV·cosH)² + (cosV·sinH)² + sinV² = 1. Example:
        /// horizontal 90 and vertical 0 give about (0, 1, 0); vertical 90 gives about (0, 0, 1).
        /// </summary>
        public static XYZ VectorFromHorizVertAngles(double angleHorizD, double angleVertD)
        {
            // 1 degree expressed in radians
            var DEG2RAD = System.Math.PI / 180;

            var angleHoriz = angleHorizD * DEG2RAD;
            var angleVert = angleVertD * DEG2RAD;

            // x and w are the cosine and sine of the elevation; y and z are the cosine and sine of
            // the azimuth. The XY part is scaled by cos(elevation).
            double x = System.Math.Cos(angleVert);
            double y = System.Math.Cos(angleHoriz);
            double z = System.Math.Sin(angleHoriz);
            double w = System.Math.Sin(angleVert);

            return new XYZ(x * y, x * z, w);  // z-up
        }

        /// <summary>
        /// Returns the id of the analytical element associated with e. Callers that handle many
        /// elements can pass one manager so it is not fetched from the document each time. With a
        /// null manager, the document's manager is fetched, and an ArgumentException is thrown if
        /// the document has none.
        /// </summary>
        public static ElementId GetAnalyticalElementId(Document doc, Element e, Autodesk.Revit.DB.Structure.AnalyticalToPhysicalAssociationManager manager)
        {
            if(manager == null)
            {
                manager = Autodesk.Revit.DB.Structure.AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
                if(manager == null)
                {
                    throw new ArgumentException("No AnalyticalToPhysicalAssociationManager found");
                }
            }
            return manager.GetAssociatedElementId(e.Id);
        }

        /// <summary>
        /// Returns e's analytical element, or null when e has no valid association or the
        /// associated element is not an AnalyticalElement. It always lets GetAnalyticalElementId
        /// look up the manager.
        /// </summary>
        public static Autodesk.Revit.DB.Structure.AnalyticalElement GetAnalyticalModel(Document doc, Element e)
        {
            Autodesk.Revit.DB.Structure.AnalyticalElement analyticalModel = null;
            var analyticalId = BaseUtil.GetAnalyticalElementId(doc, e, null);
            // Skips the lookup when the association gives InvalidElementId, which is the case for
            // elements with no analytical counterpart.
            if(analyticalId != ElementId.InvalidElementId)
            {
                var model = doc.GetElement(analyticalId);
                if(model != null && model is Autodesk.Revit.DB.Structure.AnalyticalElement)
                {
                    analyticalModel = model as Autodesk.Revit.DB.Structure.AnalyticalElement;
                }
            }
            return analyticalModel;
        }

        /// <summary>
        /// Same result as the two-argument overload, but it reuses the caller's manager. The id
        /// goes straight to GetElement, and any null or non-analytical result comes back as null.
        /// </summary>
        public static Autodesk.Revit.DB.Structure.AnalyticalElement GetAnalyticalModel(Document doc, Element e, Autodesk.Revit.DB.Structure.AnalyticalToPhysicalAssociationManager manager)
        {
            Autodesk.Revit.DB.Structure.AnalyticalElement analyticalModel = null;
            var analyticalId = BaseUtil.GetAnalyticalElementId(doc, e, manager);
            var model = doc.GetElement(analyticalId);
            if(model != null && model is Autodesk.Revit.DB.Structure.AnalyticalElement)
            {
                analyticalModel = model as Autodesk.Revit.DB.Structure.AnalyticalElement;
            }
            return analyticalModel;
        }

        /// <summary>
        /// Passes straight through to AnalyticalElement.GetTransform; a null element throws when
        /// the method is called on it.
        /// </summary>
        public static Transform GetModelTransform(Autodesk.Revit.DB.Structure.AnalyticalElement element)
        {
            return (element).GetTransform();
        }

        /// <summary>
        /// Collects every AnalyticalMember instance in the document into a new list, which is empty
        /// when there are none.
        /// </summary>
        public static List<Autodesk.Revit.DB.Structure.AnalyticalMember> GetAnalyticalMembers(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Structure.AnalyticalMember)).Cast<Autodesk.Revit.DB.Structure.AnalyticalMember>().ToList<Autodesk.Revit.DB.Structure.AnalyticalMember>();
        }
        /// <summary>
        /// Returns at most one loop, the outer contour of the analytical panel. The list is empty
        /// for non-panel analytical elements (for example members) and when the panel has no
        /// contour.
        /// </summary>
        public static IList<CurveLoop> GetCurveLoopsWithoutOpening(Document doc, Autodesk.Revit.DB.Structure.AnalyticalElement analyticalModel)
        {
            IList<CurveLoop> curveLoops = new List<CurveLoop>();


            var analyticalPanel = analyticalModel as Autodesk.Revit.DB.Structure.AnalyticalPanel;
            if(analyticalPanel != null)
            {
                var opningIds = analyticalPanel.GetAnalyticalOpeningsIds();

                var curveLoop = analyticalPanel.GetOuterContour();

                if(curveLoop != null)
                {
                    curveLoops.Add(curveLoop);
                }
            }

            return curveLoops;
        }

        /// <summary>
        /// Get the opening curve loop from analytical model.
        /// </summary>
        /// <returns>Returns a list of opening curve loop.</returns>
        public static IList<CurveLoop> GetCurveLoopsForOpenings(Document doc, Autodesk.Revit.DB.Structure.AnalyticalElement analyticalModel)
        {
            IList<CurveLoop> curveLoops = new List<CurveLoop>();

            var analyticalPanel = analyticalModel as Autodesk.Revit.DB.Structure.AnalyticalPanel;

            if(analyticalPanel != null)
            {
                var opningIds = analyticalPanel.GetAnalyticalOpeningsIds();

                if(opningIds != null && opningIds.Count > 0)
                {
                    foreach (var id in opningIds)
                    {
                        // The direct cast throws InvalidCastException if an id resolves to
                        // something other than an AnalyticalOpening; ids that resolve to null are
                        // skipped.
                        var opning = (AnalyticalOpening)doc.GetElement(id);

                        if(opning != null)
                        {
                            var curveLoop = opning.GetOuterContour();

                            curveLoops.Add(curveLoop);
                        }
                    }
                }
            }
            return curveLoops;
        }

        /// <summary>
        /// Convert the unit into the desired unit.
        /// </summary>
        /// <param name="unit">String name of the desired unit.</param>
        /// <param name="direction">String "from" or "to" return internal unit value to the unit or to internal unit value from unit.</param>
        public static double GetConversionUnit(string unit, string direction = "from")
        {
            double uom = 1;

            switch (unit)
            {
                case "Meters":
                    uom = GetConversionUnit(UnitTypeId.Meters, direction);
                    break;
                case "Millimeters":
                    uom = GetConversionUnit(UnitTypeId.Millimeters, direction);
                    break;
                case "SquareMillimeters":
                    uom = GetConversionUnit(UnitTypeId.SquareMillimeters, direction);
                    break;
                case "MillimetersToTheFourthPower":
                    uom = GetConversionUnit(UnitTypeId.MillimetersToTheFourthPower, direction);
                    break;
                case "Inches":
                    uom = GetConversionUnit(UnitTypeId.Inches, direction);
                    break;
                case "SquareInches":
                    uom = GetConversionUnit(UnitTypeId.SquareInches, direction);
                    break;
                case "InchesToTheFourthPower":
                    uom = GetConversionUnit(UnitTypeId.InchesToTheFourthPower, direction);
                    break;
                case "KilonewtonsPerCubicMeter":
                    uom = GetConversionUnit(UnitTypeId.KilonewtonsPerCubicMeter, direction);
                    break;
                case "NewtonsPerSquareMillimeter":
                    uom = GetConversionUnit(UnitTypeId.NewtonsPerSquareMillimeter, direction);
                    break;
                case "PoundsForcePerCubicFoot":
                    uom = GetConversionUnit(UnitTypeId.PoundsForcePerCubicFoot, direction);
                    break;
                case "KipsPerSquareInch":
                    uom = GetConversionUnit(UnitTypeId.KipsPerSquareInch, direction);
                    break;
                case "Radians":
                    uom = GetConversionUnit(UnitTypeId.Radians, direction);
                    break;
                case "KipFeet":
                    uom = GetConversionUnit(UnitTypeId.KipFeet, direction);
                    break;
                case "KilonewtonMeters":
                    uom = GetConversionUnit(UnitTypeId.KilonewtonMeters, direction);
                    break;
                case "Megapascals":
                    uom = GetConversionUnit(UnitTypeId.Megapascals, direction);
                    break;
                case "KipsPerSquareFoot":
                    uom = GetConversionUnit(UnitTypeId.KipsPerSquareFoot, direction);
                    break;
                case "KilonewtonsPerMeter":
                    uom = GetConversionUnit(UnitTypeId.KilonewtonsPerMeter, direction);
                    break;
                case "Kilonewtons":
                    uom = GetConversionUnit(UnitTypeId.Kilonewtons, direction);
                    break;
                case "Feet":
                    uom = GetConversionUnit(UnitTypeId.Feet, direction);
                    break;
                case "Kips":
                    uom = GetConversionUnit(UnitTypeId.Kips, direction);
                    break;
            }

            return uom;
        }

        /// <summary>
        /// Enum version of the name lookup; an enum value with no case returns 1. KIPPERFEET maps
        /// to KipsPerFoot, and the string overload has no case for that unit.
        /// </summary>
        public static double GetConversionUnit(UnitsEnum unit, string direction = "from")
        {
            double uom = 1;

            switch (unit)
            {
                case UnitsEnum.METERS:
                    uom = GetConversionUnit(UnitTypeId.Meters, direction);
                    break;
                case UnitsEnum.MILLIMETERS:
                    uom = GetConversionUnit(UnitTypeId.Millimeters, direction);
                    break;
                case UnitsEnum.SQUAREMILLIMETERS:
                    uom = GetConversionUnit(UnitTypeId.SquareMillimeters, direction);
                    break;
                case UnitsEnum.MILLIMETERSTOTHEFOURTHPOWER:
                    uom = GetConversionUnit(UnitTypeId.MillimetersToTheFourthPower, direction);
                    break;
                case UnitsEnum.INCHES:
                    uom = GetConversionUnit(UnitTypeId.Inches, direction);
                    break;
                case UnitsEnum.SQUAREINCHES:
                    uom = GetConversionUnit(UnitTypeId.SquareInches, direction);
                    break;
                case UnitsEnum.INCHESTOTHEFOURTHPOWER:
                    uom = GetConversionUnit(UnitTypeId.InchesToTheFourthPower, direction);
                    break;
                case UnitsEnum.KILONEWTONSPERCUBICMETER:
                    uom = GetConversionUnit(UnitTypeId.KilonewtonsPerCubicMeter, direction);
                    break;
                case UnitsEnum.NEWTONSPERSQUAREMILLIMETER:
                    uom = GetConversionUnit(UnitTypeId.NewtonsPerSquareMillimeter, direction);
                    break;
                case UnitsEnum.POUNDSFORCEPERCUBICFOOT:
                    uom = GetConversionUnit(UnitTypeId.PoundsForcePerCubicFoot, direction);
                    break;
                case UnitsEnum.KIPSPERSQUAREINCH:
                    uom = GetConversionUnit(UnitTypeId.KipsPerSquareInch, direction);
                    break;
                case UnitsEnum.RADIANS:
                    uom = GetConversionUnit(UnitTypeId.Radians, direction);
                    break;
                case UnitsEnum.KIPFEET:
                    uom = GetConversionUnit(UnitTypeId.KipFeet, direction);
                    break;
                case UnitsEnum.KILONEWTONMETERS:
                    uom = GetConversionUnit(UnitTypeId.KilonewtonMeters, direction);
                    break;
                case UnitsEnum.MEGAPASCALS:
                    uom = GetConversionUnit(UnitTypeId.Megapascals, direction);
                    break;
                case UnitsEnum.KIPSPERSQUAREFOOT:
                    uom = GetConversionUnit(UnitTypeId.KipsPerSquareFoot, direction);
                    break;
                case UnitsEnum.KILONEWTONSPERMETER:
                    uom = GetConversionUnit(UnitTypeId.KilonewtonsPerMeter, direction);
                    break;
                case UnitsEnum.KILONEWTONS:
                    uom = GetConversionUnit(UnitTypeId.Kilonewtons, direction);
                    break;
                case UnitsEnum.FEET:
                    uom = GetConversionUnit(UnitTypeId.Feet, direction);
                    break;
                case UnitsEnum.KIPS:
                    uom = GetConversionUnit(UnitTypeId.Kips, direction);
                    break;
                case UnitsEnum.KIPPERFEET:
                    uom = GetConversionUnit(UnitTypeId.KipsPerFoot, direction);
                    break;
            }

            return uom;
        }

        /// <summary>
        /// Convert unit either from the internal unit or to the internal unit.
        /// </summary>
        public static double GetConversionUnit(ForgeTypeId forgeTypeId , string direction = "from")
        {
            if(direction == "from")
            {
                return UnitUtils.ConvertFromInternalUnits(1, forgeTypeId);
            }
            else
            {
                return UnitUtils.ConvertToInternalUnits(1, forgeTypeId);
            }
        }

        /// <summary>
        /// Sets Enabled on every item of every ribbon panel under the named tab, pushbuttons and
        /// other item kinds alike. The ToList copy lets ForEach run over the panel's items.
        /// </summary>
        public static void ChangeStateAllItmes(UIApplication app, bool EnableFlag)
        {
            app.GetRibbonPanels("SeldeZa").ForEach(panel =>
            {
                panel.GetItems().ToList().ForEach(item =>
                {
                    if (item is PushButton)
                    {
                        item.Enabled = EnableFlag;
                    }
                    else
                    {
                        item.Enabled = EnableFlag;
                    }
                });
            });
        }

        /// <summary>
        /// Get removable elements for delete all elements.
        /// </summary>
        public static IList<Element> GetRemovableElements(Document doc)
        {
            List<Element> elements = new List<Element>();

            foreach (Element e in new FilteredElementCollector(doc).WhereElementIsNotElementType())
            {
                // The null check on Category comes first, so the type lookup runs only for
                // categorized elements.
                if (null != e.Category && !_types_to_skip.Contains(e.GetType()))
                {
                    elements.Add(e);
                }
            }

            return elements;
        }

        /// <summary>
        /// Get member type from the filtered member ids.
        /// </summary>
        public static string GetStructuralRole(int member_id, List<int> filteredMembers)
        {
            string structuralRole = "member";

            if(filteredMembers != null && filteredMembers.Contains(member_id))
            {
                structuralRole = "column";
            }
            else
            {
                structuralRole = "beam";
            }

            return structuralRole;
        }

    }

}
