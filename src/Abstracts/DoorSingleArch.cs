/*
 * An arched one-leaf door that can never be locked and is marked as not a front door.
 */
namespace Sims3.Gameplay.Abstracts
{
    #region DoorSingleArch

    public abstract class DoorSingleArch : DoorSingle, IAmNotAFrontDoor
    {
        protected override bool CanBeLocked
        {
            get
            {
                return false;
            }
        }
    }
    #endregion
}
