namespace LorvoRa
{
    /// <summary>A line between two FPoints in design units (u), for BaseGlobals.DrawLine.</summary>
    public class Line
    {
        public FPoint Start;
        public FPoint End;

        public Line(FPoint start, FPoint end)
        {
            Start = start;
            End = end;
        }
    }
}
