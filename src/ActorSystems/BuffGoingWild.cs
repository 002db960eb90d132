/*
 * Temporarily rewrites a Sim's traits while the going-wild buff is active and undoes the change
 * when it ends. On addition the buff removes the tuned unwanted traits, removes random traits to
 * make room, then adds the tuned wild traits in shuffled order. A custom buff instance records
 * every trait added and removed, and removal replays that record in reverse. When the buff times
 * out, a crash buff follows.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffGoingWild : Buff
    {
        /// <summary>
        /// Holds the per-Sim record of trait changes, so OnRemoval knows exactly which traits to
        /// take away and which to give back.
        /// </summary>
        public class BuffInstanceGoingWild : BuffInstance
        {
            private List<TraitNames> mTraitsAdded = new List<TraitNames>();
            private List<TraitNames> mTraitsRemoved = new List<TraitNames>();

            public List<TraitNames> TraitsAdded
            {
                get { return mTraitsAdded; }
            }

            public List<TraitNames> TraitsRemoved
            {
                get { return mTraitsRemoved; }
            }

            private BuffInstanceGoingWild()
            { }

            public BuffInstanceGoingWild(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            /// <summary>
            /// The clone is built from the base fields only, so it starts with empty trait lists.
            /// </summary>
            public override BuffInstance Clone()
            { return new BuffInstanceGoingWild(mBuff, mBuffGuid, mEffectValue, mTimeoutCount); }
        }


        [Tunable]
        [TunableComment("Range:  0+  Description:  The fun motive delta, per Sim hour")]
        public static float kFunMultiplier = 35.0f;

        [Tunable]
        [TunableComment("Range:  TraitNames[]  Description:  The traits the Sim temporarily receives when this buff is added")]
        private static TraitNames[] kReceivedTraits = new TraitNames[] { TraitNames.Daredevil, TraitNames.PartyAnimal, TraitNames.Insane };

        [Tunable]
        [TunableComment("Range:  TraitNames[]  Description:  The traits that the Sim temporarily loses when this buff is added")]
        private static TraitNames[] kRemovedTraits = new TraitNames[] { TraitNames.Loner, TraitNames.Coward };

        public BuffGoingWild(BuffData info)
            : base(info)
        { }

        /// <summary>
        /// Supplies the custom instance type; OnAddition and OnRemoval cast the instance to it to
        /// reach the trait lists.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceGoingWild(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceGoingWild instance = bi as BuffInstanceGoingWild;
            Sim actor = bm.Actor;

            TraitManager traitManager = actor.TraitManager;
            // Only traits the Sim actually has are removed and recorded, so OnRemoval re-adds
            // nothing the Sim never had.
            foreach (TraitNames traitGuid in kRemovedTraits)
            {
                if (traitManager.HasElement(traitGuid))
                {
                    instance.TraitsRemoved.Add(traitGuid);
                    traitManager.RemoveElement(traitGuid);
                }
            }

            // Frees one trait slot per wild trait not already covered: with three wild traits and
            // a Sim who had Loner, 3 - 1 = 2 random traits are removed.
            int traitsToReplace = kReceivedTraits.Length - instance.TraitsRemoved.Count;
            // Stops early if the Sim runs out of traits; each removed trait is recorded so it is
            // restored later.
            for (; ((traitManager.Count > 0) && (traitsToReplace > 0)); --traitsToReplace)
            {
                Trait element = traitManager.GetRandomElement();
                traitManager.RemoveElement(element.Guid);
                instance.TraitsRemoved.Add(element.Guid);
            }

            // A shuffled copy keeps the tuned array intact and varies which wild traits win when
            // slots run out.
            List<TraitNames> traitsToAdd = new List<TraitNames>(kReceivedTraits);
            RandomUtil.RandomizeListOfObjects<TraitNames>(traitsToAdd);

            foreach (TraitNames traitGuid in traitsToAdd)
            {
                // Once the trait limit is reached no further wild traits are tried; a trait joins
                // TraitsAdded only if CanAddTrait and AddElement both succeed.
                if (traitManager.TraitsMaxed())
                {
                    break;
                }
                else if (traitManager.CanAddTrait((ulong)traitGuid))
                {
                    if (traitManager.AddElement(traitGuid))
                    {
                        instance.TraitsAdded.Add(traitGuid);
                    }
                }
            }
            ((HudModel)Responder.Instance.HudModel).OnSimAgeChanged(bm.Actor.ObjectId);
        }

        /// <summary>
        /// Removes the recorded wild traits first, then re-adds the recorded originals, so the
        /// freed slots are available for the originals.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceGoingWild instance = bi as BuffInstanceGoingWild;
            TraitManager traitManager = bm.Actor.TraitManager;

            foreach (TraitNames traitGuid in instance.TraitsAdded)
            {
                traitManager.RemoveElement(traitGuid);
            }

            foreach (TraitNames traitGuid in instance.TraitsRemoved)
            {
                traitManager.AddElement(traitGuid);
            }
            ((HudModel)Responder.Instance.HudModel).OnSimAgeChanged(bm.Actor.ObjectId);
        }

        /// <summary>
        /// Timing out always adds the BuzzCrashed buff, credited to juice as its origin.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            bm.AddElement(BuffNames.BuzzCrashed, Origin.FromJuice);
        }

        /// <summary>
        /// A Sim who already has the Insane trait is refused the buff; otherwise the base rules
        /// decide.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.HasTrait(TraitNames.Insane))
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
}
