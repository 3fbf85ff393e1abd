/*
 * Keeps one static session id shared by all code, null until set.
 */
namespace NorteTec.Models
{
    public class SessionContext
    {
        public static string lastSessionId { get; set; }
    }
}
