/*
 * Runs a single newspaper-delivery routine for the selected sim's home lot through a chain of
 * child states that share the static sSituation and PaperBoy fields. CreateSim retries until a
 * child carrier exists, then Waiting sets a daily alarm that moves to StartDelivery, which places
 * the carrier near the active sim's home lot and forces DeliverNewspaper. A successful delivery
 * goes to LingersAtLot, then GoHome walks him to the map edge and back to Waiting, while a failed
 * delivery returns straight to Waiting. Create must run before CreatePaperboy, because the
 * carrier's role is assigned to sSituation. Destroy removes the carrier, the event handler and the
 * situation.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Lot = Sims3.Gameplay.Core.Lot;

namespace Sims3.Gameplay.Situations 
{
	public class PaperBoySituation :  RootSituation 
	{

		/// <summary>
		/// Hour of the day for the daily delivery alarm; 9 makes it fire at 9:00.
		/// </summary>
		[TunableAttribute]
		private static float kDeliveryTime = 9;
		/// <summary>
		/// Minutes between attempts to create the carrier while in CreateSim.
		/// </summary>
		[TunableAttribute]
		private static float kCreateAttemptDelay = 1;
		[PersistableStaticAttribute]
		private static PaperBoySituation sSituation = null;

		[PersistableStaticAttribute]
		public static Sim PaperBoy = null;

		/// <summary>
		/// Returns null without a selected sim or home lot; otherwise the constructor has already
		/// entered CreateSim before the handler is hooked.
		/// </summary>
		public static PaperBoySituation Create() 
		{
			if (PlumbBob.SelectedActor == null || PlumbBob.SelectedActor.LotHome == null) 
			{ return null; }
			
			sSituation = new PaperBoySituation(PlumbBob.SelectedActor.LotHome);
			
			// Clearing the carrier lets CreateSim's first attempt build a fresh sim.
			PaperBoy = null; 
			World.OnObjectPendingDestructionEventHandler += OnObjectPendingDestruction;
			return sSituation;
		}
		
		/// <summary>
		/// The null check lets this be called when no situation exists; the carrier is destroyed
		/// before the situation exits.
		/// </summary>
		public static void Destroy() 
		{
			if (sSituation == null) 
			{ return; }

			if (PaperBoy != null) 
			{
				PaperBoy.Destroy();
				PaperBoy = null; 
			}
			
			if (sSituation != null) 
			{
				World.OnObjectPendingDestructionEventHandler -= OnObjectPendingDestruction;

				sSituation.Exit();
				sSituation = null;
			}
		}

		/// <summary>
		/// Runs for every object pending destruction but acts only when the id matches the carrier.
		/// PaperBoy is cleared before Destroy so that Destroy does not destroy the same sim again.
		/// </summary>
		private static void OnObjectPendingDestruction(object sender, EventArgs e)
		{
			World.OnObjectPendingDestructionEventArgs args = e as World.OnObjectPendingDestructionEventArgs;
			if ((args != null) && (PaperBoy != null))
			{
				if (args.ObjectId == PaperBoy.ObjectId)
				{
					RemoveMotivesForPaperBoy();
					PaperBoy.RemoveRole(PaperBoySituation.sSituation);
					PaperBoy = null;
					Destroy();
				}
			}
		}

		protected override void OnParticipantDeleted(Sim participant)
		{
			if (participant == PaperBoy)
			{
				Exit();
			}
		}

		/// <summary>
		/// Returns null when there is no selected sim or home lot, and also when MakeRandomSim
		/// yields no sim; in that case no role or motive change is applied.
		/// </summary>
		internal static Sim CreatePaperboy()
		{
			if (!(PlumbBob.SelectedActor == null || PlumbBob.SelectedActor.LotHome == null))
			{
				// The carrier is made out of the world; StartDelivery places it each morning.
				PaperBoy = Sim.MakeRandomSim(Vector3.OutOfWorld, CASAgeGenderFlags.Child, CASAgeGenderFlags.Male);
				if (PaperBoy != null)
				{
					PaperBoy.AssignRole(sSituation);
					SetMotivesForPaperBoy();
				}
				return PaperBoy;
			}
			return null;
		}

		private static void SetMotivesForPaperBoy()
		{
			// Every motive except Social stops decaying while the sim carries the role;
			// RemoveMotivesForPaperBoy restores the decay.
			PaperBoy.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[]{CommodityKind.Social});
		}

		private static void RemoveMotivesForPaperBoy()
		{
			PaperBoy.Autonomy.Motives.RestoreDecays();
		}

		public class CreateSim :  ChildSituation<PaperBoySituation> 
		{
			/// <summary>
			/// Starts invalid so CleanUp only removes an alarm that was actually added.
			/// </summary>
			private AlarmHandle mHandle = AlarmHandle.kInvalidHandle;

			private CreateSim() 
			{ }
			
			public CreateSim(PaperBoySituation parent) : base(parent) 
			{ }
			
			public override void Init(PaperBoySituation parent) 
			{
				// First fires at 0 seconds, then repeats every kCreateAttemptDelay minutes until
				// CleanUp removes it.
				mHandle = AlarmManager.AddAlarmRepeating(
					0, TimeUnit.Seconds,
					TryCreate,
					kCreateAttemptDelay, TimeUnit.Minutes,
					"Try to Create PaperBoy",
					AlarmType.AlwaysPersisted,
					null
					);
			}
			
			private void TryCreate() 
			{
				if (PaperBoySituation.PaperBoy == null) 
				{
					Sim newPaperBoy = PaperBoySituation.CreatePaperboy();
					if (newPaperBoy != null) 
					{
						Parent.SetState(new Waiting(Parent));
					}
				}
			}
			
			protected override void CleanUp()
			{
				if (mHandle != AlarmHandle.kInvalidHandle)
				{
					AlarmManager.RemoveAlarm(mHandle);
					mHandle = AlarmHandle.kInvalidHandle;
				}

				base.CleanUp();
			}
		}
		
		public class Waiting :  ChildSituation<PaperBoySituation> 
		{
			private AlarmHandle mHandle;

			private Waiting() 
			{ }
			
			public Waiting(PaperBoySituation parent) : base(parent) 
			{ }
			
			public override void Init(PaperBoySituation parent) 
			{
				// Fires every day of the week at kDeliveryTime.
				mHandle = AlarmManager.AddAlarmDay(
					kDeliveryTime, DaysOfTheWeek.All,
					StartDelivery,
					"Start PaperBoy Delivery",
					AlarmType.AlwaysPersisted, null
					);
			}
			
			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mHandle);
				base.CleanUp();
			}
			
			private void StartDelivery() 
			{
				// StartDelivery.Init reads Sim.ActiveActor.LotHome, so the state only changes when
				// both exist.
				if (Sim.ActiveActor != null && Sim.ActiveActor.LotHome != null) 
				{
					Parent.SetState(new PaperBoySituation.StartDelivery(Parent));
				}
			}
		}
		
		public class LingersAtLot :  ChildSituation<PaperBoySituation> 
		{
			private AlarmHandle mHandle;

			private LingersAtLot() 
			{ }
			
			public LingersAtLot(PaperBoySituation parent) : base(parent) 
			{ }
			
			public override void Init(PaperBoySituation parent) 
			{
				// One-shot alarm: the carrier stays half a game hour after delivering.
				mHandle = AlarmManager.AddAlarm(
					0.5f, TimeUnit.Hours,
					TimeToGoHome,
					"PaperBoy Time To Go Home",
					AlarmType.AlwaysPersisted, null
					);
			}
			
			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mHandle);
				base.CleanUp();
			}
			
			private void TimeToGoHome() 
			{
				Parent.SetState(new GoHome(Parent));
			}
		}

		public class StartDelivery : ChildSituation<PaperBoySituation>
		{
			private StartDelivery()
			{ }

			public StartDelivery(PaperBoySituation parent) : base(parent)
			{ }

			public override void Init(PaperBoySituation parent)
			{
				Sim paperBoy = PaperBoySituation.PaperBoy;
				// Offsets from the first lot corner place the carrier 50 units off in x and z,
				// e.g. a corner at (100, 0, 200) gives (50, 150).
				Vector3 bottomLeftCorner = Sim.ActiveActor.LotHome.Corners[0];
				paperBoy.SetPosition(bottomLeftCorner.x - 50, bottomLeftCorner.z - 50);
				paperBoy.AddToWorld();
				if (this.Lot != null)
				{
					// Success moves on to lingering, and failure goes back to waiting for the next
					// day's alarm.
					ForceSituationSpecificInteraction(this.Lot, paperBoy, DeliverNewspaper.Singleton, null,
						this.OnDelivery, this.OnDeliveryFailed);
				}
			}

			private void OnDelivery(Sim actor, float x)
			{
				Parent.SetState(new LingersAtLot(Parent));
			}

			private void OnDeliveryFailed(Sim actor, float x)
			{
				Parent.SetState(new Waiting(Parent));
			}
		}

		public class GoHome : ChildSituation<PaperBoySituation>
		{
			private GoHome()
			{ }

			public GoHome(PaperBoySituation parent) : base(parent)
			{ }

			public override void Init(PaperBoySituation parent)
			{
				// Both the success and the failure callback remove the carrier, so he leaves the
				// world even if routing to the edge fails.
				ForceSituationSpecificInteraction(Parent.Lot, PaperBoySituation.PaperBoy, GoOutsideWorld.Singleton, null,
					this.SetToWaiting, this.SetToWaiting);
			}

			private void SetToWaiting(Sim actor, float x)
			{
				// Removed from the world until the next StartDelivery places him again.
				PaperBoySituation.PaperBoy.RemoveFromWorld();
				Parent.SetState(new Waiting(Parent));
			}
		}
		
		private PaperBoySituation() 
		{ }
		public PaperBoySituation(Lot lot) : base(lot) 
		{ 
			// A new situation always begins by trying to create its carrier.
			SetState(new CreateSim(this));
		}
		 
		/// <summary>
		/// Drops the carrier's role but leaves the static PaperBoy set.
		/// </summary>
		protected override void CleanUp() 
		{
			if (PaperBoy != null) 
			{
				PaperBoy.RemoveRole(this);
			}
			base.CleanUp();
		}

		 
	}

	public class DeliverNewspaper : Interaction<IActor, Lot>
	{
		/// <summary>
		/// Routes to a point inside the target lot and drops a Newspaper at the actor's position
		/// and level on arrival. A failed route returns false, and an invalid lot point also adds a
		/// FailedToStart exit reason.
		/// </summary>
		protected override bool Run()
		{
			Vector3 lotCoord = World.LotGetPtInside(Target.LotId);
			if (lotCoord != Vector3.Invalid)
			{
				if (Actor.RouteToPoint(lotCoord))
				{
					GlobalFunctions.CreateObject("Newspaper", Actor.Position, Actor.Level, Vector3.UnitZ);
					return true;
				}
				return false;
			}
			else
			{
				Actor.AddExitReason(ExitReason.FailedToStart);
				return false;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected class Definition : MetaInteractionDefinition<Sim, Lot, DeliverNewspaper>
		{
			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Always passes, so the interaction runs whenever the situation forces it.
				return true;
			}
		}
	}

	public class GoOutsideWorld : Interaction<IActor, Lot>
	{
		protected override bool Run()
		{
			// Aims one unit inward from the terrain's top-left corner at height 0, with the 2D y
			// coordinate used as the world z coordinate.
			Vector2 terrainPoint = World.GetTerrainExtents().TopLeft;
			Vector3 outsideWorld = new Vector3(terrainPoint.x +1f, 0f, terrainPoint.y +1f);
			if (outsideWorld != Vector3.Invalid)
			{
				if (Actor.RouteToPoint(outsideWorld))
				{
					return true;
				}
				return false;
			}
			else
			{
				Actor.AddExitReason(ExitReason.FailedToStart);
				return false;
			}
		}
		public static readonly InteractionDefinition Singleton = new Definition();
		protected class Definition : MetaInteractionDefinition<Sim, Lot, GoOutsideWorld>
		{
			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}
	}
}
