/*
 * Declares an empty session class with no members.
 */
namespace NorteTec.Util
{
    public class SessionUtil
    {
    }
}
