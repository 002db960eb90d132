/*
 * A one-leaf gate with all of DoorSingle's behaviour, marked as not a front door.
 */
namespace Sims3.Gameplay.Abstracts
{
    #region GateSingle

    public abstract class GateSingle : DoorSingle, IAmNotAFrontDoor
    {
    }
    #endregion
}
