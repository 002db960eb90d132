/*
 * Turns a sim into an ice statue for the length of a buff and then breaks them out of it.
 * OnAddition records the sim and grants a hidden fire-immunity trait if they lack it. FreezeSim
 * then shuts off socials, autonomy and motives, builds a statue out of world and queues the freeze
 * animation. A script event in that animation calls SimFreezePose, which copies the sim's mesh
 * onto the statue, hides the sim, attaches the ice-block effect and adds a flowing puddle.
 * OnRemoval reverses the freeze and queues a break-out animation, and the BuffInstancFrozenSolid
 * instance holds the state the buff and both interactions share.
 */
using System;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using static Sims3.Gameplay.Objects.Alchemy.MagicWand;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
namespace Sims3.Gameplay.ActorSystems
{
	public class BuffFrozenSolid : Buff
	{
		/// <summary>
		/// Static tuning shared by both pose paths when they add the flowing puddle under the
		/// statue.
		/// </summary>
		[TunableComment("Flowing puddle tuning")]
		private static PuddleManager.FlowingPuddleTuning kPuddlesTuning = new PuddleManager.FlowingPuddleTuning();
		public class SimFreezeSolid : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, SimFreezeSolid>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/ActorSystems/BuffFrozenSolid/SimFreezeSolid:InteractionName", new object[0]);
				}
			}
			public BuffFrozenSolid.BuffInstancFrozenSolid mBuffInst;
			public bool mNeedXEVT = true;
			public static readonly InteractionDefinition Singleton = new Definition();
			public override ThumbnailKey GetIconKey()
			{
				ThumbnailKey result = new ThumbnailKey(ResourceKey.CreatePNGKey("moodlet_frozensolid", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
				return result;
			}
			/// <summary>
			/// Plays the freeze animation and then keeps the actor occupied until the buff removes
			/// it or the wait runs out.
			/// </summary>
			protected override bool Run()
			{
				SimIFace.StateMachineClient stateMachineClient = SimIFace.StateMachineClient.Acquire(Actor.Proxy.ObjectId, "FrozenSolid", AnimationPriority.kAPDefault, true);
				if (mBuffInst != null && stateMachineClient != null)
				{
					// FreezeSim sets this flag so that only one of the two queued freeze
					// interactions (LOD model or real sim) registers the pose handler for event
					// 101.
					if (mNeedXEVT)
					{
						stateMachineClient.AddOneShotScriptEventHandler(101u, mBuffInst.SimFreezePose);
					}
					stateMachineClient.SetActor("x", Actor);
					stateMachineClient.EnterState("x", "Enter");
					stateMachineClient.RequestState("x", "Freeze");
					stateMachineClient.RequestState("x", "FreezeExit");
					// Waits at most the buff's timeout count plus 4. OnRemoval adds
					// ExitReason.CanceledByScript to the frozen sim, which ends this wait early
					// when the buff is removed.
					Actor.WaitForExitReason(mBuffInst.mTimeoutCount + 4f, ExitReason.CanceledByScript);
				}
				return true;
			}
		}
		public class SimFreezeBreakOut : ImmediateInteraction<Sim, GameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, GameObject, SimFreezeBreakOut>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/ActorSystems/BuffFrozenSolid/SimFreezeBreakOut:InteractionName", new object[0]);
				}
			}
			public BuffFrozenSolid.BuffInstancFrozenSolid mBuffInst;
			public static readonly InteractionDefinition Singleton = new Definition();
			/// <summary>
			/// Handler for animation event 102 in the break-out animation. It fades the statue,
			/// drops the ice-block effect, makes the sim visible again and plays the ice-chunk
			/// effect where the statue stood.
			/// </summary>
			public void SimBreakOutIce(SimIFace.StateMachineClient sender, IEvent evt)
			{
				// Does nothing unless the effects, the statue and the frozen sim are all still
				// set, so it cannot act after Cleanup has cleared them.
				if (mBuffInst != null && mBuffInst.mIceBlockVfx != null && mBuffInst.mIceChunksVfx != null && mBuffInst.mStatue != null && mBuffInst.mFrozenSim != null)
				{
					mBuffInst.mStatue.FadeOut(false, true, 0.05f);
					if (mBuffInst.mIceBlockVfx != null)
					{
						mBuffInst.mIceBlockVfx.Stop();
						mBuffInst.mIceBlockVfx.Dispose();
						mBuffInst.mIceBlockVfx = null;
					}
					mBuffInst.mFrozenSim.SetOpacity(1f, 0f);
					// The chunks are placed at the statue's position snapped to the floor and use
					// the statue's orientation, so the crumble appears at the statue's feet.
					mBuffInst.mIceChunksVfx.SetPosAndOrient(World.SnapToFloor(mBuffInst.mStatue.Position), mBuffInst.mStatue.ForwardVector, mBuffInst.mStatue.UpVector);
					mBuffInst.mIceChunksVfx.Start(VisualEffect.TransitionType.HardTransition);
				}
			}
			protected override bool Run()
			{
				bool result = false;
				SimIFace.StateMachineClient stateMachineClient = SimIFace.StateMachineClient.Acquire(Actor.Proxy.ObjectId, "FrozenSolid", AnimationPriority.kAPDefault, true);
				if (stateMachineClient != null)
				{
					// The handler is one-shot, so the statue is removed only once per break-out.
					stateMachineClient.AddOneShotScriptEventHandler(102u, SimBreakOutIce);
					stateMachineClient.SetActor("x", Actor);
					stateMachineClient.EnterState("x", "Enter");
					stateMachineClient.RequestState("x", "Freeze");
					stateMachineClient.RequestState(true, "x", "BreakOutExit");
					result = true;
				}
				return result;
			}
			/// <summary>
			/// Releases the ice-chunk effect and clears the shared references on the buff instance,
			/// then drops this interaction's link to it.
			/// </summary>
			public override void Cleanup()
			{
				if (mBuffInst != null)
				{
					if (mBuffInst.mIceChunksVfx != null)
					{
						mBuffInst.mIceChunksVfx.Stop();
						mBuffInst.mIceChunksVfx.Dispose();
						mBuffInst.mIceChunksVfx = null;
					}
					mBuffInst.mFrozenSim = null;
					mBuffInst.mStatue = null;
					mBuffInst = null;
				}
				base.Cleanup();
			}
		}
		/// <summary>
		/// Per-sim state for one freeze. It holds the frozen sim, an optional invisible copy used
		/// as the LOD model, the statue object and the two effects.
		/// </summary>
		public class BuffInstancFrozenSolid : BuffInstance
		{
			public Sim mFrozenSim;
			public Sim mLODModelSim;
			public SimDescription mLODDescSim;
			public GameObject mStatue;
			public VisualEffect mIceBlockVfx;
			public VisualEffect mIceChunksVfx;
			public Vector3 mResetPos;
			public Vector3 mResetForward;
			public bool mAddedImmuneToFire;
			private static uint sPlacementShapeHash = ResourceUtils.HashString32("sculptureHumanStatue_ftp_placementShape");
			public BuffInstancFrozenSolid()
			{
			}
			public BuffInstancFrozenSolid(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			/// <summary>
			/// Only the constructor arguments are carried over. Runtime fields such as the statue,
			/// the effects and the sims start empty in the clone.
			/// </summary>
			public override BuffInstance Clone()
			{
				BuffInstance result = new BuffInstancFrozenSolid(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
				return result;
			}
			/// <summary>
			/// Requires mFrozenSim to be set, which OnAddition does first. When bDisable is true it
			/// increments the autonomy-disabled count, and BreakOutSim later decrements it.
			/// </summary>
			public void FreezeSim(bool bDisable)
			{
				mIceBlockVfx = VisualEffect.Create("ep7BuffFrozenBlock_main");
				mIceChunksVfx = VisualEffect.Create("ep7BuffFrozenIceCrumble_main");
				if (bDisable)
				{
					mFrozenSim.DisableSocialsOnSim();
					mFrozenSim.Autonomy.IncrementAutonomyDisabled();
				}
				mFrozenSim.SimDescription.ShowSocialsOnSim = false;
				mFrozenSim.SimDescription.Contactable = false;
				mFrozenSim.Autonomy.AllowedToRunMetaAutonomy = false;
				foreach (Motive item in mFrozenSim.Motives.AllMotives)
				{
					item.DisableMotive();
				}
				// Passing an empty kind list freezes decay for every commodity.
				mFrozenSim.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);
				mStatue = GlobalFunctions.CreateObjectOutOfWorld("HumanStatueBuff", ProductVersion.BaseGame, null, null) as GameObject;
				// If the statue cannot be created, the method returns here with the sim already
				// disabled, and no LOD copy or freeze interaction is queued.
				if (mStatue == null || mStatue is FailureObject)
				{
					return;
				}
				ISculptureFrozenSim sculptureFrozenSim = mStatue as ISculptureFrozenSim;
				if (sculptureFrozenSim != null)
				{
					sculptureFrozenSim.SetFrozenSim(mFrozenSim);
					mStatue.AddInteraction(CastFireBlastOnStatue.Singleton);
					mStatue.AddInteraction(CastSunlightCharmOnStatue.Singleton);
					mStatue.RemoveInteractionByType(ScratchObject.Singleton);
				}
				// Makes a temporary NPC copy of the sim and instantiates it fully transparent.
				// LowLODPose uses this copy to build the sculpture mesh.
				mLODDescSim = new SimDescription(mFrozenSim.SimDescription);
				Household.NpcHousehold.AddTemporary(mLODDescSim);
				mLODModelSim = mLODDescSim.Instantiate(mFrozenSim.Position, mLODDescSim.DefaultOutfitKey, true, true);
				mLODModelSim.SetOpacity(0f, 0f);
				uint option = 0u;
				DeviceConfig.GetOption("SimQuality", out option);
				// When the SimQuality option equals 1, SimFreezePose takes the LowLODPose path. In
				// that case the LOD copy's freeze interaction is the one that carries the pose
				// event.
				bool flag = option == 1u;
				if (flag && mLODModelSim.InternalLotCurrent != null)
				{
					mLODModelSim.SetPosition(mFrozenSim.Position);
					mLODModelSim.SetForward(mFrozenSim.ForwardVector);
					SimFreezeSolid simFreezeSolid = SimFreezeSolid.Singleton.CreateInstance(mLODModelSim, mLODModelSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false) as SimFreezeSolid;
					simFreezeSolid.mBuffInst = this;
					simFreezeSolid.mNeedXEVT = flag;
					mLODModelSim.InteractionQueue.CancelAllInteractions();
					// Queued interactions are cancelled first so the freeze runs immediately as a
					// continuation.
					mLODModelSim.InteractionQueue.PushAsContinuation(simFreezeSolid, true);
				}
				if (mFrozenSim.InternalLotCurrent != null)
				{
					SimFreezeSolid simFreezeSolid2 = SimFreezeSolid.Singleton.CreateInstance(mFrozenSim, mFrozenSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false) as SimFreezeSolid;
					simFreezeSolid2.mBuffInst = this;
					// This is the opposite of the LOD copy's flag, so on the other quality setting
					// the real sim's animation triggers SimFreezePose.
					simFreezeSolid2.mNeedXEVT = !flag;
					mFrozenSim.InteractionQueue.CancelAllInteractions();
					mFrozenSim.InteractionQueue.PushAsContinuation(simFreezeSolid2, true);
				}
			}
			/// <summary>
			/// Undoes the visual part of the freeze: it fades the statue, disposes the ice-block
			/// effect and restores the sim's opacity.
			/// </summary>
			public void CleanupStatue()
			{
				if (mStatue != null)
				{
					mStatue.FadeOut(false, true, 0.05f);
				}
				if (mIceBlockVfx != null)
				{
					mIceBlockVfx.Stop();
					mIceBlockVfx.Dispose();
					mIceBlockVfx = null;
				}
				if (mFrozenSim != null)
				{
					mFrozenSim.SetOpacity(1f, 0f);
				}
			}
			/// <summary>
			/// Removes the temporary LOD description from the NPC household, destroys the model and
			/// disposes the description. Each step is skipped if its field is already null, so
			/// calling it twice is harmless.
			/// </summary>
			public void CleanupLODSim()
			{
				if (mLODDescSim != null && Household.NpcHousehold.Contains(mLODDescSim))
				{
					Household.NpcHousehold.RemoveTemporary(mLODDescSim);
				}
				if (mLODModelSim != null)
				{
					mLODModelSim.Destroy();
					mLODModelSim = null;
				}
				if (mLODDescSim != null)
				{
					mLODDescSim.Dispose();
					mLODDescSim = null;
				}
			}
			/// <summary>
			/// Undoes the changes FreezeSim made. Zombies do not get socials back. If the sim is on
			/// a lot, it queues SimFreezeBreakOut with the statue as target.
			/// </summary>
			public void BreakOutSim()
			{
				if (!mFrozenSim.SimDescription.IsZombie)
				{
					mFrozenSim.SimDescription.ShowSocialsOnSim = true;
					mFrozenSim.EnableSocialsOnSim();
				}
				mFrozenSim.SimDescription.Contactable = true;
				mFrozenSim.Autonomy.AllowedToRunMetaAutonomy = true;
				mFrozenSim.Autonomy.DecrementAutonomyDisabled();
				foreach (Motive item in mFrozenSim.Motives.AllMotives)
				{
					item.EnableMotive();
				}
				mFrozenSim.Motives.RestoreDecays();
				if (mFrozenSim.InternalLotCurrent != null)
				{
					SimFreezeBreakOut simFreezeBreakOut = SimFreezeBreakOut.Singleton.CreateInstance(mStatue, mFrozenSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false) as SimFreezeBreakOut;
					simFreezeBreakOut.mBuffInst = this;
					mFrozenSim.InteractionQueue.PushAsContinuation(simFreezeBreakOut, true);
				}
			}
			/// <summary>
			/// Reads SimQuality again when the event fires, so the pose path follows the setting at
			/// that moment.
			/// </summary>
			public void SimFreezePose(SimIFace.StateMachineClient sender, IEvent evt)
			{
				uint option = 0u;
				DeviceConfig.GetOption("SimQuality", out option);
				if (option == 1u)
				{
					LowLODPose();
				}
				else
				{
					HighLODPose();
				}
			}
			/// <summary>
			/// Builds a sculpture from the LOD copy and polls it once per tick for up to 5 sim
			/// minutes. On timeout, or if the task is not done, the statue gets no model and is not
			/// added to the world.
			/// </summary>
			public void LowLODPose()
			{
				bool flag = false;
				ModelGrab modelGrab = null;
				SimBuilderTaskSculpture simBuilderTaskSculpture = new SimBuilderTaskSculpture(mFrozenSim.SimDescription, mLODModelSim.ObjectId, 1);
				Simulator.AddObject(simBuilderTaskSculpture);
				long currentTicks = SimClock.CurrentTicks;
				long num = currentTicks + SimClock.ConvertToTicks(5f, TimeUnit.Minutes);
				while (!simBuilderTaskSculpture.CreatingEnded)
				{
					if (currentTicks >= num)
					{
						flag = true;
						break;
					}
					Simulator.Sleep(1u);
					currentTicks = SimClock.CurrentTicks;
				}
				// The task is stopped on both the timeout path and the success path.
				simBuilderTaskSculpture.Stop();
				if (!flag && simBuilderTaskSculpture.Done)
				{
					if (!flag)
					{
						ResourceKey key = World.CaptureMeshForSculpture(mLODModelSim.ObjectId);
						modelGrab = new ModelGrab(key);
						mStatue.SetModel(key);
					}
					mStatue.AddComponent<SculptureComponent>(new object[0]);
					mStatue.SculptureComponent.SetSculptureInfo(mFrozenSim, SculptureComponent.SculptureMaterial.Ice, 0f, SculptingSkill.SculptureQuality.Normal, mLODModelSim);
					mStatue.SculptureComponent.MedatorInstanceName = "HumanStatueBuff";
					mStatue.SculptureComponent.SetModelGrab(modelGrab);
					mStatue.SetPosition(mLODModelSim.Position);
					mStatue.SetForward(mLODModelSim.ForwardVector);
					mStatue.AddToWorld();
					mStatue.SetOpacity(1f, 0f);
				}
				// The real sim is hidden and the LOD copy is destroyed even when no statue model
				// was made.
				mFrozenSim.SetOpacity(0f, 0f);
				CleanupLODSim();
				if (mIceBlockVfx != null)
				{
					mIceBlockVfx.SetParentObjectId(mStatue.ObjectId);
					mIceBlockVfx.ParentTo(mStatue, (Slot)831137836u);
					mIceBlockVfx.Start(VisualEffect.TransitionType.SoftTransition);
					// Stores the sim's position and facing at the moment of freezing.
					mResetPos = mFrozenSim.Position;
					mResetForward = mFrozenSim.ForwardVector;
				}
				PuddleManager.AddFlowingPuddle(mStatue, kPuddlesTuning);
			}
			/// <summary>
			/// Tries to capture the real sim's mesh up to 10 times. If every try returns the
			/// invalid key, it returns with the sim still visible and no statue, effect or puddle.
			/// </summary>
			public void HighLODPose()
			{
				ResourceKey key = ResourceKey.kInvalidResourceKey;
				for (int i = 0; i < 10; i++)
				{
					key = World.CaptureMeshForSculpture(mFrozenSim.ObjectId);
					if (key != ResourceKey.kInvalidResourceKey)
					{
						break;
					}
				}
				if (key == ResourceKey.kInvalidResourceKey)
				{
					return;
				}
				mStatue.SetModel(key);
				ModelGrab modelGrab = new ModelGrab(key);
				mStatue.AddComponent<SculptureComponent>(new object[0]);
				// Unlike the low-quality path, this passes 10 rather than 0 and uses the real sim
				// as the model source.
				mStatue.SculptureComponent.SetSculptureInfo(mFrozenSim, SculptureComponent.SculptureMaterial.Ice, 10f, SculptingSkill.SculptureQuality.Normal, mFrozenSim);
				mStatue.SculptureComponent.SetModelGrab(modelGrab);
				mStatue.SetPosition(mFrozenSim.Position);
				mStatue.SetForward(mFrozenSim.ForwardVector);
				mStatue.AddToWorld();
				mStatue.SetOpacity(1f, 0f);
				mFrozenSim.SetOpacity(0f, 0f);
				if (mIceBlockVfx != null)
				{
					mIceBlockVfx.SetParentObjectId(mStatue.ObjectId);
					mIceBlockVfx.ParentTo(mStatue, (Slot)831137836u);
					mIceBlockVfx.Start(VisualEffect.TransitionType.SoftTransition);
					mResetPos = mFrozenSim.Position;
					mResetForward = mFrozenSim.ForwardVector;
				}
				PuddleManager.AddFlowingPuddle(mStatue, kPuddlesTuning);
			}
		}
		public BuffFrozenSolid(Buff.BuffData info) : base(info)
		{
		}
		/// <summary>
		/// The buff's timeout in sim minutes becomes the instance's mTimeoutCount, which
		/// SimFreezeSolid uses to bound its wait.
		/// </summary>
		public override BuffInstance CreateBuffInstance()
		{
			Buff buff = this;
			BuffNames buffGuid = base.BuffGuid;
			int effectValue = base.EffectValue;
			float timeoutSimMinutes = base.TimeoutSimMinutes;
			BuffInstance result = new BuffInstancFrozenSolid(buff, buffGuid, effectValue, timeoutSimMinutes);
			return result;
		}
		/// <summary>
		/// The trait is added only if the sim lacked it, and mAddedImmuneToFire records this so
		/// OnRemoval removes only a trait this buff granted.
		/// </summary>
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstancFrozenSolid buffInstancFrozenSolid = bi as BuffInstancFrozenSolid;
			buffInstancFrozenSolid.mFrozenSim = bm.Actor;
			if (!buffInstancFrozenSolid.mFrozenSim.TraitManager.HasElement(TraitNames.ImmuneToFire))
			{
				buffInstancFrozenSolid.mAddedImmuneToFire = true;
				buffInstancFrozenSolid.mFrozenSim.TraitManager.AddHiddenElement(TraitNames.ImmuneToFire);
			}
			buffInstancFrozenSolid.FreezeSim(true);
			base.OnAddition(bm, bi, travelReaddition);
		}
		/// <summary>
		/// The exit reason comes first so the running freeze interaction stops before the break-out
		/// is queued.
		/// </summary>
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			BuffInstancFrozenSolid buffInstancFrozenSolid = bi as BuffInstancFrozenSolid;
			buffInstancFrozenSolid.mFrozenSim.AddExitReason(ExitReason.CanceledByScript);
			buffInstancFrozenSolid.BreakOutSim();
			// The SoCold buff is added only when the current context can yield.
			if (Simulator.CheckYieldingContext(false))
			{
				buffInstancFrozenSolid.mFrozenSim.BuffManager.AddElement(BuffNames.SoCold, Origin.FromSpell);
			}
			if (buffInstancFrozenSolid.mAddedImmuneToFire)
			{
				buffInstancFrozenSolid.mFrozenSim.TraitManager.RemoveElement(TraitNames.ImmuneToFire);
			}
			// Clears the LOD copy in case SimFreezePose never ran and so never removed it.
			buffInstancFrozenSolid.CleanupLODSim();
			base.OnRemoval(bm, bi);
		}
	}
}
