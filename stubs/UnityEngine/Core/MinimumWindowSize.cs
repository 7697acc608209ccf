// Stand-in for the MinimumWindowSize window plug-in: it holds the smallest size the window may take,
// which the engine stand-in's Screen keeps to.
public static partial class MinimumWindowSize
{
    public static int Width { get; private set; }
    public static int Height { get; private set; }
    public static bool FixedSize { get; private set; }

    public static void Set(int width, int height, bool fixedSize)
    {
        Width = width;
        Height = height;
        FixedSize = fixedSize;
    }

    public static void Reset()
    {
        Set(0, 0, false);
    }
}
