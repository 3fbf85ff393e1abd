using SkyCivAPI.Models;

namespace ConcaveHull
{
    /// <summary>An edge of the hull between two nodes.</summary>
    public class Line
    {
        public Node[] nodes = new Node[2];

        public Line(Node n1, Node n2)
        {
            nodes[0] = n1;
            nodes[1] = n2;
        }
    }
}
