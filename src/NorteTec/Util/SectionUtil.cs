/*
 * Scales a section measurement (length, area or moment of inertia) by a factor picked by unit
 * system, and reads a section object's Value, giving 0 when the object is null.
 */
using System;
using System.Linq;
using NorteTec.Models;

namespace NorteTec.Util
{
    public partial class SectionUtil
    {
        private double GetConvertedValue(string unit, string unit_system, double value)
        {
            //convert the value based on unit: things like section length, moment of inertia, etc.
            double numVal = 1;

            // The comparison ignores case, and any system other than "metric" takes the inch-based
            // branch below.
            if (unit_system.ToLower() == "metric")
            {
                // The unit checks are exact and case-sensitive, so "Area" matches none of them.
                if (unit == "section_length")
                {
                    numVal = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS, "to");
                }
                if (unit == "area")
                {
                    numVal = BaseUtil.GetConversionUnit(UnitsEnum.SQUAREMILLIMETERS, "to");
                }
                if (unit == "moment_of_inertia")
                {
                    numVal = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERSTOTHEFOURTHPOWER, "to");
                }
            }
            else
            {
                if (unit == "section_length")
                {
                    numVal = BaseUtil.GetConversionUnit(UnitsEnum.INCHES, "to");
                }
                if (unit == "area")
                {
                    numVal = BaseUtil.GetConversionUnit(UnitsEnum.SQUAREINCHES, "to");
                }
                if (unit == "moment_of_inertia")
                {
                    numVal = BaseUtil.GetConversionUnit(UnitsEnum.INCHESTOTHEFOURTHPOWER, "to");
                }
            }
            // An unrecognized unit leaves the factor at 1, so value 5 with unit "weight" returns 5
            // unchanged.
            return value * numVal;
        }
        // reads the value from the section object
        public double GetSectionValue(dynamic section_obj)
        {
            double value = 0;
            // read section value if it's not null
            if (section_obj != null)
            {
                // Value is looked up at run time through dynamic binding and assigned to a double.
                value = section_obj.Value;
            }
            return value;

        }
    }
}
