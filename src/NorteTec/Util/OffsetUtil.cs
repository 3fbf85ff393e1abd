/*
 * Carries member end offsets between Revit beam and column elements and six per-end values (A for
 * the start end, B for the end end; x along the member, y and z across it). ApplyOffsets parses
 * the values from MemberOffsets strings and writes them into element parameters, while
 * ExtractOffsets reads the same parameters back into ref doubles. Both scale distances by a
 * caller-supplied factor, negate z against Revit's Y offset, and shift x by half of a section
 * width found under the width, TFw or b key. A beam value written by one is therefore read back
 * unchanged by the other when the two factors multiply to one.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NorteTec.Models;
using SkyCivAPI.Models;

namespace NorteTec.Util
{
    public class OffsetUtil
    {
        /// <summary>
        /// Writes the parsed offsets into the element's parameters for beams and columns; any other
        /// structural type is left untouched. Distances are multiplied by unit_factor_distance
        /// before Set.
        /// </summary>
        public static void ApplyOffsets(Document doc, dynamic settings, double unit_factor_distance, Element element, dynamic section, StructuralType sType, MemberOffsets memberOffsets)
        {
            double offsetAx = 0;
            double offsetAy = 0 ;
            double offsetAz = 0;
            double offsetBx = 0;
            double offsetBy = 0;
            double offsetBz = 0;
            // TryParse sets the out value to 0 when a string is null or not a number, so an
            // unparsable offset behaves like an explicit zero.
            double.TryParse(memberOffsets.Offset_Ax, out offsetAx);
            double.TryParse(memberOffsets.Offset_Ay, out offsetAy);
            double.TryParse(memberOffsets.Offset_Az, out offsetAz);
            double.TryParse(memberOffsets.Offset_Bx, out offsetBx);
            double.TryParse(memberOffsets.Offset_By, out offsetBy);
            double.TryParse(memberOffsets.Offset_Bz, out offsetBz);
            switch (sType)
            {
                case StructuralType.Beam:

                    // The justification is forced to Independent before the offsets are written,
                    // which is the branch ExtractOffsets reads start and end values from.
                    element.get_Parameter(BuiltInParameter.YZ_JUSTIFICATION).SetValueString("Independent");
                    // When the start Z offset parameter is absent, only the single shared Z offset
                    // is set, from Ay, and By is dropped.
                    if (element.get_Parameter(BuiltInParameter.START_Z_OFFSET_VALUE) != null)
                    {
                        element.get_Parameter(BuiltInParameter.START_Z_OFFSET_VALUE).Set(offsetAy * unit_factor_distance);
                        element.get_Parameter(BuiltInParameter.END_Z_OFFSET_VALUE).Set(offsetBy * unit_factor_distance);

                    }
                    else
                    {
                        element.get_Parameter(BuiltInParameter.Z_OFFSET_VALUE).Set(offsetAy * unit_factor_distance);
                    }
                    if (element.get_Parameter(BuiltInParameter.START_Y_OFFSET_VALUE) != null)
                    {
                        // z is stored negated in Revit's Y offset; ExtractOffsets negates it again
                        // on the way back.
                        element.get_Parameter(BuiltInParameter.START_Y_OFFSET_VALUE).Set(offsetAz * unit_factor_distance * (-1));
                        element.get_Parameter(BuiltInParameter.END_Y_OFFSET_VALUE).Set(offsetBz * unit_factor_distance * (-1));
                     }
                    else
                    {
                        element.get_Parameter(BuiltInParameter.Y_OFFSET_VALUE).Set(offsetAz * unit_factor_distance * (-1));

                    }
                    // Half of b is taken off the start x offset and added to the end x offset
                    // below; b stays 0 when there is no section or none of the width keys is
                    // present.
                    double b = 0;
                    if (section != null)
                    {



                        JObject section_df = section["aux"]["polygons"][0]["dimensions"];

                        if (section_df != null)
                        {
                            // Keys are tried in the order width, TFw, b, and the first one found
                            // wins, the same order ExtractOffsets uses.
                            if (section_df.ContainsKey("width"))
                            {

                                b = (double)section_df["width"]["value"];
                            }
                            else if (section_df.ContainsKey("TFw"))
                            {
                                b = (double)section_df["TFw"]["value"];
                            }
                            else if (section_df.ContainsKey("b"))
                            {
                                b = (double)section_df["b"]["value"];
                            }

                        }

                    }
                    Parameter beam_starting_value = element.get_Parameter(BuiltInParameter.START_EXTENSION);
                    Parameter beam_ending_value = element.get_Parameter(BuiltInParameter.END_EXTENSION);
                    if (beam_starting_value!=null)
                    {
                        double start_value = 0;
                        // A zero x offset leaves the existing extension as it is rather than
                        // writing zero. Example with factor 1: Ax 0.3 and b 0.2 give a start
                        // extension of 0.3 - 0.1 = 0.2.
                        if (offsetAx != 0)
                        {
                            start_value = offsetAx - 0.5 * b;
                            start_value = start_value * unit_factor_distance;
                            beam_starting_value.Set(start_value);
                        }
                    }
                    if (beam_ending_value!=null)
                    {
                        if (offsetBx != 0)
                        {
                           // The end extension takes the opposite sign: Bx 0.3 and b 0.2 with
                           // factor 1 give -(0.3 + 0.1) = -0.4.
                           var  end_value = offsetBx + 0.5 * b;
                            end_value = end_value * (-1) * unit_factor_distance;

                            element.get_Parameter(BuiltInParameter.END_EXTENSION).Set(end_value);
                        }

                    }

                    break;
                // Columns use only the x offsets: Bx becomes the top level offset and Ax the base
                // level offset, with no section width adjustment and no zero skip.
                case StructuralType.Column:
                    Parameter topOffsetParameter = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
                    Parameter baseOffsetParameter = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);

                    if (topOffsetParameter != null)
                    {

                        topOffsetParameter.Set(offsetBx * unit_factor_distance);
                    }

                    // Check if the base offset parameter exists and set its value
                    if (baseOffsetParameter != null)
                    {

                        baseOffsetParameter.Set(offsetAx * unit_factor_distance);
                    }
                    
                    break;
            }

        }
        /// <summary>
        /// Reads the element's offset parameters into the ref values, scaled by
        /// unit_factor_distance. A ref value is only overwritten when its parameter is found and,
        /// for beams, when the justification branch reaches it, so the caller's values are
        /// otherwise kept.
        /// </summary>
        public static void ExtractOffsets(double unit_factor_distance,Element element,ref KeyValuePair<string,Section> kv, StructuralType sType, ref double offset_Ay, ref double offset_By, ref double offset_Ax, ref double offset_Bx,ref double offset_Az, ref double offset_Bz)
        {
            double UnitFactorDistance = unit_factor_distance;
            double buffer_Ax = 0;
            double buffer_Ay = 0;
            double buffer_By = 0;
            Parameter offset_I_x;
            Parameter offset_J_x;
         
            switch (sType)
            {
                case StructuralType.Beam:
                    offset_I_x = element.get_Parameter(BuiltInParameter.YZ_JUSTIFICATION);
                    if (offset_I_x!=null)
                    {
                        string val = offset_I_x.AsValueString();
                        // Under Uniform justification one Z and one Y offset apply to the whole
                        // beam, so each is copied to both the A and B ends.
                        if ("Uniform".Equals(val))
                        {
                            Parameter buffer_Ay_param = element.get_Parameter(BuiltInParameter.Z_OFFSET_VALUE);
                            if (buffer_Ay_param != null)
                            {
                                buffer_Ay = buffer_Ay_param.AsDouble();
                                buffer_Ay = buffer_Ay * UnitFactorDistance;
                                offset_Ay = buffer_Ay;

                                offset_By = buffer_Ay;
                            }
                            // The Y offset becomes z with its sign flipped, matching the negation
                            // in ApplyOffsets.
                            Parameter buffer_Az_param = element.get_Parameter(BuiltInParameter.Y_OFFSET_VALUE);
                            if (buffer_Az_param != null)
                            {
                                buffer_Ax = buffer_Az_param.AsDouble();
                                buffer_Ax = buffer_Ax * UnitFactorDistance;

                                offset_Az = -1 * buffer_Ax;
                                offset_Bz = -1 * buffer_Ax;
                            }
                            
                        }else  if ("Independent".Equals(val))
                        {
                            // Under Independent justification the start and end parameters are
                            // read separately; any other justification value leaves all y and z
                            // refs untouched.
                            Parameter buffer_Ay_param = element.get_Parameter(BuiltInParameter.START_Z_OFFSET_VALUE);
                            if (buffer_Ay_param != null)
                            {
                                buffer_Ay = buffer_Ay_param.AsDouble();
                                buffer_Ay = buffer_Ay * UnitFactorDistance;
                                offset_Ay = buffer_Ay;
                            }
                            Parameter buffer_By_param = element.get_Parameter(BuiltInParameter.END_Z_OFFSET_VALUE);
                            if (buffer_By_param != null)
                            {
                                buffer_By = buffer_By_param.AsDouble();
                                buffer_By = buffer_By * UnitFactorDistance;
                                offset_By = buffer_By;
                            }
                            Parameter buffer_Az_param = element.get_Parameter(BuiltInParameter.START_Y_OFFSET_VALUE);
                            if (buffer_Az_param != null)
                            {
                                buffer_Ax = buffer_Az_param.AsDouble();
                                buffer_Ax = buffer_Ax * UnitFactorDistance;

                                offset_Az = -1 * buffer_Ax;
                            }
                            Parameter buffer_Bz_param = element.get_Parameter(BuiltInParameter.END_Y_OFFSET_VALUE);
                            if (buffer_Bz_param != null)
                            {
                                buffer_By = buffer_Bz_param.AsDouble();
                                buffer_By = buffer_By * UnitFactorDistance;
                                offset_Bz = -1 * buffer_By;
                            }

                           
                        }
                    }
                    // Extensions are read whatever the justification is.
                    offset_I_x = element.get_Parameter(BuiltInParameter.START_EXTENSION);
                    offset_J_x = element.get_Parameter(BuiltInParameter.END_EXTENSION);
                    double buffer_Ax_final_i = 0;
                    double buffer_Ax_fina_j = 0;
                    SkyCivAPI.Models.Section section = kv.Value;
                    double section_b_height = 0;
                    if (section != null)
                    {
                        
                        // The section width comes from kv.Value and stays 0 when the section or
                        // its dimensions are missing.
                        var sectionDimensions = section.SectionSubItem.Dimensions;
                        if (sectionDimensions != null)
                        {
                            if (sectionDimensions.ContainsKey("width"))
                            {

                                section_b_height = sectionDimensions["width"];
                            }
                            else if (sectionDimensions.ContainsKey("TFw"))
                            {
                                section_b_height = sectionDimensions["TFw"];
                            }
                            else if (sectionDimensions.ContainsKey("b"))
                            {
                                section_b_height = sectionDimensions["b"];
                            }
                        }
                        
                    }

                    if (offset_I_x != null )
                    {
                        // Adds back the half width that ApplyOffsets subtracted: an extension of
                        // 0.2 with b 0.2 and factor 1 gives Ax 0.2 + 0.1 = 0.3.
                        buffer_Ax_final_i = offset_I_x.AsDouble();
                        buffer_Ax_final_i = buffer_Ax_final_i * UnitFactorDistance;
                        buffer_Ax_final_i = buffer_Ax_final_i + 0.5*(section_b_height);
                        offset_Ax = buffer_Ax_final_i;
                    }
                    if (offset_J_x != null )
                    {
                        // Example with factor 1: an end extension of -0.4 and b 0.2 give Bx -(0.1
                        // - 0.4) = 0.3.
                        buffer_Ax_fina_j = offset_J_x.AsDouble();
                        // offset para I y J es el mismo pero en el sentido contrario
                        buffer_Ax_fina_j = (-1)* (0.5*section_b_height + buffer_Ax_fina_j* UnitFactorDistance);
                        offset_Bx = buffer_Ax_fina_j;
                    }
                    break;

                case StructuralType.Column:
                    // The top level offset maps back to Bx and the base level offset to Ax,
                    // mirroring ApplyOffsets.
                    Parameter column_Bx_param = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
                    if (column_Bx_param != null)
                    {
                        buffer_By = column_Bx_param.AsDouble();
                        buffer_By = buffer_By * UnitFactorDistance;
                        offset_Bx = buffer_By;
                    }

                    Parameter column_Ax_param = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
                    if (column_Ax_param != null)
                    {
                        buffer_Ax = column_Ax_param.AsDouble();
                        buffer_Ax = buffer_Ax * UnitFactorDistance;
                        offset_Ax = buffer_Ax;
                    }
                    break;
                // Other structural types leave every ref value unchanged.
                default:
                    break;

            }
        }
        
    }

}
