using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Gardening
{
    public class SeedItemComponent : ItemComponent
    {
        public SeedItemComponent() : base()
        {
        }

        public SeedItemComponent(GameObject o, params Type[] validInventories) : base(o, true, validInventories)
        {
        }

        /// <summary>
        /// Stacks when player knowledge matches and the types match; while concealed, matching
        /// rarity takes the place of matching type.
        /// </summary>
        public override bool StacksWith(IGameObject other)
        {
            GameObject mine = Owner;
            GameObject theirs = other as GameObject;

            if (mine == null || theirs == null)
            {
                // A missing owner or a non-GameObject never stacks.
                return false;
            }

            // Make sure we both have the same knowledge about the plant.
            PlayerDisclosure myKnowledge = PlantHelper.GetPlayerKnowledgeOfPlantableObject(mine);
            PlayerDisclosure theirKnowledge = PlantHelper.GetPlayerKnowledgeOfPlantableObject(theirs);
            if (myKnowledge != theirKnowledge)
            {
                return false;
            }

            // If we don't know what we are, then make sure we have the same rarity.
            if (myKnowledge == PlayerDisclosure.Concealed)
            {
                // Either side may lack a plantable component or plant definition; in that case the
                // concealed rule is skipped and the type check below decides.
                PlantableComponent mySeedComp = mine.Plantable;
                PlantableComponent theirSeedComp = theirs.Plantable;
                if (mySeedComp != null && theirSeedComp != null)
                {
                    if (mySeedComp.PlantDef != null && theirSeedComp.PlantDef != null)
                    {
                        // Returns right here, so two concealed seeds of equal rarity stack even if
                        // their types differ.
                        return mySeedComp.PlantDef.Rarity == theirSeedComp.PlantDef.Rarity;
                    }
                }
            }

            // OK, if we get to here, we don't care if the knowledge is unidentified.
            return mine.GetType() == theirs.GetType();
        }
    }
}
