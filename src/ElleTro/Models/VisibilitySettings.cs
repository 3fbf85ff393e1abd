using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ElleTro.Models
{
    /// <summary>
    /// What the analysis results show in the Revit view ("Nodes", "Members", "Meshed Plates"),
    /// and the direct shapes made for the plates (meshed or not), kept to remove them later.
    /// </summary>
    public class VisibilitySettings
    {
        public static List<string> VisibilityList { get; set; } = new List<string> { "Nodes", "Members", "Meshed Plates" };

        public static List<ElementId> MeshElementIdList { get; set; } = new List<ElementId>();
    }
}
