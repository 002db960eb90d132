using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using System.Xml.Serialization;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.UI.CAS;
using System.Collections;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Autonomy
{
    /// <summary>
    /// Per-Sim list of the situations this Sim takes part in; routes interaction start and finish
    /// events to those situations' checks and to the checks of the lot the Sim stands on.
    /// </summary>
    [Persistable]
    public class SituationComponent
    {
        #region Fields

        Sim mActor;
        List<Situation> mSituations = new List<Situation>();
        #endregion
        #region Constructors

        public SituationComponent()
        {
        }

        public SituationComponent(Sim a)
        {
            mActor = a;
        }

        #endregion

        #region Methods

        public void OnReset()
        {
            foreach (Situation situation in mSituations)
            {
                // Each situation gets the owning Sim so it can drop or reset only that Sim's part.
                situation.OnReset(mActor);
            }
        }

        public bool InSituationOfType(Type t)
        {
            foreach(Situation s in mSituations)
            {
                // Matches subclasses too, so asking for a base situation type is true for any
                // derived situation.
                if(t.IsAssignableFrom(s.GetType()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With no situations this returns true; a single situation that disallows roles makes the
        /// whole answer false.
        /// </summary>
        public bool InSituationsThatAllowRoles()
        {
            foreach (Situation s in mSituations)
            {
                if (!s.AllowRoles)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule as for roles: true when empty, false as soon as one situation disallows
        /// leaving town.
        /// </summary>
        public bool InSituationsThatAllowOutOfTown()
        {
            foreach (Situation s in mSituations)
            {
                if (!s.AllowOutOfTown)
                    return false;
            }
            return true;
        }

        // Become part of a situation.
        public Sim AssignRole(Situation s )
        {
            // Duplicates are not filtered, so assigning the same situation twice adds it twice and
            // one RemoveRole leaves one entry.
            mSituations.Add( s );
            return mActor;
        }

        // Remove from situation.
        public void RemoveRole( Situation s )
        {
            // Removes only the first matching entry; a situation not in the list is ignored.
            mSituations.Remove( s );
        }


        /// <summary>
        /// Walks every situation and its Child chain first, then the current lot's checks, and
        /// stops at the first callback that sets Situation.sHasChangedState.
        /// </summary>
        void ProcessChecks( InteractionObjectPair interaction, Check.CallbackWhen callback)
        {
            // NOTE: All this processing is done on the Subject of the Situation.  Thus we can use ActorList to find the Subject(s).
            // The Check also has several bits of info, most helpful are target and object, which contains the Actor and Interactionobjectpair
            // The interactionObjectPair has a list of Checks and Object and Actor.
            foreach (Situation s in mSituations)
            {
                // Process the chain of situations until the subject of the situation is a different Sim.
                for (Situation rm = s; rm != null; rm = rm.Child)
                {
                    // Checks are keyed by Sim; a missing entry or one that isn't a Hashtable skips
                    // this link in the chain.
                    object mObject = rm.Checks[mActor];
                    Hashtable rCheckList = mObject as Hashtable;
                    if (rCheckList != null)
                    {
                        List<CheckWhat> checkWhats = interaction.Checks;
                        foreach (CheckWhat what in checkWhats)
                        {
                            CheckType type = what.mType;
                            // for each Interaction check, get the Situation's check,
                            // perform check type, subtract to get the point delta,
                            // Then depending on callback, Check.CallbackOnStart or Finish
                            ArrayList mArray = rCheckList[type] as ArrayList;
                            if (mArray != null)
                            {
                                // The flag is cleared before each batch so only a callback from
                                // this batch can end processing.
                                Situation.sHasChangedState = false;
                                foreach (Check mSituationCheck in mArray)
                                {
                                    // First perform "Test" which determines if (subject, target) pass check requirements
                                    if (mSituationCheck.Test(mActor, interaction.Target))
                                    {
                                        // Next, verify that the Interaction's "check threshold" is as high or higher than the situations's check threashold.
                                        // Otherwise, the situation's quest has already been started/complated with higher check requirements.
                                        if ((what.mThreshold > mSituationCheck.mThreshold) || (mSituationCheck.mThreshold == 0))
                                        {
                                            // Subtract to find delta, which can be used to adjust the failure count (sucess count is usually .Threshold minus delta).
                                            float mDelta = what.mThreshold - mSituationCheck.mThreshold;

                                            // In case the job is changes, we don't want the Check to be used again after a 
                                            // situation has changed. 
                                            if (callback == Check.CallbackWhen.Start)
                                                mSituationCheck.CallbackOnStart(mActor, mDelta);
                                            else
                                                mSituationCheck.CallbackOnFinish(mActor, mDelta);

                                            // A callback that changed state may have altered
                                            // mSituations or the chain, so iterating further could
                                            // touch stale checks or change the collection while it
                                            // is enumerated.
                                            if (Situation.sHasChangedState)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Last, process the checks of the lot the actor is on.
            if (mActor.LotCurrent != null)
            {
                // Lot checks run only if no situation check changed state earlier.
                foreach (Check c in mActor.LotCurrent.Checks)
                {
                    List<CheckWhat> checkWhats = interaction.Checks;
                    if (checkWhats != null)
                    {
                        foreach (CheckWhat what in checkWhats)
                        {
                            if (what.mType == c.mType)
                            {
                                // Lot checks need a delta of zero or more, so an equal threshold
                                // passes, for example 5 - 5 = 0; situation checks above need a
                                // strictly higher threshold unless theirs is zero.
                                float mDelta = what.mThreshold - c.mThreshold;
                                if (mDelta >= 0)
                                {
                                    // In case the job is changes, we don't want the Check to be used again after a 
                                    // situation has changed. 
                                    if (callback == Check.CallbackWhen.Start)
                                        c.CallbackOnStart(mActor, mDelta);
                                    else
                                        c.CallbackOnFinish(mActor, mDelta);

                                    if (Situation.sHasChangedState)
                                        return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback to situations in the situation's list that an interaction started.
        /// </summary>
        public void OnInteractionStarted(InteractionInstance interaction)
        {
            // Same processing as finish; only which callback gets called differs.
            ProcessChecks(interaction.InteractionObjectPair, Check.CallbackWhen.Start );
        }

        public void OnInteractionFinished(InteractionInstance interaction)
        {
            ProcessChecks(interaction.InteractionObjectPair, Check.CallbackWhen.Finish );
        }

        // Should be unnecessary.
        public void CleanupBadSituations()
        {
            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for(int i=mSituations.Count-1; i>=0; i-- )
            {
                Situation s = mSituations[i];
                // Drops any situation that is no longer in the global situation list.
                if ( Situation.sAllSituations.IndexOf(s) < 0)
                {
                    mSituations.RemoveAt(i);
                }
            }
        }
        #endregion


        #region Properties

        public List<Situation> Situations
        {
            // This is the live list and not a copy, so callers can change it.
            get { return mSituations; }
        }
        #endregion
    }
}
