using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace NorteTec.Util
{
    public partial class MemberUtil
    {
        // Applies the S3D rotation angle (degrees) of a member: a beam's cross-section rotation,
        // a column's rotation about its vertical axis
        public static void SetRevitAngleRotation(FamilyInstance fi, StructuralType structuralType, double rotationAngle)
        {
            double angle = rotationAngle * Math.PI / 180;
            if (structuralType == StructuralType.Beam)
            {
                fi.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE)?.Set(angle);
            }
            else if (structuralType == StructuralType.Column && angle != 0)
            {
                LocationPoint location = fi.Location as LocationPoint;
                location?.Rotate(Line.CreateBound(location.Point, location.Point + XYZ.BasisZ), angle);
            }
        }
    }
}
