using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ElleTro.Extensions;
using NorteTec.Util;
using SkyCivAPI.Models;

namespace NorteTec.Extensions
{
    public static class WallExtensions
    {
        /// <summary>
        /// The holes of a wall's plate, like FindFloorOpening: one string of node ids ("12,13,14,15") for each
        /// opening of the wall's analytical panel, its corners brought onto the plane of the wall's points.
        /// Nodes not yet in the list are added to it.
        /// </summary>
        public static string[] FindSurfaceOpening(this Wall wall, Document doc, List<Node> nodes, List<XYZ> points)
        {
            AnalyticalElement analyticalElem = BaseUtil.GetAnalyticalModel(doc, wall);
            List<string> holes = new List<string>();
            foreach (CurveLoop loop in BaseUtil.GetCurveLoopsForOpenings(doc, analyticalElem))
            {
                List<XYZ> openingPoints = new List<XYZ>();
                foreach (Curve curve in loop)
                {
                    XYZ point = curve.GetEndPoint(0);
                    openingPoints.Add(new XYZ(Math.Round(point.X, 5), Math.Round(point.Y, 5), Math.Round(point.Z, 5)));
                }

                List<int> ids = new List<int>();
                foreach (XYZ point in OpeningUtil.GetCenterlinesPoints(points, openingPoints))
                {
                    int id = RevitExtensions.findID(point.X, point.Y, point.Z, nodes);
                    if (!ids.Contains(id))
                    {
                        ids.Add(id);
                    }
                }
                holes.Add(string.Join(",", ids));
            }
            return holes.ToArray();
        }
    }
}
