/*
 * Defines four mood buffs and the interactions they queue. The sky-falling buff starts a repeating
 * alarm for its Sim when added. Each time the alarm fires, it may queue a panicked run, littering,
 * or using a meteor magnet, then sets itself again until the buff instance is disposed. The
 * trendsetter buff reuses the honored-for-all-time reaction broadcaster so that nearby Sims
 * sometimes copy the wearer's clothing into their own outfit. The time-traveler and
 * humans-are-gone buffs only apply to matching Sims: the first sets and clears a ghost render
 * state, and the second removes the fear-of-human buff.
 */
using System;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
    #region Buff Body

    /// <summary>
    /// Buff whose instances keep queuing random reactions on their own Sim, driven by an alarm that
    /// fires every 10–20 Sim minutes with the default tunings.
    /// </summary>
    public class BuffConvinceThatSkyFalling : Buff
    {
        [Tunable]
        [TunableComment("Range: Sim minutes.  Description:  Min time before possibly doing an interaction")]
        private static float kMinTimeBeforeInteraction = 10f;
        [Tunable]
        [TunableComment("Range: Sim minutes.  Description:  Max time before possibly doing an interaction")]
        private static float kMaxTimeBeforeInteraction = 20f;

        /// <summary>
        /// The entries are cumulative thresholds and must ascend. With 30, 70, 100 a roll splits
        /// into 30% panic, 40% litter and 30% meteor magnet.
        /// </summary>
        [Tunable]
        [TunableComment("Percentage: 0-100 Description:  Percentage chance of each interaction.  First number is the chance of panicking, second minus the first is the chance of littering, and third minus the second is the chance of attracting. - ValleRia")]
        public static float[] kPercentageChanceOfInteraction = new float[] { 30, 70, 100 };

        /// <summary>
        /// Counted in the PanickedRun loop after each planning try, so the loop can plan two more
        /// times than this value before it gives up.
        /// </summary>
        [Tunable]
        [TunableComment("Maximum times to attempt a single route. The higher this number, the more times the sim will try to find a new spot for running to in a panic.")]
        private static int kMaxRouteAttempts = 10;

        /// <summary>
        /// Holds the Sim id and the alarm handle for one Sim's copy of the buff. The alarm callback
        /// is this instance's DoInteraction.
        /// </summary>
        public class BuffInstanceConvinceThatSkyFalling : BuffInstance
        {
            public ulong mSimID;
            /// <summary>
            /// Stays kInvalidHandle until OnAddition schedules the first alarm. Dispose resets it
            /// so the alarm is removed only once.
            /// </summary>
            public AlarmHandle mInteractionAlarm = AlarmHandle.kInvalidHandle;

            private BuffInstanceConvinceThatSkyFalling()
            {
            }

            public BuffInstanceConvinceThatSkyFalling(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // Copies the Sim id but not the alarm, so a clone starts with no scheduled
                // interaction.
                return new BuffInstanceConvinceThatSkyFalling(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
                { mSimID = mSimID };
            }

            /// <summary>
            /// Called from OnRemoval. It stops the DoInteraction chain by removing the pending
            /// alarm from the buff owner.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mInteractionAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mInteractionAlarm);
                    mInteractionAlarm = AlarmHandle.kInvalidHandle;
                }
            }
            
            /// <summary>
            /// Alarm callback that rolls one number from 0 to 100 and compares it against the
            /// cumulative thresholds. It then always schedules the next call, so the chain
            /// continues until Dispose.
            /// </summary>
            public void DoInteraction()
            {
                float chance = RandomUtil.GetFloat(100f);

                SimDescription sim = SimDescription.Find(mSimID);
                // If the Sim description is gone or not instantiated, this returns before
                // rescheduling, which ends the alarm chain.
                if (sim == null || sim.CreatedSim == null)
                {
                    return;
                }

                // losing my shit
                if (chance < kPercentageChanceOfInteraction[0] && sim.CreatedSim.IsNPC)
                {
                    // Panic is limited to NPCs. For a roll of 20 on a player Sim this branch is
                    // skipped, and since 20 < 70 the Sim litters instead.
                    sim.CreatedSim.InteractionQueue.AddAfterCheckingForDuplicates(PanickedRun.Singleton.CreateInstance(sim.CreatedSim, sim.CreatedSim,
                        new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true));
                }
                // wandering around as part of a loot vortex.
                else if (chance < kPercentageChanceOfInteraction[1])
                {
                    sim.CreatedSim.InteractionQueue.AddAfterCheckingForDuplicates(SkyFallingLitter.Singleton.CreateInstance(sim.CreatedSim, sim.CreatedSim,
                        new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true));
                }
                // covering self in space rocks.
                else if (chance < kPercentageChanceOfInteraction[2])
                {
                    // The magnet branch does nothing unless a meteor magnet is in the Sim's
                    // inventory, but the alarm below is still rescheduled.
                    IMeteorMagnet mm = sim.CreatedSim.Inventory.Find<IMeteorMagnet>();
                    if (mm != null)
                    {
                        sim.CreatedSim.InteractionQueue.AddAfterCheckingForDuplicates(mm.GetAttractInteraction(sim.CreatedSim));
                    }
                }
                // Removes the alarm that just fired before a new one replaces the handle.
                sim.CreatedSim.RemoveAlarm(mInteractionAlarm);
                // The delay is min + random(max − min). With 10 and 20 a draw of 3.5 gives a 13.5
                // minute wait.
                mInteractionAlarm = sim.CreatedSim.AddAlarm(RandomUtil.GetFloat(kMaxTimeBeforeInteraction - kMinTimeBeforeInteraction) + kMinTimeBeforeInteraction,
                    TimeUnit.Minutes, new AlarmTimerCallback(DoInteraction), "Buff Convince That Sky Falling: Time until next interaction", AlarmType.DeleteOnReset);
            }
        }

        public BuffConvinceThatSkyFalling(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceConvinceThatSkyFalling(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Records the owning Sim's id for DoInteraction's lookup and schedules the first alarm
        /// with the same 10–20 minute formula.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceConvinceThatSkyFalling bicsf = bi as BuffInstanceConvinceThatSkyFalling;

            // Only acts on this buff's own instance type and ignores any other instance type it is
            // given.
            if (bicsf != null)
            {
                bicsf.mSimID = bm.Actor.SimDescription.SimDescriptionId;
                bicsf.mInteractionAlarm = bm.Actor.AddAlarm(RandomUtil.GetFloat(kMaxTimeBeforeInteraction - kMinTimeBeforeInteraction) + kMinTimeBeforeInteraction,
                    TimeUnit.Minutes, new AlarmTimerCallback(bicsf.DoInteraction), "Buff Convince That Sky Falling: Time until next interaction", AlarmType.DeleteOnReset);
            }    
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }

        #region Interaction Body

        /// <summary>
        /// Makes the actor run, using the on-fire walk style, to a random spot on its current lot.
        /// </summary>
        public class PanickedRun : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<PanickedRun>, ISoloInteractionDefinition
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffConvinceThatSkyFalling";

                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffConvinceThatSkyFalling" + ":" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("PanickedRun");
                }

                /// <summary>
                /// Always passes, so the only gate is the NPC check in DoInteraction.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            protected override bool Run()
            {
                RequestWalkStyle(Sim.WalkStyle.OnFire);

                Route route = Actor.CreateRoute();
                RoutePlanResult route_result;

                bool recalculate = true;
                int recalculateCount = 0;
                // Replans to a fresh random lot position until a plan succeeds or the attempt
                // counter passes kMaxRouteAttempts. With the default of 10, failing plans stop
                // after the twelfth try.
                while (recalculate)
                {
                    // The option is set on every pass, before each PlanToPoint call.
                    route.SetOption(Route.RouteOption.IgnoreRoutingAroundOthers, true);
                    route_result = route.PlanToPoint(Actor.LotCurrent.GetRandomPosition(true, true));

                    if (route_result.Succeeded())
                    {
                        recalculate = false;
                    }
                    
                    if (recalculateCount++ > kMaxRouteAttempts)
                    {
                        // Marks the actor with a route-failed exit reason when the attempts run
                        // out.
                        Actor.AddExitReason(ExitReason.RouteFailed);
                        break;
                    }
                }
                // Runs whatever route was last planned, whether the loop ended by success or by
                // running out of attempts.
                Actor.DoRoute(route);
                return true;
            }

            #region Ignore-This-Yucky-Stuff
            public PanickedRun()
            {
            }
            #endregion
        }

        /// <summary>
        /// Litter interaction queued by the sky-falling buff, with its own localized name and an
        /// autonomy gate.
        /// </summary>
        public class SkyFallingLitter : Sim.Litter
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<Sim.Litter>
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffConvinceThatSkyFalling";

                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffConvinceThatSkyFalling" + ":" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("Litter");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Autonomous use is refused when the global autonomy level is below High.
                    // User-directed use always passes.
                    if ((isAutonomous) && (AutonomyRestrictions.GetLevel() < AutonomyLevel.High))
                    {
                        return false;
                    }

                    return true;
                }
            }
            /// <summary>
            /// Keeps the base littering behavior unchanged.
            /// </summary>
            protected override bool Run()
            {
                return base.Run();
            }

            #region Ignore-This-Yucky-Stuff
            public SkyFallingLitter()
            {
            }
            #endregion
        }
        #endregion

    }

    /// <summary>
    /// Honored-style buff whose reaction broadcaster can make Sims in range copy the wearer's
    /// clothing.
    /// </summary>
    public class BuffTrendsetter : BuffHonoredForAllTime
    {
        public class BuffInstanceTrendsetter : BuffInstanceBuffHonoredForAllTime
        {
            public BuffInstanceTrendsetter()
            {
            }
            public BuffInstanceTrendsetter(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceTrendsetter(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        [Tunable, TunableComment("Range: float - percentage chance of a sim in broadcast range switching to the outfit worn by buffed sim - BELBERIA")]
        private static float kChanceOfSwitchingOutfits = 10.0f;

        public BuffTrendsetter(BuffData info) : base(info) { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceTrendsetter(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
        /// <summary>
        /// Creates the reaction broadcaster with the parent buff's broadcast parameters and routes
        /// Sims entering range to OnHonoredReactionEnter below.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceTrendsetter bih = bi as BuffInstanceTrendsetter;

            bih.mHonoredForAllTimeRB = new ReactionBroadcaster(bm.Actor, kHonoredForAllTimeReactionBroadcastParams, OnHonoredReactionEnter, null);
        }

        /// <summary>
        /// Runs the parent removal first, then disposes the broadcaster and clears its reference.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceTrendsetter bih = bi as BuffInstanceTrendsetter;

            base.OnRemoval(bm, bi);

            if (bih.mHonoredForAllTimeRB != null)
            {
                bih.mHonoredForAllTimeRB.Dispose();
                bih.mHonoredForAllTimeRB = null;
            }
        }

        /// <summary>
        /// Each Sim entering range rolls kChanceOfSwitchingOutfits, 10% by default. On a miss it
        /// falls back to the parent honored reaction.
        /// </summary>
        protected override void OnHonoredReactionEnter(Sim s, ReactionBroadcaster broadcaster)
        {
            if (RandomUtil.RandomChance(kChanceOfSwitchingOutfits))
            {
                Sim trendsetter = broadcaster.BroadcastingObject as Sim;

                // A new Definition is built per reaction so it can carry this trendsetter's id,
                // current outfit and outfit category into the interaction.
                FollowTrendsetter.Definition reactionDefinition = new FollowTrendsetter.Definition();
                reactionDefinition.TrendSettingSimId = trendsetter.SimDescription.SimDescriptionId;
                reactionDefinition.TrendingOutfit = trendsetter.CurrentOutfit;
                reactionDefinition.TrendingCategory = trendsetter.CurrentOutfitCategory;
                InteractionInstance reactionInteraction = reactionDefinition.CreateInstance(s, s,
                    new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true) as FollowTrendsetter;

                // Skips queuing when the Sim already has a matching interaction, so repeated range
                // entries do not stack copies.
                if (s.InteractionQueue.HasInteraction(reactionInteraction))
                {
                    return;
                }

                s.InteractionQueue.AddNext(reactionInteraction);
            }
            else
            {
                base.OnHonoredReactionEnter(s, broadcaster);
            }
        }

        #region Interaction Body
        /// <summary>
        /// Copies the clothing and accessory parts of the trendsetter's outfit onto the actor's
        /// outfit of the same category and switches to it.
        /// </summary>
        private sealed class FollowTrendsetter : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();
            public sealed class Definition : SoloSimInteractionDefinition<FollowTrendsetter>
            {
                public ulong TrendSettingSimId = 0u;
                public SimOutfit TrendingOutfit;
                public OutfitCategories TrendingCategory;

                /// <summary>
                /// Only offered when the trending outfit was made for the same age, gender and
                /// species as the actor, so the copied parts fit.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return TrendingOutfit.AgeGenderSpecies == actor.SimDescription.AgeGenderSpecies;
                }
            }
            protected override bool Run()
            {
                StandardEntry();

                BeginCommodityUpdates();
                Definition definition = InteractionDefinition as Definition;
                SimOutfit trendingOutfit = definition.TrendingOutfit;
                OutfitCategories trendingCategory = definition.TrendingCategory;

                // An empty or invalid outfit ends the run with false after commodity updates have
                // already begun.
                if (trendingOutfit == null || !trendingOutfit.IsValid)
                {
                    return false;
                }

                SimDescription trendSetterSimDesc = SimDescription.Find(definition.TrendSettingSimId);
                if (trendSetterSimDesc != null && trendSetterSimDesc.CreatedSim != null)
                {
                    // Turns toward the trendsetter only if that Sim is still instantiated.
                    // Otherwise the reaction plays in place.
                    Actor.RouteTurnToFace(trendSetterSimDesc.CreatedSim.Position);
                }

                Actor.PlaySoloAnimation("a_react_surprise_standing_x");
                SimDescription simDesc = Actor.SimDescription;


                // The actor's first outfit in the trending category is the base, so parts outside
                // the filter come from the actor.
                SimOutfit targetOutfit = simDesc.GetOutfit(trendingCategory, 0);

                // Builds a bit mask with one bit per clothing or accessory body type at the bit
                // position of the enum value. A type with value 5 sets bit 0x20.
                ulong bodyTypesFilter = 0;
                foreach (BodyTypes bodyType in Enum.GetValues(typeof(BodyTypes)))
                {
                    if (BodyTypeCategoryUtils.IsTypeClothing(bodyType) ||
                        BodyTypeCategoryUtils.IsTypeAccessory(bodyType))
                    {
                        bodyTypesFilter |= (ulong)1u << (int)bodyType;
                    }
                }

                SimBuilder sb = new SimBuilder();

                // Loads the actor's outfit first, then overlays the trendsetter's outfit limited
                // to the filtered body types. This order keeps the actor's own non-clothing parts.
                OutfitUtils.SetOutfit(sb, targetOutfit, simDesc);
                OutfitUtils.SetOutfit(sb, trendingOutfit, null, bodyTypesFilter);

                // The cache key includes the actor's description id, giving each Sim its own
                // cached trend outfit.
                SimOutfit SwitchOutfit = new SimOutfit(sb.CacheOutfit(string.Format("TrendOutfit_{0}.Outfit", Actor.SimDescription.SimDescriptionId)));

                simDesc.AddOutfit(SwitchOutfit, trendingCategory, true);

                // Switches to index 0 of the trending category, the slot the base outfit was read
                // from.
                Actor.SwitchToOutfitWithSpin(trendingCategory, 0);

                EndCommodityUpdates(true);

                StandardExit();

                return true;
            }
            public override void Cleanup()
            {
                base.Cleanup();
            }
        }
        #endregion
    }

    /// <summary>
    /// Buff limited to time-traveler occult Sims that sets a ghost render state on the Sim while
    /// active.
    /// </summary>
    public class BuffTimeTraveler : Buff
    {
        public class BuffInstanceTimeTraveler : BuffInstance
        {
            public BuffInstanceTimeTraveler()
            {
            }
            public BuffInstanceTimeTraveler(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceTimeTraveler(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Reapplies the same ghost state as OnAddition when the buff instance is fixed up
            /// after loading.
            /// </summary>
            public override bool OnLoadFixup(Sim actor)
            {
                 uint ModelID = 0x1A;

                World.ObjectSetGhostState(actor.ObjectId, ModelID, (uint)actor.SimDescription.AgeGenderSpecies);
                              
                return base.OnLoadFixup(actor);
            }


        }
        public BuffTimeTraveler(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceTimeTraveler(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
        /// <summary>
        /// Accepts the buff only when the actor exists and has the time-traveler occult type. Every
        /// other case returns false.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if ((bm.Actor != null) && bm.Actor.OccultManager.HasOccultType(OccultTypes.TimeTraveler))
            {
                
                    return true;
                

            }
            
            return false;
        }
       

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            uint ModelID = 0x1A;

            // The model id and the Sim's age, gender and species are passed to set the object's
            // ghost state.
            World.ObjectSetGhostState(actor.ObjectId, ModelID, (uint)actor.SimDescription.AgeGenderSpecies);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor= bm.Actor;

            // Passing 0 as the model id replaces the state set in OnAddition.
            World.ObjectSetGhostState(actor.ObjectId, 0, (uint)actor.SimDescription.AgeGenderSpecies);
        }

    }

    /// <summary>
    /// Buff accepted only by Sims whose IsEP11Bot flag is set. Adding it clears any fear-of-human
    /// buff.
    /// </summary>
    public class BuffHumansAreGone : Buff
    {
        public class BuffInstanceHumansAreGone : BuffInstance
        {
            public BuffInstanceHumansAreGone()
            {
            }
            public BuffInstanceHumansAreGone(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceHumansAreGone(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }
        public BuffHumansAreGone(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceHumansAreGone(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
        /// <summary>
        /// Returns true only when the actor exists and IsEP11Bot is true.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if ((bm.Actor != null) && bm.Actor.IsEP11Bot)
            {

                return true;


            }

            return false;
        }


        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Removes the fear-of-human buff only when the manager currently holds it. Otherwise
            // adding this buff changes nothing else.
            if (bm.HasElement(BuffNames.FearOfHuman))
            {
                bm.RemoveElement(BuffNames.FearOfHuman);

            }
        }

    }

   #endregion
}
