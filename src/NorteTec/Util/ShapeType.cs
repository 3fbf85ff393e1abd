/*
 * Two kinds of shape: an open line or a closed outline.
 */
namespace NorteTec.Util
{
    public enum ShapeType
    {
        LINE,
        CLOSED_SHAPE
    }
}
