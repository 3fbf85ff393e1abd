// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): constants of the S3D API.
namespace SkyCivAPI.Constant
{
    public static class APIConstants
    {
        public static class Enums
        {
            // file type of a report
            public enum FileType
            {
                Pdf
            }
        }
    }
}
