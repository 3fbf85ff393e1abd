/*
 * Combines three load-validity flags into one status message.
 */
namespace NorteTec.Models
{
    public class ModelValidator
    {
        public bool pointLoadsValid { get; set; }
        public bool distributedLoadsValid { get; set; }
        public bool platePressuresValid { get; set; }

        /// <summary>
        /// Messages are appended with trailing spaces, so invalid point and area loads give "Point
        /// Loads are not matching Area Loads are not matching ", and all three valid give "Valid".
        /// </summary>
        public string isAllValid()
        {
            var returnString = "";
            if (!pointLoadsValid)
            {
                returnString = "Point Loads are not matching ";
            }
            if (!distributedLoadsValid)
            {
                returnString += "Line Loads are not matching ";
            }
            if (!platePressuresValid)
            {
                returnString += "Area Loads are not matching ";
            }
            if (returnString == "")
            {
                returnString = "Valid";
            }
            return returnString;
        }
    }
}
