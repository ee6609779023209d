// Stand-in for AForge.NET's AForge.Point, which no registry serves: a point with float coordinates,
// only as BELNEREN's MathHelper uses it.
namespace AForge
{
    public struct Point
    {
        public float X;
        public float Y;

        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
