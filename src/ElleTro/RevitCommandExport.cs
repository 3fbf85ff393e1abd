namespace ElleTro
{
    public class RevitCommandExport
    {
        /// <summary>"METRIC" or "IMPERIAL": the unit system the export conversions work in.</summary>
        public static string unit_system;
    }
}
