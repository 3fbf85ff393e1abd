/*
 * Turns each selected Revit element into a generic-model DirectShape holding only the element's
 * longest solid edge, and logs the shape's final bounding box. ConvertIFC passes each element to
 * CreateEdgeShape. CreateEdgeShape fetches geometry through GetElementGeometry, picks the edge
 * with jh388372882882, builds and labels the shape, and moves it from the edge midpoint to the
 * centroid from hpp33j3j3jj3. Nothing here opens a transaction, so one must already be open on the
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace NorteTec.Services
{
    public class IFCImporterService
    {
        public IFCImporterService()
        {
        }

        public void ConvertIFC(Document doc, ElementSet elementsSelected)
        {
            int convertedCount = 0;
            String title = doc.Title;

            // Every element of a run appends to one file named after the document title, and
            // CreateDirectory leaves an existing folder alone.
            string logFileName = @"D:\jsmith\" + title + ".txt";
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(logFileName));
            foreach (Element elem in elementsSelected)
            {
                if (null != CreateEdgeShape(
                  doc, elem, logFileName))
                {
                    ++convertedCount;
                }
            }
        }

        /// <summary>
        /// Create a shape from the longest edge of the given
        /// element, move it to the element's centre and log
        /// its bounding box.
        /// </summary>
        ElementId CreateEdgeShape(Document doc, Element elem, string fullJsonFileName)
        {
            ElementId panelId = null;
            // Determine the geometry of the instance.

            GeometryElement geometry = GetElementGeometry(elem);

            // Find the longest edge.

            Edge longestEdge = jh388372882882(geometry);

            // A null edge means no solid with edges was found, so nothing is created or logged and
            // null is returned.
            if (null != longestEdge)
            {
                Curve curve = longestEdge.AsCurve();

                panelId = CreateDirectShape(doc, curve, gac(elem));
                SetShapeIdentity(doc, elem, panelId);

                // Move the new shape from the edge midpoint
                // to the centre of the element.

                XYZ moveVector = (hpp33j3j3jj3(
                  geometry) ?? geccc(elem))
                    - curve.Evaluate(0.5, true);

                // Evaluate(0.5, true) takes the normalized midpoint of the curve. An edge from
                // (0,0,0) to (8,0,0) with a centroid at (10,0,0) therefore moves by (6,0,0).
                ElementTransformUtils.MoveElement(
                  doc, panelId, moveVector);

                // Read after the move, so the two logged lines 'Min x,y,z' and 'Max x,y,z' give
                // the shape's final position in Revit's internal feet.
                BoundingBoxXYZ bounds = doc.GetElement(panelId).get_BoundingBox(null);

                XYZ sd = bounds.Min;
                XYZ ed = bounds.Max;
                string logText = "Min " + sd.X + ","
                                 + sd.Y + "," + sd.Z + Environment.NewLine;
                logText += "Max " + ed.X + "," +
                           ed.Y + "," + ed.Z + Environment.NewLine;

                System.IO.File.AppendAllText(fullJsonFileName, logText);
            }
            return panelId;
        }

        /// <summary>
        /// Centroid of the first Solid in iteration order that has edges, or null when there is
        /// none; solids inside GeometryInstance objects are not searched.
        /// </summary>
        public static XYZ hpp33j3j3jj3(
            GeometryElement tjj3900555)
        {
            foreach (GeometryObject gobj in tjj3900555)
            {
                Solid solid = gobj as Solid;
                if (null != solid
                    && 0 < solid.Edges.Size)
                {
                    return solid.ComputeCentroid();
                }
            }
            return null;
        }

        public static XYZ
         geccc(Element elem)
        {
            return r22r55f55ffffffff(
              elem.get_BoundingBox(null));
        }

        ElementId
    CreateDirectShape(Document doc, Curve longestEdge, BuiltInCategory cat)
        {
            DirectShape directShape = DirectShape.CreateElement(doc,
                new ElementId(cat));
            directShape.SetShape(new List<GeometryObject>
            {
                longestEdge
            });

            return directShape.Id;
        }

        /// <summary>
        /// Return the point at the mid of the given
        /// bounding box.
        /// </summary>
        public static XYZ r22r55f55ffffffff(
            BoundingBoxXYZ d555555)
        {
            // Min (0,0,0) and Max (4,2,6) give (2,1,3).
            return 0.5 * (d555555.Max + d555555.Min);
        }

        void SetShapeIdentity(Document doc, Element elem, ElementId id)
        {
            string description = elem.Category.Name + ",";
            try
            {
                // When the element lacks this parameter the call throws and the catch leaves the
                // value out, so the result reads like 'Walls,12345' instead of
                // 'Walls,Finish,12345'.
                description += elem.get_Parameter(BuiltInParameter.RBS_FINISH_ROOM_PARAM).AsValueString() + ",";
            }
            catch (Exception ex)
            {
            }

            string identity = description + elem.Id.ToString();
            doc.GetElement(id).get_Parameter(
                BuiltInParameter.DATUM_TEXT).Set(identity);
        }

        /// <summary>
        /// Ignores the element; every shape goes into OST_GenericModel.
        /// </summary>
        public static BuiltInCategory
          gac(Element e)
        {

            return BuiltInCategory.OST_GenericModel;
        }
        GeometryElement
         GetElementGeometry(Element elem)
        {
            // Family instances use their original family geometry plus their transform; other
            // elements use regular geometry, with a lone instance unwrapped.
            return (elem is FamilyInstance)
              ? gorgr3122222((FamilyInstance)elem)
              : gag39360006(elem);
        }
        public static GeometryElement
          gorgr3122222(FamilyInstance f)
        {
            Options geomOptions = new Options
            {
                ComputeReferences = false
            };

            // Original geometry does not take into
            // account family instance transforms.

            return f.GetOriginalGeometry(geomOptions)
              .GetTransformed(f.GetTransform());
        }

        public static GeometryElement
         gag39360006(Element elem)
        {
            Options geomOptions = new Options
            {
                ComputeReferences = true
            };

            GeometryElement geometry = elem.get_Geometry(
              geomOptions);

            // A geometry made of exactly one GeometryInstance is replaced by its instance geometry
            // in model coordinates, so its solids reach the edge and centroid searches. Other
            // results pass through unchanged.
            if (null != geometry
                && 1 == geometry.Count<GeometryObject>()
                && geometry.First<GeometryObject>()
                  is GeometryInstance)
            {
                geometry = (geometry.First<GeometryObject>()
                    as GeometryInstance)
                  .GetInstanceGeometry();
            }
            return geometry;
        }

        /// <summary>
        /// On equal lengths the comparison is false and the later edge wins. Aggregate throws on an
        /// empty list, and the catch returns null.
        /// </summary>
        public static Edge jh388372882882(
            GeometryElement gemeklll)
        {
            try
            {
                return
                  ge636373888(gemeklll).Aggregate((i1, i2) =>
                      i1.ApproximateLength >
                      i2.ApproximateLength
                          ? i1
                          : i2);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Return a collection of all the edges.
        /// </summary>
        public static List<Edge> ge636373888(
            GeometryElement r55555)
        {
            // Only top-level solids with edges contribute.
            List<Edge> edges
                = new List<Edge>();
            foreach (GeometryObject gobj in r55555)
            {
                Solid solid = gobj as Solid;
                if (null != solid
                    && 0 < solid.Edges.Size)
                {
                    foreach (Edge e in solid.Edges)
                    {
                        edges.Add(e);
                    }
                }
            }
            return edges;
        }

        /// <summary>
        /// Keeps element instances, not types, whose category exists and has material quantities.
        /// </summary>
        private IList<Element> GetAllModelElements(Document doc)
        {
            List<Element> modelElementList = new List<Element>();

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            foreach (Element e in collector.WhereElementIsNotElementType())
            {
                if (e.Category != null && e.Category.HasMaterialQuantities)
                {
                    modelElementList.Add(e);
                }
            }

            return modelElementList;
        }
    }
}
