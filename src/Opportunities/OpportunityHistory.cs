/*
 * Keeps one Sim's opportunity record: a set of completed opportunity ids, recent user rejections
 * with the tick they happened, the last opportunity given in each category, and at most one
 * current opportunity per category. Gameplay code updates these tables through the
 * Add/Remove/Clear/Has methods. The save stream (ExportContent/ImportContent) always carries the
 * completed set and the last-given array. The current opportunities, with their listener states
 * and original source and target, and the HasHadAdventure flag are written and read only while
 * GameStates.IsTravelling. StoreOpportunityForTravel fills the live state into a category's entry
 * and must run after AddCurrentOpportunity has created that entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.Opportunities
{
    [Persistable]
    public class OpportunityHistory : IExportableContent
    {
        /// <summary>
        /// Used as a set of opportunity ids (the enum value cast to ulong); every stored value is
        /// true and only the presence of a key is ever checked.
        /// </summary>
        Dictionary<ulong, bool> mCompletedOpportunities = new Dictionary<ulong,bool>();
        /// <summary>
        /// Maps a rejected opportunity id to SimClock.CurrentTicks at the moment of rejection,
        /// stored as a float; UpdateRejectedOpportunities prunes old entries.
        /// </summary>
        Dictionary<ulong, float> mUserRejectedOpportunities = new Dictionary<ulong,float>();
        /// <summary>
        /// One slot per OpportunityCategory, indexed by the category's int value;
        /// OpportunityNames.Undefined marks a category with nothing recorded.
        /// </summary>
        OpportunityNames[] mLastOpportunities = new OpportunityNames[(int)OpportunityCategory.NumCategories];
        /// <summary>
        /// One slot per OpportunityCategory; null means the Sim has no current opportunity in that
        /// category.
        /// </summary>
        OpportunityExportInfo[] mCurrentOpportunities = new OpportunityExportInfo[(int)OpportunityCategory.NumCategories];

        /// <summary>
        /// Read by UpdateRejectedOpportunities: a rejection is kept until this many days times 1440
        /// ticks have passed since it was recorded.
        /// </summary>
        [TunableComment("Range:  Sim days.  Description:  Number of Sim days we should remember that a user rejected an opportunity.")]
        [Tunable]
        public static readonly int kSimDaysToRememberUserRejection = 5;

        [TunableComment("Range:  Float multiplier.  Description:  Multiplier on the probability of opportunities to get picked if they have been user-rejected.")]
        [Tunable]
        public static readonly float kUserRejectedOpportunityWeightMultiplier = 0.25f;

        /// <summary>
        /// Starts every category as Undefined so GetLastOpportunity reports nothing given until
        /// SetLastOpportunityGiven is called.
        /// </summary>
        public OpportunityHistory()
        {
            for (int i = 0; i < (int)OpportunityCategory.NumCategories; ++i)
                mLastOpportunities[i] = OpportunityNames.Undefined;
        }

        /// <summary>
        /// A persistable snapshot of one current opportunity: its ids, text and chain as given to
        /// AddCurrentOpportunity, plus the runtime state StoreOpportunityForTravel copies in before
        /// travel.
        /// </summary>
        [Persistable]
        public class OpportunityExportInfo
        {
            /// <summary>
            /// Takes no arguments; the field initializers below still run, so ListenerStates,
            /// OriginalSource, OriginalTarget and ExpirationTime are never null after construction.
            /// </summary>
            private OpportunityExportInfo()
            {
            }

            public OpportunityExportInfo(OpportunityNames guid, ulong sourceSimDescriptionId, ulong targetSimDescriptionId, List<OpportunityNames> chain, List<int> targetInteractionNumberItemsRequired, string localizedName, string localizedDescription, string localizedDeadline)
            {
                Guid = guid;
                SourceSimDescriptionId = sourceSimDescriptionId;
                TargetSimDescriptionId = targetSimDescriptionId;
                Chain = chain;
                TargetInteractionNumberItemsRequired = targetInteractionNumberItemsRequired;
                LocalizedName = localizedName;
                LocalizedDescription = localizedDescription;
                LocalizedDeadline = localizedDeadline;
            }

            public OpportunityNames Guid;

            public ulong SourceSimDescriptionId;

            public ulong TargetSimDescriptionId;

            public List<OpportunityNames> Chain;

            public List<int> TargetInteractionNumberItemsRequired;

            public string LocalizedName;

            public string LocalizedDescription;

            public string LocalizedDeadline;

            /// <summary>
            /// Fixed at three slots. ExportContent writes only the leading run of non-null entries
            /// and stops at the first null. ImportContent fills slot j from listener child j.
            /// </summary>
            public EventListenerExportInfo[] ListenerStates = new EventListenerExportInfo[3];

            public int LocalizationIndex = 0;

            public WorldName WorldStartedIn = WorldName.UnKnown;

            public string SavedTargetName = null;

            public Opportunity.SourceOrTargetInfo OriginalTarget = new Opportunity.SourceOrTargetInfo();

            public Opportunity.SourceOrTargetInfo OriginalSource = new Opportunity.SourceOrTargetInfo();

            /// <summary>
            /// Set to the clock time at construction; StoreOpportunityForTravel replaces it with
            /// the opportunity's TimeoutTime.
            /// </summary>
            public DateAndTime ExpirationTime = SimClock.CurrentTime();
        }

        public bool HasHadAdventure;

        #region Import/Export
        /// <summary>
        /// Keys for properties in the save stream. kCurrentOpp and kListenerState are base keys:
        /// the index of each child is added to them to form that child's key.
        /// </summary>
        private const uint kNumCompletedOpps = 0xFD37FB04; //int
        private const uint kCompletedOpps = 0x91FE726E; //ulong array of opps
        private const uint kLastOpps = 0x02D9CE63; //ulong array of opps

        private const uint kNumCurrentOpps = 0xD455224C; //int
        private const uint kCurrentOpp = 0xC7B97486;

        //now in subchunks
        private const uint kOpportunityGuid = 0xD7F8BA77; //ulong GUID
        private const uint kOpportunityCategory = 0xB7F69570; //int
        private const uint kOpportunitySourceId = 0x60EC97E8; //ulong - sim description id of the source sim
        private const uint kOpportunityTargetId = 0xC4E6AC5C; //ulong - sim description id of the target sim
        private const uint kOpportunityNumItemsRequired = 0x99E4B9C7; //int array
        private const uint kOpportunityLocalizedName = 0x0BBCAF5A; //string
        private const uint kOpportunityLocalizedDescription = 0x7E6D1FFB; // string
        private const uint kOpportunityLocalizedDeadline = 0xCA7C6F3F; //string
        private const uint kOpportunityChainedOpps= 0x6DE11A8E; // ulong array of opps - nullable
        private const uint kHasHadAdventureKey = 0x08C07E3F; // bool
        
        // per event state
        private const uint kListenerState = 0x08E04F5C; //event
        private const uint kNumActiveListeners = 0x08E329BC; // int
        private const uint kLocalizationIndex = 0x08E04F6E; //int
        private const uint kWorldStartedIn = 0x08E174FA; //ulong
        private const uint kSavedTargetName = 0x08E17514; // string
        private const uint kOriginalSourceChildId = 0x08E2FF36; // child key
        private const uint kOriginalTargetChildId = 0x08E2FF48; // child key

        /// <summary>
        /// Always returns true. The completed set and the last-given array are written on every
        /// save; the current opportunities are written only when travelling.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteInt32(kNumCompletedOpps, mCompletedOpportunities.Count);
            // The dictionary keys are copied into a plain array because the writer takes a ulong
            // array; the order follows the dictionary's key enumeration.
            ulong[] completedOpps = new ulong[mCompletedOpportunities.Count];
            mCompletedOpportunities.Keys.CopyTo(completedOpps, 0);
            writer.WriteUint64(kCompletedOpps, completedOpps);

            // The enum array goes through object so it can be passed as ulong[]; the runtime
            // allows this between an enum array and an array of its underlying integer type, so it
            // is written without converting each element.
            writer.WriteUint64(kLastOpps, (ulong[])(object)mLastOpportunities);

            if (GameStates.IsTravelling)
            {
                // category follows the array index of each slot, including empty ones, while count
                // only grows for written entries. With categories 0 and 2 filled, child
                // kCurrentOpp+0 holds category 0 and child kCurrentOpp+1 holds category 2, and
                // kNumCurrentOpps is 2.
                int category = 0;
                int count = 0;

                foreach (OpportunityExportInfo opp in mCurrentOpportunities)
                {
                    if (opp != null)
                    {
                        // unchecked lets the base key plus count wrap past uint.MaxValue instead
                        // of failing.
                        uint subChunk = (unchecked((uint)(kCurrentOpp + count)));
                        IPropertyStreamWriter childKey = writer.CreateChild(subChunk);
                        if (childKey != null)
                        {
                            childKey.WriteUint64(kOpportunityGuid, (ulong)opp.Guid);
                            childKey.WriteInt32(kOpportunityCategory, category);
                            childKey.WriteUint64(kOpportunitySourceId, opp.SourceSimDescriptionId);
                            childKey.WriteUint64(kOpportunityTargetId, opp.TargetSimDescriptionId);
                            // The items-required list and the chain are optional properties. They
                            // are left out when null or empty, and ImportContent then leaves the
                            // matching list empty.
                            if (opp.TargetInteractionNumberItemsRequired != null && opp.TargetInteractionNumberItemsRequired.Count > 0)
                                childKey.WriteInt32(kOpportunityNumItemsRequired, opp.TargetInteractionNumberItemsRequired.ToArray());
                            childKey.WriteString(kOpportunityLocalizedName, opp.LocalizedName);
                            childKey.WriteString(kOpportunityLocalizedDescription, opp.LocalizedDescription);
                            childKey.WriteString(kOpportunityLocalizedDeadline, opp.LocalizedDeadline);

                            if (opp.Chain != null && opp.Chain.Count > 0)
                            {
                                childKey.WriteUint64(kOpportunityChainedOpps, (ulong[])(object)opp.Chain.ToArray());
                            }
                            
                            // save off per-event listener states.
                            int i = 0;
                            // i is declared outside the loop so that, after the loop, it gives the
                            // number of listener states written: the loop breaks at the first null
                            // slot.
                            for (; i < opp.ListenerStates.Length; i++)
                            {
                                EventListenerExportInfo info = opp.ListenerStates[i];
                            
                                if (info == null) break;

                                uint subchunk = (uint)(kListenerState + i);
                                IPropertyStreamWriter childKey2 = childKey.CreateChild(subchunk);

                                if (childKey2 != null)
                                {
                                    info.ExportContent(resKeyTable, objIdTable, childKey2);
                                    // CommitChild is called on the parent writer that created the
                                    // child, after the child's content is written.
                                    childKey.CommitChild();
                                }
                            }
                            // ImportContent reads exactly this many listener children, starting at
                            // kListenerState + 0.
                            childKey.WriteInt32(kNumActiveListeners, i);
                            childKey.WriteInt32(kLocalizationIndex, opp.LocalizationIndex);
                            childKey.WriteUint64(kWorldStartedIn, (ulong)opp.WorldStartedIn);
                            childKey.WriteString(kSavedTargetName, opp.SavedTargetName);

                            //export original source and target states
                            IPropertyStreamWriter subkey = childKey.CreateChild(kOriginalSourceChildId);
                            if (subkey != null)
                            {
                                opp.OriginalSource.ExportContent(resKeyTable, objIdTable, subkey);
                                childKey.CommitChild();
                            }
                            IPropertyStreamWriter subkey2 = childKey.CreateChild(kOriginalTargetChildId);
                            if (subkey2 != null)
                            {
                                opp.OriginalTarget.ExportContent(resKeyTable, objIdTable, subkey2);
                                childKey.CommitChild();
                            }

                            count++;
                            // A child entry is committed, and count advanced, only when
                            // CreateChild returned a writer. This keeps the child keys consecutive
                            // for ImportContent.
                            writer.CommitChild();
                        }
                    }

                    category++;
                }

                // Written after the loop so that it holds the number of children actually
                // committed.
                writer.WriteInt32(kNumCurrentOpps, count);
                writer.WriteBool(kHasHadAdventureKey, HasHadAdventure);
            }

            return true;
        }

        /// <summary>
        /// Always returns true. It mirrors ExportContent: the completed set and last-given array
        /// are read every time, and current opportunities and HasHadAdventure only when travelling.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            int numOpps;

            // Defaults to 0 when the property is absent, so a stream with no completed data skips
            // the array read.
            reader.ReadInt32(kNumCompletedOpps, out numOpps, 0);

            if (numOpps > 0)
            {
                ulong[] completedOpps;

                reader.ReadUint64(kCompletedOpps, out completedOpps);

                // Dictionary.Add throws on a key that is already present, so the import expects
                // ids not already in mCompletedOpportunities.
                for (int i = 0; i < completedOpps.Length; i++)
                {
                    mCompletedOpportunities.Add(completedOpps[i], true);
                }
            }

            ulong[] lastOpps;
            reader.ReadUint64(kLastOpps, out lastOpps);

            // Math.Min copies only the overlap. A shorter saved array leaves the remaining
            // categories as they were (Undefined after construction). A longer one has its extra
            // entries ignored.
            for (int i = 0; i < Math.Min(lastOpps.Length, mLastOpportunities.Length); ++i)
                mLastOpportunities[i] = (OpportunityNames)lastOpps[i];

            if (GameStates.IsTravelling)
            {
                int numCurrentOpps = 0;

                reader.ReadInt32(kNumCurrentOpps, out numCurrentOpps, 0);

                // Children are looked up by consecutive keys kCurrentOpp+0 through
                // kCurrentOpp+(count-1), matching the numbering used by ExportContent. A missing
                // child is skipped.
                for (int i = 0; i < numCurrentOpps; i++)
                {
                    uint subChunk = (unchecked((uint)(kCurrentOpp + i)));
                    IPropertyStreamReader childKey = reader.GetChild(subChunk);
                    if (childKey != null)
                    {
                        
                        ulong guid, sourceSimId, targetSimId;
                        OpportunityNames guidName;
                        int category;

                        List<int> targetInteractionNumItemsRequired = new List<int>();
                        List<OpportunityNames> chain = new List<OpportunityNames>();
                        string localizedName, localizedDescription, localizedDeadline;

                        // -1 is the absence marker. An entry with no stored category is dropped
                        // entirely, since the category decides which slot it fills.
                        childKey.ReadInt32(kOpportunityCategory, out category, -1); // there better be an opp category
                        if (category != -1)
                        {
                            childKey.ReadUint64(kOpportunityGuid, out guid, 0);
                            guidName = (OpportunityNames)guid;
                            childKey.ReadUint64(kOpportunitySourceId, out sourceSimId, 0);
                            childKey.ReadUint64(kOpportunityTargetId, out targetSimId, 0);
                            childKey.ReadString(kOpportunityLocalizedName, out localizedName, string.Empty);
                            childKey.ReadString(kOpportunityLocalizedDescription, out localizedDescription, string.Empty);
                            childKey.ReadString(kOpportunityLocalizedDeadline, out localizedDeadline, string.Empty);

                            int[] temp;
                            // The bool result of these array reads tells whether the property
                            // existed. When it did not, the list passed to the constructor stays
                            // empty rather than null.
                            if (childKey.ReadInt32(kOpportunityNumItemsRequired, out temp))
                            {
                                foreach (int t in temp)
                                    targetInteractionNumItemsRequired.Add(t);
                            }

                            ulong[] tempUlong;
                            if (childKey.ReadUint64(kOpportunityChainedOpps, out tempUlong))
                            {
                                foreach (ulong c in tempUlong)
                                    chain.Add((OpportunityNames)c);
                            }
                            
                            OpportunityExportInfo opp = new OpportunityExportInfo(guidName, sourceSimId, targetSimId, chain, targetInteractionNumItemsRequired, localizedName, localizedDescription, localizedDeadline);

                            //load the opportunity state out
                            int numListeners;
                            childKey.ReadInt32(kNumActiveListeners, out numListeners, 0);

                            // Listener j goes back into slot j. A child that is missing, or whose
                            // ImportContent returns false, leaves that slot null.
                            for (int j = 0; j < numListeners; ++j)
                            {
                                uint subChunk2 = (uint)(kListenerState + j);
                                IPropertyStreamReader subKey = childKey.GetChild(subChunk2);

                                if (subKey != null)
                                {
                                    EventListenerExportInfo info = new EventListenerExportInfo();
                                    if (info.ImportContent(resKeyTable, objIdTable, subKey)) 
                                    {
                                        opp.ListenerStates[j] = info;
                                    }
                                }
                            }
                            childKey.ReadInt32(kLocalizationIndex, out opp.LocalizationIndex, 0);
                            ulong tempUlong2;
                            childKey.ReadUint64(kWorldStartedIn, out tempUlong2, 0);
                            opp.WorldStartedIn = (WorldName)tempUlong2;
                            // null is the default here, so an entry saved without a target name
                            // reads back as null rather than empty.
                            childKey.ReadString(kSavedTargetName, out opp.SavedTargetName, null);

                            //load original sim states
                            IPropertyStreamReader subKey3 = childKey.GetChild(kOriginalSourceChildId);
                            // The original source and target keep their freshly constructed
                            // defaults when their child keys are absent.
                            if (subKey3 != null)
                            {
                                opp.OriginalSource.ImportContent(resKeyTable, objIdTable, subKey3);
                            }
                            IPropertyStreamReader subKey4 = childKey.GetChild(kOriginalTargetChildId);
                            if (subKey4 != null)
                            {
                                opp.OriginalTarget.ImportContent(resKeyTable, objIdTable, subKey4);
                            }

                            // The stored category is used directly as the slot index, so a saved
                            // entry replaces whatever that category held.
                            mCurrentOpportunities[category] = opp;
                        }
                    }
                }

                reader.ReadBool(kHasHadAdventureKey, out HasHadAdventure, false);
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Used when the array is shorter than NumCategories. Old entries keep their indices, and
        /// the added categories get the enum's default value, not Undefined.
        /// </summary>
        public void FixupLastOpportunities()
        {
            // if our opp array is not the size we want (NumCateogries), create a new array
            if (mLastOpportunities.Length < (int)OpportunityCategory.NumCategories)
            {
                OpportunityNames[] oldLastOpportunities = new OpportunityNames[(int)OpportunityCategory.NumCategories];
                mLastOpportunities.CopyTo(oldLastOpportunities, 0);

                // copy the old opportunites
                mLastOpportunities = new OpportunityNames[(int)OpportunityCategory.NumCategories];
                oldLastOpportunities.CopyTo(mLastOpportunities, 0);
            }
        }

        /// <summary>
        /// Same resizing as FixupLastOpportunities. The added slots are null, meaning no current
        /// opportunity in those categories.
        /// </summary>
        public void FixupCurrentOpportunities()
        {
            // if our opp array is not NumCategories in size, create a new array and copy the old entries
            if (mCurrentOpportunities.Length < (int)OpportunityCategory.NumCategories)
            {
                OpportunityExportInfo[] oldCurrentOpportunities = new OpportunityExportInfo[(int)OpportunityCategory.NumCategories];
                mCurrentOpportunities.CopyTo(oldCurrentOpportunities, 0);

                // copy the old opportunites
                mCurrentOpportunities = new OpportunityExportInfo[(int)OpportunityCategory.NumCategories];
                oldCurrentOpportunities.CopyTo(mCurrentOpportunities, 0);
            }
        }

        /// <summary>
        /// The two checks are independent. A Never opportunity, or any opportunity that has a
        /// chained follow-up, is recorded for this Sim. OncePerHousehold is recorded on the actor's
        /// household, so with a chain it goes to both.
        /// </summary>
        public void AddCompletedOpportunity(Sim actor, Repeatability level, OpportunityNames guid, bool hasChainedOpportunity)
        {
            if (level == Repeatability.Never || hasChainedOpportunity)
            {
                mCompletedOpportunities[(ulong)guid] = true;
            }

            if (level == Repeatability.OncePerHousehold)
            {
                actor.Household.AddCompletedOpportunity(guid);
            }
        }


        public void RemoveCompletedOpportunity(OpportunityNames name)
        {
            mCompletedOpportunities.Remove((ulong)name);
        }

        public void AddCurrentOpportunity(OpportunityCategory category, OpportunityNames guid, Sim sourceSim, Sim targetSim, List<OpportunityNames> chain, List<int> targetInteractionNumberItemsRequired, string localizedName, string localizedDescription, string localizedDeadline)
        {
            // A null Sim is stored as description id 0.
            ulong sourceSimDescriptionID = (sourceSim == null ? 0 : sourceSim.SimDescription.SimDescriptionId);
            ulong targetSimDescriptionID = (targetSim == null ? 0 : targetSim.SimDescription.SimDescriptionId);
            AddCurrentOpportunity(category, guid, sourceSimDescriptionID, targetSimDescriptionID, chain, targetInteractionNumberItemsRequired, localizedName, localizedDescription, localizedDeadline);
        }

        public void AddCurrentOpportunity(OpportunityCategory category, OpportunityNames guid, ulong sourceSimDescriptionID, ulong targetSimDescriptionID, List<OpportunityNames> chain, List<int> targetInteractionNumberItemsRequired, string localizedName, string localizedDescription, string localizedDeadline)
        {
            // Replaces any existing entry in the category with a new one. Its listener states and
            // original source and target start empty until StoreOpportunityForTravel fills them.
            mCurrentOpportunities[(int)category] = new OpportunityExportInfo(guid, sourceSimDescriptionID, targetSimDescriptionID, chain, targetInteractionNumberItemsRequired, localizedName, localizedDescription, localizedDeadline);
        }

        // has opportunity for category
        public bool HasCurrentOpportunity(OpportunityCategory category)
        {
            // Indexes the array without a range check, unlike GetCurrentOpportunity.
            return ( mCurrentOpportunities[(int)category] != null );
        }

        // has opportunity with category and guid (backwards search)
        public bool HasCurrentOpportunity(OpportunityCategory category, OpportunityNames guid)
        {
            OpportunityExportInfo opportunity = mCurrentOpportunities[(int)category];
            return (opportunity != null && opportunity.Guid == guid);
        }

        // has opportunity with guid (forward search)
        public bool HasCurrentOpportunity(OpportunityNames guid)
        {
            // Stops at the first category whose entry has this guid.
            for (int i = 0; i < (int)OpportunityCategory.NumCategories; ++i)
            {
                OpportunityExportInfo opportunity = mCurrentOpportunities[i];
                if (opportunity != null && opportunity.Guid == guid)
                    return true;
            }
            return false;
        }

        public void RemoveCurrentOpportunity(OpportunityCategory category)
        {
            mCurrentOpportunities[(int)category] = null;
        }

        /// <summary>
        /// Clears only the first slot holding the guid and returns true; returns false when no slot
        /// matches.
        /// </summary>
        public bool RemoveCurrentOpportunity(OpportunityNames guid)
        {
            for (int i = 0; i < mCurrentOpportunities.Length; ++i)
            {
                if (mCurrentOpportunities[i] != null && mCurrentOpportunities[i].Guid == guid)
                {
                    mCurrentOpportunities[i] = null;
                    return true;
                }
            }
            return false;
        }

        public OpportunityExportInfo GetCurrentOpportunity(OpportunityCategory category)
        {
            // Returns null both for an empty category and for a category outside 0 to
            // NumCategories-1.
            if (category >= 0 &&
                category < OpportunityCategory.NumCategories)
                return mCurrentOpportunities[(int)category];
            else
                return null;
        }

        public OpportunityExportInfo[] GetCurrentOpportunities()
        {
            // Returns the history's own array, not a copy: empty categories appear as null, and
            // writes to it change this history.
            return mCurrentOpportunities;
        }

        public void AddRejectedOpportunity(OpportunityNames guid)
        {
            // Re-rejecting the same opportunity overwrites the stored tick, which restarts its
            // remembering period; the rejection event is sent every time.
            mUserRejectedOpportunities[(ulong)guid] = (float)SimClock.CurrentTicks;
            EventTracker.SendEvent(new OpportunityEvent(EventTypeId.kOpportunityTracked, guid, OpportunityEventType.Rejected));
        }

        public bool HasRejectedOpportunity(OpportunityNames guid)
        {
            // Stays true until UpdateRejectedOpportunities removes the entry, however much time
            // has passed.
            return mUserRejectedOpportunities.ContainsKey((ulong)guid);
        }

        public void UpdateRejectedOpportunities()
        {
            // Expired keys are collected first and removed afterwards, because a Dictionary cannot
            // be changed while its keys are being enumerated.
            List<ulong> keysToRemove = new List<ulong>();
            foreach (ulong guid in mUserRejectedOpportunities.Keys)
            {
                float rejectionTime = mUserRejectedOpportunities[guid];
                // With the default of 5 days the threshold is 5 × 1440 = 7200 ticks: a rejection
                // stored at tick 1000 is removed once CurrentTicks reaches 8200.
                if (SimClock.CurrentTicks - rejectionTime >= kSimDaysToRememberUserRejection * 1440f)
                    keysToRemove.Add(guid);
            }
            foreach (ulong key in keysToRemove)
                mUserRejectedOpportunities.Remove(key);
        }

        public void SetLastOpportunityGiven(OpportunityNames guid, OpportunityCategory cat)
        {
            // Indexes without a range check, unlike GetLastOpportunity and ClearLastOpportunity.
            mLastOpportunities[(int)cat] = guid;
        }

        public bool HasCompletedOpportunity(Sim actor, OpportunityNames guid)
        {
            // Counts as completed if it is in this Sim's own set or in the actor's household
            // record, matching where AddCompletedOpportunity stores each repeatability.
            return (mCompletedOpportunities.ContainsKey((ulong)guid) || actor.Household.HasCompletedOpportunity(guid));
        }

        public OpportunityNames GetLastOpportunity(OpportunityCategory cat)
        {
            int catInt = (int)cat;
            // The bound is the array's own length, so a category beyond a short array reads as
            // Undefined instead of throwing.
            if (catInt >= 0 && catInt < mLastOpportunities.Length)
                return mLastOpportunities[catInt];
            return OpportunityNames.Undefined;
        }

        public void ClearLastOpportunity(OpportunityCategory cat)
        {
            int catInt = (int)cat;
            if (catInt >= 0 && catInt < mLastOpportunities.Length)
                mLastOpportunities[catInt] = OpportunityNames.Undefined;
        }

        public void ClearOpportunity(OpportunityCategory cat, OpportunityNames name)
        {
            // Checks every category's last-given slot for the name and resets each match to
            // Undefined.
            for (int i = 0; i < mLastOpportunities.Length; i++)
            {
                if (mLastOpportunities[i] == name)
                    mLastOpportunities[i] = OpportunityNames.Undefined;
            }
        }

        /// <summary>
        /// Clears this Sim's completed set, the household's completed record and every last-given
        /// slot. Current opportunities and rejections are kept.
        /// </summary>
        public void ClearOpportunityHistory(Sim actor)
        {
            mCompletedOpportunities.Clear();
            actor.Household.ClearCompletedOportunities();
            for (int i = 0; i < mLastOpportunities.Length; i++)
                mLastOpportunities[i] = OpportunityNames.Undefined;
        }

        public void StoreOpportunityForTravel(Opportunity op)
        {
            // Reads the entry that AddCurrentOpportunity created for the opportunity's category
            // and updates it in place with the live state.
            OpportunityExportInfo info = mCurrentOpportunities[(int)op.OpportunityCategory];

            ArrayList listeners = op.GetEventListeners();

            // save off per-event listener states.
            for (int i = 0; i < listeners.Count; i++)
            {
                EventListener listener = listeners[i] as EventListener;
                if (listener == null)
                    continue;

                EventListenerExportInfo state = new EventListenerExportInfo();

                listener.StoreState(state);
                info.ListenerStates[i] = state;
            }

            info.LocalizationIndex = op.GetLocalizationIndex();
            info.WorldStartedIn = op.WorldStartedIn;
            info.SavedTargetName = op.GetTargetName();

            // These assignments store the opportunity's own source, target and timeout objects in
            // the snapshot.
            info.OriginalSource = op.OriginalSource;
            info.OriginalTarget = op.OriginalTarget;
            info.ExpirationTime = op.TimeoutTime;

        }

        /// <summary>
        /// Marks the opportunity completed for this Sim; the ContainsKey check keeps Add from
        /// throwing when it is already present.
        /// </summary>
        public void DEBUG_ForceCompleteOpportunity(OpportunityNames guid)
        {
            if (!mCompletedOpportunities.ContainsKey((ulong)guid))
                mCompletedOpportunities.Add((ulong)guid, true);
        }

        /// <summary>
        /// Removing an id that is not present does nothing.
        /// </summary>
        public void DEBUG_ForceNotCompleteOpportunity(OpportunityNames guid)
        {
            mCompletedOpportunities.Remove((ulong)guid);
        }
    };
}
