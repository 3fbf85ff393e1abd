/*
 * Converts Revit materials into SkyCivAPI material models, and creates or duplicates Revit
 * materials from dynamic material data. GetMaterial picks conversion factors by the export unit
 * system, reads the material's name and structural asset, classes it through GetMaterialClass, and
 * parses density from Revit's formatted display text. GetMaterialClass first maps Revit class and
 * name text to English through TranslateMaterialPropeties, which searches a CSV resource of
 * key,value lines. CreateSteelMaterial opens a SubTransaction, which Revit only allows inside an
 * already open transaction, then either duplicates the material found by GetRevitMaterialFromName
 * or creates a new red one.
 */
using System;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using SkyCivAPI.Helpers.Configuration;
using SkyCivAPI.Models;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using Material = Autodesk.Revit.DB.Material;

namespace NorteTec.Util
{
    public class MaterialUtil
    {
        /// <summary>
        ///  Get SeldeZa Account Material from Revit Material
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <param name="materialIndex">Index of the material</param>
        /// <param name="materialId">Id of the Revit material</param>
        public static SkyCivAPI.Models.Material GetMaterial(Document doc, int materialIndex, ElementId materialId)
        {
            double conversionLength = 1, conversionElasticity = 1, conversionPressure = 1;

            // The match is exact and case-sensitive, so any unit_system other than "METRIC" takes
            // the kip/inch branch.
            if (ElleTro.RevitCommandExport.unit_system == "METRIC") // We want to convert to N,mm
            {
                conversionLength = BaseUtil.GetConversionUnit("KilonewtonsPerCubicMeter", "from");
                conversionElasticity = BaseUtil.GetConversionUnit("NewtonsPerSquareMillimeter", "from");
                conversionPressure = BaseUtil.GetConversionUnit("NewtonsPerSquareMillimeter", "from");
            }
            else
            {
                // We want to convert to kip, in
                conversionLength = BaseUtil.GetConversionUnit("PoundsForcePerCubicFoot", "from");
                conversionElasticity = BaseUtil.GetConversionUnit("KipsPerSquareInch", "from");
                conversionPressure = BaseUtil.GetConversionUnit("KipsPerSquareInch", "from");
            }

            SkyCivAPI.Models.Material seldeZaMaterial = null;
            // An invalid id yields a material with only the index and the name "Unknown", with no
            // class or structural values.
            if (materialId == ElementId.InvalidElementId)
            {
                seldeZaMaterial = new SkyCivAPI.Models.Material(materialIndex, "Unknown");
            }
            else
            {
                Material material = doc.GetElement(materialId) as Material;


                var materialName = material.Name;
                // Double and single quotes are stripped only from the exported name;
                // GetMaterialClass below still receives the unaltered material.Name.
                materialName = materialName.Replace("\"", "");
                materialName = materialName.Replace("'", "");

                seldeZaMaterial = new SkyCivAPI.Models.Material(materialIndex, materialName);

                
                PropertySetElement pse = doc.GetElement(material.StructuralAssetId) as PropertySetElement;
                var materialClass = GetMaterialClass(material.MaterialClass, material.Name);
                seldeZaMaterial.Class = materialClass;

                // Without a structural asset the material keeps its name and class but gets no
                // modulus, Poisson ratio, strengths or density.
                if (pse != null)
                {
                    StructuralAsset structuralAsset = pse.GetStructuralAsset();

                    // Only the X component of the asset's vector properties is exported.
                    seldeZaMaterial.Elasticity_modulus = structuralAsset.YoungModulus.X * conversionElasticity; //MOdulus
                    seldeZaMaterial.Poissons_ratio = structuralAsset.PoissonRatio.X; //PoissonRatio

                    // These literals match GetMaterialClass output, which is the lowercased enum
                    // name. Yield strength is set for steel only, ultimate strength for steel and
                    // concrete.
                    if ("steel".Equals(seldeZaMaterial.Class))
                    {
                        seldeZaMaterial.YieldStrength = structuralAsset.MinimumYieldStress * conversionPressure;
                    }

                    if ("steel".Equals(seldeZaMaterial.Class) || "concrete".Equals(seldeZaMaterial.Class))
                    {
                        // Should be MPa or ksi depending on conversion
                        seldeZaMaterial.UltimateStrength = structuralAsset.MinimumTensileStrength * conversionPressure;
                    }

                    // Density is not scaled by a factor; it is taken from the project's display
                    // formatting of mass density, so its unit follows the project settings.
                    // Splitting on the first space drops a trailing unit symbol, e.g. "7850.00
                    // kg/m³" becomes "7850.00".
                    var density = UnitFormatUtils.Format(material.Document.GetUnits(), SpecTypeId.MassDensity, structuralAsset.Density, false); //mass density in revit

                    if (density != null)
                    {
                        density = density.Split(' ')[0];
                    }

                    // Density
                    var units = material.Document.GetUnits();
                    var decimalFormat = units.DecimalSymbol;
                    var groupSeperator = units.DigitGroupingSymbol;
                    var decimalFormatAsString = decimalFormat.ToString();
                    var groupSeperatorAsString = groupSeperator.ToString();

                    // For comma-decimal projects the text is rewritten into invariant form: with
                    // dot grouping, "7.850,00" loses its dots to "7850,00", and the comma then
                    // becomes a dot, giving "7850.00".
                    if (decimalFormatAsString.Equals("Comma"))
                    {
                        if (groupSeperatorAsString.Equals("Dot") && density.Contains("."))
                        {
                            density = density.Replace(".", "");
                        }

                        if (density.Contains(","))
                        {
                            density = density.Replace(",", ".");
                        }
                    }

                    // TryParse writes straight into the Density field and leaves it at 0 when the
                    // text cannot be parsed.
                    var result = double.TryParse(density, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out seldeZaMaterial.Density);
                }
            }

            return seldeZaMaterial;
        }

        /// <summary>
        /// Validate material and translate to valid one
        /// </summary>
        public static string GetMaterialClass(string revitMaterialClass, string materialName)
        {
            // The branches are tried in order: the translated Revit class is tested for concrete,
            // then wood, and only the translated name is tested for steel. Anything else becomes
            // "other". A Revit class containing "concrete" therefore wins over a name containing
            // "steel".
            string seldeZaMaterialClass = "";
            //Make sure not zh_CN
            var revitMaterialClassResult = TranslateMaterialPropeties(revitMaterialClass).Trim();
            var materialNameResult = TranslateMaterialPropeties(materialName).Trim();

            if (revitMaterialClassResult.ToLower().Contains(ElleTro.Constant.Constants.Enums.MaterialClass.Concrete.ToString().ToLower()))
            {
                seldeZaMaterialClass = ElleTro.Constant.Constants.Enums.MaterialClass.Concrete.ToString().ToLower();
            }
            else if (revitMaterialClassResult.ToLower().Contains(ElleTro.Constant.Constants.Enums.MaterialClass.Wood.ToString().ToLower()))
            {
                seldeZaMaterialClass = ElleTro.Constant.Constants.Enums.MaterialClass.Wood.ToString().ToLower();
            }
            else if (materialNameResult.ToLower().Contains(ElleTro.Constant.Constants.Enums.MaterialClass.Steel.ToString().ToLower()))
            {
                seldeZaMaterialClass = ElleTro.Constant.Constants.Enums.MaterialClass.Steel.ToString().ToLower();
            }
            else
            {
                seldeZaMaterialClass = ElleTro.Constant.Constants.Enums.MaterialClass.Other.ToString().ToLower();
            }

            return seldeZaMaterialClass;
        }

        /// <summary>
        /// Translate material properties based on material.i18N.
        /// </summary>
        private static string TranslateMaterialPropeties(string compareValue)
        {
            try
            {
                if (compareValue != null)
                {
                    // Each resource line is split on commas. A row matches when its first field
                    // equals the value, or is contained in it, ignoring case. The second field of
                    // the first matching row is returned.
                    var result = MaterialRes.Material_i18N_csv
                        .Split('\n')
                        .Select(line => line.Split(','))
                        .Where(key => key[0].ToLower() == compareValue.ToLower() || compareValue.ToLower().Contains(key[0].ToLower()))
                        .ToList();

                    if (result != null && result.Count() >= 1)
                    {
                        //1 --> item and 0 --> key, you need save from your display language to English
                        return result[0][1];
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as a matching row with no second field, returns the input
                // unchanged. Null input is also returned unchanged.
                return compareValue;
            }
            return compareValue;
        }

        public static Material CreateSteelMaterial(Document doc, dynamic seldezaMaterial)
        {
            // The subtransaction groups the material creation so it commits as one unit inside the
            // caller's transaction.
            SubTransaction transaction = new SubTransaction(doc);
            transaction.Start();

            Material material = null;

            // Revert
            if (DraneNiaService.unit_system == "METRIC") // We want to convert to N,mm
            {
                // Density
                BaseUtil.GetConversionUnit(UnitsEnum.KILONEWTONSPERCUBICMETER, "to");
                BaseUtil.GetConversionUnit(UnitsEnum.NEWTONSPERSQUAREMILLIMETER, "to");
                BaseUtil.GetConversionUnit(UnitsEnum.NEWTONSPERSQUAREMILLIMETER, "to");
            }

            // The dynamic argument must expose a name member and a "class" indexer entry whose
            // Value holds the strings used below.
            var materialName = seldezaMaterial.name.Value;
            var materialClass = seldezaMaterial["class"].Value;

            // An existing material with the same name is duplicated with a "_new" suffix. The copy
            // keeps the source's class, category and color, and none of them are set here.
            Material sourceMaterial = MaterialUtil.GetRevitMaterialFromName(doc, materialName);
            if (sourceMaterial != null)
            {
                material = sourceMaterial.Duplicate(sourceMaterial.Name + "_new");

            }
            else
            {
                // A new material is colored red, and it gets the Metal class and category only
                // when the incoming class is "steel".
                ElementId materialId = Material.Create(doc, materialName);

                material = doc.GetElement(materialId) as Material;

                material.Color = new Color((byte)255, (byte)0, (byte)0); // Red as seen in the interface

                if (materialClass == "steel")
                {
                    material.MaterialClass = "Metal";
                    material.MaterialCategory = "Metal";
                }
            }

            // Committing before returning keeps the duplicate or new material in the document for
            // the caller.
            transaction.Commit();

            return material;
        }

        private static Material GetRevitMaterialFromName(Document doc, string name)
        {
            FilteredElementCollector materialCollector = new FilteredElementCollector(doc);

            materialCollector.WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Materials));

            // Names are compared exactly and case-sensitively. The first match in collector order
            // is returned, and null is returned when none matches.
            var materialsWithName = materialCollector.Where((element) => element.Name == name);

            if (materialsWithName.Count() == 0)
            {
                return null;
            }

            return materialsWithName.First() as Material;
        }
    }
}
