/*
 * Handles a human sim's scuba-diving posture in the ocean and the two menu interactions that send
 * a sim out to dive. ProxyGoToTargetsLotAndScubaDive aims at the clicked lot's center at surface
 * height and continues into GoHereAndScubaDive. GoHereAndScubaDive swims or boats there and, when
 * the trip completes, queues ScubaDive next, passing on the retro outfit choice. The ScubaDiving
 * constructor registers the sim with the ocean, applies walk style, breathing buff, skill gain,
 * motive and topic, and records when the dive started. OnExitPosture and OnReset both go through
 * Reset to undo that setup.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Scuba
{
    /// <summary>
    /// Posture held while a sim is under the ocean. Setup happens in the constructor, and teardown
    /// in OnExitPosture or OnReset, which both call Reset.
    /// </summary>
    public class ScubaDiving : Posture
    {
        /// <summary>
        /// Indexed directly by the ScubaDiving skill level, so the eleven entries cover levels 0
        /// through 10. At level 3 a dive grants the BreathingComfortably buff for 120 minutes.
        /// </summary>
        [Tunable, TunableComment("The amount of time, in Sim Minutes, the sim can scuba dive,  per dive level (0 - 10)")]
        private static float[] kDiveTimePerLevel = new float[] { 45.0f, 60.0f, 90.0f, 120.0f, 150.0f, 180.0f, 210.0f, 240.0f, 270.0f, 300.0f, 330.0f };
        /// <summary>
        /// Also indexed by skill level. Higher levels shorten the Repressurizing buff: level 3
        /// waits 45 minutes and level 10 waits 10.
        /// </summary>
        [Tunable, TunableComment("The amount of time, in Sim Minutes, the sim must wait before diving again, per dive level")]
        private static float[] kWaitToDiveTimePerLevel = new float[] { 60.0f, 55.0f, 50.0f, 45.0f, 40.0f, 35.0f, 30.0f, 25.0f, 20.0f, 15.0f, 10.0f };
        /// <summary>
        /// The same rate is passed to StartSkillGain in the constructor and to StopSkillGain in
        /// OnExitPosture, so both calls see a matching value.
        /// </summary>
        [Tunable, TunableComment("The amount of skill to give the Sim per minute.")]
        private static float kScubaSkillPerMinute = 10.0f;
        [Tunable, TunableComment("Unit: Sim minute; The amount of time to idle in the EndScubaDive interaction. default: 10")]
        public static float kScubaEndScubaDiveIdleTime = 10f;

        public const int kDiveLotFloorLevel = 0;
        public const int kDiveLotSurfaceLevel = 1;

        /// <summary>
        /// Appended after "a" and a gender letter to form the outfit key. A female diver gets "af"
        /// followed by this suffix.
        /// </summary>
        public const string kDiveOutfitSuffix = "ep10diveoutfit01";
        public const string kRetroDiveOutfitSuffix = "ep10diveoutfit02";
        /// <summary>
        /// The name of the appearance component for the scuba costume.
        /// </summary>
        public const string kScubaDiveOutfitName = "ScubaDiveOutfit";

        /// <summary>
        /// Prefixes sLocalizationKey, so callers pass only the entry name, such as "MermaidDive".
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Gendered variant of the helper above, with the same key prefixing.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

        private static readonly string sLocalizationKey = "Gameplay/Scuba/ScubaDiving:";
        public const string kBubbleVFXName = "ep10ScubaBubbles";
        AlarmHandle mSkillUpdateAlarm = AlarmHandle.kInvalidHandle;
        Sim mSim;
        Ocean mContainer;
        /// <summary>
        /// Set to the clock time when the dive starts. OnExitPosture adds the elapsed hours to the
        /// skill and then sets it back to Invalid.
        /// </summary>
        DateAndTime timeDiving = DateAndTime.Invalid;
        /// <summary>
        /// Null whenever no bubble effect is running. StartBubbleEffects and StopBubbleEffects rely
        /// on this to avoid creating or disposing an effect twice.
        /// </summary>
        VisualEffect mBubbleEffects;

        private ScubaDiving()
        {
        }

        /// <summary>
        /// Sets up every dive-side change that Reset and OnExitPosture later reverse. The container
        /// use list, walk style, buff, skill gain, animation mode, motive and topic all need a
        /// matching removal on exit.
        /// </summary>
        public ScubaDiving(StateMachineClient smc, Ocean container, Sim sim)
            : base(smc)
        {

            mContainer = container;
            mSim = sim;
            // The guard keeps the sim from being added to the ocean's use list twice if it is
            // already registered.
            if (!mContainer.IsActorUsingMe(mSim))
            {
                mContainer.AddToUseList(mSim);
            }

            // Mature mermaids get only a diving walk style. They receive no skill, no breathing
            // buff and no skill gain, which is why exit logic also branches on IsMatureMermaid.
            if (sim.SimDescription.IsMatureMermaid)
            {
                sim.RequestWalkStyle(Sim.WalkStyle.MermaidDive);
            }
            else
            {
                // AddElement is relied on to return the skill even when the sim already has it,
                // because its level indexes the dive-time table.
                Skill skill = sim.SkillManager.AddElement(SkillNames.ScubaDiving);

                // Sims with LungsOfSteel, and the Grim Reaper service sim, get no timed breathing
                // buff, so their dive is not limited by kDiveTimePerLevel.
                if (!sim.TraitManager.HasElement(TraitNames.LungsOfSteel) && !(sim.Service is GrimReaper))
                {
                    sim.BuffManager.AddElement(BuffNames.BreathingComfortably, ScubaDiving.kDiveTimePerLevel[skill.SkillLevel], Origin.FromScubaDiving);
                }

                sim.SkillManager.StartSkillGain(SkillNames.ScubaDiving, kScubaSkillPerMinute);
                sim.RequestWalkStyle(Sim.WalkStyle.ScubaDive);
            }
            // The mermaid flag is passed so the animation system can pick the matching mode. Reset
            // disables it with the same flag.
            Animation.EnableScubaDivingMode(sim.ObjectId, sim.SimDescription.IsMatureMermaid);

            mSim.Motives.CreateMotive(CommodityKind.BeAtDiveLot);

            ActiveTopic.AddToSim(sim, "Scuba Topic");
            // Marks the start of the dive for the hours-diving total added in OnExitPosture.
            timeDiving = SimClock.CurrentTime();
        }

        /// <summary>
        /// Accepts a click only if it hit sea water on a lot at a camera-routable point, and then
        /// only if ScubaTest accepts the sim and lot. It returns false without a tooltip, so a
        /// failed hit simply hides the option.
        /// </summary>
        public static bool ScubaHitTest(Sim sim, GameObjectHit hit)
        {
            Vector3 position = hit.mPoint;
            Lot lot = LotManager.GetLotAtPoint(position);
            return hit.mType == GameObjectHitType.WaterSea && lot != null && World.IsCameraRoutable(position.x, position.z)
                && ScubaTest(sim, lot);
        }

        /// <summary>
        /// Runs after ScubaHitTest in the interaction tests, adding the checks that explain a
        /// refusal through greyedOutTooltipCallback.
        /// </summary>
        public static bool ScubaHitTestTooltips(Sim sim, GameObjectHit hit, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Lot lot = LotManager.GetLotAtPoint(hit.mPoint);
            return lot != null && ScubaTestTooltips(sim, lot, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Silent eligibility check. Null input, non-humans, non-diving lots, children or younger,
        /// and visibly pregnant sims all fail.
        /// </summary>
        public static bool ScubaTest(Sim sim, Lot lot)
        {
            if (sim == null || lot == null)
            {
                return false;
            }

            if (!sim.IsHuman)
            {
                return false;
            }

            if (!lot.IsDivingLot)
            {
                return false;
            }

            SimDescription desc = sim.SimDescription;

            if (desc.ChildOrBelow || desc.IsVisuallyPregnant)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each failure sets a tooltip explaining the refusal. The checks run in order (mummy, then
        /// repressurizing, then skill), so only the first failing reason is shown.
        /// </summary>
        public static bool ScubaTestTooltips(Sim sim , Lot lot, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            SimDescription desc = sim.SimDescription;
            bool isFemale = desc.IsFemale;

            if (sim.SimDescription.IsMummy)
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(isFemale, OccultMummy.kMummyCannotDoThisKey, new object[0]));
                return false;
            }
          
            // Repressurizing is the buff added in OnExitPosture. While it lasts the sim cannot
            // dive again.
            if(sim.BuffManager.HasElement(BuffNames.Repressurizing))
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(isFemale, "Gameplay/Scuba/ScubaDiving:NeedToRepressurize", new object[0]));
                return false;
            }

            // NPCs skip the level check. A player sim without the skill at all fails just like one
            // whose level is below the lot's RequiredDivingLevel.
            if (!sim.IsNPC)
            {
                Skill skill = desc.SkillManager.GetElement(SkillNames.ScubaDiving);
                if (skill == null || lot.RequiredDivingLevel > skill.SkillLevel)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(isFemale, "Gameplay/Scuba/ScubaDiving:LevelNotHighEnough"));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the same kind of key as PutOnScubaOutfit but with the retro suffix, and stores
        /// the outfit under the "ScubaDiveOutfitretro" name instead of kScubaDiveOutfitName.
        /// </summary>
        public static bool PutOnRetroScubaOutfit(Sim actor)
        {
            SimDescription desc = actor.SimDescription;
            string key = "a";
            key += (desc.IsFemale) ? "f" : "m";
            key += kRetroDiveOutfitSuffix;
            return actor.SwitchToOutfitWithSwimmingSpin("ScubaDiveOutfitretro", key, OutfitCategories.Swimwear);
        }

        /// <summary>
        /// Returns whatever SwitchToOutfitWithSwimmingSpin returns. A male sim gets the key "am"
        /// followed by kDiveOutfitSuffix.
        /// </summary>
        public static bool PutOnScubaOutfit(Sim actor)
        {
            SimDescription desc = actor.SimDescription;
            string key = "a";
            key += (desc.IsFemale) ? "f" : "m";
            key += kDiveOutfitSuffix;
            return actor.SwitchToOutfitWithSwimmingSpin(kScubaDiveOutfitName, key, OutfitCategories.Swimwear);
        }

        /// <summary>
        /// An empty menuPath means a single top-level entry, named for a mermaid dive or a plain
        /// scuba dive. A non-empty path means a submenu from GoHereAndScubaDive.AddInteractions,
        /// where the retro flag picks the retro or regular item name.
        /// </summary>
        public static string SharedGetInteractionName(string menuPath, bool retro, Sim actor)
        {
            if (menuPath == "")
            {
                if (actor.SimDescription.IsMatureMermaid)
                {
                    return LocalizeString(actor.IsFemale, "MermaidDive", new object[0]);
                }
                else
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/ScubaDive:InteractionName", new object[0]);
                }
            }
            else  
            {
                if (retro)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/ScubaDive:RetroInteractionName", new object[0]);
                }
                else
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/ScubaDive:RegularInteractionName", new object[0]);
                }
            }
        }

        #region Posture Overrides

        /// <summary>
        /// Both interactions target the diving sim itself.
        /// </summary>
        protected override void PopulateInteractions()
        {
            AddInteraction(EndScubaDive.Singleton, mSim);
            AddInteraction(OccultMermaid.SummonShark.Singleton, mSim);
        }

        public override IGameObject Container
        {
            get
            {
                return mContainer;
            }
        }

        public override string Name
        {            
            get
            {
                return Localization.LocalizeString("Gameplay/Actors/Postures:ScubaDiving", new object[0]);
            }
        }

        public override bool PerformIdleLogic
        {
            get
            {
                return true;
            }
        }

        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.kPostureScuba;
        }

        /// <summary>
        /// Nothing is moved away when other sims need this spot, so divers are never shooed.
        /// </summary>
        public override void Shoo(bool yield, List<Sim> shooedSims)
        {
            return;
        }

        public override bool AllowsReactionOverlay()
        {
            return true;
        }

        public override bool AllowsNormalSocials()
        {
            return true;
        }

        public override bool AllowsRouting()
        {
            return true;
        }

        /// <summary>
        /// Scores 1 for the ScubaDiving commodity. PreferIfCurrentPosture scores 1 only when the
        /// sim's current posture is any ScubaDiving; every other case scores 0.
        /// </summary>
        public override float Satisfaction(CommodityKind condition, IGameObject target)
        {
            switch (condition)
            {
                case CommodityKind.ScubaDiving:
                    return 1f;
                case CommodityKind.PreferIfCurrentPosture:
                    if (mSim.Posture is ScubaDiving)
                    {
                        return 1f;
                    }
                    break;
            }

            return 0f;
        }

        /// <summary>
        /// With no options and no required check, the answer comes from StandingSatisfaction, which
        /// looks at the sim's head interaction rather than general posture rules.
        /// </summary>
        public override bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
        {
            if (options == null && requiredCheck == CommodityKind.None)
            {
                return StandingSatisfaction(target);
            }
            return base.Satisfies(options, target, requiredCheck);
        }

        /// <summary>
        /// Returning null means the next interaction can run without leaving the water. Otherwise
        /// the sim is given an EndScubaDive to surface first.
        /// </summary>
        public override InteractionInstance GetStandingTransition()
        {
            InteractionInstance headInteraction = mSim.InteractionQueue.GetHeadInteraction();
            if (headInteraction != null)
            {
                if (StandingSatisfaction(headInteraction.Target))
                {
                    return null;
                }
            }
            return EndScubaDive.Singleton.CreateInstance(mSim, mSim, mSim.InheritedPriority(), false, true);
        }

        /// <summary>
        /// Target is used only to refuse vehicles. Otherwise it returns true only when the head
        /// interaction targets the sim or its inventory and is one of the types in
        /// SelfInteractionCanHappenWhileDiving.
        /// </summary>
        private bool StandingSatisfaction(IGameObject target)
        {
            if (target is Objects.Vehicles.Vehicle)
            {
                return false;
            }
            InteractionInstance headInteraction = mSim.InteractionQueue.GetHeadInteraction();
            if (NextInteractionIsSelfInteraction(headInteraction))
            {
                if (SelfInteractionCanHappenWhileDiving(headInteraction))
                {                    
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Treats an interaction as a self interaction when its target is the sim itself or an
        /// object the sim carries. A null interaction yields false.
        /// </summary>
        private bool NextInteractionIsSelfInteraction(InteractionInstance interaction)
        {
            if (interaction == null)
            {
                return false;
            }
            else
            {
                IGameObject target = interaction.Target;
                if ((target == mSim) || mSim.Inventory.Contains(target))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Only killing the sim and being pushed aside may run while the sim stays underwater.
        /// </summary>
        private static bool SelfInteractionCanHappenWhileDiving(InteractionInstance interaction)
        {
            return (interaction is Urnstone.KillSim) ||
                    (interaction is Sim.DEBUG_KillSim) ||
                    (interaction is SimRoutingComponent.BePushed);
        }

        /// <summary>
        /// On reset the sim is undone like a normal exit, moved to the nearest shoreline when one
        /// is found, freed of its state machine and tail, and left with no posture (null).
        /// </summary>
        public override Posture OnReset(IGameObject objectBeingReset)
        {
            Reset();
            // Vector3.Invalid means no shoreline point was found, in which case the sim stays
            // where it is.
            Vector3 pos = mContainer.GetPositionOnShoreLine(mSim.Position);
            if (pos != Vector3.Invalid)
            {
                mSim.SetPosition(pos);
            }
            // The machine is disposed and its reference cleared so nothing keeps driving the scuba
            // animations after the reset.
            if (CurrentStateMachine != null)
            {
                CurrentStateMachine.Dispose();
                CurrentStateMachine = null;
            }
            if (OccultMermaid.IsMatureMermaidAndWearingTail(mSim))
            {
                OccultMermaid.TakeOffTailWithoutSpin(mSim);
            }

            return null;
        }

        /// <summary>
        /// Requests the "Idle" state and hands back a bridge origin at "InScuba" so the next
        /// animation can start from the swimming pose.
        /// </summary>
        public override BridgeOrigin Idle()
        {
            CurrentStateMachine.RequestState(true, "x", "Idle");
            return new BridgeOrigin(CurrentStateMachine, "x", new string[] { "InScuba" });
        }

        /// <summary>
        /// Undoes the dive, applies the post-dive wait, stops skill gain, adds the dive time to the
        /// skill, removes the topic and the dive motives, and finally runs the base exit.
        /// </summary>
        public override void OnExitPosture()
        {
            Reset();
            // The cast result is null-checked before hours are added; the constructor always adds
            // the skill for non-mermaids, but a mature mermaid may reach this line with no
            // ScubaDiving skill element.
            ScubaDivingSkill divingSkill = mSim.SkillManager.GetElement(SkillNames.ScubaDiving) as ScubaDivingSkill;
            if (!mSim.SimDescription.IsMatureMermaid)
            {
                // The wait comes from kWaitToDiveTimePerLevel at the current skill level, so a
                // level 5 diver waits 35 minutes before ScubaTestTooltips allows another dive.
                mSim.BuffManager.AddElement(BuffNames.Repressurizing, kWaitToDiveTimePerLevel[divingSkill.SkillLevel], Origin.FromScubaDiving);
                mSim.SkillManager.StopSkillGain(SkillNames.ScubaDiving, kScubaSkillPerMinute);
            }

            if (divingSkill != null)
            {
                // Elapsed hours since timeDiving. A dive that began 90 sim-minutes ago adds 1.5
                // hours.
                divingSkill.HoursDiving += SimClock.ElapsedTime(Sims3.Gameplay.Utilities.TimeUnit.Hours, timeDiving);
            }
            timeDiving = DateAndTime.Invalid;
            ActiveTopic.RemoveTopicFromSim(mSim, "Scuba Topic");

            // BreatheFreely is removed along with the BeAtDiveLot motive that the constructor
            // created.
            mSim.Motives.RemoveMotive(CommodityKind.BreatheFreely);
            mSim.Motives.RemoveMotive(CommodityKind.BeAtDiveLot);
            base.OnExitPosture();
        }
        #endregion

        /// <summary>
        /// Teardown shared by OnExitPosture and OnReset. It leaves the ocean's use list, drops the
        /// walk style and animation mode chosen by the mermaid check, clears all three
        /// breathing-level buffs and stops bubbles.
        /// </summary>
        private void Reset()
        {
            if (mContainer.IsActorUsingMe(mSim))
            {
                mContainer.RemoveFromUseList(mSim);
            }

            if (mSim.SimDescription.IsMatureMermaid)
            {
                mSim.UnrequestWalkStyle(Sim.WalkStyle.MermaidDive);
            }
            else
            {
                mSim.UnrequestWalkStyle(Sim.WalkStyle.ScubaDive);
            }
            Animation.DisableScubaDivingMode(mSim.ObjectId, mSim.SimDescription.IsMatureMermaid);

            BuffManager buffManager = mSim.BuffManager;
            buffManager.RemoveElement(BuffNames.BreathingComfortably);
            buffManager.RemoveElement(BuffNames.BreathingShallowly);
            buffManager.RemoveElement(BuffNames.GaspingForAir);
            StopBubbleEffects();
        }

        /// <summary>
        /// Only one effect exists at a time, and any mermaid, mature or not, gets no bubbles. The
        /// effect is attached at the sim's mouth slot.
        /// </summary>
        public void StartBubbleEffects()
        {
            if (mBubbleEffects == null && mSim.SimDescription.IsMermaid == false)
            {
                mBubbleEffects = VisualEffect.Create(ScubaDiving.kBubbleVFXName);
                mBubbleEffects.ParentTo(mSim, Actors.Sim.ContainmentSlots.Mouth);
                mBubbleEffects.Start();
            }
        }

        /// <summary>
        /// Can be called repeatedly. After the first call the field is null and later calls do
        /// nothing.
        /// </summary>
        public void StopBubbleEffects()
        {
            if (mBubbleEffects != null)
            {
                mBubbleEffects.Stop();
                mBubbleEffects.Dispose();
                mBubbleEffects = null;
            }
        }
    }

      #region Public Interactions

    /// <summary>
    /// Lot-targeted entry point. It does no diving itself and only redirects into
    /// GoHereAndScubaDive aimed at the lot.
    /// </summary>
    public sealed class ProxyGoToTargetsLotAndScubaDive : Interaction<Sim, Lot>, ITransitionForcesGetOutIntoWater
    {
        public sealed class Definition : InteractionDefinition<Sim, Lot, ProxyGoToTargetsLotAndScubaDive>
        {
            protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            /// <summary>
            /// Cheap silent checks run first, then the base test, and only then the tooltip checks.
            /// The tooltip checks run only for a valid sea-water hit.
            /// </summary>
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {                
                // Check general stuff
                if (!ScubaDiving.ScubaHitTest(parameters.Actor as Sim, parameters.Hit))
                {
                    return InteractionTestResult.Def_TestFailed;
                }

                InteractionTestResult result;
                if (!(result = base.Test(ref parameters, ref greyedOutTooltipCallback)).IsPass())
                {
                    return result;
                }

                if (!ScubaDiving.ScubaHitTestTooltips(parameters.Actor as Sim, parameters.Hit, ref greyedOutTooltipCallback))
                {
                    return InteractionTestResult.Def_TestFailed;
                }

                return InteractionTestResult.Pass;
            }

            /// <summary>
            /// Always passes an empty menu path, so this entry never splits into retro and regular
            /// choices.
            /// </summary>
            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                return ScubaDiving.SharedGetInteractionName("", false, actor);
            }
        }


        public static readonly InteractionDefinition Singleton = new Definition();

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(ResourceKey.CreatePNGKey("w_go_scuba_diving",
                ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), 
                ThumbnailSize.Medium);
        }

        /// <summary>
        /// Builds a GoHereAndScubaDive on the terrain and runs it as a continuation of this
        /// interaction, so success depends on that push.
        /// </summary>
        protected override bool Run()
        {
            GoHereAndScubaDive goHere = GoHereAndScubaDive.Singleton.CreateInstance(
                Terrain.Singleton, Actor, GetPriority(), 
                Autonomous, CancellableByPlayer) as GoHereAndScubaDive;
            Vector3 dest = Target.GetCenterPosition();

            //set y to sea level
            dest.y = World.GetLevelHeight(dest.x, dest.z, 1);
            // Level 1 matches kDiveLotSurfaceLevel. The hit is filled in by hand as a sea-water
            // point so the continuation sees the same kind of target as a direct click.
            goHere.SetDestination(dest);
            goHere.Hit = new GameObjectHit(GameObjectHitType.WaterSea);
            goHere.Hit.mPoint = dest;

            return Actor.InteractionQueue.TryPushAsContinuation(this, goHere);
        }
    }

    /// <summary>
    /// Terrain-targeted dive interaction. It travels to Destination and, once travel completes,
    /// queues ScubaDive next.
    /// </summary>
    public sealed class GoHereAndScubaDive : TerrainInteraction, ITransitionForcesGetOutIntoWater
    {
        public sealed class Definition : InteractionDefinition<Sim, Terrain, GoHereAndScubaDive>
        {
            /// <summary>
            /// Empty means a single top-level menu entry. A non-empty value places the entry under
            /// that submenu.
            /// </summary>
            private string mMenuPath = "";
            private bool mRetroOutfit;

            public Definition() 
            {
            }

            public Definition(string menuPath, bool retro)
            {              
                mRetroOutfit = retro;
                mMenuPath = menuPath;
            }

            public override string[] GetPath(bool isFemale)
            {
                if (mMenuPath == "")
                {
                    return new string[0];
                }
                else
                {
                    return new string[] { mMenuPath } ;
                }
            }

            protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!ScubaDiving.ScubaHitTest(parameters.Actor as Sim, parameters.Hit))
                {
                    return InteractionTestResult.Def_TestFailed;
                }

                InteractionTestResult result;

                if (!(result = base.Test(ref parameters, ref greyedOutTooltipCallback)).IsPass())
                {
                    return result;
                }

                if (!ScubaDiving.ScubaHitTestTooltips(parameters.Actor as Sim, parameters.Hit, ref greyedOutTooltipCallback))
                {
                    return InteractionTestResult.Def_TestFailed;
                }

                return InteractionTestResult.Pass;
            }

            protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
            {
                return ScubaDiving.SharedGetInteractionName(mMenuPath, mRetroOutfit, actor);
            }

            /// <summary>
            /// Carries the definition's retro choice onto the new instance, which in turn passes it
            /// to ScubaDive in Completed.
            /// </summary>
            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                GoHereAndScubaDive goHere = base.CreateInstance(ref parameters) as GoHereAndScubaDive;
                if (mRetroOutfit)
                {
                    goHere.SetRetroOutfit();
                }
                return goHere;
            }

            /// <summary>
            /// For non-mermaid, non-EP11Bot sims at the maximum supported ScubaDiving level, the
            /// one menu entry is replaced by a submenu with retro and regular outfit choices. Every
            /// other sim gets the original pair unchanged.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target,
                List<InteractionObjectPair> results)
            {
                if (!actor.SimDescription.IsMatureMermaid 
                    && !actor.IsEP11Bot
                    && actor.SkillManager.GetSkillLevel(SkillNames.ScubaDiving) == SkillManager.GetMaximumSupportedSkillLevel(SkillNames.ScubaDiving))
                {
                    // Both choices share this path, so they appear together under the dive name
                    // followed by an ellipsis.
                    string menuPath = Localization.LocalizeString("Gameplay/Actors/Sim/ScubaDive:InteractionName",
                        new object[0]) + Localization.Ellipsis;
                    results.Add(new InteractionObjectPair(new Definition(menuPath, true), target));
                    results.Add(new InteractionObjectPair(new Definition(menuPath, false), target));
                }
                else
                {
                    results.Add(iop);
                }
            }
        }

        private bool mRetroOutfit;

        public static readonly InteractionDefinition Singleton = new Definition();
 
        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(ResourceKey.CreatePNGKey("w_go_scuba_diving",
                ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), 
                ThumbnailSize.Medium);
        }

        public void SetRetroOutfit()
        {
            mRetroOutfit = true;
            return;
        }

        public void SetDestination(Vector3 dest)
        {
            Destination = dest;
        }

        /// <summary>
        /// Squared lengths are compared so no square root is needed. If
        /// kDistanceToDestinationSoSimWillBoat were 20, any target closer than 400 squared units
        /// would be reached by swimming.
        /// </summary>
        protected override bool Run()
        {
            float distSqr = (Actor.Position - Destination).LengthSqr();
            float doThisFarSqr = Objects.Vehicles.Boat.kDistanceToDestinationSoSimWillBoat;
            doThisFarSqr *= doThisFarSqr;
            InteractionDefinition swimInstantlyOrPace;

            // Mature mermaids always swim, whatever the distance.
            if ((distSqr < doThisFarSqr) || Actor.SimDescription.IsMatureMermaid)
            {
                swimInstantlyOrPace = Sims3.Gameplay.Pools.SwimHere.Singleton;
            }
            else
            {
                swimInstantlyOrPace = Sims3.Gameplay.Objects.Vehicles.BoatHere.BoatSingleton;
            }

            // Completed is registered as the callback, so the dive is queued only after this
            // travel interaction reaches its callback.
            Terrain.GoHere goHere = swimInstantlyOrPace.CreateInstanceWithCallbacks(Target,
                Actor, GetPriority(), Autonomous, CancellableByPlayer, null,
                Completed, null) as Terrain.GoHere;
            // OnSeaWater keeps the route ending on the water surface instead of the shore.
            goHere.SetDestination(Destination, Terrain.GoHere.DestinationType.OnSeaWater);

            return Actor.InteractionQueue.TryPushAsContinuation(this, goHere);
        }

        /// <summary>
        /// The arguments are not used. It creates ScubaDive for the actor, targeting the actor, and
        /// puts it next in the queue, carrying over the retro flag.
        /// </summary>
        private void Completed(Sim sim, float x)
        {
            ScubaDive divingSim = ScubaDive.Singleton.CreateInstance(Actor, Actor, 
                GetPriority(), Autonomous, CancellableByPlayer) as ScubaDive;

            if (mRetroOutfit)
            {
                divingSim.SetRetroOutfit();
            }

            Actor.InteractionQueue.AddNext(divingSim);
        }
    }
    #endregion
}
