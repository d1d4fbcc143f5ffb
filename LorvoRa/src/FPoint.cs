namespace LorvoRa
{
    /// <summary>A point in design units (u), for BaseGlobals.DrawLine.</summary>
    public class FPoint
    {
        public int X;
        public int Y;

        public FPoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
