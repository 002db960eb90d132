/*
 * A cat-hunt failure item shown as a maple leaf; it only supplies the two model names, and all
 * behaviour comes from CatHuntFailureObject.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.UI;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;

namespace Sims3.Gameplay.PetObjects
{
    public class CatHuntFailureObjectMapleLeaf : CatHuntFailureObject
    {
        /// <summary>
        /// The accessory model is used while carried, and ModelName is used in the world and in
        /// inventory.
        /// </summary>
        public override string SpecificCarryModelName => "accessoryCatHuntMapleLeaf";

        protected override string ModelName => "catHuntMapleLeaf";
    }
}
