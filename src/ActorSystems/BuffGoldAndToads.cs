/*
 * Implements the Gold and Toads buff, which makes a Sim cough up either a toad or a fairy coin at
 * random intervals while it lasts. OnAddition records the Sim and schedules a persisted alarm at a
 * random delay. Each time the alarm fires, CoughItUp queues the SimCoughItUp interaction when
 * allowed and then schedules the next alarm, so the loop keeps going until OnRemoval cancels the
 * pending alarm. The interaction plays the GoldAndToads state machine and picks its outcome from
 * the Sim's hygiene and the current lot's environment score.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Fishing;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffGoldAndToads : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// With kMaxTimeToCough, bounds the random delay in sim minutes, used both for the first
        /// cough after addition and between every later one.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive float below kMaxTimeToCough.  Description:  Min time to wait before running the cough it up interaction.")]
        private static float kMinTimeToCough = 5.0f;
        [Tunable]
        [TunableComment("Range: Positive float above kMinTimeToCough.  Description:  Max time to wait before running the cough it up interaction.")]
        private static float kMaxTimeToCough = 60.0f;
        /// <summary>
        /// In SimCoughItUp.Run, hygiene strictly above this value selects gold; a toad comes only
        /// when both this test and the lot test fail.
        /// </summary>
        [Tunable]
        [TunableComment("Range: -100.0 to 100.0.  Description:  A sim with hygiene greater than this will cough up a toad.")]
        private static float kMinSimHygieneForAToad = 60.0f;
        /// <summary>
        /// Also read in SimCoughItUp.Run: a current lot scoring strictly above this value selects
        /// gold, whatever the Sim's hygiene.
        /// </summary>
        [Tunable]
        [TunableComment("Range: -100.0 to 100.0.  Description:  A lot with an environment score higher than this will cough up a toad.")]
        private static float kMinLotEnvironmentScoreForAToad = 60.0f;

        /// <summary>
        /// Per-Sim state: the owner that the alarm callback acts on, and the handle of the pending
        /// cough alarm, kept so that removal can cancel it.
        /// </summary>
        public class BuffInstanceGoldAndToads : BuffInstance
        {
            public Sim mGoldOwner;
            public AlarmHandle mCoughItUpAlarm = AlarmHandle.kInvalidHandle;

            public BuffInstanceGoldAndToads() : base ()
            {}
            public BuffInstanceGoldAndToads(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount) {}

            public override BuffInstance Clone()
            {
                return new BuffInstanceGoldAndToads(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            // -- fairy specific code for gold and toads
            public void CoughItUp()
            {
                if ((mGoldOwner.InternalLotCurrent != null) && (!mGoldOwner.InteractionQueue.HasInteractionOfType(SimCoughItUp.Singleton)))
                {
                    SimCoughItUp interaction = SimCoughItUp.Singleton.CreateInstance(mGoldOwner, mGoldOwner, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false) as SimCoughItUp;
                    mGoldOwner.InteractionQueue.PushAsContinuation(interaction, true);
                }

                // Drops the alarm that just fired before storing the new handle, so
                // mCoughItUpAlarm always names the one pending alarm that OnRemoval cancels.
                mGoldOwner.RemoveAlarm(mCoughItUpAlarm);
                mCoughItUpAlarm = AlarmHandle.kInvalidHandle;
                float time = RandomUtil.GetFloat(BuffGoldAndToads.kMinTimeToCough, BuffGoldAndToads.kMaxTimeToCough);
                mCoughItUpAlarm = mGoldOwner.AddAlarm(time, TimeUnit.Minutes, new AlarmTimerCallback(CoughItUp), "Gold and Toads Buff Cough", AlarmType.AlwaysPersisted);
                mGoldOwner.AlarmWillYield(mCoughItUpAlarm);
            }
        }

        public BuffGoldAndToads(Buff.BuffData info) : base(info) {}

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceGoldAndToads(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceGoldAndToads gtbi = bi as BuffInstanceGoldAndToads;

            // The owner must be stored before the alarm is added, because CoughItUp acts on
            // mGoldOwner when the alarm fires.
            gtbi.mGoldOwner = bm.Actor;
            float time = RandomUtil.GetFloat(BuffGoldAndToads.kMinTimeToCough, BuffGoldAndToads.kMaxTimeToCough);
            gtbi.mCoughItUpAlarm = gtbi.mGoldOwner.AddAlarm(time, TimeUnit.Minutes, new AlarmTimerCallback(gtbi.CoughItUp), "Gold and Toads Buff Cough", AlarmType.AlwaysPersisted);
            gtbi.mGoldOwner.AlarmWillYield(gtbi.mCoughItUpAlarm);

            base.OnAddition(bm, bi, travelReaddition);
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceGoldAndToads gtbi = bi as BuffInstanceGoldAndToads;

            // Cancelling the stored alarm is what ends the reschedule loop; the owner is cleared
            // only after it has been used to remove the alarm.
            gtbi.mGoldOwner.RemoveAlarm(gtbi.mCoughItUpAlarm);
            gtbi.mCoughItUpAlarm = AlarmHandle.kInvalidHandle;
            gtbi.mGoldOwner = null;

            base.OnRemoval(bm, bi);
        }

        // -- We want to bring the Sim to a state and animate that, never the less an interaction
        public class SimCoughItUp : ImmediateInteraction<Sim, Sim>
        {
            // define a variable to look up the interaction definition quickly
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, SimCoughItUp>
            {
                /// <summary>
                /// No conditions: the interaction is always available, and CoughItUp alone decides
                /// when it is pushed.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffGoldAndToads/SimCoughItUp:InteractionName", new object[0]);
                }
            }

            protected override bool Run()
            {
                // Outcome example with default tunables: hygiene 70 gives gold; hygiene 30 on a
                // lot scoring 40 gives a toad; with no current lot, only hygiene decides.
                Actor.Wander(1.0f, 2.0f);
                bool funnyCaseToUseToadInsteadOfGold = true;
                GameObject lot = Actor.LotCurrent;
                if (   (lot != null && lot.GetEnvironmentScore(Actor) > BuffGoldAndToads.kMinLotEnvironmentScoreForAToad)
                    || (Actor.Motives.GetValue(CommodityKind.Hygiene) > BuffGoldAndToads.kMinSimHygieneForAToad))
                {
                    // -- The sim is on a lot with a high environment score or is very clean
                    funnyCaseToUseToadInsteadOfGold = false;
                }

                // If no state machine client is acquired, no animation plays and nothing is given,
                // yet Run still returns true.
                StateMachineClient client = StateMachineClient.Acquire(Actor, "GoldAndToads");
                if (client != null)
                {
                    client.SetActor("x", Actor);
                    client.EnterState("x", "Enter");

                    if (funnyCaseToUseToadInsteadOfGold)
                    {
                        client.RequestState("x", "CoughToad");
                        // The toad is built as a fish with toad parameters, created at the origin,
                        // and the cast expects an Ingredient before it is handed to the inventory.
                        FishInitParameters toad = new FishInitParameters(FishType.Toad);
                        toad.IsBornInTank = true;
                        Ingredient toadObj = GlobalFunctions.CreateObject("Fish", Vector3.Origin, 0, Vector3.UnitZ, null, toad) as Ingredient;
                        if (!Actor.TryAddObjectToInventory(toadObj))
                        {
                        }
                    }
                    else
                    {
                        client.RequestState("x", "CoughGold");
                        // The coin is added by its object name together with the expansion's
                        // product version.
                        Actor.TryAddObjectToInventory("accessoryCoinFairy", ProductVersion.EP7);
                    }

                    client.RequestState("x", "Exit");
                }
                return true;
            }
        }
    }
}
