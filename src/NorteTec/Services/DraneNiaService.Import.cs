using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using NorteTec.Util;

namespace NorteTec.Services
{
    public partial class DraneNiaService
    {
        // distance under which two points count as one (Revit internal units, feet)
        public static double tol = 0.001;

        // factors from the S3D model's units to Revit's internal units, set per import by HandleSkyCivObject
        public static double length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.METERS, "to");
        public static double section_length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS, "to");
        public static double force_conv_factor = 3280.83;
        public static double line_load_conv_factor = 999.997;
        public static double area_load_conv_factor = 304.7990612;
        public static double level_conversion_factor = BaseUtil.GetConversionUnit(UnitsEnum.METERS, "to");

        // the folder the model was unzipped into (ends with a separator)
        public static string extractPathInst;
        public static List<Level> allLevels = new List<Level>();
        // ids of the members that are columns (parallel to the vertical axis)
        public static List<int> columnMembers = new List<int>();

        public static UIApplication m_revit;
        public static Application revitApp;

        // Apply the pressures of one plate as area loads on its outline
        public static void HandlePlatePressures(Document doc, dynamic structure_obj, Level level, int plate_id, IList<CurveLoop> plate_loops, Dictionary<int, ElementId> plate_loads)
        {
            dynamic pressures = structure_obj["pressures"];
            if (pressures == null)
            {
                return;
            }

            foreach (dynamic pressure in pressures)
            {
                dynamic pressureData = pressure.First;
                if (pressureData == null || Convert.ToInt32(pressureData["plate_id"].Value) != plate_id)
                {
                    continue;
                }

                XYZ force = new XYZ((double)(area_load_conv_factor * pressureData["x_mag"].Value),
                                    (double)(area_load_conv_factor * pressureData["y_mag"].Value),
                                    (double)(area_load_conv_factor * pressureData["z_mag"].Value));

                AreaLoad areaLoad = AreaLoad.Create(doc, plate_loops, force, null);
                plate_loads.Add(int.Parse(pressure.Name), areaLoad.Id);
            }
        }
    }
}
