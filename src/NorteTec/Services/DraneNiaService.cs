/*
 * Holds per-instance Revit level state and three static unit-system strings for a partial service
 * class.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using NorteTec.Models;
using System.Security;
using Newtonsoft.Json;
using SkyCivAPI;
using Autodesk.Revit.UI.Selection;
using System.Windows.Media.Media3D;
using System.Windows;
using ClosedXML.Excel;

namespace NorteTec.Services
{
    public partial class DraneNiaService
    {
        public Level SkyCivlevel = null;
        /// <summary>
        /// These three fields are static, so every instance shares one value, and each stays null
        /// until assigned.
        /// </summary>
        public static string unit_system;
        public static string skyciv_unit_system;
        public static string revit_unit_system;
    }
}
