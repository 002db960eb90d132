// Stand-in for the engine's PaintingStyle: the styles a painting or captured picture is rendered in.
namespace Sims3.SimIFace
{
    public enum PaintingStyle
    {
        NoStyle = 0,
        Bohemian = 1,
        Somber = 2,
        Oil = 3,
        Genius = 4,
        Drawing = 5,
        Painting = 6,
        Insane = 7,
        Watercolor = 8,
        PopArt = 9,
        Academic = 10,
        Stretch = 11,
        Human = 12
    }
}
