/*
 * Makes a sim a werewolf for as long as the buff lasts. ApplyEffects adds a hidden lycanthropy
 * trait and raises the effect value of an active NiceNails buff. RemoveEffects removes the trait
 * and its motive and subtracts the same bonus. The instance supplies the transformation's outfit
 * by reusing the sim's stored werewolf outfit when its age flags fit the sim, otherwise it creates
 * and stores a new one. GetTransformUniformComponents adds the werewolf body-type and component
 * flags to the outfit components.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffWerewolf : BuffTransformation
    {
        public BuffWerewolf(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceWerewolf(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override bool ShouldBlock(Buff b)
        {
            // Blocks exactly one other buff, matched by its raw guid. Every other buff is passed
            // to the base check.
            if (b.Guid == 13271263770231523664ul)
            {
                return true;
            }

            return base.ShouldBlock(b);
        }

        #region Buff
        public class BuffInstanceWerewolf : BuffTransformation.BuffTransformationInstance
        {
            public BuffInstanceWerewolf()
            {
            }

            public BuffInstanceWerewolf(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceWerewolf(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            protected override void ApplyEffects(Sim actor, BuffInstance bi)
            {
                // The trait is added as hidden, so it works on the sim without being shown as one
                // of the sim's normal traits.
                actor.TraitManager.AddHiddenElement(TraitNames.LycanthropyWerewolf);
                
                if (actor.BuffManager.HasElement(BuffNames.NiceNails))
                {
                    var niceNailsEffect = actor.BuffManager.GetElement(BuffNames.NiceNails);
                    // The same tuning value is added here and subtracted in RemoveEffects. The
                    // adjustment happens only if NiceNails is present at that moment.
                    niceNailsEffect.mEffectValue += TraitTuning.LycanthropyWerewolfBonusForNiceNails;
                }

                base.ApplyEffects(actor, bi);
            }

            public override void RemoveEffects(Sim actor, BuffInstance bi)
            {
                actor.TraitManager.RemoveElement(TraitNames.LycanthropyWerewolf);
                // The motive tied to the trait is removed together with it.
                actor.Motives.RemoveMotive(CommodityKind.TraitLycanthropyWerewolf);

                if (actor.BuffManager.HasElement(BuffNames.NiceNails))
                {
                    var niceNailsEffect = actor.BuffManager.GetElement(BuffNames.NiceNails);
                    niceNailsEffect.mEffectValue -= TraitTuning.LycanthropyWerewolfBonusForNiceNails;
                }

                base.RemoveEffects(actor, bi);
            }

            protected override SimOutfit GetTransformUniform()
            {
                // The result stays null when there is no TargetSim, and also when no stored outfit
                // fits and a new one cannot be made.
                SimOutfit outfit = null;
                if (TargetSim != null)
                {
                    outfit = TargetSim.GetOutfit(OutfitCategories.Werewolf, 0);
                    CASAgeGenderFlags ageGenderFlags = CASAgeGenderFlags.None;
                    if (outfit != null)
                    {
                        ageGenderFlags = outfit.AgeGenderSpecies;
                        // A young-adult outfit is treated as also covering adults. Example: an
                        // outfit marked YoungAdult|Female gets Adult added, so an Adult female sim
                        // can reuse it.
                        if ((ageGenderFlags & CASAgeGenderFlags.AgeMask) == CASAgeGenderFlags.YoungAdult)
                        {
                            ageGenderFlags |= CASAgeGenderFlags.Adult;
                        }
                    }

                    // The stored outfit is reused only if it carries every age, gender and species
                    // bit of the sim. An Elder sim with a young-adult outfit fails this check, so
                    // a new outfit is made and stored under the Werewolf category.
                    if (outfit == null || ((TargetSim.AgeGenderSpecies & ageGenderFlags) != TargetSim.AgeGenderSpecies))
                    {
                        outfit = OccultWerewolf.GetNewWerewolfOutfit(TargetSim.Age, TargetSim.Gender);
                        if (outfit != null)
                        {
                            TargetSim.AddOutfit(outfit, OutfitCategories.Werewolf);
                        }
                    }
                }
                return outfit;
            }

            protected override ulong GetTransformUniformComponents(ulong outfitComponents)
            {
                // Bitwise OR keeps all of the caller's component bits and adds the werewolf
                // body-type and component bits on top.
                return outfitComponents | CASLogic.GetWerewolfBodyTypeFlagsAsUlong() | CASLogic.GetWerewolfComponentFlagsAsUlong();
            }

        }
        #endregion
    }
}
