/*
 * Holds the conversation topics one sim can raise and builds, on request, a sorted list of
 * candidate topics for talking with a given target. Topics are kept in three lists: trait topics
 * rebuilt from the actor's traits by UpdateTraits, forgettable event topics in a ForgetfulList
 * built with kMaxNumEvents, and unforgettable event topics in a plain list. AddEventTopic routes
 * each new topic by its Data.Forgettable flag and refreshes an identical existing topic instead of
 * adding a second one. For a service target, GetTopicForConversation returns only service topics.
 * For anyone else it calls BuildUpSortedTopics, which gathers candidates from traits, buffs,
 * relationships, the target's recent interaction, both event lists and the conversation, passes
 * each through ActiveTopic.AddToListIfPassesTests and sorts the result. Enumerating the object
 * yields forgettable topics and then unforgettable ones; trait topics are exposed separately
 * through Traits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.Socializing
{
    [Persistable]
    public class SimActiveTopics : IEnumerable<ActiveTopic>
    {
        /// <summary>
        /// Passed to the ForgetfulList constructor for mForgettableTopics; no other shown code
        /// reads it.
        /// </summary>
        const int kMaxNumEvents = 8;

        
        #region Enum
        /// <summary>
        /// Chains two enumerations into one: it walks mForgettableTopics and then
        /// mUnforgettableTopics, switching once when the first runs out. mTraits is not part of the
        /// sequence.
        /// </summary>
        private class Enumerator : IEnumerator<ActiveTopic>
        {
            SimActiveTopics mSimActiveTopics;
            IEnumerator<ActiveTopic> mEnumerator;
            /// <summary>
            /// True while the forgettable list is being walked. It is cleared after the switch, so
            /// a MoveNext at the end of the unforgettable list returns false instead of starting
            /// over.
            /// </summary>
            bool mDoingFirstPhase;

            public Enumerator(SimActiveTopics s)
            {
                mSimActiveTopics = s;
                // Reset is used as the initialiser, so a new enumerator sits before the first
                // forgettable topic.
                Reset();
            }

            // Implement IEnumerator
            ActiveTopic IEnumerator<ActiveTopic>.Current { get { return mEnumerator.Current; } }
            object System.Collections.IEnumerator.Current { get { return mEnumerator.Current; } }

            public bool MoveNext()
            {
                bool result = mEnumerator.MoveNext();
                // When the first enumerator reaches the end of its collection, go to the second
                if (!result && mDoingFirstPhase)
                {
                    // An empty forgettable list falls straight through to here on the first call.
                    // With 0 forgettable and 2 unforgettable topics, the first MoveNext returns
                    // unforgettable[0] and the third returns false.
                    mEnumerator = mSimActiveTopics.mUnforgettableTopics.GetEnumerator();
                    result = mEnumerator.MoveNext();
                    mDoingFirstPhase = false;
                }
                return result;
            }

            public void Reset()
            {
                // The list fields are read here and not in the constructor, so each Reset sees the
                // lists as they are at that moment.
                mEnumerator = mSimActiveTopics.mForgettableTopics.GetEnumerator();
                mDoingFirstPhase = true;
            }

            public void Dispose()
            {
                // Disposes only the enumerator that is active at the time of the call.
                mEnumerator.Dispose();
            }
        }
        #endregion

        #region State

        Sim mActor;
        /// <summary>
        /// Filled only by UpdateTraits, which adds just the trait topics that
        /// AddToListIfPassesTests accepts at that moment.
        /// </summary>
        List<ActiveTopic> mTraits = new List<ActiveTopic>(); // These topics are never forgotten by the sim
        ForgetfulList<ActiveTopic> mForgettableTopics = new ForgetfulList<ActiveTopic>(kMaxNumEvents, true); // Event topics that can be forgotten over time
        List<ActiveTopic> mUnforgettableTopics = new List<ActiveTopic>(); // Event topics that cannot be forgotten (e.g. skill topics)
        #endregion

        public SimActiveTopics(Sim actor)
        {
            mActor = actor;
            UpdateTraits();
        }
        /// <summary>
        /// mActor is left null here, and UpdateTraits and GetTopicForConversation both dereference
        /// it.
        /// </summary>
        private SimActiveTopics() { }

        public void UpdateTraits()
        {
            // Clearing first means each call fully reflects the actor's current traits, with no
            // duplicates left over from an earlier call.
            mTraits.Clear();
            foreach (Trait trait in mActor.TraitManager.List)
            {
                string topicName = trait.ActiveTopic;
                if (topicName != null && topicName != "")
                {
                    // Tested with no conversation and inGroupTalk false, using the actor's own
                    // description and sim in both positions.
                    ActiveTopic.AddToListIfPassesTests(null, mTraits, topicName, mActor.SimDescription, mActor, false); 
                }
            }
        }

        /// <summary>
        /// Returns true only for fixed level pairs: 6 blocks 2, 7 blocks 3, 8 blocks 2, 4 and 6, 9
        /// blocks 5, and 10 blocks 4 and 8. Any other pair gives false, including every skillLevel
        /// below 6. For example, Blocks(8, 6) is true and Blocks(8, 5) is false.
        /// </summary>
        private bool Blocks(int skillLevel, int lowerLevel)
        {
            switch (skillLevel)
            {
                case 6:
                    if (lowerLevel == 2)
                    {
                        return true;
                    }
                    break;
                case 7:
                    if (lowerLevel == 3)
                    {
                        return true;
                    }
                    break;
                case 8:
                    if (lowerLevel == 4 || lowerLevel == 6 || lowerLevel == 2)
                    {
                        return true;
                    }
                    break;
                case 9:
                    if (lowerLevel == 5)
                    {
                        return true;
                    }
                    break;
                case 10:
                    if (lowerLevel == 8 || lowerLevel == 4)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        public List<ActiveTopic> GetTopicForConversation(SimDescription target, Conversation c, bool inGroupTalk)
        {
            // A service target gets only service topics, and none of the actor's own topics. The
            // service-specific name is tried only if it is non-null and registered in
            // ActiveTopicData. "Shared Service Topic" is always tried, with the target in both
            // positions.
            if (target.Service != null)
            {
                List<ActiveTopic> r = new List<ActiveTopic>();
                string serviceTopicName = target.Service.GetServiceTopic(target.CreatedSim); 
                if (serviceTopicName != null && ActiveTopicData.Exists(serviceTopicName))
                {
                    ActiveTopic.AddToListIfPassesTests(c, r, serviceTopicName, target, target, inGroupTalk);
                }
                ActiveTopic.AddToListIfPassesTests(c, r, "Shared Service Topic", target, target, inGroupTalk);
                return r;
            }
            else
            {
                // Topics appended after this call are added to the end of the already sorted list,
                // so they are not placed in sorted order.
                List<ActiveTopic> r = BuildUpSortedTopics(target, c, inGroupTalk);

                if (mActor.Household == target.Household)
                {
                    ActiveTopic.AddToListIfPassesTests(c, r, "Same Household", null, mActor, false);
                }
                
                // These general topics are offered only when the actor is human. Each is tested
                // with no subject and inGroupTalk false.
                if (mActor.IsHuman)
                {
                    ActiveTopic.AddToListIfPassesTests(c, r, "Play", null, mActor, false);
                    ActiveTopic.AddToListIfPassesTests(c, r, "Gossip", null, mActor, false);
                    ActiveTopic.AddToListIfPassesTests(c, r, "CelebrityTopic", target, mActor, false);
                    ActiveTopic.AddToListIfPassesTests(c, r, "Prom", null, mActor, false);
                    ActiveTopic.AddToListIfPassesTests(c, r, "Graduated Prep School", null, mActor, false);
                    ActiveTopic.AddToListIfPassesTests(c, r, "Graduated Military School", null, mActor, false);
                    ActiveTopic.AddToListIfPassesTests(c, r, "Graduated Art School", null, mActor, false);
                    ActiveTopic.AddToListIfPassesTests(c, r, "Graduated Sports Academy", null, mActor, false);
                    ActiveTopic.AddToListIfPassesTests(c, r, "Graduated Hippy School", null, mActor, false);                    
                    if (mActor.SimDescription.IsAlienEvolved)
                    {
                        ActiveTopic.AddToListIfPassesTests(c, r, "Is Alien", null, mActor, false);
                    }
                }
                
                // HasElement is checked before GetElement, and the Athletic branch also
                // null-checks the skill it gets back.
                if (mActor.SkillManager.HasElement(SkillNames.Charisma))
                {
                    ActiveTopic.AddToListIfPassesTests(c, r, "Charming Introduction", null, mActor, false);
                }

                if (mActor.SkillManager.HasElement(SkillNames.Athletic))
                {
                    Skill athletic = mActor.SkillManager.GetElement(SkillNames.Athletic);
                    // "Train Sim" is offered only once the actor's Athletic level reaches the gate
                    // that AthleticGameObject.TrainSim defines.
                    if (athletic != null && athletic.SkillLevel >= AthleticGameObject.TrainSim.AthleticSkillLevelGate)
                    {
                        ActiveTopic.AddToListIfPassesTests(c, r, "Train Sim", null, mActor, false);
                    }
                }
                return r;
            }
        }

        /// <summary>
        /// RemoveEventTopic reads the same Forgettable flag, so a topic is taken out of the list it
        /// went into, as long as its Data has not changed in between.
        /// </summary>
        public void AddEventTopic(ActiveTopic topic)
        {
            if (topic.Data.Forgettable)
            {
                AddForgettableTopic(topic);
            }
            else
            {
                AddUnforgettableTopic(topic);
            }
        }

        private void AddForgettableTopic(ActiveTopic topic)
        {
            foreach (ActiveTopic top in mForgettableTopics)
            {
                // Duplicates are found by type and parameter, not by reference. The stored
                // instance is kept and refreshed, and the incoming one is dropped.
                if (top.Identical(topic.Type, topic.Parameter))
                {
                    // If we already are talking about it, reinforce the topic instead of adding a new one
                    top.UpdateRecency();
                    return;
                }
            }
            // Reached only when no stored topic matches the incoming one.
            mForgettableTopics.Add(topic);
        }

        private void AddUnforgettableTopic(ActiveTopic topic)
        {
            foreach (ActiveTopic top in mUnforgettableTopics)
            {
                if (top.Identical(topic.Type, topic.Parameter))
                {
                    // Reinforce the topic instead of adding a new one
                    top.UpdateRecency();
                    return;
                }
            }
            mUnforgettableTopics.Add(topic);
        }

        public void RemoveEventTopic(ActiveTopic topic)
        {
            if (topic.Data.Forgettable)
            {
                mForgettableTopics.Remove(topic);
            }
            else
            {
                mUnforgettableTopics.Remove(topic);
            }
        }

        public void RemoveInvalidTopic(ActiveTopic topic)
        {
            // Tries both event lists without reading topic.Data.
            mForgettableTopics.Remove(topic);
            mUnforgettableTopics.Remove(topic);
        }

        public void RemoveAllEventTopics()
        {
            // Trait topics are left untouched; only UpdateTraits changes them.
            mForgettableTopics.Clear();
            mUnforgettableTopics.Clear();
        }

        /// <summary>
        /// Returns the live trait list typed as IEnumerable, not a copy.
        /// </summary>
        public IEnumerable<ActiveTopic> Traits { get { return mTraits; } }

        /// <summary>
        /// Compile a weighted list of topics to use in conversation with another sim
        /// </summary>
        /// <param name="targetDescription">The other sim</param>
        /// <returns>A list of topics sorted by desirability</returns>
        private List<ActiveTopic> BuildUpSortedTopics(SimDescription targetDescription, Conversation c, bool inGroupTalk)
        {
            // CreatedSim can be null. In that case every target-specific step below is skipped,
            // but the actor-side topics are still gathered.
            Sim target = targetDescription.CreatedSim;
            List<ActiveTopic> weightedTopics = new List<ActiveTopic>();

            foreach (ActiveTopic topic in mTraits)
            {
                ActiveTopic.AddToListIfPassesTests(c, weightedTopics, topic, inGroupTalk);
            }

            if (target != null)
            {
                UpdateChangeableTopics(target, c, weightedTopics, inGroupTalk); 

                // With no relationship, none of the target's traits are offered. Otherwise a trait
                // counts only if it is visible, the actor knows it and it names a topic.
                Relationship rel = Relationship.Get(mActor, target, false);
                if (rel != null)
                {
                    InformationLearnedAboutSim e = rel.InformationAbout(target); 
                    foreach (Trait traits in target.TraitManager.List)
                    {
                        if ((traits.IsVisible) && (e.KnowsTrait(traits.Guid)) && (!string.IsNullOrEmpty(traits.ActiveTopic)))
                        {
                            ActiveTopic.AddToListIfPassesTests(c, weightedTopics, traits.ActiveTopic, target.SimDescription, target.SimDescription, inGroupTalk);
                        }
                    }
                }

                // The target's last interaction is offered in two cases. The first is while the
                // target is still running that interaction and not routing. The second is after it
                // has finished, within MaxTimeToTalkAboutActionAfterFinishing minutes, unless its
                // tuning flags it unavailable after finishing. For example, with a limit of 30, a
                // finish 10 minutes ago qualifies and one 45 minutes ago does not.
                if (target.SocialComponent.LastInteractionToTalkAboutTuning != null)
                {
                    InteractionInstance interaction = target.CurrentInteraction;
                    bool flag = false;
                    if (interaction != null && target.SocialComponent.LastInteractionToTalkAboutId == interaction.Id)
                    {
                        if (!target.IsRouting)
                        {
                            flag = true;
                        }
                    }
                    else if (target.SocialComponent.LastInteractionToTalkAboutTuning != null && !target.SocialComponent.LastInteractionToTalkAboutTuning.HasFlags(InteractionTuning.FlagField.ActionTopicUnavailableAfterActionFinishes))
                    {
                        float num = SimClock.ElapsedTime(TimeUnit.Minutes, target.SocialComponent.LastInteractionFinishedWhen);
                        if (num < Conversation.MaxTimeToTalkAboutActionAfterFinishing)
                        {
                            flag = true;
                        }
                    }
                    if (flag)
                    {
                        string actionTopic = target.SocialComponent.LastInteractionToTalkAboutTuning.ActionTopic;
                        if (actionTopic != null && actionTopic != "")
                        {
                            ActiveTopic.AddToListIfPassesTests(c, weightedTopics, actionTopic, targetDescription, targetDescription, false);
                        }
                    }
                    else
                    {
                        // When neither case holds, including a target that is still running the
                        // interaction but routing, the stored interaction is cleared on the target
                        // itself, so later calls stop checking it.
                        target.SocialComponent.SetLastInteractionToTalkAbout(null);
                    }
                }
            }


            // Attempted for every non-service target, whether or not a target sim exists.
            ActiveTopic.AddToListIfPassesTests(c, weightedTopics, "Always On", null, mActor, inGroupTalk);

            // Others with whom we've recently talked or interacted
            foreach (Relationship r in mActor.SocialComponent.Relationships)
            {
                SimDescription otherSim = r.GetOtherSimDescription(mActor.SimDescription);
                if (otherSim != null && otherSim != mActor.SimDescription && otherSim != targetDescription)
                {
                    // Only sims the actor talked to within the last 6 hours count; the actor and
                    // the current target are excluded. For example, 5.5 hours qualifies and 6.5
                    // does not.
                    float timeElapsed = SimClock.ElapsedTime(TimeUnit.Hours, r.WhenLastTalked);
                    if (timeElapsed <= 6.0f)
                    {
                        bool commodityDataIsSymmetric = CommodityData.IsSymmetric(r.STC.CurrentCommodity);
                        // An amorous relationship gives the attraction topic, and a non-positive
                        // commodity gives the annoyance topic. Other positive commodities add
                        // nothing.
                        if (r.STC.CurrentCommodity == CommodityTypes.Amorous)
                        {
                            ActiveTopic.AddToListIfPassesTests(c, weightedTopics, "AttractedToThirdParty", otherSim, mActor, inGroupTalk);
                        }
                        else
                        {
                            CommodityData data = CommodityData.Get(r.STC.CurrentCommodity);
                            if (!data.mIsPositive)
                            {
                                ActiveTopic.AddToListIfPassesTests(c, weightedTopics, "AnnoyedWithThirdParty", otherSim, mActor, inGroupTalk);
                            }
                        }
                    }
                }
            }

            // Needs both occupations to be of the same runtime type and neither to be academic;
            // career level is not compared.
            if (targetDescription.CareerManager.Occupation != null && mActor.Occupation != null
                && targetDescription.CareerManager.Occupation.GetType() == mActor.Occupation.GetType() 
                && targetDescription.CareerManager.Occupation.IsAcademicCareer == false
                && mActor.Occupation.IsAcademicCareer == false)
            {
                ActiveTopic.AddToListIfPassesTests(c, weightedTopics, "Work General", mActor.SimDescription, mActor, inGroupTalk);
            }

            // Event topics that fail their test are removed from storage here, not just skipped,
            // before the lists are read.
            RemoveInvalidTopics();
            foreach (ActiveTopic topic in mForgettableTopics)
            {
                ActiveTopic.AddToListIfPassesTests(c, weightedTopics, topic, inGroupTalk);
            }

            foreach (ActiveTopic topic in mUnforgettableTopics)
            {
                ActiveTopic.AddToListIfPassesTests(c, weightedTopics, topic, inGroupTalk);
            }

            // The topic is tried when exactly one of the two is young adult or older. The actor's
            // description is always the subject. The second argument is whichever of the two is
            // the adult. Two adults or two younger sims get nothing.
            bool mActorIsadult = mActor.SimDescription.YoungAdultOrAbove;
            bool targetIsAdult = targetDescription.YoungAdultOrAbove;
            if (mActorIsadult && !targetIsAdult)
            {
                ActiveTopic.AddToListIfPassesTests(c, weightedTopics, "Adult to Child", mActor.SimDescription, mActor, inGroupTalk);
            }
            if (!mActorIsadult && targetIsAdult)
            {
                ActiveTopic.AddToListIfPassesTests(c, weightedTopics, "Adult to Child", mActor.SimDescription, targetDescription, inGroupTalk);
            }

            if (c != null)
            {
                // The conversation's own stale topics are pruned before its remaining topics are
                // offered.
                c.RemoveInvalidTopics();
                foreach (ActiveTopic topic in c.ActiveTopics)
                {
                    ActiveTopic.AddToListIfPassesTests(c, weightedTopics, topic, inGroupTalk);
                }
            }

            // The order comes from ActiveTopic's own comparison, which defines desirability.
            weightedTopics.Sort();
            return weightedTopics;
        }

        /// <summary>
        /// Check for new topics (e.g. buffs) for the other sims we're talking to
        /// </summary>
        /// <param name="target">The other sim with whom we're talking</param>
        /// <param name="c">Conversation or null</param>
        /// <param name="list">The weighted list of ActiveTopics</param>
        private void UpdateChangeableTopics(Sim target, Conversation c, List<ActiveTopic> list, bool inGroupTalk)
        {
            // Every buff topic of the actor is offered. The target's buff topics are offered only
            // when their data marks them as available to another sim.
            foreach (BuffInstance instance in mActor.BuffManager.Buffs)
            {
                if (!string.IsNullOrEmpty(instance.mBuff.Topic))
                {
                    ActiveTopic.AddToListIfPassesTests(c, list, instance.mBuff.Topic, mActor.SimDescription, mActor, inGroupTalk);
                }
            }

            foreach (BuffInstance instance in target.BuffManager.Buffs)
            {
                if (!string.IsNullOrEmpty(instance.mBuff.Topic))
                {
                    ActiveTopicData topicData = ActiveTopicData.Get(instance.mBuff.Topic);
                    if (topicData.AvailableForOtherSim)
                    {
                        ActiveTopic.AddToListIfPassesTests(c, list, instance.mBuff.Topic, target.SimDescription, target, inGroupTalk);
                    }
                }
            }

            // The target's social topics are filtered the same way, and a topic with null Data is
            // skipped.
            foreach (ActiveTopic topic in target.SocialComponent.ActiveTopics)
            {
                ActiveTopicData topicData = topic.Data;
                if (topicData != null && topicData.AvailableForOtherSim)
                {
                    ActiveTopic.AddToListIfPassesTests(c, list, topic, inGroupTalk);
                }
            }
            // Topics from the target's current lot are offered without the other-sim filter.
            foreach (ActiveTopic topic in target.LotCurrent.GetActiveTopics())
            {
                ActiveTopic.AddToListIfPassesTests(c, list, topic, inGroupTalk);
            }
        }

        private void RemoveInvalidTopics()
        {
            // Remove all topics that can no longer work
            List<ActiveTopic> removedTopics = new List<ActiveTopic>();
            foreach (ActiveTopic topic in mForgettableTopics)
            {              
                if (topic.PassesTestFunction() == false)
                {
                    removedTopics.Add(topic);
                }
            }

            foreach (ActiveTopic topic in removedTopics)
            {
                mForgettableTopics.Remove(topic);
            }

            removedTopics.Clear();
            foreach (ActiveTopic topic in mUnforgettableTopics)
            {
                if (topic.PassesTestFunction() == false)
                {
                    removedTopics.Add(topic);
                }
            }

            foreach (ActiveTopic topic in removedTopics)
            {
                mUnforgettableTopics.Remove(topic);
            }
        }

        #region IEnumerable<ActiveTopic> Members

        IEnumerator<ActiveTopic> IEnumerable<ActiveTopic>.GetEnumerator()
        {
            // Each call returns a new Enumerator, so several iterations can run independently.
            return new Enumerator(this);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }

        #endregion
    }
}
