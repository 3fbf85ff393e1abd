/*
 * Base for column shape builders. It holds the target family document and the unit system,
 * converts input lengths to feet, and looks up elements in the document by type and name.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace CreateRevitFamilies.RvtFamily.Type
{
    public class FamilyCreateColumnBaseShape
    {
        public string FamilyName { get; set; }
        public Autodesk.Revit.DB.Document FamilyDoc { get; set; }
        public double ConversionFactor { get; set; } = 1;
        public string UnitSystem { get; set; } = "metric";

        /// <summary>
        /// A nonzero convFactor is used and stored as given. Zero picks 1/304.8 for "metric"
        /// (millimetres) and 1/12 otherwise. For example, 500 metric gives about 1.64 feet. In
        /// every case ConversionFactor keeps the factor last used.
        /// </summary>
        public double ConvertValue(double valueToBeConverted, double convFactor = 0)
        {
            if (convFactor != 0)
            {
                ConversionFactor = convFactor;
            }
            else
            {
                if (UnitSystem == "metric")
                {
                    ConversionFactor = 0.0032808398950131233;
                }
                else
                {
                    ConversionFactor = 0.08333333333333333;
                }
            }
            return valueToBeConverted * ConversionFactor;
        }

        /// <summary>
        /// Scales the same way as ConvertValue's default but leaves ConversionFactor unchanged:
        /// 609.6 metric gives 2.0.
        /// </summary>
        public double mmToFeet(double mmVal)
        {
            if (UnitSystem == "metric")
                return mmVal / 304.800;
            else
                return mmVal / 12.0;
        }

        public void CalculateConversionFactor(string unit_system)
        {
            if (unit_system == "metric")
                ConversionFactor = 0.0032808398950131233;
            else
                ConversionFactor = 0;
        }

        public Element findElement(System.Type targetType, string targetName)
        {
            ElementClassFilter filter = new ElementClassFilter(targetType);


            FilteredElementCollector collector = new FilteredElementCollector(FamilyDoc);
            collector.WherePasses(filter);

            // Names match exactly or after dots are removed from both, so "W10.5" matches "W105".
            IEnumerable<Element> queryOfTypeA = from element in collector where element.Name == targetName || element.Name.Replace(".", "") == targetName.Replace(".", "") select element;

            List<Element> levelElements = queryOfTypeA.Cast<Element>().ToList<Element>();
            
            // Returns the first match; if nothing matches, indexing the empty list throws
            // ArgumentOutOfRangeException.
            return levelElements[0];            
        }
    }   
    
}
