/*
 * Builds a Revit structural section from an S3D section's data. The first polygon's shape picks a
 * general section type, and its dimensions are filled from that polygon. Every result, even one of
 * an unknown shape, then gets the section-wide area and moments of inertia. Each value passes
 * through GetSectionValue and then GetConvertedValue, keyed as section length, area or moment of
 * inertia.
 */
using Autodesk.Revit.DB.Structure.StructuralSections;

namespace NorteTec.Util
{
    public partial class SectionUtil
    {
        // The Revit structural section of an S3D section: its shape with the dimensions of its first
        // polygon, and its area and moments of inertia, in Revit's internal units
        public StructuralSection CreateStructuralSection(dynamic section_data, string unit_system)
        {
            // The null-conditional chain gives a null polygon when aux, polygons or the first
            // entry is missing; the shape is then null and the default case is taken.
            dynamic polygon = section_data["aux"]?["polygons"]?[0];
            string shape = polygon?["shape"]?.Value;
            dynamic dimensions = polygon?["dimensions"];

            // Reads dimensions[key]["value"] and converts it as a section length; for example,
            // Dim("TFw") gives the top flange width.
            double Dim(string key) => GetConvertedValue("section_length", unit_system, GetSectionValue(dimensions?[key]?["value"]));

            StructuralSection section;
            switch (shape)
            {
                case "rectangle":
                    section = new StructuralSectionGeneralF { Width = Dim("b"), Height = Dim("h") };
                    break;
                case "hollow rectangle":
                    section = new StructuralSectionGeneralH { Width = Dim("b"), Height = Dim("h"), WallNominalThickness = Dim("t") };
                    break;
                case "circle":
                    section = new StructuralSectionGeneralS { Diameter = Dim("D") };
                    break;
                case "hollow circle":
                    section = new StructuralSectionGeneralR { Diameter = Dim("D"), WallNominalThickness = Dim("t") };
                    break;
                case "ibeam":
                    // I, channel and T sections read only the top flange width and thickness; the
                    // bottom flange values are not read.
                    section = new StructuralSectionGeneralI { Width = Dim("TFw"), Height = Dim("h"), FlangeThickness = Dim("TFt"), WebThickness = Dim("Wt") };
                    break;
                case "channel":
                    section = new StructuralSectionGeneralU { Width = Dim("TFw"), Height = Dim("h"), FlangeThickness = Dim("TFt"), WebThickness = Dim("Wt") };
                    break;
                case "tbeam":
                    section = new StructuralSectionGeneralT { Width = Dim("TFw"), Height = Dim("h"), FlangeThickness = Dim("TFt"), WebThickness = Dim("Wt") };
                    break;
                case "angle":
                    // An angle maps its bottom flange to Width and FlangeThickness and its leg
                    // thickness LFt to WebThickness, as AngleDimensions does in the export.
                    section = new StructuralSectionGeneralW { Width = Dim("BFw"), Height = Dim("h"), FlangeThickness = Dim("BFt"), WebThickness = Dim("LFt") };
                    break;
                default:
                    // Any other shape gets a plain section with no dimensions, only the properties
                    // set below.
                    section = new StructuralSection();
                    break;
            }

            section.SectionArea = GetConvertedValue("area", unit_system, GetSectionValue(section_data["area"]));
            section.MomentOfInertiaStrongAxis = GetConvertedValue("moment_of_inertia", unit_system, GetSectionValue(section_data["Iy"]));
            section.MomentOfInertiaWeakAxis = GetConvertedValue("moment_of_inertia", unit_system, GetSectionValue(section_data["Iz"]));
            section.TorsionalMomentOfInertia = GetConvertedValue("moment_of_inertia", unit_system, GetSectionValue(section_data["J"]));
            return section;
        }
    }
}
