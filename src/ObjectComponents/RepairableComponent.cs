/*
 * Tracks whether a game object is broken and runs its whole break-and-repair cycle, plus every
 * interaction attached to it for replacing, repairing, mourning or draining the object. Uses such
 * as UpdateBreakage roll a break chance that grows with the stored break count, and BreakObject
 * sets the broken flag and starts a broadcaster that makes nearby Sims react. Repairs run as
 * start/stop pairs (StartRepair and StopRepair, StartFairyRepair and StopFairyRepair) that share
 * the cached repair time, the start time and the fraction of work still left. A repair can stop
 * partway and resume later. ObjectRepaired is the one exit that clears the broken state, so
 * stop-based repairs and forced repairs end the same way.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using static Sims3.UI.StyledNotification;
using static Sims3.Gameplay.Skills.Tattooing;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// Component attached to a breakable object. Every break and repair path in this file goes
    /// through its instance state, and the nested interactions reach it through the target's
    /// Repairable property.
    /// </summary>
    [Version(3)]
    public class RepairableComponent : StaticObjectComponent
    {
        /*
		 * All repairable saveables are stored and loaded by this component.  This only matters if the modder wants to import/export the
		 * object without its RepairableComponent.
		 */ 
        const UInt32 kRepairableComponentKey = 0x0608C250;
        /// <summary>
        /// Property key, inside the component's child stream, for the broken flag written by
        /// ExportContent and read by ImportContent.
        /// </summary>
        const UInt32 kBrokenKey = 0x0608C27F;
        /// <summary>
        /// Property key, inside the same child stream, for the break count; it must stay distinct
        /// from kBrokenKey so the two values do not overwrite each other.
        /// </summary>
        const UInt32 kNumberOfBreaksKey = 0x0608C282;

        /// <summary>
        /// Trait tip id passed to TraitTipsManager both when a Handy Sim breaks an object and when
        /// one repairs it.
        /// </summary>
        const ulong kHandyBrokenItemTraitTip = 13271263770231522160ul;

        #region Instance variables
        /// <summary>
        /// Time after which CanBreak allows breakage again. It starts at zero and is pushed forward
        /// by SetBreakageTick on creation and after every repair that does not make the object
        /// unbreakable.
        /// </summary>
        DateAndTime mCanBeBrokenTime = new DateAndTime(0L);

        /// <summary>
        /// True from BreakObject until ObjectRepaired. Import and load restore it and rebuild the
        /// broken side effects from it.
        /// </summary>
        bool mBroken = false;
        public bool Broken { get { return mBroken; } }

        /// <summary>
        /// Once set, by a Handiness repair result or by ForceSetUnbreakable, CanBreak and
        /// TestReplace both return false and no new breakage window is scheduled.
        /// </summary>
        bool mNeverBreakAgain = false;

        /// <summary>
        /// How many times this object has been broken.  Used to increase
        /// the chance of breakage each time the object is used.
        /// </summary>
        int mNumberOfBreaks = 0;

        /// <summary>
        /// Fraction of a full repair still to do, from 1 (nothing done) down to 0 (repaired).
        /// Partial repair sessions scale it down, and ObjectRepaired resets it to 1.
        /// </summary>
        float mRepairPercentageRemaining = 1;

        /// <summary>
        /// Set when a repair session starts. The matching stop call measures elapsed sim minutes
        /// from it.
        /// </summary>
        DateAndTime mRepairStartTime = new DateAndTime();
        
        /// <summary>
        /// Cached duration in sim minutes of the current repair session, already scaled by the
        /// remaining fraction. A value of -1 means it has not been computed, and both stop methods
        /// set it back to -1 so the next session recomputes it.
        /// </summary>
        float mRepairTime = -1;

        /// <summary>
        /// Category chosen at construction. Electrical enables the electrocution roll in
        /// StartRepair and is required by MournBrokenObject and SyphonPower.
        /// </summary>
        RepairableType mRepairableType = RepairableType.None;

        /// <summary>
        /// Per-object tuning given to the constructor. OnLoad may replace it with the script
        /// object's RepairableTuning property value.
        /// </summary>
        Tuning mTuning;
        /// <summary>
        /// Exposes the unbreakable-upgrade tuning held inside this object's Tuning.
        /// </summary>
        public Handiness.UpgradeTuning UpgradeTuning
        {
            get { return mTuning.UpgradeUnbreakable; }
        }

        public RepairableType ObjectRepairableType
        { 
            get
            {
                return mRepairableType;
            }
        }

        /// <summary>
        /// Set only while CreateReplaceObject is building a replacement, so code run during object
        /// creation and destruction can tell a replacement apart from a normal buy or delete.
        /// </summary>
        public static bool ReplaceInProgress;

        /// <summary>
        /// When an object breaks, it broadcasts its broken reaction broadcaster.
        /// </summary>
        private ReactionBroadcaster mBrokenBroadcaster = null;
        private ReactionBroadcaster mBrokenBroadcasterReact = null;

        /// <summary>
        /// Parameters for the broadcaster created when the object breaks; they decide which Sims
        /// reach AddBrokenTopic.
        /// </summary>
        [Tunable]
        [TunableComment("Broadcaster for broken broadcaster")]
        private static ReactionBroadcasterParams kBrokenBroadcasterParams = new ReactionBroadcasterParams();
        #endregion

        /// <summary>
        /// Marks an interaction definition whose interaction repairs the broken object it targets.
        /// Code that wants any repair an object offers (e.g. a roommate fixing broken things) looks
        /// for definitions carrying this mark among the object's interactions.
        /// </summary>
        public interface IRepairingInteractionDefinition
        {
        }

        #region Tuning
        /// <summary>
        /// Breakage and repair tuning for one object type. The break chance is
        /// StartPercentChanceBreak plus PercentChanceBreakIncrease for each recorded break, and the
        /// repair time is read from MinRepairTime, MaxRepairTime and RepairComplexity through the
        /// Handiness skill.
        /// </summary>
        [Persistable]
        public class Tuning
        {
            [TunableComment("Minimum percent chance between 0 and 100 that the sim will get electrocuted when doing a repair.  Should only be set > 0 for electrical objects. Occurs when skill level > = RepairComplexity")]
            public int MinChanceOfElectrocution;
            [TunableComment("Maximum percent chance between 0 and 100 that the sim will get electrocuted when doing a repair.  Should only be set > 0 for electrical objects. Occurs at skill level 0.")]
            public int MaxChanceOfElectrocution;

            [TunableComment("How long until the object is allowed to check for breakage after being fixed or purchased.")]
            public int HoursUnbreakable = 24;
            [TunableComment("Starting chance of object breaking when its used.")]
            public int StartPercentChanceBreak = 5;
            [TunableComment("How much the chance of breakage increases each time the object is used (int, 1 to 100).")]
            public int PercentChanceBreakIncrease = 1;
            [TunableComment("What percent breakage chance the Replace interaction becomes available")]
            public int PercentWhenReplaceAvailable = 50;

            [TunableComment("The level at which repair time reaches its minimum")]
            public int RepairComplexity = 1;
            [TunableComment("Minimum amount of time in sim minutes that it takes to repair this object.  This time when skill level at or above RepairComplexity")]
            public float MinRepairTime = 10;
            [TunableComment("Maximum amount of time in sim minutes that it takes to repair this object.  Occurs at skill level 0.")]
            public float MaxRepairTime = 20;
            [TunableComment("Rate of skill gain while repairing object in points per sim minute")]
            public float RepairSkillGain = 5;
            /// <summary>
            /// Tuning for the upgrade that makes the object unbreakable, returned by the
            /// component's UpgradeTuning property and by UpgradeUnbreakable.UpgradeTuning.
            /// </summary>
            public Handiness.UpgradeTuning UpgradeUnbreakable = new Handiness.UpgradeTuning();
        }

        /// <summary>
        /// Repair category of the object. Handiness.ObjectRepaired receives it, and the Electrical
        /// value gates the electrocution and power-related code paths.
        /// </summary>
        public enum RepairableType
        {
            None = 0,
            Plumbing = 1,
            Electrical = 2,
            Scratched = 3,
            Miscellaneous = 4,
        }
        #endregion

        #region Override these in subclasses
        /// <summary>
        /// Reports RepairableComponent itself as the lookup type, so a subclass instance is still
        /// found as the repairable component.
        /// </summary>
        public override Type BaseType 
        {
            get { return typeof(RepairableComponent); }
        }
        #endregion

        #region Constructor and init
        /// <summary>
        /// Parameterless constructor; it sets no owner, type or tuning.
        /// </summary>
        public RepairableComponent()
        { }

        /// <summary>
        /// Normal constructor. The tuning passed in is used for every chance and time calculation
        /// below, so it must not be null before those run.
        /// </summary>
        public RepairableComponent(GameObject o, RepairableType type, Tuning tuning)
            : base(o) 
        {
            mRepairableType = type;
            mTuning = tuning;
        }

        // Called when component on an object created.
        public override void OnCreation()
        {
            // Opens the first no-break window, so a newly created object cannot break for
            // HoursUnbreakable hours.
            SetBreakageTick();
        }

        /// <summary>
        /// This function is used by the external upgrade interactions when setting up their repair stages, and it is also called from the internal code.
        /// </summary>
        /// <param name="actor"></param>
        /// <returns></returns>
        public float GetRepairTime(IActor actor)
        {
            // The InstantHandiness buff forces a one-minute repair and overwrites any cached
            // value, even one already scaled by the remaining fraction.
            if (actor.BuffManager.HasElement(BuffNames.InstantHandiness))
            {
                mRepairTime = 1;
                return mRepairTime;
            }

            // Computes the time only when no value is cached (-1 after a stop, or any value at or
            // below zero). Otherwise it returns the duration worked out for the current session.
            if (mRepairTime <= 0)
            {
                Handiness handy = actor.SkillManager.GetElement(SkillNames.Handiness) as Handiness;
                if (handy != null)
                {
                    mRepairTime = handy.GetRepairTime(mTuning.MinRepairTime, mTuning.MaxRepairTime, mTuning.RepairComplexity);
                }
                else
                {
                    mRepairTime = Handiness.GetNoHandySkillRepairTime(mTuning.MinRepairTime, mTuning.MaxRepairTime, mTuning.RepairComplexity);
                }
                // Scales by the work still left: if the skill returns 20 minutes and half the
                // repair is done (remaining 0.5), the session lasts 10 minutes.
                mRepairTime *= mRepairPercentageRemaining;
            }
            return mRepairTime;
        }
        #endregion
       
        #region Repair
        /// <summary>
        /// True only when the object has not been made unbreakable and the time set by
        /// SetBreakageTick has passed.
        /// </summary>
        public bool CanBreak()
        {
            return (!mNeverBreakAgain && SimClock.CurrentTime() > mCanBeBrokenTime);
        }
        /// <summary>
        /// Ordinary repair entry without the computer-whiz adjustments.
        /// </summary>
        public bool StartRepair(InteractionInstance inst)
        {
            return StartRepair(inst, false);
        }

        /// <summary>
        /// Starts a fairy repair session. Unlike StartRepair it shows no progress meter and makes
        /// no electrocution roll; it only records the start time, fills the repair-time cache and
        /// rolls success. The returned roll decides whether FairyRepair runs its repair loop, and
        /// the object state changes only in StopFairyRepair.
        /// </summary>
        public bool StartFairyRepair(InteractionInstance inst)
        {
            inst.StartStages();

            mRepairStartTime = SimClock.CurrentTime();
            Sim actor = inst.InstanceActor;
            // kFairyRepairSuccessRate is a 0-1 chance; at the default 0.8, about four out of five
            // fairy repairs go ahead.
            bool result = RandomUtil.RandomChance01(kFairyRepairSuccessRate);

            // Only computes the time when the cache is empty, so a value left from the current
            // session is kept.
            if (mRepairTime == -1)
            {
                GetRepairTime(actor);
            }

            return result;
        }

        /// <summary>
        /// Ends a fairy repair session using the same remaining-fraction arithmetic as StopRepair.
        /// It does not award skill points or ask Handiness whether the object becomes unbreakable.
        /// Returns true only when the repair reached zero remaining, after ObjectRepaired has run.
        /// </summary>
        public bool StopFairyRepair(IActor actor)
        {
            float elapsedTime = SimClock.ElapsedTime(TimeUnit.Minutes, mRepairStartTime);
            // Fraction of this session's time not yet used. With a 20-minute session and 5 minutes
            // elapsed it is (20-5)/20 = 0.75, so a remaining 1 becomes 0.75; after 25 minutes it
            // is -0.25 and is clamped to 0 below.
            float percentComplete = ((mRepairTime - elapsedTime) / mRepairTime);

            mRepairPercentageRemaining *= percentComplete;
            mRepairTime = -1;
            // Running past the session length makes the product negative; clamping to exactly 0 is
            // what lets the equality test below detect a full repair.
            if (mRepairPercentageRemaining < 0)
            {
                mRepairPercentageRemaining = 0;
            }
            // Only an exact zero counts as finished; any leftover fraction keeps the object
            // broken, ready for a later session.
            bool succeededFullRepair = (mRepairPercentageRemaining == 0);
            ProgressMeter.HideProgressMeter(actor as Sim, succeededFullRepair);
            if (succeededFullRepair)
            {
                ObjectRepaired(actor);
            }
            return (succeededFullRepair);
        }

        /// <summary>
        /// Starts the repair, accounting for a chance to electrocute the sim if the object is electrical and the sim has no handiness.
        /// We want the electrocution to be based on the actor's skill at the time of the
        /// repair, so this is called by the RepairCustom interaction, since that's where we have access to the progress meter.
        /// </summary>
        /// <param name="actor"></param>
        /// <returns>Whether to play the repair animation</returns>
        public bool StartRepair(InteractionInstance inst, bool isCpuWiz)
        {
            // Prepares a skill-driven repair session: may decide the Sim gets electrocuted, starts
            // the interaction's stages, fills the repair-time cache and shows the progress meter
            // from the work already done. The caller plays the repair animation only when this
            // returns true.
            bool shouldElectrocute = false;

            Sim actor = inst.InstanceActor;

            // AddElement is used here, not GetElement, so a Sim without the Handiness skill gets
            // it before the electrocution, glow and time checks read it.
            Handiness repair = actor.SkillManager.AddElement(SkillNames.Handiness) as Handiness;

            // Electrocution can happen only on Electrical objects, and only for Sims without the
            // Handy trait or the InstantHandiness buff.
            if (mRepairableType == RepairableType.Electrical && !actor.HasTrait(TraitNames.Handy) && !actor.BuffManager.HasElement(BuffNames.InstantHandiness))
            {
                // A Sim already carrying the SingedElectricity buff is always shocked again,
                // without a skill-based roll.
                if (actor.BuffManager.HasElement(BuffNames.SingedElectricity))
                {
                    shouldElectrocute = true;
                }
                else
                {
                    shouldElectrocute = repair.ShouldElectrocute(mTuning.MinChanceOfElectrocution, mTuning.MaxChanceOfElectrocution, mTuning.RepairComplexity);
                }
            }


            // Stages start before the time is cached, and the start time is recorded right after,
            // so StopRepair measures from this moment.
            inst.StartStages();

            mRepairStartTime = SimClock.CurrentTime();
            ProgressMeter.GlowType glow = ProgressMeter.GlowType.Strong;

            // Glow on the progress meter follows skill level: with the default caps of 3 and 6,
            // level 2 gets no glow, level 4 a weak glow and level 6 or above a strong glow.
            if (repair.SkillLevel < kLevelCapForNoGlow)
            {
                glow = ProgressMeter.GlowType.None;
            }
            else if (repair.SkillLevel < kLevelCapForWeakGlow)
            {
                glow = ProgressMeter.GlowType.Weak;
            }

            // Fills the cache only when it is empty, so the value used for the meter below is the
            // same one StopRepair divides by.
            if (mRepairTime == -1)
            {
                GetRepairTime(actor);
            }

            // The computer-whiz path scales the cached time by the trait multiplier and cancels
            // any electrocution chosen above.
            if (isCpuWiz)
            {
                mRepairTime *= TraitTuning.ComputerWhizTraitRepairMultiplier;
                shouldElectrocute = false;
            }

            // The meter starts at the fraction already repaired; with 0.25 remaining it opens at
            // 0.75 and runs for the cached, already-scaled time.
            ProgressMeter.ShowProgressMeter(actor, 1 - mRepairPercentageRemaining, glow, mRepairTime);
            return !shouldElectrocute;
        }
        
        public void StopRepair(IActor actor)
        {
            // Ends a skill-driven repair session. It reduces the remaining fraction by the share
            // of the session that ran, clears the time cache, hides the meter and awards Handiness
            // points for the work done. On a full repair it asks the skill whether the object
            // should never break again before calling ObjectRepaired.
            float elapsedTime = SimClock.ElapsedTime(TimeUnit.Minutes, mRepairStartTime);
            float percentComplete = ((mRepairTime - elapsedTime)/ mRepairTime);

            // The old fraction is kept so the skill award below covers only the work done in this
            // session.
            float oldPercent = mRepairPercentageRemaining;
            mRepairPercentageRemaining *= percentComplete;
            mRepairTime = -1;
            if (mRepairPercentageRemaining < 0)
            {
                mRepairPercentageRemaining = 0;
            }
            bool succeededFullRepair = (mRepairPercentageRemaining == 0);
            ProgressMeter.HideProgressMeter(actor as Sim, succeededFullRepair);
            // GetElement may return null here; each use of the skill below checks for null.
            Handiness repair = actor.SkillManager.GetElement(SkillNames.Handiness) as Handiness;
            if (!actor.BuffManager.HasElement(BuffNames.InstantHandiness))
            {
                // Points are the fraction of the whole repair done this session times
                // RepairSkillGain: going from 1 down to 0.25 with a gain of 5 awards (1-0.25)*5 =
                // 3.75 points. InstantHandiness repairs award nothing.
                float pointsToAdd = (oldPercent - mRepairPercentageRemaining) * mTuning.RepairSkillGain;
                if (repair != null)
                {
                    repair.AddPoints(pointsToAdd);
                }
            }
            if (succeededFullRepair)
            {
                if (repair != null)
                {
                    // Set before ObjectRepaired runs, so a true result stops ObjectRepaired from
                    // scheduling a new breakage window.
                    mNeverBreakAgain = repair.ObjectRepaired(Owner, mRepairableType);
                }
                ObjectRepaired(actor);
            }
        }

        /// <summary>
        /// Gives the interaction one timed stage whose length is GetRepairTime for its actor. This
        /// fills the repair-time cache, which the next start call then reuses because the value is
        /// no longer -1.
        /// </summary>
        public void ConfigureStages(InteractionInstance inst)
        {
            TimedStage stage = new TimedStage(inst.GetInteractionName(), GetRepairTime(inst.InstanceActor), false, true, true);
            inst.Stages = new List<Stage>(new Stage[] { stage });
        }
        #endregion

        #region Core
        /// <summary>
        /// Runs at startup and attaches the repair-related interactions to the owning object; each
        /// interaction's own Test decides when it is offered.
        /// </summary>
        public override void OnStartup() 
        {
            Owner.AddInteraction(Replace.Singleton);
            Owner.AddInteraction(CallHandyMan.Singleton);
            Owner.AddInteraction(MournBrokenObject.Singleton);
            Owner.AddInteraction(Daycare.Tantrum.Singleton);
            Owner.AddInteraction(FairyRepair.Singleton);
            Owner.AddInteraction(AlienRepair.Singleton);
            Owner.AddInteraction(SyphonPower.Singleton);
            Owner.AddInteraction(ServoBotRepair.Singleton);
        }

        /// <summary>
        /// Adds the forced break and repair entries to the debug interaction list.
        /// </summary>
        public override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            debugInteractions.Add(DEBUG_ForceBreak.Singleton);
            debugInteractions.Add(DEBUG_ForceRepaired.Singleton);
        }

        // Called when an object with this component is loaded.
        public override void OnLoad()
        {
            // Reads tuning back through reflection from a public RepairableTuning property, if the
            // script object has one, so a loaded object uses that property's current value.
            // Without the property the earlier mTuning stays.
            System.Reflection.PropertyInfo info = mScriptObject.GetType().GetProperty("RepairableTuning");
            if (info != null)
            {
                mTuning = (Tuning)info.GetGetMethod().Invoke(mScriptObject, null);
            }
            // A loaded broken object gets its reaction broadcaster and broken-state handling
            // again. OnBroken is called with a null actor, so the broken sting sound plays without
            // any lot check.
            if (mBroken)
            {
                CreateBrokenReactionBroadcaster();
                OnBroken(null, true);
            }

        }

        /// <summary>
        /// Writes one child block under the component key holding only the broken flag and the
        /// break count; time windows, repair progress and the unbreakable flag are not exported.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            IPropertyStreamWriter child = writer.CreateChild(kRepairableComponentKey);
            child.WriteBool(kBrokenKey, mBroken);
            child.WriteInt32(kNumberOfBreaksKey, mNumberOfBreaks);
            writer.CommitChild();

            return true;
        }

        /// <summary>
        /// Reads the child block if present; without it the current state stays unchanged.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            IPropertyStreamReader child = reader.GetChild(kRepairableComponentKey);
            if (child != null)
            {
                // The defaults false and 0 apply when a key is missing, so an entry with no break
                // data imports as an intact object with no breaks.
                child.ReadBool(kBrokenKey, out mBroken, false);
                child.ReadInt32(kNumberOfBreaksKey, out mNumberOfBreaks, 0);
                if (mBroken)
                {
                    CreateBrokenReactionBroadcaster();
                    OnBroken(null, true);
                }
            }
            return true;
        }
        #endregion

        #region Update breakage
        /// <summary>
        /// Increments the number of breaks, for repair purposes
        /// </summary>
        public void ForceIncrementBreaks()
        {
            // Raises the break count, and with it ChanceOfBreak and TestReplace, without actually
            // breaking the object.
            mNumberOfBreaks++;
        }
        /// <summary>
        /// Break roll with no extra chance beyond the tuned one.
        /// </summary>
        public bool UpdateBreakage(Sim actor)
        {
            return UpdateBreakage(0, actor);
        }
        /// <summary>
        /// Rolls for breakage after a use and breaks the object on success. The chance is
        /// ChanceOfBreak plus the extra percent, then multiplied by the actor's luck buffs, the
        /// party multipliers and the dorm multiplier. Returns true only when the object broke
        /// during this call.
        /// </summary>
        public bool UpdateBreakage(int additionalChanceOfBreaking, Sim actor)
        {
            // An object with the unbreakable upgrade never rolls at all.
            if ((mScriptObject.Upgradable != null) && mScriptObject.Upgradable.Unbreakable)
            {
                return false;
            }
            if (!CanBreak())
            {
                return false;
            }
            // For example, start 5, increase 1 and three earlier breaks give 5+1*3 = 8, plus any
            // extra chance from the caller.
            float chanceOfObjectBreaking = ChanceOfBreak() + additionalChanceOfBreaking;
            // Actor-based multipliers apply only when a Sim is passed; a null actor skips buffs
            // and party checks but still gets the dorm multiplier.
            if (actor != null)
            {
                BuffManager buffs = actor.BuffManager;
                if (buffs.HasLuckyBuff())
                {
                    chanceOfObjectBreaking *= TraitTuning.FeelingLuckyTraitObjectBreakMultiplier;
                }
                if (buffs.HasUnluckyBuff())
                {
                    chanceOfObjectBreaking *= TraitTuning.FeelingUnluckyTraitObjectBreakMultiplier;
                }
                //Check whether a wild party is going on and whether this object is in it, then apply a tuning multiplier effect to increase the chance of breaking, if so.
                if (GameUtils.IsInstalled(ProductVersion.EP4))
                {
                    if (WildParty.IsObjectInvolvedInAParty(mScriptObject))
                    {
                        chanceOfObjectBreaking *= WildParty.kBreakageMultiplier;
                    }
                }
                if (GameUtils.IsInstalled(ProductVersion.EP9))
                {
                    if (WildParty.IsObjectInvolvedInAParty(mScriptObject))
                    {
                        chanceOfObjectBreaking *= JuiceKeggerParty.kPercentageMultiplierForObjectsBreaking;
                    }
                }
            }
            // On a dormitory lot the chance is multiplied by kDormLotBreakageMult; the 8 from the
            // example above becomes 8*0.25 = 2.
            if (mScriptObject.LotCurrent != null && mScriptObject.LotCurrent.IsDormitoryLot)
            {
                chanceOfObjectBreaking *= kDormLotBreakageMult;
            }
            // Tuning describes these values as percent chances, and the resulting float is passed
            // straight to the roll.
            if (RandomUtil.RandomChance(chanceOfObjectBreaking))
            {
                BreakObject(actor, false);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Breaks the object with no responsible Sim, so no trait reactions or trait tips fire.
        /// </summary>
        public void BreakObject()
        {
            BreakObject(null, true);
        }
        /// <summary>
        /// Puts the object into the broken state. The actor, if any, gets the failure reaction and
        /// the Handy trait tip; TV and computer broke events are sent; the flag is set, the break
        /// count rises and OnBroken runs. Calling it on an object that is already broken still
        /// raises the count again.
        /// </summary>
        public void BreakObject(Sim actor, bool startFx)
        {
            if (actor != null)
            {
                TraitFunctions.TraitReactionOnFailure(actor, ReactionSpeed.AfterInteraction, Origin.FromBreakingObject);
                if (actor.HasTrait(TraitNames.Handy))
                {
                    TraitTipsManager.ShowTraitTip(kHandyBrokenItemTraitTip, actor, TraitTipsManager.TraitTipCounterIndex.Handy, TraitTipsManager.kHandyCountOfBrokenAndRepairedItems);
                }
            }

            //Only send events on objects which are actually broken.
            if (mScriptObject is ITelevision)
            {
                EventTracker.SendEvent(EventTypeId.kTVBroke, null, mScriptObject);
            }
            if (mScriptObject is IComputer)
            {
                EventTracker.SendEvent(EventTypeId.kComputerBroke, null, mScriptObject);
            }

            // The count rises on every break, which raises the next ChanceOfBreak by
            // PercentChanceBreakIncrease.
            mBroken = true;
            mNumberOfBreaks++;

            CreateBrokenReactionBroadcaster();

            OnBroken(actor, startFx);
        }
        /// <summary>
        /// Hook run after the broken state is set (and again on load or import). The base version
        /// marks the object state changed and plays the broken sting. Subclasses can override it to
        /// add object-specific effects.
        /// </summary>
        protected virtual void OnBroken(Sim actor, bool startFx)
        {
            mScriptObject.ObjectStateChanged();
            if (actor != null)
            {
                // A break caused by a Sim the player doesn't control plays the sting only if the
                // selected Sim's home lot is this object's owner lot; otherwise the method returns
                // silently.
                if ((!actor.IsSelectable))
                {
                    Sim activeSim = PlumbBob.SelectedActor;
                    if (activeSim == null)
                    {
                        return;
                    }
                    Lot lot = activeSim.LotHome;
                    if (lot == null || lot != mScriptObject.GetOwnerLot())
                    {
                        return;
                    }
                }
            }
            Audio.StartObjectSound(mScriptObject.ObjectId, "sting_broken_object", false);
        }
        #endregion

        /// <summary>
        /// Debug break path; it uses the actor but skips the chance roll and the CanBreak check.
        /// </summary>
        public void DEBUGForceBreak(Sim actor)
        {
            BreakObject(actor, true);
        }

        #region Update chance of breaking
        /// <summary>
        /// The Replace interaction becomes available once the break chance reaches
        /// PercentWhenReplaceAvailable: with start 5, increase 1 and threshold 50, that happens
        /// after 45 breaks.
        /// </summary>
        public virtual bool TestReplace()
        {
            return (!mNeverBreakAgain && ChanceOfBreak() >= mTuning.PercentWhenReplaceAvailable);
        }
        /// <summary>
        /// Common end of every repair path. It plays a success sting for selectable actors, resets
        /// the remaining fraction to 1, clears the broken flag, sends the computer improvement
        /// event and schedules the next breakage window. It removes the reaction broadcaster and
        /// finally calls OnRepaired.
        /// </summary>
        protected void ObjectRepaired(IActor actor)
        {
            if (actor != null && actor.IsSelectable)
            {
                Audio.StartObjectSound(mScriptObject.ObjectId, "sting_repair_success", false);
            }
            
            // Resetting to 1 means the next break needs a full repair again.
            mRepairPercentageRemaining = 1;
            if (mScriptObject is IComputer)
            {
                EventTracker.SendEvent(EventTypeId.kComputerImprovement, null, mScriptObject);
            }

            mBroken = false;
            // An object just marked unbreakable keeps its old window; CanBreak already returns
            // false for it.
            if (!mNeverBreakAgain)
            {
                SetBreakageTick();
            }
            // A Handy repairer lowers the break count by one, which lowers future break chances.
            // ForceRepaired with a null actor skips this.
            if (actor != null && (actor as Sim).HasTrait(TraitNames.Handy))
            {
                mNumberOfBreaks--;
                TraitTipsManager.ShowTraitTip(kHandyBrokenItemTraitTip, actor as Sim, TraitTipsManager.TraitTipCounterIndex.Handy, TraitTipsManager.kHandyCountOfBrokenAndRepairedItems);
            }
            // Removed before OnRepaired, so Sims stop reacting to the object as broken before the
            // repaired events are sent.
            RemoveBrokenReactionBroadcaster();
            OnRepaired(actor);
        }

        /// <summary>
        /// Sends the alien-repair event when the actor's current interaction is AlienRepair,
        /// otherwise the generic repaired event. Subclasses can override it to add effects.
        /// </summary>
        protected virtual void OnRepaired(IActor actor)
        {
            if (actor != null && actor.CurrentInteraction is AlienRepair)
            {
                EventTracker.SendEvent(EventTypeId.kAlienRepaired, actor, Owner);
            }
            else
            {
                EventTracker.SendEvent(EventTypeId.kRepairedObject, actor, Owner);
            }
        }

        /// <summary>
        /// Force the object to be repaired.
        /// </summary>
        /// <param name="actor"></param>
        public virtual void ForceRepaired(IActor actor)
        {
            // Goes straight to ObjectRepaired, with no skill points and no Handiness check that
            // could make the object unbreakable.
            ObjectRepaired(actor);
        }

        /// <summary>
        /// Force the object to be repaired with no Sim doing the repair (a spell, a cheat, ...):
        /// no repair credit or trait tip goes to anyone.
        /// </summary>
        public void ForceRepaired()
        {
            ForceRepaired(null);
        }

        /// <summary>
        /// Indicates whether this repairable object can be repaired by a Handyman
        /// </summary>
        /// <returns></returns>
        public virtual bool CanBeRepairedByHandyman()
        {
            // Base answer for CallHandyMan's test; subclasses can return false to block the
            // handyman service.
            return true;
        }

        /// <summary>
        /// Force unbreakable.
        /// </summary>
        public void ForceSetUnbreakable()
        {
            // Only sets the flag; the current breakage window and broken state are left as they
            // are.
            mNeverBreakAgain = true;
        }
        /// <summary>
        /// False only when both the starting chance and the per-break increase are zero, the case
        /// where ChanceOfBreak is always zero; UpgradeUnbreakable hides itself then.
        /// </summary>
        public bool HasChanceOfBreaking()
        {
            if (mTuning.StartPercentChanceBreak == 0 && mTuning.PercentChanceBreakIncrease == 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// With the default 24 HoursUnbreakable, an object repaired now can first break 24 sim
        /// hours later.
        /// </summary>
        void SetBreakageTick()
        {
            mCanBeBrokenTime = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, mTuning.HoursUnbreakable);
        }

        /// <summary>
        /// Integer percent that grows by PercentChanceBreakIncrease for each recorded break, with
        /// no upper clamp here.
        /// </summary>
        int ChanceOfBreak()
        {
            return mTuning.StartPercentChanceBreak + (mTuning.PercentChanceBreakIncrease * mNumberOfBreaks);
        }

        /// <summary>
        /// Creates the broadcaster only once; a second break or a reload while one already exists
        /// keeps the existing broadcaster.
        /// </summary>
        void CreateBrokenReactionBroadcaster()
        {
            if (mBrokenBroadcaster == null)
            {
                mBrokenBroadcaster = new ReactionBroadcaster(mScriptObject, kBrokenBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(AddBrokenTopic));
            }
        }

        /// <summary>
        /// Broadcaster callback for each Sim it reaches. Every time, the Sim shows a dislike
        /// balloon with the object's thumbnail. The first time the broadcaster reaches a given Sim,
        /// that Sim also gets a complaint topic and a freak-out reaction.
        /// </summary>
        void AddBrokenTopic(Sim sim, ReactionBroadcaster broadcaster)
        {
            GameObject brokenObject = broadcaster.BroadcastingObject as GameObject;
            ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(brokenObject.GetThoughtBalloonThumbnailKey());
            balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
            sim.ThoughtBalloonManager.ShowBalloon(balloonData);
            // The broadcaster's first-time check ensures the topic and the freak-out reaction
            // happen once per Sim, not on every pass.
            if (broadcaster.IsFirstTime(sim))
            {
                string brokenTopic = brokenObject.BrokenTopic();
                if (brokenTopic != null)
                {
                    string topicName = "Complain About Broken " + brokenTopic;
                    ActiveTopic.AddToSim(sim, topicName, null);
                }
                sim.PlayReaction(ReactionTypes.FreakOut, brokenObject, ThoughtBalloonAxis.kDislike, ReactionSpeed.AfterInteraction);
            }
        }

        /// <summary>
        /// Disposes each broadcaster and nulls the field, so the null check in
        /// CreateBrokenReactionBroadcaster builds a fresh one on the next break.
        /// </summary>
        void RemoveBrokenReactionBroadcaster()
        {
            if (mBrokenBroadcaster != null)
            {
                mBrokenBroadcaster.Dispose();
                mBrokenBroadcaster = null;
            }
            if (mBrokenBroadcasterReact != null)
            {
                mBrokenBroadcasterReact.Dispose();
                mBrokenBroadcasterReact = null;
            }
        }
        #endregion

        #region Replace
        /// <summary>
        /// Skill-level caps for the progress-meter glow chosen in StartRepair; they are compared
        /// with strict less-than.
        /// </summary>
        [Tunable]
        [TunableComment("Sims below this skill level of handiness will have no glow on the progress meter.")]
        static int kLevelCapForNoGlow = 3;

        [Tunable]
        [TunableComment("Sims below this level but above NoGlow tunable will have a eak glow on the progress meter.")]
        static int kLevelCapForWeakGlow = 6;

        /// <summary>
        /// Multiplier applied last in UpdateBreakage on dormitory lots, after the luck and party
        /// multipliers.
        /// </summary>
        [Tunable]
        [TunableComment("This value is multiplied by the chance an object will break if the object is on a dorm lot before the breakage decision is made.")]
        static float kDormLotBreakageMult = 0.25f;

        /// <summary>
        /// 0-1 chance rolled by StartFairyRepair.
        /// </summary>
        [Tunable]
        [TunableComment("Percentage that fairy repair will succeed")]
        static float kFairyRepairSuccessRate = 0.8f;

        /// <summary>
        /// Wraps the replacement build so ReplaceInProgress is true throughout it and is cleared in
        /// the finally block, even if building the replacement throws.
        /// </summary>
        public static GameObject CreateReplaceObject(GameObject objToReplace)
        {
            try
            {
                ReplaceInProgress = true;
                return CreateReplaceObjectInternal(objToReplace);
            }
            finally
            {
                ReplaceInProgress = false;
            }
        }
        /// <summary>
        /// Builds a fresh copy of an object in the same place and moves its state across. It copies
        /// slotted items, design patterns and inventory and updates a seasonal lot marker. Only
        /// then is the old object destroyed. Returns null without touching the old object if the
        /// copy cannot be created.
        /// </summary>
        private static GameObject CreateReplaceObjectInternal(GameObject objToReplace)
        {
            IOverrideHandToolCloneObject overrideObject = objToReplace as IOverrideHandToolCloneObject;

            GameObject result;
            // Objects that implement IOverrideHandToolCloneObject build their own clone and are
            // then placed at the old position and facing. All others are created from the old
            // object's resource key at its position, level and facing.
            if (overrideObject == null)
            {
                result = GlobalFunctions.CreateObject(objToReplace.GetResourceKey(), objToReplace.Position, objToReplace.Level, objToReplace.ForwardVector) as GameObject;
            }
            else
            {
                result = overrideObject.HandToolCloneObject() as GameObject;
                if (result != null)
                {
                    result.SetPosition(objToReplace.Position);
                    result.SetForward(objToReplace.ForwardVector);
                }
            }

            // If creation fails the old object is still there, so the Replace interaction sees
            // null and charges nothing.
            if (result == null)
                return null;

            result.InitialDepreciation();

            // Copying slotted items must happen while both objects exist, before the old one is
            // destroyed below.
            objToReplace.CopySlotting(result);

            SortedList<string, bool> patterns = new SortedList<string, bool>();
            // The old object's design patterns are extracted and applied to the new object, so the
            // replacement keeps its look.
            SortedList<string, Complate> complatePatterns = Complate.ExtractPatterns(objToReplace.ObjectId, patterns);

            DesignModeSwap patternSetup = Complate.SetupDesignSwap(result.ObjectId, complatePatterns, false, patterns);
            if (patternSetup != null)
            {
                patternSetup.ApplyToObject();
            }

            // Moves contents only when the old object has an inventory.
            if (objToReplace.Inventory != null)
            {
                objToReplace.Inventory.MoveObjectsTo(result.Inventory);
            }

            result.OnReplace();

            // Only the first seasonal marker on the lot is told about the swap.
            SeasonalLotMarker[] objs = objToReplace.LotCurrent.GetObjects<SeasonalLotMarker>();
            if (objs.Length > 0)
            {
                objs[0].Replace(objToReplace, result);
            }

            // The old object is destroyed only after everything has been copied from it.
            objToReplace.Destroy();
            result.DoPostReachingValidSpatialConfiguration();
            return result;
        }

        /// <summary>
        /// Immediate interaction that buys a fresh copy of a charred or often-broken object for its
        /// current cost.
        /// </summary>
        public class Replace : ImmediateInteraction<IActor, GameObject>
        {
            #region Singleton
            class Definition : ImmediateInteractionDefinition<IActor, GameObject, Replace>
            {
                protected override string GetInteractionName(IActor a, GameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/ObjectComponents/RepairableComponent/Replace:ReplaceFor", target.Cost);
                }

                /// <summary>
                /// Offered only for objects with a positive cost that are not on a junkyard lot.
                /// The actor must be a Sim whose household owns the residential lot, the object
                /// must be safe to delete and not in a public or hidden residential room, and it
                /// must be charred or past its replace threshold. Lack of funds greys it out with a
                /// tooltip instead of hiding it.
                /// </summary>
                protected override bool Test(IActor a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    int cost = target.Cost;

                    // $0 items and junkyard lot items cannot be replaced
                    if (cost <= 0 || (target.LotCurrent.IsJunkyardLot))
                    {
                        return false;
                    }

                    Sim sim = a as Sim;
                    if (sim != null && sim.HouseholdOwnsResidentialLot(target.LotCurrent) &&
                        target.IsSafeToDelete() &&
                        !target.IsInPublicResidentialRoom && !target.IsInHiddenResidentialRoom)
                    {
                        // Charred objects qualify even without a repairable component; other
                        // objects need TestReplace to pass.
                        if (target.Charred || (target.Repairable != null && target.Repairable.TestReplace()))
                        {
                            if (cost > a.FamilyFunds)
                            {
                                greyedOutTooltipCallback = new GreyedOutTooltipCallback(NotEnoughMoneyTooltipCallback);
                                return false;
                            }

                            return true;
                        }
                    }

                    return false;
                }

                private static string NotEnoughMoneyTooltipCallback()
                {
                    return Localization.LocalizeString("Gameplay/ObjectComponents/RepairableComponent/Replace:NotEnoughMoney");
                }
            }
            #endregion Singleton

            #region Variablies
            /// <summary>
            /// Shared definition that OnStartup adds to every repairable object.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Cost taken once in Init, so the menu name and the amount charged both match the cost
            /// at the time the interaction was created.
            /// </summary>
            int CostToReplace;
            #endregion Variablies

            #region Overrides
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                CostToReplace = Target.Cost;
            }

            public override string GetInteractionName()
            {
                return Localization.LocalizeString("Gameplay/ObjectComponents/RepairableComponent/Replace:ReplaceFor", CostToReplace);
            }

            /// <summary>
            /// The Run method charges funds and sends the bought events only after a replacement
            /// was actually created.
            /// </summary>
            protected override bool Run()
            {
                GameObject newObj = CreateReplaceObject(Target);

                if (newObj == null)
                {
                    return false;
                }

                Repoman.FireTeleportEffect(newObj);

                // Money is taken from the actor's family funds; the Test already made sure the
                // cost was covered.
                Actor.ModifyFunds(-CostToReplace);

                EventTracker.SendEvent(EventTypeId.kBoughtObject, Actor, newObj);
                EventTracker.SendEvent(EventTypeId.kHighTechCollector, Actor, newObj);
                return true;
            }
            #endregion Overrides
        }
        #endregion

        #region UpgradeUnbreakable
        /// <summary>
        /// Base for per-object interactions that install the unbreakable upgrade. Stages come from
        /// the target's upgradable component using this component's UpgradeUnbreakable tuning. An
        /// outfit-switch helper is disposed whenever it is replaced or the interaction cleans up.
        /// </summary>
        public abstract class UpgradeUnbreakable<TObject> : Interaction<Sim, TObject>, IOutfitChangeInteraction, IInteractionInstance where TObject : GameObject
        {
            Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            /// <summary>
            /// Stage setup goes through the target's upgradable component, so the target must have
            /// one.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Target.Upgradable.ConfigureStages(this, UpgradeTuning, Upgrade.Unbreakable);
            }

            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return mSwitchOutfitHelper;
                }
                set
                {
                    // Setting the same helper again does nothing; setting a different one disposes
                    // the old helper first, so only one stays alive.
                    if (mSwitchOutfitHelper == value)
                    {
                        return;
                    }
                    if (mSwitchOutfitHelper != null)
                    {
                        mSwitchOutfitHelper.Dispose();
                    }
                    mSwitchOutfitHelper = value;
                }
            }

            /// <summary>
            /// Clearing the property disposes any helper left before the base cleanup runs.
            /// </summary>
            public override void Cleanup()
            {
                SwitchOutfitHelper = null;
                base.Cleanup();
            }

            /// <summary>
            /// Subclasses can override this to use other upgrade tuning.
            /// </summary>
            public virtual Handiness.UpgradeTuning UpgradeTuning
            {
                get { return Target.Repairable.mTuning.UpgradeUnbreakable; }
            }

            protected abstract class Definition<TInteraction> : InteractionDefinition<Sim, TObject, TInteraction> where TInteraction : InteractionInstance, new()
            {
                /// <summary>
                /// Hidden when the object can never break, is broken right now, or is already
                /// unbreakable.
                /// </summary>
                protected override bool Test(Sim a, TObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    RepairableComponent repairable = target.Repairable;
                    if (!repairable.HasChanceOfBreaking())
                    {
                        return false;
                    }
                    if (repairable.Broken || target.Upgradable.Unbreakable)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }
        #endregion

        #region CallHandyMan
        /// <summary>
        /// Interaction that hands the target to the phone's call-handyman interaction, so a
        /// repairman can be summoned for a broken object.
        /// </summary>
        public sealed class CallHandyMan : Interaction<IActor, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Without a phone in the actor's inventory the interaction fails and nothing is
                // queued.
                IPhone phone = Actor.Inventory.Find<IPhone>();
                if (phone == null)
                {
                    return false;
                }

                // The phone interaction receives the broken object as its only selected object and
                // inherits this interaction's priority, autonomy and cancel settings.
                InteractionInstance instance = phone.GetCallHandyManSingleton().CreateInstance(phone, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                instance.SelectedObjects = new List<object>();
                instance.SelectedObjects.Add(Target);
                // Pushed as a continuation so the phone call follows on from this interaction in
                // the queue.
                Actor.InteractionQueue.PushAsContinuation(instance, false);
                return true;
            }

            class Definition : InteractionDefinition<IActor, GameObject, CallHandyMan>, CleanableComponent.INeatUsableWhileObjectIsDirty
            {
                protected override string GetInteractionName(IActor a, GameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/ObjectComponents/RepairableComponent:CallHandyman", Sims3.Gameplay.Services.Repairman.GetServiceTuning.kCost);
                }

                /// <summary>
                /// Ordinary objects must be broken, accept a handyman and not stand on a community
                /// lot. Results from both branches are then blocked in public or hidden residential
                /// rooms. Families that cannot pay the service cost see an insufficient-funds
                /// tooltip.
                /// </summary>
                protected override bool Test(IActor a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    bool result;
                    Sim targetSim = target as Sim;
                    // A Sim target with the Frankenstein flag is handled as the repair target:
                    // another Sim may call for it only while it has the ShortOut buff, and it
                    // cannot call for itself.
                    if (targetSim != null && targetSim.SimDescription.IsFrankenstein)
                    {
                        // if the target is shorted out, let another sim call the handyman
                        result = targetSim.BuffManager.HasElement(BuffNames.ShortOut) && a != targetSim;
                    }
                    else
                    {
                        // This branch reads the target's Repairable, so it must exist for non-Sim
                        // targets.
                        result = target.Repairable.Broken && target.Repairable.CanBeRepairedByHandyman() && !target.LotCurrent.IsCommunityLot;
                    }

                    if (result && (target.IsInPublicResidentialRoom || target.IsInHiddenResidentialRoom))
                    {
                        result = false;
                    }

                    if (result && (a.FamilyFunds < Sims3.Gameplay.Services.Repairman.GetServiceTuning.kCost))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizationHelper.InsufficientFunds);
                        result = false;
                    }

                    return result;
                }
            }
        }
        #endregion

        #region Mourn Object
        /// <summary>
        /// Lets a Sim with the Frankenstein flag mourn a broken electrical object: it routes near
        /// the object, shows a scream balloon and plays a crying animation sequence.
        /// </summary>
        sealed class MournBrokenObject : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            class Definition : InteractionDefinition<Sim, IGameObject, MournBrokenObject>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // All three conditions must hold: broken, electrical, and a Frankenstein
                    // actor.
                    return target.Repairable.Broken && target.Repairable.mRepairableType == RepairableType.Electrical && a.SimDescription.IsFrankenstein;
                }
            }

            protected override bool Run()
            {
                Route r = Actor.CreateRoute();
                // Routes to a spot 1 to 3 units from the object in its room, preferring spots away
                // from other Sims and facing the object.
                r.PlanToPointRadialRange(Target.Position, 1.0f, 3.0f, RouteDistancePreference.PreferFarthestFromOtherActors, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] { Target.RoomId });
                if (!Actor.DoRoute(r))
                    return false;

                // Checked again after routing, since the object may have been repaired while the
                // Sim was walking.
                if (!Target.Repairable.Broken)
                {
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();
                // Monster Cry Screaming FX
                ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
                balloonData.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                balloonData.mPriority = ThoughtBalloonPriority.Medium;
                Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                Actor.PlaySoloAnimation("a_react_cry_start", true);
                Actor.PlaySoloAnimation("a_react_cry_loop", true);
                Actor.PlaySoloAnimation("a_react_cry_stop", true);
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
        }
        #endregion

        #region FairyRepair
        /// <summary>
        /// Player-directed fairy repair. The Sim turns into fairy form through a temporary
        /// transformer object, runs the object's repair animation while StartFairyRepair's roll
        /// decides success, then turns back. The object itself supplies the routing slots,
        /// animation names and effects through IFairyRepairable. After a load the wand effect is
        /// re-parented to the Sim's hand.
        /// </summary>
        sealed class FairyRepair : Interaction<Sim, IGameObject>, Sims3.SimIFace.IPersistPostLoad
        {
            [Tunable]
            [TunableComment("Minimum fairy skill level requirement for the fairy repair interaction")]
            public static int kRequiredFairySkillLevel = 3;

            public static readonly InteractionDefinition Singleton = new Definition();
            bool mIsLeftHanded = false;

            class Definition : InteractionDefinition<Sim, IGameObject, FairyRepair>, IHasTraitIcon
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Conditions are checked in order: never autonomous; the object must be broken
                    // and the actor a fairy at or above the required fairy-magic level; no
                    // FairyAuraFailure buff; finally the object must implement IFairyRepairable
                    // and pass its own repairCheck, which may set the tooltip.
                    IFairyRepairable fairyRepairable = target as IFairyRepairable;

                    if (isAutonomous)
                    {
                        return false;
                    }

                    if (!target.Repairable.Broken || !a.SimDescription.IsFairy
                        || a.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < kRequiredFairySkillLevel)
                    {
                        return false;
                    }

                    if (a.BuffManager.HasElement(BuffNames.FairyAuraFailure))
                    {
                        return false;
                    }

                    if (fairyRepairable == null || !fairyRepairable.repairCheck(a, target, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/ObjectComponents/RepairableComponent/Repair:FairRepair");
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }

            /// <summary>
            /// Uses the ordinary single timed stage, so the stage length is this actor's
            /// skill-based repair time.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Target.Repairable.ConfigureStages(this);
            }
            VisualEffect mFairyEffect = null;


            /// <summary>
            /// Position and facing saved just before the transformation, so the Sim can be put back
            /// exactly after each transform animation.
            /// </summary>
            Vector3 mActorPosition;
            Vector3 mActorFwd;


            /// <summary>
            /// Wing colour for the effect, replaced in Run by the actor's own fairy wing colour.
            /// </summary>
            private Vector3 mWingColor = new Vector3(1f,0,0);

            /// <summary>
            /// Script-event handler during the transform-in animation. It hides the Sim and moves
            /// the wand effect from the transformer object to the Sim's left or right hand, based
            /// on the handedness recorded in Run, then restarts it.
            /// </summary>
            void FairyEnterRepair(StateMachineClient smc, IEvent evt)
            {
                Actor.SetOpacity(0, 0); // turn off the Sim for the transformation
                if (mIsLeftHanded)
                {
                    // parent fairy wand to the Sim
                    mFairyEffect.ParentTo(Actor, Sim.FXJoints.LeftHand);
                }
                else
                {
                    mFairyEffect.ParentTo(Actor, Sim.FXJoints.RightHand);
                }
                mFairyEffect.SetFloatParams(2, new float[] { 1f });
                mFairyEffect.SetFloatParams(5, new float[] { 1f });
                mFairyEffect.SetNeverHide(true);
                mFairyEffect.Start(VisualEffect.TransitionType.HardTransition);
            }

            /**
             * @brief On transition to the "TransformOutExit" state, we restart 
             * the particle effect. Then, once done, we jump to the vfx_SimFairyRepairExit
             * state.
             */
            void FairyExitStart(StateMachineClient smc, IEvent evt)
            {
                // Restarts the wand effect when the transform-out animation reaches its exit-start
                // event.
                mFairyEffect.Start(VisualEffect.TransitionType.HardTransition);
            }

            /**
             * @brief Upon transitioning to the vfx_SimFairyRepairExit state, turn the Sim
             * opaque, set his position and forward to the original values recorded at the 
             * start of the interaction by looking at his position and forward at that time, 
             * then just make sure his status is not animating. This will be the end of our statemachine.
             */
            void FairyExitRepair(StateMachineClient smc, IEvent evt)
            {
                // Check to see if we have a fake occult active, if not dispose of the Fairy Effect.
                OccultImaginaryFriend imaginaryFriend;
                // A Sim with a non-real imaginary-friend occult only refreshes its visibility and
                // returns early; the wand effect is then left for Cleanup to dispose, and the
                // position is not restored here.
                if (OccultImaginaryFriend.TryGetOccultFromSim(Actor, out imaginaryFriend))
                {
                    if (!imaginaryFriend.IsReal)
                    {
                        imaginaryFriend.RefreshVisibility(true);
                        return;
                    }
                }

                if (mFairyEffect != null)
                {
                    mFairyEffect.Dispose();
                    mFairyEffect = null;
                }
                // Puts the Sim back where it stood before the first transformation, since the
                // animations may have moved it.
                Actor.SetPosition(mActorPosition);
                Actor.SetForward(mActorFwd);
                Actor.SetOpacity(1, 0); // turn the Sim back on
            }

            /// <summary>
            /// Run routes to the object, then plays transform-in, the repair loop and
            /// transform-out. It returns the repair loop's result, which stays false when the
            /// success roll fails.
            /// </summary>
            protected override bool Run()
            {
                IFairyRepairable fairyRepairable = Target as IFairyRepairable;

                if (fairyRepairable == null)
                {
                    return false;
                }
                // Default actor name used to play the repair loop and exit states, unless the
                // target is a tattoo chair that supplies another name.
                String coven = "x";
                Sims3.Gameplay.Skills.Tattooing.ITattooChair tattooChair = Target as Sims3.Gameplay.Skills.Tattooing.ITattooChair;
                if( tattooChair != null )
                {
                    coven = tattooChair.GetTattooerActor();
                }

                // Set up a route.
                Slot[] routingSlots = fairyRepairable.RepairRountingSlots();
                Route r = Actor.CreateRoute();

                // Prefers the object's own repair slots and falls back to a spot 0.5 to 1 unit
                // away in the object's room.
                RoutePlanResult result = r.PlanToSlot(Target, routingSlots);
                if (!result.Succeeded())
                {
                    result = r.PlanToPointRadialRange(Target.Position, 0.5f, 1f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] { Target.RoomId });
                }

                // We do not follow through with the repair and animation if route fails, if the object is not
                // broken, or if the object is already in use.
                if (!Actor.DoRoute(r) || !Target.Repairable.Broken)
                {
                    return false;
                }
                // The object must be broken after routing and not in use by anyone else.
                if (Target.InUse)
                {
                    return false;
                }

                mActorPosition = Actor.Position;
                mActorFwd = Actor.ForwardVector;

                StandardEntry();
                // Stays false unless the repair loop actually runs and succeeds, so a failed roll
                // returns false.
                bool woreRepairSucceeded = false;
                string vfx_SimFairyRepairState = fairyRepairable.JazzStateMachineName();
                fairyRepairable.JazzEnterState();
                string vfx_RepairLoopState = fairyRepairable.JazzLoopState();
                string vfx_SimFairyRepairExit = fairyRepairable.JazzExitState();

                // Set up. Hide the PlumbBob and the progress meter.
                if (Actor.IsActiveSim)
                {
                    PlumbBob.HidePlumbBob();
                }
                ProgressMeter.HideProgressMeter(Actor, true);

                // We are actually only using the fairy-Sim's wand, so remove the fairy-Sim's body from the wand here.
                if (mFairyEffect != null)
                {
                    // Disposes any wand effect left from before, since a new one is created below.
                    mFairyEffect.Dispose();
                }

                // The fairy occult is read without a null check; the Test already required the
                // actor to be a fairy.
                OccultFairy of = Actor.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) as OccultFairy;
                mWingColor = of.GetWingFxColor();

                // Fairies whose wing colour falls in the subtractive range get the dark variant of
                // the flight effect.
                if (of.IsColorInSubtractiveRange())
                {
                    mFairyEffect = VisualEffect.Create("ep7FairyFlightDrk_main");
                }
                else
                {
                    mFairyEffect = VisualEffect.Create("ep7FairyFlight_main");
                }

                // Create an object with transform into fairy.  This will
                // drive the sim using the canned animation and event triggers.
                IGameObject transformer = GlobalFunctions.CreateObject("accessoryFairyTrueForm", ProductVersion.EP7, Actor.Position, Actor.Level, Actor.ForwardVector);

                // The effect is coloured with the wing colour and attached to the temporary
                // transformer object until the transform-in event moves it to the Sim's hand.
                mFairyEffect.SetEffectColorScale(mWingColor);

                mFairyEffect.ParentTo(transformer, (Slot)831137836u); // parent fairy wand transformerl, effect will follow it.
                mFairyEffect.Start(VisualEffect.TransitionType.HardTransition);

                // Handedness is recorded so FairyEnterRepair and PersistPostLoad attach the wand
                // to the matching hand.
                if (fairyRepairable.IsLeftHanded())
                {
                    mIsLeftHanded = true;
                }
                else
                {
                    mIsLeftHanded = false;
                }
                //Our vfx will control transform in
                AcquireStateMachine("fairytrueform"); // get the "interactionObject" statemachine
                // The transform state machine needs the Sim, the transformer object and the wand
                // effect bound to its actor names before any state is entered.
                SetActor("x", Actor);               // map the name "x" to our Sim
                SetActor("fairytrueform", transformer); // map the name "interactionObject" to our temp transformer object
                SetEffectActor("fairyTrueFormFX", mFairyEffect); // map name to particle effect

                // The handler is registered before entering the state, so the transform-in event
                // moves the effect into the Sim's hand during the animation.
                AddOneShotScriptEventHandler(101 /*FairyRepairEnter*/, FairyEnterRepair);

                EnterState("x", "TransformInto"); // start playing "TransformInto" in the "x" statemachine
                AnimateSim("TransformIntoExit"); // Play any exit animations for holding the fairy wand (needed when using transition=kALTERNATESTATEINTERPOLATION).

                // The transform state machine is released before the object's own repair state
                // machine is acquired below.
                mCurrentStateMachine.Dispose(); // release the "x" statemachine

                transformer.Destroy(); // destroy transformer
                transformer = null;

                // Puts the Sim back at the saved spot after the transform-in animation.
                Actor.SetPosition(mActorPosition);
                Actor.SetForward(mActorFwd);

                // We continue to use the fairy wand effect after the transformation. The effect will be controled
                // by the Sim.

                AcquireStateMachine(vfx_SimFairyRepairState); // set up the fairytrueform/VFX_SimFairyRepair statemachine.
                // The object sets its own parameters on the repair state machine before any repair
                // animation plays.
                fairyRepairable.JazzSetParam(mCurrentStateMachine, Actor, Target);
                if (Actor.SkillManager.SkillMeter != null)
                {
                    Actor.SkillManager.SkillMeter.HideMeter();
                }
                
                fairyRepairable.StartRepairVFX();
                // Starts the repair session and rolls success; the loop state animates whether or
                // not the roll passed.
                bool fairyRepair = Target.Repairable.StartFairyRepair(this);
                Animate(coven, vfx_RepairLoopState);

                // On success the Sim loops until the interaction exits, and StopFairyRepair then
                // decides from the elapsed time whether the object is fully repaired. A partial
                // repair leaves the remaining fraction lowered for the next session.
                if (fairyRepair)
                {
                    OccultFairy.AdjustAuraPowerMultiplier(Actor, this);
                    BeginCommodityUpdates();
                    // RepairUpdate runs on each loop pass to keep the wand effect coloured and
                    // visible.
                    woreRepairSucceeded = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(RepairUpdate), mCurrentStateMachine);
                    EndCommodityUpdates(woreRepairSucceeded);
                    Animate(coven, vfx_SimFairyRepairExit);
                    // The repair effect is stopped only when the object was fully repaired.
                    if (Target.Repairable.StopFairyRepair(Actor))
                    {
                        fairyRepairable.StopRepairVFX();
                    }
                }
                else
                {
                    // After a failed roll the exit animation plays but StopFairyRepair is never
                    // called, so the object stays broken and the repair-time cache keeps the value
                    // StartFairyRepair filled in.
                    Animate(coven, vfx_SimFairyRepairExit);
                }

                // We use "x" again to Transition the Sim back. This is just an easy way to reuse
                // the state machine/events from the VFX_SimFairyHeal resource.

                // Set Transform position in front of Sim.
                transformer = GlobalFunctions.CreateObject("accessoryFairyTrueForm", ProductVersion.EP7, Actor.Position, Actor.Level, Actor.ForwardVector);
                // A second temporary transformer is created where the Sim now stands, and the wand
                // effect is attached to it for the transform back.
                mFairyEffect.ParentTo(transformer, (Slot)831137836u);
                mFairyEffect.Stop(VisualEffect.TransitionType.HardTransition);

                //We want the normal transistion out, so just re-aquire state machine and map the disposeable object.
                mCurrentStateMachine.Dispose();

                // The transform state machine is acquired again with the same bindings, so the
                // transform-out state can reuse the transform events.
                AcquireStateMachine("fairytrueform"); // get the "interactionObject" statemachine
                SetActor("x", Actor);               // map the name "x" to our Sim
                SetActor("fairytrueform", transformer); // map the name "interactionObject" to our temp transformer object
                SetEffectActor("fairyTrueFormFX", mFairyEffect); // map name to particle effect

                // Both handlers are registered before entering the state: one restarts the effect,
                // the other disposes it and restores the Sim.
                AddOneShotScriptEventHandler(111/*FairyRepairExitStart*/, FairyExitStart);
                AddOneShotScriptEventHandler(102/*FairyRepairExit*/, FairyExitRepair);

                EnterState("x", "TransformOut");

                // Both outcomes play the same exit animation; a failure also adds a gloomy
                // reaction and a failure notice for a selectable Sim.
                if (fairyRepair)
                {
                    AnimateSim("TransformOutExit");
                }
                else
                {
                    AnimateSim("TransformOutExit");
                    Actor.PlayReaction(ReactionTypes.Gloomy, ReactionSpeed.NowOrLater);

                    Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/ObjectComponents/RepairableComponent/Repair:FailedFairyRepair", Actor), NotificationStyle.kSystemMessage, Actor.ObjectId, Target.ObjectId);
                }

                transformer.Destroy(); // destroy transformer
                transformer = null;

                // Cleanup.
                if (Actor.IsActiveSim)
                {
                    PlumbBob.ShowPlumbBob();
                }

                StandardExit();


                // Returns the loop result, not whether the object ended up repaired.
                return woreRepairSucceeded;
            }

            /// <summary>
            /// Loop callback for each repair pass; it keeps reapplying the wing colour, the float
            /// params and never-hide to the wand effect.
            /// </summary>
            public void RepairUpdate(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                mFairyEffect.SetEffectColorScale(mWingColor);
                mFairyEffect.SetFloatParams(2, new float[] { 1f });
                mFairyEffect.SetFloatParams(5, new float[] { 1f });
                mFairyEffect.SetNeverHide(true);
            }

            /// <summary>
            /// Disposes the wand effect and the current state machine before base cleanup, covering
            /// interactions that exit early.
            /// </summary>
            public override void Cleanup()
            {
                if (mFairyEffect != null)
                {
                    mFairyEffect.Dispose();
                    mFairyEffect = null;
                }

                if (mCurrentStateMachine != null)
                {
                    mCurrentStateMachine.Dispose();
                    mCurrentStateMachine = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// After a load the effect is re-parented to the recorded hand and its colour and
            /// parameters reapplied, if it still exists.
            /// </summary>
            public void PersistPostLoad()
            {
                if (mFairyEffect != null)
                {
                    if (mIsLeftHanded)
                    {
                        // parent fairy wand to the Sim
                        mFairyEffect.ParentTo(Actor, Sim.FXJoints.LeftHand);
                    }
                    else
                    {
                        mFairyEffect.ParentTo(Actor, Sim.FXJoints.RightHand);
                    }

                    mFairyEffect.SetEffectColorScale(mWingColor);
                    mFairyEffect.SetFloatParams(2, new float[] { 1f });
                    mFairyEffect.SetFloatParams(5, new float[] { 1f });
                    mFairyEffect.SetNeverHide(true);
                }
            }
        }
        #endregion

        #region AlienRepair
        /// <summary>
        /// Lets an evolved alien repair a broken object with a short scan animation. Success is not
        /// rolled, and the object is force-repaired after a fixed timed loop.
        /// </summary>
        sealed class AlienRepair : Interaction<Sim, IGameObject>
        {
            /// <summary>
            /// Brain power strictly below this value greys out the interaction with a tooltip
            /// instead of hiding it.
            /// </summary>
            [Tunable]
            [TunableComment("The minimum amount of ABP in order to do alien repair.")]
            static int kMinBrainPower = -75;

            [Tunable]
            [TunableComment("The radial range the Alien will route to do the repair.")]
            static float[] kRadialRouteRange = new float[] { 1f, 3f };

            [Tunable]
            [TunableComment("How long the repair will take in Sim minutes.")]
            static int kRepairTime = 5;

            [Tunable]
            [TunableComment("The alien will play one of these reactions after repairing the object.")]
            static ReactionTypes[] kRepairReactions = new ReactionTypes[] { ReactionTypes.Cheer, ReactionTypes.PumpFist };

            public static readonly InteractionDefinition Singleton = new Definition();

            class Definition : InteractionDefinition<Sim, IGameObject, AlienRepair>
            {
                /// <summary>
                /// Shown only for evolved aliens on broken objects they may service; the
                /// brain-power check comes last, so its tooltip appears only when the other
                /// conditions pass.
                /// </summary>
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SimDescription.IsAlienEvolved && target.IsServiceableBySim(a) && target.Repairable.Broken)
                    {
                        if (a.Motives.GetValue(CommodityKind.AlienBrainPower) < kMinBrainPower)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/ActorSystems/Alien:NotEnoughBrainPowerTooltip", a));
                            return false;
                        }

                        return true;
                    }

                    return false;
                }

                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/ActorSystems/Alien:AlienRepairInteractionName");
                }
            }

            private VisualEffect mRepairEffect;

            /// <summary>
            /// Routes within the tuned radial range and fails if routing fails or the object is in
            /// use.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadialRangeAndCheckInUse(Target, kRadialRouteRange[0], kRadialRouteRange[1]))
                    return false;

                RepairableComponent repairableComponent = Target.Repairable;
                // Checked again after routing, since the object may have been repaired in the
                // meantime.
                if (!repairableComponent.Broken)
                {
                    return false;
                }

                EnterStateMachine("AlienRepair", "Enter", "x");
                StandardEntry();

                ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
                balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                balloonData.Duration = ThoughtBalloonDuration.Long;
                balloonData.mPriority = ThoughtBalloonPriority.Medium;
                Actor.ThoughtBalloonManager.ShowBalloon(balloonData);

                // Animation events 101 and 102 start and stop the hand scan effect aimed at the
                // target.
                AddOneShotScriptEventHandler(101u, StartEffects);
                AddOneShotScriptEventHandler(102u, StopEffects);

                AnimateSim("AlienRepair");
                BeginCommodityUpdates();

                // Runs for the tuned number of sim minutes with no progress meter or skill effect.
                DoTimedLoop(kRepairTime, ExitReason.Finished);

                EndCommodityUpdates(true);
                Actor.ThoughtBalloonManager.KillBalloon(balloonData);
                // Passing the actor while this interaction is still current makes OnRepaired send
                // the alien-repair event instead of the generic one.
                repairableComponent.ForceRepaired(Actor);
                AnimateSim("Exit");
                StandardExit();
                Actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(kRepairReactions), ReactionSpeed.AfterInteraction);
                return true;
            }

            /// <summary>
            /// Creates the scan effect on the Sim's right hand with its attractor at the target,
            /// and keeps it in a field so StopEffects and Cleanup can reach it.
            /// </summary>
            private void StartEffects(StateMachineClient smc, IEvent evt)
            {
                mRepairEffect = VisualEffect.Create("ep8AlienRepairObjectScan");

                mRepairEffect.ParentTo(Actor, Sim.FXJoints.RightHand);
                mRepairEffect.SetAttractorLocation(Target.Position, 1f);
                mRepairEffect.Start();
            }

            private void StopEffects(StateMachineClient smc, IEvent evt)
            {
                if (mRepairEffect != null)
                {
                    mRepairEffect.Stop();
                }
            }

            public override void Cleanup()
            {
                if (mRepairEffect != null)
                {
                    mRepairEffect.Dispose();
                    mRepairEffect = null;
                }
                base.Cleanup();
            }
        }
        #endregion
        #region EP11 CPU-Wiz Support
        /// <summary>
        /// Lets a robot Sim drain power from a working electrical object: it routes in front of the
        /// object, loops until its battery is full or the time limit passes, and may break the
        /// object afterwards.
        /// </summary>
        public sealed class SyphonPower : Interaction<Sim, IGameObject>
        {
            #region SyphonPower Tunables
            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Seconds that the interaction should run.")]
            static float kMaxTimeToRun = 10;

            /// <summary>
            /// 0-1 chance rolled once after the drain ends, and only while the object can break.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0 - 1  Description:  Chance of the item breaking.")]
            static float kChanceOfBreaking = .15f;

            [Tunable]
            [TunableComment("Range:  0 - 50  Description:  How close should we try to get to syphon.")]
            static float kMinRouteDistance = 1f;

            [Tunable]
            [TunableComment("Range:  0 - 50  Description:  How far should we try to get to syphon.")]
            static float kMaxRouteDistance = 2f;
            #endregion

            /// <summary>
            /// Shared definition that OnStartup adds to every repairable object.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, IGameObject, SyphonPower>
            {
                /// <summary>
                /// Hidden for non-robot actors, non-electrical objects and broken objects. An
                /// object in use greys it out with a tooltip. Autonomous use is allowed only when
                /// the robot has a low or depleted battery buff.
                /// </summary>
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    if (!a.SimDescription.IsEP11Bot)
                    {
                        return false;
                    }

                    if (target.Repairable.ObjectRepairableType != Sims3.Gameplay.ObjectComponents.RepairableComponent.RepairableType.Electrical)
                    {
                        return false;
                    }

                    if (target.InUse)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/SyphonPower:NotWhileInUse"));
                        return false;
                    }

                    if (target.Repairable.Broken)
                    {
                        return false;
                    }

                    if (isAutonomous && !a.BuffManager.HasElement(BuffNames.BatteriesRunningLow) && !a.BuffManager.HasElement(BuffNames.BatteriesDepleted))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/ObjectComponents/RepairableComponent/Repair:SyphonPower");
                }
            }

            /// <summary>
            /// Routing is tried with the normal maximum distance first and then with double the
            /// distance before giving up.
            /// </summary>
            protected override bool Run()
            {
                // try the further distance first if needed.
                if (!RouteToSyphon(Actor, Target, kMaxRouteDistance) && 
                    !RouteToSyphon(Actor, Target, kMaxRouteDistance*2))
                    return false;


                // Checked again after routing, since another Sim may have started using the
                // object.
                if (Target.InUse)
                {
                    return false;
                }

                StandardEntry();
                EnterStateMachine("SyphonPower", "Enter", "x");

                // Hover-form robots set the hover animation parameter; other forms, or Sims
                // without robot data, leave it unset.
                CASRobotData data = Actor.SimDescription.SupernaturalData as CASRobotData;
                if (data != null)
                {
                    SetParameter("isHover", data.Form == RobotForms.Hover);
                }
                
                BeginCommodityUpdates();
                AnimateSim("Loop");

                // CheckForFinish ends the loop; the result of DoLoop becomes the interaction's
                // result.
                bool result = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(CheckForFinish), mCurrentStateMachine);

                EndCommodityUpdates(result);
                AnimateSim("Exit");
                StandardExit();

                // BreakObject is called directly, so only CanBreak gates it here, unlike the
                // unbreakable-upgrade check inside UpdateBreakage.
                if (Target.Repairable.CanBreak() && RandomUtil.RandomChance01(kChanceOfBreaking))
                {
                    Target.Repairable.BreakObject();
                }

                return result;
            }


            /// <summary>
            /// Plans and walks a route to a point between kMinRouteDistance and maxDistance from
            /// the target, inside a cone around the target's forward vector, facing the object.
            /// Returns false if the walk fails.
            /// </summary>
            public bool RouteToSyphon(Sim watcher, IGameObject target, float maxDistance)
            {
                Route r3 = watcher.CreateRoute();

                RouteDestinations.RadialRangeDestination destination = new RouteDestinations.RadialRangeDestination();
                // The cone vector is the target's forward direction, so the robot ends up in front
                // of the object.
                destination.mConeVector = target.ForwardVector;
                destination.mfPreferredSpacing = .5f;
                destination.mFacingPreference = RouteOrientationPreference.TowardsObject;
                destination.mCenterPoint = target.Position;
                destination.mfMinRadius = kMinRouteDistance;
                destination.mfMaxRadius = maxDistance;
                // Cone angle of π/2 radians around the forward vector.
                destination.mfConeAngle = (float)Math.PI / 2;
                destination.mTargetObject = target;

                r3.AddDestination(destination);
                // Mood transitions and swimming are allowed, so the route is not limited to dry
                // ground.
                r3.SetOption(Route.RouteOption.AllowGetMoodTransitions, true);
                r3.SetOption(Route.RouteOption.AllowSwimming, true);
                r3.Plan();

                if (!watcher.DoRoute(r3))
                    return false;

                return true;
            }

            /// <summary>
            /// Loop callback for each pass: it adds a Finished exit reason once the loop's lifetime
            /// exceeds kMaxTimeToRun or the battery motive is at maximum.
            /// </summary>
            void CheckForFinish(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                // For example, with the default limit of 10 the loop ends on the first pass after
                // its lifetime passes 10, unless the battery fills first.
                if (ld.mLifeTime > kMaxTimeToRun || Actor.Motives.IsMax(CommodityKind.BatteryPower))
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
        }

        #endregion
        #region Ep12 ServoBot Support
        /// <summary>
        /// Lets a Sim repair a broken object with a fixed timed animation, then credits Handiness
        /// if the Sim has the skill. When started from a social, it queues itself for the next
        /// broken object on the Sim's home lot.
        /// </summary>
        public sealed class ServoBotRepair : Interaction<Sim, IGameObject>
        {
            [Tunable]
            [TunableComment("The radial range the ServoBot will route to do the repair.")]
            static float[] kRadialRouteRange = new float[] { 1f, 3f };

            [Tunable]
            [TunableComment("How long the repair will take in Sim minutes.")]
            static int kRepairTime = 5;

            public static readonly InteractionDefinition Singleton = new Definition();

            class Definition : InteractionDefinition<Sim, IGameObject, ServoBotRepair>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    // Offered on any broken object the Sim may service; no skill or trait is
                    // required.
                    if (target.IsServiceableBySim(a) && target.Repairable.Broken)
                    {
                        return true;
                    }

                    return false;
                }

                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/ActorSystems/ServoBot:ServoBotRepairInteractionName");
                }
            }

            /// <summary>
            /// Marks a repair started from a social; only those chain on to the next broken object
            /// in CheckAutoRepair.
            /// </summary>
            public bool mFromSocial = false;

            /// <summary>
            /// The Run method routes within range, checks the object is still broken, runs the
            /// timed animation and force-repairs the object.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadialRangeAndCheckInUse(Target, kRadialRouteRange[0], kRadialRouteRange[1]))
                    return false;

                RepairableComponent repairableComponent = Target.Repairable;
                if (!repairableComponent.Broken)
                {
                    return false;
                }

                // A Sim with the AbilityToLearnChip trait gains the Handiness skill before the
                // repair, so the credit below has a skill to land on.
                if (Actor.TraitManager.HasElement(TraitNames.AbilityToLearnChip))
                {
                    Actor.SkillManager.AddElement(SkillNames.Handiness);
                }

                EnterStateMachine("ServoBotRepair", "Enter", "x");
                StandardEntry();

                AnimateSim("ServoBotRepair");
                BeginCommodityUpdates();

                DoTimedLoop(kRepairTime, ExitReason.Finished);

                EndCommodityUpdates(true);
                // Repaired through ForceRepaired, so the remaining fraction, breakage window,
                // Handy adjustment and repaired event all follow ObjectRepaired.
                repairableComponent.ForceRepaired(Actor);

                // Credit is given after the repair, and the Handiness return value is not stored,
                // so this path never sets the unbreakable flag on the object.
                Handiness handiness = Actor.SkillManager.GetElement(SkillNames.Handiness) as Handiness;
                if (handiness != null)
                {
                    handiness.ObjectRepaired(Target as GameObject, Target.Repairable.ObjectRepairableType);
                }

                AnimateSim("Exit");
                StandardExit();

                // The next repair is queued only after this one has fully finished.
                CheckAutoRepair();
                
                return true;
            }

            /// <summary>
            /// Ends the chain when the repair did not come from a social, the Sim has no home lot
            /// or the lot has no broken object left. Otherwise it queues a user-directed repair of
            /// the next broken object with the same flag, so the chain continues until nothing
            /// broken remains.
            /// </summary>
            private void CheckAutoRepair()
            {
                if (!mFromSocial)
                {
                    return;
                }
                Lot actorHome = Actor.LotHome; 
                if (actorHome == null)
                {
                    return;
                }
                GameObject objectToRepair = actorHome.FindBrokenObject();
                if (objectToRepair == null)
                {
                    return;
                }
                // A new instance is made for the found object, marked as coming from a social and
                // added only if the queue holds no duplicate.
                ServoBotRepair interaction = ((InteractionInstance)ServoBotRepair.Singleton.CreateInstance(objectToRepair, Actor,
                            new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true)) as ServoBotRepair;
                interaction.mFromSocial = true;
                Actor.InteractionQueue.AddAfterCheckingForDuplicates(interaction);
            }


            /// <summary>
            /// Only calls the base cleanup; this interaction holds no effects of its own.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
            }
        }
        #endregion
        #region Debug
        /// <summary>
        /// Debug interaction, offered only while the object is intact, that breaks it at once
        /// through DEBUGForceBreak with the actor as the cause.
        /// </summary>
        public class DEBUG_ForceBreak : ImmediateInteraction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, IGameObject, DEBUG_ForceBreak>
            {
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Force Break";
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.Repairable.Broken;
                }
            }

            protected override bool Run()
            {
                Target.Repairable.DEBUGForceBreak(Actor);
                return true;
            }
        }

        /// <summary>
        /// Debug interaction, offered only while the object is broken, that repairs it with a null
        /// actor, so no Handy adjustment is made and the generic repaired event is sent.
        /// </summary>
        public class DEBUG_ForceRepaired : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IGameObject, DEBUG_ForceRepaired>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Force Repaired";
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.Repairable.Broken;
                }
            }

            protected override bool Run()
            {
                // A null actor also means the success sting does not play, since ObjectRepaired
                // plays it only for a selectable actor.
                Target.Repairable.ForceRepaired(null);
                return true;
            }
        }
        #endregion
    }
    
}
