/*
 * Decides whether a deer flees from a nearby Sim and queues the flight. ShouldPushStartleBehavior
 * passes the class's tunable distances and chances to CheckIfShouldStartle. That method picks a
 * percent chance from the distance band the startler is in, lowers it by the startler's
 * WildlifeFriend skill, and rolls once. PushStartleBehavior, called separately, puts a forced
 * flee-move startle next in the deer's queue.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class DeerManager : PetManager
    {
        /// <summary>
        /// The high-chance radius must stay inside the medium one, because CheckIfShouldStartle
        /// tests the high band first; otherwise the medium band is never reached.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 100  Description:  Distance in which for medium chance to startle deer")]
        private static float kDistanceToStartleForMediumChance = 10f;

        [Tunable, TunableComment("Range:  0 - 100  Description:  Distance in which for High chance to startle deer")]
        private static float kDistanceToStartleHighChance = 5f;

        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  Chance to startle at medium distance")]
        private static float kChanceForMediumStartle = 25;

        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  Chance to startle at high distance")]
        private static float kChanceForHighStartle = 25;

        /// <summary>
        /// The decrement is interpolated between this min and the max below, from skill level 0 up
        /// to the skill's maximum level, then subtracted from the band chance.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 100. Description:  if Sim has wildlife trait how much to decrement chance to startle. Linear Interpolation based on sim's wildlife friend skill. this is the min.")]
        private static float kWildlifeFriendDecrementFromChanceToStartleMin = 10f;
        [Tunable]
        [TunableComment("Range:  0 - 100. Description:  if Sim has wildlife trait how much to decrement chance to startle. Linear Interpolation based on sim's wildlife friend skill. this is the max.")]
        private static float kWildlifeFriendDecrementFromChanceToStartleMax = 80f;

        /// <summary>
        /// Each call makes a fresh random roll, so repeated calls for the same pair can disagree.
        /// </summary>
        public static bool ShouldPushStartleBehavior(Sim animal, Sim startler)
        {
            return DeerManager.CheckIfShouldStartle(animal, startler, kDistanceToStartleHighChance, kChanceForHighStartle, kDistanceToStartleForMediumChance, kChanceForMediumStartle, kWildlifeFriendDecrementFromChanceToStartleMin, kWildlifeFriendDecrementFromChanceToStartleMax);
        }

        private DeerManager()
        {
        }

        public DeerManager(SimDescription desc) : base(desc)
        {
        }

        #region Public Methods

        /// <summary>
        /// Squared distance is compared with squared radii, which avoids a square root. With
        /// defaults, a startler 4 units away gives 16 ≤ 25, so the high band's 25 applies. At 12
        /// units it gives 144 &gt; 100, so chance stays 0 and the method returns false without
        /// rolling.
        /// </summary>
        public static bool CheckIfShouldStartle(Sim animal, Sim startler, float highDistance, float highChance, float mediumDistance, float mediumChance, float wildlifeDecMin, float wildlifeDecMax)
        {
            float distSquared = animal.GetDistanceToObjectSquared(startler);
            float chance = 0f;
            if (distSquared <= (highDistance * highDistance))
            {
                chance = highChance;
            }
            else if (distSquared <= (mediumDistance * mediumDistance))
            {
                chance = mediumChance;
            }
            if (chance > 0)
            {
                Skill wildLifeSkill = startler.SkillManager.GetSkill<Skill>(SkillNames.WildlifeFriend);
                // Only a startler who has the WildlifeFriend skill gets the reduction: at level 0
                // the defaults subtract 10, so 25 becomes 15, and at maximum level they subtract
                // 80.
                if (wildLifeSkill != null) chance -= MathHelpers.LinearInterpolate(0, wildLifeSkill.MaxSkillLevel, wildlifeDecMin, wildlifeDecMax, wildLifeSkill.SkillLevel);
                return RandomUtil.RandomChance(chance);
            }
            return false;
        }

        /// <summary>
        /// Returns true without queuing when a startle of this definition's type is already queued,
        /// so repeated calls don't stack flee moves.
        /// </summary>
        public static bool PushStartleBehavior(Sim deer, Sim startler)
        {
            InteractionQueue iq = deer.InteractionQueue;
            Sim.PetStartle.Definition petStartleDef = new Sim.PetStartle.Definition(PetStartleReactionType.ForceFleeMove, true,false);
            if (!iq.HasInteractionOfType(petStartleDef))
            {
                // AddNext places the startle right after the deer's current interaction, at
                // force-push priority.
                InteractionInstance petStartle = petStartleDef.CreateInstance(startler, deer, deer.ForcePushPriority(), true, false);
                return iq.AddNext(petStartle);
            }
            return true;
        }
        #endregion

    }
}
