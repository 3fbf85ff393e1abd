using System.Diagnostics;

namespace ElleTro.Services
{
    public class PromptService
    {
        /// <summary>
        /// Open the link in the default browser
        /// </summary>
        /// <param name="link">Link to be opened</param>
        public static void OpenTheLink(string link)
        {
            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
        }
    }
}
