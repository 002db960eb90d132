using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.UI
{
    /// <summary>
    /// Not saved with the game. Its state is rebuilt from StaticInitialize when the game loads.
    /// </summary>
    [Persistable(false)]
    internal class VisitorTracker
    {
        #region Visitor Utility Class
        
        private class Visitor : IVisitor
        {
            #region Properties
            public ObjectGuid ObjectId
            {
                get { return mSim.ObjectId; }
            }

            public string Name
            {
                get { return mSim.Name; }
            }

            public bool IsMale
            {
                // Tests only the Male bit of the gender flags, so any value without that bit
                // counts as not male.
                get { return ((uint)mSim.SimDescription.Gender & (uint)CASAgeGenderFlags.Male) != 0; }
            }

            #endregion
            #region Event Delegates
            public event IVisitorMoodFlavorDelegate OnMoodFlavorUpdated;
            #endregion
            #region Internal API
            public int CurrentMoodFlavorIndex()
            {
                if (mSim.SimDescription.IsGhost)
                {
                    // Ghosts use a mood ID taken from their death type instead of the 0–5 mood
                    // indices below, so the panel must handle both ranges.
                    return (int)SimDescription.GetMoodIDFromDeathType(mSim.SimDescription.DeathStyle);
                }
                else
                {
                    // Groups the mood flavours into six panel indices: 0 fair, 1 happy, 2 sad, 3
                    // angry, 4 tense, 5 uncomfortable. Anything else falls back to 0.
                    switch (mSim.MoodManager.MoodFlavor)
                    {
                        case MoodFlavor.Fair:
                            return 0;
                        case MoodFlavor.Happy:
                        case MoodFlavor.VeryHappy:
                        case MoodFlavor.Elated:
                        case MoodFlavor.Fulfilled:
                            return 1;
                        case MoodFlavor.Sad:
                        case MoodFlavor.Depressed:
                            return 2;
                        case MoodFlavor.Angry:
                        case MoodFlavor.Furious:
                            return 3;
                        case MoodFlavor.Tense:
                        case MoodFlavor.Stressed:
                            return 4;
                        case MoodFlavor.Uncomfortable:
                        case MoodFlavor.Miserable:
                            return 5;
                        default:
                            return 0;
                    }
                }
            }

            public void OnRightClick(UIMouseEventArgs eventArgs)
            {
                CameraController.RequestLerpToTarget(mSim.DisplayPosition, 1f, true);
            }

            public void OnLeftClick(UIMouseEventArgs eventArgs)
            {
                if (mSim != null)
                {
                    Sims3.Gameplay.UI.PieMenu.ClearInteractions();
                    GameObjectHit hit = new GameObjectHit(GameObjectHitType.Object);
                    mSim.OnPick(eventArgs, hit);
                }
            }
            #endregion
            #region Constructor / Destructor
            public void MakeVisitorCandidate()
            {
                // Must be paired with RemoveVisitorCandidate. Otherwise the mood manager keeps a
                // reference to this visitor and keeps invoking it.
                mSim.MoodManager.MoodFlavorChanged += new Sims3.Gameplay.ActorSystems.MoodManager.MoodFlavorChangedCallback(OnMoodFlavorChanged);
            }

            public void RemoveVisitorCandidate()
            {
                // This removes a new delegate instance. That works because delegate equality
                // compares the target and method.
                mSim.MoodManager.MoodFlavorChanged -= new Sims3.Gameplay.ActorSystems.MoodManager.MoodFlavorChangedCallback(OnMoodFlavorChanged);
            }

            public Visitor(Sim sim)
            {
                if (sim == null)
                {
                    throw new ArgumentException("Sim cannot be null", "sim");
                }
                mSim = sim;
            }

            #endregion
            #region VisitorTracker / Visitor Interactions
            private void OnMoodFlavorChanged(Sims3.Gameplay.Actors.Sim actor)
            {
                if (actor == mSim && mSim != null)
                {
                    // OnMoodFlavorUpdated is raised without a null check, so a subscriber must be
                    // attached before MakeVisitorCandidate is called.
                    OnMoodFlavorUpdated(this);
                }
            }
            #endregion

            Sim mSim;
        }
        
        #endregion
        #region Internal Constants and Members
        // Proximity in meters at which we will stop considering a Sim for inclusion
        // on the visitor skewer (if they are not on the same lot)
        [Tunable, TunableComment("Range: Positive float values.  Description:  Proximity in meters at which we will stop considering a Sim for inclusion on the visitor skewer (if they are not on the same lot)")]
        private static float kProximityStopThreshold = 10.0f;


        // Period in real (not Sim) seconds for when we will query for proximate Sims
        [Tunable, TunableComment("Range: Positive float values.  Description:  Period in real (not Sim) seconds for when we will query for proximate Sims")]
        private static float kRealTimeProximityCheckPeriod = 2.0f;

        // Period in Sim minutes for when we query for proximate Sims
        [Tunable, TunableComment("Range: Positive float values.  Description:  Period in Sim minutes for when we query for proximate Sims")] 
        private static float kSimTimeProximityCheckPeriod = 5.0f;

        #endregion
        #region Internal API
        /// <summary>
        /// The key is a sim that socialised with the selected sim. The value is only ever written
        /// as false here, and only entries with a false value are checked for proximity.
        /// </summary>
        private Dictionary<Sim, bool> mSocializedSims = new Dictionary<Sim, bool>();
        #endregion
        #region Constructor / Destructor / Iniitailization
        public static void StaticInitialize()
        {
            // Replaces any earlier instance without shutting it down, so StaticShutdown should
            // come first.
            mInstance = new VisitorTracker();
            mInstance.Initialize();
        }

        public static void StaticShutdown()
        {
            if (mInstance != null)
            {
                mInstance.Shutdown();
                mInstance = null;
            }
        }
        
        /// <summary>
        /// Initializes the Visitor tracker
        /// </summary>
        private void Initialize()
        {
            // Look for the selected sim in case the mod is being
            // initialized in the middle of a session
            SelectedSim = Sim.ActiveActor;

            mOnSelectedSimChangedEvent = EventTracker.AddListener(EventTypeId.kEventSimSelected, new ProcessEventDelegate(OnSelectedSimChanged));

            Sim.OnLotChangedEvent += new Sim.OnLotChanged(OnSimChangedLot);

            // The sim-time alarm fires every 5 sim minutes. The real-time stopwatch in
            // OnTimerCallback throttles it further, because sim time can run much faster than real
            // time.
            mProximityAlarm = AlarmManager.Global.AddAlarmRepeating(kSimTimeProximityCheckPeriod, TimeUnit.Minutes, new AlarmTimerCallback(OnTimerCallback), kSimTimeProximityCheckPeriod, 
                TimeUnit.Minutes, "VisitorSkewer", AlarmType.NeverPersisted, null);

            mProximityStopwatch = StopWatch.Create(StopWatch.TickStyles.Seconds | StopWatch.TickStyles.Milliseconds);
            mProximityStopwatch.Start();
            
            // true clears the socialised list, so the tracker starts without any leftovers.
            Rebuild(true);
        }

        /// <summary>
        /// Shuts down the plugin.
        /// </summary>
        private void Shutdown()
        {
            if (mOnSelectedSimChangedEvent != null)
            {
                EventTracker.RemoveListener(mOnSelectedSimChangedEvent);
                mOnSelectedSimChangedEvent = null;
            }

            Sim.OnLotChangedEvent -= new Sim.OnLotChanged(OnSimChangedLot);

            AlarmManager.Global.RemoveAlarm(mProximityAlarm);
            mProximityAlarm = AlarmHandle.kInvalidHandle;

            mProximityStopwatch.Dispose();
            mProximityStopwatch = null;

            // Going through the setter also removes the socialisation listener.
            SelectedSim = null;
        }
        #endregion
        #region Events
        /// <summary>
        /// Occurs when the actively selected Sim changes
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private ListenerAction OnSelectedSimChanged(Event e)
        {
            if (e != null)
            {
                // A null or non-sim actor clears the selection. Rebuild then empties the skewer.
                SelectedSim = e.Actor as Sim;
                Rebuild(true);
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Occurs when the active Sim socializes
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
		private ListenerAction OnSocialization(Event e)
		{
			SocialEvent socialEvent = e as SocialEvent;

			if (socialEvent != null)
			{
				// The target of the social is the one recorded. Repeat socials with the same sim
				// are ignored, which avoids needless rebuilds.
				Sim simA = socialEvent.TargetObject as Sim;

				// Add the sim to the list that socialized with the
				// controlled sim
				if (simA != null && !mSocializedSims.ContainsKey(simA))
				{
					mSocializedSims.Add(simA, false);
					Rebuild(false);
				}
			}
        
			return ListenerAction.Keep;
		}

        /// <summary>
        /// When an actor changes lots
        /// </summary>
        /// <param name="sim"></param>
        /// <param name="oldLot"></param>
        /// <param name="newLot"></param>
        private void OnSimChangedLot(Sim sim, Lot oldLot, Lot newLot)
        {
            // Rebuild if this is the selected sim or a visitor already in the set
            if (sim == SelectedSim || (mVisitors != null && mVisitors.ContainsKey(sim)))
            {
                // A rebuild happens when the selected sim moves or a listed visitor moves. Any sim
                // arriving on the selected sim's lot also triggers one.
                Rebuild(false);
            }
            else if ((SelectedSim != null) && (newLot == SelectedSim.LotCurrent))
            {
                Rebuild(false);
            }
        }
        #endregion
        #region Timer
        /// <summary>
        /// Called by the alarm system when the registered interval elapses.
        /// </summary>
        private void OnTimerCallback()
        {
            // Check to see if sufficient real time has passed for a proximity check to be done
            if (mProximityStopwatch.GetElapsedTimeFloat() > kRealTimeProximityCheckPeriod)
            {   
                ProcessProximity();

                // Restarts only after a check has run, so real-time checks are never closer
                // together than 2 seconds.
                mProximityStopwatch.Restart();
            }
        }

        /// <summary>
        /// Processes proximity by removing Sims from the list of
        /// socialized Sims if they are too far from the 
        /// actively selected Sim.
        /// </summary>
        private void ProcessProximity()
        {
            if (SelectedSim == null)
            {
                return;
            }

            bool bRebuildMainList = false;
            // Squared distances avoid a square root. With the 10 m threshold, sims at 100 squared
            // metres or more are dropped.
            float fThresholdSquared = kProximityStopThreshold*kProximityStopThreshold;
            List<Sim> simsToRemove = new List<Sim>();

            Vector3 selectedSimPosition = SelectedSim.Position;

            // For all Sims in the list of Sims with which the plugin
            //controling Sim has socialized
            foreach (KeyValuePair<Sim, bool> item in mSocializedSims)
            {
                // If the Sim has not crossed an architectural
                // boundary to cross a lot
                if (item.Value == false)
                {
                    Sim sim = item.Key;

                    // If the rooms are not compatible, remove them when Recomputing Proximity
                    if (!AreRoomsCompatible(sim, SelectedSim))
                    {
                        // A sim in a different room or lot is dropped whatever its distance,
                        // unless both sims are outdoors.
                        simsToRemove.Add(sim);
                        bRebuildMainList = true;
                        continue;
                    }

                    // if the selected sim is farther than the threshold distance
                    // away from the Sim then add the Sim to the list of Sims to
                    // remove and mark the list for rebuilding
                    float distanceSquared = (sim.Position - selectedSimPosition).LengthSqr();
                    // Exactly the threshold distance counts as too far.
                    if (distanceSquared >= fThresholdSquared)
                    {
                        simsToRemove.Add(sim);
                        bRebuildMainList = true;
                    }
                }
            }

            // remove the new Sims from the list of Sims that have socialized with the Sim
            foreach (Sim badSim in simsToRemove)
            {
                // Removal happens after the loop, because changing the dictionary during the
                // foreach would throw.
                mSocializedSims.Remove(badSim);
            }

            // Rebuild the skewer if the list has changed.
            if (bRebuildMainList)
            {
                Rebuild(false);
            }
        }

        /// <summary>
        /// Examines a pair of Sims to see whether they are in compatible rooms - eg on the
        /// same lot or in the same indoor room.
        /// </summary>
        /// <param name="simA"></param>
        /// <param name="simB"></param>
        /// <returns></returns>
        private static bool AreRoomsCompatible(Sim simA, Sim simB)
        {
            // Room 0 is treated as outdoors. Two sims with RoomId 0 match even on different lots.
            return (simA.LotCurrent == simB.LotCurrent && simA.RoomId == simB.RoomId) ||
                    (simA.RoomId == 0 && simB.RoomId == 0);
        }

        /// <summary>
        /// Clears the list of Sims that have socialized with the selected Sim.
        /// </summary>
        private void RebuildProximateSims()
        {
            // Clear everything out because we will rebuild this
            mSocializedSims.Clear();
        }

        /// <summary>
        /// Builds mVisitors
        /// </summary>
        /// <param name="bRebuildProximity"></param>
        private void Rebuild(bool bRebuildProximity)
        {
            // Validate the selected actor
            if (SelectedSim == null)
            {
                // With no selected sim, both the tracked set and the skewer are emptied.
                if (mVisitors != null)
                {
                    mVisitors.Clear();
                }

                if (VisitorSkewer.Instance != null)
                {
                    VisitorSkewer.Instance.ClearAllVisitors();
                }

                return;
            }

            // Save off the current list
            Dictionary<Sim, IVisitor> oldVisitors = mVisitors;
            // A fresh dictionary is used so that visitors no longer eligible simply drop out. The
            // surviving ones are carried over below.
            mVisitors = new Dictionary<Sim, IVisitor>();

            // Build the list of Sims who belong on the skewer: 
            // Resident Sims on the participant's lot, or guests on the participant's lot.
            List<Sim> potentialVisitors = new List<Sim>(); 

            // Figure out where this Sim can see and construct the skewer from that location
            Lot activeSelectedSimLot = SelectedSim.LotCurrent;
            // On the home lot, every greeted actor there is a candidate. On another residential
            // lot, only that lot's household members who are present are candidates.
            if (activeSelectedSimLot == SelectedSim.LotHome)
            {
                foreach (Sim sim in activeSelectedSimLot.GetAllActors())
                {
                    if (sim.IsOnAGreetedLot)
                    {
                        potentialVisitors.Add(sim);
                    }
                }
            }
            else if (activeSelectedSimLot.IsResidentialLot && SelectedSim.IsOnAGreetedLot && activeSelectedSimLot.Household != null)
            {
                foreach (Sim sim in activeSelectedSimLot.Household.AllActors)
                {
                    if (sim.LotCurrent == activeSelectedSimLot)
                    {
                        potentialVisitors.Add(sim);
                    }
                }
            }

            // Take care if we need to do the rebuild proximity
            if (bRebuildProximity)
            {
                // Clearing happens before the socialised sims are merged in, so a full rebuild
                // shows only lot-based candidates.
                RebuildProximateSims();
            }

            // Add the Sims that have socialized with the participant who aren't
            // participating themselves
            foreach (KeyValuePair<Sim, bool> relationshipSim in mSocializedSims)
            {
                potentialVisitors.Add(relationshipSim.Key);
            }

            IVisitor visitor;
            foreach (Sim actor in potentialVisitors)
            {
                // Members of the selected sim's own household are never shown. The ContainsKey
                // check guards against a sim that is both on the lot and in the socialised list.
                if (actor.Household != SelectedSim.Household && !mVisitors.ContainsKey(actor))
                {
                    if ((oldVisitors != null) && oldVisitors.TryGetValue(actor, out visitor))
                    {
                        // keep the visitor object around if it already existed rather than recreating it.
                        mVisitors.Add(actor, visitor);
                        // Reused visitors are removed from the old set. Whatever remains there is
                        // discarded, and nothing unhooks its mood subscription here.
                        oldVisitors.Remove(actor);
                    }
                    else
                    {
                        mVisitors.Add(actor, new Visitor(actor));
                    }
                }
            }

            if (VisitorSkewer.Instance != null)
            {
                // The skewer is refreshed before listeners are told, so handlers see the new list.
                VisitorSkewer.Instance.SetVisitors(mVisitors.Values);
            }

            // Announce to any client who cares that the list has changed
            if (VisitorsChanged != null)
            {
                VisitorsChanged();
            }
        }
        #endregion
        #region Events
        public delegate void VisitorsChangedCallback();
        public static event VisitorsChangedCallback VisitorsChanged;
        #endregion
        #region Properties
        internal static VisitorTracker Instance
        {
            get { return mInstance; }
        }

        internal Dictionary<Sim, IVisitor> Visitors
        {
            get { return mVisitors; }
        }

        internal Sim SelectedSim
        {
            get { return mSelectedSim; }
            set
            {
                // Re-assigning the same sim does nothing, so the listener is not duplicated.
                if (mSelectedSim != value)
                {
                    // disconnect from old selected Sim
                    if (mOnSocializationEvent != null)
                    {
                        EventTracker.RemoveListener(mOnSocializationEvent);
                        mOnSocializationEvent = null;
                    }

                    // swap in the newly selected Sim
                    mSelectedSim = value;

                    // connect to new selected Sim
                    if (mSelectedSim != null)
                    {
                        // The listener is scoped to the selected sim, so only that sim's socials
                        // are recorded.
                        mOnSocializationEvent = EventTracker.AddListener(EventTypeId.kSocialInteraction, new ProcessEventDelegate(OnSocialization), mSelectedSim);
                    }
                }
            }
        }

        private Dictionary<Sim, IVisitor> mVisitors;
        private Sim mSelectedSim;
        private EventListener mOnSelectedSimChangedEvent;
		private EventListener mOnSocializationEvent;
        private Sims3.Gameplay.Utilities.AlarmHandle mProximityAlarm;
        private StopWatch mProximityStopwatch = null;
        #endregion

        private static VisitorTracker mInstance;
    }
}
