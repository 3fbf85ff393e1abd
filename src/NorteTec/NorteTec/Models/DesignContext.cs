/*
 * Wraps one settable design code string, null until assigned.
 */
namespace NorteTec.Models
{
    public class DesignContext
    {
        public string DesignCode { set; get; }
    }
}
