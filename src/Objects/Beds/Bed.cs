/*
 * A double bed that lets sims sleep in it, make it, and woohoo or try for a baby in it. OnStartup
 * adds the sleep and make-bed interactions, while the three MakeSims methods push a WooHoo onto
 * the actor's queue. WooHoo pushes a linked WooHooB onto the partner's queue and waits for it to
 * set Arrived. It then runs the woohoo and sets Done, which releases the partner's waiting loop.
 * The mMade flag is cleared by BedSleep and set again by MakeBed.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Beds
{
	/// <summary>
	/// A plain double bed: two sleeping spots and the owners who sleep in it. The WooHoo and Try For Baby socials
	/// (SocialCallback.FindNearestBed) send a couple to the nearest free double bed, where they woohoo or try for a baby.
	/// </summary>
	public class Bed : GameObject, IBed, IBedDouble
	{
		/// <summary>
		/// Read only in WooHoo.Run, and only when TryForBaby is set, as the chance passed to
		/// Pregnancy.ShouldImpregnate.
		/// </summary>
		[Tunable, TunableComment("Range: 0-100. Chance of Sim getting Pregnant on TryForBaby.")]
		private static float kBabyMadeChance = 100f;

		[Tunable, TunableComment("Range: Sim minutes. How long a couple woohoos in bed.")]
		private static float kWooHooMinutes = 30f;

		[Tunable, TunableComment("Range: Sim minutes. How long a sim takes to make a bed.")]
		private static float kMakeBedMinutes = 10f;

		/// <summary>
		/// BedOwners hands out this list itself rather than a copy. RelinquishOwnership removes
		/// from it, but nothing in this class adds to it.
		/// </summary>
		private List<Sim> mOwners = new List<Sim>();

		// Bought made; sleeping in it unmakes it (BedSleep), making it (MakeBed) makes it again.
		internal bool mMade = true;

		public override void OnStartup()
		{
			// WooHoo and WooHooB are not added here, so they are reached only through PushWooHoo.
			AddInteraction(BedSleep.Singleton);
			AddInteraction(MakeBed.Singleton);
		}

		public int NumberOfSpots()
		{
			// BedSleep's Test compares ActorsUsingMe.Count against this, so a third sleeper is
			// refused.
			return 2;
		}

		public bool IsMade()
		{
			return mMade;
		}

		public List<Sim> BedOwners()
		{
			return mOwners;
		}

		public void MakeSimsWooHooOnMe(Sim actor, Sim recipient)
		{
			PushWooHoo(actor, recipient, false);
		}

		/// <summary>
		/// Behaves exactly like MakeSimsWooHooOnMe: both push a woohoo with TryForBaby false.
		/// </summary>
		public void MakeSimsWooHootyOnMe(Sim actor, Sim recipient)
		{
			PushWooHoo(actor, recipient, false);
		}

		public void MakeSimsTryForBabyOnMe(Sim actor, Sim recipient)
		{
			PushWooHoo(actor, recipient, true);
		}

		private void PushWooHoo(Sim actor, Sim recipient, bool tryForBaby)
		{
			// Partner and TryForBaby are set before the push because WooHoo.Run returns false at
			// once when Partner is null.
			WooHoo wooHoo = WooHoo.Singleton.CreateInstance(this, actor, actor.InheritedPriority(), false, true) as WooHoo;
			wooHoo.Partner = recipient;
			wooHoo.TryForBaby = tryForBaby;
			actor.InteractionQueue.PushAsContinuation(wooHoo, true);
		}

		public InteractionDefinition GetSleepSingleton()
		{
			return BedSleep.Singleton;
		}

		public void RelinquishOwnership(Sim oldOwner, Household oldHousehold)
		{
			mOwners.Remove(oldOwner);
		}

		public bool IsTentOwnedByHousehold(Household household)
		{
			return false;
		}

		public bool IsBeingUsed
		{
			get { return InUse; }
		}

		public bool IsTent
		{
			get { return false; }
		}

		public void UpdateWellRestedBuffBase(Sim Actor, BuffInstance wellRestedBuff)
		{
		}

		public void SendEventIfNeeded(Sim sim)
		{
		}

		public bool TestReadToSleep(Sim parent, Sim child)
		{
			return false;
		}

		public InteractionDefinition GetReadToSleepSingleton()
		{
			return null;
		}

		public InteractionDefinition GetBeReadToSleepSingleton()
		{
			return null;
		}

		/// <summary>
		/// The actor goes to an unmade bed and makes it (a maid at work does so on her own, MaidSituation's Cleaning).
		/// </summary>
		public class MakeBed : Interaction<Sim, Bed>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!Actor.RouteToObjectRadius(Target, 1f))
				{
					return false;
				}
				StandardEntry();
				BeginCommodityUpdates();
				// mMade is set only if the timed loop succeeds, so a cancelled attempt leaves the
				// bed unmade.
				bool success = DoTimedLoop(kMakeBedMinutes);
				if (success)
				{
					Target.mMade = true;
				}
				EndCommodityUpdates(success);
				StandardExit();
				return success;
			}

			private sealed class Definition : InteractionDefinition<Sim, Bed, MakeBed>
			{
				protected override string GetInteractionName(Sim actor, Bed target, InteractionObjectPair iop)
				{
					return "Gameplay/Objects/Beds/Bed:MakeBed";
				}

				protected override bool Test(Sim a, Bed target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The interaction is offered only for an unmade bed that nobody is using,
					// which keeps a sim from making a bed someone is sleeping in.
					return !target.IsMade() && target.ActorsUsingMe.Count == 0;
				}
			}
		}

		/// <summary>
		/// The actor goes to the bed, waits there for the partner (who comes by WooHooB), and the two woohoo; trying for
		/// a baby may then make one.
		/// </summary>
		public class WooHoo : Interaction<Sim, Bed>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			public Sim Partner;
			public bool TryForBaby;
			public bool Done;

			protected override bool Run()
			{
				if (Partner == null || !Actor.RouteToObjectRadius(Target, 1f))
				{
					return false;
				}
				// The partner's part takes this interaction's priority, autonomy and
				// cancellability. It is linked back so that WooHooB can read Done.
				WooHooB partnerPart = WooHooB.Singleton.CreateInstance(Target, Partner, GetPriority(), Autonomous, CancellableByPlayer) as WooHooB;
				partnerPart.LinkedInteractionInstance = this;
				Partner.InteractionQueue.PushAsContinuation(partnerPart, true);
				// Runs until WaitForPartner adds the Finished exit reason.
				DoLoop(ExitReason.Default, new InsideLoopFunction(WaitForPartner), null);
				// The partner must still be running this exact instance. A partner who arrived and
				// was then cancelled or replaced does not count.
				bool arrived = Partner.CurrentInteraction == partnerPart && partnerPart.Arrived;
				if (arrived)
				{
					StandardEntry();
					Target.AddToUseList(Actor);
					Target.AddToUseList(Partner);
					DoTimedLoop(kWooHooMinutes);
					SocialCallback.RunPostWoohoo(Actor, Partner, Target);
					// Pregnancy is checked only after the full timed loop, and only for a try for
					// baby.
					if (TryForBaby && Pregnancy.ShouldImpregnate(Actor, Partner, kBabyMadeChance))
					{
						Pregnancy.Start(Actor, Partner);
					}
					Target.RemoveFromUseList(Actor);
					Target.RemoveFromUseList(Partner);
					StandardExit();
				}
				// Done is set whether or not the partner arrived, so the partner's WaitForActor
				// loop always gets its release.
				Done = true;
				return arrived;
			}

			private void WaitForPartner(StateMachineClient smc, LoopData loopData)
			{
				WooHooB partnerPart = Partner.CurrentInteraction as WooHooB;
				// The loop ends when the partner's part reports Arrived or once the loop's
				// lifetime passes 60. For example, a partner still routing at 61 ends the wait
				// with arrived false.
				if ((partnerPart != null && partnerPart.Arrived) || loopData.mLifeTime > 60f)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Bed, WooHoo>
			{
				protected override string GetInteractionName(Sim actor, Bed target, InteractionObjectPair iop)
				{
					return "Gameplay/Objects/Beds/Bed:WooHoo";
				}

				protected override bool Test(Sim a, Bed target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// The partner's part: goes to the bed and stays there until the actor's woohoo is over.
		/// </summary>
		public class WooHooB : Interaction<Sim, Bed>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			public bool Arrived;

			protected override bool Run()
			{
				WooHoo wooHoo = LinkedInteractionInstance as WooHoo;
				if (wooHoo == null || !Actor.RouteToObjectRadius(Target, 1f))
				{
					return false;
				}
				// Arrived is set only after a successful route. If routing fails, the actor keeps
				// waiting until its own limit runs out.
				Arrived = true;
				DoLoop(ExitReason.Default, new InsideLoopFunction(WaitForActor), null);
				return true;
			}

			private void WaitForActor(StateMachineClient smc, LoopData loopData)
			{
				// The cast relies on Run having already checked that the linked instance is a
				// WooHoo.
				if (((WooHoo)LinkedInteractionInstance).Done)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Bed, WooHooB>
			{
				protected override string GetInteractionName(Sim actor, Bed target, InteractionObjectPair iop)
				{
					return "Gameplay/Objects/Beds/Bed:WooHoo";
				}

				protected override bool Test(Sim a, Bed target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}
	}
}
