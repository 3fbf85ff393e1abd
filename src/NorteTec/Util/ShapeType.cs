namespace NorteTec.Util
{
    /// <summary>How NodeUtil.SortVertices orders points: around a reference point (LINE) or around their centroid (CLOSED_SHAPE).</summary>
    public enum ShapeType
    {
        LINE,
        CLOSED_SHAPE
    }
}
