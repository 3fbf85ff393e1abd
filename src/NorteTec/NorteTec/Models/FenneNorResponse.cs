/*
 * Carries a status string and a completion flag as one response.
 */
namespace NorteTec.Models
{
    public class FenneNorResponse
    {
        public string Status { get; set; }
        public bool Completed { get; set; }
    }
}
