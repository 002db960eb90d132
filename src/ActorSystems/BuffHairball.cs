/*
 * Implements a cat hairball buff that drives a repeating hack-up interaction until the cat vomits
 * or the buff ends. OnAddition starts a repeating alarm whose handle is kept on the buff instance.
 * Each alarm tick queues the hidden HackUpHairball interaction, which rolls a vomit chance from
 * the cat's hairball count and removes the buff on success. Removal resets the count to zero,
 * timeout resets it to kCountIfTimeout, and removal, timeout and Dispose all cancel the alarm
 * through CleanupInstance.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffHairball : Buff
	{
		public class BuffInstanceHairball : BuffInstance
		{
			/// <summary>
			/// The sim that receives the queued interaction; set in OnAddition together with the
			/// alarm handle.
			/// </summary>
			public Sim AlarmOwner;

			/// <summary>
			/// Invalid means no alarm is running; OnAddition only starts one while the handle is
			/// invalid.
			/// </summary>
			public AlarmHandle HackAlarmHandle = AlarmHandle.kInvalidHandle;
			public BuffInstanceHairball()
			{
			}
			public BuffInstanceHairball(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				return new BuffInstanceHairball(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
			public override void Dispose(BuffManager bm)
			{
				CleanupInstance(bm);
				base.Dispose(bm);
			}

            /// <summary>
            /// Skips queuing when a HackUpHairball is already in the queue, so repeated alarm ticks
            /// don't stack copies while the cat waits.
            /// </summary>
            public void OnHackAlarmCallback()
			{
				if (!AlarmOwner.InteractionQueue.HasInteractionOfType((InteractionDefinition)HackUpHairball.Singleton))
				{
					AlarmOwner.InteractionQueue.AddNext(HackUpHairball.Singleton.CreateInstance(AlarmOwner, AlarmOwner, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false));
				}
			}
			/// <summary>
			/// Resets the handle after removing the alarm, so a later call from Dispose after
			/// OnRemoval or OnTimeout does nothing.
			/// </summary>
			public void CleanupInstance(BuffManager bm)
			{
				if (HackAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					bm.Actor.RemoveAlarm(HackAlarmHandle);
					HackAlarmHandle = AlarmHandle.kInvalidHandle;
				}
			}
		}
		[Tunable]
		[TunableComment("Hairball count at which Hairball buff is added")]
		public static int kCountToAddBuff = 10;
		[TunableComment("What to set hairball count to if buff times out before cat vomits")]
		[Tunable]
		public static int kCountIfTimeout = 5;
		[TunableComment("Chance of vomiting when cat has Hairball count of kCountToAddBuff")]
		[Tunable]
		public static int kBaseChanceVomit = 20;
		[TunableComment("How much additional chance to add to vomit chance for each hairball count over kCountToAddBuff")]
		[Tunable]
		public static int kAdditionalVomitChancePerCount = 5;
		[Tunable]
		[TunableComment("Num sim minutes after hairball buff is added to do first hack")]
		public static int kTimeToFirstHack = 5;
		[Tunable]
		[TunableComment("Num sim minutes between hacks after the first one")]
		public static int kTimeBetweenHacks = 10;

        /// <summary>
        /// Hidden solo interaction pushed by the alarm: it plays the hacking animation, then may
        /// hand off to vomiting.
        /// </summary>
        public class HackUpHairball : Interaction<Sim, Sim>
        {
            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                Hidden = true;
            }

            protected override bool Run()
            {
                StandardEntry();
                BeginCommodityUpdates();
                Actor.PlaySoloAnimation("ac_idle_sit_groomSelf_hack_x", true, ProductVersion.EP5);
                if (ShouldVomit())
                {
                    // Vomiting runs as a continuation; removing Hairball then triggers OnRemoval,
                    // which zeroes the count and stops the alarm.
                    Actor.InteractionQueue.PushAsContinuation(Sim.PetVomit.Singleton, Actor, false, GetPriority(), true);
                    Actor.BuffManager.RemoveElement(BuffNames.Hairball);
                }
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
            /// <summary>
            /// Chance is kBaseChanceVomit plus kAdditionalVomitChancePerCount for each count above
            /// kCountToAddBuff, capped at 100; with defaults, a count of 12 gives 20 + 2 × 5 = 30
            /// percent. A pet manager that isn't a CatManager never vomits.
            /// </summary>
            private bool ShouldVomit()
            {
                CatManager catManager = (Actor.SimDescription.PetManager as CatManager);
                if(catManager != null)
                {
                    int numCount = catManager.HairballCount;
                    int numCountOver = numCount - kCountToAddBuff;
                    int numAdditionalVomitChance = numCountOver * kAdditionalVomitChancePerCount;
                    int numTotalChance = Math.Min(kBaseChanceVomit + numAdditionalVomitChance, 100);
                    return RandomUtil.RandomChance(numTotalChance);
                }
                return false;
            }
            private sealed class Definition : SoloSimInteractionDefinition<HackUpHairball>
            {
                /// <summary>
                /// Always passes; availability is decided by whoever pushes the interaction.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public static readonly ISoloInteractionDefinition Singleton = new HackUpHairball.Definition();
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {

			Sim sim = bm.Actor;
			BuffInstanceHairball instance = bi as BuffInstanceHairball;
			// Checking the handle keeps a re-addition from starting a second alarm. Expects bi to
			// be the instance type made by CreateBuffInstance.
			if (instance.HackAlarmHandle == AlarmHandle.kInvalidHandle)
			{
				instance.AlarmOwner = sim;
				// The first tick comes after kTimeToFirstHack minutes, then one every
				// kTimeBetweenHacks minutes (5 and 10 by default).
				instance.HackAlarmHandle = sim.AddAlarmRepeating(kTimeToFirstHack, TimeUnit.Minutes, instance.OnHackAlarmCallback, kTimeBetweenHacks, TimeUnit.Minutes, "Hairball alarm", AlarmType.DeleteOnReset);
			}
		}
		public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
		{
			CatManager catManager = (bm.Actor.SimDescription.PetManager as CatManager);
			if (catManager != null)
			{
				// With defaults the count drops to 5, half of kCountToAddBuff, rather than to zero
				// as on removal.
				catManager.SetHairballCount(kCountIfTimeout);
			}
			BuffInstanceHairball instance = bi as BuffInstanceHairball;
			if (instance != null)
			{
				instance.CleanupInstance(bm);
			}
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			CatManager catManager = (bm.Actor.SimDescription.PetManager as CatManager);
			if (catManager != null)
			{
				catManager.SetHairballCount(0);
			}
			BuffInstanceHairball instance = bi as BuffInstanceHairball;
			if (instance != null)
			{
				instance.CleanupInstance(bm);
			}
		}
		public BuffHairball(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceHairball(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
		}
	}
}
