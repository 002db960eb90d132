/*
 * A two-leaf gate with all of DoorDouble's behaviour, marked as not a front door.
 */
namespace Sims3.Gameplay.Abstracts
{
    #region GateDouble

    public abstract class GateDouble : DoorDouble, IAmNotAFrontDoor
    {
    }
    #endregion
}
