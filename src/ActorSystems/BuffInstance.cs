/*
 * Represents one active buff on a sim: a shared Buff definition paired with per-instance values
 * such as the effect value, timeout, mood axis, origin and an optional thumbnail override.
 * Instances come from the constructor, from Clone, or from Buff.CreateBuffInstance during import,
 * and several properties read the shared Buff live whenever no per-instance value applies.
 * ExportContent writes the fields under hashed property keys, and ImportBuffInstance reads them
 * back, using the registered template in BuffManager.BuffDictionary for defaults. After a load,
 * OnLoadFixup rebinds the shared Buff and reapplies the mood effect. BuffTimer is a separate
 * sortable record of a buff's remaining time and mood data.
 */
namespace Sims3.Gameplay.ActorSystems
{
    using Sims3.Gameplay.Autonomy;
    using System;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Objects.Miscellaneous;
    using Sims3.Gameplay.TuningValues;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.SimIFace.CustomContent;
    using Sims3.UI;
    using Sims3.UI.Hud;
    using Sims3.Metadata;

    [Persistable]
    public class BuffInstance : IHasGuid<BuffNames>, IBuff, IExportableContent
    {
        public BuffInstance()
        {
        }

        /// <summary>
        /// The axis, name and description are copied from the Buff here, so mBuffName and
        /// mDescription keep these values while BuffName and Description read the Buff live. The
        /// thumbnail fields keep their defaults, so ThumbKey and ThumbString fall back to the Buff.
        /// buff must not be null, because it is dereferenced immediately.
        /// </summary>
        public BuffInstance(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
        {
            this.mBuff = buff;
            this.mBuffGuid = buffGuid;
            this.mEffectValue = effectValue;
            this.mTimeoutCount = timeoutCount;
            this.mTimeoutPaused = false;
            this.mbHasAttemptedPrioritize = false;
            this.mAxisEffected = buff.AxisEffected;
            this.mBuffName = this.mBuff.BuffName;
            this.mDescription = this.mBuff.Description;
            this.mBuffOrigin = Origin.None;
        }

        /// <summary>
        /// Only the buff, guid, effect value and timeout pass through, so the copy starts unpaused,
        /// with origin None, no thumbnail override and mAdjustedEffectValue 0, whatever the source
        /// held.
        /// </summary>
        public virtual BuffInstance Clone()
        {
            return new BuffInstance(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
        }

        public virtual void Dispose(BuffManager bm)
        {
        }

        /// <summary>
        /// The resource group comes from the Buff's product version; with no Buff, group 0 is used.
        /// </summary>
        public void SetThumbnail(string newThumbString, Sim sim)
        {
            if (this.mBuff != null)
            {
                this.SetThumbnail(newThumbString, ResourceUtils.ProductVersionToGroupId(this.mBuff.Version), sim);
            }
            else
            {
                this.SetThumbnail(newThumbString, 0u, sim);
            }
        }

        public void SetThumbnail(string newThumbString, ProductVersion thumbnailProductVersion, Sim sim)
        {
            this.SetThumbnail(newThumbString, ResourceUtils.ProductVersionToGroupId(thumbnailProductVersion), sim);
        }

        /// <summary>
        /// The key is rebuilt only when the string changes, and a null or empty string resets it to
        /// invalid so ThumbKey falls back to the Buff's key. The sim's BuffManager is notified even
        /// when nothing changed, so import passes a null sim to skip that notification.
        /// </summary>
        public void SetThumbnail(string newThumbString, uint thumbnailGroupId, Sim sim)
        {
            if (this.mThumbString != newThumbString)
            {
                this.mThumbString = newThumbString;
                if (!string.IsNullOrEmpty(this.mThumbString))
                {
                    this.mThumbKey = ResourceKey.CreatePNGKey(this.mThumbString, thumbnailGroupId);
                }
                else
                {
                    this.mThumbKey = ResourceKey.kInvalidResourceKey;
                }
            }
            if (sim != null)
            {
                sim.BuffManager.OnBuffsChanged();
            }
        }

        public virtual void SetTargetSim(SimDescription targetSim)
        {
        }

        /// <summary>
        /// Buff objects are shared, so mBuff is rebound to the registered template's Buff before
        /// anything else. The result is false when the guid is not registered or the buff's product
        /// version is not installed; in the second case mBuff has already been reassigned. On
        /// success the raw EffectValue, not the trait-adjusted one, is added back to the actor's
        /// mood on the stored axis, so actor must be non-null.
        /// </summary>
        public virtual bool OnLoadFixup(Sim actor)
        {
            BuffInstance buffInstance;
            if (BuffManager.BuffDictionary.TryGetValue((ulong)this.mBuffGuid, out buffInstance))
            {
                this.mBuff = buffInstance.mBuff;
                if (!GameUtils.IsInstalled(buffInstance.mBuff.Version))
                {
                    return false;
                }
                if (!Enum.IsDefined(typeof(Origin), this.mBuffOrigin))
                {
                    this.mBuffOrigin = Origin.None;
                }
                actor.MoodManager.AddEffect(this.mAxisEffected, this.EffectValue);
                return true;
            }
            return false;
        }

        public IdleAnimationPriority GetDistressIdlePriority()
        {
            return this.mBuff.GetDistressIdlePriority(this.mTimeoutCount);
        }

        /// <summary>
        /// HotHeaded scales only buffs on the Angry axis, while OverEmotional scales any axis. With
        /// an effect of -20 and multipliers of 1.5 and 2, the result is -20 × 1.5 = -30, then × 2 =
        /// -60. The int cast truncates toward zero, so 7 × 1.5 = 10.5 becomes 10.
        /// </summary>
        public virtual int EffectValueForSim(Sim actor)
        {
            float num = this.mEffectValue;
            if (actor.TraitManager.HasElement(TraitNames.HotHeaded) && this.mAxisEffected == MoodAxis.Angry)
            {
                num *= TraitTuning.HotHeadedTraitAngryMoodMultiplier;
            }
            if (actor.TraitManager.HasElement(TraitNames.OverEmotional))
            {
                num *= TraitTuning.OverEmotionalTraitMoodMultiplier;
            }
            return (int)num;
        }

        public virtual void OnTimeOutUpdated()
        {
        }

        /// <summary>
        /// The Buff object itself is not written, only its guid, so import must find the definition
        /// again through BuffManager.BuffDictionary. mStartTime and mThumbKey are not written; the
        /// key is rebuilt from the thumbnail string on import.
        /// </summary>
        public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteUint64(kHashBuffGuid, (ulong)mBuffGuid);
            writer.WriteInt32(kHashEffectValue, mEffectValue);
            writer.WriteInt32(kHashAdjustedEffectValue, mAdjustedEffectValue);
            writer.WriteFloat(kHashTimeoutCount, mTimeoutCount);
            writer.WriteBool(kHashTimeoutPaused, mTimeoutPaused);
            writer.WriteBool(kHashHasAttemptedPrioritize, mbHasAttemptedPrioritize);
            writer.WriteInt32(kHashAxisEffected, (int)mAxisEffected);
            writer.WriteString(kHashBuffName, mBuffName);
            writer.WriteString(kHashDescription, mDescription);
            writer.WriteUint64(kHashBuffOrigin, (ulong)mBuffOrigin);
            writer.WriteString(kHashThumbString, mThumbString);
            return true;
        }

        public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            return false;
        }

        /// <summary>
        /// Returns null when the stored guid is missing or zero, is not a defined BuffNames value,
        /// or is not registered. Otherwise the instance is created through the Buff's own factory,
        /// so its runtime type matches the buff, and each read falls back to the registered
        /// template's value when its property is absent.
        /// </summary>
        public static BuffInstance ImportBuffInstance(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            BuffInstance result = null;
            ulong num;
            reader.ReadUint64(kHashBuffGuid, out num, 0UL);
            if (num != 0UL)
            {
                BuffNames key = (BuffNames)num;
                num = 0UL;
                BuffInstance buffInstance;
                if (Enum.IsDefined(typeof(BuffNames), key) && BuffManager.BuffDictionary.TryGetValue((ulong)key, out buffInstance))
                {
                    result = buffInstance.mBuff.CreateBuffInstance();
                    reader.ReadInt32(kHashEffectValue, out result.mEffectValue, buffInstance.mEffectValue);
                    reader.ReadInt32(kHashAdjustedEffectValue, out result.mAdjustedEffectValue, buffInstance.mAdjustedEffectValue);
                    reader.ReadFloat(kHashTimeoutCount, out result.mTimeoutCount, buffInstance.mTimeoutCount);
                    reader.ReadBool(kHashTimeoutPaused, out result.mTimeoutPaused, buffInstance.mTimeoutPaused);
                    reader.ReadBool(kHashHasAttemptedPrioritize, out result.mbHasAttemptedPrioritize, buffInstance.mbHasAttemptedPrioritize);
                    int num2;
                    reader.ReadInt32(kHashAxisEffected, out num2, (int)buffInstance.mAxisEffected);
                    result.mAxisEffected = (MoodAxis)num2;
                    reader.ReadString(kHashBuffName, out result.mBuffName, buffInstance.mBuffName);
                    reader.ReadString(kHashDescription, out result.mDescription, buffInstance.mDescription);
                    // Unlike the other fields, the origin defaults to 0 rather than to the
                    // template's value, and any value that is not a defined Origin becomes None.
                    reader.ReadUint64(kHashBuffOrigin, out num, 0UL);
                    if (Enum.IsDefined(typeof(Origin), num))
                    {
                        result.mBuffOrigin = (Origin)num;
                    }
                    else
                    {
                        result.mBuffOrigin = Origin.None;
                    }
                    string newThumbString = "";
                    reader.ReadString(kHashThumbString, out newThumbString, "");
                    // The thumbnail group is taken from the Buff's version, and the null sim keeps
                    // BuffManager from being notified during import.
                    result.SetThumbnail(newThumbString, (Sim)null);
                    // The hook runs after every base field is set, so derived types can read their
                    // extra properties and rely on the base state.
                    result.ImportContentSpecial(resKeyTable, objIdTable, reader);
                    return result;
                }
            }
            return result;
        }

        public virtual void ImportContentSpecial(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
        }

        /// <summary>
        /// The invalid key means "no override", and ThumbKey then returns the Buff's key.
        /// </summary>
        public ResourceKey mThumbKey = ResourceKey.kInvalidResourceKey;
        private string mThumbString = string.Empty;
        public Buff mBuff;
        public BuffNames mBuffGuid;
        /// <summary>
        /// The raw value from the buff; EffectValueForSim derives the trait-scaled value from it.
        /// </summary>
        public int mEffectValue;
        public int mAdjustedEffectValue;
        /// <summary>
        /// UITimeoutCount treats -1 as having no fixed countdown.
        /// </summary>
        public float mTimeoutCount;
        public bool mTimeoutPaused;
        public bool mbHasAttemptedPrioritize;
        public MoodAxis mAxisEffected;
        public string mBuffName;
        public string mDescription;
        public Origin mBuffOrigin;
        /// <summary>
        /// A tick count that HoursActive compares with SimClock.CurrentTicks.
        /// </summary>
        public long mStartTime;
        /// <summary>
        /// Used by UITimeoutCount: a -1 timeout on these buffs stays -1 even though they have a
        /// solve commodity.
        /// </summary>
        private static BuffNames[] sBuffsWithSolveCommodityThatHaveInfiniteTimeoutLength = new BuffNames[]
        {
            BuffNames.Smelly,
            BuffNames.SmellyPet,
            BuffNames.Desolate,
            BuffNames.DesolatePet,
            BuffNames.Stressed,
            BuffNames.StressedPet,
            BuffNames.Frustrated,
            BuffNames.GoingNuts,
            BuffNames.ClawsOut
        };
        /// <summary>
        /// Property keys shared by ExportContent and ImportBuffInstance; changing a value stops
        /// that field from being read out of previously exported data.
        /// </summary>
        private const uint kHashBuffGuid = 143220376u;
        private const uint kHashEffectValue = 143220387u;
        private const uint kHashAdjustedEffectValue = 143220393u;
        private const uint kHashTimeoutCount = 143220399u;
        private const uint kHashTimeoutPaused = 143220402u;
        private const uint kHashHasAttemptedPrioritize = 143220407u;
        private const uint kHashAxisEffected = 143220412u;
        private const uint kHashBuffName = 143220422u;
        private const uint kHashDescription = 143220429u;
        private const uint kHashBuffOrigin = 143220439u;
        private const uint kHashThumbString = 148152817u;

        public ulong BuffGuid
        {
            get
            {
                return (ulong)this.mBuffGuid;
            }
        }

        public BuffNames Guid
        {
            get
            {
                return this.mBuffGuid;
            }
        }

        public virtual string InstanceDescription
        {
            get
            {
                return this.mDescription;
            }
        }

        /// <summary>
        /// Reads the shared Buff live, unlike InstanceDescription, which returns the copy taken
        /// when the instance was built or imported.
        /// </summary>
        public virtual string BuffName
        {
            get
            {
                return this.mBuff.BuffName;
            }
        }

        public virtual string BuffNameParameter3
        {
            get
            {
                return null;
            }
        }

        public virtual string Description
        {
            get
            {
                return this.mBuff.Description;
            }
        }

        public virtual object DescriptionParameter3
        {
            get
            {
                return null;
            }
        }

        public string HelpText
        {
            get
            {
                return this.mBuff.HelpText;
            }
        }

        public bool PermaMoodlet
        {
            get
            {
                return this.mBuff.PermaMoodlet;
            }
        }

        public float TimeoutCount
        {
            get
            {
                return this.mTimeoutCount;
            }
            set
            {
                this.mTimeoutCount = value;
            }
        }

        public int EffectValue
        {
            get
            {
                return this.mEffectValue;
            }
        }

        /// <summary>
        /// A per-instance thumbnail override wins over the Buff's own key.
        /// </summary>
        public ResourceKey ThumbKey
        {
            get
            {
                if (this.mThumbKey != ResourceKey.kInvalidResourceKey)
                {
                    return this.mThumbKey;
                }
                return this.mBuff.ThumbKey;
            }
        }

        public string ThumbString
        {
            get
            {
                if (string.IsNullOrEmpty(this.mThumbString))
                {
                    return this.mBuff.ThumbString;
                }
                return this.mThumbString;
            }
        }

        public virtual SimDescription TargetSim
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// For example, if the ticks elapsed since mStartTime equal 90 game minutes, the result is
        /// 1.5.
        /// </summary>
        public float HoursActive
        {
            get
            {
                return SimClock.ConvertFromTicks(SimClock.CurrentTicks - this.mStartTime, TimeUnit.Hours);
            }
        }

        /// <summary>
        /// Explicit polarities map directly. Warning and NoOverride are decided by the sign of the
        /// raw EffectValue: +10 gives Positive, -5 gives Negative and 0 gives Neutral. Any other
        /// polarity value shows as Positive.
        /// </summary>
        public virtual BuffPolarity UIBuffPolarity
        {
            get
            {
                switch (mBuff.BuffPolarity())
                {
                    case Polarity.Positive: return BuffPolarity.Positive;
                    case Polarity.Negative: return BuffPolarity.Negative;
                    case Polarity.Neutral: return BuffPolarity.Neutral;
                    case Polarity.Warning:
                    case Polarity.NoOverride:
                        if (EffectValue > 0) return BuffPolarity.Positive;
                        if (EffectValue < 0) return BuffPolarity.Negative;
                        return BuffPolarity.Neutral;
                    default: return BuffPolarity.Positive;
                }
            }
        }

        public Origin BuffOrigin
        {
            get
            {
                return this.mBuffOrigin;
            }
        }

        public bool ShowBallon
        {
            get
            {
                return this.mBuff.ShowBalloon;
            }
        }

        /// <summary>
        /// A stored timeout other than -1 is returned as is, and so is -1 when no sim is selected.
        /// For -1, a buff with a solve commodity that is not in the infinite list gets its time
        /// left from the selected sim's motives, which need not be the sim that owns this buff.
        /// Otherwise -1 is returned.
        /// </summary>
        public virtual float UITimeoutCount
        {
            get
            {
                Sim selectedActor = PlumbBob.SelectedActor;
                if (this.mTimeoutCount != -1f || selectedActor == null)
                {
                    return this.mTimeoutCount;
                }
                if (this.mBuff.SolveCommodity != CommodityKind.None && Array.IndexOf(BuffInstance.sBuffsWithSolveCommodityThatHaveInfiniteTimeoutLength, this.mBuff.BuffGuid) < 0)
                {
                    return selectedActor.Motives.CalculateTimeLeft(this.Guid, this.mBuff.SolveCommodity);
                }
                return -1f;
            }
        }
    }

    /// <summary>
    /// A flat persistable record of a buff's timer and mood data, copied out of the instance fields
    /// through its constructor.
    /// </summary>
    [Persistable]
    public class BuffTimer : IComparable<BuffTimer>
    {
        public BuffTimer()
        {
        }

        public BuffTimer(BuffNames buff, float timeRemaining, int moodValue, float timeoutLength, bool timeoutPaused, MoodAxis axisEffected, Origin origin)
        {
            this.Buff = buff;
            this.TimeRemaining = timeRemaining;
            this.MoodValue = moodValue;
            this.TimeoutLength = timeoutLength;
            this.TimeoutPaused = timeoutPaused;
            this.AxisEffected = axisEffected;
            this.Origin = origin;
        }

        /// <summary>
        /// Orders by TimeRemaining ascending, so a sorted list puts the timer closest to expiring
        /// first; a null other throws.
        /// </summary>
        public int CompareTo(BuffTimer other)
        {
            return this.TimeRemaining.CompareTo(other.TimeRemaining);
        }

        public BuffNames Buff;
        public float TimeRemaining;
        public int MoodValue;
        public float TimeoutLength;
        public bool TimeoutPaused;
        public MoodAxis AxisEffected;
        public Origin Origin;
    }
}
