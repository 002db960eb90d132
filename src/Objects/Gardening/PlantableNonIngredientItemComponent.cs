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
    public class PlantableNonIngredientItemComponent : ItemComponent
    {
        public PlantableNonIngredientItemComponent() : base()
        {
        }

        public PlantableNonIngredientItemComponent(GameObject o, params Type[] validInventories) : base(o, true, validInventories)
        {
        }

        /// <summary>
        /// Stacks only objects of the same seed or non-seed group and the same player knowledge;
        /// concealed seeds also need equal rarity.
        /// </summary>
        public override bool StacksWith(IGameObject other)
        {
            GameObject mine = Owner;
            GameObject theirs = other as GameObject;

            // A missing owner or a non-GameObject never stacks.
            if (mine == null || theirs == null)
            {
                return false;
            }

            // Make sure both objects are in the same 'family': seed, or not seed
            PlantRarity mySeedRarity;
            PlantRarity theirSeedRarity;
            bool iAmSeed = PlantHelper.IsSeed(mine, out mySeedRarity);
            bool theyAreSeed = PlantHelper.IsSeed(theirs, out theirSeedRarity);
            // A seed never stacks with a non-seed, even when both have the same type.
            if (iAmSeed != theyAreSeed)
            {
                return false;
            }

            // Make sure we both have the same knowledge about the plant, unidentified.
            PlayerDisclosure myKnowledge = PlantHelper.GetPlayerKnowledgeOfPlantableObject(mine);
            PlayerDisclosure theirKnowledge = PlantHelper.GetPlayerKnowledgeOfPlantableObject(theirs);
            if (myKnowledge != theirKnowledge)
            {
                return false;
            }

            // If we're both unknown, but we are both seeds, make sure we have the same rarity.
            if (iAmSeed == true && myKnowledge == PlayerDisclosure.Concealed)
            {
                // Concealed seeds stack by rarity alone, whatever their types, so different
                // unidentified seeds of one rarity share a stack.
                return mySeedRarity == theirSeedRarity;
            }

            // OK, if we get to here, we don't care if the knowledge is unidentified.
            return mine.GetType() == theirs.GetType();
        }
    }
}
