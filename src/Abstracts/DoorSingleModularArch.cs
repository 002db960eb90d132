/*
 * A modular arched single door that keeps its parent's rule of never being locked and restates the
 * not-a-front-door marker.
 */
namespace Sims3.Gameplay.Abstracts
{
    #region DoorSingleModularArch

    public abstract class DoorSingleModularArch : DoorSingleArch, IAmNotAFrontDoor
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
