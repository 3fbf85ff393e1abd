/*
 * Builds section data for an export from Revit framing elements. GetSectionProperties computes
 * area and moments of inertia from the type's structural section, from the type parameters h and
 * b, or from a dimensions dictionary. GetDimensions builds that dictionary by parsing the instance
 * name through SplitDimensions, or by reading section properties through reflection. GetShape maps
 * a section's shape to an output shape name, and GetMemberSectionId borrows the section id of a
 * neighbouring member. Unit factors come from BaseUtil.GetConversionUnit, chosen by
 * RevitCommandExport.unit_system, so that setting must be in place before these methods run.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using SkyCivAPI.Models;
using ElleTro;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace NorteTec.Util
{
    public partial class SectionUtil
    {
        //Gets the section properties
        public static SectionProperties GetSectionProperties(Element element, FamilyInstance familyInstance, Document doc, SkyCivAPI.Models.Material material, Dictionary<string, double> dimensions)
        {
            // The section may be null when the type carries no structural section, and every later
            // use of ss is guarded for that case.
            StructuralSection ss = familyInstance.Symbol.GetStructuralSection();

            double L = 1;

            double I = 1;

            if (RevitCommandExport.unit_system == "METRIC")
            {
                BaseUtil.GetConversionUnit("Millimeters", "from");
                L = BaseUtil.GetConversionUnit("SquareMillimeters", "from");
                I = BaseUtil.GetConversionUnit("MillimetersToTheFourthPower", "from");
            }
            else
            {
                BaseUtil.GetConversionUnit("Inches", "from");
                L = BaseUtil.GetConversionUnit("SquareInches", "from");
                I = BaseUtil.GetConversionUnit("InchesToTheFourthPower", "from");
            }

            // The parameters named h and b are read from the element's type, not from the
            // instance.
            Parameter height = doc.GetElement(element.GetTypeId()).LookupParameter("h");
            Parameter width = doc.GetElement(element.GetTypeId()).LookupParameter("b");

            double width_value = 0;

            double height_value = 0;

            // AsValueString gives the formatted display text, which is parsed with the current
            // culture. If that text carries a unit suffix, TryParse fails and the value stays 0.
            if (height != null && height.AsValueString() != null && height.AsValueString() != "")
            {
                double.TryParse(height.AsValueString(), out height_value);
            }

            if (width != null && width.AsValueString() != null && width.AsValueString() != "")
            {
                double.TryParse(width.AsValueString(), out width_value);

                // When b is stored in millimetres, both factors go back to 1, so area and inertia
                // are left unscaled whichever unit system was chosen above.
                if (width.GetUnitTypeId() != null && width.GetUnitTypeId().Equals(UnitTypeId.Millimeters))
                {
                    L = 1;
                    I = 1;
                }
                
            }

            // A lone b value is treated as a square section. For example, b=300 with no h gives
            // h=300.
            if (width_value != 0 && height_value == 0)
            {
                height_value = width_value;
            }

            if (ss != null)
            {
                Type type = ss.GetType();
               
                // Width and Height are read by reflection because only some StructuralSection
                // subclasses declare them. A missing property leaves the value at 0.
                if (width_value == 0)
                {
                    PropertyInfo width_prop = type.GetProperty("Width");

                    if (width_prop != null)
                    {
                        var temp = width_prop.GetValue(ss);

                        if (temp.GetType() == typeof(double))
                        {
                            width_value = Math.Round((double)temp, 4);
                        } else
                        {
                            // A value that is not a double is parsed from its text with the
                            // current culture, then rounded to 4 decimals.
                            width_value = Math.Round(Double.Parse(temp.ToString()), 4);
                        }
                    }
                }

                if (height_value == 0)
                {
                    PropertyInfo height_prop = type.GetProperty("Height");
                    if (height_prop != null)
                    {

                        var temp = height_prop.GetValue(ss);

                        if (height_prop.GetType() == typeof(double))
                        {
                            height_value = Math.Round((double)temp, 4);
                        } else
                        {
                            height_value = Math.Round(Double.Parse(temp.ToString()), 4);
                        }
                    }
                }
            }

            // The name-derived dictionary is used only when both values are still 0. A missing key
            // sets that value to 0 through TryGetValue.
            if (height_value == 0 && width_value == 0)
            {
                dimensions.TryGetValue("depth", out height_value);
                dimensions.TryGetValue("width", out width_value);
            }
           

            var result = new SectionProperties();

            // For concrete or wood (matched case-insensitively), each section value that is absent
            // or 0 is replaced by a solid-rectangle estimate. Any other class, or no class, takes
            // the section values as they are, or 0 when there is no section.
            if (material.Class != null)
            {
                if (material.Class.ToLower().Equals("concrete") || material.Class.ToLower().Equals("wood"))
                {
                    // For example, b=300 and h=500 give Iy=300·500³/12=3.125e9 and
                    // Iz=500·300³/12=1.125e9. J is then Iy+Iz=4.25e9, and the area of 150000 is
                    // multiplied by L.
                    result.Iy = ss == null || ss.MomentOfInertiaStrongAxis == 0 ? width_value * Math.Pow(height_value, 3)/12 : ss.MomentOfInertiaStrongAxis;
                    result.Iz = ss == null || ss.MomentOfInertiaWeakAxis == 0 ? height_value * Math.Pow(width_value , 3)/12 : ss.MomentOfInertiaWeakAxis;
                    result.J = ss == null || ss.TorsionalMomentOfInertia == 0 ? result.Iy + result.Iz : ss.TorsionalMomentOfInertia;
                    result.Area = (ss == null || ss.SectionArea == 0 ? height_value * width_value : ss.SectionArea) * L;
                } else
                {
                    result.Iy = ss == null ? 0 : ss.MomentOfInertiaStrongAxis;
                    result.Iz = ss == null ? 0 : ss.MomentOfInertiaWeakAxis;
                    result.J = ss == null ? 0 : ss.TorsionalMomentOfInertia;
                    result.Area = ss == null ? 0 : ss.SectionArea * L;
                }
            } else
            {
                result.Iy = ss == null ? 0 : ss.MomentOfInertiaStrongAxis;
                result.Iz = ss == null ? 0 : ss.MomentOfInertiaWeakAxis;
                result.J = ss == null ? 0 : ss.TorsionalMomentOfInertia;
                result.Area = ss == null ? 0 : ss.SectionArea * L;
            }

            result.Iy = result.Iy * I;
            result.Iz = result.Iz * I;
            result.J = result.J * I;

            // With no section, the shape is not assigned here.
            if (ss != null)
            {
                result.shape = GetShape(ss);
            }

            return result;
        }

        //Finds the sectionId of the first member that shares a node with nodeA or nodeB
        public static int GetMemberSectionId(int nodeA, int nodeB, List<Member> members)
        {
            // A result of -1 means no member in the list touches either node, which includes an
            // empty list.
            int result = -1;

            foreach (Member member in members)
            {
                // Both ends of each member are compared with both nodes, so member orientation
                // does not matter, and the first match in list order wins.
                if (member.NodeA == nodeA || member.NodeB == nodeB || member.NodeB == nodeA || member.NodeA == nodeB)
                {
                    result = member.SectionId;
                    break;
                }
            }

            return result;
        }

        //Gets the shape from the section
        public static string GetShape(StructuralSection structuralSection)
        {
            string result = "NotDefined";

            // This table maps general-shape enum names to output shape names and is rebuilt on
            // every call.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("GeneralI", "ibeam");
            dict.Add("GeneralC", "lipped channel");
            dict.Add("GeneralU", "channel");
            dict.Add("GeneralLA", "lipped angle");
            dict.Add("GeneralW", "angle");
            dict.Add("GeneralT", "tbeam");
            dict.Add("GeneralH", "hollow rectangle");
            dict.Add("GeneralS", "circle");
            dict.Add("GeneralR", "hollow circle");
            dict.Add("GeneralF", "rectangle");
            dict.Add("GeneralCEx", "lipped channel");
            dict.Add("GeneralLZ", "zsection");

            if (structuralSection != null)
            {
                string shape_string = structuralSection.StructuralSectionGeneralShape.ToString();

                // When the general shape is NotDefined, the code falls back to substring tests on
                // the shape name, checked in this order. A name that matches none of them leaves
                // the result as NotDefined.
                if (shape_string != null && "NotDefined".Equals(shape_string))
                {
                    shape_string = structuralSection.StructuralSectionShape.ToString();
                    string shape_name_string = structuralSection.StructuralSectionShapeName.ToString();

                    if (shape_name_string != null && shape_name_string.Contains("I-shape"))
                    {
                        result = "ibeam";
                    }
                    else if (shape_name_string != null && shape_name_string.Contains("C-channel"))
                    {
                        result = "channel";
                    }
                    else if (shape_name_string != null && shape_name_string.Contains("Angle"))
                    {
                        result = "angle";
                    }
                    else if (shape_name_string != null && shape_name_string.Contains("I-split"))
                    {
                        result = "tbeam";
                    }
                    else if (shape_name_string != null && shape_name_string.Contains("Structural Tees"))
                    {
                        result = "tbeam";
                    }
                } else
                {
                    // TryGetValue writes null into result when the enum name is not a key, so a
                    // general shape missing from the table yields null rather than NotDefined.
                    dict.TryGetValue(shape_string, out result);
                }
            }

            return result;
        }

        //Returns the dimensions found from the name (as a back up if the height and width cannot be found through a parameter or solid analysis)
        public static Dictionary<string, double> GetDimensions(FamilyInstance fi)
        {
            // Only the length factor is kept. It scales values read from the section, not numbers
            // parsed from the name.
            double factor;

            if (RevitCommandExport.unit_system == "METRIC")
            {
                factor = BaseUtil.GetConversionUnit("Millimeters", "from");
                BaseUtil.GetConversionUnit("SquareMillimeters", "from");
                BaseUtil.GetConversionUnit("MillimetersToTheFourthPower", "from");
            }
            else
            {
                factor = BaseUtil.GetConversionUnit("Inches", "from");
                BaseUtil.GetConversionUnit("SquareInches", "from");
                BaseUtil.GetConversionUnit("InchesToTheFourthPower", "from");
            }

            StructuralSection ss = fi.Symbol.GetStructuralSection();

            // Foot and inch marks are replaced with letters before the name is split into numbers.
            string true_name = fi.Name.Replace("'", "ft").Replace("\"", "in");

            Dictionary<string, double> result = new Dictionary<string, double>();

            var something = Regex.Split(true_name, @"\D+");

            var dimensions = SplitDimensions(true_name);

            // Fewer than two numbers means the name cannot supply both width and depth, so the
            // section's own properties are read instead. With no section, the result stays empty.
            if (dimensions.Count() <=1)
            {
                if (ss != null)
                {
                    Type type = ss.GetType();

                    // GeneralR sections report their size under the keys diameter and thickness.
                    // GetSectionProperties reads only depth and width, so it finds neither of them
                    // in that case.
                    if (ss.StructuralSectionGeneralShape.ToString().Equals("GeneralR"))
                    {
                        // Diameter and WallNominalThickness are looked up by name, and a section
                        // class lacking either one leaves that key out.
                        PropertyInfo diameter_prop = type.GetProperty("Diameter");
                        if (diameter_prop != null)
                        {
                            var temp = diameter_prop.GetValue(ss);

                            double diameter;

                            if (temp.GetType() == typeof(double))
                            {
                                diameter = Math.Round((double)temp * factor, 4);
                            }
                            else
                            {
                                // Text values are parsed with the invariant culture, then scaled
                                // and rounded to 4 decimals.
                                diameter = Math.Round(Double.Parse(temp.ToString(), CultureInfo.InvariantCulture) * factor, 4);
                            }

                            result.Add("diameter", diameter);
                        }

                        PropertyInfo width_prop = type.GetProperty("WallNominalThickness");
                        if (width_prop != null)
                        {
                            var temp = width_prop.GetValue(ss);

                            double thickness;
                            if (temp.GetType() == typeof(double))
                            {
                                thickness = Math.Round((double)temp * factor, 4);
                            }
                            else
                            {
                                thickness = Math.Round(Double.Parse(temp.ToString(), CultureInfo.InvariantCulture) * factor, 4);
                            }

                            result.Add("thickness", thickness);
                        }
                    }
                    else
                    {

                        PropertyInfo height_prop = type.GetProperty("Height");
                        if (height_prop != null)
                        {
                            var temp = height_prop.GetValue(ss);
                            double depth;
                            if (temp.GetType() == typeof(double))
                            {
                                depth = Math.Round((double)temp * factor, 4);
                            } else
                            {
                                depth = Math.Round(Double.Parse(temp.ToString(), CultureInfo.InvariantCulture) * factor, 4);
                            }

                            result.Add("depth", depth);
                        }

                        PropertyInfo width_prop = type.GetProperty("Width");
                        if (width_prop != null)
                        {
                            var temp = width_prop.GetValue(ss);
                            double width;
                            if (temp.GetType() == typeof(double))
                            {
                                width = Math.Round((double)temp * factor, 4);
                            }
                            else
                            {
                                width = Math.Round(Double.Parse(temp.ToString(), CultureInfo.InvariantCulture) * factor, 4);
                            }

                            result.Add("width", width);
                        }
                    }
                }
            } else
            {
                if (dimensions != null)
                {
                    // The first number is taken as width and the second as depth, and any further
                    // numbers are ignored. For example, 300x500 gives width 300 and depth 500.
                    var width = dimensions.ElementAt(0);
                    result.Add("width", dimensions.ElementAt(0));
                }

                var height = dimensions.ElementAt(1);
                result.Add("depth", dimensions.ElementAt(1));
            }

            
            return result;
        }

        //Splits the name into dimensions
        private static List<double> SplitDimensions(string true_name)
        {
            // Names containing a diameter sign return no numbers, which sends GetDimensions down
            // the section-property path.
            if (true_name.Contains("ø"))
            {
                return new List<double>();
            }

            // The name is split only on lowercase x, so 300X500 stays one piece, fails to parse
            // and is dropped.
            var dimensions_string = Regex.Split(true_name, @"x");



            List<double> res = new List<double>();

            foreach (var d in dimensions_string)
            {
                double new_d = 0;

                // A piece containing spaces is read as a sum of whole and fractional tokens, so 1
                // 1/2 gives 1 + 1/2 = 1.5. Tokens that do not parse even with their slashes
                // removed are skipped.
                if (d.Contains(" "))
                {
                    
                    foreach (var e in Regex.Split(d, @" "))
                    {
                        if (Double.TryParse(e.Replace("/", ""), out _))
                        {
                            if (e.Contains("/"))
                            {
                                var i = Regex.Split(e, @"/");

                                new_d = new_d + Double.Parse(i[0], CultureInfo.InvariantCulture) / Double.Parse(i[1]);
                            } else
                            {
                                new_d = new_d + Double.Parse(e, CultureInfo.InvariantCulture);
                            }                            
                        }
                    }
                } else
                {
                    // Without spaces, the whole piece must parse with the invariant culture. For
                    // example, W10 fails and becomes 0.
                    Double.TryParse(d, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out new_d);
                }

                // Zero results are dropped, so W10x12 yields only [12] and counts as a single
                // number.
                if (new_d != 0)
                {
                    res.Add(new_d);
                }
            }

            return res;
        }
        /// <summary>
        /// Reads a named section property by reflection, scales it by unit_factor and rounds to 4
        /// decimals. A double is used directly and a string is parsed with en-US formatting. A
        /// missing property, or a value of any other type, returns 0.
        /// </summary>
        public static double GetPropertyValue(StructuralSection ss, Type type, string property, double unit_factor)
        {
            double result = 0;
            PropertyInfo prop = type.GetProperty(property);

            if (prop != null)
            {

                var temp = prop.GetValue(ss);

                if (temp.GetType() == typeof(double))
                {
                    result = (double)prop.GetValue(ss);
                    result = Math.Round(result * unit_factor, 4);
                }

                if (temp.GetType() == typeof(string))
                {
                    result = Math.Round(Double.Parse(prop.GetValue(ss).ToString(), CultureInfo.GetCultureInfo("en-US")) * unit_factor, 4);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a family type's parameter value as text tagged with its storage type.
        /// </summary>
        private static string FamilyParamValueString(FamilyType t, FamilyParameter fp, Document doc)
        {

            var paramValueString = t.AsValueString(fp);


            // Each known storage type replaces the formatted text with the raw value plus a tag.
            // For example, integer 3 becomes 3 (int), text abc becomes 'abc' (string), and an
            // ElementId becomes its number followed by ().
            switch (fp.StorageType)
            {
                case StorageType.Double:
                    paramValueString = t.AsDouble(fp).Value.ToString()+ " (double)";
                    break;
                case StorageType.ElementId:
                    ElementId objElemId = t.AsElementId(fp);
                    Element elemType = doc.GetElement(objElemId);
                    paramValueString = objElemId.Value.ToString() + " ()";
                    break;
                case StorageType.Integer:
                    paramValueString = t.AsInteger(fp).ToString() + " (int)";
                    break;
                case StorageType.String:
                    paramValueString = "'" + t.AsString(fp) + "' (string)";
                    break;
                // Any other storage type keeps the formatted AsValueString text.
                default:
                    break;
            }
            return paramValueString;
        }

    }
}
