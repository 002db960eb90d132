/*
 * Keeps a saved singleton that holds online dating state for each sim, keyed by sim description
 * id. Each record holds a profile, a list of possible matches rebuilt at most once per sim day, a
 * queue of sent messages whose replies become readable after a random delay, randomly generated
 * incoming messages, and a list of accepted dates. PostWorldInit creates or drops the singleton
 * depending on whether ProductVersion.EP5 is installed and the game is not on vacation; after a
 * load it rebinds each record to live sim descriptions and discards records whose sims are gone.
 * Accepting a date registers a lot-change listener that queues a chat between owner and date when
 * both are on the same lot. ChatSuccess and ChatFailure then remove the date again through
 * SimMetOnlineDate.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.OnlineDating;
using static Sims3.UI.OnlineDating.CheckMessagesDialog;

namespace Sims3.Gameplay.Utilities
{
    /// <summary>
    /// Only one instance exists, reached through Instance; the static helpers check IsActive first
    /// so that callers can use them while the feature is off.
    /// </summary>
    [Sims3.SimIFace.Persistable]
    public class OnlineDatingManager
    {
        /// <summary>
        /// Stays null while the feature is off. PostWorldInit and ClearStatics are the only methods
        /// shown that assign it.
        /// </summary>
        [PersistableStatic(false)]
        private static OnlineDatingManager sInstance = null;

        /// <summary>
        /// Per-sim state. The collections are created lazily and set back to null when they empty,
        /// so every reader null-checks them instead of testing for an empty collection.
        /// </summary>
        [Persistable]
        private class OnlineDatingRecord
        {
            /// <summary>
            /// Created on first request by the manager's instance GetProfileForSim, never here.
            /// </summary>
            public OnlineDatingProfile Profile = null;
            /// <summary>
            /// Not saved; FixUp restores it from the sim description the manager finds for mOwnerId
            /// after a load.
            /// </summary>
            [Persistable(false)]
            private SimDescription mOwnerSimDescription = null;
            /// <summary>
            /// Sim description id of the sim that owns this record, and the key of the record in
            /// mActiveRecords.
            /// </summary>
            private ulong mOwnerId = 0;

            /// <summary>
            /// Holds OnlineDatingProfile instances only, because PopulateMatches is the only method
            /// that adds to it; CleanUpPossibleMatches relies on that cast.
            /// </summary>
            private List<IDatingProfile> mPossibleMatches = null;
            /// <summary>
            /// Invalid means the matches were never generated, which forces GetPossibleMatches to
            /// rebuild them on the next call.
            /// </summary>
            private DateAndTime mLastTimeMatchesGenerated = DateAndTime.Invalid;

            /// <summary>
            /// Each sent message maps to the sim time at which its reply becomes readable;
            /// GetMessages moves due entries into mActiveMessages.
            /// </summary>
            private Dictionary<IOnlineDatingMessage, DateAndTime> mMessageQueue = null;
            /// <summary>
            /// Stored as raw ticks. CreateRandomMessages measures elapsed hours from this value and
            /// resets it whenever it rolls.
            /// </summary>
            private long mLastTimeMessagesRetrievedTicks = 0;

            private List<IOnlineDatingMessage> mActiveMessages = null;
            /// <summary>
            /// AcceptedDate registers mSimChangedLotEvent when it creates this list, and
            /// ClearAcceptedDates drops the list and the listener together.
            /// </summary>
            private List<ulong> mAcceptedDates = null;

            /// <summary>
            /// Not saved, so after a load CleanUpActiveMessages or AcceptedDate must register the
            /// listener again.
            /// </summary>
            [Persistable(false)]
            private EventListener mSimChangedLotEvent = null;

            private OnlineDatingRecord()
            {}

            /// <summary>
            /// Looks up the owner right away. Fields not set here stay null until first use.
            /// </summary>
            public OnlineDatingRecord(ulong simDescId)
            {
                mOwnerId = simDescId;
                mOwnerSimDescription = SimDescription.Find(mOwnerId);

                // Starting the clock now stops the first CreateRandomMessages call from rolling
                // for all the time that passed before the record existed.
                mLastTimeMessagesRetrievedTicks = SimClock.CurrentTime().Ticks;
            }

            /// <summary>
            /// Called by PostWorldInit after a load. It prunes every list of sims that are missing
            /// or dead, and refreshes their sim descriptions, before it rebinds the owner and the
            /// profile. Because CleanUpActiveMessages runs before CleanUpAcceptedDates, an empty
            /// active list clears the accepted dates first.
            /// </summary>
            public void FixUp(SimDescription simDesc)
            {
                CleanUpMessageQueue();
                CleanUpActiveMessages();
                CleanUpPossibleMatches();
                CleanUpAcceptedDates();

                mOwnerSimDescription = simDesc;

                if (Profile != null)
                {
                    Profile.FixUpSimDescription(simDesc);
                }
            }

            /// <summary>
            /// Prunes invalid matches, then rebuilds the list if it is missing, was never
            /// generated, or is at least one sim day old. Otherwise it returns the stored list
            /// itself, not a copy.
            /// </summary>
            public List<IDatingProfile> GetPossibleMatches()
            {
                CleanUpPossibleMatches();

                if (mPossibleMatches == null || mLastTimeMatchesGenerated == DateAndTime.Invalid ||
                    SimClock.ElapsedTime(TimeUnit.Days, mLastTimeMatchesGenerated) >= 1.0f)
                {
                    // The cleanup above can set the list to null when it empties, and a null list
                    // simply starts fresh.
                    if (mPossibleMatches == null)
                    {
                        mPossibleMatches = new List<IDatingProfile>();
                    }
                    else
                    {
                        // 1. Remove half the matches they've already seen, so they don't see the same thing
                        // over and over.
                        // 2. Remove random matches, so we're not starting over from the first sim each time.
                        int numMatchesToRemove = (int) (mPossibleMatches.Count * 0.5f);
                        // The count is truncated, so with 5 matches 2 are removed, and with 1
                        // match none are removed. Each pass picks an index from the list as it has
                        // shrunk so far.
                        for (int i = 0; i < numMatchesToRemove; i++)
                        {
                            mPossibleMatches.RemoveAt(RandomUtil.GetInt(mPossibleMatches.Count - 1));
                        }
                    }

                    // Tops the list up with new, unique sims until it reaches a freshly rolled
                    // target size.
                    PopulateMatches();

                    // Stamped after populating, so the next rebuild is due one sim day from this
                    // call.
                    mLastTimeMatchesGenerated = SimClock.CurrentTime();
                }

                return mPossibleMatches;
            }

            /// <summary>
            /// Sends a message from the owner to toSimDescId and queues its reply. The call is
            /// ignored if the recipient is invalid or if a message tied to that sim is already
            /// queued or active.
            /// </summary>
            public void AddSentMessage(ulong toSimDescId)
            {
                SimDescription toSimDesc;

                if (!OnlineDatingManager.ValidateSimDescriptionId(toSimDescId, out toSimDesc))
                {
                    return;
                }

                if (mMessageQueue == null)
                {
                    mMessageQueue = new Dictionary<IOnlineDatingMessage, DateAndTime>();
                }

                if (!AlreadyHaveMessageFromSim(toSimDescId))
                {
                    // Checks for an existing relationship record between owner and recipient; the
                    // result is passed into the message.
                    bool hasRelationship = mOwnerSimDescription.GetRelationship(toSimDesc, false) != null;
                    // Each reply is positive or negative on an even coin flip.
                    bool isPositiveMessage = RandomUtil.CoinFlip();

                    OnlineDatingMessage message = new OnlineDatingMessage(toSimDesc, mOwnerId, true,
                        isPositiveMessage, hasRelationship);
                    // Index 0 is the minimum and index 1 the maximum, in sim hours; with the
                    // defaults a reply arrives 15 to 48 hours after sending.
                    float timeToWait = RandomUtil.GetFloat(kMinMaxTimeToReplyToMessage[0], kMinMaxTimeToReplyToMessage[1]);
                    DateAndTime replyTime = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, timeToWait);

                    mMessageQueue.Add(message, replyTime);                    
                }
            }

            /// <summary>
            /// Returns the live active list, which callers can read or change directly. Queued
            /// replies whose due time has passed are promoted first, then random messages may be
            /// appended.
            /// </summary>
            public List<IOnlineDatingMessage> GetMessages()
            {
                if (mActiveMessages == null)
                {
                    mActiveMessages = new List<IOnlineDatingMessage>();
                }

                if (mMessageQueue != null)
                {
                    DateAndTime now = SimClock.CurrentTime();

                    // Due entries are collected first and removed afterwards, because a Dictionary
                    // cannot be changed while it is being enumerated.
                    foreach (KeyValuePair<IOnlineDatingMessage, DateAndTime> kvp in mMessageQueue)
                    {
                        if (now >= kvp.Value)
                        {
                            mActiveMessages.Add(kvp.Key);
                        }
                    }

                    // Walks every active message, older ones included. Removing a key that is not
                    // in the queue does nothing.
                    foreach (IOnlineDatingMessage message in mActiveMessages)
                    {
                        mMessageQueue.Remove(message);
                    }

                    if (mMessageQueue.Count == 0)
                    {
                        // Null marks an empty queue, as the null checks in the cleanup and lookup
                        // methods expect.
                        mMessageQueue = null;
                    }
                }

                CreateRandomMessages();

                return mActiveMessages;
            }

            /// <summary>
            /// Records that acceptedBySimDescId agreed to a date. Duplicate and invalid ids are
            /// ignored. The first accepted date creates the list and registers the lot listener.
            /// </summary>
            public void AcceptedDate(ulong acceptedBySimDescId)
            {
                if (mAcceptedDates != null && mAcceptedDates.Contains(acceptedBySimDescId))
                {
                    return;
                }

                SimDescription acceptedBySimDesc;

                if (!OnlineDatingManager.ValidateSimDescriptionId(acceptedBySimDescId, out acceptedBySimDesc))
                {
                    return;
                }

                if (mAcceptedDates == null)
                {
                    mAcceptedDates = new List<ulong>();
                    mSimChangedLotEvent = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, new
                        ProcessEventDelegate(this.SimMovedToLot));
                }

                // Makes the pair acquaintances, and a celebrity date becomes impressed by the
                // owner, before the id is stored.
                Relationship rel = mOwnerSimDescription.GetRelationship(acceptedBySimDesc, true, false);
                rel.MakeAcquaintances();
                if (acceptedBySimDesc.IsCelebrity)
                {
                    acceptedBySimDesc.CelebrityManager.AddImpressedBy(mOwnerSimDescription, false);
                }

                mAcceptedDates.Add(acceptedBySimDescId);
            }

            /// <summary>
            /// Handles two cases. In the first, the owner arrives on a lot where an accepted date
            /// already is; in the second, an accepted date arrives on the lot where the owner is.
            /// Both queue a chat on the owner with the date as actor. The handler always returns
            /// Keep, so only ClearAcceptedDates removes the listener.
            /// </summary>
            private ListenerAction SimMovedToLot(Event e)
            {
                Sim sim = e.Actor as Sim;
                if (sim == null)
                {
                    return ListenerAction.Keep;
                }

                Lot lot = e.TargetObject as Lot;
                // The world lot and events whose target is not a lot never start a date chat.
                if (lot == null || lot.IsWorldLot)
                {
                    return ListenerAction.Keep;
                }

                Sim ownerSim = mOwnerSimDescription.CreatedSim;
                Sim dateSim = null;
                ulong dateSimDescId;
                ulong simDescId = sim.SimDescription.SimDescriptionId;

                // The owner moved: look for any accepted date already on the new lot. If that
                // date's description or instantiated sim is missing, nothing is queued.
                if (mOwnerId == simDescId)
                {
                    if (DoesThisLotHaveAcceptedDate(lot, out dateSimDescId))
                    {
                        SimDescription dateSimDesc = SimDescription.Find(dateSimDescId);
                        if (dateSimDesc == null)
                        {
                            return ListenerAction.Keep;
                        }

                        dateSim = dateSimDesc.CreatedSim;
                        if (dateSim == null)
                        {
                            return ListenerAction.Keep;
                        }
                    }
                }
                else if (ownerSim != null && ownerSim.LotCurrent == lot && IsThisSimAnAcceptedDate(simDescId))
                {
                    dateSim = sim;
                }

                if (dateSim != null)
                {
                    // Builds the chat social from its name, with no menu path, each time a pairing
                    // is found.
                    SocialInteractionA.Definition interactionDef = new SocialInteractionA.Definition("Online Dating Chat", 
                        new string[0], null, false);

                    // The date is the actor and the owner the target, queued at user-directed
                    // priority.
                    InteractionInstance interactionInstance = interactionDef.CreateInstance(dateSim, ownerSim, new
                        InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);

                    ownerSim.InteractionQueue.AddAfterCheckingForDuplicates(interactionInstance);
                }

                return ListenerAction.Keep;
            }

            /// <summary>
            /// Compares OwnerId on both queued and active messages; either collection may be null.
            /// </summary>
            private bool AlreadyHaveMessageFromSim(ulong simDescId)
            {
                if (mMessageQueue != null)
                {
                    foreach (KeyValuePair<IOnlineDatingMessage, DateAndTime> kvp in mMessageQueue)
                    {
                        if (kvp.Key.OwnerId == simDescId)
                        {
                            return true;
                        }
                    }
                }

                if (mActiveMessages != null)
                {
                    foreach (IOnlineDatingMessage message in mActiveMessages)
                    {
                        if (message.OwnerId == simDescId)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Called once the owner has met the date. When the last date is removed, the lot
            /// listener goes too.
            /// </summary>
            public void RemoveSimFromAcceptedDates(ulong simDescId)
            {
                if (mAcceptedDates == null || mAcceptedDates.Count == 0)
                {
                    return;
                }

                mAcceptedDates.Remove(simDescId);
                if (mAcceptedDates.Count == 0)
                {
                    ClearAcceptedDates();
                }
            }

            /// <summary>
            /// Scans the sims on the lot and returns the first one, other than the owner, that is
            /// in the accepted list; its id goes to the out parameter, which is 0 when the method
            /// returns false.
            /// </summary>
            private bool DoesThisLotHaveAcceptedDate(Lot lot, out ulong acceptedDateSimDescId)
            {
                acceptedDateSimDescId = 0;

                if (mAcceptedDates == null || mAcceptedDates.Count == 0)
                {
                    return false;
                }

                List<Sim> sims = new List<Sim>(lot.GetSims());

                foreach (Sim sim in sims)
                {
                    ulong simDescId = sim.SimDescription.SimDescriptionId;

                    if (mOwnerId != simDescId && mAcceptedDates.Contains(simDescId))
                    {
                        acceptedDateSimDescId = simDescId;
                        return true;
                    }
                }

                return false;
            }

            public bool IsThisSimAnAcceptedDate(ulong simDescId)
            {
                if (mAcceptedDates == null || mAcceptedDates.Count == 0)
                {
                    return false;
                }

                return mAcceptedDates.Contains(simDescId);
            }

            /// <summary>
            /// Shuffles every sim living in the world and adds profiles in that random order until
            /// the list reaches a target count rolled from kMinMaxPossibleMatches. It expects
            /// mPossibleMatches to be non-null, which GetPossibleMatches ensures. If too few sims
            /// qualify, the list simply ends up shorter.
            /// </summary>
            private void PopulateMatches()
            {
                List<SimDescription> allSims = new List<SimDescription>(Household.AllSimsLivingInWorld());
                RandomUtil.RandomizeListOfObjects(allSims);

                int numMatchesToFind = RandomUtil.GetInt(kMinMaxPossibleMatches[0], kMinMaxPossibleMatches[1]);

                foreach (SimDescription simDesc in allSims)
                {
                    ulong simDescId = simDesc.SimDescriptionId;
                    // Skips the owner, teens and younger, non-humans, IsEP11Bot sims and the
                    // owner's own household.
                    if (simDescId == mOwnerId || simDesc.TeenOrBelow || !simDesc.IsHuman || simDesc.IsEP11Bot ||
                        mOwnerSimDescription.IsMemberOfMyHousehold(simDesc))
                    {
                        continue;
                    }

                    // A celebrity is offered only to a celebrity owner, and only when
                    // GetCelebrityLevelDelta against the owner is zero or more.
                    if (simDesc.IsCelebrity)
                    {
                        if (!mOwnerSimDescription.IsCelebrity)
                        {
                            continue;
                        }

                        int delta = simDesc.CelebrityManager.GetCelebrityLevelDelta(mOwnerSimDescription);
                        if (delta < 0)
                        {
                            continue;
                        }
                    }

                    // Dedupes by OwnerId, so sims kept from the earlier halving are not added
                    // twice.
                    bool alreadyHaveIt = false;
                    foreach (OnlineDatingProfile prof in mPossibleMatches)
                    {
                        if (prof.OwnerId == simDescId)
                        {
                            alreadyHaveIt = true;
                            break;
                        }
                    }

                    if (!alreadyHaveIt)
                    {
                        // Liar status is cached per sim in the manager, so one sim shows the same
                        // honesty to every owner who browses.
                        bool isLiar = OnlineDatingManager.Instance.GetLiarStatus(simDesc);
                        OnlineDatingProfile prof = new OnlineDatingProfile(simDescId, isLiar);

                        if (mPossibleMatches == null)
                        {
                            mPossibleMatches = new List<IDatingProfile>();
                        }

                        mPossibleMatches.Add(prof);

                        // Checked only after an add, so a list already at or over the target still
                        // gets one more profile before the method returns.
                        if (mPossibleMatches.Count >= numMatchesToFind)
                        {
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Rolls once for each full kFrequencyToTryForMessage hours since the last roll. With
            /// the default of 8 hours, 30 elapsed hours give 3 rolls; the clock is then reset to
            /// now, so the remaining 6 hours are lost. Each roll succeeds with
            /// kChanceToGetRandomMessage; a success turns the first suitable possible match into a
            /// positive incoming message.
            /// </summary>
            private void CreateRandomMessages()
            {
                // Check and see if we should create some messages.  Note that we may create more than one set of
                // messages, for example if the player comes back to the game after a long absence.

                long nowTicks = SimClock.CurrentTime().Ticks;
                float hoursElapsed = SimClock.ConvertFromTicks(nowTicks - mLastTimeMessagesRetrievedTicks,
                    TimeUnit.Hours);

                if (hoursElapsed < kFrequencyToTryForMessage)
                {
                    return;
                }

                mLastTimeMessagesRetrievedTicks = nowTicks;
                int numRolls = (int) (hoursElapsed / kFrequencyToTryForMessage);

                // Counts down on each successful roll that leaves candidates, which caps a single
                // call at kMaxRandomMessagesPerTry successes.
                int messagesCreated = kMaxRandomMessagesPerTry;
                // Only matches whose gender equals the owner's preference can send a random
                // message.
                bool genderPreferenceIsFemale = mOwnerSimDescription.GenderPreferenceIsFemale();

                // A copy, so candidates dropped here stay in the stored matches. This call can
                // also rebuild the matches if they are a day old.
                List<IDatingProfile> profiles = new List<IDatingProfile>(GetPossibleMatches());

                for (int i = 0; i < numRolls; i++)
                {
                    if (RandomUtil.RandomChance01(kChanceToGetRandomMessage))
                    {
                        List<IDatingProfile> removeProfiles = null;

                        foreach (IDatingProfile profile in profiles)
                        {
                            ulong simDescId = profile.OwnerId;
                            SimDescription simDesc;

                            // Drops candidates that are invalid, of the wrong gender, already
                            // related to the owner, or already tied to a message, so later rolls
                            // do not test them again.
                            if (!OnlineDatingManager.ValidateSimDescriptionId(simDescId, out simDesc) ||
                                simDesc.IsFemale != genderPreferenceIsFemale || 
                                mOwnerSimDescription.GetRelationship(simDesc, false) != null || 
                                AlreadyHaveMessageFromSim(simDescId))
                            {
                                if (removeProfiles == null)
                                {
                                    removeProfiles = new List<IDatingProfile>();
                                }

                                removeProfiles.Add(profile);
                            }
                            else
                            {
                                mActiveMessages.Add(new OnlineDatingMessage(simDesc, mOwnerId, false, true, false));
                                // The break that follows is needed: changing the list while
                                // foreach continues over it would throw.
                                profiles.Remove(profile);

                                break;
                            }
                        }

                        if (removeProfiles != null && removeProfiles.Count > 0)
                        {
                            foreach (IDatingProfile profile in removeProfiles)
                            {
                                profiles.Remove(profile);
                            }

                            removeProfiles = null;
                        }

                        // Stops rolling once every candidate has been used or dropped.
                        if (profiles != null && profiles.Count > 0)
                        {
                            if (--messagesCreated <= 0)
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Walks backwards so removals do not move entries that are still unvisited. Valid
            /// profiles get their sim description refreshed, and the list goes to null when it
            /// empties.
            /// </summary>
            private void CleanUpPossibleMatches()
            {
                if (mPossibleMatches == null || mPossibleMatches.Count == 0)
                {
                    return;
                }

                for (int i = mPossibleMatches.Count - 1; i >= 0; i--)
                {
                    OnlineDatingProfile profile = mPossibleMatches[i] as OnlineDatingProfile;
                    SimDescription simDesc;

                    if (OnlineDatingManager.ValidateSimDescriptionId(profile.OwnerId, out simDesc))
                    {
                        profile.FixUpSimDescription(simDesc);
                    }
                    else
                    {
                        mPossibleMatches.Remove(profile);
                    }
                }

                if (mPossibleMatches.Count == 0)
                {
                    mPossibleMatches = null;
                }
            }

            /// <summary>
            /// Removes queued messages whose sender id no longer resolves and re-attaches the rest
            /// to fresh sim descriptions; removal waits until enumeration is done.
            /// </summary>
            private void CleanUpMessageQueue()
            {
                if (mMessageQueue == null)
                {
                    return;
                }

                List<IOnlineDatingMessage> removeKeys = new List<IOnlineDatingMessage>();

                foreach (KeyValuePair<IOnlineDatingMessage, DateAndTime> kvp in mMessageQueue)
                {
                    OnlineDatingMessage message = kvp.Key as OnlineDatingMessage;
                    SimDescription simDesc;

                    if (!OnlineDatingManager.ValidateSimDescriptionId(message.OwnerId, out simDesc))
                    {
                        removeKeys.Add(message);
                    }
                    else
                    {
                        message.FixUp(simDesc);
                    }
                }

                foreach (IOnlineDatingMessage message in removeKeys)
                {
                    mMessageQueue.Remove(message);
                }

                if (mMessageQueue.Count == 0)
                {
                    mMessageQueue = null;
                }
            }

            /// <summary>
            /// Iterates a copy because invalid messages are removed from the live list. When no
            /// active messages remain, the accepted dates and the lot listener are also cleared;
            /// otherwise the listener is registered again.
            /// </summary>
            private void CleanUpActiveMessages()
            {
                if (mActiveMessages == null)
                {
                    return;
                }

                List<IOnlineDatingMessage> activeMessages = new List<IOnlineDatingMessage>(mActiveMessages);

                foreach (IOnlineDatingMessage message in activeMessages)
                {
                    SimDescription simDesc = null;

                    if (!OnlineDatingManager.ValidateSimDescriptionId(message.OwnerId, out simDesc))
                    {
                        mActiveMessages.Remove(message);
                    }
                    else
                    {
                        (message as OnlineDatingMessage).FixUp(simDesc);
                    }
                }

                if (mActiveMessages.Count == 0)
                {
                    ClearAcceptedDates();
                }
                else
                {
                    // Just in case, make sure our listener's registered.
                    mSimChangedLotEvent = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, new
                        ProcessEventDelegate(this.SimMovedToLot));
                }
            }

            /// <summary>
            /// Drops accepted dates whose sims are missing or dead, working from a copy of the
            /// list, and clears the listener if none remain.
            /// </summary>
            private void CleanUpAcceptedDates()
            {
                if (mAcceptedDates == null)
                {
                    return;
                }

                // first, remove the ones that don't map to valid sim descriptions.
                List<ulong> cleanupDates = new List<ulong>(mAcceptedDates);
                SimDescription simDesc;

                foreach (ulong simDescId in cleanupDates)
                {
                    if (!OnlineDatingManager.ValidateSimDescriptionId(simDescId, out simDesc))
                    {
                        mAcceptedDates.Remove(simDescId);
                    }
                }

                if (mAcceptedDates.Count == 0)
                {
                    ClearAcceptedDates();
                }
            }

            /// <summary>
            /// Resets the list and the listener together, so AcceptedDate registers a new listener
            /// when the next date is added.
            /// </summary>
            private void ClearAcceptedDates()
            {
                mAcceptedDates = null;
                EventTracker.RemoveListener(mSimChangedLotEvent);
                mSimChangedLotEvent = null;
            }
        }

        /// <summary>
        /// Index 0 is the minimum and index 1 the maximum passed to RandomUtil.GetInt in
        /// PopulateMatches.
        /// </summary>
        [Tunable, TunableComment("The min/max number of possible matches that should show up when a Sim is browsing.")]
        public static int[] kMinMaxPossibleMatches = new int[] { 20, 25 };

        [Tunable, TunableComment("The min/max time, in sim hours, before someone should respond to your message.")]
        private static float[] kMinMaxTimeToReplyToMessage = new float[] { 15, 48 };

        [Tunable, TunableComment("The frequency, in sim hours, to roll for a message from a random sim. 0.0+")]
        private static float kFrequencyToTryForMessage = 8.0f;

        [Tunable, TunableComment("The chance of getting a random message from someone every " +
            "kFrequencyToTryForMessage. 0.0 - 1.0")]
        private static float kChanceToGetRandomMessage = 0.2f;

        [Tunable, TunableComment("The maximum number of random messages to generate at one time.  This is to avoid " +
            "a ridiculous number of messages if the player doesn\'t use online dating for a long time. 0+")]
        private static int kMaxRandomMessagesPerTry = 15;

        /// <summary>
        /// Keyed by owner sim description id and set to null when emptied by RemoveProfileForSim;
        /// GetRecordForSim creates it again on demand.
        /// </summary>
        private Dictionary<ulong, OnlineDatingRecord> mActiveRecords = null;
        /// <summary>
        /// Coin-flip liar results cached by sim description id for NPCs only; see GetLiarStatus.
        /// </summary>
        private Dictionary<ulong, bool> mLiarList = null;

        public static bool IsActive
        {
            get { return (OnlineDatingManager.sInstance != null); }
        }

        public static OnlineDatingManager Instance
        {
            get { return OnlineDatingManager.sInstance; }
        }

        private OnlineDatingManager()
        {
        }

        /// <summary>
        /// Three cases. With no instance and the feature needed, it creates one. With an instance
        /// and the feature not needed, it drops it with all its state. With an instance and the
        /// feature needed, it prunes and fixes up the loaded records and liar entries.
        /// </summary>
        public static void PostWorldInit()
        {
            bool isDatingManagerNeeded = GameUtils.IsInstalled(ProductVersion.EP5) && !GameUtils.IsOnVacation();

            if (sInstance == null)
            {
                if (isDatingManagerNeeded)
                {
                    sInstance = new OnlineDatingManager();
                }
            }
            else if (!isDatingManagerNeeded)
            {
                sInstance = null;
            }
            else
            {
                if (sInstance.mActiveRecords != null)
                {
                    // Copies the dictionary so that entries can be removed from the original while
                    // looping.
                    Dictionary<ulong, OnlineDatingRecord> tempDict = new Dictionary<ulong, OnlineDatingRecord>
                        (sInstance.mActiveRecords);
                    foreach (KeyValuePair<ulong, OnlineDatingRecord> kvp in tempDict)
                    {
                        ulong simDescId = kvp.Key;
                        SimDescription simDesc = SimDescription.Find(simDescId);
                        if (simDesc == null)
                        {
                            sInstance.mActiveRecords.Remove(simDescId);
                        }
                        else
                        {
                            kvp.Value.FixUp(simDesc);
                        }
                    }
                }

                // Liar entries are removed only when the sim description is gone entirely; unlike
                // the records, dead sims keep their entry.
                if (sInstance.mLiarList != null)
                {
                    Dictionary<ulong, bool> tempDict = new Dictionary<ulong, bool>(sInstance.mLiarList);
                    foreach (KeyValuePair<ulong, bool> kvp in tempDict)
                    {
                        ulong simDescId = kvp.Key;
                        SimDescription simDesc = SimDescription.Find(simDescId);
                        if (simDesc == null)
                        {
                            sInstance.mLiarList.Remove(simDescId);
                        }
                    }
                }
            }
        }

        public static void ClearStatics()
        {
            sInstance = null;
        }

        /// <summary>
        /// A sim "has a profile" when any record exists for it, even one whose Profile field is
        /// still null.
        /// </summary>
        public static bool SimHasProfile(ulong simDescId)
        {
            if (sInstance == null)
            {
                return false;
            }

            if (sInstance.mActiveRecords == null)
            {
                return false;
            }

            return sInstance.mActiveRecords.ContainsKey(simDescId);
        }

        /// <summary>
        /// Checks for an existing record first, so unlike the instance overload it never creates a
        /// record; it returns null when the feature is off or there is no record.
        /// </summary>
        public static OnlineDatingProfile GetProfileForSim(Sim s)
        {
            if (!IsActive || !SimHasProfile(s.SimDescription.SimDescriptionId))
            {
                return null;
            }

            OnlineDatingProfile prof = Instance.GetProfileForSim(s.SimDescription.SimDescriptionId) as
                OnlineDatingProfile;

            return prof;
        }

        /// <summary>
        /// Fails for ids with no sim description, and for dead sims unless they are playable
        /// ghosts. In the dead case simDesc is still set, so callers must trust only the return
        /// value.
        /// </summary>
        public static bool ValidateSimDescriptionId(ulong simDescId, out SimDescription simDesc)
        {
            simDesc = SimDescription.Find(simDescId);

            if (simDesc == null)
            {
                // Nothing to do here.  Note that this happens if records exist for Sims in other save games.
                return false;
            }

            if (simDesc.IsDead && !simDesc.IsPlayableGhost)
            {
                return false;
            }

            return true;
        }

        public static bool TestChatSuccess(Sim actor, Sim target)
        {
            OnlineDatingProfile profileActor = OnlineDatingManager.GetProfileForSim(actor);

            // Succeeds unless the actor's profile is lying enough for rejection. An actor without
            // a profile has told no lies; only a manager that isn't running means failure.
            if (profileActor == null)
            {
                return IsActive;
            }

            return !profileActor.IsLyingEnoughForRejection();
        }

        /// <summary>
        /// sim1 is the sim with a profile, the actor being preferred when both have one. For
        /// example, if only the target has a profile, sim1 is the target and sim2 the actor. sim2
        /// is then removed from sim1's accepted dates, a positive notification is shown, and the
        /// meet event is sent in both directions.
        /// </summary>
        public static void ChatSuccess(Sim actor, Sim target)
        {
            OnlineDatingProfile profileActor = OnlineDatingManager.GetProfileForSim(actor);
            OnlineDatingProfile profileTarget = OnlineDatingManager.GetProfileForSim(target);
            if ((profileActor == null) && (profileTarget == null))
            {
                return;
            }

            Sim sim1 = (profileActor == null) ? target : actor;
            Sim sim2 = (sim1 == actor) ? target : actor;

            OnlineDatingManager.Instance.SimMetOnlineDate(sim1.SimDescription.SimDescriptionId,
                sim2.SimDescription.SimDescriptionId);

            NotificationSystem.Show(TNSNames.OnlineDatePositive, sim1, sim2 ,null, null, new bool[] { sim2.IsFemale }, 
                sim2.IsFemale, null, null);

            EventTracker.SendEvent(EventTypeId.kOnlineDatingMeetSomeone, sim1, sim2);
            EventTracker.SendEvent(EventTypeId.kOnlineDatingMeetSomeone, sim2, sim1);
        }

        /// <summary>
        /// Only an actor with a profile produces a failure result. A lie about body type picks the
        /// body-specific notification. The date is removed from the actor's list as on success, but
        /// the event is sent only from actor to target.
        /// </summary>
        public static void ChatFailure(Sim actor, Sim target)
        {
            OnlineDatingProfile profileActor = OnlineDatingManager.GetProfileForSim(actor);
            if (profileActor == null)
            {
                return;
            }

            TNSNames tns = TNSNames.OnlineDateNegative;
            if (profileActor.IsLyingAboutBodyType())
            {
                tns = TNSNames.OnlineDateNegativeBody;
            }
            OnlineDatingManager.Instance.SimMetOnlineDate(actor.SimDescription.SimDescriptionId,
                target.SimDescription.SimDescriptionId);
            NotificationSystem.Show(tns, target, actor, null, null, new bool[] { target.IsFemale }, 
                target.IsFemale, null, null);

            EventTracker.SendEvent(EventTypeId.kOnlineDatingMeetSomeone, actor, target);
        }

        /// <summary>
        /// True while either sim's record still lists the other as an accepted date.
        /// SimMetOnlineDate removes that entry, so this turns false once the pair has chatted.
        /// </summary>
        public static bool DidSimsMeetOnline(ulong simAId, ulong simBId)
        {
            if (!IsActive)
            {
                return false;
            }

            // GetRecordForSim adds an empty record when none exists, so this check can create
            // records for both sims.
            OnlineDatingRecord record = sInstance.GetRecordForSim(simAId);
            if (record != null && record.IsThisSimAnAcceptedDate(simBId))
            {
                return true;
            }

            record = sInstance.GetRecordForSim(simBId);
            if (record != null && record.IsThisSimAnAcceptedDate(simAId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the record and a non-liar profile on first use; the guard-free lookup means any
        /// id gets a record.
        /// </summary>
        public IDatingProfile GetProfileForSim(ulong simDescId)
        {
            OnlineDatingRecord record = GetRecordForSim(simDescId);

            if (record.Profile == null)
            {
                record.Profile = new OnlineDatingProfile(simDescId, false);
            }

            return record.Profile;
        }

        /// <summary>
        /// Drops the whole record, including its messages, matches and accepted dates, and sets the
        /// dictionary to null when it becomes empty.
        /// </summary>
        public void RemoveProfileForSim(ulong simDescId)
        {
            if (mActiveRecords != null && mActiveRecords.Count > 0)
            {
                mActiveRecords.Remove(simDescId);
                if (mActiveRecords.Count == 0)
                {
                    mActiveRecords = null;
                }
            }
        }

        public List<IDatingProfile> GetPossibleMatchesForSim(ulong simDescId)
        {
            // The ContainsKey guards here and in the methods below keep GetRecordForSim from
            // creating records for sims that never made a profile.
            if (mActiveRecords == null || !mActiveRecords.ContainsKey(simDescId))
            {
                return null;
            }
            OnlineDatingRecord record = GetRecordForSim(simDescId);

            return record.GetPossibleMatches();
        }

        public void AddSentMessage(ulong fromSimDescId, ulong toSimDescId)
        {
            if (mActiveRecords == null || !mActiveRecords.ContainsKey(fromSimDescId))
            {
                return;
            }

            OnlineDatingRecord record = GetRecordForSim(fromSimDescId);
            record.AddSentMessage(toSimDescId);
        }

        public List<IOnlineDatingMessage> GetMessagesForSim(ulong simDescId)
        {
            if (mActiveRecords == null || !mActiveRecords.ContainsKey(simDescId))
            {
                return null;
            }

            OnlineDatingRecord record = GetRecordForSim(simDescId);
            return record.GetMessages();
        }

        public void SimAcceptedDate(ulong ownerSimDescId, ulong accepterSimDescId)
        {
            if (mActiveRecords == null || !mActiveRecords.ContainsKey(ownerSimDescId))
            {
                return;
            }

            OnlineDatingRecord record = GetRecordForSim(ownerSimDescId);
            record.AcceptedDate(accepterSimDescId);
        }

        public void SimMetOnlineDate(ulong ownerSimDescId, ulong dateSimDescId)
        {
            if (mActiveRecords == null || !mActiveRecords.ContainsKey(ownerSimDescId))
            {
                return;
            }

            OnlineDatingRecord record = GetRecordForSim(ownerSimDescId);
            record.RemoveSimFromAcceptedDates(dateSimDescId);
        }

        /// <summary>
        /// Lazily creates the dictionary, and a new record for an unknown id, which it adds before
        /// returning it.
        /// </summary>
        private OnlineDatingRecord GetRecordForSim(ulong simDescId)
        {
            if (mActiveRecords == null)
            {
                mActiveRecords = new Dictionary<ulong, OnlineDatingRecord>();
            }

            if (mActiveRecords.ContainsKey(simDescId))
            {
                return mActiveRecords[simDescId];
            }

            OnlineDatingRecord record = new OnlineDatingRecord(simDescId);
            mActiveRecords.Add(simDescId, record);

            return record;
        }

        /// <summary>
        /// Sims that are not instantiated or are not NPCs are always honest, and that result is not
        /// cached. An NPC gets one coin flip, which is stored and reused on later calls.
        /// </summary>
        public bool GetLiarStatus(SimDescription simDesc)
        {
            Sim sim = simDesc.CreatedSim;
            if (sim == null || !sim.IsNPC)
            {
                return false;
            }

            if (mLiarList == null)
            {
                mLiarList = new Dictionary<ulong, bool>();
            }

            ulong simId = simDesc.SimDescriptionId;
            bool isLiar;

            if (mLiarList.TryGetValue(simId, out isLiar))
            {
                return isLiar;
            }

            isLiar = RandomUtil.CoinFlip();
            mLiarList.Add(simId, isLiar);

            return isLiar;
        }
    }
}
