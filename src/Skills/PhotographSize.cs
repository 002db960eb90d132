/*
 * Photo sizes and zoom levels, each closed by a count member: NumSizes is 7, and NumZooms is 4
 * with None included.
 */
namespace Sims3.Gameplay.Skills
{
    public enum PhotographSize
    {
        Tiny = 0,
        Small,
        Medium,
        Large,
        Panorama,
        SmartPhone,
        SmartPhoneHorizontal,

        NumSizes
    };

    public enum PhotographZoom
    {
        None = 0,
        Minimum,
        Medium,
        Maximum,
        NumZooms
    };
}
