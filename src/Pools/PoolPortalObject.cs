/*
 * Base class for objects that carry sims into and out of a pool. On startup it attaches a
 * PoolPortalComponent. GetIn and GetOut snap the sim to a slot and make a hidden one-person jig as
 * the "world" actor. They then drive a state machine through Enter, a middle state named by the
 * subclass, and Exit, and finally set the sim's posture to swimming or standing. Subclasses supply
 * the state machine, the middle state and its event handlers, the portal callback and the pool.
 * The two persistable handlers store only a sim guid and look the sim up again when their event
 * fires.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Pools
{
	public abstract class PoolPortalObject : GameObject, INotHauntable, IStayInCommonSeason
	{
		protected PoolPortalObject()
		{
		}

		/// <summary>
		/// Puts out fire on the sim when its animation event fires. A null sim is stored as the
		/// invalid guid, and an event for a sim that cannot be found is ignored.
		/// </summary>
		[Persistable]
		public class DouseSimEventHandler
		{
			private ObjectGuid mSimGuid;

			private DouseSimEventHandler()
			{
			}

			public DouseSimEventHandler(Sim s)
			{
				if (s != null)
				{
					this.mSimGuid = s.ObjectId;
				}
				else
				{
					this.mSimGuid = ObjectGuid.InvalidObjectGuid;
				}
			}

			/// <summary>
			/// Besides putting the fire out, this clears both singed buffs, which GetIn otherwise
			/// removes only for sims that are not burning.
			/// </summary>
			public void DouseFireSacsEventHandler(StateMachineClient smc, IEvent evt)
			{
				Sim sim = GameObject.GetObject<Sim>(this.mSimGuid);
				if (sim!=null)
				{
					FirefighterSituation.PutFireOnSimOut(sim);
					sim.BuffManager.RemoveElement(BuffNames.Singed);
					sim.BuffManager.RemoveElement(BuffNames.SingedElectricity);
				}
			}
		}

		/// <summary>
		/// Snaps a sim to a stored position and facing on an animation event and can also play a
		/// pose. A pose is played only if the four-argument constructor set mbPoseValid.
		/// </summary>
		[Persistable]
		protected class PoolSnapHandler
		{
			private ResourceKey mPoseKey;

			private ObjectGuid mSimGuid;

			private Vector3 mPosition;

			private Vector3 mForward;

			private bool mbPoseValid;

			/// <summary>
			/// Set after every call, even when the sim could not be found or nothing was moved.
			/// </summary>
			public bool Snapped;

			private PoolSnapHandler()
			{
			}

			public PoolSnapHandler(Sim s, Vector3 position, Vector3 forward)
			{
				if (s != null)
				{
					this.mSimGuid = s.ObjectId;
				}
				else
				{
					this.mSimGuid = ObjectGuid.InvalidObjectGuid;
				}
				this.mPosition = position;
				this.mForward = forward;
			}

			public PoolSnapHandler(Sim s, Vector3 position, Vector3 forward, ResourceKey poseKey)
			{
				if (s != null)
				{
					this.mSimGuid = s.ObjectId;
				}
				else
				{
					this.mSimGuid = ObjectGuid.InvalidObjectGuid;
				}
				this.mPosition = position;
				this.mForward = forward;
				this.mbPoseValid = true;
				this.mPoseKey = poseKey;
			}

			public void SacsEventHandler(StateMachineClient smc, IEvent evt)
			{
				// Humans are repositioned on every event except 622 and posed on every event
				// except 803. Dogs react only to 401 (snap and pose) and 702 (snap only). Any
				// other species is left alone, though Snapped is still set.
				Sim sim = GameObject.GetObject<Sim>(this.mSimGuid);
				if (sim!=null)
				{
					if (sim.IsHuman)
					{
						if (evt.EventId != 622u)
						{
							sim.SetPosition(this.mPosition);
							sim.SetForward(this.mForward);
						}
						if (evt.EventId != 803u && this.mbPoseValid)
						{
							Animation.PlayAnimation(sim.ObjectId, 10000u, this.mPoseKey);
						}
					}
					else if (sim.IsADogSpecies)
					{
						if (evt.EventId == 401u)
						{
							sim.SetPosition(this.mPosition);
							sim.SetForward(this.mForward);
							if (this.mbPoseValid)
							{
								Animation.PlayAnimation(sim.ObjectId, 10000u, this.mPoseKey);
							}
						}
						if (evt.EventId == 702u)
						{
							sim.SetPosition(this.mPosition);
							sim.SetForward(this.mForward);
						}
					}
				}
				this.Snapped = true;
			}
		}

		/// <summary>
		/// Distance the jig is pushed along the slot's forward axis to reach the pool edge.
		/// </summary>
		private static float kSlotOffsetToEdge = 0.304f;

		public PoolPortalComponent PoolPortalComponent
		{
			get
			{
				// Null when the portal component is not a PoolPortalComponent.
				return base.PortalComponent as PoolPortalComponent;
			}
		}

		public override void OnStartup()
		{
			base.OnStartup();
			base.AddComponent<PoolPortalComponent>(new object[0]);
		}

		public Route CreateGetInRoute(Sim s, Slot outsideSlot)
		{
			Route route = this.PoolPortalComponent.ComponentCreateRoute(s);
			// No exit reason interrupts this route, so walking to the portal is not cut short.
			route.ExitReasonsInterrupt = (int)ExitReason.None;
			route.PlanToSlot(this, outsideSlot, true);
			return route;
		}

		public bool GetIn(Sim s, Slot outsideSlot, Slot insideSlot)
		{
			bool result = false;
			// Puts the sim at the outside slot so the animation starts from a known spot.
			s.SnapToSlot(this, outsideSlot, s.SimDescription.AgeGenderSpecies, false);
			InteractionInstance currentInteraction = s.CurrentInteraction;
			// The skinny-dipping buddy comes from the current interaction only when it is a
			// GetInPool; otherwise it is 0.
			GetInPool getInPool = (currentInteraction as GetInPool);
			ulong skinnyDippingBuddyID = 0uL;
			if (getInPool!=null)
			{
				skinnyDippingBuddyID = getInPool.SkinnyDippingBuddyID;
			}
			Pool swimmingPool = this.GetSwimmingPool();
			// The posture is built now so its arm effects can feed the state machine. The sim is
			// given it only after ValidatePosture succeeds.
			SwimmingInPool swimmingInPool = new SwimmingInPool(swimmingPool, s, skinnyDippingBuddyID);
			// For a plant sim, when the product checked here is installed, its routing effects are
			// stopped before entering the water.
			if (GameUtils.IsInstalled((ProductVersion)131072u) && s.SimDescription.IsPlantSim)
			{
				SimRoutingComponent simRoutingComponent = s.RoutingComponent as SimRoutingComponent;
				simRoutingComponent.StopPlantSimRoutingVFX();
			}
			StateMachineClient stateMachine = this.GetStateMachine(s);
			if (stateMachine!=null)
			{
				stateMachine.EnableSynchronousEventSupport = true;
				// Each jig made here is destroyed in the finally block, along with disposal of the
				// state machine, even if a step throws.
				IGameObject gameObject = this.CreateWorldJigForSlot(insideSlot);
				try
				{
					stateMachine.SetActor("x", s);
					stateMachine.SetActor("world", gameObject);
					// A burning sim is doused on event 100 and keeps its outfit. Other sims lose
					// their singed buffs and change clothes.
					if (FirefighterSituation.IsSimOnFire(s))
					{
						PoolPortalObject.DouseSimEventHandler douseSimEventHandler = new PoolPortalObject.DouseSimEventHandler(s);
						if (douseSimEventHandler!=null)
						{
							stateMachine.AddOneShotScriptEventHandler(100u, new SacsEventHandler(douseSimEventHandler.DouseFireSacsEventHandler));
						}
					}
					else
					{
						s.BuffManager.RemoveElement(BuffNames.Singed);
						s.BuffManager.RemoveElement(BuffNames.SingedElectricity);
						InteractionDefinition interactionDefinition = null;
						if (currentInteraction!=null)
						{
							interactionDefinition = currentInteraction.InteractionDefinition;
						}
						if (interactionDefinition == SwimHere.SkinnyDipSingleton || interactionDefinition == GetInPool.SkinnyDipSingleton)
						{
							bool flag = false;
							// A skinny dipper not already in either of these two categories has
							// its outfit refreshed, and after switching, a clothing pile is left
							// behind.
							if (s.CurrentOutfitCategory!=(OutfitCategories)2048u && s.CurrentOutfitCategory!=(OutfitCategories)1u)
							{
								flag = true;
								s.RefreshCurrentOutfit(false);
							}
							s.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim, (OutfitCategories)1u, false, false);
							if (flag)
							{
								SkinnyDipClothingPile.CreateAndPlaceClothingPile(s);
							}
						}
						else if (!s.IsPet)
						{
							// Non-pet sims already wearing an outfit from this category keep it;
							// pets never change.
							bool flag2 = s.GetCurrentOutfitCategoryFromOutfitInGameObject() == (OutfitCategories)64u;
							if (!flag2)
							{
								s.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);
							}
						}
					}
					// If the pool was destroyed before this point, no animation runs and the
					// result stays false.
					bool flag3 = !swimmingInPool.ContainerPool.HasBeenDestroyed;
					if (flag3)
					{
						if (s.IsPet)
						{
							World.SetIsSimInPool(s.ObjectId, true, swimmingPool.GetPoolSurfaceHeight(s.Position));
							// Trait lists decide the flop. An always-trait gives true and a
							// never-trait gives false. Otherwise it is a random roll at the base
							// chance, or at the increased chance for the more-likely traits.
							bool flag4 = s.TraitManager.HasAnyElement(DoggySwimHere.kTraitsThatAlwaysCorgiFlop);
							if (!flag4 && !s.TraitManager.HasAnyElement(DoggySwimHere.kTraitsThatNeverCorgiFlop))
							{
								float probability = DoggySwimHere.kBaseChanceToDoCorgiFlop;
								if (s.TraitManager.HasAnyElement(DoggySwimHere.kTraitsThatAreMoreLikelyToCorgiFlop))
								{
									probability = DoggySwimHere.kIncreasedChanceToDoCorgiFlop;
								}
								flag4 = RandomUtil.RandomChance01(probability);
							}
							stateMachine.SetParameter("CorgiFlop", flag4);
						}
						stateMachine.SetEffectActor("poolSimWakeLUpperArm", swimmingInPool.LeftArmEffect);
						stateMachine.SetEffectActor("poolSimWakeRUpperArm", swimmingInPool.RightArmEffect);
						Vector3 positionOfSlot = this.GetPositionOfSlot(insideSlot, s.SimDescription.AgeGenderSpecies, true);
						// Clears other sims within 1 unit of the landing spot inside the pool.
						s.PushSims(positionOfSlot, 1f, true);
						s.LookAtManager.DisableLookAts();
						// The middle state is configured by the subclass before it is requested.
						// The order must stay Enter, middle, Exit.
						stateMachine.EnterState("x", "Enter");
						string stateAndConfigureSMCForSimEnteringPool = this.GetStateAndConfigureSMCForSimEnteringPool(s, stateMachine, insideSlot, outsideSlot, swimmingInPool);
						stateMachine.RequestState("x", stateAndConfigureSMCForSimEnteringPool);
						stateMachine.RequestState("x", "Exit");
						// Checked after the animation because the pool may be destroyed while it
						// plays. This call may also rewrite both slots.
						bool flag5 = this.ValidatePosture(swimmingInPool, s, ref outsideSlot, ref insideSlot);
						if (flag5)
						{
							s.LookAtManager.EnableLookAts();
							// The posture is assigned only if the sim is not already swimming,
							// which keeps an existing SwimmingInPool in place.
							bool flag6 = !(s.Posture is SwimmingInPool);
							if (flag6)
							{
								s.Posture = swimmingInPool;
								s.BridgeOrigin = swimmingInPool.Idle();
							}
							this.PostPostureChange(s, insideSlot, outsideSlot, s.Posture);
							result = true;
						}
					}
				}
				finally
				{
					stateMachine.Dispose();
					gameObject.Destroy();
				}
			}
			return result;
		}

		private bool ValidatePosture(SwimmingInPool newPosture, Sim s, ref Slot outsideSlot, ref Slot insideSlot)
		{
			// An intact pool passes at once. Otherwise the sim is moved to the nearest pool; if
			// there is none, the sim is reset and this returns false.
			bool flag = newPosture.ContainerPool.HasBeenDestroyed;
			bool result;
			if (flag)
			{
				Pool poolNearestPoint = Pool.GetPoolNearestPoint(s.Position);
				bool flag2 = poolNearestPoint == null;
				if (flag2)
				{
					s.SetObjectToReset();
					result = false;
				}
				else
				{
					newPosture.ContainerPool = poolNearestPoint;
					bool atDestination;
					Sims3.Gameplay.ObjectComponents.PortalComponent.LaneInfo laneInfo = default(Sims3.Gameplay.ObjectComponents.PortalComponent.LaneInfo);
					// Locks a routing lane in the new pool, starting from this object's outside
					// slot. The lane's slots then replace the caller's, with index 0 as outside
					// and index 1 as inside.
					bool flag3 = poolNearestPoint.PortalComponent.LockRoutingLane(s, this.GetPositionOfSlot(outsideSlot), false, Route.RouteOption.None, out atDestination) && poolNearestPoint.PortalComponent.GetLaneInfo(s, out laneInfo);
					if (flag3)
					{
						outsideSlot = laneInfo.mLaneSlots[0];
						insideSlot = laneInfo.mLaneSlots[1];
						// Adds the sim to the pool's use list once, never twice.
						bool flag4 = !poolNearestPoint.IsActorUsingMe(s);
						if (flag4)
						{
							poolNearestPoint.AddToUseList(s);
						}
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
			else
			{
				result = true;
			}
			return result;
		}

		public bool GetOut(Sim s, Slot insideSlot, Slot outsideSlot)
		{
			SwimmingInPool swimmingInPool = s.Posture as SwimmingInPool;
			bool result;
			// A sim that is not swimming is treated as already out: this returns true and does
			// nothing.
			if (swimmingInPool==null)
			{
				result = true;
			}
			else
			{
				swimmingInPool.IfMermaidTakeOffTailWithSpin();
				// The mermaid tail comes off before the snap to the inside slot. On the false path
				// below, the sim is left swimming at that slot.
				s.SnapToSlot(this, insideSlot, s.SimDescription.AgeGenderSpecies, false);
				StateMachineClient stateMachine = this.GetStateMachine(s);
				if (stateMachine!=null)
				{
					stateMachine.EnableSynchronousEventSupport = true;
					IGameObject gameObject = this.CreateWorldJigForSlot(outsideSlot);
					try
					{
					stateMachine.SetActor("x", s);
					stateMachine.SetActor("world", gameObject);
					stateMachine.SetEffectActor("poolSimWakeLUpperArm", swimmingInPool.LeftArmEffect);
					stateMachine.SetEffectActor("poolSimWakeRUpperArm", swimmingInPool.RightArmEffect);
					// Clears sims within 0.6 of the exit spot on the deck and within 1 of the
					// start spot in the water.
					s.PushSims(this.GetPositionOfSlot(outsideSlot, s.SimDescription.AgeGenderSpecies, true), 0.6f, true);
					s.PushSims(this.GetPositionOfSlot(insideSlot, s.SimDescription.AgeGenderSpecies, false), 1f, true);
					s.LookAtManager.DisableLookAts();
					stateMachine.EnterState("x", "Enter");
					string stateAndConfigureSMCForSimExitingPool = this.GetStateAndConfigureSMCForSimExitingPool(s, stateMachine, insideSlot, outsideSlot, s.Standing);
					stateMachine.RequestState("x", stateAndConfigureSMCForSimExitingPool);
					stateMachine.RequestState("x", "Exit");
					s.LookAtManager.EnableLookAts();
					// Unlike GetIn, the pool is not revalidated here, and the sim is made standing
					// regardless.
					s.Posture = s.Standing;
					s.BridgeOrigin = s.Posture.Idle();
					bool isPet = s.IsPet;
					if (isPet)
					{
						// Pets are flagged as out of the pool, undoing the flag set when they got
						// in.
						World.SetIsSimInPool(s.ObjectId, false, 0f);
					}
					this.PostPostureChange(s, insideSlot, outsideSlot, s.Posture);
					result = true;
					}
					finally
					{
						stateMachine.Dispose();
						gameObject.Destroy();
					}
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		public Route CreateGetOutRoute(Sim s, Slot insideSlot)
		{
			Route route = this.PoolPortalComponent.ComponentCreateRoute(s);
			route.ExitReasonsInterrupt = (int)ExitReason.None;
			// Plans a route to the inside slot so a swimmer reaches the portal before GetOut.
			route.PlanToSlot(this, insideSlot, true);
			return route;
		}

		protected IGameObject CreateWorldJigForSlot(Slot targetSlot)
		{
			// The caller must destroy this jig. A slot at (2,0,5) facing (1,0,0) gives a jig at
			// (2.304,0,5) facing +x.
			IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson");
			gameObject.SetHiddenFlags((HiddenFlags)1);
			Matrix44 matrixOfSlot = this.GetMatrixOfSlot(targetSlot);
			Vector3 v = matrixOfSlot.at.V3;
			Vector3 position = matrixOfSlot.pos.V3 + v * PoolPortalObject.kSlotOffsetToEdge;
			gameObject.SetPosition(position);
			gameObject.SetForward(v);
			gameObject.AddToWorld();
			return gameObject;
		}

		/// <summary>
		/// Must return a state machine the base can set "x" and "world" actors on. A null result
		/// makes GetIn and GetOut return false.
		/// </summary>
		public abstract StateMachineClient GetStateMachine(Sim s);

		/// <summary>
		/// Returns the middle state name and registers the event handlers for entering the pool.
		/// </summary>
		public abstract string GetStateAndConfigureSMCForSimEnteringPool(Sim s, StateMachineClient smc, Slot insideSlot, Slot outsideSlot, Posture targetPosture);

		/// <summary>
		/// Returns the middle state name and registers the event handlers for leaving the pool; the
		/// target posture here is Standing.
		/// </summary>
		public abstract string GetStateAndConfigureSMCForSimExitingPool(Sim s, StateMachineClient smc, Slot insideSlot, Slot outsideSlot, Posture targetPosture);

		/// <summary>
		/// Called after the new posture is set, on both paths.
		/// </summary>
		public abstract void PostPostureChange(Sim s, Slot insideSlot, Slot outsideSlot, Posture targetPosture);

		public abstract PortalComponent.AddPortalsCallback AddPortalsCallback
		{
			get;
		}

		/// <summary>
		/// The pool that GetIn gives the new SwimmingInPool posture.
		/// </summary>
		public abstract Pool GetSwimmingPool();
	}
}
