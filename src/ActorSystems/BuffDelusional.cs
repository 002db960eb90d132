/*
 * Swaps some of a Sim's visible traits for random ones while the buff is active, and puts the old
 * set back when it is removed. OnAddition first records every visible trait's GUID in the
 * instance, then removes a number of them that depends on mood (see GetNumberOfTraitsToRandomize).
 * It adds the same number of random traits and shows a notification naming the traits taken and
 * the traits gained. OnRemoval uses the recorded list to rebuild the original set. OnTimeout
 * empties that list, so a later removal leaves the random traits in place.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;

using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using UIManager = Sims3.UI.UIManager;
using Sims3.Gameplay.Abstracts;
using buffNSG = Sims3.Gameplay.ActorSystems.BuffNames;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDelusional : Buff
    {
        /// <summary>
        /// Traits with this GUID are skipped in every loop here: they are never stored, listed or
        /// cleared.
        /// </summary>
        private const ulong kUnknownTraitGuid = 7551411048117528242ul;

        /// <summary>
        /// Width of each mood band used by GetNumberOfTraitsToRandomize.
        /// </summary>
        private static int kMoodSpread = 35;
        /// <summary>
        /// Upper limit on how many traits one episode swaps.
        /// </summary>
        private static int kMaxTraitsToRandomize = 4;

        public class BuffInstanceDelusional : BuffInstance
        {
            /// <summary>
            /// GUIDs of all visible traits at addition time, including ones that were not swapped.
            /// A non-empty list means OnRemoval still has to restore them.
            /// </summary>
            public List<ulong> mStoredTraits = new List<ulong>();

            public BuffInstanceDelusional()
            {
            }
            public BuffInstanceDelusional(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The clone gets its own copy of the stored list, so it still restores traits on
                // removal.
                BuffInstanceDelusional clone = new BuffInstanceDelusional(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                clone.mStoredTraits = new List<ulong>(mStoredTraits);
                return clone;
            }

            public override void Dispose(BuffManager bm)
            {
            }
        }

        public BuffDelusional(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            // The hooks below cast bi to BuffInstanceDelusional without a null check, so the
            // instance must be created here.
            return new BuffInstanceDelusional(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, Boolean travelReaddition)
        {
            String addedTraits = String.Empty;
            String removedTraits = String.Empty;

            // Lower mood swaps more traits, from 1 up to kMaxTraitsToRandomize.
            int traitsToRand = GetNumberOfTraitsToRandomize(bm.Actor.MoodManager.MoodValue);

            int randomed = 0;
            
            // Store the Sim's traits
            foreach (Trait trait in bm.Actor.TraitManager.List)
            {
                // Every visible trait is stored, not only the ones about to be removed, so
                // OnRemoval can rebuild the full set.
                if (trait.TraitGuid != kUnknownTraitGuid && trait.IsVisible)
                {
                    ((bi as BuffInstanceDelusional).mStoredTraits as List<ulong>).Add(trait.TraitGuid);
                }
            }

            // With nothing stored, no trait is swapped and no notification is shown. The empty
            // list also makes OnRemoval skip restoration.
            if ((bi as BuffInstanceDelusional).mStoredTraits.Count == 0)
            {
                return;
            }

            Trait t;

            // Create a string of the removed traits for TNS message
            foreach (ulong guid in ((bi as BuffInstanceDelusional).mStoredTraits as List<ulong>))
            {
                // Despite its name, addedTraits collects the names of traits being taken away. If
                // the lookup fails, no name is added, but the trait is still removed and counted.
                t = TraitManager.GetTraitFromDictionary((TraitNames)guid);

                if (t != null)
                {
                    // A separator goes before every name except the first.
                    if (addedTraits != String.Empty) addedTraits += ", ";

                    addedTraits += t.TraitName(bm.Actor.IsFemale);
                }

                // Remove the trait
                ((GenericManager<TraitNames, Trait, Trait>)bm.Actor.TraitManager).RemoveElement(guid);
                
                // Removal follows stored-list order. For example, with 5 stored traits and
                // traitsToRand = 2, only the first two are removed, and randomed ends at 2.
                randomed++;

                if (randomed >= traitsToRand) break;
            }

            // Add Random traits to the Sim
            bm.Actor.TraitManager.AddRandomTrait(randomed, true);

            int traitCount = 0;
            // Create a string of the new traits for TNS message
            foreach (Trait trait in bm.Actor.TraitManager.List)
            {
                // Stored GUIDs are filtered out, so only the traits just added are listed in
                // removedTraits. Kept original traits are not listed.
                if (trait.TraitGuid != kUnknownTraitGuid && trait.IsVisible && 
                    !((bi as BuffInstanceDelusional).mStoredTraits as List<ulong>).Contains(trait.TraitGuid) )
                {
                    // traitCount is used instead of the string test, so the first name gets no
                    // leading comma.
                    if (traitCount != 0) removedTraits += ", ";

                    removedTraits += trait.TraitName(bm.Actor.IsFemale);

                    traitCount++;
                }
            }

            // Add punctuation to both strings
            addedTraits += ".";
            // If no new trait is listed, the second notification argument is only ".".
            removedTraits += ".";

            // Create the TNS Message
            bm.Actor.ShowTNSIfSelectable(Localization.LocalizeString(bm.Actor.IsFemale, "Gameplay/Buff/Unstable:TraitChangedTNS", bm.Actor, addedTraits, removedTraits),
                StyledNotification.NotificationStyle.kGameMessagePositive);
        }

        /// <summary>
        /// The stored list is emptied here, so a removal after timeout finds nothing to restore.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            // Clear the stored traits...timed out without replacing Sim's old traits
            (bi as BuffInstanceDelusional).mStoredTraits.Clear();
        }

        /// <summary>
        /// Current visible traits are collected first and removed in a second loop, so no trait is
        /// removed while TraitManager.List is being enumerated. Then every stored GUID is added
        /// back.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // If a Sim's traits were replaced, bring them back
            if ((bi as BuffInstanceDelusional).mStoredTraits.Count != 0)
            {
                // Clear the Sim's traits, could be empty if traits were not added
                List<ulong> remove = new List<ulong>();

                foreach (Trait trait in bm.Actor.TraitManager.List)
                {
                    if (trait.TraitGuid != kUnknownTraitGuid && trait.IsVisible)
                    {
                        remove.Add(trait.TraitGuid);
                    }
                }

                foreach (ulong guid in remove)
                {
                    ((GenericManager<TraitNames, Trait, Trait>)bm.Actor.TraitManager).RemoveElement(guid);
                }

                foreach (ulong guid in ((bi as BuffInstanceDelusional).mStoredTraits as List<ulong>))
                {
                    bm.Actor.TraitManager.AddElement((TraitNames)guid);
                }

                // Only when this Sim is the selected actor is it selected again, after its traits
                // have been rebuilt.
                if (bm.Actor != null && bm.Actor == PlumbBob.SelectedActor)
                {
                    PlumbBob.SelectActor(bm.Actor);
                }
            }

            // The base removal runs whether or not traits were restored.
            base.OnRemoval(bm, bi);
        }

        /// <summary>
        /// Counts down from kMoodSuperBarStart in bands of kMoodSpread. Worked with S =
        /// kMoodSuperBarStart: mood S - 50 fails band 1 [S-35, S] and matches band 2 [S-70, S-35],
        /// so it returns 2. Any mood above S returns 1.
        /// </summary>
        public int GetNumberOfTraitsToRandomize(int moodValue)
        {
            if (moodValue > MoodManager.kMoodSuperBarStart)
            {
                return 1;
            }
            else
            {
                int moodToCompare = MoodManager.kMoodSuperBarStart;

                for (int i = 1; i <= kMaxTraitsToRandomize; i++)
                {
                    // Both ends are inclusive, so a mood exactly on a boundary goes to the lower
                    // count. For example, mood S - 35 returns 1.
                    if (moodValue <= moodToCompare && moodValue >= moodToCompare - kMoodSpread)
                    {
                        return i;
                    }
                    
                    moodToCompare -= kMoodSpread;
                }

                // Reached only for moods below S - 140, which are capped at kMaxTraitsToRandomize.
                return kMaxTraitsToRandomize;
            }
        }
    }
}
