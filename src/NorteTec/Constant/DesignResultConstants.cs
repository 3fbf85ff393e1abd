/*
 * Text constants naming the axial tension and axial compression columns of design results.
 */
namespace NorteTec.Constant
{
    public class DesignResultConstants
    {
        public class ColumnNameConstants
        {
            public const string COLUMN_NM_AXIAL_TENSION = "Axial Tension";
            public const string COLUMN_NM_AXIAL_COMPRESSION = "Axial Compression";
        }
    }
}
