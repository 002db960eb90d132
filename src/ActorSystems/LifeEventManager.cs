/*
 * Records per-Sim memories of gameplay events and decides when each one becomes visible. At
 * startup, life-event rows from the dream node data are loaded into static tables keyed by trigger
 * event and by memory id. SendLifeEvent routes each raised event to the owning Sim, or to
 * third-party Sims in the active household. For each of those Sims the code derives a subject,
 * checks for duplicates and dream feedback, then stores an invisible LifeEvent and queues it. A
 * script task drains the pending and delayed queues every tick, taking snapshots, grouping by
 * priority and revealing memories under a per-Sim cap. Memories and cached dream nodes are saved
 * through property streams, and a dead Sim's memories are purged after a grace period.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Dialogs;
using Sims3.UI.Hud;
namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Belongs to a single SimDescription and holds that owner's memories and cached dream nodes.
    /// The static members hold the data tables, work queues and task shared by every manager.
    /// </summary>
    [Persistable]
    public class LifeEventManager : IExportableContent, ILifeEventManager
    {
        #region Nested Classes

        /// <summary>
        /// A single memory. Data-driven memories carry an id into sLookup, plus a subject and input
        /// number used for localized text. Custom memories keep id 0 and carry their own name and
        /// description.
        /// </summary>
        [Persistable]
        private class LifeEvent : ILifeEvent, IComparable<ILifeEvent>, IExportableContent
        {
            #region Constants

            /// <summary>
            /// Property-stream keys for the exported fields. ImportContent reads the same keys, so
            /// export and import must keep identical values.
            /// </summary>
            private const uint kHashId = 1215753734u;
            private const uint kHashSubject = 4032078959u;
            private const uint kHashAge = 2262634047u;
            private const uint kHashSnapshot = 954399357u;
            private const uint kHashNature = 2728950580u;
            private const uint kHashIsVisible = 3763122877u;
            private const uint kHashIsShared = 3649098590u;
            private const uint kHashInputNumber = 2335647864u;
            private const uint kHashCustomName = 2558919229u;
            private const uint kHashCustomDescription = 454092098u;

            #endregion

            #region Fields

            /// <summary>
            /// Matches LifeEventData.Id for data-driven memories. Custom memories never set it, so
            /// it stays 0.
            /// </summary>
            private uint mId;
            private DreamsAndPromises.ActiveNodeBase.NodeSubject mNodeSubject;
            /// <summary>
            /// Set to the current sim time on construction and rebuilt from the exported age on
            /// import. Age text, timeouts and delays are all measured from it.
            /// </summary>
            private DateAndTime mTimestamp;
            /// <summary>
            /// Photo taken for this memory, or kInvalidResourceKey when none exists. In that case
            /// the Snapshot property falls back to the row's default snapshot.
            /// </summary>
            private ResourceKey mSnapshot;
            private bool mIsVisible;
            private bool mIsShared;
            private LifeEventNature mNature;
            private string mCustomName;
            private string mCustomDescription;
            /// <summary>
            /// Copied from the data row and passed with the subject to the dream localization call
            /// so the text can fill in its input.
            /// </summary>
            private int mInputNumber;

            #endregion

            #region Properties

            public uint Id
            {
                get { return mId; }
            }

            public DreamsAndPromises.ActiveNodeBase.NodeSubject Subject
            {
                get { return mNodeSubject; }
            }

            /// <summary>
            /// Receives a persisted value saved under the field name mSubject and keeps the
            /// canonical instance of that subject. A null value leaves mNodeSubject untouched.
            /// </summary>
            [LoadField("mSubject")]
            private void LoadFieldSubject(DreamsAndPromises.ActiveNodeBase.NodeSubject value)
            {
                if (value != null)
                {
                    mNodeSubject = DreamsAndPromises.ActiveNodeBase.NodeSubject.GetCanonicalNodeSubject(value);
                }
            }

            public DateAndTime Timestamp
            {
                get { return mTimestamp; }
            }

            /// <summary>
            /// Comes only from the data row. Custom memories, or ids missing from sLookup, get the
            /// invalid key.
            /// </summary>
            public ResourceKey Icon
            {
                get
                {
                    LifeEventData data;
                    if (sLookup.TryGetValue(mId, out data))
                    {
                        return data.DefaultIcon;
                    }

                    return ResourceKey.kInvalidResourceKey;
                }
            }

            /// <summary>
            /// Falls back in order: own photo, then the row's default snapshot, then the invalid
            /// key.
            /// </summary>
            public ResourceKey Snapshot
            {
                get
                {
                    if (HasSnapshot)
                    {
                        return mSnapshot;
                    }

                    LifeEventData data;
                    if (sLookup.TryGetValue(mId, out data))
                    {
                        return data.DefaultSnapshot;
                    }

                    return ResourceKey.kInvalidResourceKey;
                }
            }

            public bool HasSnapshot
            {
                get { return mSnapshot != ResourceKey.kInvalidResourceKey; }
            }

            public bool IsVisible
            {
                get { return mIsVisible; }
            }

            public bool IsShared
            {
                get { return mIsShared; }
            }

            public LifeEventNature Nature
            {
                get { return mNature; }
            }

            #endregion

            #region Construction
            
            /// <summary>
            /// Needed by the new() constraint in ImportContentList, which fills every field through
            /// ImportContent afterwards.
            /// </summary>
            public LifeEvent() { }

            /// <summary>
            /// Shared by both public constructors so every new memory is stamped with the current
            /// sim time.
            /// </summary>
            private LifeEvent(ResourceKey snapshot, bool isVisible, LifeEventNature nature)
            {
                mSnapshot = snapshot;
                mIsVisible = isVisible;
                mTimestamp = SimClock.CurrentTime();
                mNature = nature;
            }

            /// <summary>
            /// Starts invisible with no photo. AddLifeEvent, the priority grouping or the delayed
            /// queue later attaches a snapshot and calls MakeVisible.
            /// </summary>
            public LifeEvent(LifeEventData data, DreamsAndPromises.ActiveNodeBase.NodeSubject subject,
                             LifeEventNature nature) : this(ResourceKey.kInvalidResourceKey, false, nature)
            {
                mId = data.Id;
                mNodeSubject = subject;
                mInputNumber = data.InputNumber;
            }

            /// <summary>
            /// Visible and neutral from the start. mId stays 0, which is why AddCustomLifeEvent
            /// files these under key 0 of mLifeEvents.
            /// </summary>
            public LifeEvent(string customName, string customDescription, ResourceKey snapshot)
                : this(snapshot, true, LifeEventNature.Neutral)
            {
                mCustomName = customName;
                mCustomDescription = customDescription;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Hides the memory, deletes only its own photo and lowers the owner's visible count.
            /// The default snapshot is never deleted because HasSnapshot ignores it. The count
            /// drops on every call, so Purge passes only visible memories.
            /// </summary>
            public void Forget(ISimDescription actor)
            {
                mIsVisible = false;
                if (HasSnapshot)
                {
                    World.DeleteTravelDBResource(mSnapshot);
                }

                OnLifeEventBecameInvisible(actor);
            }

            /// <summary>
            /// Picks the age label from elapsed sim days. With the 0.02 day threshold, a memory 20
            /// sim minutes old reads Just Now, an earlier time on the same day reads Today, and the
            /// previous calendar day reads Yesterday.
            /// </summary>
            public string GetLocalizedAge()
            {
                float elapsedDays = SimClock.ElapsedTime(TimeUnit.Days, mTimestamp);
                if (elapsedDays <= kAgeThresholdJustNow)
                {
                    return LocalizeString("AgeJustNow");
                }

                DateAndTime currentDate = SimClock.CurrentTime();
                if (SimClock.IsSameDay(mTimestamp, currentDate))
                {
                    return LocalizeString("AgeToday");
                }

                // Moves the comparison date back one day so the same-day test checks for
                // yesterday.
                currentDate = SimClock.Subtract(currentDate, TimeUnit.Days, 1);
                if (SimClock.IsSameDay(mTimestamp, currentDate))
                {
                    return LocalizeString("AgeYesterday");
                }

                // Rounds up, so 2.3 elapsed days shows as 3 and a memory is never labelled younger
                // than it is.
                return LocalizeString("Age", (int)Math.Ceiling(elapsedDays));
            }

            /// <summary>
            /// A custom name, including one set through UpdateName, takes precedence over the
            /// localized table text.
            /// </summary>
            public string GetLocalizedName(ISimDescription actor)
            {
                if (mCustomName != null)
                {
                    return mCustomName;
                }

                return GetLocalizedString("Name", actor);
            }

            public string GetLocalizedDescription(ISimDescription actor)
            {
                if (mCustomDescription != null)
                {
                    return mCustomDescription;
                }

                return GetLocalizedString("Description", actor);
            }

            public string GetLocalizedNotification(ISimDescription actor)
            {
                return GetLocalizedString("Notification", actor);
            }

            /// <summary>
            /// Builds the key as root/id-in-8-hex-digits:key. For example, id 255 with "Name" gives
            /// Gameplay/Memories/000000ff:Name. For pets, the variant with the generic pet postfix
            /// is used only when the string table has it.
            /// </summary>
            private string GetLocalizedString(string key, ISimDescription actor)
            {
                if (actor.IsPet)
                {
                    string petKey = string.Format("{0}/{1:x8}:{2}{3}", kLifeEventLocalizationKey, mId, key,
                                                  Localization.kGenericPetStringPostfix);
                    if (StringTable.HasLocalizedString(petKey))
                    {
                        return DreamsAndPromises.ActiveDreamNode.GetLocalizedName(actor, mNodeSubject, petKey,
                                                                                  mInputNumber);
                    }
                }

                return DreamsAndPromises.ActiveDreamNode.GetLocalizedName(actor, mNodeSubject,
                                                                          string.Format("{0}/{1:x8}:{2}",
                                                                                        kLifeEventLocalizationKey, mId,
                                                                                        key), mInputNumber);
            }

            /// <summary>
            /// Orders by timestamp, earliest first. The argument is cast to LifeEvent, so every
            /// element compared must be of this type.
            /// </summary>
            public int CompareTo(ILifeEvent other)
            {
                return mTimestamp.CompareTo(((LifeEvent) other).mTimestamp);
            }

            /// <summary>
            /// Does nothing when the owner has no instantiated Sim or is already at
            /// kMaximumNumberOfMemories. The memory then stays stored but hidden. Otherwise it sets
            /// the flag, shows the notification and effect, then raises the owner's visible count.
            /// </summary>
            public void MakeVisible(Sim actor)
            {
                if (actor != null && !HasReachedMaximumLimit(actor.SimDescription))
                {
                    mIsVisible = true;
                    ShowLifeEventAcquiredTns(actor, this);
                    ShowLifeEventAcquiredVisualEffect(actor, this);
                    OnLifeEventBecameVisible(actor.SimDescription);
                }
            }

            public void SetSnapshot(ResourceKey snapshot)
            {
                mSnapshot = snapshot;
            }

            /// <summary>
            /// Only acts while sharing is enabled. The sharing-service bits are ORed with the
            /// Friends and Self broadcast flags, and a ShareableLifeEvent captures the localized
            /// text at this moment. When sharing is disabled, mIsShared stays unchanged.
            /// </summary>
            public void Share(uint sharingService, ISimDescription actor)
            {
                if (sIsLifeEventSharingEnabled)
                {
                    OnlineFeatures.ShareMemory(sharingService | (uint) (BroadcastType.Friends | BroadcastType.Self),
                                               new ShareableLifeEvent(this, actor));

                    SimDescription sim = actor as SimDescription;
                    // Social networking points are granted only when that product version is
                    // installed and the description has an instantiated Sim to own the skill.
                    if (GameUtils.IsInstalled(ProductVersion.EP9)
                        && (sim != null) && (sim.CreatedSim != null)
                        )
                    {
                        sim.CreatedSim.SkillManager.AddElement(SkillNames.SocialNetworking);
                        sim.CreatedSim.SkillManager.AddSkillPoints(SkillNames.SocialNetworking, OnlineGiftingSystem.OnlineGiftingManager.kSocialNetworkingSkillFromOnlineSocializing);
                    }
                                       
                    mIsShared = true;
                }
            }

            public void UpdateName(string name)
            {
                mCustomName = name;
            }

            public void UpdateDescription(string description)
            {
                mCustomDescription = description;
            }

            public void UpdateSnapshot(ResourceKey snapshot)
            {
                mSnapshot = snapshot;
            }

            public void UpdateNature(LifeEventNature nature)
            {
                mNature = nature;
            }
            
            /// <summary>
            /// Writes fields under the hash keys. The name, description, subject and photo are
            /// omitted when absent, and the importer then uses its defaults. Always returns true.
            /// </summary>
            public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
                                      IPropertyStreamWriter writer)
            {
                writer.WriteUint32(kHashId, mId);
                // Stored as an age in days, not a date, so the import can rebuild the timestamp
                // against whatever clock is current then.
                writer.WriteFloat(kHashAge, SimClock.ElapsedTime(TimeUnit.Days, mTimestamp));
                writer.WriteInt32(kHashNature, (int) mNature);
                writer.WriteBool(kHashIsVisible, mIsVisible);
                writer.WriteBool(kHashIsShared, mIsShared);
                writer.WriteInt32(kHashInputNumber, mInputNumber);
                if (mCustomName != null)
                {
                    writer.WriteString(kHashCustomName, mCustomName);
                }

                if (mCustomDescription != null)
                {
                    writer.WriteString(kHashCustomDescription, mCustomDescription);
                }

                if (mNodeSubject != null)
                {
                    // The subject is written into its own child stream and committed before the
                    // parent writes anything further.
                    IPropertyStreamWriter subjectWriter = writer.CreateChild(kHashSubject);
                    mNodeSubject.ExportContent(resKeyTable, objIdTable, subjectWriter);
                    writer.CommitChild();
                }


                if (HasSnapshot)
                {
                    // Stores the photo as an index into the shared resource key table;
                    // ImportContent maps it back through resKeyTable.
                    int idx = resKeyTable.AddKey(mSnapshot);
                    writer.WriteInt32(kHashSnapshot, idx);
                }

                return true;
            }

            /// <summary>
            /// Each read falls back to its default when the key is missing: id 0, age 0,
            /// neutral-as-zero nature, hidden, unshared, no custom text.
            /// </summary>
            public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
                                      IPropertyStreamReader reader)
            {
                reader.ReadUint32(kHashId, out mId, 0u);
                float age;
                reader.ReadFloat(kHashAge, out age, 0f);
                // A memory exported at 2.5 days old gets a timestamp 2.5 days before the importing
                // game's current time.
                mTimestamp = SimClock.Subtract(SimClock.CurrentTime(), TimeUnit.Days, age);
                int natureValue;
                reader.ReadInt32(kHashNature, out natureValue, 0);
                mNature = (LifeEventNature) natureValue;
                reader.ReadBool(kHashIsVisible, out mIsVisible, false);
                reader.ReadBool(kHashIsShared, out mIsShared, false);
                reader.ReadInt32(kHashInputNumber, out mInputNumber, 0);
                reader.ReadString(kHashCustomName, out mCustomName, null);
                reader.ReadString(kHashCustomDescription, out mCustomDescription, null);
                IPropertyStreamReader subjectReader = reader.GetChild(kHashSubject);
                if (subjectReader != null)
                {
                    mNodeSubject = DreamsAndPromises.ActiveNodeBase.NodeSubject.ImportContent(resKeyTable, objIdTable,
                                                                                              subjectReader);
                    // A Sim-typed subject with no name proxy makes the import fail.
                    // ImportContentList then leaves this memory out of the owner's list.
                    switch (mNodeSubject.mType)
                    {
                        case DreamNodePrimitive.InputSubjectType.Sim:
                        case DreamNodePrimitive.InputSubjectType.Pet:
                        case DreamNodePrimitive.InputSubjectType.SimOrPet:
                        case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
                            if (mNodeSubject.NameProxy == null)
                            {
                                return false;
                            }

                            break;
                    }
                }


                int snapshotIdx;
                // The photo is only restored when the index was written; otherwise mSnapshot keeps
                // its default value.
                if (reader.ReadInt32(kHashSnapshot, out snapshotIdx, 0))
                {
                    mSnapshot = resKeyTable[snapshotIdx];
                }

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Work item queued by AddLifeEventToQueue and run by LifeEventManagerTask. It pairs the
        /// new memory with the raising event so AddLifeEvent can use that event's screenshot or
        /// target.
        /// </summary>
        [Persistable]
        private class PendingEvent
        {
            #region Fields

            private LifeEventManager mManager;
            private Event mEvent;
            private LifeEvent mLifeEvent;
            private uint mId;

            #endregion

            #region Properties

            public Event Event
            {
                get { return mEvent; }
            }

            public LifeEvent LifeEvent
            {
                get { return mLifeEvent; }
            }

            public LifeEventData Data
            {
                // Looked up by id each time it is read rather than stored, so the id must still be
                // in sLookup when the task runs.
                get { return sLookup[mId]; }
            }

            #endregion

            #region Construction

            private PendingEvent()
            {
            }

            public PendingEvent(
                LifeEventManager manager, LifeEventData data, LifeEvent lifeEvent, Event e)
            {
                mManager = manager;
                mId = data.Id;
                mLifeEvent = lifeEvent;
                mEvent = e;
            }

            #endregion

            #region Methods

            /// <summary>
            /// When the owner is not instantiated at that point it does nothing, and the memory
            /// stays stored and invisible.
            /// </summary>
            public void Process()
            {
                if (mManager.Actor != null)
                {
                    mManager.AddLifeEvent(this);
                }
            }

            #endregion
        }

        /// <summary>
        /// Created by ProcessPendingLifeEvents once a memory's configured delay has passed. The
        /// task then photographs and reveals it.
        /// </summary>
        [Persistable]
        private class DelayedEvent
        {
            #region Fields

            private LifeEventManager mManager;
            private LifeEvent mLifeEvent;

            #endregion

            #region Construction

            private DelayedEvent()
            {
            }

            public DelayedEvent(LifeEventManager manager, LifeEvent lifeEvent)
            {
                mManager = manager;
                mLifeEvent = lifeEvent;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Skipped when the owner is uninstantiated or at the memory cap. The new photo
            /// replaces any earlier one. The memory stays hidden while it is still in the priority
            /// grouping list, so grouping decides its visibility instead.
            /// </summary>
            public void Process()
            {
                if (mManager.Actor != null && !mManager.HasReachedMaximumLimit())
                {
                    mLifeEvent.UpdateSnapshot(mManager.GetScreenshot(mLifeEvent, null));
                    if (!mManager.IsLifeEventBeingProcessed(mLifeEvent))
                    {
                        mLifeEvent.MakeVisible(mManager.Actor);
                    }

                    // Yields the task after each photo before the next delayed item is handled.
                    Simulator.Sleep(0);
                }
            }

            #endregion
        }

        /// <summary>
        /// An event that already carries a photo. AddLifeEvent uses that key instead of capturing
        /// one.
        /// </summary>
        public class EventWithScreenshot : Event
        {
            #region Fields

            private ResourceKey mSnapshot;

            #endregion

            #region Properties

            public ResourceKey Snapshot
            {
                get { return mSnapshot; }
            }

            #endregion

            #region Construction
            
            private EventWithScreenshot()
            {
            }

            public EventWithScreenshot(EventTypeId id, Interfaces.IActor actor, ResourceKey snapshot)
                : this(id, actor, null, snapshot)
            {
            }

            public EventWithScreenshot(EventTypeId id, Interfaces.IActor actor,
                                       Interfaces.IGameObject target, ResourceKey snapshot) : base(id, actor, target)
            {
                mSnapshot = snapshot;
            }

            #endregion
        }

        /// <summary>
        /// Read-only snapshot of a memory handed to OnlineFeatures.ShareMemory. The name,
        /// description and photo key are fixed at construction.
        /// </summary>
        private class ShareableLifeEvent : IShareableLifeEvent
        {
            #region Fields

            private uint mId;
            private ResourceKey mSnapshot;
            private uint mIdentifier;
            private string mName;
            private string mDescription;
            private string mActorName;

            #endregion

            #region Properties

            public uint Id
            {
                get { return mId; }
            }

            public ResourceKey Snapshot
            {
                get { return mSnapshot; }
            }

            /// <summary>
            /// Drawn lazily on first read and then kept. If the draw yields 0, the next read draws
            /// again.
            /// </summary>
            public uint Identifier
            {
                get
                {
                    if (mIdentifier == 0)
                    {
                        mIdentifier = (uint) RandomUtil.GetInt(Int32.MaxValue);
                    }

                    return mIdentifier;
                }
            }

            public string Name
            {
                get { return mName; }
            }

            public string Description
            {
                get { return mDescription; }
            }

            public string ActorName
            {
                get { return mActorName; }
            }

            public bool IsCustom
            {
                get { return false; }
            }

            #endregion

            #region Construction

            public ShareableLifeEvent(ILifeEvent lifeEvent, ISimDescription actor)
            {
                mId = lifeEvent.Id;
                mSnapshot = lifeEvent.Snapshot;
                mName = lifeEvent.GetLocalizedName(actor);
                mDescription = lifeEvent.GetLocalizedDescription(actor);
                mActorName = actor.FullName;
            }

            #endregion
        }

        /// <summary>
        /// One parsed row of life-event data, shared by every manager through sData and sLookup.
        /// </summary>
        private class LifeEventData
        {
            #region Fields

            private uint mId;
            private DreamNodePrimitive.InputSubjectType mSubjectType;
            private bool mIsThirdPartyEvent;
            private bool mIgnoreCheckFunction;
            private int mInputNumber;
            /// <summary>
            /// Nonzero values route the memory through priority grouping, where only the highest
            /// value in a window is shown.
            /// </summary>
            private int mPriority;
            private CASAGSAvailabilityFlags mSpeciesAvailability;
            /// <summary>
            /// Sim minutes after the timestamp before a selectable owner's memory is photographed
            /// and revealed; 0 means no delay.
            /// </summary>
            private int mDelay;
            /// <summary>
            /// Sim days after which an existing memory with the same id and subject no longer
            /// blocks a new one; kTimeoutNone disables this.
            /// </summary>
            private int mTimeout;
            /// <summary>
            /// Chance passed to RandomUtil.RandomChance01 each time the trigger event reaches an
            /// eligible Sim.
            /// </summary>
            private float mProbability;
            private bool mIsTnsEnabled;
            private bool mIsTnsLimitedToOnePerTick;
            private LifeEventNature mNature;
            private ResourceKey mDefaultSnapshot;
            private ResourceKey mDefaultIcon;
            /// <summary>
            /// When set, the memory is stored but never revealed unless it is the owner's lifetime
            /// wish.
            /// </summary>
            private bool mRequireAsLifetimeDream;
            /// <summary>
            /// Fixed subject from the row, or null. When present, CreateSubject returns it instead
            /// of reading the event.
            /// </summary>
            private DreamsAndPromises.ActiveNodeBase.NodeSubject mNodeSubject;

            #endregion

            #region Properties

            public uint Id
            {
                get { return mId; }
            }

            public DreamNodePrimitive.InputSubjectType SubjectType
            {
                get { return mSubjectType; }
            }

            public bool IsThirdPartyEvent
            {
                get { return mIsThirdPartyEvent; }
            }

            public bool IgnoreCheckFunction
            {
                get { return mIgnoreCheckFunction; }
            }

            public int InputNumber
            {
                get { return mInputNumber; }
            }

            public int Priority
            {
                get { return mPriority; }
            }

            public CASAGSAvailabilityFlags SpeciesAvailability
            {
                get { return mSpeciesAvailability; }
            }

            /// <summary>
            /// True when the Sim's species flags share any bit with the row's flags. A row with no
            /// parsed species matches no Sim.
            /// </summary>
            public bool IsAvailableForGivenSimsSpecies(SimDescription d)
            {
                return ((d.GetCASAGSAvailabilityFlags() & SpeciesAvailability) != 0);
            }

            public int Delay
            {
                get { return mDelay; }
            }

            public int Timeout
            {
                get { return mTimeout; }
            }

            public float Probability
            {
                get { return mProbability; }
            }

            public bool IsTnsEnabled
            {
                get { return mIsTnsEnabled; }
            }

            public bool IsTnsLimitedToOnePerTick
            {
                get { return mIsTnsLimitedToOnePerTick; }
            }

            public LifeEventNature Nature
            {
                get { return mNature; }
            }

            public ResourceKey DefaultSnapshot
            {
                get { return mDefaultSnapshot; }
            }

            public ResourceKey DefaultIcon
            {
                get { return mDefaultIcon; }
            }

            public bool RequireAsLifetimeDream
            {
                get { return mRequireAsLifetimeDream; }
            }

            public DreamsAndPromises.ActiveNodeBase.NodeSubject Subject
            {
                get { return mNodeSubject; }
            }

            [LoadField("mSubject")]
            private void LoadFieldSubject(DreamsAndPromises.ActiveNodeBase.NodeSubject value)
            {
                if (value != null)
                {
                    mNodeSubject = DreamsAndPromises.ActiveNodeBase.NodeSubject.GetCanonicalNodeSubject(value);
                }
            }

            public bool HasSubjectOverride
            {
                get{ return mNodeSubject != null; }
            }

            #endregion

            #region Construction

            /// <summary>
            /// Reads every column by name. Missing columns take the getters' defaults, and the
            /// subject type falls back to None.
            /// </summary>
            public LifeEventData(XmlDbRow data)
            {
                mId = data.GetUInt("Id");
                mSubjectType = data.GetEnum("SubjectType", DreamNodePrimitive.InputSubjectType.None);
                mIsThirdPartyEvent = data.GetBool("SatisfiableByThirdParty");
                mIgnoreCheckFunction = data.GetBool("LifeEventIgnoreCheckFunction");
                mInputNumber = data.GetInt("LifeEventInputNumber");
                mPriority = data.GetInt("LifeEventPriority");
                mDelay = data.GetInt("LifeEventDelay");
                mTimeout = data.GetInt("LifeEventTimeOut");
                mProbability = data.GetFloat("LifeEventProbability");
                mIsTnsEnabled = data.GetBool("LifeEventShowTns");
                mIsTnsLimitedToOnePerTick = data.GetBool("LifeEventLimitTns");
                mNature = data.GetEnum("LifeEventNature", LifeEventNature.Neutral);
                // Default images are PNG keys built from the named resources with group 0.
                mDefaultSnapshot = ResourceKey.CreatePNGKey(data.GetString("LifeEventDefaultSnapshot"), 0);
                mDefaultIcon = ResourceKey.CreatePNGKey(data.GetString("LifeEventDefaultIcon"), 0);
                mRequireAsLifetimeDream = data.GetBool("LifeEventIsLifetimeDream");
                // Each comma-separated name is parsed into a flag and ORed in. For example, "A,B"
                // yields A|B. Names that fail to parse are skipped.
                List<string> availableSpecies = data.GetStringList("LifeEventSpeciesAvailability", ',');
                foreach(var species in availableSpecies)
                {
					CASAGSAvailabilityFlags availability;
                    if(ParserFunctions.TryParseEnum(species, out availability, (CASAGSAvailabilityFlags)0))
                    { 
                        this.mSpeciesAvailability |= availability;
                    }
                }

                CreateSubjectOverride(data.GetString("LifeEventSubjectOverride"));
            }

            /// <summary>
            /// Builds a fixed subject only for the listed types. An empty string, or any other
            /// type, leaves mNodeSubject null. Enum.Parse throws on a name that is not a member, so
            /// such a row fails to construct.
            /// </summary>
            private void CreateSubjectOverride(string subjectOverride)
            {
                if(!string.IsNullOrEmpty(subjectOverride))
                {
                    switch(mSubjectType)
                    {
                        case DreamNodePrimitive.InputSubjectType.Career:
                            mNodeSubject = DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(mSubjectType, (ulong)Enum.Parse(typeof(OccupationNames),subjectOverride));
                            break;
                        case DreamNodePrimitive.InputSubjectType.Quality:
                            mNodeSubject = DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(mSubjectType, QualityHelper.GetQualityAsUlong((Quality)Enum.Parse(typeof(Quality),subjectOverride)));
                            break;
                        case DreamNodePrimitive.InputSubjectType.Skill:
                            mNodeSubject = DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(mSubjectType, (ulong)Enum.Parse(typeof(SkillNames),subjectOverride));
                            break;
                        case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
                            mNodeSubject = DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(mSubjectType, (ImprovedProtestSituationType)Enum.Parse(typeof(ImprovedProtestSituationType),subjectOverride));
                            break;
                        case DreamNodePrimitive.InputSubjectType.Sim:
                        case DreamNodePrimitive.InputSubjectType.Pet:
                        case DreamNodePrimitive.InputSubjectType.SimOrPet:
                        case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
                            // For Sim types the override is an empty subject. It still counts as
                            // an override, so CreateSubject returns it and skips looking up a Sim
                            // from the event.
                            mNodeSubject = DreamsAndPromises.ActiveNodeBase.NodeSubject.Create();
                            break;
                        case DreamNodePrimitive.InputSubjectType.PhotoSubject:
                        case DreamNodePrimitive.InputSubjectType.Soda:
                        case DreamNodePrimitive.InputSubjectType.CandyBar:
                        default:
                            break;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// One-off dream node that runs the row's feedback check against an event. GetActiveNode
        /// caches these per id and subject, and they are saved with the manager.
        /// </summary>
        private class LifeEventActiveNode : ActiveDreamNode, IExportableContent
        {
            #region Constants

            private const uint kHashPrimitiveId = 3646942179u;
            private const uint kHashInputNumber = 1362895928u;

            #endregion

            #region Fields

            private uint mPrimitiveId;
            private int mInputNumber;

            #endregion

            #region Construction

            public LifeEventActiveNode()
            {
            }

            private LifeEventActiveNode(Sim actor, uint id, SocialNodeInstance instance,
                              DreamsAndPromises.ActiveNodeBase.NodeSubject subject, int inputNumber)
                : base(actor, instance, null, false, subject)
            {
                mPrimitiveId = id;
                mInputNumber = inputNumber;
            }

            /// <summary>
            /// Returns null when the dream manager can't create a one-off instance for this id and
            /// input number.
            /// </summary>
            public static LifeEventActiveNode Create(
                Sim actor, uint id, int inputNumber, DreamsAndPromises.ActiveNodeBase.NodeSubject subject)
            {
                SocialNodeInstance instance = DreamsAndPromises.DreamsAndPromisesManager.CreateOneOffDreamInstance(
                    id, inputNumber, 0, SocialNodeInstance.SocialAction.kActor);
                if (instance == null)
                {
                    return null;
                }

                LifeEventActiveNode node = new LifeEventActiveNode(actor, id, instance, subject, inputNumber);
                // Marks the node one-off and attaches the subject after base construction has set
                // up the instance.
                node.IsOneOffNode = true;
                node.SetSubject(subject);
                return node;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Lets GetActiveNode rebind a cached node to the owner's current Sim when ShouldReset
            /// finds the stored owner stale.
            /// </summary>
            public void ResetOwner(Sim owner)
            {
                mOwner = owner;
            }

            /// <summary>
            /// Rebuilds the instance from the saved primitive id and input number, since the
            /// instance itself is not exported.
            /// </summary>
            public override void SetupNodeInstance()
            {
                SocialNodeInstance instance = DreamsAndPromises.DreamsAndPromisesManager.CreateOneOffDreamInstance(
                    mPrimitiveId, mInputNumber, 0, SocialNodeInstance.SocialAction.kActor);
                SetupNodeInstance(instance);
            }

            /// <summary>
            /// Writes the id and input number first, then the dream export into the same stream;
            /// the export's result is returned.
            /// </summary>
            public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
                                      IPropertyStreamWriter writer)
            {
                writer.WriteUint32(kHashPrimitiveId, mPrimitiveId);
                writer.WriteInt32(kHashInputNumber, mInputNumber);
                DreamsAndPromises.DreamExport export = CreateExportFromNode();
                return export.ExportContent(resKeyTable, objIdTable, writer);
            }

            /// <summary>
            /// Reads the id and input number, then the dream export. The instance must be rebuilt
            /// before SetupFromExport applies the saved state to it. A failed export import returns
            /// false and the node is dropped.
            /// </summary>
            public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
                                      IPropertyStreamReader reader)
            {
                reader.ReadUint32(kHashPrimitiveId, out mPrimitiveId, 0u);
                reader.ReadInt32(kHashInputNumber, out mInputNumber, 0);
                DreamsAndPromises.DreamExport export = new ActiveDreamExport();
                if (export.ImportContent(resKeyTable, objIdTable, reader))
                {
                    SetupNodeInstance();
                    SetupFromExport(export);
                    return true;
                }

                return false;
            }

            #endregion
        }

        /// <summary>
        /// Binds a memory to the Open button of its notification.
        /// </summary>
        [Persistable]
        private class LifeEventDialogHelper
        {
            #region Fields

            private LifeEvent mLifeEvent;
            private OneShotFunctionTask mOneShotFunction;

            #endregion

            #region Construction

            private LifeEventDialogHelper()
            {
            }

            private LifeEventDialogHelper(LifeEvent lifeEvent)
            {
                mLifeEvent = lifeEvent;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Runs on the button press. It only schedules a one-shot simulator task, so the dialog
            /// is shown from that task rather than inside the callback.
            /// </summary>
            private void CallbackInternal()
            {
                mOneShotFunction = new OneShotFunctionTask(ShowDialog);
                Simulator.AddObject(mOneShotFunction);
            }

            /// <summary>
            /// Each call creates a new helper, so every notification keeps its own memory
            /// reference.
            /// </summary>
            public static StyledNotification.ButtonPressed Callback(LifeEvent lifeEvent)
            {
                LifeEventDialogHelper helper = new LifeEventDialogHelper(lifeEvent);
                return helper.CallbackInternal;
            }

            /// <summary>
            /// Shows the dialog only when a modal dialog may start. The task object is destroyed
            /// either way, so a skipped dialog is not retried.
            /// </summary>
            private void ShowDialog()
            {
                if (UIUtils.IsOkayToStartModalDialog(true))
                {
                    LifeEventDialog.Show(mLifeEvent, false);
                }

                Simulator.DestroyObject(mOneShotFunction.ObjectId);
                mOneShotFunction = null;
            }

            #endregion
        }

        /// <summary>
        /// Runs forever, once per tick. It drains the pending queue into AddLifeEvent, then runs
        /// the delayed items, then clears the limited-notification list. A null queue after Stop
        /// just skips that stage.
        /// </summary>
        private class LifeEventManagerTask : ScriptTask
        {
            public override void Simulate()
            {
                while (true)
                {
                    while (sEventQueue != null && sEventQueue.Count > 0)
                    {
                        PendingEvent pending = sEventQueue.Dequeue();
                        pending.Process();
                    }

                    while (sDelayedEventQueue != null && sDelayedEventQueue.Count > 0)
                    {
                        DelayedEvent delayed = sDelayedEventQueue.Dequeue();
                        delayed.Process();
                    }

                    // Clearing here is what makes IsTnsLimitedToOnePerTick mean once per tick for
                    // each id.
                    if (sEventsWithLimitedTns != null)
                    {
                        sEventsWithLimitedTns.Clear();
                    }

                    Simulator.Sleep(0);
                }
            }
        }

        /// <summary>
        /// Debug interaction that sends a made-up event for every registered life-event row, with
        /// sample targets chosen by subject type, through SendLifeEvent.
        /// </summary>
        public class TestEvents : ImmediateInteraction<Sim, Sim>
        {
            #region Singletons

            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, TestEvents>
            {
                #region Fields

                private bool mOnlyTestThirdPartyEvents;

                #endregion

                #region Properties

                public bool OnlyTestThirdPartyEvents
                {
                    get { return mOnlyTestThirdPartyEvents; }
                }

                #endregion

                #region Construction

                public Definition()
                {
                }

                private Definition(bool onlyTestThirdPartyEvents)
                {
                    mOnlyTestThirdPartyEvents = onlyTestThirdPartyEvents;
                }

                #endregion

                #region Methods

                /// <summary>
                /// Offers two entries on the target: one tests every row, the other only
                /// third-party rows.
                /// </summary>
                protected override void AddInteractions(
                    InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(false), target));
                    results.Add(new InteractionObjectPair(new Definition(true), target));
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    if (mOnlyTestThirdPartyEvents)
                    {
                        return "Test Third Party Events";
                    }
                    else
                    {
                        return "Test All Events";
                    }
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] {"Memories..."};
                }

                protected override bool Test(
                    Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                #endregion
            }

            #endregion

            #region Methods

            private IGameObject mObject;

            /// <summary>
            /// Lazily picks the toilet closest to the actor on its current lot. It stays null when
            /// the lot has none.
            /// </summary>
            private IGameObject GetObject()
            {
                if (mObject == null)
                {
                    mObject = GlobalFunctions.GetClosestObject(Actor.LotCurrent.GetObjects<IToilet>(), Actor);
                }

                return mObject;
            }

            private MiniSimDescription mOutOfWorldMiniSimDescription;

            /// <summary>
            /// Lazily finds the first relationship of the target whose other Sim is not
            /// instantiated and is teen or older. It may stay null.
            /// </summary>
            private MiniSimDescription GetKnownOutOfWorldMiniSimDescription(Sim sim)
            {
                if (mOutOfWorldMiniSimDescription == null)
                {
                    SimDescription d = sim.SimDescription;
                    MiniSimDescription md = MiniSimDescription.Find(d.SimDescriptionId);
                    if (md != null)
                    {
                        foreach (MiniRelationship r in md.MiniRelationships)
                        {
                            MiniSimDescription mini = SimDescription.GetIMiniSimDescription(
                                r.GetOtherSimDescriptionId(d)) as MiniSimDescription;
                            if (mini != null && !mini.Instantiated && mini.TeenOrAbove)
                            {
                                mOutOfWorldMiniSimDescription = mini;
                                break;
                            }
                        }
                    }
                }

                return mOutOfWorldMiniSimDescription;
            }

            private Fish mFish;

            /// <summary>
            /// Creates a goldfish on first use and reuses it. Cleanup destroys it.
            /// </summary>
            private Fish GetFish()
            {
                if (mFish == null)
                {
                    mFish = Fish.MakeFish(FishType.Goldfish, false);
                }

                return mFish;
            }

            public override void Cleanup()
            {
                if (mFish != null)
                {
                    mFish.Destroy();
                    mFish = null;
                }

                base.Cleanup();
            }

            /// <summary>
            /// Walks every trigger event id and row. The switch builds an event whose type and
            /// target match what the matching CreateSubjectFrom method reads.
            /// </summary>
            protected override bool Run()
            {
                bool onlyTestThirdPartyEvents = ((Definition) InteractionDefinition).OnlyTestThirdPartyEvents;
                foreach (EventTypeId id in sData.Keys)
                {
                    foreach (LifeEventData data in sData[id])
                    {
                        // In third-party mode, rows that only fire for the event's own actor are
                        // skipped.
                        if (!data.IsThirdPartyEvent && onlyTestThirdPartyEvents)
                        {
                            continue;
                        }

                        Event e = null;
                        switch (data.SubjectType)
                        {
                            // No event is sent for career rows when the target has no occupation.
                            case DreamNodePrimitive.InputSubjectType.Career:
                                if (Target.Occupation != null)
                                {
                                    e = new CareerEvent(id, Target.Occupation);
                                }

                                break;
                            case DreamNodePrimitive.InputSubjectType.Fish:
                                e = new Event(id, Target, GetFish());
                                break;
                            case DreamNodePrimitive.InputSubjectType.Harvestable:
                                e = new HarvestEvent(id, Target, null, null);
                                break;
                            case DreamNodePrimitive.InputSubjectType.Meal:
                                e = new Event(id, Target, null);
                                break;
                            case DreamNodePrimitive.InputSubjectType.Object:
                            case DreamNodePrimitive.InputSubjectType.ObjectCategory:
                                e = new Event(id, Target, GetObject());
                                break;
                            case DreamNodePrimitive.InputSubjectType.PhotoSubject:
                                e = new Event(id, Target, Actor);
                                break;
                            case DreamNodePrimitive.InputSubjectType.Plantable:
                                e = new Event(id, Target, null);
                                break;
                            case DreamNodePrimitive.InputSubjectType.Sim:
                            case DreamNodePrimitive.InputSubjectType.Pet:
                                e = new Event(id, Target, Actor);
                                break;
                            case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
                                e = new MiniSimDescriptionTargetEvent(id, Target,
                                                                      GetKnownOutOfWorldMiniSimDescription(Target));
                                break;
                            case DreamNodePrimitive.InputSubjectType.Skill:
                                e = new GuidEvent<SkillNames>(id, Target, SkillNames.Athletic);
                                break;
                            case DreamNodePrimitive.InputSubjectType.Trick:
                                e = new GuidEvent<PerformanceTricks>(id, Target, PerformanceTricks.StrawberryBlonde);
                                break;
                            case DreamNodePrimitive.InputSubjectType.Song:
                                e = new GuidEvent<ActiveCareer.ActiveCareers.SingerSongType>(id, Target,
                                                                                             ActiveCareer.ActiveCareers.
                                                                                                 SingerSongType.
                                                                                                 ThreeChordRock);
                                break;
                            case DreamNodePrimitive.InputSubjectType.JobType:
                                e = new GuidEvent<JobId>(id, Target, JobId.GigPark);
                                break;
                            case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
                                e = new GuidEvent<FateBallQuestion>(id, Target, FateBallQuestion.CAREER);
                                break;
                            case DreamNodePrimitive.InputSubjectType.AlchemyObject:
                                e = new AlchemyObjectEvent(id, Actor, Actor, "InvigoratingPotion");
                                break;
                            case DreamNodePrimitive.InputSubjectType.DreamTheme:
                                e = new DreamThemeEvent(id, Actor, "DreamAboutMoney");
                                break;
                            case DreamNodePrimitive.InputSubjectType.OccultType:
                                e = new GuidEvent<OccultTypesAll>(id, Target, OccultTypesAll.Child);
                                break;
                            case DreamNodePrimitive.InputSubjectType.GemCutObject:
                                e = new AlchemyObjectEvent(id, Actor, Actor, "Emerald");
                                break;
                            case DreamNodePrimitive.InputSubjectType.Quality:
                                e = new GuidEvent<Quality>(id, Actor, Quality.Neutral);
                                break;
                            case DreamNodePrimitive.InputSubjectType.TraitChip:
                                e = new GuidEvent<TraitChipName>(id, Target, TraitChipName.Evil);
                                break;
                            case DreamNodePrimitive.InputSubjectType.TimeStatue:
                                e = new GuidEvent<Gameplay.TimeTravel.TimeStatueType>(id, Target, Gameplay.TimeTravel.TimeStatueType.TimeKeeper);
                                break;
                            case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
                                e = new ImprovedProtestingEvent(Actor,
                                ImprovedProtestSituationType.RallyWorkers,
                                ImprovedProtestCauses.PayRaise,
                                false, false,
                                Gameplay.Situations.ImprovedProtestSituation.ProtestOutcomeType.Victory);
                                break;
                            case DreamNodePrimitive.InputSubjectType.Soda:
                                e = new GuidEvent<Soda.SodaType>(id, Actor, Soda.SodaType.DietGlunkaCola);
                                break;
                            case DreamNodePrimitive.InputSubjectType.CandyBar:
                                e = new GuidEvent<CandyBar.CandyBarType>(id, Actor, (CandyBar.CandyBarType)1);
                                break;
                            // Unlisted subject types get a plain event aimed at the nearby object.
                            default:
                                 e = new Event(id, Target, GetObject());
                                break;
                        }

                        if (e != null)
                        {
                            LifeEventManager.SendLifeEvent(e);
                        }

                        // Yields between rows so a long run is spread across ticks.
                        Simulator.Sleep(0);
                    }
                }

                return true;
            }

            #endregion
        }

        #endregion

        #region Constants

        /// <summary>
        /// Timeout value meaning an existing memory never expires for duplicate checks.
        /// </summary>
        private const int kTimeoutNone = -1;
        private const string kLocalizationKey = "Gameplay/ActorSystems/LifeEventManager";
        /// <summary>
        /// Root of the string table keys built in GetLocalizedString.
        /// </summary>
        private const string kLifeEventLocalizationKey = "Gameplay/Memories";

        #endregion

        #region Fields

        /// <summary>
        /// Global switches. CheckOptions resets the manager and notification flags from the
        /// options, and debug command-line switches may override them.
        /// </summary>
        private static bool sIsLifeEventManagerEnabled = true;
        private static bool sIsLifeEventSharingEnabled = true;
        private static bool sIsLifeEventNotificationEnabled = true;
        private static bool sIsLifeEventLightweightModeOn = false;
        /// <summary>
        /// Rows grouped by the event type that triggers them. An unparsed trigger name lands under
        /// kEventNone.
        /// </summary>
        private static Dictionary<EventTypeId, List<LifeEventData>> sData;
        /// <summary>
        /// Rows by memory id, used for icons, default snapshots, notifications and validation.
        /// </summary>
        private static Dictionary<uint, LifeEventData> sLookup;
        /// <summary>
        /// Filled by per-Sim processing and drained by LifeEventManagerTask. Both are null outside
        /// Start and Stop.
        /// </summary>
        private static Queue<PendingEvent> sEventQueue;
        private static Queue<DelayedEvent> sDelayedEventQueue;
        /// <summary>
        /// Ids already notified this tick. LifeEventManagerTask clears it every tick.
        /// </summary>
        private static List<uint> sEventsWithLimitedTns;
        private static ObjectGuid sTask;

        /// <summary>
        /// 0.02 sim days is 28.8 sim minutes.
        /// </summary>
        [TunableComment("Range:  0+  Description:  The maximum, in Sim days, for a memory age to be Just Now")]
        [Tunable]
        private static float kAgeThresholdJustNow = 0.02f;

        /// <summary>
        /// Priority memories arriving within this many sim minutes of the last grouping are
        /// compared, and only the highest is shown.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The time span, in Sim minutes, that defines grouping for memories with priorities")]
        private static float kGroupingTimeSpan = 3;

        [Tunable]
        [TunableComment("Range:  0+  Description:  Number of total memories necessary to get the silver trophy")]
        private static int kTotalMemoriesTrophySilver = 50;

        [Tunable]
        [TunableComment("Range:  0+  Description:  Number of total memories necesssary to get the gold trophy")]
        private static int kTotalMemoriesTrophyGold = 100;

        [TunableComment("Range:  0+  Description:  Number of unique memories necessary to get the silver trophy")]
        [Tunable]
        private static int kUniqueMemoriesTrophySilver = 15;

        [Tunable]
        [TunableComment("Range:  0+  Description:  Number of unique memories necessary to get the gold trophy")]
        private static int kUniqueMemoriesTrophyGold = 35;

        [TunableComment("Range:  0+  Description:  The amount of memories necessary to trigger the Sharing lesson")]
        [Tunable]
        private static int kNumberOfMemoriesNecessaryForSharingTutorialette = 5;

        /// <summary>
        /// Cap on visible memories per owner. At or above it, new memories stay hidden, and
        /// reaching it shows a one-time warning.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The maximum number of memories, including custom memories, per Sim")]
        private static int kMaximumNumberOfMemories = 400;

        /// <summary>
        /// Static counters shared by all Sims. The first drives the sharing lesson, and the second
        /// numbers custom memory titles.
        /// </summary>
        [PersistableStatic]
        private static int sNumberOfVisibleMemoriesReceieved = 0;

        [PersistableStatic]
        private static int sNumberOfCustomMemoriesCreated = 0;

        /// <summary>
        /// Measured from mTimeOfDeath by PurgeIfNecessary.
        /// </summary>
        [TunableComment("Range:  0+  Description:  The grace period, in Sim days, between death and losing memories for Sims")]
        [Tunable]
        private static float kGracePeriodBeforeDeletion = 10;

        /// <summary>
        /// The owner's instantiated Sim, or null while the owner is not in the world. Most per-Sim
        /// methods use it without a null check.
        /// </summary>
        private Sim Actor
        {
            get { return mOwnerDescription.CreatedSim; }
        }

        public bool IsValid
        {
            get { return mOwnerDescription != null; }
        }

        /// <summary>
        /// Memories by id. Key 0 holds custom memories, and every list keeps both hidden and
        /// visible entries.
        /// </summary>
        private Dictionary<uint, List<LifeEvent>> mLifeEvents = new Dictionary<uint, List<LifeEvent>>();
        /// <summary>
        /// Cached dream nodes by id. Each list holds at most one node per equivalent subject.
        /// </summary>
        private Dictionary<uint, List<LifeEventActiveNode>> mActiveNodes = 
                                                            new Dictionary<uint, List<LifeEventActiveNode>>();
        /// <summary>
        /// Memories waiting for their delay in minutes; ProcessPendingLifeEvents moves expired ones
        /// to sDelayedEventQueue.
        /// </summary>
        private List<Pair<LifeEvent, int>> mLifeEventsBeingDelayed = new List<Pair<LifeEvent, int>>();

        private SimDescription mOwnerDescription;
        /// <summary>
        /// Priority memories collected in the current grouping window. It is replaced with a new
        /// list each time the window closes.
        /// </summary>
        private List<Pair<LifeEvent, int>> mLifeEventsBeingProcessed;
        private DateAndTime mTimeOfLastProcess;
        private DateAndTime mTimeOfDeath;
        /// <summary>
        /// Kept in step by OnLifeEventBecameVisible and OnLifeEventBecameInvisible, and recomputed
        /// from the lists on import.
        /// </summary>
        private int mCurrentNumberOfVisibleLifeEvents;
        private bool mHasShownWarningDialog;

        private const uint kHashHasShownWarningDialog = 3464425718u;
        private const uint kHashLifeEvents = 1470271488u;
        private const uint kHashLifeEventActiveNodes = 105683968u;

        #endregion

        #region Construction

        private LifeEventManager()
        {
        }

        public LifeEventManager(SimDescription ownerDescription)
        {
            mOwnerDescription = ownerDescription;
        }

        /// <summary>
        /// The Conditional attributes remove calls to this method unless one of those symbols is
        /// defined. A switch that is present overrides the corresponding flag with its parsed
        /// boolean.
        /// </summary>
        [Conditional("EA_DEBUG")]
        [Conditional("EA_DEBUGRELEASE")]
        private static void CheckCommandLineSwitches()
        {
            string value = CommandLine.FindSwitch("enableLifeEvents");
            if (!string.IsNullOrEmpty(value))
            {
                sIsLifeEventManagerEnabled = ParserFunctions.ParseBool(value);
            }

            value = CommandLine.FindSwitch("enableLifeEventSharing");
            if (!string.IsNullOrEmpty(value))
            {
                sIsLifeEventSharingEnabled = ParserFunctions.ParseBool(value);
            }

            value = CommandLine.FindSwitch("enableLifeEventLightweightMode");
            if (!string.IsNullOrEmpty(value))
            {
                sIsLifeEventLightweightModeOn = ParserFunctions.ParseBool(value);
            }
        }

        /// <summary>
        /// Limited mode keeps collecting memories but hides notifications; None disables both. Any
        /// other mode leaves both enabled.
        /// </summary>
        private static void CheckOptions()
        {
            sIsLifeEventNotificationEnabled = true;
            sIsLifeEventManagerEnabled = true;

            switch (OptionsModel.GetMemoryMode())
            {
                case Sims3.UI.OptionsDialog.MemoriesMode.Limited:
                    sIsLifeEventNotificationEnabled = false;
                    break;
                case Sims3.UI.OptionsDialog.MemoriesMode.None:
                    sIsLifeEventNotificationEnabled = false;
                    sIsLifeEventManagerEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Subscribes to option changes, then builds sData and sLookup from the Primitives table.
        /// Only rows with both IsLifeEvent and TriggerEvent set are used.
        /// </summary>
        public static void Startup()
        {
            UI.Responder.Instance.OptionsModel.OptionsChanged += CheckOptions;
            CheckOptions();

            sData = new Dictionary<EventTypeId, List<LifeEventData>>();
            sLookup = new Dictionary<uint, LifeEventData>();
            XmlDbData data = XmlDbData.ReadData("DreamsAndPromisesNodes");
            foreach (XmlDbRow row in data.Tables["Primitives"].Rows)
            {
                string lifeEvent = row.GetString("IsLifeEvent");
                if (!string.IsNullOrEmpty(lifeEvent))
                {
                    string trigger = row.GetString("TriggerEvent");
                    if (!string.IsNullOrEmpty(trigger))
                    {
                        ProductVersion product;
                        row.TryGetEnum("RequiredProductVersions", out product, default(ProductVersion));
                        // A row whose required-version column parses to the enum default, or names
                        // a product that is not installed, is skipped.
                        if ((product == default(ProductVersion)) || (!GameUtils.IsInstalled(product)))
                        {
                            continue;
                        }

                        EventTypeId eventTypeId;
                        // A trigger name that does not parse files the row under kEventNone.
                        ParserFunctions.TryParseEnum(trigger, out eventTypeId, EventTypeId.kEventNone);
                        List<LifeEventData> lifeEvents;
                        if (!sData.TryGetValue(eventTypeId, out lifeEvents))
                        {
                            lifeEvents = new List<LifeEventData>();
                            sData[eventTypeId] = lifeEvents;
                        }

                        LifeEventData lfData = new LifeEventData(row);
                        lifeEvents.Add(lfData);
                        // A repeated id overwrites the lookup entry, but each row stays in its
                        // trigger list.
                        sLookup[lfData.Id] = lfData;
                    }
                }
            }
        }

        public static void Shutdown()
        {
            UI.Responder.Instance.OptionsModel.OptionsChanged -= CheckOptions;
            sData = null;
            sLookup = null;
        }

        /// <summary>
        /// Must run after Startup so the task finds sData and sLookup filled. The task starts
        /// draining the new queues on its next tick.
        /// </summary>
        public static void Start()
        {
            sEventQueue = new Queue<PendingEvent>();
            sDelayedEventQueue = new Queue<DelayedEvent>();
            sEventsWithLimitedTns = new List<uint>();
            sTask = Simulator.AddObject(new LifeEventManagerTask());
        }

        /// <summary>
        /// Nulls the queues before destroying the task, so any pass still running stops at its null
        /// checks.
        /// </summary>
        public static void Stop()
        {
            sEventQueue = null;
            sDelayedEventQueue = null;
            sEventsWithLimitedTns = null;
            if (sTask.IsValid)
            {
                Simulator.DestroyObject(sTask);
            }
        }

        #endregion

        #region Localizations

        /// <summary>
        /// Prefixes names with the manager's own string table path; the second overload picks
        /// gendered text.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKey + ":" + name, parameters);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Grabs an oil-style screen capture of the owner, then opens the memory dialog in edit
        /// mode. The memory is kept and counted only when the dialog returns true. A failed grab or
        /// a blocked modal dialog does nothing.
        /// </summary>
        public void AddCustomLifeEvent()
        {
            if (UIUtils.IsOkayToStartModalDialog(true))
            {
                ScreenGrab grab;
                if (ScreenGrabHelper.GrabScreen(out grab, Actor, PaintingStyle.Oil,
                                                0, 0,
                                                ScreenGrabType.Game
                                                | ScreenGrabType.Lighting_VFX
                                                | ScreenGrabType.Centered, true, false, PaintingStyle.Oil, true))
                {
                    // The title is numbered with the global counter, which only rises once a
                    // custom memory is accepted.
                    LifeEvent customLifeEvent = new LifeEvent(LocalizeString("CustomMemoryTitle", sNumberOfCustomMemoriesCreated),
                                                              LocalizeString("CustomMemoryDescription"),
                                                              grab.Key);
                    if (LifeEventDialog.Show(customLifeEvent, true))
                    {
                        ++sNumberOfCustomMemoriesCreated;
                        AddCustomLifeEvent(customLifeEvent);
                        OnLifeEventBecameVisible();
                    }
                }
            }
        }

        /// <summary>
        /// Custom memories all share key 0 because their id is never set.
        /// </summary>
        private void AddCustomLifeEvent(LifeEvent customLifeEvent)
        {
            List<LifeEvent> currentLifeEvents;
            if (!mLifeEvents.TryGetValue(0, out currentLifeEvents))
            {
                currentLifeEvents = new List<LifeEvent>();
                mLifeEvents[0] = currentLifeEvents;
            }

            currentLifeEvents.Add(customLifeEvent);
        }

        /// <summary>
        /// The memory is stored, still invisible, before the queue check. Outside live or camming
        /// mode it therefore stays stored but never reaches AddLifeEvent.
        /// </summary>
        private void AddLifeEventToQueue(List<LifeEvent> currentLifeEvents, LifeEventData data,
                                         DreamsAndPromises.ActiveNodeBase.NodeSubject subject, Event e)
        {
            LifeEvent lifeEvent = new LifeEvent(data,
                                                subject,
                                                data.Nature);
            currentLifeEvents.Add(lifeEvent);

            if (sEventQueue != null && ShouldEnqueueLifeEvent())
            {
                // The subject is refreshed before queuing, so the task works with current subject
                // data.
                lifeEvent.Subject.Update();

                sEventQueue.Enqueue(new PendingEvent(this, data,
                                                     lifeEvent, e));
            }
        }

        /// <summary>
        /// Runs on the task. A memory reserved for a different lifetime wish is left hidden.
        /// Otherwise it gets a snapshot now (no delay), joins the priority window, waits for its
        /// delay, or becomes visible at once. Delays apply only to selectable owners; others skip
        /// straight to the priority or visibility step.
        /// </summary>
        private void AddLifeEvent(PendingEvent e)
        {
            LifeEventData data = e.Data;
            bool makeVisible = true;
            bool isSelectable = Actor.IsSelectable;
            bool isBeingRestricted = IsLifeEventRestrictedByLifetimeDream(data);
            ResourceKey snapshot = ResourceKey.kInvalidResourceKey;
            if (!isBeingRestricted)
            {
                if (isSelectable)
                {
                    // Photos are taken here only for selectable owners with no delay and under the
                    // cap. Delayed memories are photographed later by DelayedEvent.
                    if (data.Delay == 0)
                    {
                        if (!HasReachedMaximumLimit())
                        {
                            EventWithScreenshot es = e.Event as EventWithScreenshot;
                            if (es != null)
                            {
                                snapshot = es.Snapshot;
                            }
                            else
                            {
                                snapshot = GetScreenshot(e.LifeEvent, e.Event);
                                Simulator.Sleep(0);
                            }

                            e.LifeEvent.SetSnapshot(snapshot);
                        }
                    }
                }
            }

            if (!isBeingRestricted)
            {
                // A memory with both a priority and a delay goes into both lists.
                // ProcessPendingLifeEvents then decides which path reveals it.
                if (data.Priority != 0)
                {
                    mLifeEventsBeingProcessed.Add(new Pair<LifeEvent, int>(e.LifeEvent, data.Priority));
                    mTimeOfLastProcess = SimClock.CurrentTime();
                    makeVisible = false;
                }

                if (isSelectable)
                {
                    if (data.Delay != 0)
                    {
                        mLifeEventsBeingDelayed.Add(new Pair<LifeEvent, int>(e.LifeEvent, data.Delay));
                        makeVisible = false;
                    }
                }

                if (makeVisible)
                {
                    e.LifeEvent.MakeVisible(Actor);
                }
            }
        }

        /// <summary>
        /// Returns null to mean no memory for this event. The row's override wins; otherwise the
        /// subject type chooses how to read the event. None yields an empty subject, and unlisted
        /// types yield null.
        /// </summary>
        private DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubject(LifeEventData data, Event e)
        {
            if(data.HasSubjectOverride)
            {
                return data.Subject;
            }

            switch(data.SubjectType)
            {
            case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
                return CreateSubjectFromProtest(e);
            case DreamNodePrimitive.InputSubjectType.Career:
                return CreateSubjectFromCareer(e);
            case DreamNodePrimitive.InputSubjectType.Skill:
                return CreateSubjectFromSkill(e);
            case DreamNodePrimitive.InputSubjectType.Fish:
                return CreateSubjectFromFish(e);
            case DreamNodePrimitive.InputSubjectType.Object:
                return CreateSubjectFromObject(e);
            case DreamNodePrimitive.InputSubjectType.ObjectCategory:
                return CreateSubjectFromObjectCategory(e);
            case DreamNodePrimitive.InputSubjectType.Harvestable:
                return CreateSubjectFromHarvestable(e);
            case DreamNodePrimitive.InputSubjectType.Meal:
                return CreateSubjectFromMeal(e);
            case DreamNodePrimitive.InputSubjectType.Plantable:
                return CreateSubjectFromPlantable(e);
            case DreamNodePrimitive.InputSubjectType.Trick:
                return CreateSubjectFromTrick(e);
            case DreamNodePrimitive.InputSubjectType.Song:
                return CreateSubjectFromSong(e);
            case DreamNodePrimitive.InputSubjectType.JobType:
                return CreateSubjectFromJobType(e);
            case DreamNodePrimitive.InputSubjectType.AlchemyObject:
                return CreateSubjectFromAlchemyObject(e);
            case DreamNodePrimitive.InputSubjectType.Soda:
                return CreateSubjectFromSoda(e);
            case DreamNodePrimitive.InputSubjectType.CandyBar:
                 return CreateSubjectFromCandyBar(e);
            case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
                return CreateSubjectFromMagicFateBallQuestion(e);
            case DreamNodePrimitive.InputSubjectType.OccultType:
                return CreateSubjectFromOccultType(e);
            case DreamNodePrimitive.InputSubjectType.GemCutObject:
                return CreateSubjectFromGemCut(e);
            case DreamNodePrimitive.InputSubjectType.Quality:
                return CreateSubjectFromQuality(e);
            case DreamNodePrimitive.InputSubjectType.TraitChip:
                return CreateSubjectFromTraitChip(e);
            case DreamNodePrimitive.InputSubjectType.TimeStatue:
                 return CreateSubjectFromTimeStatue(e);
            case DreamNodePrimitive.InputSubjectType.DreamTheme:
                return CreateSubjectFromDreamTheme(e);
            case DreamNodePrimitive.InputSubjectType.Sim:
            case DreamNodePrimitive.InputSubjectType.Pet:
            case DreamNodePrimitive.InputSubjectType.SimOrPet:
                    // For third-party rows the event's own actor becomes the subject, but only
                    // when it fits the subject type, the owner can socialize with it, and it is in
                    // the same household or not a stranger. A failed test yields null instead of
                    // falling back.
                    if (data.IsThirdPartyEvent
                        && e.Actor != null)
                    {
                        Sim sim = e.Actor as Sim;
                        if(sim != null)
                        {
                            if(!DreamsAndPromises.ActiveNodeBase.NodeSubject.IsSimValidForGivenSubjectType(
                                data.SubjectType, sim.SimDescription))
                            {
                                return null;
                            }

                            if(!OccultImaginaryFriend.CanSimSocializeWithSim(Actor, sim))
                            {
                                return null;
                            }

                            if((sim.Household != Actor.Household)
                                && Relationship.AreStrangers(sim, Actor))
                            {
                                return null;
                            }

                            return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                                             data.SubjectType, sim);
                        }
                    }

                    return CreateSubjectFromSim(data.SubjectType, e);
            case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
                    return CreateSubjectFromSim(data.SubjectType, e);
            case DreamNodePrimitive.InputSubjectType.None:
                    return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create();
            default:
                return null;
            }
        }

        /// <summary>
        /// Unlike most readers, this one returns an empty subject rather than null when the event
        /// is not a protest event, so the memory still proceeds.
        /// </summary>
        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromProtest(Event e)
        {
            ImprovedProtestingEvent ipEvent = e as ImprovedProtestingEvent;
            if (ipEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.ImprovedProtestType,
                    (ulong)ipEvent.mProtestType);
            }

            return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create();
        }

        /// <summary>
        /// Objects always get an empty subject; the event's target is not read.
        /// </summary>
        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromObject(Event e)
        {
            return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create();
        }

        /// <summary>
        /// Uses the first category in AllObjectCategories that contains the target, so category
        /// order decides the subject when several match.
        /// </summary>
        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromObjectCategory(Event e)
        {
            foreach (ObjectCategoryInfo info in ObjectCategoryInfo.AllObjectCategories)
            {
                if (info.IsObjectInCategory((GameObject)e.TargetObject))
                {
                    return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                        DreamNodePrimitive.InputSubjectType.ObjectCategory,
                        info.Key);
                }
            }

            return null;
        }

        /// <summary>
        /// Tries sources in a fixed order and stops at the first found: funeral's deceased, target
        /// Sim, SimDescription event, MiniSimDescription event, Sim sculpture, urnstone occupant,
        /// portrait subject, book biography subject.
        /// </summary>
        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromSim(
            DreamNodePrimitive.InputSubjectType type, Event e)
        {
            IMiniSimDescription imini = null;
            PartyEvent partyEvent = e as PartyEvent;
            if (partyEvent != null)
            {
                Funeral funeral = partyEvent.Party as Funeral;
                if (funeral != null)
                {
                    imini = funeral.WhoDied;
                }
            }

            Sim target = e.TargetObject as Sim;
            if (imini == null && target != null)
            {
                imini = target.SimDescription;
            }

            SimDescriptionTargetEvent sde = e as SimDescriptionTargetEvent;
            if (imini == null && sde != null)
            {
                imini = sde.TargetSimDescription;
            }

            MiniSimDescriptionTargetEvent mde = e as MiniSimDescriptionTargetEvent;
            if (imini == null && mde != null)
            {
                imini = mde.TargetMiniSimDescription;
            }


            if (imini == null && e.TargetObject != null)
            {
                ObjectComponents.SculptureComponent target_sc = e.TargetObject.SculptureComponent;
                if (target_sc != null && target_sc.IsSimSculpture)
                {
                    imini = SimDescription.Find(target_sc.SculpteeID);
                }

                IUrnstone target_u = e.TargetObject as IUrnstone;
                if (imini == null && target_u != null)
                {
                    imini = target_u.DeadSimsDescription;
                }

                IImageObject target_io = e.TargetObject as IImageObject;
                if (imini == null && target_io != null)
                {
                    imini = target_io.PortraitSubject;
                }

                Book b = e.TargetObject as Book;
                if (imini == null && b != null)
                {
                    BookWrittenData bwd = b.Data as BookWrittenData;
                    if (bwd != null)
                    {
                        Sim bSubject = bwd.BiographySubject;
                        if (bSubject != null)
                        {
                            imini = bSubject.SimDescription;
                        }
                    }
                }
            }

            // The found Sim must also fit the requested subject type; otherwise the result is null
            // and no memory is made.
            if (imini != null && DreamsAndPromises.ActiveNodeBase.NodeSubject.IsSimValidForGivenSubjectType(type, imini))
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    type, imini);
            }

            return null;
        }

        /// <summary>
        /// A fish target gives its type; otherwise an event carrying a fish guid is used.
        /// </summary>
        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromFish(Event e)
        {
            Fish target_f = e.TargetObject as Fish;
            if (target_f != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Fish,
                    (ulong)target_f.Type);
            }

            IHasGuid<FishType> fishEvent = e as IHasGuid<FishType>;
            if (fishEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Fish,
                    (ulong)fishEvent.Guid);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromPlantable(Event e)
        {
            Plant target_p = e.TargetObject as Plant;
            if (target_p != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Plantable,
                    target_p.PlantDef.PlantName);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromHarvestable(Event e)
        {
            IHarvestable harvestable = e.TargetObject as IHarvestable;
            if (harvestable != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Harvestable,
                    harvestable.Key);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromMeal(Event e)
        {
            IPreparedFood meal = e.TargetObject as IPreparedFood;
            if (meal != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Meal,
                    meal.Key);
            }

            return null;
        }

        /// <summary>
        /// Career events for the academic career produce no subject, so no memory is created for
        /// them.
        /// </summary>
        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromCareer(Event e)
        {
            IHasGuid<OccupationNames> careerEvent = e as IHasGuid<OccupationNames>;
            if (careerEvent != null)
            {
                if (careerEvent.Guid != OccupationNames.AcademicCareer)
                {
                    return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                        DreamNodePrimitive.InputSubjectType.Career,
                        (ulong)careerEvent.Guid);
                }
            }

            return null;
        }
        /// <summary>
        /// Quality is converted through QualityHelper rather than a plain cast, matching how
        /// CreateSubjectOverride encodes it.
        /// </summary>
        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromQuality(Event e)
        {
            GuidEvent<Quality> qualityEvent = e as GuidEvent<Quality>;
            if (qualityEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Quality,
                    QualityHelper.GetQualityAsUlong(qualityEvent.Guid));
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromTraitChip(Event e)
        {
            GuidEvent<TraitChipName> chipEvent = e as GuidEvent<TraitChipName>;
            if (chipEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.TraitChip,
                    (ulong)chipEvent.Guid);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromTimeStatue(Event e)
        {
            GuidEvent<Gameplay.TimeTravel.TimeStatueType> statueEvent = e as GuidEvent<Gameplay.TimeTravel.TimeStatueType>;
            if (statueEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.TimeStatue,
                    (ulong)statueEvent.Guid);
            }

            return null;
        }
        /// <summary>
        /// This and the following guid readers share one pattern: cast the event to the guid
        /// interface, store the guid as the subject value, and return null for any other event
        /// type.
        /// </summary>
        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromSkill(Event e)
        {
            IHasGuid<SkillNames> skillEvent = e as IHasGuid<SkillNames>;
            if (skillEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Skill,
                    (ulong)skillEvent.Guid);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromTrick(Event e)
        {
            IHasGuid<PerformanceTricks> trickEvent = e as IHasGuid<PerformanceTricks>;
            if (trickEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Trick,
                    (ulong)trickEvent.Guid);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromSong(Event e)
        {
            IHasGuid<ActiveCareer.ActiveCareers.SingerSongType> songEvent =
                e as IHasGuid<ActiveCareer.ActiveCareers.SingerSongType>;
            if (songEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Song,
                    (ulong)songEvent.Guid);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromJobType(Event e)
        {
            IHasGuid<JobId> jobEvent = e as IHasGuid<JobId>;
            if (jobEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.JobType,
                    (ulong)jobEvent.Guid);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromMagicFateBallQuestion(Event e)
        {
            IHasGuid<FateBallQuestion> fateBallEvent = e as IHasGuid<FateBallQuestion>;
            if (fateBallEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion,
                    (ulong)fateBallEvent.Guid);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromOccultType(Event e)
        {
            IHasGuid<OccultTypesAll> occultEvent = e as IHasGuid<OccultTypesAll>;
            if (occultEvent != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.OccultType,
                    (ulong)occultEvent.Guid);
            }

            return null;
        }

        /// <summary>
        /// Gems are keyed by name, not by a numeric guid.
        /// </summary>
        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromGemCut(Event e)
        {
            IGem targetGem = e.TargetObject as IGem;
            if (targetGem != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.GemCutObject,
                    targetGem.GemName);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromAlchemyObject(Event e)
        {
            IAlchemyObject target = e.TargetObject as IAlchemyObject;
            if (target != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.AlchemyObject,
                    target.RecipeKey);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromDreamTheme(Event e)
        {
            // The theme comes from the event's target object, not from the event itself.
            INonPersistableDreamData data = e.TargetObject as INonPersistableDreamData;
            if (data != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.DreamTheme,
                    data.GetDreamThemeKey());
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromSoda(Event e)
        {
            Soda target_s = e.TargetObject as Soda;
            if(target_s != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.Soda,
                    (ulong)target_s.Type);
            }

            return null;
        }

        private static DreamsAndPromises.ActiveNodeBase.NodeSubject CreateSubjectFromCandyBar(Event e)
        {
            CandyBar target_s = e.TargetObject as CandyBar;
            if (target_s != null)
            {
                return DreamsAndPromises.ActiveNodeBase.NodeSubject.Create(
                    DreamNodePrimitive.InputSubjectType.CandyBar,
                    (ulong)target_s.Type);
            }

            return null;
        }
        #endregion
        
        #region Static Methods

        /// <summary>
        /// Run while not in edit-in-game mode. For each active-household Sim it drops priority
        /// entries whose subject is unsupported by the current install, or whose primitive needs a
        /// product that is not installed, so grouping never reveals them.
        /// </summary>
        public static void ValidatePendingLifeEvents()
        {
            if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch
                && (Household.ActiveHousehold != null))
            {
                foreach (Sim sim in Household.ActiveHousehold.AllActors)
                {
                    if ((sim.LifeEventManager != null) && (sim.LifeEventManager.mLifeEventsBeingProcessed != null))
                    {
                        List<Pair<LifeEvent, int>> lifeEvents = sim.LifeEventManager.mLifeEventsBeingProcessed;
                        if (lifeEvents.Count > 0)
                        {
                            List<Pair<LifeEvent, int>> toRemove = new List<Pair<LifeEvent, int>>();
                            // Matches are collected first and removed afterwards, because removing
                            // while enumerating the same list would throw.
                            foreach (Pair<LifeEvent, int> val in lifeEvents)
                            {
                                LifeEvent le = val.First;
                                bool remove = false;
                                if(le.Subject != null && !le.Subject.IsSupportedWithCurrentInstall)
                                {
                                    remove = true;
                                }
                                else
                                {
                                    DreamsAndPromises.DreamNodePrimitive node;
                                    if(DreamsAndPromises.DreamsAndPromisesManager.sNodePrimitves.TryGetValue(le.Id, out node))
                                    {
                                        if(!GameUtils.IsInstalled(node.RequiredProductVersions))
                                        {
                                            remove = true;
                                        }
                                    }
                                }

                                if(remove)
                                {
                                    toRemove.Add(val);
                                }
                            }

                            foreach (Pair<LifeEvent, int> val in toRemove)
                            {
                                lifeEvents.Remove(val);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards only to managers that are valid and have an instantiated Sim.
        /// </summary>
        private static void ProcessLifeEvent(IActor a, LifeEventData data, Event e)
        {
            LifeEventManager lm = a.LifeEventManager;
            if (lm != null && lm.IsValid && (lm.Actor != null))
            {
                lm.ProcessLifeEvent(data, e);
            }
        }

        /// <summary>
        /// Closes any grouping window first, then applies the species filter, the probability roll
        /// and subject creation. It returns early when an unexpired memory with the same id and
        /// equivalent subject exists. Finally the dream node's feedback check must pass before the
        /// memory is queued.
        /// </summary>
        private void ProcessLifeEvent(LifeEventData data, Event e)
        {
            ProcessPendingLifeEvents();
            if (data.IsAvailableForGivenSimsSpecies(Actor.SimDescription))
            {
                if (RandomUtil.RandomChance01(data.Probability))
                {
                    DreamsAndPromises.ActiveNodeBase.NodeSubject subject = CreateSubject(data, e);
                    if (subject != null)
                    {
                        List<LifeEvent> currentLifeEvents;
                        if (mLifeEvents.TryGetValue(data.Id, out currentLifeEvents))
                        {
                            foreach (LifeEvent lifeEvent in currentLifeEvents)
                            {
                                // Example: with Timeout 7, a matching memory 8 days old no longer
                                // blocks, so a second memory with the same subject is stored.
                                if (lifeEvent.Id == data.Id && subject.IsEquivalent(lifeEvent.Subject))
                                {
                                    if (!IsTimedOut(data, lifeEvent))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            currentLifeEvents = new List<LifeEvent>();
                            mLifeEvents[data.Id] = currentLifeEvents;
                        }

                        // A null node means no dream instance could be made, and the event is
                        // dropped.
                        LifeEventActiveNode node = GetActiveNode(data, subject);
                        if (node != null && ShouldAddLifeEvent(data, node, e))
                        {
                            AddLifeEventToQueue(currentLifeEvents, data, subject, e);
                        }
                    }
                }
            }
        }

        private void ProcessPendingLifeEvents()
        {
            ProcessPendingLifeEvents(false);
        }

        /// <summary>
        /// Closes the grouping window once kGroupingTimeSpan minutes have passed, or at once when
        /// forced. Then it moves every delayed memory whose delay has passed into
        /// sDelayedEventQueue. Forcing moves all of them.
        /// </summary>
        private void ProcessPendingLifeEvents(bool forceProcess)
        {
            DateAndTime time = SimClock.CurrentTime();
            if (forceProcess || SimClock.ElapsedTime(TimeUnit.Minutes, mTimeOfLastProcess) >= kGroupingTimeSpan)
            {
                if (mLifeEventsBeingProcessed != null)
                {
                    LifeEvent maxLifeEvent = null;
                    int maxPriority = 0;
                    foreach (Pair<LifeEvent, int> val in mLifeEventsBeingProcessed)
                    {
                        LifeEvent lifeEvent = val.First;
                        int priority = val.Second;
                        // Picks the strictly highest priority, and the first one seen on ties. For
                        // priorities 2, 5, 5 the first 5 wins.
                        if (priority > maxPriority || maxLifeEvent == null)
                        {
                            maxLifeEvent = lifeEvent;
                            maxPriority = priority;
                        }
                    }

                    foreach (Pair<LifeEvent, int> val in mLifeEventsBeingProcessed)
                    {
                        LifeEvent lifeEvent = val.First;
                        if (lifeEvent != maxLifeEvent)
                        {
                            // Losers are taken off the delayed list too, so neither path reveals
                            // them and they remain stored but hidden.
                            RemoveLifeEventBeingDelayed(lifeEvent);
                        }
                    }

                    // A delayed winner is left for DelayedEvent, which then finds it no longer in
                    // the grouping list.
                    if (maxLifeEvent != null && !IsLifeEventBeingDelayed(maxLifeEvent))
                    {
                        maxLifeEvent.MakeVisible(Actor);
                    }
                }

                mTimeOfLastProcess = time;
                mLifeEventsBeingProcessed = new List<Pair<LifeEvent, int>>();
            }

            if (mLifeEventsBeingDelayed != null)
            {
                for (int i = 0; i < mLifeEventsBeingDelayed.Count; )
                {
                    LifeEvent lifeEvent = mLifeEventsBeingDelayed[i].First;
                    int delay = mLifeEventsBeingDelayed[i].Second;
                    // Delays are measured from creation. A 30 minute delay on a memory stamped 31
                    // sim minutes ago moves it now.
                    if (forceProcess ||
                        SimClock.ElapsedTime(TimeUnit.Minutes, lifeEvent.Timestamp) >= delay)
                    {
                        sDelayedEventQueue.Enqueue(new DelayedEvent(this, lifeEvent));
                        mLifeEventsBeingDelayed.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }
            }
        }

        private bool IsLifeEventBeingProcessed(LifeEvent lifeEvent)
        {
            return IsLifeEventInPairList(lifeEvent, mLifeEventsBeingProcessed);
        }

        private bool IsLifeEventBeingDelayed(LifeEvent lifeEvent)
        {
            return IsLifeEventInPairList(lifeEvent, mLifeEventsBeingDelayed);
        }

        private bool IsLifeEventInPairList(LifeEvent lifeEvent, List<Pair<LifeEvent, int>> list)
        {
            if (list != null)
            {
                foreach (Pair<LifeEvent, int> val in list)
                {
                    if (val.First == lifeEvent)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when the row requires a lifetime wish and the owner's wish is a different id.
        /// </summary>
        private bool IsLifeEventRestrictedByLifetimeDream(LifeEventData data)
        {
            return (data.RequireAsLifetimeDream && mOwnerDescription.LifetimeWish != data.Id);
        }

        /// <summary>
        /// Strictly greater, so with Timeout 7 a memory exactly 7 days old still blocks duplicates.
        /// </summary>
        private bool IsTimedOut(LifeEventData data, LifeEvent lifeEvent)
        {
            if (data.Timeout != kTimeoutNone)
            {
                float elapsedDays = SimClock.ElapsedTime(TimeUnit.Days, lifeEvent.Timestamp);
                if (elapsedDays > data.Timeout)
                {
                    return true;
                }
            }

            return false;
        }

        public string GetIconNameForTotalMemories(int numberOfTotalMemories)
        {
            return GetIconNameForStatistic(numberOfTotalMemories, kTotalMemoriesTrophySilver, kTotalMemoriesTrophyGold);
        }

        public string GetIconNameForUniqueMemories(int numberOfUniqueMemories)
        {
            return GetIconNameForStatistic(numberOfUniqueMemories, kUniqueMemoriesTrophySilver, kUniqueMemoriesTrophyGold);
        }

        /// <summary>
        /// With thresholds 50 and 100: 49 gives trophy1, 50 gives trophy2, 100 gives trophy3.
        /// </summary>
        private static string GetIconNameForStatistic(int number, int silverThreshold, int goldThreshold)
        {
            if (number >= goldThreshold)
            {
                return "trophy3";
            }
            else if (number >= silverThreshold)
            {
                return "trophy2";
            }

            return "trophy1";
        }

        /// <summary>
        /// Only photographs in live state with the owner on the active lot; otherwise it returns
        /// the invalid key. The framing targets are, in order: the posture's parent object, then
        /// the owner plus the event's lot, then the owner plus a subject Sim in the same room, and
        /// finally the owner alone.
        /// </summary>
        private ResourceKey GetScreenshot(LifeEvent e, Event originalEvent)
        {
            if (GameStates.IsLiveState && (Actor.LotCurrent != null) && Actor.LotCurrent.IsActive)
            {
                ObjectGuid[] guids;
                ITakeMemorySnapshotOfParentPosture parentPosture = Actor.Posture as ITakeMemorySnapshotOfParentPosture;
                Lot targetLot = (originalEvent != null) ? (originalEvent.TargetObject as Lot) : null;
                if (parentPosture != null && parentPosture.ParentId != ObjectGuid.InvalidObjectGuid)
                {
                    guids = new ObjectGuid[] { parentPosture.ParentId };
                }
                else if (targetLot != null)
                {
                    guids = new ObjectGuid[] { Actor.ObjectId, new ObjectGuid(targetLot.LotId) };
                }
                else
                {
                    Sim subjectSim = GetSimFromSubject(e.Subject);
                    if (subjectSim != null && Lot.AreInSameRoom(subjectSim, Actor))
                    {
                        guids = new ObjectGuid[] { Actor.ObjectId, subjectSim.ObjectId };
                    }
                    else
                    {
                        guids = new ObjectGuid[] { Actor.ObjectId };
                    }
                }

                return World.CapturePhoto(PaintingStyle.Oil, guids);
            }

            return ResourceKey.kInvalidResourceKey;
        }

        /// <summary>
        /// Only Sim-typed subjects resolve, and only when that Sim is instantiated.
        /// </summary>
        private Sim GetSimFromSubject(DreamsAndPromises.ActiveNodeBase.NodeSubject subject)
        {
            if (subject != null && subject.mType == DreamNodePrimitive.InputSubjectType.Sim)
            {
                SimDescription simDesc = SimDescription.Find(subject.mSimDescriptionId);
                if (simDesc != null)
                {
                    return simDesc.CreatedSim;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new flat list over all ids, custom memories included. Changing the list does
        /// not change the stored memories.
        /// </summary>
        public List<ILifeEvent> GetVisibleLifeEvents()
        {
            List<ILifeEvent> visibleLifeEvents = new List<ILifeEvent>();
            foreach (List<LifeEvent> lifeEvents in mLifeEvents.Values)
            {
                foreach (LifeEvent lifeEvent in lifeEvents)
                {
                    if (lifeEvent.IsVisible)
                    {
                        visibleLifeEvents.Add(lifeEvent);
                    }
                }
            }

            return visibleLifeEvents;
        }

        /// <summary>
        /// Returns the cached node with an equivalent subject, rebinding a stale owner first.
        /// Otherwise it creates a new node.
        /// </summary>
        private LifeEventActiveNode GetActiveNode(LifeEventData data, DreamsAndPromises.ActiveNodeBase.NodeSubject subject)
        {
            List<LifeEventActiveNode> nodes;
            if (mActiveNodes.TryGetValue(data.Id, out nodes))
            {
                foreach (LifeEventActiveNode node in nodes)
                {
                    if (subject.IsEquivalent(node.Subject))
                    {
                        if (ShouldReset(node))
                        {
                            node.ResetOwner(Actor);
                        }

                        return node;
                    }
                }
            }
            else
            {
                nodes = new List<LifeEventActiveNode>();
                mActiveNodes[data.Id] = nodes;
            }

            // Create returns null when no one-off dream instance can be made. That null is not
            // cached, and the caller skips ShouldAddLifeEvent for it.
            LifeEventActiveNode nodeNew = LifeEventActiveNode.Create(Actor, data.Id, data.InputNumber, subject);
            
            // New nodes are cached only for selectable owners outside lightweight mode; any other
            // owner gets a fresh node on every event.
            if (nodeNew != null && Actor.IsSelectable && !sIsLifeEventLightweightModeOn)
            {
                nodes.Add(nodeNew);
            }

            return nodeNew;
        }

        /// <summary>
        /// Stale means there is no owner, the owner has no description, or the description now
        /// points to a different Sim instance.
        /// </summary>
        private bool ShouldReset(LifeEventActiveNode node)
        {
            Sim owner = node.Owner;
            if (owner == null)
            {
                return true;
            }

            SimDescription description = owner.SimDescription;
            if (description == null)
            {
                return true;
            }

            if (description.CreatedSim != owner)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called after a successful feedback check, so the next matching event starts from a new
        /// node.
        /// </summary>
        private void RemoveActiveNode(LifeEventActiveNode node)
        {
            List<LifeEventActiveNode> nodes;
            if (mActiveNodes.TryGetValue(node.PrimitiveId, out nodes))
            {
                nodes.Remove(node);
            }
        }

        /// <summary>
        /// Removes only the first entry for that memory.
        /// </summary>
        private void RemoveLifeEventBeingDelayed(LifeEvent lifeEvent)
        {
            for (int i = 0; i < mLifeEventsBeingDelayed.Count; ++i)
            {
                if (mLifeEventsBeingDelayed[i].First == lifeEvent)
                {
                    mLifeEventsBeingDelayed.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Public entry point. It ignores events while the game is shutting down or in edit-in-game
        /// mode.
        /// </summary>
        public static void SendLifeEvent(Event e)
        {
            if (!GameStates.IsGameShuttingDown && !Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                ProcessLifeEvent(e);
            }
        }

        /// <summary>
        /// Rows marked third-party are offered to every teen-or-older active-household Sim except
        /// the event's actor. Other rows go only to the event's actor, and are skipped when it is
        /// null.
        /// </summary>
        private static void ProcessLifeEvent(Event e)
        {
            if (!sIsLifeEventManagerEnabled)
            {
                return;
            }

            if (Household.ActiveHousehold == null)
            {
                return;
            }

            IEnumerable<Sim> sims = Household.ActiveHousehold.AllActors;

            List<LifeEventData> data;
            if (sData.TryGetValue(e.Id, out data))
            {
                foreach (LifeEventData d in data)
                {
                    if (d.IsThirdPartyEvent)
                    {
                        foreach (Sim actor in sims)
                        {
                            if (actor != e.Actor && actor.SimDescription.TeenOrAbove)
                            {
                                ProcessLifeEvent(actor, d, e);
                            }
                        }
                    }
                    else
                    {
                        if (e.Actor != null)
                        {
                            ProcessLifeEvent(e.Actor, d, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A passing feedback check also drops the cached node, whether or not the memory is later
        /// shown.
        /// </summary>
        private bool ShouldAddLifeEvent(LifeEventData data, LifeEventActiveNode node, Event e)
        {
            if (DreamsAndPromises.DreamsAndPromisesManager.RunFeedbackFunction(node, e, data.IgnoreCheckFunction))
            {
                RemoveActiveNode(node);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Queues memories only during camming or live mode and never during character import on
        /// load.
        /// </summary>
        private static bool ShouldEnqueueLifeEvent()
        {
            if (WorldBuilderUtil.CharacterImportOnGameLoad.InProgress)
            {
                return false;
            }

            InWorldSubState state = GameStates.GetInWorldSubState();
            if (state == null)
            {
                return false;
            }

            if (state.StateId != (int)InWorldState.SubState.Camming
                && state.StateId != (int)InWorldState.SubState.LiveMode)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Once-per-tick rows record their id before the enabled check, so the id is marked even
        /// when that row shows no notification.
        /// </summary>
        private static bool ShouldShowLifeEventAcquiredTns(LifeEvent lifeEvent)
        {
            if (!sIsLifeEventNotificationEnabled)
            {
                return false;
            }

            LifeEventData data;
            if (sLookup.TryGetValue(lifeEvent.Id, out data))
            {
                if (data.IsTnsLimitedToOnePerTick)
                {
                    if (sEventsWithLimitedTns.Contains(data.Id))
                    {
                        return false;
                    }

                    sEventsWithLimitedTns.Add(data.Id);
                }

                return data.IsTnsEnabled;
            }

            return false;
        }

        /// <summary>
        /// Only selectable Sims get the notification and lessons. The counter rises for each
        /// visible memory of such a Sim, even when the notification itself is suppressed.
        /// </summary>
        private static void ShowLifeEventAcquiredTns(Sim sim, LifeEvent lifeEvent)
        {
            if (sim != null && sim.IsSelectable)
            {
                if (ShouldShowLifeEventAcquiredTns(lifeEvent))
                {
                    StyledNotification.Show(
                        new StyledNotification.Format
                        {
                            mStyle = StyledNotification.NotificationStyle.kDialogTNS,
                            mConnectionType = (StyledNotification.ConnectionType)1,
                            mObject1Key = new ThumbnailKey(lifeEvent.Icon, ThumbnailSize.Normal),
                            mObject2 = sim.ObjectId,
                            mText = lifeEvent.GetLocalizedNotification(sim.SimDescription),
                            mButtonText = LocalizeString("TnsButtonText"),
                            mButtonPressed = LifeEventDialogHelper.Callback(lifeEvent),
                            mCloseable = true,
                            mCloseOnCallback = true
                        });
                }

                Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(Sims3.Gameplay.Tutorial.Lessons.Memories, sim);

                // The counter is global, so the sharing lesson fires once five visible memories
                // have been received across all selectable Sims.
                if ((++sNumberOfVisibleMemoriesReceieved) >= kNumberOfMemoriesNecessaryForSharingTutorialette)
                {
                    Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(Sims3.Gameplay.Tutorial.Lessons.MemoriesSharing, sim);
                }
            }
        }

        /// <summary>
        /// The effect is chosen by nature; anything other than Bad or Good uses the neutral effect.
        /// </summary>
        private static void ShowLifeEventAcquiredVisualEffect(Sim sim, LifeEvent lifeEvent)
        {
            if (sim != null)
            {
                string fxName;
                switch (lifeEvent.Nature)
                {
                    case LifeEventNature.Bad:
                        fxName = "ep4MemoriesUnhappyFx";
                        break;

                    case LifeEventNature.Good:
                        fxName = "ep4MemoriesHappyFx";
                        break;

                    default:
                        fxName = "ep4MemoriesNeutralFx";
                        break;
                }

                VisualEffect.FireOneShotEffect(fxName, sim, Sim.FXJoints.HatGrip);
            }
        }

        /// <summary>
        /// Shown once per manager; Purge clears the flag.
        /// </summary>
        private void ShowWarningDialog()
        {
            if (!mHasShownWarningDialog)
            {
                mHasShownWarningDialog = true;
                SimpleMessageDialog.Show(LocalizeString("WarningDialogTitle"), LocalizeString(Actor.IsFemale, "WarningDialogText", Actor));
            }
        }

        /// <summary>
        /// Casts to SimDescription and returns false when the description has no manager.
        /// </summary>
        private static bool HasReachedMaximumLimit(ISimDescription actor)
        {
            LifeEventManager manager = (LifeEventManager)((SimDescription)actor).LifeEventManager;
            if (manager != null)
            {
                return manager.HasReachedMaximumLimit();
            }

            return false;
        }

        public bool HasReachedMaximumLimit()
        {
            return mCurrentNumberOfVisibleLifeEvents >= kMaximumNumberOfMemories;
        }

        public string GetLimitText()
        {
            return LocalizeString("LimitCaption", mCurrentNumberOfVisibleLifeEvents, kMaximumNumberOfMemories);
        }

        private static void OnLifeEventBecameVisible(ISimDescription actor)
        {
            LifeEventManager manager = (LifeEventManager)((SimDescription)actor).LifeEventManager;
            if (manager != null)
            {
                manager.OnLifeEventBecameVisible();
            }
        }

        /// <summary>
        /// Every increment that lands at or above the cap notifies the HUD for an instantiated
        /// owner and tries the one-time warning.
        /// </summary>
        private void OnLifeEventBecameVisible()
        {
            if ((++mCurrentNumberOfVisibleLifeEvents) >= kMaximumNumberOfMemories)
            {
                if(Actor != null)
                {
                    ((HudModel)UI.Responder.Instance.HudModel).NotifyLifeEventUpdate(Actor.ObjectId);
                }

                ShowWarningDialog();
            }
        }

        private static void OnLifeEventBecameInvisible(ISimDescription actor)
        {
            LifeEventManager manager = (LifeEventManager)((SimDescription)actor).LifeEventManager;
            if (manager != null)
            {
                manager.OnLifeEventBecameInvisible();
            }
        }

        /// <summary>
        /// Every decrement notifies the HUD when the owner is instantiated.
        /// </summary>
        private void OnLifeEventBecameInvisible()
        {
            --mCurrentNumberOfVisibleLifeEvents;
            if(Actor != null)
            {
                ((HudModel)UI.Responder.Instance.HudModel).NotifyLifeEventUpdate(Actor.ObjectId);
            }
        }

        /// <summary>
        /// Forces the grouping window closed and delayed memories into the queue first, so nothing
        /// stays held in the unsaved pending lists. Then it writes both dictionaries and the
        /// warning flag.
        /// </summary>
        public bool ExportContent(
            ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            ProcessPendingLifeEvents(true);
            ExportContentDictionary(resKeyTable, objIdTable, writer, mLifeEvents, kHashLifeEvents);
            ExportContentDictionary(resKeyTable, objIdTable, writer, mActiveNodes, kHashLifeEventActiveNodes);
            writer.WriteBool(kHashHasShownWarningDialog, mHasShownWarningDialog);
            return true;
        }

        /// <summary>
        /// Layout: the count goes at baseIndex, and entry i puts its key at baseIndex+1+2i and its
        /// list child at baseIndex+2+2i. For example, with baseIndex B, entry 0 uses B+1 and B+2,
        /// and entry 1 uses B+3 and B+4.
        /// </summary>
        private void ExportContentDictionary<T>(
            ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer,
            Dictionary<uint, List<T>> content, uint baseIndex) where T : IExportableContent
        {
            const uint kIdOffset = 1;
            const uint kContentOffset = 1;
            const uint kMaxQuantity = kContentOffset + kIdOffset;

            int quantity = 0;
            if (content != null)
            {
                foreach (KeyValuePair<uint, List<T>> kvp in content)
                {
                    uint baseIdx = baseIndex + kIdOffset + (uint) (quantity*kMaxQuantity);
                    writer.WriteUint32(baseIdx, kvp.Key);
                    IPropertyStreamWriter childWriter = writer.CreateChild(baseIdx + kContentOffset);
                    ExportContentList(resKeyTable, objIdTable, childWriter, kvp.Value);
                    writer.CommitChild();
                    ++quantity;
                }
            }

            writer.WriteInt32(baseIndex, quantity);
        }

        /// <summary>
        /// Items are children at 1..n and the count is written at key 0 once the items are done.
        /// </summary>
        private void ExportContentList<T>(
            ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer,
            List<T> content) where T : IExportableContent
        {
            const uint kIdOffset = 1;

            int quantity = 0;
            if (content != null)
            {
                foreach (T val in content)
                {
                    uint baseIdx = kIdOffset + (uint) (quantity);
                    IPropertyStreamWriter childWriter = writer.CreateChild(baseIdx);
                    if (val.ExportContent(resKeyTable, objIdTable, childWriter))
                    {
                        writer.CommitChild();
                        ++quantity;
                    }
                    else
                    {
                        // A failed item is cancelled and quantity is not raised, so the next item
                        // reuses the index and the children stay numbered without gaps.
                        writer.CancelChild(baseIdx);
                    }
                }
            }

            writer.WriteInt32(0, quantity);
        }

        /// <summary>
        /// Starts from empty dictionaries, so imported data replaces what the manager held.
        /// </summary>
        public bool ImportContent(
            ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            mLifeEvents = new Dictionary<uint, List<LifeEvent>>();
            mActiveNodes = new Dictionary<uint, List<LifeEventActiveNode>>();
            ImportContentDictionary(resKeyTable, objIdTable, reader, mLifeEvents, kHashLifeEvents);
            ImportContentDictionary(resKeyTable, objIdTable, reader, mActiveNodes, kHashLifeEventActiveNodes);
            // The visible count is rebuilt from the imported flags instead of being saved.
            mCurrentNumberOfVisibleLifeEvents = GetVisibleLifeEvents().Count;
            reader.ReadBool(kHashHasShownWarningDialog, out mHasShownWarningDialog, false);
            return true;
        }

        /// <summary>
        /// Reads the layout written by ExportContentDictionary. Entries with a missing key or child
        /// are skipped, and a repeated key keeps the last list read.
        /// </summary>
        private void ImportContentDictionary<T>(
            ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader,
            Dictionary<uint, List<T>> content, uint baseIndex) where T : IExportableContent, new()
        {
            const uint kIdOffset = 1;
            const uint kContentOffset = 1;
            const uint kMaxQuantity = kContentOffset + kIdOffset;

            int quantity;
            if (reader.ReadInt32(baseIndex, out quantity, 0))
            {
                for (int i = 0; i < quantity; ++i)
                {
                    uint baseIdx = baseIndex + kIdOffset + (uint) (i*kMaxQuantity);
                    uint id;
                    if (reader.ReadUint32(baseIdx, out id, 0u))
                    {
                        IPropertyStreamReader childReader = reader.GetChild(baseIdx + kContentOffset);
                        if (childReader != null)
                        {
                            List<T> currentContent = new List<T>();
                            ImportContentList(resKeyTable, objIdTable, childReader, currentContent);
                            content[id] = currentContent;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Items whose ImportContent returns false are left out, so the list can be shorter than
        /// the saved count.
        /// </summary>
        private void ImportContentList<T>(
            ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader,
            List<T> content) where T : IExportableContent, new()
        {
            const uint kIdOffset = 1;

            int quantity;
            if (reader.ReadInt32(0, out quantity, 0))
            {
                for (int i = 0; i < quantity; ++i)
                {
                    uint baseIdx = kIdOffset + (uint) (i);
                    IPropertyStreamReader childReader = reader.GetChild(baseIdx);
                    if (childReader != null)
                    {
                        T val = new T();
                        if (val.ImportContent(resKeyTable, objIdTable, childReader))
                        {
                            content.Add(val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only rebinds the owner description; this manager's memories stay as they are.
        /// </summary>
        public void MergeTravelData(SimDescription simDescription, LifeEventManager importedLifeEventManager)
        {
            mOwnerDescription = simDescription;
        }

        /// <summary>
        /// Checks every Sim description, plus the dead Sims held by urnstones, for memories due to
        /// be purged.
        /// </summary>
        public static void PurgeLifeEvents()
        {
            foreach (SimDescription sim in Household.EverySimDescription())
            {
                if (sim.LifeEventManager != null)
                {
                    sim.LifeEventManager.PurgeIfNecessary();
                }
            }

            foreach (IUrnstone urn in Queries.GetObjects<IUrnstone>())
            {
                SimDescription sim = urn.DeadSimsDescription;
                if (sim != null && sim.LifeEventManager != null)
                {
                    sim.LifeEventManager.PurgeIfNecessary();
                }
            }
        }

        /// <summary>
        /// A playable ghost clears the death time. Otherwise the first check after death records
        /// the time, and purging starts once kGracePeriodBeforeDeletion days have passed. Example:
        /// recorded at day 3 with a 10 day grace, the purge happens at the first check on or after
        /// day 13.
        /// </summary>
        private void PurgeIfNecessary()
        {
            if (mOwnerDescription.IsPlayableGhost)
            {
                mTimeOfDeath = DateAndTime.Invalid;
            }
            else if (mOwnerDescription.IsDead && mTimeOfDeath == DateAndTime.Invalid)
            {
                mTimeOfDeath = SimClock.CurrentTime();
            }

            if (mTimeOfDeath != DateAndTime.Invalid)
            {
                float elapsedDays = SimClock.ElapsedTime(TimeUnit.Days, mTimeOfDeath);
                if (elapsedDays >= kGracePeriodBeforeDeletion)
                {
                    Purge();
                }
            }
        }

        /// <summary>
        /// Drops cached nodes whose id has no row, no primitive, or a primitive needing a product
        /// that is not installed. Keys are collected first because the dictionary cannot change
        /// while it is enumerated.
        /// </summary>
        public void ClearInvalidActiveNodes()
        {
            List<uint> toRemove = new List<uint>();
            foreach (uint id in mActiveNodes.Keys)
            {
                LifeEventData data;
                if (!sLookup.TryGetValue(id, out data))
                {
                    toRemove.Add(id);
                }
                else
                {
                    DreamNodePrimitive node;
                    if(!DreamsAndPromises.DreamsAndPromisesManager.sNodePrimitves.TryGetValue(id, out node) 
                        || !GameUtils.IsInstalled(node.RequiredProductVersions))
                    {
                        toRemove.Add(id);
                    }
                }
            }

            foreach (uint id in toRemove)
            {
                mActiveNodes.Remove(id);
            }
        }

        /// <summary>
        /// Forgets visible memories first so their photos are deleted and the count falls, then
        /// clears both dictionaries and allows the warning again.
        /// </summary>
        private void Purge()
        {
            foreach (LifeEvent e in GetVisibleLifeEvents())
            {
                e.Forget(mOwnerDescription);
            }

            mActiveNodes.Clear();
            mLifeEvents.Clear();
            mHasShownWarningDialog = false;
        }

        #endregion
    }
}
