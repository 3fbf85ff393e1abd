/*
 * Holds a level's integer id, an associated type string and an S3D_Id.
 */
namespace NorteTec.Models
{
    public class LevelInfo
    {
        public int LevelId { set; get; }
        public string AssociatedType { set; get; }
        public int S3D_Id { get; set; }
    }
}
