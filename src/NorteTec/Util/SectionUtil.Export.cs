using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using ElleTro;
using SkyCivAPI.Models;

namespace NorteTec.Util
{
    public partial class SectionUtil
    {
        // The S3D dimensions of each shape (as the section shapes of the family creators name them) and the
        // properties of Revit's structural sections that hold them, the first one present and not zero.
        private static readonly Dictionary<string, Dictionary<string, string[]>> SectionWiseDimensionProperties = new Dictionary<string, Dictionary<string, string[]>>
        {
            ["rectangle"] = new Dictionary<string, string[]> { ["b"] = new[] { "Width" }, ["h"] = new[] { "Height" } },
            ["ibeam"] = FlangedDimensions(),
            ["channel"] = FlangedDimensions(),
            ["lipped channel"] = FlangedDimensions(),
            ["angle"] = AngleDimensions(),
            ["lipped angle"] = AngleDimensions(),
            ["tbeam"] = new Dictionary<string, string[]>
            {
                ["h"] = new[] { "Height" },
                ["TFw"] = new[] { "Width" },
                ["TFt"] = new[] { "FlangeThickness" },
                ["Wt"] = new[] { "WebThickness" },
            },
            ["hollow rectangle"] = new Dictionary<string, string[]>
            {
                ["h"] = new[] { "Height" },
                ["b"] = new[] { "Width" },
                ["t"] = new[] { "WallNominalThickness", "WallDesignThickness" },
                ["tb"] = new[] { "WallNominalThickness", "WallDesignThickness" },
            },
            ["hollow circle"] = new Dictionary<string, string[]>
            {
                ["D"] = new[] { "Diameter" },
                ["t"] = new[] { "WallNominalThickness", "WallDesignThickness" },
            },
            ["circle"] = new Dictionary<string, string[]> { ["D"] = new[] { "Diameter" } },
        };

        private static Dictionary<string, string[]> FlangedDimensions() => new Dictionary<string, string[]>
        {
            ["h"] = new[] { "Height" },
            ["TFw"] = new[] { "TopFlangeWidth", "Width" },
            ["TFt"] = new[] { "TopFlangeThickness", "FlangeThickness" },
            ["BFw"] = new[] { "BottomFlangeWidth", "Width" },
            ["BFt"] = new[] { "BottomFlangeThickness", "FlangeThickness" },
            ["Wt"] = new[] { "WebThickness" },
        };

        private static Dictionary<string, string[]> AngleDimensions() => new Dictionary<string, string[]>
        {
            ["h"] = new[] { "Height" },
            ["BFw"] = new[] { "Width" },
            ["BFt"] = new[] { "FlangeThickness" },
            ["LFt"] = new[] { "WebThickness", "FlangeThickness" },
        };

        /// <summary>
        /// The section's shape and its dimensions by shape (mm in a metric export, inches in an imperial one),
        /// read from the family type's structural section; a shape with no known dimensions keeps those
        /// that GetDimensions finds from the type's name or its width and height.
        /// </summary>
        public static DimensionInfo GetSectionWiseDims(FamilyInstance familyInstance, StructuralSection structuralSection, SectionProperties sectionProperties)
        {
            double factor = RevitCommandExport.unit_system == "METRIC"
                ? BaseUtil.GetConversionUnit("Millimeters", "from")
                : BaseUtil.GetConversionUnit("Inches", "from");
            string shape = sectionProperties.shape ?? GetShape(structuralSection);
            Type type = structuralSection.GetType();

            Dictionary<string, double> dims;
            if (shape != null && SectionWiseDimensionProperties.TryGetValue(shape, out var properties))
            {
                dims = properties.ToDictionary(
                    dim => dim.Key,
                    dim => dim.Value.Select(property => GetPropertyValue(structuralSection, type, property, factor)).FirstOrDefault(value => value != 0));
            }
            else
            {
                dims = GetDimensions(familyInstance);
            }

            return new DimensionInfo { Shape = shape, DimsDict = dims };
        }
    }
}
