/*
 * An arched two-leaf door that can never be locked and is marked as not a front door.
 */
namespace Sims3.Gameplay.Abstracts
{
    #region DoorDoubleArch

    public abstract class DoorDoubleArch : DoorDouble, IAmNotAFrontDoor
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
