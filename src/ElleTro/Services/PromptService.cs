using System;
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
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // on Linux the desktop's opener hands the link to the browser
                Process.Start("xdg-open", "\"" + link + "\"");
            }
            else
            {
                Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
            }
        }
    }
}
