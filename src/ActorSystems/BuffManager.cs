/*
 * Keeps the buffs active on one Sim, along with a static catalogue of every buff type parsed from
 * XML data into prototype instances in sDictionary, keyed by guid. Adding a buff looks up its
 * prototype and runs the eligibility and blocking checks. It then clones the prototype, applies
 * the clone's mood and social effects, and either stores it in mValues or queues it in
 * mDelayedBuffs behind a delay timer. UpdateBuffs advances delay timers, per-source times and buff
 * timeouts, and removes expired buffs; OnRemoved undoes a removed instance's effects. Buffs added
 * with a source object id are reference-counted in mBuffCountList, so several sources can hold one
 * buff. Auto-solve records tie a buff's solve commodity to an interaction queued to satisfy it.
 */
namespace Sims3.Gameplay.ActorSystems
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Sims3.Gameplay;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Utilities;
    using Sims3.UI;
    using Sims3.UI.Hud;
    using System.Reflection;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.SimIFace.Enums;
    using Sims3.Gameplay.Socializing;

    public class BuffManager : GenericManager<BuffNames, BuffInstance, BuffInstance>
    {
        /// <summary>
        /// One record per solve commodity, created when the first auto-solving buff with that
        /// commodity becomes active. OnRemoved drops it once HasDebuffOfSolveCommodity finds no
        /// buff of that commodity.
        /// </summary>
        private Dictionary<CommodityKind, AutoSolveRecord> mAutosolvableBuffs = new Dictionary<CommodityKind, AutoSolveRecord>();
        /// <summary>
        /// Set by both activation paths to the latest buff whose data is not a perma moodlet.
        /// </summary>
        private BuffInstance mRecentBuff;
        private Sim mActor;
        /// <summary>
        /// Buffs waiting out a delay before activation. They are not in mValues, so HasElement and
        /// GetElement do not see them; UpdateBuffs activates each one when its time reaches zero.
        /// </summary>
        private ListSorted<BuffTimer> mDelayedBuffs = new ListSorted<BuffTimer>();
        /// <summary>
        /// Set from outside through TransformBuffInst; the clothes-change and reset queries defer
        /// to it whenever it is not null.
        /// </summary>
        private BuffTransformation.BuffTransformationInstance mTransformBuffInst = null;
        /// <summary>
        /// Static and shared by every manager; ParseBuffData registers each buff name here the
        /// first time its guid is parsed.
        /// </summary>
        public static SuperSetEnum<BuffNames> sBuffEnumValues = new SuperSetEnum<BuffNames>();
        /// <summary>
        /// Raised after activations, removals and mood-value changes so listeners can refresh.
        /// </summary>
        private BuffsChangedCallback mBuffsChanged;
        /// <summary>
        /// Source counts for buffs added with an object id: every source per buff, plus the
        /// strongest mood and longest remaining time among them.
        /// </summary>
        private Dictionary<BuffNames, BuffSourcesList> mBuffCountList = new Dictionary<BuffNames, BuffSourcesList>();
        /// <summary>
        /// Prefix of a buff's localized name key; store rows whose name has no string under it are
        /// skipped when parsing.
        /// </summary>
        public const string LocalizationPath = "Gameplay/Excel/buffs/BuffList:";
        /// <summary>
        /// Same suffix that ParseBuffData appends, as a literal, to store custom class names.
        /// </summary>
        private const string kStoreObjectsAssembly = ",Sims3StoreObjects";


        /// <summary>
        /// True when the Sim's current interaction has the id stored by any auto-solve record. A
        /// record that found no interaction stores 0, so it matches only an interaction whose Id is
        /// 0.
        /// </summary>
        public bool IsAutosolving
        {
            get
            {
                InteractionInstance currentInteraction = this.mActor.CurrentInteraction;
                if (currentInteraction != null)
                {
                    foreach (KeyValuePair<CommodityKind, AutoSolveRecord> pair in this.mAutosolvableBuffs)
                    {
                        if (pair.Value.GetSolveInteractionId() == currentInteraction.Id)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The same static prototype table that ParseBuffData fills, keyed by buff guid.
        /// </summary>
        public static Dictionary<ulong, BuffInstance> BuffDictionary
        {
            get
            {
                return sDictionary;
            }
        }

        public Sim Actor
        {
            get
            {
                return this.mActor;
            }
        }

        /// <summary>
        /// Gathers the facial idles of every active buff in list order, keeping duplicates across
        /// buffs. The list is empty when no buff defines any.
        /// </summary>
        public List<string> FacialIdleForBuffs
        {
            get
            {
                List<string> list = new List<string>();
                foreach (BuffInstance instance in this.List)
                {
                    if (instance.mBuff.FacialIdles != null)
                    {
                        list.AddRange(instance.mBuff.FacialIdles);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Plain storage; the setter does not check that the instance is also in mValues.
        /// </summary>
        public BuffTransformation.BuffTransformationInstance TransformBuffInst
        {
            get
            {
                return this.mTransformBuffInst;
            }
            set
            {
                this.mTransformBuffInst = value;
            }
        }

        /// <summary>
        /// Null both when no transformation instance is set and when the set instance's buff is not
        /// a BuffTransformation.
        /// </summary>
        public BuffTransformation TransformBuff
        {
            get
            {
                BuffTransformation transformBuff = null;
                if (this.mTransformBuffInst != null)
                {
                    transformBuff = this.mTransformBuffInst.mBuff as BuffTransformation;
                }
                return transformBuff;
            }
        }

        /// <summary>
        /// Leaves mActor unset; every method that reads the Sim's managers needs an actor from the
        /// other constructor.
        /// </summary>
        public BuffManager()
        {
        }

        /// <summary>
        /// Binds the manager to its Sim; the add paths read this Sim's description, traits, motives
        /// and mood manager.
        /// </summary>
        public BuffManager(Sim actor)
        {
            this.mActor = actor;
        }

        /// <summary>
        /// Runs after load. It drops any Undefined entry, then lets each stored instance rebind to
        /// the actor and removes those whose OnLoadFixup returns false. The keys are copied first
        /// because RemoveElement changes mValues inside the loop, and those removals also discard
        /// the buff's source counts.
        /// </summary>
        public void OnLoadFixup()
        {
            this.RemoveElement(BuffNames.Undefined);
            List<ulong> list = new List<ulong>(base.mValues.Keys);
            foreach (ulong guid in list)
            {
                BuffInstance element = base.mValues[guid];
                if (!element.OnLoadFixup(this.mActor))
                {
                    this.RemoveElement(guid);
                }
            }
        }

        /// <summary>
        /// Parses base data first and then the optional store proxy resource, and subscribes to hot
        /// installs so that new store content rereads the same resource. A reparsed store row
        /// replaces an entry only when its BuffVersion is higher, so rereading leaves known buffs
        /// in place.
        /// </summary>
        public static void CreateBuffTable()
        {
            ParseBuffData(XmlDbData.ReadData("Buffs"), false);
            ResourceKey storeProxyKey = new ResourceKey(ResourceUtils.HashString64("buffs_store"), 0xDD3223A7, ResourceUtils.kStoreGroupId);
            XmlDbData data2 = XmlDbData.ReadData(storeProxyKey, false);
            if (data2 != null)
            {
                ParseBuffData(data2, true);
            }

            UIManager.NewHotInstallStoreBuffData += LoadNewlyAddedBuffRecords;
        }

        /// <summary>
        /// The keys argument is not read; the whole store proxy resource is reread and parsed as
        /// store rows.
        /// </summary>
        public static void LoadNewlyAddedBuffRecords(ResourceKey[] keys)
        {
            ResourceKey storeProxyKey = new ResourceKey(ResourceUtils.HashString64("buffs_store"), 0xDD3223A7, ResourceUtils.kStoreGroupId);
            XmlDbData data2 = XmlDbData.ReadData(storeProxyKey, false);
            if (data2 != null)
            {
                ParseBuffData(data2, true);
            }
        }

        /// <summary>
        /// Parses caller-supplied data as base rows, with no localization requirement and no
        /// version column.
        /// </summary>
        public static void TestParseBuffData(XmlDbData data)
        {
            ParseBuffData(data, false);
        }

        /// <summary>
        /// Base rows go through the shared ParseGuid. Store rows must look like a label, '=', and
        /// hex digits, and the part after '=' is read in base 16; for example "a=1A" gives 26. A
        /// value with no '=' or with more than one yields 0.
        /// </summary>
        private static ulong GetGuid(string guid_key, bool isStore)
        {
            if (!isStore)
            {
                return (ulong)GenericManager<BuffNames, BuffInstance, BuffInstance>.ParseGuid(guid_key);
            }
            string[] strArray = guid_key.Split(new char[] { '=' });
            if (strArray.Length == 2)
            {
                return Convert.ToUInt64(strArray[1], 0x10);
            }
            return 0UL;
        }

        /// <summary>
        /// Turns each row of the BuffList table, or Buffs when BuffList is absent, into a
        /// Buff.BuffData, then a Buff or a custom subclass, and registers its prototype instance. A
        /// row is dropped when its guid is Undefined, its mood axis does not parse, or its custom
        /// class cannot be resolved. Store rows also need a localized name.
        /// </summary>
        private static void ParseBuffData(XmlDbData data, bool bStore)
        {
            XmlDbTable table = null;
            data.Tables.TryGetValue("BuffList", out table);
            if (table == null)
            {
                table = data.Tables["Buffs"];
            }
            foreach (XmlDbRow row in table.Rows)
            {
                // Marks the row as rejected; it is checked both before the data is built and again
                // before registration.
                bool flag = false;
                string buffName = row["BuffName"];
                // Only store rows need the localized name under LocalizationPath; base rows always
                // go on.
                if (!bStore || Localization.HasLocalizationString("Gameplay/Excel/buffs/BuffList:" + buffName))
                {
                    string description = row["BuffDescription"];
                    string helpString = row["BuffHelpText"];
                    BuffNames guid = (BuffNames)GetGuid(row["Hex"], bStore);
                    double version = 0.0;
                    if (guid == BuffNames.Undefined)
                    {
                        flag = true;
                    }
                    Buff buff = null;
                    if (!flag)
                    {
                        BuffCategory category;
                        // A category that does not parse falls back to Negative.
                        ParserFunctions.TryParseEnum<BuffCategory>(row["Category"], out category, BuffCategory.Negative, true);
                        CommodityKind solveCommodity = CommodityKind.None;
                        ParserFunctions.TryParseEnum<CommodityKind>(row["SolveCommodity"], out solveCommodity, CommodityKind.None, true);
                        string effective = row["IncreasedEffectiveness"];
                        string reduced = row["ReducedEffectiveness"];
                        string string_traitAvailability = row["NeededTraitForRobot"];
                        // A store row with an empty robot-trait column is given the string
                        // "RobotHiddenTrait"; base rows pass their column as read.
                        if (string.IsNullOrEmpty(string_traitAvailability))
                        {
                            if (bStore)
                            {
                                string_traitAvailability = "RobotHiddenTrait";
                            }
                        }
                        List<TraitNames> neededTraitList;
                        ParserFunctions.TryParseCommaSeparatedList<TraitNames>(string_traitAvailability, out neededTraitList, TraitNames.RobotHiddenTrait);
                        List<SocialManager.SocialEffectiveness> list3;
                        List<SocialManager.SocialEffectiveness> list4;
                        ParserFunctions.TryParseCommaSeparatedList<SocialManager.SocialEffectiveness>(effective, out list3, SocialManager.SocialEffectiveness.None);
                        ParserFunctions.TryParseCommaSeparatedList<SocialManager.SocialEffectiveness>(reduced, out list4, SocialManager.SocialEffectiveness.None);
                        string topic = row["Topic"];
                        MoodAxis axisEffected;
                        // The rest of the data is built only when the axis parses. Otherwise buff
                        // stays null and the registration check below skips the row.
                        if (ParserFunctions.TryParseEnum<MoodAxis>(row["AxisEffected"], out axisEffected, MoodAxis.None, true))
                        {
                            Polarity polarity;
                            ParserFunctions.TryParseEnum<Polarity>(row["PolarityOverride"], out polarity, Polarity.Unspecified, true);
                            Buff.BuffData buffData = new Buff.BuffData();
                            ParserFunctions.TryParseEnum<ProductVersion>(row["SKU"], out buffData.mProductVersion, ProductVersion.BaseGame);
                            ResourceKey kInvalidResourceKey = ResourceKey.kInvalidResourceKey;
                            string thumbFilename = null;
                            // Thumbnails are resolved only when AppDomain data holds a UIManager
                            // entry; otherwise the key stays invalid and the filename stays null.
                            if (AppDomain.CurrentDomain.GetData("UIManager") != null)
                            {
                                thumbFilename = row["ThumbFilename"];
                                kInvalidResourceKey = ResourceKey.CreatePNGKey(thumbFilename, ResourceUtils.ProductVersionToGroupId(buffData.mProductVersion));
                                // Falls back to group id 0 when no PNG exists under the group of
                                // the row's product version.
                                if (!World.ResourceExists(kInvalidResourceKey))
                                {
                                    kInvalidResourceKey = ResourceKey.CreatePNGKey(thumbFilename, 0);
                                }
                            }
                            // Only store rows read a version; base rows keep 0.0, which is the
                            // value the version comparison at registration starts from.
                            if (bStore)
                            {
                                version = Convert.ToDouble(row["Version"]);
                            }
                            buffData.mBuffGuid = guid;
                            buffData.mBuffName = buffName;
                            buffData.mDescription = description;
                            buffData.mHelpText = helpString;
                            buffData.mBuffCategory = category;
                            buffData.mVersion = version;
                            buffData.SetFlags(Buff.BuffData.FlagField.PermaMoodlet, ParserFunctions.ParseBool(row["PermaMoodlet"]));
                            string string_permacolor = row.GetString("PermaMoodletColor");
                            ParserFunctions.TryParseEnum<MoodColor>(string_permacolor, out buffData.mMoodletColor, MoodColor.kMoodColorUndefined);
                            buffData.mAxisEffected = axisEffected;
                            buffData.mPolarityOverride = polarity;
                            buffData.mEffectValue = ParserFunctions.ParseInt(row["EffectValue"], 0);
                            buffData.mDelayTimer = ParserFunctions.ParseInt(row["DelayTimer"], 0);
                            // A missing timeout parses to -1. On instances, UpdateBuffs and
                            // AddElementPaused treat a count of -1 as a buff that never times out.
                            buffData.mTimeoutSimMinutes = ParserFunctions.ParseFloat(row["TimeoutLength"], -1f);
                            buffData.mSolveCommodity = solveCommodity;
                            // float.MinValue means no solve time is set; SolveComparison checks
                            // for exactly this value.
                            buffData.mSolveTime = ParserFunctions.ParseFloat(row["SolveTime"], float.MinValue);
                            buffData.SetFlags(Buff.BuffData.FlagField.AttemptAutoSolve, ParserFunctions.ParseBool(row["AttemptAutoSolve"]));
                            ParserFunctions.ParseCommaSeparatedString(row["FacialIdle"], out buffData.mFacialIdles);
                            buffData.SetFlags(Buff.BuffData.FlagField.IsExtreme, ParserFunctions.ParseBool(row["IsExtreme"]));
                            buffData.mNeededTraitList = neededTraitList;
                            buffData.mIncreasedEffectivenessList = list3;
                            buffData.mReducedEffectivenessList = list4;
                            buffData.mThumbKey = kInvalidResourceKey;
                            buffData.mThumbString = thumbFilename;
                            buffData.mTopic = topic;
                            buffData.SetFlags(Buff.BuffData.FlagField.ShowBalloon, row.GetBool("ShowBallon"));
                            buffData.SetFlags(Buff.BuffData.FlagField.Travel, row.GetBool("Travel"));
                            ParserFunctions.TryParseCommaSeparatedList<OccultTypes>(row["DisallowedOccults"], out buffData.mDisallowedOccults, OccultTypes.None);
                            // An empty disallowed-occult list is stored as null, so an empty list
                            // is never kept.
                            if (buffData.mDisallowedOccults.Count == 0)
                            {
                                buffData.mDisallowedOccults = null;
                            }
                            string speciesJazzStateSuffix = row.GetString("JazzStateSuffix");
                            // The jazz state suffix defaults to the buff name itself.
                            if (string.IsNullOrEmpty(speciesJazzStateSuffix))
                            {
                                speciesJazzStateSuffix = buffName;
                            }
                            buffData.mJazzStateSuffix = speciesJazzStateSuffix;
                            string string_availability = row.GetString("SpeciesAvailability");
                            // An empty availability column means CASAGSAvailabilityFlags.ALL, so
                            // the availability check in AddBuff passes for any Sim whose own flags
                            // are not NONE.
                            if (string.IsNullOrEmpty(string_availability))
                            {
                                buffData.mAvailabilityFlags = CASAGSAvailabilityFlags.ALL;
                            }
                            else
                            {
                                buffData.mAvailabilityFlags = ParserFunctions.ParseAllowableAgeSpecies(string_availability);
                            }
                            string customClassName = row["CustomClassName"];
                            // The expected shape is "Type, Assembly", with all spaces removed
                            // first. With no comma the row is rejected. For store rows the type
                            // part is first looked up in the store objects assembly, and then the
                            // full string is tried.
                            if (customClassName.Length > 0)
                            {
                                customClassName = customClassName.Replace(" ", "");
                                int index = customClassName.IndexOf(',');
                                if (index < 0)
                                {
                                    flag = true;
                                }
                                else
                                {
                                    string properClassName = customClassName.Substring(0, index);
                                    string assemblyName = customClassName.Substring(index + 1);
                                    Type type = null;
                                    if (bStore)
                                    {
                                        type = Type.GetType(properClassName + ",Sims3StoreObjects");
                                    }
                                    if (type == null)
                                    {
                                        type = Type.GetType(customClassName);
                                    }
                                    if (type == null)
                                    {
                                        flag = true;
                                    }
                                    else
                                    {
                                        // The resolved type must have a constructor that takes a
                                        // single Buff.BuffData; it is invoked with the parsed data
                                        // and the result is cast to Buff.
                                        Type[] types = new Type[] { typeof(Buff.BuffData) };
                                        ConstructorInfo constructor = type.GetConstructor(types);
                                        object obj2 = constructor.Invoke(new object[] { buffData });
                                        buff = (Buff)obj2;
                                    }
                                }
                            }
                            else
                            {
                                buff = new Buff(buffData);
                            }
                        }
                        if (!flag && (buff != null))
                        {
                            // One prototype instance per guid. The first row for a guid adds it
                            // and registers the name. A later row for that guid replaces the
                            // prototype only with a higher BuffVersion and does not register the
                            // name again. For example, 0.0 followed by 1.0 replaces the prototype,
                            // while 1.0 followed by 1.0 keeps the first.
                            BuffInstance instance = buff.CreateBuffInstance();
                            if (sDictionary.ContainsKey((ulong)guid))
                            {
                                if (sDictionary[(ulong)guid].mBuff.BuffVersion < buff.BuffVersion)
                                {
                                    sDictionary[(ulong)guid] = instance;
                                }
                            }
                            else
                            {
                                sDictionary.Add((ulong)guid, instance);
                                sBuffEnumValues.AddNewEnumValue(buffName, guid);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The accessors are marked Synchronized, so each add or remove of a handler locks on this
        /// manager while combining the delegate.
        /// </summary>
        public event BuffsChangedCallback BuffsChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.mBuffsChanged = (BuffsChangedCallback)Delegate.Combine(this.mBuffsChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.mBuffsChanged = (BuffsChangedCallback)Delegate.Remove(this.mBuffsChanged, value);
            }
        }

        /// <summary>
        /// Checks active buffs only; a buff waiting in the delay queue gives false.
        /// </summary>
        public bool HasElement(BuffNames guid)
        {
            return base.HasElement((ulong)guid);
        }

        /// <summary>
        /// False for an empty array; each guid is checked against active buffs only.
        /// </summary>
        public bool HasAnyElement(params BuffNames[] guids)
        {
            for (int i = 0; i < guids.Length; i++)
            {
                if (base.HasElement((ulong)guids[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for an empty array; delayed buffs do not count as held.
        /// </summary>
        public bool HasAllElements(params BuffNames[] guids)
        {
            for (int i = 0; i < guids.Length; i++)
            {
                if (!base.HasElement((ulong)guids[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Linear scan of active buffs for any whose origin equals the argument.
        /// </summary>
        public bool HasElementFromOrigin(Origin origin)
        {
            foreach (KeyValuePair<ulong, BuffInstance> pair in mValues)
            {
                if (pair.Value.BuffOrigin == origin)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only in the delay queue. Origin.None acts as a wildcard that matches a timer of
        /// any origin.
        /// </summary>
        public bool HasDelayedElement(BuffNames guid, Origin origin)
        {
            foreach (BuffTimer timer in this.mDelayedBuffs)
            {
                if (timer.Buff == guid)
                {
                    if ((origin == Origin.None) || (timer.Origin == origin))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Forwards to the ulong lookup, which sees only active buffs.
        /// </summary>
        public new BuffInstance GetElement(BuffNames guid)
        {
            return GetElement((ulong)guid);
        }

        /// <summary>
        /// Removes the buff and also discards every source count it has.
        /// </summary>
        public void RemoveElement(BuffNames guid)
        {
            this.RemoveElement((ulong)guid, true);
        }

        public void RemoveElement(BuffNames guid, ulong id)
        {
            this.RemoveElement(guid, id, false);
        }

        /// <summary>
        /// Drops one source of a counted buff. With no sources left, the buff and its count entry
        /// go. Otherwise the buff is removed and re-added from the sources that remain:
        /// TimeoutSources(0) recomputes MaxTimeout, then the buff returns unpaused with the
        /// strongest mood if any unpaused source remains, or paused if not. For example, with
        /// sources of mood 10 and 20, removing the 20 one recomputes the maximum to 10 and re-adds
        /// the buff at 10.
        /// </summary>
        public void RemoveElement(BuffNames guid, ulong id, bool inventory)
        {
            if (this.mBuffCountList.ContainsKey(guid))
            {
                this.mBuffCountList[guid].Remove(id, inventory);
                if (this.mBuffCountList[guid].Count == 0)
                {
                    this.RemoveElement((ulong)guid, false);
                    this.mBuffCountList.Remove(guid);
                }
                else
                {
                    this.RemoveElement((ulong)guid, false);
                    this.mBuffCountList[guid].TimeoutSources(0f);
                    if (this.mBuffCountList[guid].CountOther > 0)
                    {
                        this.AddElementIgnoreDelay(guid, this.mBuffCountList[guid].Mood, this.mBuffCountList[guid].MaxTimeout, this.mBuffCountList[guid].SourceOrigin);
                    }
                    else
                    {
                        this.AddElementPaused(guid, this.mBuffCountList[guid].SourceOrigin, this.mBuffCountList[guid].MaxTimeout);
                    }
                }
            }
            else
            {
                this.RemoveElement((ulong)guid, false);
            }
        }

        /// <summary>
        /// These overloads pass int.MaxValue as the mood and float.MaxValue as the timeout, values
        /// that AddBuff reads as "keep the data's value". considerDelayTimer is true, so the buff's
        /// delay applies.
        /// </summary>
        public bool AddElement(ulong guid, Origin origin)
        {
            return this.AddBuff((BuffNames)guid, 0x7fffffff, float.MaxValue, false, MoodAxis.None, origin, true);
        }

        public bool AddElement(BuffNames guid, Origin origin)
        {
            return this.AddBuff(guid, 0x7fffffff, float.MaxValue, false, MoodAxis.None, origin, true);
        }

        /// <summary>
        /// Rejects Undefined, a required product that is not installed, or a required trait the Sim
        /// lacks. ProductVersion.Undefined and TraitNames.Unknown mean there is no requirement.
        /// </summary>
        public bool AddElement(BuffNames guid, Origin origin, ProductVersion requiredSku, TraitNames requiredTrait)
        {
            if (guid == BuffNames.Undefined)
            {
                return false;
            }
            if ((requiredSku != ProductVersion.Undefined) && !GameUtils.IsInstalled(requiredSku))
            {
                return false;
            }
            if ((requiredTrait != TraitNames.Unknown) && !this.mActor.TraitManager.HasElement(requiredTrait))
            {
                return false;
            }
            return this.AddBuff(guid, 0x7fffffff, float.MaxValue, false, MoodAxis.None, origin, true);
        }

        /// <summary>
        /// Counted add that keeps the data's mood value, as a source that is not inventory.
        /// </summary>
        public bool AddElement(BuffNames guid, Origin origin, ulong id)
        {
            return this.AddElement(guid, 0x7fffffff, origin, id, false);
        }

        /// <summary>
        /// Paused variants set mTimeoutPaused, so UpdateBuffs leaves the buff's timeout alone until
        /// it is unpaused.
        /// </summary>
        public bool AddElementPaused(BuffNames buffName, Origin origin)
        {
            return this.AddBuff(buffName, 0x7fffffff, float.MaxValue, true, MoodAxis.None, origin, true);
        }

        public bool AddElementPaused(BuffNames buffName, Origin origin, float timeout)
        {
            return this.AddBuff(buffName, 0x7fffffff, timeout, true, MoodAxis.None, origin, true);
        }

        public bool AddElementPaused(BuffNames buffName, Origin origin, ulong id)
        {
            return this.AddElementPaused(buffName, origin, id, false);
        }

        public bool AddElementPaused(BuffNames buffName, Origin origin, ulong id, bool inventory)
        {
            return this.AddElementPaused(buffName, 0x7fffffff, origin, id, inventory);
        }

        /// <summary>
        /// Paused add tied to a source id. When the prototype never times out (count -1), it is
        /// routed to the unpaused counted add instead. Paused sources are stored with mood 0, so
        /// they never raise the strongest mood. When the count entry is new, any active instance is
        /// removed first (its counts are kept) so that the paused add activates a new instance
        /// instead of re-adding. InvalidObjectGuid skips counting entirely.
        /// </summary>
        public bool AddElementPaused(BuffNames buffName, int moodValue, Origin origin, ulong id, bool inventory)
        {
            BuffInstance instance;
            sDictionary.TryGetValue((ulong)buffName, out instance);
            if (instance == null)
            {
                return false;
            }
            if (instance.mTimeoutCount == -1f)
            {
                return this.AddElement(buffName, moodValue, origin, id, inventory);
            }
            if (id != ObjectGuid.InvalidObjectGuid.Value)
            {
                if (this.mBuffCountList.ContainsKey(buffName))
                {
                    if (!this.mBuffCountList[buffName].Contains(id, inventory))
                    {
                        this.mBuffCountList[buffName].AddPaused(new BuffSourceInfo(id, 0, origin, inventory, instance.TimeoutCount));
                    }
                }
                else
                {
                    this.RemoveElement((ulong)buffName, false);
                    this.mBuffCountList.Add(buffName, new BuffSourcesList());
                    if (!this.mBuffCountList[buffName].Contains(id, inventory))
                    {
                        this.mBuffCountList[buffName].AddPaused(new BuffSourceInfo(id, 0, origin, inventory, instance.TimeoutCount));
                    }
                }
            }
            return this.AddBuff(buffName, moodValue, float.MaxValue, true, MoodAxis.None, origin, true);
        }

        /// <summary>
        /// Passes considerDelayTimer false, so the buff activates at once even when its data has a
        /// delay.
        /// </summary>
        public bool AddElementIgnoreDelay(BuffNames buffName, int moodValue, Origin origin)
        {
            return this.AddBuff(buffName, moodValue, float.MaxValue, false, MoodAxis.None, origin, false);
        }

        public bool AddElementIgnoreDelay(BuffNames buffName, int moodValue, float timeout, Origin origin)
        {
            return this.AddBuff(buffName, moodValue, timeout, false, MoodAxis.None, origin, false);
        }

        public bool AddElement(BuffNames buffName, int moodValue, Origin origin)
        {
            return this.AddBuff(buffName, moodValue, float.MaxValue, false, MoodAxis.None, origin, true);
        }

        /// <summary>
        /// Unpaused add tied to a source id. A new source goes into the unpaused list with its mood
        /// and the prototype's timeout. A source that is already listed has its time left reset to
        /// the prototype's timeout, which renews it. The buff itself is then added or re-added with
        /// the given mood.
        /// </summary>
        public bool AddElement(BuffNames buffName, int moodValue, Origin origin, ulong id, bool inventory)
        {
            BuffInstance instance;
            sDictionary.TryGetValue((ulong)buffName, out instance);
            if (instance == null)
            {
                return false;
            }
            if (id != ObjectGuid.InvalidObjectGuid.Value)
            {
                if (this.mBuffCountList.ContainsKey(buffName))
                {
                    if (!this.mBuffCountList[buffName].Contains(id, inventory))
                    {
                        this.mBuffCountList[buffName].AddOther(new BuffSourceInfo(id, moodValue, origin, inventory, instance.TimeoutCount));
                    }
                    else
                    {
                        this.mBuffCountList[buffName].FindSource(id, inventory).Timeleft = instance.mTimeoutCount;
                    }
                }
                else
                {
                    this.mBuffCountList.Add(buffName, new BuffSourcesList());
                    if (!this.mBuffCountList[buffName].Contains(id, inventory))
                    {
                        this.mBuffCountList[buffName].AddOther(new BuffSourceInfo(id, moodValue, origin, inventory, instance.TimeoutCount));
                    }
                }
            }
            return this.AddBuff(buffName, moodValue, float.MaxValue, false, MoodAxis.None, origin, true);
        }

        public bool AddElement(BuffNames buffName, int moodValue, Origin origin, ulong id)
        {
            return this.AddElement(buffName, moodValue, origin, id, false);
        }

        /// <summary>
        /// The axis given replaces the data's axis on the clone; trait overrides still apply
        /// afterwards for negative effects.
        /// </summary>
        public bool AddElement(BuffNames buffName, MoodAxis axisEffected, Origin origin)
        {
            return this.AddBuff(buffName, 0x7fffffff, float.MaxValue, false, axisEffected, origin, true);
        }

        public bool AddElement(BuffNames buffName, float timeoutLength, MoodAxis axisEffected, Origin origin)
        {
            return this.AddBuff(buffName, 0x7fffffff, timeoutLength, false, axisEffected, origin, true);
        }

        public bool AddElement(ulong guid, int moodValue, Origin origin)
        {
            return this.AddBuff((BuffNames)guid, moodValue, float.MaxValue, false, MoodAxis.None, origin, true);
        }

        /// <summary>
        /// The given length replaces the data timeout on the clone; passing float.MaxValue keeps
        /// the data timeout.
        /// </summary>
        public bool AddElement(BuffNames buffName, float timeoutLength, Origin origin)
        {
            return this.AddBuff(buffName, 0x7fffffff, timeoutLength, false, MoodAxis.None, origin, true);
        }

        public bool AddElement(ulong guid, float timeoutLength, Origin origin)
        {
            return this.AddBuff((BuffNames)guid, 0x7fffffff, timeoutLength, false, MoodAxis.None, origin, true);
        }

        public bool AddElement(BuffNames buffName, int moodValue, float timeoutLength, Origin origin)
        {
            return this.AddBuff(buffName, moodValue, timeoutLength, false, MoodAxis.None, origin, true);
        }

        public bool AddElement(ulong guid, int moodValue, float timeoutLength, Origin origin)
        {
            return this.AddBuff((BuffNames)guid, moodValue, timeoutLength, false, MoodAxis.None, origin, true);
        }

        /// <summary>
        /// Called when a delay timer fires; considerDelayTimer is false so the buff is not queued a
        /// second time.
        /// </summary>
        private bool AddDelayedElement(BuffNames guid, int moodValue, float timeoutLength, bool timeoutPaused, MoodAxis axisEffected, Origin origin)
        {
            return this.AddBuff(guid, moodValue, timeoutLength, timeoutPaused, axisEffected, origin, false);
        }

        /// <summary>
        /// Re-adds a counted buff using the origin of its strongest source; false when the buff has
        /// no count entry.
        /// </summary>
        public bool AddElementFromList(BuffNames buffName)
        {
            return (this.mBuffCountList.ContainsKey(buffName) && this.AddElement(buffName, this.mBuffCountList[buffName].SourceOrigin));
        }

        public bool AddTransformationElement(BuffNames buffName, Origin origin)
        {
            return this.AddTransformationElement(buffName, origin, null);
        }

        /// <summary>
        /// The ready callback is set on the prototype instance in sDictionary only for the duration
        /// of the add and then cleared, so later adds from the same prototype do not see it.
        /// Transformation buffs are always added paused, with default mood and timeout.
        /// </summary>
        public bool AddTransformationElement(BuffNames buffName, Origin origin, CASUtils.SwapReadyCallback readyDelegate)
        {
            BuffInstance instance;
            sDictionary.TryGetValue((ulong)buffName, out instance);
            if (instance == null)
            {
                return false;
            }
            BuffTransformation.BuffTransformationInstance instance2 = instance as BuffTransformation.BuffTransformationInstance;
            if (instance2 == null)
            {
                return false;
            }
            instance2.SetOutfitReadyCallback(readyDelegate);
            bool flag = this.AddBuff(instance, buffName, 0x7fffffff, float.MaxValue, true, MoodAxis.None, origin, true, false);
            instance2.SetOutfitReadyCallback(null);
            return flag;
        }

        /// <summary>
        /// Resolves the prototype from sDictionary; an unknown guid fails before any check runs.
        /// </summary>
        private bool AddBuff(BuffNames guid, int moodValue, float timeoutLength, bool timeoutPaused, MoodAxis axisEffected, Origin origin, bool considerDelayTimer)
        {
            BuffInstance instance;
            sDictionary.TryGetValue((ulong)guid, out instance);
            if (instance == null)
            {
                return false;
            }
            return this.AddBuff(instance, guid, moodValue, timeoutLength, timeoutPaused, axisEffected, origin, considerDelayTimer, false);
        }

        /// <summary>
        /// Re-adds a stored instance as it is: no clone, no eligibility, blocking or delay checks,
        /// and OnAddition receives true for travelReaddition. It repeats the mood, social and
        /// auto-solve steps of the main path, but does not look at the current interaction before
        /// queuing a solve.
        /// </summary>
        private bool AddBuff(BuffInstance bi)
        {
            if (!GameUtils.IsInstalled(bi.mBuff.Version))
            {
                return false;
            }
            if (bi != null)
            {
                bi.mBuff.OnAddition(this, bi, true);
                bi.mStartTime = SimClock.CurrentTicks;
                if ((this.Actor != null) && (this.Actor.IdleManager != null))
                {
                    this.Actor.IdleManager.NotifyBuffAdded(bi.mBuff);
                }
                base.mValues.Add(bi.BuffGuid, bi);
                // Negative effects move to the Angry axis for HotHeaded Sims and to Stressed for
                // Neurotic Sims. Neurotic is checked second, so a Sim with both traits ends on
                // Stressed.
                if (this.mActor.TraitManager.HasElement(TraitNames.HotHeaded) && (bi.mEffectValue < 0))
                {
                    bi.mAxisEffected = MoodAxis.Angry;
                }
                if (this.mActor.TraitManager.HasElement(TraitNames.Neurotic) && (bi.mEffectValue < 0))
                {
                    bi.mAxisEffected = MoodAxis.Stressed;
                }
                // The value returned by AddEffect is stored as the adjusted value, which HasDebuff
                // and the other debuff queries read instead of mEffectValue.
                bi.mAdjustedEffectValue = this.mActor.MoodManager.AddEffect(bi.mAxisEffected, bi.mEffectValue);
                foreach (SocialManager.SocialEffectiveness effectiveness in bi.mBuff.IncreasedEffectivenessList)
                {
                    this.mActor.SocialComponent.AddIncreasedEffectiveness(effectiveness);
                }
                foreach (SocialManager.SocialEffectiveness effectiveness2 in bi.mBuff.ReducedEffectivenessList)
                {
                    this.mActor.SocialComponent.AddReducedEffectiveness(effectiveness2);
                }
                CommodityKind solveCommodity = bi.mBuff.SolveCommodity;
                // Only the first active buff with a given solve commodity makes a record. If the
                // queue already holds an interaction satisfying the commodity, the record stores
                // id 0. Otherwise autonomy is asked for one, which is queued and its id recorded.
                if (((solveCommodity != CommodityKind.None) && bi.mBuff.AttemptAutoSolve) && !this.mAutosolvableBuffs.ContainsKey(bi.mBuff.SolveCommodity))
                {
                    InteractionInstance instance2 = this.mActor.InteractionQueue.GetInteractionSatisfying(solveCommodity);
                    InteractionInstance instance3 = null;
                    if (instance2 == null)
                    {
                        instance2 = this.CreateInteractionForAutoSolveBuff(solveCommodity, bi.mBuff.IsExtreme);
                        if ((instance2 != null) && this.AddBuffSolveInteraction(instance2, bi))
                        {
                            instance3 = instance2;
                        }
                    }
                    // The record is added even when no interaction was found, so later buffs with
                    // the same commodity do not retry while it exists.
                    AutoSolveRecord record = new AutoSolveRecord(instance3);
                    this.mAutosolvableBuffs.Add(bi.mBuff.SolveCommodity, record);
                }
                if (!bi.mBuff.PermaMoodlet)
                {
                    this.mRecentBuff = bi;
                }
                if (this.mBuffsChanged != null)
                {
                    this.mBuffsChanged();
                }
                if (this.mActor != null)
                {
                    this.mActor.UpdateSacsParametersForTraitOrBuff(typeof(BuffNames), bi.BuffGuid, YesOrNo.yes);
                }
                return true;

            }
            return false;
        }

        /// <summary>
        /// Main add path. In order, it checks that the product is installed, that species and age
        /// are available, that IsEP11Bot Sims hold a needed trait, that the Sim is not dead unless
        /// a ghost, the buff's own ShouldAdd, and that no active buff blocks it. It then clones the
        /// prototype and applies the overrides. An already active buff goes to OnReAddition, a buff
        /// with a positive delay is queued, and any other buff is activated.
        /// </summary>
        private bool AddBuff(BuffInstance newBuff, BuffNames guid, int moodValue, float timeoutLength, bool timeoutPaused, MoodAxis axisEffected, Origin origin, bool considerDelayTimer, bool travelReaddition)
        {
            if (newBuff == null)
            {
                return false;
            }
            if (!GameUtils.IsInstalled(newBuff.mBuff.Version))
            {
                return false;
            }
            if ((this.Actor.SimDescription.GetCASAGSAvailabilityFlags() & newBuff.mBuff.AvailabilityFlags) == CASAGSAvailabilityFlags.NONE)
            {
                return false;
            }
            // For IsEP11Bot Sims, at least one trait from NeededTraitList must be held, so an
            // empty list rejects the buff.
            if (this.Actor.IsEP11Bot)
            {
                bool flag = false;
                foreach (TraitNames traitName in newBuff.mBuff.NeededTraitList)
                {
                    if (this.Actor.TraitManager.HasElement(traitName))
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    return false;
                }
            }
            // A Sim with any death type gets no buffs unless the description marks it as a ghost.
            if ((this.Actor.SimDescription.DeathStyle != SimDescription.DeathType.None) && !this.Actor.SimDescription.IsGhost)
            {
                return false;
            }
            if (!newBuff.mBuff.ShouldAdd(this, axisEffected, moodValue))
            {
                return false;
            }
            foreach (BuffInstance instance in base.mValues.Values)
            {
                if (instance.mBuff.ShouldBlock(newBuff.mBuff))
                {
                    return false;
                }
            }
            // Adding either fatigue buff first sets its motive to -100, even when the add later
            // ends in re-addition or a delay.
            if (newBuff.mBuffGuid == BuffNames.Fatigued)
            {
                this.Actor.Motives.SetValue(CommodityKind.Fatigue, -100f);
            }
            if (newBuff.mBuffGuid == BuffNames.PetSkillFatigue)
            {
                this.Actor.Motives.SetValue(CommodityKind.PetSkillFatigue, -100f);
            }
            // Prototypes in sDictionary are shared by every Sim, so all changes go to a clone. The
            // sentinels keep the data values: int.MaxValue keeps mEffectValue, float.MaxValue
            // keeps mTimeoutCount, and MoodAxis.None keeps the axis.
            newBuff = newBuff.Clone();
            newBuff.SetTargetSim(this.mActor.SimDescription);
            if (axisEffected != MoodAxis.None)
            {
                newBuff.mAxisEffected = axisEffected;
            }
            if (moodValue != 0x7fffffff)
            {
                newBuff.mEffectValue = moodValue;
            }
            if (timeoutLength != float.MaxValue)
            {
                newBuff.mTimeoutCount = timeoutLength;
            }
            // EffectValueForSim runs last, so it adjusts whichever value the caller or the data
            // supplied.
            newBuff.mEffectValue = newBuff.EffectValueForSim(this.Actor);

            // An already active buff raises kGotBuff and is offered to OnReAddition; a true result
            // ends the add. When it returns false, delay timers are ignored and the activation
            // branch below runs.
            BuffInstance element = this.GetElement(guid);
            if (element != null)
            {
                EventTracker.SendEvent(new HasGuidEvent<BuffNames>(EventTypeId.kGotBuff, this.Actor, newBuff));
                if (newBuff.mBuff.OnReAddition(this, element, newBuff, guid, origin, timeoutPaused))
                {
                    return true;
                }
                considerDelayTimer = false;
            }
            // A positive delay queues a BuffTimer with the caller's original arguments, not the
            // clone's. The add fails if a timer for this guid is already queued.
            if (considerDelayTimer && (newBuff.mBuff.GetDelayTimer(this, newBuff, origin) > 0f))
            {
                foreach (BuffTimer timer in this.mDelayedBuffs)
                {
                    if (timer.Buff == guid)
                    {
                        return false;
                    }
                }
                this.mDelayedBuffs.Add(new BuffTimer(guid, newBuff.mBuff.GetDelayTimer(this, newBuff, origin), moodValue, timeoutLength, timeoutPaused, axisEffected, origin));
            }
            else
            {
                // Activation runs in this order: event, origin, OnAddition, start time, idle
                // notice, pause flag, insertion into mValues, and OnPostAddition, all before the
                // trait overrides and mood effects below.
                EventTracker.SendEvent(new HasGuidEvent<BuffNames>(EventTypeId.kGotBuff, this.Actor, newBuff));
                newBuff.mBuffOrigin = origin;
                newBuff.mBuff.OnAddition(this, newBuff, travelReaddition);
                newBuff.mStartTime = SimClock.CurrentTicks;
                if ((this.Actor != null) && (this.Actor.IdleManager != null))
                {
                    this.Actor.IdleManager.NotifyBuffAdded(newBuff.mBuff);
                }
                newBuff.mTimeoutPaused = timeoutPaused;
                base.mValues.Add((ulong)guid, newBuff);
                newBuff.mBuff.OnPostAddition(this, newBuff);
                if (this.mActor.TraitManager.HasElement(TraitNames.HotHeaded) && (newBuff.mEffectValue < 0))
                {
                    newBuff.mAxisEffected = MoodAxis.Angry;
                }
                if (this.mActor.TraitManager.HasElement(TraitNames.Neurotic) && (newBuff.mEffectValue < 0))
                {
                    newBuff.mAxisEffected = MoodAxis.Stressed;
                }
                newBuff.mAdjustedEffectValue = this.mActor.MoodManager.AddEffect(newBuff.mAxisEffected, newBuff.mEffectValue);
                foreach (SocialManager.SocialEffectiveness effectiveness in newBuff.mBuff.IncreasedEffectivenessList)
                {
                    this.mActor.SocialComponent.AddIncreasedEffectiveness(effectiveness);
                }
                foreach (SocialManager.SocialEffectiveness effectiveness2 in newBuff.mBuff.ReducedEffectivenessList)
                {
                    this.mActor.SocialComponent.AddReducedEffectiveness(effectiveness2);
                }
                CommodityKind solveCommodity = newBuff.mBuff.SolveCommodity;
                if (((solveCommodity != CommodityKind.None) && newBuff.mBuff.AttemptAutoSolve) && !this.mAutosolvableBuffs.ContainsKey(newBuff.mBuff.SolveCommodity))
                {

                    // Auto-solve is skipped while the current interaction satisfies Hunger, Energy
                    // or Bladder. No record is made then, so a later buff with the same commodity
                    // can try again.
                    bool flag2 = false;
                    if (this.mActor.CurrentInteraction != null)
                    {
                        if (this.mActor.CurrentInteraction.SatisfiesCommodity(CommodityKind.Hunger))
                        {
                            flag2 = true;
                        }
                        else if (this.mActor.CurrentInteraction.SatisfiesCommodity(CommodityKind.Energy))
                        {
                            flag2 = true;
                        }
                        else if (this.mActor.CurrentInteraction.SatisfiesCommodity(CommodityKind.Bladder))
                        {
                            flag2 = true;
                        }
                    }
                 
                    if (!flag2)
                    {
                     
                        InteractionInstance instance4 = this.mActor.InteractionQueue.GetInteractionSatisfying(solveCommodity);
                        InteractionInstance instance5 = null;
                        if (instance4 == null)
                        {
                            instance4 = this.CreateInteractionForAutoSolveBuff(solveCommodity, newBuff.mBuff.IsExtreme);
                            if ((instance4 != null) && this.AddBuffSolveInteraction(instance4, newBuff))
                            {
                                instance5 = instance4;
                            }
                        }
                        AutoSolveRecord record2 = new AutoSolveRecord(instance5);
                      
                        this.mAutosolvableBuffs.Add(newBuff.mBuff.SolveCommodity, record2);
                    }
                }
                if (!newBuff.mBuff.PermaMoodlet)
                {
                    this.mRecentBuff = newBuff;
                }
                if (this.mBuffsChanged != null)
                {
                    this.mBuffsChanged();
                }
                if (this.mActor != null)
                {
                    this.mActor.UpdateSacsParametersForTraitOrBuff(typeof(BuffNames), (ulong)guid, YesOrNo.yes);
                }
                return true;
            }
            // Reached after queuing a delay timer, so a delayed add reports success.
            return true;
        }

        /// <summary>
        /// Removal by guid through the base entry point also clears the buff's source counts.
        /// </summary>
        public override void RemoveElement(ulong guid)
        {
            this.RemoveElement(guid, true);
        }

        // How many buffs the Sim has now. Buffs still waiting on a delay timer are not counted.
        public int Count
        {
            get { return base.mValues.Count; }
        }

        // Removes every buff, one at a time through RemoveElement, so each gets its removal
        // handling (moods, effects, reference counts) as it would when removed alone.
        public void RemoveAllElements()
        {
            this.mDelayedBuffs.Clear();
            List<ulong> guids = new List<ulong>(base.mValues.Keys);
            foreach (ulong guid in guids)
            {
                this.RemoveElement(guid, true);
            }
        }

        // The same as RemoveAllElements.
        public void ClearElements()
        {
            this.RemoveAllElements();
        }

        /// <summary>
        /// When the guid waits in the delay queue, only the first matching timer is removed and any
        /// active instance is left as it is. Otherwise the base removal runs. Passing
        /// clearRefCounts false keeps the source counts that the re-add paths rely on.
        /// </summary>
        public void RemoveElement(ulong guid, bool clearRefCounts)
        {
            if (clearRefCounts && this.mBuffCountList.ContainsKey((BuffNames)guid))
            {
                this.mBuffCountList.Remove((BuffNames)guid);
            }
            if (this.mDelayedBuffs != null)
            {
                BuffTimer obj2 = null;
                foreach (BuffTimer timer2 in this.mDelayedBuffs)
                {
                    if ((ulong)timer2.Buff == guid)
                    {
                        obj2 = timer2;
                        break;
                    }
                }
                if (obj2 != null)
                {
                    this.mDelayedBuffs.Remove(obj2);
                    return;
                }
            }
            base.RemoveElement(guid);
        }

        /// <summary>
        /// Looks at the static prototype, not at the Sim's buffs: true only for a known guid other
        /// than Undefined whose data is a perma moodlet.
        /// </summary>
        public bool IsPermaMoodlet(BuffNames name)
        {
            if (name == BuffNames.Undefined)
            {
                return false;
            }
            BuffInstance instance = null;
            return ((sDictionary.TryGetValue((ulong)name, out instance) && instance.mBuff.PermaMoodlet) && instance.mBuff.PermaMoodlet);
        }

        /// <summary>
        /// Decided by the prototype's Buff type alone, whether or not the Sim has the buff.
        /// </summary>
        public static bool IsTransformationBuff(BuffNames name)
        {
            if (name != BuffNames.Undefined)
            {
                BuffInstance instance;
                if (sDictionary.TryGetValue((ulong)name, out instance))
                {
                    BuffTransformation transformation = instance.mBuff as BuffTransformation;
                    if (transformation != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Undoes a removed instance's effects. The mood and social effects, idle notice,
        /// auto-solve cleanup and parameter update run only while the actor exists and has not been
        /// destroyed; OnRemoval and the change callback run regardless. Any exception is caught and
        /// dropped, so none reaches the caller.
        /// </summary>
        protected override void OnRemoved(BuffInstance removeMe)
        {
            try
            {
                Buff mBuff = removeMe.mBuff;
                if (mBuff != null)
                {
                    bool flag = (this.mActor != null) && !this.mActor.HasBeenDestroyed;
                    if (flag)
                    {
                        // Removes the stored axis and effect value, so ChangeMoodValue must keep
                        // these equal to what was last added to the mood manager.
                        this.mActor.MoodManager.RemoveEffect(removeMe.mAxisEffected, removeMe.mEffectValue);
                        if (mBuff.IncreasedEffectivenessList != null)
                        {
                            foreach (SocialManager.SocialEffectiveness effectiveness in mBuff.IncreasedEffectivenessList)
                            {
                                this.mActor.SocialComponent.RemoveIncreasedEffectiveness(effectiveness);
                            }
                        }
                        if (mBuff.ReducedEffectivenessList != null)
                        {
                            foreach (SocialManager.SocialEffectiveness effectiveness2 in mBuff.ReducedEffectivenessList)
                            {
                                this.mActor.SocialComponent.RemoveReducedEffectiveness(effectiveness2);
                            }
                        }
                    }
                    mBuff.OnRemoval(this, removeMe);
                    if (flag)
                    {
                        if (this.Actor.IdleManager != null)
                        {
                            this.Actor.IdleManager.NotifyBuffRemoved(mBuff);
                        }
                        AutoSolveRecord record;
                        // The record is dropped and its interaction aborted only when
                        // HasDebuffOfSolveCommodity finds no active buff of that commodity with an
                        // adjusted value of zero or below.
                        if (!this.HasDebuffOfSolveCommodity(mBuff.SolveCommodity) && this.mAutosolvableBuffs.TryGetValue(mBuff.SolveCommodity, out record))
                        {
                            this.mAutosolvableBuffs.Remove(mBuff.SolveCommodity);
                            record.Abort(this.Actor);
                        }
                        this.mActor.UpdateSacsParametersForTraitOrBuff(typeof(BuffNames), (ulong)mBuff.BuffGuid, YesOrNo.no);
                    }
                }
                if (this.mBuffsChanged != null)
                {
                    this.mBuffsChanged();
                }
            }
            catch (Exception)
            {
            }
        }

        public void ChangeMoodValue(BuffNames guid, int moodValue)
        {
            BuffInstance element = this.GetElement(guid);
            if (element != null)
            {
                this.ChangeMoodValue(element, moodValue);
            }
        }

        /// <summary>
        /// Replaces the mood contribution on the same axis by removing the old value and adding the
        /// new one; an equal value does nothing and raises no callback. For example, going from 10
        /// to -5 removes 10, adds -5 and stores the adjusted result AddEffect returns.
        /// </summary>
        public void ChangeMoodValue(BuffInstance buff, int moodValue)
        {
            if (buff.mEffectValue != moodValue)
            {
                this.mActor.MoodManager.RemoveEffect(buff.mAxisEffected, buff.mEffectValue);
                buff.mEffectValue = moodValue;
                buff.mAdjustedEffectValue = this.mActor.MoodManager.AddEffect(buff.mAxisEffected, buff.mEffectValue);
                if (this.mBuffsChanged != null)
                {
                    this.mBuffsChanged();
                }
            }
        }

        /// <summary>
        /// Uses the adjusted value, so a buff counts only when the mood manager left its effect
        /// negative.
        /// </summary>
        public bool HasDebuff()
        {
            if (this.Count <= 0)
            {
                return false;
            }
            foreach (BuffInstance instance in this.List)
            {
                if (instance.mAdjustedEffectValue < 0)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasDebuffOfAxis(MoodAxis axis)
        {
            if (this.Count <= 0)
            {
                return false;
            }
            foreach (BuffInstance instance in this.List)
            {
                if ((instance.mAxisEffected == axis) && (instance.mAdjustedEffectValue < 0))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// First match in list order, whatever its sign; null when no active buff has that
        /// commodity.
        /// </summary>
        public BuffInstance GetBuffOfSolveCommodity(CommodityKind c)
        {
            foreach (BuffInstance instance in this.List)
            {
                if (instance.mBuff.SolveCommodity == c)
                {
                    return instance;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike HasDebuff, an adjusted value of exactly zero also counts here.
        /// </summary>
        public bool HasDebuffOfSolveCommodity(CommodityKind c)
        {
            if (this.Count <= 0)
            {
                return false;
            }
            foreach (BuffInstance instance in this.List)
            {
                if ((instance.mBuff.SolveCommodity == c) && (instance.mAdjustedEffectValue <= 0))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks uniformly among the negative buffs on the axis; Undefined when there are none.
        /// </summary>
        public BuffNames RandomDebuffOfAxis(MoodAxis axis)
        {
            List<BuffNames> list = new List<BuffNames>();
            if (this.Count > 0)
            {
                foreach (BuffInstance instance in this.List)
                {
                    if ((instance.mAxisEffected == axis) && (instance.mAdjustedEffectValue < 0))
                    {
                        list.Add(instance.mBuffGuid);
                    }
                }
            }
            if (list.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList<BuffNames>(list);
            }
            return BuffNames.Undefined;
        }

        /// <summary>
        /// The pause flag only stops UpdateBuffs counting down; delayed timers and source times
        /// still advance.
        /// </summary>
        public void PauseAllBuffs()
        {
            foreach (BuffInstance instance in this.List)
            {
                instance.mTimeoutPaused = true;
            }
        }

        public void UnpauseAllBuffs()
        {
            foreach (BuffInstance instance in this.List)
            {
                instance.mTimeoutPaused = false;
            }
        }

        public IEnumerable<BuffInstance> Buffs
        {
            get { return this.List; }
        }

        /// <summary>
        /// Skips perma moodlets unless their effect is negative; null when nothing qualifies.
        /// </summary>
        public BuffInstance GetRandomBuff()
        {
            List<BuffInstance> list = new List<BuffInstance>();
            foreach (BuffInstance instance in this.List)
            {
                if (!instance.PermaMoodlet || (instance.mEffectValue < 0))
                {
                    list.Add(instance);
                }
            }
            if (list.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList<BuffInstance>(list);
            }
            return null;
        }

        /// <summary>
        /// Non-perma buffs whose data category and UI polarity both match; null when none do.
        /// </summary>
        public BuffInstance GetRandomBuffOfGivenCategoryAndPolarity(BuffCategory category, BuffPolarity polarity)
        {
            List<BuffInstance> list = new List<BuffInstance>();
            foreach (BuffInstance instance in this.Buffs)
            {
                if ((((!instance.PermaMoodlet && (instance.mBuff.BuffCategory == category)) && (instance.UIBuffPolarity == polarity)) && !instance.PermaMoodlet) && ((instance.mBuff.BuffCategory == category) && (instance.UIBuffPolarity == polarity)))
                {
                    list.Add(instance);
                }
            }
            if (list.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList<BuffInstance>(list);
            }
            return null;
        }

        public void PauseBuff(BuffNames buffName)
        {
            this.TogglePause(buffName, true);
        }

        public void PauseBuff(ulong buffGuid)
        {
            this.TogglePause((BuffNames)buffGuid, true);
        }

        public void UnpauseBuff(BuffNames buffName)
        {
            this.TogglePause(buffName, false);
        }

        public void UnpauseBuff(ulong buffGuid)
        {
            this.TogglePause((BuffNames)buffGuid, false);
        }

        public void UnpauseBuff(BuffNames buffName, ulong id)
        {
            this.UnpauseBuff(buffName, id, false);
        }

        public void UnpauseBuff(ulong buffGuid, ulong id)
        {
            this.UnpauseBuff((BuffNames)buffGuid, id, false);
        }

        /// <summary>
        /// Drops one source of a counted buff. With none left, the buff is unpaused and its entry
        /// removed. Otherwise the buff is removed and re-added, paused while any paused source
        /// remains and unpaused otherwise, using the strongest remaining source's origin. The
        /// unpaused re-add goes through AddElement, so the buff's delay timer applies. Without an
        /// entry this is a plain unpause.
        /// </summary>
        public void UnpauseBuff(BuffNames buffName, ulong id, bool inventory)
        {
            if (this.mBuffCountList.ContainsKey(buffName))
            {
                this.mBuffCountList[buffName].Remove(id, inventory);
                if (this.mBuffCountList[buffName].Count == 0)
                {
                    this.TogglePause(buffName, false);
                    this.mBuffCountList.Remove(buffName);
                }
                else
                {
                    this.RemoveElement((ulong)buffName, false);
                    if (this.mBuffCountList[buffName].CountPaused > 0)
                    {
                        this.AddElementPaused(buffName, this.mBuffCountList[buffName].SourceOrigin);
                    }
                    else
                    {
                        this.AddElement(buffName, this.mBuffCountList[buffName].SourceOrigin);
                    }
                }
            }
            else
            {
                this.TogglePause(buffName, false);
            }
        }

        /// <summary>
        /// Has no effect on a buff that is not active, including one still in the delay queue.
        /// </summary>
        private void TogglePause(BuffNames guid, bool val)
        {
            BuffInstance element = this.GetElement(guid);
            if (element != null)
            {
                element.mTimeoutPaused = val;
            }
        }

        /// <summary>
        /// Advances time by simMinutesPassed. It works on a copy of the delay queue so fired timers
        /// can be removed, and activates each fired buff. Then every count entry ages its sources,
        /// and each active buff that has a timeout and is not paused counts down. Expired buffs are
        /// collected and removed after the loop, because removal changes the list being iterated.
        /// </summary>
        public void UpdateBuffs(float simMinutesPassed)
        {
            List<BuffTimer> list = new List<BuffTimer>(this.mDelayedBuffs);
            foreach (BuffTimer timer in list)
            {
                timer.TimeRemaining -= simMinutesPassed;
                if (timer.TimeRemaining <= 0f)
                {
                    this.AddDelayedElement(timer.Buff, timer.MoodValue, timer.TimeoutLength, timer.TimeoutPaused, timer.AxisEffected, timer.Origin);
                    this.mDelayedBuffs.Remove(timer);
                }
            }
            foreach (BuffSourcesList list2 in this.mBuffCountList.Values)
            {
                list2.TimeoutSources(simMinutesPassed);
            }
            List<BuffInstance> list3 = null;
            foreach (BuffInstance instance in this.List)
            {
                if ((instance.mTimeoutCount != -1f) && !instance.mTimeoutPaused)
                {
                    // A counted buff takes the longest remaining source time instead of counting
                    // down. For example, sources with 30 and 50 minutes and 10 minutes passing
                    // leave 20 and 40, so the buff shows 40. When all timed sources have expired,
                    // MaxTimeout is float.MinValue and the buff expires this tick.
                    if (this.mBuffCountList.ContainsKey((BuffNames)instance.BuffGuid))
                    {
                        instance.mTimeoutCount = this.mBuffCountList[(BuffNames)instance.BuffGuid].MaxTimeout;
                    }
                    else
                    {
                        instance.mTimeoutCount -= simMinutesPassed;
                    }
                    instance.OnTimeOutUpdated();
                    if (instance.mTimeoutCount < 0f)
                    {
                        if (list3 == null)
                        {
                            list3 = new List<BuffInstance>();
                        }
                        list3.Add(instance);
                    }
                    else
                    {
                        AutoSolveRecord record;
                        // Happens once per instance, when the remaining time first falls to the
                        // solve time; for example, a solve time of 60 with the count going from 65
                        // to 55. A solve time of float.MinValue never triggers this, because the
                        // count here is never below 0.
                        if (!instance.mbHasAttemptedPrioritize && (instance.mTimeoutCount <= instance.mBuff.SolveTime))
                        {
                            instance.mbHasAttemptedPrioritize = true;
                            if (this.mAutosolvableBuffs.TryGetValue(instance.mBuff.SolveCommodity, out record))
                            {
                                record.AttemptToPrioritize(this.mActor, instance.mBuff.SolveCommodity);
                            }
                        }
                    }
                }
                // Extreme perma moodlets get the same single prioritize attempt, whatever their
                // timeout.
                if (((!instance.mbHasAttemptedPrioritize && instance.mBuff.IsExtreme) && instance.PermaMoodlet))
                {
                    AutoSolveRecord record2;
                    instance.mbHasAttemptedPrioritize = true;
                    if (this.mAutosolvableBuffs.TryGetValue(instance.mBuff.SolveCommodity, out record2))
                    {
                        record2.AttemptToPrioritize(this.mActor, instance.mBuff.SolveCommodity);
                    }
                }
            }
            if (list3 != null)
            {
                int count = list3.Count;
                for (int i = 0; i < count; i++)
                {
                    BuffInstance instance2 = list3[i];
                    // OnTimeout runs before removal, and the removal keeps the source counts.
                    instance2.mBuff.OnTimeout(this, instance2, Buff.OnTimeoutReasons.kBuffTimedOut);
                    this.RemoveElement((ulong)instance2.Guid, false);
                }
            }
        }

        /// <summary>
        /// Before removing the buff, it sets to maximum every motive whose tuning triggers add this
        /// buff or list it for removal. The scan follows CommodityLists.AllMotives, skips None and
        /// Time, and stops at MoodAngry. The final removal also clears the buff's source counts.
        /// </summary>
        public void ForceRemoveBuff(BuffNames guid)
        {
            BuffInstance buffInstance = GetElement(guid);
            if (buffInstance != null)
            {
                Buff buff = buffInstance.mBuff;
                foreach (CommodityKind kind in CommodityLists.AllMotives)
                {
                    if (kind == CommodityKind.MoodAngry)
                    {
                        break;
                    }
                    switch (kind)
                    {
                        case CommodityKind.None:
                        case CommodityKind.Time:

                            continue;
                    }
                    MotiveTuning motiveTuning = Actor.GetMotiveTuning(kind);
                    if (motiveTuning != null)
                    {
                        foreach (MotiveTuning.MotiveBuffTrigger motiveBuffTrigger in motiveTuning.BuffTriggers)
                        {
                            if (motiveBuffTrigger.mAddBuff == buff.BuffGuid || motiveBuffTrigger.mRemoveBuff.Contains(buff.BuffGuid))
                            {
                                Actor.Motives.SetMax(kind);
                            }
                        }
                    }
                }
                RemoveElement(buff.BuffGuid);
            }
        }

        /// <summary>
        /// Adds the buff normally, then, if it became active, sets each motive whose trigger adds
        /// it to the middle of the trigger range. For example, a range from -50 to -80 gives -65. A
        /// delayed or rejected add leaves nothing active, so no motive changes. The return at
        /// MoodAngry ends the whole method.
        /// </summary>
        public void ForceAddBuff(BuffNames guid, Origin origin)
        {
            AddElement(guid, origin);
            BuffInstance buffInstance = GetElement(guid);
            if (buffInstance != null)
            {
                Buff buff = buffInstance.mBuff;
                foreach (CommodityKind kind in CommodityLists.AllMotives)
                {
                    switch (kind)
                    {
                        case CommodityKind.None:
                        case CommodityKind.Time:

                            continue;
                    }
                    if (kind == CommodityKind.MoodAngry)
                    {
                        return;
                    }
                    MotiveTuning motiveTuning = Actor.GetMotiveTuning(kind);
                    if (motiveTuning != null)
                    {
                        foreach (MotiveTuning.MotiveBuffTrigger motiveBuffTrigger in motiveTuning.BuffTriggers)
                        {
                            if (motiveBuffTrigger.mAddBuff == buff.BuffGuid)
                            {
                                Actor.Motives.SetValue(kind, (motiveBuffTrigger.mTriggerValueStart + motiveBuffTrigger.mTriggerValueEnd) / 2f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks autonomy for the best action for the commodity, but only when auto-solve is enabled
        /// for the Sim, with the extreme flag passed on, and the commodity is not None. The
        /// priority starts at NonCriticalNPCBehavior and then copies the current interaction's
        /// priority when there is one.
        /// </summary>
        private InteractionInstance CreateInteractionForAutoSolveBuff(CommodityKind c, bool isExtreme)
        {
            if (AutonomyRestrictions.IsAutoSolveEnabled(Actor, isExtreme) && (c != CommodityKind.None))
            {
                InteractionInstance interaction = this.mActor.Autonomy.FindBestActionForCommodity(c, AutonomySearchType.DoingNothing);
                if (interaction != null)
                {
                    interaction.SetPriority(InteractionPriorityLevel.NonCriticalNPCBehavior);
                    InteractionInstance currentInteraction = this.mActor.CurrentInteraction;
                    if (currentInteraction != null)
                    {
                        interaction.SetPriority(currentInteraction.GetPriority());
                    }
                    return interaction;
                }
            }
            return null;
        }

        /// <summary>
        /// Queues the interaction with AddNext, passing ShouldPrecede from a SolveComparison built
        /// over the current buff list as the ordering test. Always reports true.
        /// </summary>
        private bool AddBuffSolveInteraction(InteractionInstance instance, BuffInstance solveBuff)
        {
            SolveComparison comparison = new SolveComparison(base.List, solveBuff);
            this.mActor.InteractionQueue.AddNext(instance, comparison.ShouldPrecede);
            return true;
        }

        /// <summary>
        /// Copies only buffs marked Travel onto the description, then removes every buff with full
        /// removal handling. The stored objects are the same instances that LoadBuffsFromTravel
        /// later re-adds.
        /// </summary>
        public void StoreBuffsForTravel(SimDescription simDesc)
        {
            simDesc.TravelBuffs = new List<BuffInstance>();
            foreach (BuffInstance instance in mValues.Values)
            {
                if (instance.mBuff.Travel)
                {
                    simDesc.TravelBuffs.Add(instance);
                }
            }
            this.RemoveAllElements();
        }

        /// <summary>
        /// Re-adds each stored instance through the unchecked AddBuff path, then clears the stored
        /// list; a null list is simply set to null again.
        /// </summary>
        public void LoadBuffsFromTravel(SimDescription simDesc)
        {
            if (simDesc.TravelBuffs != null)
            {
                foreach (BuffInstance instance in simDesc.TravelBuffs)
                {
                    AddBuff(instance);
                }
            }
            simDesc.TravelBuffs = null;
        }

        /// <summary>
        /// Counts sources, paused plus unpaused, not whether the buff is currently active.
        /// </summary>
        public int BuffActiveCount(BuffNames buffName)
        {
            if (this.mBuffCountList.ContainsKey(buffName))
            {
                return this.mBuffCountList[buffName].Count;
            }
            return 0;
        }

        /// <summary>
        /// A new list with unpaused sources first and then paused ones; empty when the buff is not
        /// counted.
        /// </summary>
        public List<BuffSourceInfo> GetBuffSourceList(BuffNames buff)
        {
            if (this.mBuffCountList.ContainsKey(buff))
            {
                return this.mBuffCountList[buff].GetSources();
            }
            return new List<BuffSourceInfo>();
        }

        /// <summary>
        /// Writes a Buffs element holding one Buff child per active buff, with the guid as its
        /// text.
        /// </summary>
        public void DnPExport(CustomXmlWriter writer)
        {
            writer.WriteStartElement("Buffs");
            foreach (BuffInstance instance in this.List)
            {
                writer.WriteElementString("Buff", instance.Guid.ToString());
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Lets outside code raise the change callback after changing buff state directly.
        /// </summary>
        public void OnBuffsChanged()
        {
            if (this.mBuffsChanged != null)
            {
                this.mBuffsChanged();
            }
        }

        public bool HasLuckyBuff()
        {
            return this.HasAnyElement(new BuffNames[] { BuffNames.FeelingLucky, BuffNames.UnicornsBlessing });
        }

        public bool HasUnluckyBuff()
        {
            return this.HasAnyElement(new BuffNames[] { BuffNames.FeelingUnlucky, BuffNames.UnicornsIre });
        }

        /// <summary>
        /// A forced change is never blocked; for any other reason the transformation buff decides.
        /// </summary>
        public bool DisallowClothesChange(Sim.ClothesChangeReason reason, OutfitCategories category)
        {
            if (reason == Sim.ClothesChangeReason.Force)
            {
                return false;
            }
            return this.DisallowClothesChange(category);
        }

        public bool DisallowClothesChange(OutfitCategories category)
        {
            bool flag = false;
            if (this.TransformBuffInst != null)
            {
                flag = this.TransformBuffInst.DisallowClothesChange(category);
            }
            return flag;
        }

        public bool DisallowClothesChange()
        {
            bool flag = false;
            if (this.TransformBuffInst != null)
            {
                flag = this.TransformBuffInst.DisallowClothesChange();
            }
            return flag;
        }

        public bool HasTransformBuff()
        {
            return (this.TransformBuff != null);
        }

        /// <summary>
        /// True when no transformation instance is set; otherwise the instance's own result.
        /// </summary>
        public bool OnReset()
        {
            bool flag = true;
            if (this.mTransformBuffInst != null)
            {
                flag = this.mTransformBuffInst.OnReset();
            }
            return flag;
        }

        /// <summary>
        /// Collects buffs with a negative EffectValue, except that vampires keep TooMuchSun and
        /// HeatingUp, and always adds SickAndTired. Each is then force-removed, with motive resets,
        /// or removed normally. The list is built first because removal changes the buff
        /// collection; ForceRemoveBuff does nothing for a name that is not active.
        /// </summary>
        public void RemoveNegativeBuffs(bool forceRemove)
        {
            List<BuffNames> list = new List<BuffNames>();
            foreach (BuffInstance instance in this.Buffs)
            {
                if (instance.EffectValue < 0)
                {
                    if (!this.Actor.SimDescription.IsVampire || ((instance.Guid != BuffNames.TooMuchSun) && (instance.Guid != BuffNames.HeatingUp)))
                    {
                        list.Add(instance.Guid);
                    }
                }
            }
            list.Add(BuffNames.SickAndTired);
            foreach (BuffNames names in list)
            {
                if (forceRemove)
                {
                    this.ForceRemoveBuff(names);
                }
                else
                {
                    this.RemoveElement(names);
                }
            }
            list.Clear();
        }
        /// <summary>
        /// Holds the id of the interaction queued to solve one commodity, 0 when there is none, and
        /// finds it again by scanning the Sim's queue. mbAttempted limits prioritizing to a single
        /// attempt per record.
        /// </summary>
        private class AutoSolveRecord
        {
            private ulong mInteractionId;
            private bool mbAttempted;

            public AutoSolveRecord(InteractionInstance instance)
            {
                if (instance != null)
                {
                    this.mInteractionId = instance.Id;
                }
                else
                {
                    this.mInteractionId = 0L;
                }
            }

            /// <summary>
            /// Runs once per record, and only while extreme auto-solve is enabled. When the Sim is
            /// not already doing something that satisfies the commodity and the recorded
            /// interaction is no longer queued, the stored id is cleared.
            /// </summary>
            public void AttemptToPrioritize(Sim sim, CommodityKind commodity)
            {
                if (AutonomyRestrictions.IsAutoSolveEnabled(sim, true) && !this.mbAttempted)
                {
                    this.mbAttempted = true;
                    InteractionInstance currentInteraction = sim.CurrentInteraction;
                    if ((currentInteraction == null) || !currentInteraction.SatisfiesCommodity(commodity))
                    {
                        InteractionInstance instance2 = this.FindSolveInteraction(sim);
                        if (instance2 == null)
                        {
                            this.mInteractionId = 0L;
                            instance2 = sim.InteractionQueue.GetInteractionSatisfying(commodity);
                        }
                    }
                }
            }

            /// <summary>
            /// Removes the recorded interaction only if it is still queued, is not prioritized and
            /// has not called its standard entry.
            /// </summary>
            public void Abort(Sim sim)
            {
                InteractionInstance instance = this.FindSolveInteraction(sim);
                if (((instance != null) && !instance.Prioritized) && !instance.StandardEntryCalled)
                {
                    sim.InteractionQueue.RemoveInteractionByRef(instance);
                }
            }

            private bool HasInteraction()
            {
                return (this.mInteractionId != 0L);
            }

            /// <summary>
            /// Linear scan of the queue; null when the id is 0 or the interaction has left the
            /// queue.
            /// </summary>
            public InteractionInstance FindSolveInteraction(Sim sim)
            {
                if (!this.HasInteraction())
                {
                    return null;
                }
                foreach (InteractionInstance instance in sim.InteractionQueue.InteractionList)
                {
                    if (instance.Id == this.mInteractionId)
                    {
                        return instance;
                    }
                }
                return null;
            }

            public ulong GetSolveInteractionId()
            {
                return this.mInteractionId;
            }
        }





        /// <summary>
        /// Describes one holder of a counted buff: object id, whether it is held from inventory,
        /// mood, origin and minutes left (-1 when it never runs out). Id and inventory flag
        /// together identify a source.
        /// </summary>
        [Persistable]
        public class BuffSourceInfo
        {
            private ulong mId;
            private bool mInInventory;
            private int mMoodEffect;
            private Origin mOrigin;
            private float mTimeleft;

            public BuffSourceInfo()
            {
            }

            public BuffSourceInfo(ulong id, int moodEffect, Origin origin, bool inventory, float timeleft)
            {
                this.mId = id;
                this.mMoodEffect = moodEffect;
                this.mOrigin = origin;
                this.mInInventory = inventory;
                this.mTimeleft = timeleft;
            }

            public int MoodEffect
            {
                get
                {
                    return this.mMoodEffect;
                }
            }

            public Origin SourceOrigin
            {
                get
                {
                    return this.mOrigin;
                }
            }

            public ulong Id
            {
                get
                {
                    return this.mId;
                }
            }

            public bool InInventory
            {
                get
                {
                    return this.mInInventory;
                }
            }

            public float Timeleft
            {
                get
                {
                    return this.mTimeleft;
                }
                set
                {
                    this.mTimeleft = value;
                }
            }
        }

        /// <summary>
        /// Sources of one counted buff, split into paused and unpaused lists. It keeps the
        /// strongest mood by absolute value with that source's origin, and the longest time left
        /// among unpaused sources.
        /// </summary>
        [Persistable]
        private class BuffSourcesList
        {
            private List<BuffSourceInfo> mSourcesListPaused;
            private List<BuffSourceInfo> mSourcesListOther;
            private int mMaxMood;
            private Origin mOrigin;
            private float mMaxTimeleft;

            public BuffSourcesList()
            {
                this.mMaxMood = 0;
                this.mOrigin = Origin.None;
                this.mMaxTimeleft = 0f;
                this.mSourcesListPaused = new List<BuffSourceInfo>();
                this.mSourcesListOther = new List<BuffSourceInfo>();
            }

            public int Mood
            {
                get
                {
                    return this.mMaxMood;
                }
            }

            public Origin SourceOrigin
            {
                get
                {
                    return this.mOrigin;
                }
            }

            public float MaxTimeout
            {
                get
                {
                    return this.mMaxTimeleft;
                }
            }

            public int Count
            {
                get
                {
                    return this.mSourcesListPaused.Count + this.mSourcesListOther.Count;
                }
            }

            public int CountPaused
            {
                get
                {
                    return this.mSourcesListPaused.Count;
                }
            }

            public int CountOther
            {
                get
                {
                    return this.mSourcesListOther.Count;
                }
            }

            /// <summary>
            /// The larger absolute mood wins and ties keep the earlier source. For example, with
            /// -15 stored, adding 10 keeps -15, while adding 20 stores 20 and that source's origin.
            /// </summary>
            public void AddOther(BuffSourceInfo buffInfo)
            {
                if (Math.Abs(buffInfo.MoodEffect) > Math.Abs(this.mMaxMood))
                {
                    this.mMaxMood = buffInfo.MoodEffect;
                    this.mOrigin = buffInfo.SourceOrigin;
                }
                this.mSourcesListOther.Add(buffInfo);
            }

            public void AddPaused(BuffSourceInfo buffInfo)
            {
                if (Math.Abs(buffInfo.MoodEffect) > Math.Abs(this.mMaxMood))
                {
                    this.mMaxMood = buffInfo.MoodEffect;
                    this.mOrigin = buffInfo.SourceOrigin;
                }
                this.mSourcesListPaused.Add(buffInfo);
            }

            /// <summary>
            /// Recomputes the maximum when the removed mood is at least the stored value in a
            /// signed comparison. For example, with 20 stored, removing 20 recomputes and removing
            /// 5 does not. A null argument removes nothing.
            /// </summary>
            public void Remove(BuffSourceInfo buffInfo)
            {
                if (this.mSourcesListPaused.Remove(buffInfo))
                {
                    if (this.mMaxMood <= buffInfo.MoodEffect)
                    {
                        this.FindMaxMood();
                    }
                }
                else if (this.mSourcesListOther.Remove(buffInfo) && (this.mMaxMood <= buffInfo.MoodEffect))
                {
                    this.FindMaxMood();
                }
            }

            public void Remove(ulong id, bool inventory)
            {
                this.Remove(this.FindSource(id, inventory));
            }

            /// <summary>
            /// Starts at 0 with the origin of the first paused source, or else the first unpaused
            /// one, then scans unpaused and then paused sources, taking only strictly larger
            /// absolute moods. When all moods are 0, the first source's origin stays.
            /// </summary>
            private void FindMaxMood()
            {
                this.mMaxMood = 0;
                this.mOrigin = Origin.None;
                if (this.mSourcesListPaused.Count > 0)
                {
                    this.mOrigin = this.mSourcesListPaused[0].SourceOrigin;
                }
                else if (this.mSourcesListOther.Count > 0)
                {
                    this.mOrigin = this.mSourcesListOther[0].SourceOrigin;
                }
                foreach (BuffSourceInfo info in this.mSourcesListOther)
                {
                    if (Math.Abs(this.mMaxMood) < Math.Abs(info.MoodEffect))
                    {
                        this.mMaxMood = info.MoodEffect;
                        this.mOrigin = info.SourceOrigin;
                    }
                }
                foreach (BuffSourceInfo info2 in this.mSourcesListPaused)
                {
                    if (Math.Abs(this.mMaxMood) < Math.Abs(info2.MoodEffect))
                    {
                        this.mMaxMood = info2.MoodEffect;
                        this.mOrigin = info2.SourceOrigin;
                    }
                }
            }

            /// <summary>
            /// Searches paused sources first; null when no source has the same id and inventory
            /// flag.
            /// </summary>
            public BuffSourceInfo FindSource(ulong id, bool inventory)
            {
                foreach (BuffSourceInfo info in this.mSourcesListPaused)
                {
                    if ((info.Id == id) && (inventory == info.InInventory))
                    {
                        return info;
                    }
                }
                foreach (BuffSourceInfo info2 in this.mSourcesListOther)
                {
                    if ((info2.Id == id) && (inventory == info2.InInventory))
                    {
                        return info2;
                    }
                }
                return null;
            }

            public bool Contains(ulong id, bool inventory)
            {
                foreach (BuffSourceInfo info in this.mSourcesListPaused)
                {
                    if ((info.Id == id) && (inventory == info.InInventory))
                    {
                        return true;
                    }
                }
                foreach (BuffSourceInfo info2 in this.mSourcesListOther)
                {
                    if ((info2.Id == id) && (inventory == info2.InInventory))
                    {
                        return true;
                    }
                }
                return false;
            }

            public List<BuffSourceInfo> GetSources()
            {
                List<BuffSourceInfo> list = new List<BuffSourceInfo>();
                list.AddRange(this.mSourcesListOther);
                list.AddRange(this.mSourcesListPaused);
                return list;
            }

            /// <summary>
            /// Only unpaused sources age. A source dropping below 0 is removed, and the largest
            /// remaining time is stored. The stored value is -1 if any source never runs out, and
            /// float.MinValue when no timed source is left. For example, with 30 and 5 left and 10
            /// minutes passing, 20 stays, the -5 source is dropped and the maximum is 20.
            /// </summary>
            public void TimeoutSources(float minutesPassed)
            {
                float mMaxTimeleft = float.MinValue;
                bool flag = true;
                List<BuffSourceInfo> list = new List<BuffSourceInfo>();
                foreach (BuffSourceInfo info in this.mSourcesListOther)
                {
                    if (info.Timeleft != -1f)
                    {
                        info.Timeleft -= minutesPassed;
                        if (info.Timeleft < 0f)
                        {
                            list.Add(info);
                        }
                        else if (info.Timeleft > mMaxTimeleft)
                        {
                            mMaxTimeleft = info.Timeleft;
                        }
                    }
                    else
                    {
                        flag = false;
                    }
                }
                if (!flag)
                {
                    mMaxTimeleft = -1f;
                }
                foreach (BuffSourceInfo info2 in list)
                {
                    this.mSourcesListOther.Remove(info2);
                }
                list.Clear();
                this.mMaxTimeleft = mMaxTimeleft;
            }
        }

        /// <summary>
        /// Takes no arguments; raised after activations, removals and mood changes.
        /// </summary>
        [Persistable(false)]
        public delegate void BuffsChangedCallback();

        /// <summary>
        /// Ordering test for queuing an auto-solve interaction, based on solve times. The new
        /// buff's time counts only when it auto-solves and has a solve time set; otherwise it stays
        /// at float.MaxValue.
        /// </summary>
        private class SolveComparison
        {
            private IEnumerable<BuffInstance> mBuffs;
            private BuffInstance mSolveBuff;
            private float mInteractionSolveTime = float.MaxValue;

            public SolveComparison(IEnumerable<BuffInstance> buffs, BuffInstance solveBuff)
            {
                this.mBuffs = buffs;
                this.mSolveBuff = solveBuff;
                if (this.mSolveBuff.mBuff.AttemptAutoSolve && (this.mSolveBuff.mBuff.SolveTime != float.MinValue))
                {
                    this.mInteractionSolveTime = this.mSolveBuff.mBuff.SolveTime;
                }
            }

            /// <summary>
            /// Returns false only when instanceB has tradeoff tuning and satisfies another
            /// auto-solving buff's commodity whose solve time is shorter than the new buff's. For
            /// example, a new buff with 60 and another buff with 30 that instanceB satisfies gives
            /// false; every other case gives true.
            /// </summary>
            public bool ShouldPrecede(InteractionInstance instanceA, InteractionInstance instanceB)
            {
                InteractionTuning tuning = instanceB.InteractionObjectPair.Tuning;
                if ((tuning != null) && (tuning.mTradeoff != null))
                {
                    float num = float.MaxValue;
                    foreach (BuffInstance instance in this.mBuffs)
                    {
                        if (!object.ReferenceEquals(instance, this.mSolveBuff) && ((instance.mBuff.SolveCommodity != CommodityKind.None) && (instance.mBuff.AttemptAutoSolve && ((instance.mBuff.SolveTime != float.MinValue) && instanceB.SatisfiesCommodity(instance.mBuff.SolveCommodity)))))
                        {
                            if (instance.mBuff.SolveTime < num)
                            {
                                num = instance.mBuff.SolveTime;
                            }
                        }
                    }
                    if (num < this.mInteractionSolveTime)
                    {
                        return false;
                    }
                }
                return true;
            }
        }



    }
}
