/*
 * Provides the shared base for seating objects made of several seats in one SeatingGroup, acting
 * as a sittable object, a dustable surface and a booby-trap host. OnStartup registers a
 * SittableComponent built from the group's sit data and adds further components and interactions
 * depending on installed content; most sitting calls are then forwarded to that Sittable. Standing
 * up tries to leave from the sim's current seat, and otherwise scoots the sim to a seat with a
 * clear routing slot first. Trap setting runs as PreSetTrap, SetTrap, PostSetTrap on one state
 * machine, with FailSettingTrap as a failure branch whose effect PostSetTrap cleans up.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using static Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEyeInteractions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using static Sims3.Gameplay.ActorSystems.BuffExhausted;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.Seating
{
	public abstract class MultiSeatObject : GameObject, IHasSeatingGroup, ISittable, ISmashableObjectWhileBurning, IGiveComfort, ICanBeDusted, IPetGuardable, IFairyBoobyTrap, IBoobyTrapExtended, IBoobyTrap
	{
		protected SeatingGroup mSeatingGroup;

		protected abstract int ComfyBuffScore { get; }

		protected abstract string SitInteractionName { get; }

		public SeatingGroup SeatingGroup
		{
			get { return this.mSeatingGroup; }
		}

		public virtual bool IsSectional
		{
			get { return false; }
		}

		/// <summary>
		/// The object counts as in use only when every seat in the group is occupied; one free seat
		/// makes it available, and an empty group reports false.
		/// </summary>
		public override bool InUse
		{
			get
			{
				for (var i = 0; i < this.SeatingGroup.Count; i++)
					if (!this.SeatingGroup[i].InUse) return false;

				return this.SeatingGroup.Count > 0;
			}
		}

		/// <summary>
		/// Hand-tool pickup is allowed only while no actor is on the use list.
		/// </summary>
		public override bool HandToolAllowUserPickup()
		{
			var actorsUsingMe = this.ActorsUsingMe;
			return actorsUsingMe.Count <= 0;
		}

		/// <summary>
		/// The sit score, interaction name and a new list holding the group's sit data are passed
		/// as component constructor arguments; the other additions depend on which content checks
		/// pass.
		/// </summary>
		public override void OnStartup()
		{
			this.AddComponent<SittableComponent>(new object[]
			{
				this.ComfyBuffScore,
				this.SitInteractionName,
				new List<SitData>(this.SeatingGroup.SitDataArray)
			});
			if (GameUtils.IsInstalled(ProductVersion.EP7) || GameUtils.IsInstalled(ProductVersion.EP5))
				this.AddComponent<ScratchableRepairable>(new object[0]);
			if (GameUtils.IsInstalled(ProductVersion.EP5))
			{
				this.AddComponent<PetSurfaceComponent>(new object[]
				{
					this.SeatingGroup,
					PetSurfaceComponent.kAdultAndElderDogs |
					PetSurfaceComponent.kAdultAndElderLittleDogs |
					PetSurfaceComponent.kAdultAndElderCats
				});
				base.AddInteraction(Sim.HideUnderObject.Singleton);
			}
			// Without EP4 or EP7 the booby trap component is removed rather than just not added,
			// so an existing one goes away.
			if (GameUtils.IsInstalled(ProductVersion.EP4) || GameUtils.IsInstalled(ProductVersion.EP7))
				this.AddComponent<BoobyTrapComponent>(new object[]
				{
					MultiSeatObject.kBoobyTrapTuning
				});
			else
				this.RemoveComponent<BoobyTrapComponent>();
			if (GameUtils.IsInstalled(ProductVersion.EP7))
				base.AddInteraction(MidasTouch.Singleton);
			base.AddInteraction(Scoot.Singleton);
			base.AddInteraction(Nap.Singleton);
			base.AddInteraction(GoForJoyride.Singleton);
			base.AddInteraction(RouteAndGetToCostumeForJoyride.Singleton);
			base.AddInteraction(Sim.FreakOutAtObject.Singleton);
		}

		/// <summary>
		/// PetSurfaceComponent is removed before base loading runs.
		/// </summary>
		public override void OnLoad()
		{
			this.RemoveComponent<PetSurfaceComponent>();
			base.OnLoad();
		}

		public BoobyTrapComponent.BoobyTrapTuning BoobyTrapTuning
		{
			get { return MultiSeatObject.kBoobyTrapTuning; }
		}

		public bool RouteToForSitting(Sim s, Slot preferredSlot, bool bCheckScootBack, out SitData partToSitDownIn,
			out Slot routingSlot, out object sitContext)
		{
			return Sittable.RouteToForSitting(s, preferredSlot, bCheckScootBack, out partToSitDownIn, out routingSlot,
				out sitContext);
		}

		public bool CanGetInAndOut(Sim s)
		{
			return true;
		}

		public StateMachineClient StateMachineAcquireAndInit(Sim s)
		{
			return Sittable.StateMachineAcquireAndInit(s);
		}

		/// <summary>
		/// Returns false if the shared sitting step fails. On success, when the sit context names a
		/// preferred seat that is still empty, a Scoot to that seat is queued next at the head
		/// interaction's priority, so the sim sits where it routed and then shuffles over.
		/// </summary>
		public bool StateMachineEnterAndSit(StateMachineClient smc, SittingPosture sitPosture, Slot routingSlot,
			object sitContext)
		{
			if (Sittable.StateMachineEnterAndSit(smc, sitPosture, routingSlot, sitContext))
			{
				var sittableContext = sitContext as SittableComponent.SitContext;
				if (sittableContext != null && sittableContext.PreferredSeat != null &&
				    sittableContext.PreferredSeat.ContainedSim == null)
				{
					var scoot = (Scoot)Scoot.Singleton.CreateInstance(sitPosture.Container, sitPosture.Sim,
						sitPosture.Sim.InteractionQueue.GetHeadInteraction().GetPriority(), false, true);
					scoot.TargetSeat = sittableContext.PreferredSeat as Seat;
					if (scoot.TargetSeat != null) sitPosture.Sim.InteractionQueue.AddNext(scoot);
				}

				// Sitting on an ice sculpture adds a paused Chilly buff; StateMachineStandAndExit
				// unpauses it when the sim leaves.
				if (this.SculptureComponent != null && this.SculptureComponent.Material == SculptureComponent.SculptureMaterial.Ice)
					sitPosture.Sim.BuffManager.AddElementPaused(BuffNames.Chilly, Origin.FromSittingOnIce);
				return true;
			}

			return false;
		}

		public void StateMachineStandAndExit(Sim sim, StateMachineClient smc)
		{
			// Does nothing if the sim holds no seat in this group.
			var seat = this.SeatingGroup[sim];
			if (seat == null) return;
			Seat newSeat = null;
			// The current seat is kept if any of its routing slots is unobstructed.
			foreach (var slot in seat.RoutingSlot)
				if (!IsRoutingSlotObstructed(sim, slot))
					newSeat = seat;
			// Otherwise every seat's unobstructed routing slots are searched for a seat the sim
			// already occupies or could scoot to; the first match wins, and later matches cannot
			// replace it.
			if (newSeat == null)
				foreach (var sitPart in SeatingGroup.Seats)
				foreach (var slot in sitPart.Container.GetUnobstructedRoutingSlots(sim))
				{
					var sitPartPart = this.SeatingGroup.GetSeat(slot, sitPart.Host);
					if (sitPartPart != null && newSeat == null)
					{
						Seat.Direction direction2;
						if (sitPartPart.ContainedSim == sim || sitPartPart.CouldScootToHere(sim, out direction2))
						{
							newSeat = sitPartPart;
							break;
						}
					}
				}

			// flag is true when a usable seat was found; if that seat is not the current one, flag
			// becomes the result of actually running the scoot there.
			var flag = newSeat != null;
			if (newSeat != null && newSeat != seat)
			{
				var scoot =
					(Scoot)Scoot.Singleton.CreateInstance(this, sim,
						sim.InteractionQueue.GetHeadInteraction().GetPriority(), false, true);
				scoot.TargetSeat = newSeat;
				flag = scoot.RunInteraction();
			}

			// Exit is handed to the Sittable of the host owning the chosen seat, which may differ
			// from this object.
			if (flag)
			{
				((IGameObject)newSeat.Host).Sittable.StateMachineStandAndExit(sim, smc);
				sim.BuffManager.UnpauseBuff(BuffNames.Chilly);
			}
			else
			{
				// With no reachable exit seat the sim stays seated, shows a route-fail speech
				// balloon, and the state machine moves to routeFail.
				Seat.EnsureLivingChairPosture(sim);
				var balloonData = new ThoughtBalloonManager.BalloonData("t_balloon_routefail") { BalloonType = ThoughtBalloonTypes.kSpeechBalloon };
				balloonData.mPriority = ThoughtBalloonPriority.High;
				balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
				sim.ThoughtBalloonManager.ShowBalloon(balloonData);
				smc.RequestState("x", "routeFail");
			}
		}

		public string GetSitStateName()
		{
			return Sittable.GetSitStateName();
		}

		public string GetIdleStateName(Sim actor)
		{
			return Sittable.GetIdleStateName(actor);
		}

		public InteractionInstance GetSitAngleTransition(InteractionInstance interaction)
		{
			return Sittable.GetSitAngleTransition(interaction);
		}

		public virtual float GetCouchPotatoMultiplier(Sim sim)
		{
			return 1f;
		}

		public bool BeingUsed
		{
			get { return Sittable.BeingUsed; }
		}

		public int ComfyScore
		{
			get { return Sittable.ComfyScore; }
		}


		
		[Tunable, TunableComment("Booby Trap Component Tuning.")]
		private static BoobyTrapComponent.BoobyTrapTuning kBoobyTrapTuning = new BoobyTrapComponent.BoobyTrapTuning();

		[Tunable, TunableComment("Energy hit for a sim when they get pushed a fairy nap from a fairy booby trap")]
		private static float kEnergyLossFromFairyNap = 20f;

		[Tunable, TunableComment("Minimum fairy skill level requirement for the fairy booby trap interaction")]
		public static int kRequiredFairySkillLevel = 3;

		public Sims3.SimIFace.VisualEffect mFailedTrapVFX = null;

		/// <summary>
		/// Objects with no parts cannot be trapped, sectionals are refused with a tooltip, and
		/// otherwise a trap can be set only while the object is not being used.
		/// </summary>
		public bool CanSetTrap(Sim sim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (this.PartComponent.PartDataList.Count == 0)
				return false;
			if (IsSectional)
			{
				greyedOutTooltipCallback =
					InteractionInstance.CreateTooltipCallback(
						Localization.LocalizeString("Gameplay/Objects/Seating:SetBoobyTrapSectional"));
				return false;
			}

			return !this.BeingUsed;
		}

		/// <summary>
		/// Fairy traps require, in order: not a living chair, a non-null sim, EP7, fairy magic
		/// skill of at least kRequiredFairySkillLevel (3 by default), passing CanSetTrap, and the
		/// sim being a fairy. Only the sectional case in CanSetTrap sets a tooltip.
		/// </summary>
		public bool CanSetFairyTrap(Sim sim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (this is IChairLiving)
				return false;
			if (sim != null && GameUtils.IsInstalled(ProductVersion.EP7))
			{
				if (sim.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < kRequiredFairySkillLevel)
					return false;
				if (!this.CanSetTrap(sim, ref greyedOutTooltipCallback))
					return false;
				if (sim.SimDescription.IsFairy)
					return true;
			}

			return false;
		}

		public StateMachineClient GetSetTrapStateMachine(Sim sim)
		{
			return this.StateMachineAcquireAndInit(sim);
		}

		/// <summary>
		/// Routes the sim to sit with no preferred slot, enters the matching entry state and puts
		/// the sim on the use list, which PostSetTrap undoes.
		/// </summary>
		public bool PreSetTrap(Sim sim, StateMachineClient smc)
		{
			SitData sitData;
			Slot slot;
			object obj;
			if (!Sittable.RouteToForSitting(sim, 0, false, out sitData, out slot, out obj))
				return false;
			string stateName;
			if (sim.CurrentInteraction is FairySetBoobyTrap)
			{
				stateName = "EnterFairy";
			}
			else
			{
				var slot2 = slot;
				// The routing slot picks the approach animation: two slot values enter from the
				// west, one from the east, all others from the north.
				switch (slot2)
				{
					case (Slot)824351304U:
					case (Slot)824351307U:
						stateName = "Enter Set Trap - West";
						break;
					case (Slot)824351311U:
						stateName = "Enter Set Trap - East";
						break;
					default:
						stateName = "Enter Set Trap - North";
						break;
				}
			}

			smc.EnterState("x", stateName);
			base.AddToUseList(sim);
			return true;
		}

		/// <summary>
		/// The requested state matches the entry chosen in PreSetTrap, fairy or ordinary.
		/// </summary>
		public bool SetTrap(Sim sim, StateMachineClient smc)
		{
			if (sim.CurrentInteraction is FairySetBoobyTrap)
				smc.RequestState("x", "SetFairyTrap");
			else
				smc.RequestState("x", "Set Booby Trap");
			return true;
		}

		public void PostSetTrap(Sim sim, StateMachineClient smc)
		{
			if (sim.CurrentInteraction is FairySetBoobyTrap)
				smc.RequestState("x", "ExitFairy");
			else
				smc.RequestState("x", "Exit Set Trap");
			base.RemoveFromUseList(sim);

			// Releases the failure effect created by FailSettingTrap, if any, so it does not
			// outlive the trap attempt.
			if (mFailedTrapVFX != null)
			{
				mFailedTrapVFX.Stop();
				mFailedTrapVFX.Dispose();
				mFailedTrapVFX = null;
			}
		}

		public bool TriggerTrap(Sim sim)
		{
			// Pets never trigger the trap. A TrapSetter of zero means no setter is looked up, so
			// the fairy branches are skipped.
			if (sim == null || sim.IsPet)
				return false;

			var trapSetter =
				this.BoobyTrapComponent.TrapSetter != 0UL ? SimDescription.Find(this.BoobyTrapComponent.TrapSetter) : null;

			// TrickedByAFairy is added only if the sim does not already have it.
			if (trapSetter != null && trapSetter.IsFairy && !sim.BuffManager.HasElement(BuffNames.TrickedByAFairy))
				sim.BuffManager.AddElement(BuffNames.TrickedByAFairy, Origin.FromFairy);

			this.BoobyTrapComponent.OnTrapTriggered(sim);
			// The prank buff differs for sims having any of the tuning's positive prank traits.
			var buff =
				(BuffNames)(sim.TraitManager.HasAnyElement(this.BoobyTrapComponent.TrapTuning.PositivePrankTraits)
					? -8359806691648216000L
					: -5175480303478028464L);

			// A fairy's trap also drains kEnergyLossFromFairyNap energy (20 by default) and pushes
			// a Nap on this object as a continuation; other setters only give the buff.
			if (trapSetter != null && trapSetter.IsFairy)
			{
				sim.BuffManager.AddElement(buff, Origin.FromFairy);
				sim.Motives.SetValue(CommodityKind.Energy,
					sim.Motives.GetValue(CommodityKind.Energy) - MultiSeatObject.kEnergyLossFromFairyNap);
				sim.InteractionQueue.PushAsContinuation(Nap.Singleton, this, false);
			}
			else
			{
				sim.BuffManager.AddElement(buff, Origin.FromPrankWhoopeeCushion);
			}

			return true;
		}

		public string SetTrapInteractionName
		{
			get { return Localization.LocalizeString("Gameplay/Objects/Seating:SetBoobyTrap"); }
		}

		public string SetTrapInteractionTooltip
		{
			get { return Localization.LocalizeString("Gameplay/Objects/Seating:SetBoobyTrapAlreadySet"); }
		}

		public Slot TrapFxSlot
		{
			get { return (Slot)3446206465U; }
		}

		/// <summary>
		/// Uses the same choice as TriggerTrap: a fairy setter gives FromFairy, anything else the
		/// whoopee cushion origin.
		/// </summary>
		public Origin PrankedBuffOrigin
		{
			get
			{
				var trapSetter =
					this.BoobyTrapComponent.TrapSetter != 0UL ? SimDescription.Find(this.BoobyTrapComponent.TrapSetter) : null;
				if (trapSetter != null && trapSetter.IsFairy)
					return Origin.FromFairy;
				return Origin.FromPrankWhoopeeCushion;
			}
		}

		/// <summary>
		/// Returns null when this sim may not set a trap for another sim; otherwise a high-priority
		/// SetBoobyTrap on this object.
		/// </summary>
		public InteractionInstance GetSetTrapInteraction(Sim sim)
		{
			if (!BoobyTrapComponent.IsValidToSetTrapForAnotherSimByThisSim(sim))
				return null;
			return SetBoobyTrap.Singleton.CreateInstance(this, sim,
				new InteractionPriority(InteractionPriorityLevel.High), false, true);
		}

		/// <summary>
		/// If the recorded setter may not set a trap for another sim, returns null; otherwise,
		/// including when no setter is found, a high-priority Sit on this object for the given sim.
		/// </summary>
		public InteractionInstance GetSetTrapForInteraction(Sim sim)
		{
			var trapSetter =
				this.BoobyTrapComponent.TrapSetter != 0UL ? SimDescription.Find(this.BoobyTrapComponent.TrapSetter) : null;

			if (trapSetter != null && !BoobyTrapComponent.IsValidToSetTrapForAnotherSimByThisSim(trapSetter.CreatedSim))
				return null;

			return Sit.Singleton.CreateInstance(this, sim, new InteractionPriority(InteractionPriorityLevel.High), false,
				false);
		}

		/// <summary>
		/// The effect is created here but only attached and started when the state machine fires
		/// event 101, handled once by EventCallbackFailedTrapping. The sim then passes out even
		/// without the exhausted buff.
		/// </summary>
		public void FailSettingTrap(Sim sim, StateMachineClient smc)
		{
			mFailedTrapVFX = VisualEffect.Create("ep7FairyBoobyTrapSofa_main");
			smc.AddOneShotScriptEventHandler(101U, EventCallbackFailedTrapping);
			smc.RequestState("x", "FailSetBoobyTrap");
			var passOut = PassOut.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected),
				false, false) as PassOut;

			passOut.IgnoreExhaustedBuff = true;
			sim.InteractionQueue.PushAsContinuation(passOut, true);
		}

		/// <summary>
		/// Attaches the failure effect to the object's transformBone with zero offset and starts
		/// it; skipped if PostSetTrap already cleared it.
		/// </summary>
		public void EventCallbackFailedTrapping(StateMachineClient sender, IEvent evt)
		{
			if (mFailedTrapVFX != null)
			{
				var position = Vector3.Zero;
				var facingDirection = Vector3.Zero;

				Slots.AttachToBone(mFailedTrapVFX.ObjectId, ObjectId,
					ResourceUtils.HashString32("transformBone"), false,
					ref position, ref facingDirection, 0f);

				mFailedTrapVFX.Start();
			}
		}

		/// <summary>
		/// Dusting reuses the sitting route with a fixed preferred slot; the sit data, slot and
		/// context it returns are discarded.
		/// </summary>
		public bool RouteToObjectForDusting(InteractionInstance ii)
		{
			SitData sitData;
			Slot slot;
			object obj;
			return Sittable.RouteToForSitting(ii.InstanceActor, (Slot)824351308U, false, out sitData, out slot, out obj);
		}

		public DustingLoopState AnimationStateName
		{
			get { return DustingLoopState.DustChairLoop; }
		}

		public SurfaceHeight HeightForDusting
		{
			get { return SurfaceHeight.Low; }
		}
	}
}
