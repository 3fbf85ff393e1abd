/*
 * Pairs a visualization type with a load case; the one-argument constructor sets only the type and
 * leaves LoadCase null.
 */
namespace NorteTec.Models
{
    public class VisualizationContext
    {
        public VisualizationContext()
        {

        }
        public VisualizationContext(string visualizationType, string LoadCase)
        {
            this.visualizationType = visualizationType;
            this.LoadCase = LoadCase;
        }
        public VisualizationContext(string AnalysisType)
        {
            this.visualizationType = AnalysisType;
        }

        public string visualizationType { get; set; }
        public string LoadCase { get; set; }
    }
}
