/*
 * Holds two maps of doubles, one keyed by Revit XYZ points and one by strings.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace NorteTec.Models
{
    public class DesignVisualizationMembers
    {
        public Dictionary<XYZ, double> DisplayDict { set; get; }
        public Dictionary<string, double> MemberPropertyDict { set; get; }

    }
}
