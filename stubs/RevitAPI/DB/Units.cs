// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): units and their conversion.
// Internal units are Revit's real ones: feet, radians, kg·ft/s² for force.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
        public override bool Equals(object obj) => obj is ForgeTypeId o && o.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
    }

    public static class UnitTypeId
    {
        /// <summary>
        /// These ids are bare names, while Revit's UnitTypeId values hold longer qualified schema
        /// identifiers, so TypeId strings made here do not match Revit's.
        /// </summary>
        public static readonly ForgeTypeId Feet = new ForgeTypeId("feet");
        public static readonly ForgeTypeId Inches = new ForgeTypeId("inches");
        public static readonly ForgeTypeId Meters = new ForgeTypeId("meters");
        public static readonly ForgeTypeId Millimeters = new ForgeTypeId("millimeters");
        public static readonly ForgeTypeId SquareMillimeters = new ForgeTypeId("squareMillimeters");
        public static readonly ForgeTypeId SquareInches = new ForgeTypeId("squareInches");
        public static readonly ForgeTypeId MillimetersToTheFourthPower = new ForgeTypeId("millimetersToTheFourthPower");
        public static readonly ForgeTypeId InchesToTheFourthPower = new ForgeTypeId("inchesToTheFourthPower");
        public static readonly ForgeTypeId KilonewtonsPerCubicMeter = new ForgeTypeId("kilonewtonsPerCubicMeter");
        public static readonly ForgeTypeId NewtonsPerSquareMillimeter = new ForgeTypeId("newtonsPerSquareMillimeter");
        public static readonly ForgeTypeId PoundsForcePerCubicFoot = new ForgeTypeId("poundsForcePerCubicFoot");
        public static readonly ForgeTypeId KipsPerSquareInch = new ForgeTypeId("kipsPerSquareInch");
        public static readonly ForgeTypeId Radians = new ForgeTypeId("radians");
        public static readonly ForgeTypeId KipFeet = new ForgeTypeId("kipFeet");
        public static readonly ForgeTypeId KilonewtonMeters = new ForgeTypeId("kilonewtonMeters");
        public static readonly ForgeTypeId Megapascals = new ForgeTypeId("megapascals");
        public static readonly ForgeTypeId KipsPerSquareFoot = new ForgeTypeId("kipsPerSquareFoot");
        public static readonly ForgeTypeId KilonewtonsPerMeter = new ForgeTypeId("kilonewtonsPerMeter");
        public static readonly ForgeTypeId Kilonewtons = new ForgeTypeId("kilonewtons");
        public static readonly ForgeTypeId Kips = new ForgeTypeId("kips");
        public static readonly ForgeTypeId KipsPerFoot = new ForgeTypeId("kipsPerFoot");
    }

    public static class UnitUtils
    {
        const double Foot = 0.3048;          // m
        const double Newton = 1 / Foot;      // kg·ft/s² in one N
        const double PoundForce = 4.4482216152605 * Newton;

        // How many of the unit make one internal unit.
        static readonly Dictionary<string, double> perInternal = new Dictionary<string, double>
        {
            ["feet"] = 1,
            ["inches"] = 12,
            ["meters"] = Foot,
            ["millimeters"] = Foot * 1000,
            ["squareMillimeters"] = Foot * Foot * 1e6,
            ["squareInches"] = 144,
            ["millimetersToTheFourthPower"] = System.Math.Pow(Foot * 1000, 4),
            ["inchesToTheFourthPower"] = System.Math.Pow(12, 4),
            ["radians"] = 1,
            ["kilonewtons"] = 1 / (1000 * Newton),
            ["kips"] = 1 / (1000 * PoundForce),
            ["kilonewtonMeters"] = Foot / (1000 * Newton),
            ["kipFeet"] = 1 / (1000 * PoundForce),
            ["kilonewtonsPerMeter"] = 1 / (1000 * Newton) / Foot,
            ["kipsPerFoot"] = 1 / (1000 * PoundForce),
            ["kilonewtonsPerCubicMeter"] = 1 / (1000 * Newton * Foot * Foot * Foot),
            ["poundsForcePerCubicFoot"] = 1 / PoundForce,
            ["newtonsPerSquareMillimeter"] = 1 / Newton / (Foot * Foot * 1e6),
            ["megapascals"] = 1 / Newton / (Foot * Foot * 1e6),
            ["kipsPerSquareInch"] = 1 / (1000 * PoundForce) / 144,
            ["kipsPerSquareFoot"] = 1 / (1000 * PoundForce),
        };

        /// <summary>
        /// A unit id missing from the table throws KeyNotFoundException in this stub, where Revit
        /// throws its own ArgumentException for a unit it cannot convert.
        /// </summary>
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * perInternal[unitTypeId.TypeId];

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / perInternal[unitTypeId.TypeId];
    }
}
