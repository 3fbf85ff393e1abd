/*
 * Holds an opening's start and end points, printed as "(start-end)" via NodeUtil.PointString.
 */
using Autodesk.Revit.DB;
using NorteTec.Util;

namespace NorteTec.Models
{
    public class WallOpening2d
    {
        public XYZ Start { get; set; }
        public XYZ End { get; set; }
        public override string ToString()
        {
            return $"({NodeUtil.PointString(Start)}-{NodeUtil.PointString(End)})";
        }
    };
}
