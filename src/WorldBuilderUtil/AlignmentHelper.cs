/*
 * A placement aid shown only in build/buy mode. It accepts any object into any of its slots
 * regardless of slot flags, then at once detaches the object while keeping its world position and
 * facing. The object stays where the slot put it but is no longer parented.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.WorldBuilderUtil
{
    #region AlignmentHelper

    public class AlignmentHelper : GameObject, IBuildBuyListener
    {
        #region Init
        public AlignmentHelper()
        {
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        public override void OnStartup()
        {
        }

        public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
        {
            checks.IgnoreSlotPlacementFlags = true;
            return true;
        }

        public override void OnHandToolChildSlotted(IGameObject objectPlacedInSlot, Slot slot)
        {
            // Position and facing are read before UnParent so they can be reapplied after the
            // object leaves the slot.
            Vector3 position = objectPlacedInSlot.Position;
            Vector3 forward = objectPlacedInSlot.ForwardVector;
            objectPlacedInSlot.UnParent();
            objectPlacedInSlot.SetPosition(position);
            objectPlacedInSlot.SetForward(forward);
        }

        public void OnEnterBuildBuyMode()
        {
            SetHiddenFlags(HiddenFlags.Nothing);
        }

        public void OnExitBuildBuyMode()
        {
            SetHiddenFlags(HiddenFlags.Everything);
        }
        #endregion
    }
    #endregion
}
