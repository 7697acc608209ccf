// Stand-in for the engine's Vector2Int: a pair of whole numbers.
namespace UnityEngine
{
    public partial struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }
}
