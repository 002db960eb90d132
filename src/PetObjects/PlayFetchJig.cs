/*
 * Runs a fetch game between a human Sim in jig slot A and a dog in slot B. The human's interaction
 * queues a linked dog interaction, routes both to the jig and joins them in the PlayFetch state
 * machine. It then repeats throws until the human has an exit reason. On each real throw the dog
 * takes the stick and AskDogToRoute raises a flag. The dog's loop callback sees the flag and runs
 * to its spot, while the human waits for the dog to reach routed sync. Cleanup destroys both the
 * jig and the stick.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.PetObjects
{
	public class PlayFetchJig : SocialJigTwoPersonDog
	{
		public const string kInteractionLocKey = "Gameplay/Excel/Socializing/Action:PlayFetch";

		public const string kTNSNotEnoughSpaceKey = "Sims3/Gameplay/PetObjects/PlayFetch:NotEnoughSpace";

		public Sim SimPlayer
		{
			get
			{
				return SimA;
			}
		}

		public Sim DogPlayer
		{
			get
			{
				return SimB;
			}
		}

		/// <summary>
		/// Long throws and in-air jumps are possible only while this is true; it starts true.
		/// </summary>
		public bool IsLongDistance = true;

		/// <summary>
		/// Footprint names switched by the footprint helpers; after either helper runs, only one of
		/// the four is enabled.
		/// </summary>
		public static string sDogFar = "playfetch_far_large";

		public static string sSmallDogFar = "playfetch_far_small";

		public static string sDogClose = "playfetch_close_large";

		public static string sSmallDogClose = "playfetch_close_small";

		public class PlayFetchHumanInteraction : Interaction<Sim, PlayFetchJig>
		{
			private sealed class Definition : InteractionDefinition<Sim, PlayFetchJig, PlayFetchHumanInteraction>
			{
				protected override bool Test(Sim a, PlayFetchJig target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Only the Sim in slot A may run the human side.
					return a == target.SimPlayer;
				}
			}

			[Tunable]
			[TunableComment("The chance to make the long distance throw when possible")]
			private static float kLongDistanceChance = 80f;

			[Tunable]
			[TunableComment("The chance to make jump in the Air for Intelligent and Aggressive dogs")]
			private static float kJumpInTheAirChance = 60f;

			[Tunable]
			[TunableComment("The chance to quit after one throw for lazy dogs")]
			private static float kQuitAfterOneThrow = 80f;

			[Tunable]
			[TunableComment("The LTR increase for each throw")]
			private static float kLTRIncrease = 5f;

			[Tunable]
			[TunableComment("The chance to make a fake throw")]
			private static float kFakeThrowChance = 80f;

			public static readonly InteractionDefinition Singleton = new Definition();

			private Relationship mRelationship;

			private PlayFetchStick mStick;

			public override string GetInteractionName()
			{
				return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:PlayFetch", new object[0]);
			}

			protected override bool Run()
			{
				// The dog interaction is created and linked first; if the dog's queue refuses it,
				// the game never starts.
				InteractionInstance interactionInstance = PlayFetchDogInteraction.Singleton.CreateInstance(Target, Target.DogPlayer, GetPriority(), base.Autonomous, base.CancellableByPlayer);
				interactionInstance.LinkedInteractionInstance = this;
				bool result = Target.DogPlayer.InteractionQueue.AddNext(interactionInstance);
				if (!result)
				{
					return false;
				}
				// A failed route to slot A shows the not-enough-space notice when the Sim is
				// selectable, and the game ends.
				if (!Target.RouteSim(base.Actor))
				{
					base.Actor.ShowTNSIfSelectable(Localization.LocalizeString("Sims3/Gameplay/PetObjects/PlayFetch:NotEnoughSpace", new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive, base.Actor.ObjectId);
					return false;
				}
				StandardEntry();
				// SafeToSync and StartSync gate the joint animation; each failure leaves through
				// StandardExit.
				if (!SafeToSync())
				{
					StandardExit();
					return false;
				}
				base.Actor.LoopIdle();
				if (!StartSync(true))
				{
					StandardExit();
					return false;
				}
				EnterStateMachine("PlayFetch", "Enter", "x");
				SetActor("y", Target.DogPlayer);
				SetActor("fetchJig", Target);
				// The stick is created out of the world once and added to the world only after the
				// dog has reached routed sync.
				if (mStick == null)
				{
					mStick = GlobalFunctions.CreateObjectOutOfWorld("accessoryPetFetchStick", ProductVersion.EP5) as PlayFetchStick;
				}
				mCurrentStateMachine.SetActor("stick", mStick);
				mCurrentStateMachine.EnterState("y", "Enter");
				// Waits up to 40 for the dog to reach routed sync; on timeout the linked dog
				// interaction is finished before leaving.
				if (!base.Actor.WaitForSynchronizationLevelWithSim(Target.DogPlayer, Sim.SyncLevel.Routed, 40f))
				{
					FinishLinkedInteraction(true);
					WaitForSyncComplete();
					StandardExit();
					return false;
				}
				BeginCommodityUpdates();
				mRelationship = Relationship.Get(base.Actor, Target.DogPlayer, true);
				mStick.AddToWorld();
				AnimateJoinSims("StartX");
				// At least one throw always runs; the loop repeats until
				// HasExitReason(ExitReason.Default) is true for the human.
				do
				{
					ThrowLoop();
				}
				while (!base.Actor.HasExitReason(ExitReason.Default));
				AnimateSim("Exit");
				DestoyStick();
				EndCommodityUpdates(true);
				FinishLinkedInteraction(true);
				WaitForSyncComplete();
				StandardExit();
				return true;
			}

			private void ThrowLoop()
			{
				// A fake throw skips the stick, the dog route and the hand-over, but still raises
				// liking and can still end the game for a lazy dog.
				bool fakeThrow = RandomUtil.RandomChance(kFakeThrowChance);
				AnimateSim("Ready");
				if (fakeThrow)
				{
					AnimateSim("FakeOut");
				}
				else
				{
					// A long throw needs both the jig flag and a passed roll; the result goes to
					// the state machine as isLongDistance.
					bool longDistance = Target.IsLongDistance && RandomUtil.RandomChance(kLongDistanceChance);
					SetParameter("isLongDistance", longDistance);
					bool jumpInAir = false;
					// Only aggressive or genius dogs roll for the in-air throw, and only when the
					// jig allows long throws.
					if (Target.DogPlayer.TraitManager.HasAnyElement(new TraitNames[2]
					{
						TraitNames.AggressivePet,
						TraitNames.GeniusPet
					}))
					{
						jumpInAir = (Target.IsLongDistance && RandomUtil.RandomChance(kJumpInTheAirChance));
					}
					if (jumpInAir)
					{
						AnimateSim("ThrowInAir");
					}
					else
					{
						AnimateSim("Throw");
					}
					// The dog takes the stick before its route is requested, so it holds the stick
					// while routing.
					PetCarrySystem.EnterWhileHolding(base.Target.DogPlayer, mStick, false, false);
					PlayFetchDogInteraction playFetchDogInteraction = LinkedInteractionInstance as PlayFetchDogInteraction;
					if (playFetchDogInteraction != null)
					{
						playFetchDogInteraction.AskDogToRoute();
						base.Actor.LoopIdle();
						// If the dog misses routed sync within 40, a route-failed exit reason is
						// added and the hand-over still plays.
						if (!base.Actor.WaitForSynchronizationLevelWithSim(Target.DogPlayer, Sim.SyncLevel.Routed, 40f))
						{
							base.Actor.AddExitReason(ExitReason.RouteFailed);
						}
						PetCarrySystem.ExitAndKeepHolding(base.Target.DogPlayer);
						AnimateSim("HandOver");
					}
					else
					{
						// Without a linked dog interaction the game is marked finished and the dog
						// puts the stick down.
						base.Actor.AddExitReason(ExitReason.Finished);
						PetCarrySystem.PutDown(base.Target.DogPlayer, false);
						AnimateSim("HandOver");
					}
				}
				// Every pass raises liking by kLTRIncrease; with the default 5, three throws add
				// 15.
				mRelationship.LTR.UpdateLiking(kLTRIncrease);
				if (Target.DogPlayer.HasTrait(TraitNames.LazyPet) && RandomUtil.RandomChance(kQuitAfterOneThrow))
				{
					base.Actor.AddExitReason(ExitReason.Finished);
				}
			}

			private void DestoyStick()
			{
				// The null reset lets both Run and Cleanup call this without destroying the stick
				// twice.
				if (mStick != null)
				{
					mStick.Destroy();
					mStick = null;
				}
			}

			public override void Cleanup()
			{
				// The jig is destroyed with the human's interaction, so it exists only for one
				// game.
				if (Target != null)
				{
					Target.Destroy();
					Target = null;
				}
				DestoyStick();
				base.Cleanup();
			}

			public override Sim GetSyncTarget()
			{
				// Each side syncs against the other: the human with the dog, the dog with the
				// human.
				return Target.DogPlayer;
			}
		}

		public class PlayFetchDogInteraction : Interaction<Sim, PlayFetchJig>
		{
			private sealed class Definition : InteractionDefinition<Sim, PlayFetchJig, PlayFetchDogInteraction>
			{
				protected override bool Test(Sim a, PlayFetchJig target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Only the Sim in slot B may run the dog side.
					return a == target.DogPlayer;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private bool mStartRoute;

			public override string GetInteractionName()
			{
				return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:PlayFetch", new object[0]);
			}

			protected override bool Run()
			{
				// The dog side runs only when linked from the human interaction.
				if (LinkedInteractionInstance == null)
				{
					return false;
				}
				if (!Target.RouteDog(base.Actor))
				{
					return false;
				}
				StandardEntry(false);
				if (!StartSync(false))
				{
					StandardExit(false, false);
					return false;
				}
				// Setting routed sync at once lets the human's first wait succeed once the dog
				// stands at its spot.
				base.Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
				BeginCommodityUpdates();
				// WaitToDoRoute runs as the loop callback on each pass.
				bool result = DoLoop(ExitReason.Default, WaitToDoRoute, mCurrentStateMachine);
				FinishLinkedInteraction(false);
				WaitForSyncComplete();
				EndCommodityUpdates(result);
				StandardExit(false);
				return result;
			}

			private void WaitToDoRoute(StateMachineClient smc, LoopData ld)
			{
				// Acts on the flag set by AskDogToRoute: the dog runs back to its jig spot and is
				// set back to routed sync, which ends the human's wait. A failed route adds a
				// route-failed exit reason.
				if (mStartRoute)
				{
					RequestWalkStyle(Sim.WalkStyle.Run);
					if (!Target.RouteDog(base.Actor))
					{
						base.Actor.AddExitReason(ExitReason.RouteFailed);
					}
					base.Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
					mStartRoute = false;
				}
			}

			public void AskDogToRoute()
			{
				// Dropping the dog to Started makes the human's next wait block until
				// WaitToDoRoute has finished the route.
				mStartRoute = true;
				base.Actor.SynchronizationLevel = Sim.SyncLevel.Started;
			}

			public override Sim GetSyncTarget()
			{
				return Target.SimPlayer;
			}
		}

		public override void OnCreation()
		{
			base.OnCreation();
		}

		public override void OnStartup()
		{
		}

		public static PlayFetchJig CreateInstance()
		{
			return GlobalFunctions.CreateObjectOutOfWorld("playFetchJig", ProductVersion.EP5) as PlayFetchJig;
		}

		public bool RouteSim(Sim sim)
		{
			Route r = RouteToJigA(sim);

			return sim.DoRoute(r);
		}

		public bool RouteDog(Sim dog)
		{
			Route r = RouteToJigB(dog);

			return dog.DoRoute(r);
		}

		/// <summary>
		/// Switches the footprint between the long and close layouts, each chosen for a little or
		/// full-size dog.
		/// </summary>
		public void UpdateFootPrint(bool isLong)
		{
			if (isLong)
			{
				UseLongFootPrint();
			}
			else
			{
				UseCloseFootPrint();
			}
		}

		private void UseCloseFootPrint()
		{
			DisableAllFootPrint();
			if (DogPlayer.SimDescription.IsLittleDog)
			{
				EnableFootprint(sSmallDogClose);
			}
			else
			{
				EnableFootprint(sDogClose);
			}
		}

		private void UseLongFootPrint()
		{
			DisableAllFootPrint();
			if (DogPlayer.SimDescription.IsLittleDog)
			{
				EnableFootprint(sSmallDogFar);
			}
			else
			{
				EnableFootprint(sDogFar);
			}
		}

		private void DisableAllFootPrint()
		{
			DisableFootprint(sDogFar);
			DisableFootprint(sSmallDogFar);
			DisableFootprint(sDogClose);
			DisableFootprint(sSmallDogClose);
		}

		public override Slot GetSlotForActor(Sim actor, bool isInitiator)
		{
			// Full-size dogs go to the dog B slot and little dogs to the small-pet B slot; any
			// other Sim, such as the human, goes to slot A.
			Slot result = RoutingSlots.SimA;
			if (actor.IsFullSizeDog)
			{
				result = RoutingSlots.SimBDog;
			}
			else if (actor.IsLittleDog)
			{
				result = RoutingSlots.SimBSmallPet;
			}
			return result;
		}

		protected override void OnRegisterParticipants(Sim simA, Sim simB)
		{
		}

		public override bool PlaceJig(Sim actorA, Sim actorB)
		{
			// If either actor is outside, the base placement is used. When both are inside, a
			// random lot position is snapped to the floor and moved to a good spot nearby. The jig
			// is placed only if that spot is not inside, and it is made invisible.
			if (actorA.IsOutside || actorB.IsOutside)
			{
				return base.PlaceJig(actorA, actorB);
			}
			Lot lot = actorA.LotCurrent;
			if (lot == null)
			{
				return false;
			}
			Vector3 position = lot.GetRandomPosition(false, true);
			Vector3 forward = RandomUtil.GetRandomDirXZ();
			position = World.SnapToFloor(position);
			if (!GlobalFunctions.FindGoodLocationNearby(this, ref position, ref forward))
			{
				return false;
			}
			if (GlobalFunctions.IsInside(position.x, position.y, position.z, 0f))
			{
				return false;
			}
			base.SetPosition(position);
			base.SetForward(forward);
			SetOpacity(0f, 0f);
			AddToWorld();
			return true;
		}
	}
}
