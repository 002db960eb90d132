/*
 * Holds the test methods that decide whether a target Sim may drink a given alchemy potion. Each
 * returns false to block the potion and may set a greyed-out tooltip that explains why. Within a
 * method the checks run in a fixed order, and the first one that fails decides the result and the
 * tooltip. Two private helpers, for lamp-bound genies and for tomb mummies in Egypt worlds, are
 * shared between tests. A block with no tooltip leaves the callback as the caller passed it.
 */
using Sims3.Gameplay.Actors;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;

using Sims3.Gameplay.ActorSystems;

using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public class AlchemyConsumptionTestFunctions
    {
        /// <summary>
        /// Blocks Frankenstein Sims, EP11 bots, pregnant Sims, use in a vacation world, a pending
        /// player travel request, young adults who have not yet passed a day since their last age
        /// transition, teens and younger, and Sims with a transform buff. The first of these that
        /// matches gives the tooltip; for example, a pregnant Sim in a vacation world is shown only
        /// the pregnancy message.
        /// </summary>
        public static bool CanUseAgeDownPotion( Sim actor, Sim target, AlchemyRecipe alchemyRecipe, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
        {
            SimDescription targetSimDesc = target.SimDescription;
            if (targetSimDesc.IsFrankenstein)
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:NoSimBots", new object[0]));
                return false;
            }
            else if (targetSimDesc.IsEP11Bot)
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:NoPlumBots", new object[0]));
                return false;
            }
            else if (targetSimDesc.IsPregnant)
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:IsPregnant", new object[0]));
                return false;
            }
            else if (GameUtils.GetCurrentWorldType() == WorldType.Vacation)
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:NotOnVacation", new object[0]));
                return false;
            }
            else if (TravelUtil.PlayerMadeTravelRequest)
            {
                return false;
            }
            else if (targetSimDesc.YoungAdult && !targetSimDesc.AgingState.HasDayPassedSinceLastTransition)
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:RecentlyConsumed", new object[] {target}));
                return false;
            }
            else if (targetSimDesc.TeenOrBelow)
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:IsTooYoung", new object[0]));
                return false;
            }
            else if ( target.BuffManager != null && target.BuffManager.HasTransformBuff() )
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/TransformBuffs:TransformationBuffActive", new object[0]));
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// A lamp-bound genie is blocked with no tooltip. An elder target is blocked only when
        /// someone else gives the potion, so an elder may still use it on themselves.
        /// </summary>
        public static bool CanUseAgeUpPotion( Sim actor, Sim target, AlchemyRecipe alchemyRecipe, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
        {
            if ( IsALampBoundGenie( target ) )
            {
                return false;
            }
            else if (actor != target && target.SimDescription.Elder)
            {
                return false;
            }
            else if (target.BuffManager != null && target.BuffManager.HasTransformBuff())
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/TransformBuffs:TransformationBuffActive", new object[0]));
                return false;
            }

            return true;
        }

        public static bool CanUseCloneDronePotion( Sim actor, Sim target, AlchemyRecipe alchemyRecipe, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
        {
            if (IsALampBoundGenie(target))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cure is refused only for a tomb mummy that is in one of the Egypt worlds; a tomb mummy
        /// elsewhere passes.
        /// </summary>
        public static bool CanUseCurePotion(Sim actor, Sim target, AlchemyRecipe alchemyRecipe, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (IsTombMummy( target ) )
            {
                return false;
            }
            
            return true;
        }

        public static bool CanUseZombiePotion(Sim actor, Sim target, AlchemyRecipe alchemyRecipe, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (IsALampBoundGenie(target))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// True only when the target has an occult manager, holds a genie occult, and that genie is
        /// tied to a lamp.
        /// </summary>
        private static bool IsALampBoundGenie( Sim target )
        {
            if (target.OccultManager != null)
            {
                OccultGenie occultGenie = target.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
                if (occultGenie != null && occultGenie.IsTiedToLamp)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the Sim is a tomb mummy and the current world is Egypt, EgyptSandbox or
        /// UniversityEgypt.
        /// </summary>
        private static bool IsTombMummy(Sim target)
        {
            if (target.SimDescription.IsTombMummy)
            {
                switch (GameUtils.GetCurrentWorld())
                {
                    case WorldName.Egypt:
                    case WorldName.EgyptSandbox:
                    case WorldName.UniversityEgypt:
                        return true;
                }
            }

            return false;
        }

    }
}
