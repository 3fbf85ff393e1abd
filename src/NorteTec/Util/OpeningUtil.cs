/*
 * Finds which coordinate is constant across a wall's points and returns the opening points lying
 * in that plane. When no opening point lies exactly in the plane, it projects them onto it
 * instead, merging points that collapse to the same spot.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorteTec.Util
{
    public class OpeningUtil
    {
        /// <summary>
        /// Axes are checked in the order Y, X, Z, so when several are constant (for example, all
        /// wall points identical) Y wins. If no axis is constant, an empty list is returned.
        /// </summary>
        public static List<XYZ> GetCenterlinesPoints(List<XYZ> wall_points , List<XYZ> openingPoints)
        {
            // An empty wall_points list throws an IndexOutOfRangeException here.
            XYZ firstPoint = wall_points.ToArray()[0];
            double firstX = firstPoint.X;
            double firstY = firstPoint.Y;
            double firstZ = firstPoint.Z;
            bool allXEqual = true;
            bool allYEqual = true;
            bool allZEqual = true;
            for (int i = 1; i < wall_points.Count; i++)
            {
                if (wall_points[i].X != firstX)
                {
                    allXEqual = false;  
                }
                if (wall_points[i].Y != firstY)
                {
                    allYEqual = false;
                }
                if (wall_points[i].Z != firstZ)
                {
                    allZEqual = false;
                }

            }
            Console.WriteLine(allXEqual.ToString()+","+ allYEqual.ToString()+","+ allZEqual.ToString()); // wall points 
            var openingPointsInternalRecord = new List<XYZ>();

           
           
            if (allYEqual)
            {
               // Points are matched with exact double equality, so a point off the plane by
               // rounding error does not count as lying on it.
               var matchingPoints = openingPoints.Where(p => p.Y == firstY).ToList();
                if (matchingPoints.Count == 0)
                {
                    // Grouping on the two free coordinates removes duplicates created by the
                    // projection: with wall Y = 5, opening points (1, 5.2, 0) and (1, 5.4, 0) both
                    // become the single point (1, 5, 0).
                    var groupedPoints = openingPoints.GroupBy(x => new { x.X, x.Z });
                    foreach (var group in groupedPoints)
                    {
                        openingPointsInternalRecord.Add(new XYZ(group.Key.X, wall_points[0].Y, group.Key.Z));
                    }
                    
                }
                else
                {
                    openingPointsInternalRecord = matchingPoints;
                }

            }
            else if (allXEqual)
            {
               var matchingPoints =openingPoints.Where(p => p.X==firstX).ToList();
                if (matchingPoints.Count==0)
                {
                    var groupedPoints = openingPoints.GroupBy(x => new { x.Y, x.Z });
                    foreach (var group in groupedPoints)
                    {
                        openingPointsInternalRecord.Add(new XYZ(wall_points[0].X, group.Key.Y, group.Key.Z));
                    }
                }
                else
                {
                    openingPointsInternalRecord = matchingPoints;
                }
            }
            else if (allZEqual)
            {
                var matchingPoints = openingPoints.Where(p => p.Z == firstZ).ToList();
                if (matchingPoints.Count == 0)
                {
                    var groupedPoints = openingPoints.GroupBy(x => new { x.X, x.Y });
                    foreach (var group in groupedPoints)
                    {
                        openingPointsInternalRecord.Add(new XYZ(group.Key.X, group.Key.Y,wall_points[0].Z));
                    }
                }
                else
                {
                    openingPointsInternalRecord = matchingPoints;
                }
            }

            return openingPointsInternalRecord;
        }
    }
}
