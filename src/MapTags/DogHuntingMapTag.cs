/*
 * Marks a dog dig spot on the map with a fixed gem icon. A left click opens the owner's pie menu,
 * filled with the interactions that DogDigSpot supplies for this tag. The huntable type is stored
 * on the tag when it is built.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.PetObjects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class DogHuntingMapTag : MapTag, IIconOverrideMapTag
    {
        #region Constructors

        protected DogHuntingMapTag()
        {
        }

        public DogHuntingMapTag(CollectedRgmType huntableType, DogDigSpot target, Sim owner) : base(target, owner)
        {
            mType = MapTagType.DogHuntable;
            mHuntableType = huntableType;
        }

        #endregion
        #region Properties

        public ResourceKey IconKey
        {
            get
            {
                // A new key is built on each read. It always has instance 0 and does not depend on
                // mHuntableType.
                return ResourceKey.CreatePNGKey("hud_mt_i_gem", 0u);
            }
        }

        #endregion
        #region Methods

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                // Target is cast with as, so a target that is not a DogDigSpot reaches
                // GetInteractionsForMapTag as null. Clicks with other buttons do nothing.
                PieMenu.TestAndBringUpPieMenu(Owner, eventArgs, new GameObjectHit(GameObjectHitType.kGameObjectHitSurface), DogDigSpot.GetInteractionsForMapTag(this.Target as DogDigSpot), InteractionMenuTypes.Normal);
            }
        }

        #endregion
        private CollectedRgmType mHuntableType;
    }
}
