/*
 * Builds a rectangular column family from a dynamic section description and saves it as an .rfa
 * file next to the project file. Execute reads b and h from the first polygon, opens one
 * transaction on the family document and calls, in order, AddReferencePlanes, CreateSolid,
 * AddAlignments, AddParameters and AddDimensions before committing and saving. AddReferencePlanes
 * fills the shared pts array that CreateProfileRectShape later reads, so it must run before
 * CreateSolid. AddParameters must also run before AddDimensions, which looks up the "b" and "h"
 * parameters by name to label its dimensions.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using CreateRevitFamilies.Models;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Document = Autodesk.Revit.DB.Document;

namespace CreateRevitFamilies.RvtFamily.Type
{
    /// <summary>
    /// Column shape whose profile is the axis-aligned bounding rectangle of the first polygon's
    /// points, even when those points describe another outline.
    /// </summary>
    public class FamilyCreateColumnRectShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        /// <summary>
        /// Kept so CreateProfileRectShape can build curve arrays through the application's Create
        /// factory.
        /// </summary>
        private Application _rvtApp;
        /// <summary>
        /// Both documents are assigned in Execute, so every helper below depends on Execute having
        /// started.
        /// </summary>
        private Document _rvtDoc;
        private Document _fDoc;

        /// <summary>
        /// Family dimensions in the family document's internal units: Execute fills b and h through
        /// mmToFeet, and AddParameters writes b, h, t and tb into the new parameters.
        /// </summary>
        private double h;
        private double b;
        private double t;
        private double tb;

        /// <summary>
        /// Array copy of points made at the end of AddReferencePlanes; CreateProfileRectShape takes
        /// its min and max X and Y to draw the rectangle.
        /// </summary>
        XYZ[] pts;

        /// <summary>
        /// Profile points of the first polygon after ConvertValue, all with Z = 0.
        /// </summary>
        private List<XYZ> points;

        /// <summary>
        /// FamilyCreate Constructor
        /// </summary>
        /// <param name="unit_system"></param>
        /// <param name="family_name"></param>
        public FamilyCreateColumnRectShape(string unit_system, string family_name)
        {
            // UnitSystem is also read by CreateSolid, where the exact string "metric" selects the
            // extrusion height.
            UnitSystem = unit_system;

            FamilyName = family_name;

            // Computes ConversionFactor, which CreateSolid divides by when it rounds the offset to
            // the Front plane.
            CalculateConversionFactor(unit_system);
        }

        // =============================
        public Result Execute(FamilyCreationModel familyCreationModel)
        {
            // Create a Family -----------------

            // get Revit, family & project doc from importDataModel
            _rvtApp = familyCreationModel.RevitApp;
            // Each of these locals shadows a field of the same name, and the fields are then
            // assigned from them just below.
            Document _rvtDoc = familyCreationModel.RevitDoc;
            Document _fDoc = familyCreationModel.FamilyDoc;
            //
            dynamic section = familyCreationModel.Section;
            //
            this._rvtDoc = _rvtDoc;
            this._fDoc = _fDoc;

            // FamilyDoc is set as well as _fDoc, so the inherited members and this class work on
            // the same family document.
            this.FamilyDoc = _fDoc;

            
            //
            List<string> rei_insertion_data_L = new List<string>();


            //
            string saveFileName = FamilyName;

            // Joins the project file's directory with FamilyName and ".rfa"; SaveAs below
            // overwrites any existing file at that path.
            string saveFilePath = Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + saveFileName + ".rfa";


            // open an Active transaction
            Transaction trans = new Transaction(_fDoc, "Create Sectional Family");

            // Every element change below, including deleting and recreating reference planes,
            // happens inside this one transaction, which is committed before SaveAs.
            trans.Start();


            // read section dimensions
            var aux = section["aux"];
            dynamic polygons = aux["polygons"];
            // Only the first polygon's "b" and "h" entries are read, and .Value takes the raw
            // number out of the dynamic entry before it goes to mmToFeet.
            dynamic dimensions = polygons[0]["dimensions"];
            b = mmToFeet(dimensions["b"]["value"].Value);
            h = mmToFeet(dimensions["h"]["value"].Value);


            // add reference planes
            AddReferencePlanes(section);


            //Create 3D shpae
            Extrusion pBox = CreateSolid(section);
            // Takes the extrusion just built so its top and bottom faces can be locked to the
            // levels.
            AddAlignments(pBox);

            // Add Family Type & Shared Parameters
            AddParameters(section);

            
            // Add Dimensions  
            AddDimensions();

            //
            trans.Commit();

            //  saving the file ---------------------
            _fDoc.SaveAs(saveFilePath, new SaveAsOptions { OverwriteExistingFile = true });



            return Result.Succeeded;
        }


        // Add Reference Planes
        private void AddReferencePlanes(dynamic section)
        {
            // These three locals are not read again; the loop below reads aux["polygons"]
            // directly.
            var aux = section["aux"];     
            dynamic polygons = aux["polygons"];
            dynamic dimensions = polygons[0]["dimensions"];
            
            //
            points = new List<XYZ>();
            int j = 1;
            // j counts the polygons, so only the first one (j == 1) supplies points; points from
            // any later polygon are ignored.
            foreach (dynamic polygon in aux["polygons"])
            {
                if(j == 1)
                {
                    foreach (dynamic bar in polygon["points_centroid_shifted"])
                    {
                        // Keeps only the points whose third entry is "regular" or
                        // "filletStartEnd"; X and Y pass through ConvertValue.
                        if (bar[2] == "regular" || bar[2] == "filletStartEnd")
                        {
                            points.Add(new XYZ(ConvertValue(bar[0].Value), ConvertValue(bar[1].Value), 0));
                        }
                    }
                }
                j++;
            }

            pts = points.ToArray();

            //  _________________________________
            // create the reference planes
            var level = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            // Bounding box of the kept points; if no point matched, Min and Max throw
            // InvalidOperationException because pts is empty.
            var minY = pts.Select(p => p.Y).Min();
            var maxY = pts.Select(p => p.Y).Max();
            var minX = pts.Select(p => p.X).Min();
            var maxX = pts.Select(p => p.X).Max();

            // Example: points spanning Y from -1 to 1 put this plane at Y = 0, with its ends
            // keeping their original X and Z.
            var refPlaneCenterFB = findElement(typeof(ReferencePlane), "Center (Front/Back)") as ReferencePlane;
            //
            var oldXYZ = new XYZ(refPlaneCenterFB.BubbleEnd.X, (minY + maxY)/2, refPlaneCenterFB.BubbleEnd.Z);
            var oldXYZ2 = new XYZ(refPlaneCenterFB.FreeEnd.X, (minY + maxY) / 2, refPlaneCenterFB.FreeEnd.Z);

            // The old plane is deleted and a new one is made through the two shifted end points on
            // the "Lower Ref. Level" plan view, then given the old name so that later findElement
            // lookups by name find it.
            _fDoc.Delete(refPlaneCenterFB.Id);

            refPlaneCenterFB = _fDoc.FamilyCreate.NewReferencePlane(oldXYZ, oldXYZ2, XYZ.BasisZ, level);
            refPlaneCenterFB.Name = "Center (Front/Back)";

            var refPlaneCenterLR = findElement(typeof(ReferencePlane), "Center (Left/Right)") as ReferencePlane;
            // The same recreation as above for the left/right center, placed at the X midpoint of
            // the bounding box.
            oldXYZ = new XYZ((minX + maxX)/2, refPlaneCenterLR.BubbleEnd.Y, refPlaneCenterLR.BubbleEnd.Z);
            oldXYZ2 = new XYZ((minX + maxX) / 2, refPlaneCenterLR.FreeEnd.Y, refPlaneCenterLR.FreeEnd.Z);

            _fDoc.Delete(refPlaneCenterLR.Id);

            refPlaneCenterLR = _fDoc.FamilyCreate.NewReferencePlane(oldXYZ, oldXYZ2, XYZ.BasisZ, level);
            refPlaneCenterLR.Name = "Center (Left/Right)";


            //
            var refplaneF = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            var refplaneB = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            //
            oldXYZ = new XYZ(refplaneB.BubbleEnd.X, maxY, refplaneB.BubbleEnd.Z);
            oldXYZ2 = new XYZ(refplaneB.FreeEnd.X, maxY, refplaneB.FreeEnd.Z);

            _fDoc.Delete(refplaneB.Id);

            refplaneB = _fDoc.FamilyCreate.NewReferencePlane(oldXYZ, oldXYZ2, XYZ.BasisZ, level);
            refplaneB.Name = "Back";

            // Front is moved in place by editing its end points instead of being recreated;
            // CreateSolid later aligns the solid's minimum Y to this plane.
            refplaneF.BubbleEnd = new XYZ(refplaneF.BubbleEnd.X, minY, refplaneF.BubbleEnd.Z);
            refplaneF.FreeEnd = new XYZ(refplaneF.FreeEnd.X, minY, refplaneF.FreeEnd.Z);


            //
            var refplaneL = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            var refplaneR = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            //
            oldXYZ = new XYZ(minX, refplaneL.BubbleEnd.Y, refplaneL.BubbleEnd.Z);
            oldXYZ2 = new XYZ(minX, refplaneL.FreeEnd.Y, refplaneL.FreeEnd.Z);

            _fDoc.Delete(refplaneL.Id);

            refplaneL = _fDoc.FamilyCreate.NewReferencePlane(oldXYZ, oldXYZ2, XYZ.BasisZ, level);
            refplaneL.Name = "Left";

            //
            oldXYZ = new XYZ(maxX, refplaneR.BubbleEnd.Y, refplaneR.BubbleEnd.Z);
            oldXYZ2 = new XYZ(maxX, refplaneR.FreeEnd.Y, refplaneR.FreeEnd.Z);

            _fDoc.Delete(refplaneR.Id);

            refplaneR = _fDoc.FamilyCreate.NewReferencePlane(oldXYZ, oldXYZ2, XYZ.BasisZ, level);
            refplaneR.Name = "Right";
        }


        private Extrusion CreateSolid(dynamic section)
        {

            // Depends on pts, which AddReferencePlanes has already filled.
            CurveArrArray curveArrayArray = CreateProfileRectShape(section);


            var aux = section["aux"];
           

            dynamic centroid_point = aux["centroid_point"];

            // Crear el plano de referencia 
            ReferencePlane refPlane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;
            // The extrusion is sketched on the plane of the reference plane named "Reference
            // Plane".
            SketchPlane sketchPlane = SketchPlane.Create(_fDoc, refPlane.GetPlane());

            // get extrusion heigth
            double heigth = UnitSystem == "metric" ? ConvertValue(4000) : ConvertValue(157.4803);

            // Crear Extrussion
            Boolean isIsoltaed = true;
            // Solid extrusion (first argument true) of the single rectangular loop, with the
            // height chosen above after ConvertValue.
            Extrusion box = _fDoc.FamilyCreate.NewExtrusion(isIsoltaed, curveArrayArray, sketchPlane, heigth);



            // Mover al plano de referencia Front
            // Calcular los límites
            ElementId elementId = box.OwnerViewId;
            // The bounding box is taken in the extrusion's owner view.
            View view_ = (View)_fDoc.GetElement(elementId);


            // Para desplazar basado en el eje Y
            double llslhrSketch = box.get_BoundingBox(view_).Min.Y - (findElement(typeof(ReferencePlane), "Front") as ReferencePlane).BubbleEnd.Y;

            // Divides by ConversionFactor and rounds to two decimals, and ConvertValue below turns
            // the result back into internal units, so the move is the rounded offset. Example: an
            // offset that rounds to 0.25 moves the box by -ConvertValue(0.25) in Y.
            llslhrSketch = Math.Round(llslhrSketch / ConversionFactor, 2);


            XYZ translation = new XYZ(0, -ConvertValue(llslhrSketch), 0);
            // Moving by the negative offset brings the box's minimum Y onto the Front plane.
            ElementTransformUtils.MoveElement(_fDoc, box.Id, translation);


            return box;
        }



        // RectShape
        private CurveArrArray CreateProfileRectShape(dynamic section)
        {
            var aux = section["aux"];

            var minY = pts.Select(p => p.Y).Min();
            var maxY = pts.Select(p => p.Y).Max();
            var minX = pts.Select(p => p.X).Min();
            var maxX = pts.Select(p => p.X).Max();


            // Rectangle corners in order; the fifth point repeats the first so the loop below
            // closes the outline.
            XYZ[] points = new XYZ[5]{
            new XYZ(minX, maxY, 0),
            new XYZ(minX, minY, 0),
            new XYZ(maxX, minY, 0),
            new XYZ(maxX, maxY, 0),
            new XYZ(minX, maxY, 0) // Cierra el rectángulo
            };

            // num = 4, so four lines are made, each from point i to point i + 1; the last one
            // returns to the start.
            int num = points.Length - 1;

            // Crear las líneas del perfil
            CurveArray profile = _rvtApp.Create.NewCurveArray();

            for (int i = 0; i < num; i++)
            {
                Line line = Line.CreateBound(points[i], points[i + 1]);
                profile.Append(line);
            }

            // Crear CurveArrayArray
            CurveArrArray curveArrayArray = _rvtApp.Create.NewCurveArrArray();
            // A single closed loop with no inner loops, so the profile has no holes.
            curveArrayArray.Append(profile);

            return curveArrayArray;
        }




        // ===============================
        // alignments

        private void AddAlignments(Extrusion pBox)
        {
            // -----------------------
            // #1 Alignment: align top face with Upper Ref Level

            var view_Front = findElement(typeof(View), "Front" ) as View;

            // Obtenemos los elementos
            var level_top = findElement(typeof(Level), "Upper Ref Level") as Level;

            // ... Buscamos la cara 
            XYZ arg_1 = new XYZ(0, 0, 1);
            // findFace returns the first planar face whose normal is close to +Z; if none is
            // found, reading .Reference throws NullReferenceException.
            Reference reference_1 = (findFace(pBox, arg_1)).Reference;

            // Locks the top face to Upper Ref Level in the Front view, so the column height
            // follows that level.
            _fDoc.FamilyCreate.NewAlignment(view_Front, level_top.GetPlaneReference(), reference_1);



            // -----------------------
            // #2 Alignment: align bottom face with Lower Reference Level

            // Obtenemos los elementos
            var level_bot = findElement(typeof(Level), "Lower Ref. Level") as Level;

            // ... Buscamos la cara 
            XYZ arg_2 = new XYZ(0, 0, -1);
            // The bottom face, with normal -Z, is found the same way as the top face.
            Reference reference_2 = (findFace(pBox, arg_2)).Reference;

            // Creamos el alineamiento
            _fDoc.FamilyCreate.NewAlignment(view_Front, level_bot.GetPlaneReference(), reference_2);




            // Prueba
            var dim_lbl = findElement(typeof(ViewPlan), "Lower Ref. Level") as ViewPlan;


            //
            var dim_right = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            var dim_left= findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            var dim_front = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            var dim_back = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
        }



        // Create parameters  ------------------------------
        private void AddParameters(dynamic section)
        {
            // Type parameters (isInstance false) in the Geometry group. The parameter named "b"
            // receives field b and the one named "h" receives field h; AddDimensions relies on
            // these exact names.
            FamilyParameter h_param = _fDoc.FamilyManager.AddParameter("b", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter b_param = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter tb_param = _fDoc.FamilyManager.AddParameter("tb", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter t_param = _fDoc.FamilyManager.AddParameter("t", GroupTypeId.Geometry, SpecTypeId.Length, false);

            // Set writes to the family's current type.
            _fDoc.FamilyManager.Set(h_param, b);
            _fDoc.FamilyManager.Set(b_param, h);
            _fDoc.FamilyManager.Set(t_param, t);
            _fDoc.FamilyManager.Set(tb_param, tb);
        }

        // Dimensions
        private void AddDimensions()
        {
            // Select Plane -----------------
            var level = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            // Get Reference planes ------------
            var refplaneL = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            var refplaneR = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            var refplaneF = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            var refplaneB = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;


            // Create length dimension in plan view between left and right -------------
            XYZ p1 = refplaneL.FreeEnd;
            XYZ p2 = refplaneR.FreeEnd;

            Line line = Line.CreateBound(p1, p2);

            ReferenceArray referenceArray = new ReferenceArray();
            referenceArray.Append(refplaneL.GetReference());
            referenceArray.Append(refplaneR.GetReference());

            Dimension dimension = _fDoc.FamilyCreate.NewDimension(level, line, referenceArray);

            FamilyParameter fp = _fDoc.FamilyManager.get_Parameter("b");
            // Labeling with "b" ties the distance between the Left and Right planes to that
            // parameter.
            dimension.FamilyLabel = fp;


            // Create length dimension in plan view between front and back
            p1 = refplaneF.FreeEnd;
            // Front and Back sit at minY and maxY, so this dimension measures the extent along Y
            // and is labeled "h".
            p2 = refplaneB.FreeEnd;


            line = Line.CreateBound(p1, p2);

            referenceArray = new ReferenceArray();
            referenceArray.Append(refplaneF.GetReference());
            referenceArray.Append(refplaneB.GetReference());

            Dimension dimension_2 = _fDoc.FamilyCreate.NewDimension(level, line, referenceArray);

            FamilyParameter fp_2 = _fDoc.FamilyManager.get_Parameter("h");
            dimension_2.FamilyLabel = fp_2;

        }

        // Aux methods (family types) ------------------------
        private void addTypes()
        {
            // Values are in millimetres in the order width, depth, Tw, Td; addType converts each
            // one with mmToFeet.
            addType("600x900", 600, 900, 150, 225);
            addType("1000x300", 1000, 300, 250, 75);
            addType("600x600", 600, 600, 150, 150);
        }

        /// <summary>
        /// NewType makes the new type current, so the Set calls that follow write to it. Any of
        /// Width, Depth, Tw and Td that the family does not have is skipped without error.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {
            // This overload goes through _rvtDoc.FamilyManager, while the two-argument overload
            // below uses _fDoc.
            FamilyManager familyManager = _rvtDoc.FamilyManager;
            familyManager.NewType(name);
            FamilyParameter famParWidth = familyManager.get_Parameter("Width");
            double convertedWidth = mmToFeet(w);
            if (famParWidth != null)
            {
                familyManager.Set(famParWidth, convertedWidth);
            }
            FamilyParameter famParLength = familyManager.get_Parameter("Depth");
            double convertedHeight = mmToFeet(d);
            if (famParLength != null)
            {
                familyManager.Set(famParLength, convertedHeight);
            }

            FamilyParameter famParTw = familyManager.get_Parameter("Tw");
            double convertedTw = mmToFeet(tw);
            if (famParTw != null)
            {
                familyManager.Set(famParTw, convertedTw);
            }

            FamilyParameter famParTd = familyManager.get_Parameter("Td");
            double convertedTd = mmToFeet(td);
            if (famParTd != null)
            {
                familyManager.Set(famParTd, convertedTd);
            }
        }


        /// <summary>
        /// Same as the overload above, but sets only Width and Depth.
        /// </summary>
        private void addType(string name, double w, double d)
        {
            FamilyManager familyManager = _fDoc.FamilyManager;
            familyManager.NewType(name);
            FamilyParameter famParWidth = familyManager.get_Parameter("Width");
            double convertedWidth = mmToFeet(w);
            if (famParWidth != null)
            {
                familyManager.Set(famParWidth, convertedWidth);
            }
            FamilyParameter famParLength = familyManager.get_Parameter("Depth");
            double convertedHeight = mmToFeet(d);
            if (famParLength != null)
            {
                familyManager.Set(famParLength, convertedHeight);
            }

        }


        // find face

        //
        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            // ComputeReferences must be true, or the returned face would carry no Reference for
            // NewAlignment.
            var opt = new Options();
            opt.ComputeReferences = true;
            //
            foreach (GeometryObject gObj in pBox.get_Geometry(opt))
            {
                if (gObj is Solid)
                {
                    foreach (Face face in (gObj as Solid).Faces)
                    {
                        PlanarFace planarFace = face as PlanarFace;
                        // IsAlmostEqualTo compares normals within a tolerance, so small numeric
                        // noise still counts as a match.
                        if (planarFace != null && planarFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            XYZ arg_1 = refPlane.BubbleEnd;
                            XYZ arg_2 = refPlane.FreeEnd;
                            Line line = Line.CreateBound(arg_1, arg_2);
                            // A face with the right normal is returned only when intersecting it
                            // with the line between the reference plane's two ends reports Equal;
                            // otherwise the search goes on and null is returned if nothing
                            // matches.
                            SetComparisonResult result = planarFace.Intersect(line);
                            if (result == SetComparisonResult.Equal)
                            {
                                return planarFace;
                            }
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the first planar face whose normal matches, or null when the geometry holds no
        /// such face.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            var opt = new Options();
            opt.ComputeReferences = true;
            //
            foreach (GeometryObject gObj in pBox.get_Geometry(opt))
            {
                if (gObj is Solid)
                {
                    foreach (Face face in (gObj as Solid).Faces)
                    {
                        PlanarFace planarFace = face as PlanarFace;
                        if (planarFace != null && planarFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            return planarFace;
                        }
                    }
                }
            }
            return null;
        }


    }
}
