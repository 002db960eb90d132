/*
 * Applies a buff that, while present, gives the Sim a hidden WonderlandSim trait element, a
 * special walk style and three solo interactions (ThrowConfetti, DanceWithSelf, HugSelf). It
 * removes them again when the buff goes. The nested interactions share one flow in
 * WonderlandInteraction.Run: enter, start a reaction broadcaster unless the run is itself a
 * reaction, play the subclass animation, then grant buffs and lifetime happiness to the recorded
 * source Sim. Broadcaster callbacks queue the same interaction on nearby eligible Sims, marked as
 * reactions, so a chain stops after one hop. HugSomeone replaces that flow with a two-Sim
 * synchronised hug that falls back to a self-hug on any failure.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;


namespace Sims3.Gameplay.ActorSystems
{
	public class BuffWonderland : Buff
	{
		public BuffWonderland(Buff.BuffData info) : base(info)
		{
		}

		/// <summary>
		/// Creates a BuffInstanceWonderland
		/// </summary>
		/// <returns>A BuffInstanceWonderland</returns>
		public override BuffInstance CreateBuffInstance()
		{
			// Hands the buff's effect value and timeout to the custom instance type, whose
			// OnLoadFixup and Dispose add and remove the solo interactions.
			return new BuffInstanceWonderland(this, BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// In a utopia world the instance's timeout count is overwritten with -1 instead of the
			// value it was created with.
			if (CauseEffectService.IsUtopiaWorld)
			{
				bi.mTimeoutCount = -1.0f;
			}

			Sim actor = bm.Actor;
			// Paired with RemoveElement in OnRemoval; the trait is hidden, so it is not shown as a
			// regular trait.
			actor.TraitManager.AddHiddenElement(TraitNames.WonderlandSim);

			// Add solos
			actor.AddSoloInteraction(ThrowConfetti.Singleton);
			actor.AddSoloInteraction(DanceWithSelf.Singleton);
			actor.AddSoloInteraction(HugSelf.Singleton);

			// wonderland style walk
			actor.RequestWalkStyle(Sim.WalkStyle.WonderlandSimWalk);

			// The base addition runs only after the trait, solos and walk style are in place.
			base.OnAddition(bm, bi, travelReaddition);
		}

		/// <summary>
		/// Solo interactions are not removed here directly; bi.Dispose reaches
		/// BuffInstanceWonderland.Dispose, which removes them before the base dispose.
		/// </summary>
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bm.Actor.TraitManager.RemoveElement(TraitNames.WonderlandSim);

			bm.Actor.UnrequestWalkStyle(Sim.WalkStyle.WonderlandSimWalk);

			bi.Dispose(bm);
		}

		#region Buff Instance
		public class BuffInstanceWonderland : BuffInstance
		{ 
			public BuffInstanceWonderland()
			{
			}

			public BuffInstanceWonderland(Buff buff, BuffNames buffGuid, int mEffectValue, float timeoutCount)
				: base(buff, buffGuid, mEffectValue, timeoutCount)
			{
			}

			/// <summary>
			/// Copies the buff, guid, effect value and the current remaining timeout count into a
			/// new instance of the same type.
			/// </summary>
			public override BuffInstance Clone()
			{
				BuffInstanceWonderland instance = new BuffInstanceWonderland(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
				return instance;
			}

			/// <summary>
			/// After a load the solo interactions are re-added only if the base fixup succeeded;
			/// the trait element and walk style are not touched here.
			/// </summary>
			public override bool OnLoadFixup(Sim actor)
			{
				bool rtn =  base.OnLoadFixup(actor);
				if (rtn)
				{
					actor.AddSoloInteraction(ThrowConfetti.Singleton);
					actor.AddSoloInteraction(DanceWithSelf.Singleton);
					actor.AddSoloInteraction(HugSelf.Singleton);
				}
				return rtn;
			}

			public override void Dispose(BuffManager bm)
			{
				// Remove solos
				Sim actor = bm.Actor;
				actor.RemoveSoloInteraction(ThrowConfetti.Singleton);
				actor.RemoveSoloInteraction(DanceWithSelf.Singleton);
				actor.RemoveSoloInteraction(HugSelf.Singleton);

				base.Dispose(bm);
			}
		}
		#endregion

		#region General purpose interaction
		/// <summary>
		/// Shared base for the Wonderland interactions: subclasses supply the animation
		/// (RunUnique), the broadcaster (CreateReactionBroadcaster) and the happiness amount
		/// (LHGain).
		/// </summary>
		public abstract class WonderlandInteraction : Interaction<Sim, Sim>
		{
			/// <summary>
			/// Only created for runs that are not reactions, and ended in Cleanup so it does not
			/// outlive the interaction.
			/// </summary>
			ReactionBroadcaster mBroadcaster;
			bool mIsReaction = false;
			/// <summary>
			/// Zero means no source Sim; DoReactHelper and AffectSurroundingSims set it to the Sim
			/// whose action caused this run.
			/// </summary>
			ulong mSourceSimDescriptionId = 0;

			public ulong SourceSimDesId
			{
				get{ return mSourceSimDescriptionId; }
				set{ mSourceSimDescriptionId = value; }
			}

			public bool IsReaction
			{
				get { return mIsReaction; }
				set { mIsReaction = value; }
			}

			protected override bool Run()
			{
				StandardEntry();
				// Reactions never broadcast, which keeps one confetti throw from triggering
				// endless secondary reactions.
				if (!IsReaction)
				{
					mBroadcaster = CreateReactionBroadcaster();
				}
				BeginCommodityUpdates();

				RunUnique();

				// Commodity updates close before the benefit buffs are added, then StandardExit
				// runs last.
				EndCommodityUpdates(true);

				// Spread the happiness
				GiveInteractonBenefits();

				StandardExit();

				// Reports success even if RunUnique returned early, so benefits are granted either
				// way.
				return true;
			}

			public override void Cleanup()
			{
				if (mBroadcaster != null)
				{
					mBroadcaster.EndBroadcast();
					mBroadcaster = null;
				}

				base.Cleanup();
			}

			/// <summary>
			/// Amount added to the source Sim's lifetime happiness; with the tuned 5 the headline
			/// effect reads "+5".
			/// </summary>
			protected abstract int LHGain
			{
				get;
			}

			/// <summary>
			/// Always gives the actor both buffs; EnjoyedWonderland then blocks the actor's
			/// autonomous Wonderland interactions and makes it fail the candidate check for further
			/// reactions. Credit goes to the source only when the id is non-zero, the description
			/// is found, it has a created Sim and that Sim is not an NPC.
			/// </summary>
			protected void GiveInteractonBenefits()
			{
				// We all knows happiness is contagious.
				Actor.BuffManager.AddElement(BuffNames.SpreadTheHappiness, Origin.FromRainbowLand);
				Actor.BuffManager.AddElement(BuffNames.EnjoyedWonderland, Origin.FromRainbowLand);

				// If there is a source Sim, then add the Life Time Happiness.
				if (mSourceSimDescriptionId != 0)
				{
					SimDescription sourceSimdesc = SimDescription.Find(mSourceSimDescriptionId);
					if (sourceSimdesc != null)
					{
						Sim sourceSim = sourceSimdesc.CreatedSim;
						if (sourceSim != null && !sourceSim.IsNPC)
						{
							// The source is reported as the cause of the actor's twirl before the
							// happiness is added.
							EventTracker.SendEvent(EventTypeId.kCausedSimToTwirl, sourceSim, Actor);
							sourceSim.SimDescription.IncrementLifetimeHappiness(LHGain);
							// The one-shot headline effect sits over the source Sim and shows the
							// gain as text; SetNeverHide keeps it visible.
							VisualEffect vfx = VisualEffect.Create("lifetimeHappinessFx");
							sourceSim.ParentHeadlineFx(vfx);
							vfx.SetEffectHeadlineTextureOverride("+" + LHGain.ToString());
							vfx.SetNeverHide(true);
							vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SpawnAtTarget);
						}
					}
				}
			}

		protected abstract void RunUnique();

		protected abstract ReactionBroadcaster CreateReactionBroadcaster();

		/// <summary>
		/// Returns false at the first failed check: the Sim must differ from the source, be human,
		/// be older than a child, not be a service Sim or Bonehilda, and be in the world and out of
		/// any rabbit hole. It must also hold Wonderland but not EnjoyedWonderland, not already
		/// have def queued, and share the source's room when requireSameRoom is set.
		/// </summary>
		protected bool IsSimAWonderlandEffectCandidate(Sim testSim, Sim sourceSim, bool requireSameRoom, InteractionDefinition def)
		{
			if (testSim == sourceSim)
				return false;

			if (!testSim.IsHuman)
				return false;

			// Children don't react for now.
			if (testSim.SimDescription.ChildOrBelow)
				return false;

			// Service Sims don't react.
			if (testSim.Service != null)
				return false;

			if (testSim.SimDescription.IsBonehilda)
				return false;

			// Sim is busy
			if (!testSim.InWorld)
				return false;
			if (testSim.RabbitHoleCurrent != null)
				return false;
			if (testSim.BuffManager.HasElement(BuffNames.EnjoyedWonderland))
				return false;

			// Does the sim have the Wonderland buff
			if (!testSim.BuffManager.HasElement(BuffNames.Wonderland))
				return false;

			// The sim is already doing the same interaction
			if (testSim.InteractionQueue.HasInteractionOfType(def))
				return false;

			// Check that the 2 sims are in the same room (this check can be optionally disabled).
			if (requireSameRoom && !Lot.AreInSameRoom(testSim, sourceSim))
				return false;

			return true;
		}

		/// <summary>
		/// Broadcaster callback body shared by the solo interactions; the same-room check is turned
		/// off, so the broadcaster parameters alone decide reach.
		/// </summary>
		protected void DoReactHelper(Sim sim, ReactionBroadcaster broadcaster, InteractionDefinition def)
		{
			Sim broadcasterActor = broadcaster.BroadcastingObject as Sim;
			// Only a Sim broadcaster can be a source, because its SimDescriptionId is what later
			// receives the lifetime happiness.
			if (broadcasterActor != null && IsSimAWonderlandEffectCandidate(sim, broadcasterActor, false, def))
			{
				// Add this conversation into the queue.
				// Note that we don't want reaction to further chain reactions
				// so we specifically perform some of the steps inline.
				WonderlandInteraction newIxn =
					def.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true)
					as WonderlandInteraction;

				// Mark this as a reaction.
				newIxn.IsReaction = true;

				// Give the interaction the source sim's SimDescriptionID
				newIxn.SourceSimDesId = broadcasterActor.SimDescription.SimDescriptionId;

				// Queued at non-critical NPC priority as an autonomous, player-cancellable
				// interaction, only if the queue accepts it.
				sim.InteractionQueue.AddNextIfPossible(newIxn);
			}
		}
		}
		#endregion

		#region Throw Confetti
		/// <summary>
		/// Solo interaction whose unique part is a single solo animation.
		/// </summary>
		public class ThrowConfetti : WonderlandInteraction
		{
			#region Definition
			private sealed class Definition : SoloSimInteractionDefinition<ThrowConfetti>
			{
				/// <summary>
				/// Player-directed runs always pass; autonomous runs stop once the Sim has
				/// EnjoyedWonderland.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous)
					{
						// if autonomous Sim has previously enjoyed Wonderland, don't autonomously run this interaction.
						if (a.BuffManager.HasElement(BuffNames.EnjoyedWonderland))
							return false;
					}

					return true;
				}
			}

			/// <summary>
			/// Added to the Sim's solo list by the buff and used as the definition for reaction
			/// copies.
			/// </summary>
			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			[Tunable, TunableComment("Parameters for the broadcaster associated with ThrowConfetti")]
			static ReactionBroadcasterParams kInteractionReactionParams = new ReactionBroadcasterParams();
			#endregion

			/// <summary>
			/// Callback given to the broadcaster; each reacting Sim gets its own ThrowConfetti
			/// marked as a reaction.
			/// </summary>
			private void DoReact(Sim sim, ReactionBroadcaster broadcaster)
			{
				DoReactHelper(sim, broadcaster, Singleton as InteractionDefinition);
			}

			[Tunable, TunableComment("Life time happiness gain from spreading the Spread the Happiness buff.")]
			static int kLHGain = 5;

			protected override int LHGain
			{
				get { return kLHGain; }
			}

			protected override ReactionBroadcaster CreateReactionBroadcaster()
			{
				return new ReactionBroadcaster(Actor, kInteractionReactionParams, new ReactionBroadcaster.BroadcastCallback(this.DoReact));
			}

			protected override void RunUnique()
			{
				Actor.PlaySoloAnimation(
							"a_buff_wonderland_throwRainbow_x",
							true,
							ProductVersion.BaseGame);
			}
		}
		#endregion

		#region DanceWithSelf
		/// <summary>
		/// Solo dance that needs an invisible jig to find a free spot before looping the dance
		/// animation.
		/// </summary>
		public class DanceWithSelf : WonderlandInteraction
		{
			#region Definition
			private sealed class Definition : SoloSimInteractionDefinition<DanceWithSelf>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous)
					{
						// if autonomous Sim has previously enjoyed Wonderland, don't autonomously run this interaction.
						if (a.BuffManager.HasElement(BuffNames.EnjoyedWonderland))
							return false;
					}

					return true;
				}
			}
			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			[Tunable]
			[TunableComment("Parameters for the broadcaster associated with DanceWithSelf")]
			static ReactionBroadcasterParams kInteractionReactionParams = new ReactionBroadcasterParams();
			#endregion
			private void DoReact(Sim sim, ReactionBroadcaster broadcaster)
			{
				DoReactHelper(sim, broadcaster, Singleton as InteractionDefinition);
			}

			[Tunable, TunableComment("Life time happiness gain from spreading the Spread the Happiness buff.")]
			static int kLHGain = 5;
			[Tunable]
			[TunableComment("The minimum random number of Sim minutes the actor will dance with self.")]
			static float kDanceLoopDurationMin = 5;
			[Tunable]
			[TunableComment("The maximum random number of Sim minutes the actor will dance with self.")]
			static float kDanceLoopDurationMax = 30;

			protected override sealed int LHGain
			{
				get { return kLHGain; }
			}

			protected override ReactionBroadcaster CreateReactionBroadcaster()
			{
				return new ReactionBroadcaster(Actor, kInteractionReactionParams, new ReactionBroadcaster.BroadcastCallback(this.DoReact));
			}

			Core.SocialJig mJig;
			/// <summary>
			/// Every early return (no jig, no spot, failed route) skips the dance, but the base Run
			/// still grants the benefits because this method returns nothing.
			/// </summary>
			protected override void RunUnique()
			{
				mJig = GlobalFunctions.CreateObjectOutOfWorld("GuitarJig") as Core.SocialJig;
				if (mJig == null)
				{
					return;
				}
				mJig.RegisterParticipants(Actor, null);
				mJig.AddToWorld();
				// Zero opacity keeps the jig invisible; it only supplies a routing target.
				mJig.SetOpacity(0.0f, 0.0f);

				// The search starts 0.3 m behind the Sim along its facing, e.g. a Sim at (5,0,5)
				// facing +z starts at (5,0,4.7).
				Vector3 position = Actor.Position - Actor.ForwardVector * 0.3f;
				Vector3 forward = Actor.ForwardVector;
				Route route;
				if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forward))
				{
					return;
				}

				mJig.SetPosition(position);
				mJig.SetForward(forward);

				// Route
				route = mJig.RouteToJigA(Actor);
				if (!Actor.DoRoute(route))
				{
					return;
				}

				this.EnterStateMachine("DanceWithSelf", "Enter", "x");
				this.AnimateSim("Loop");
				// With the tuned values the loop lasts a random 5 to 30 Sim minutes.
				float duration = RandomUtil.GetFloat(kDanceLoopDurationMin, kDanceLoopDurationMax);
				this.DoTimedLoop(duration);
				this.AnimateSim("Exit");
			}

			/// <summary>
			/// The jig is destroyed here whether the dance finished or RunUnique returned early.
			/// </summary>
			public override void Cleanup()
			{
				if (mJig != null)
				{
					mJig.Destroy();
					mJig = null;
				}
				base.Cleanup();
			}
		}
		#endregion

		#region HugSelf
		public class HugSelf : WonderlandInteraction
		{

			#region Definition
			private sealed class Definition : SoloSimInteractionDefinition<HugSelf>
			{
				/// <summary>
				/// Besides the EnjoyedWonderland rule for autonomy, the Sim must be holding
				/// nothing.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous)
					{
						// if autonomous Sim has previously enjoyed Wonderland, don't autonomously run this interaction.
						if (a.BuffManager.HasElement(BuffNames.EnjoyedWonderland))
							return false;
					}

					// Only run this interaction on free-handed Sims.
					if (a.IsHoldingAnything())
						return false;

					return true;
				}
			}
			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			[Tunable, TunableComment("Parameters for the broadcaster associated with HugSelf")]
			static ReactionBroadcasterParams kInteractionReactionParams = new ReactionBroadcasterParams();
			#endregion
			private void DoReact(Sim sim, ReactionBroadcaster broadcaster)
			{
				DoReactHelper(sim, broadcaster, Singleton as InteractionDefinition);
			}

			[Tunable, TunableComment("Life time happiness gain from spreading the Spread the Happiness buff.")]
			static int kLHGain = 5;

			protected override int LHGain
			{
				get { return kLHGain; }
			}

			protected override ReactionBroadcaster CreateReactionBroadcaster()
			{
				return new ReactionBroadcaster(Actor, kInteractionReactionParams, new ReactionBroadcaster.BroadcastCallback(this.DoReact));
			}

			protected override void RunUnique()
			{
				Actor.PlaySoloAnimation(
							"a_utopiaLand_hugSelf_x",
							true,
							ProductVersion.BaseGame);
			}
		}
		#endregion

		#region HugSomeone
		/// <summary>
		/// Two-Sim hug: the master instance queues a linked slave on the target, both sync through
		/// Started, Routed and Committed levels on a shared two-person jig, then the master plays
		/// the paired animation.
		/// </summary>
		public class HugSomeone : WonderlandInteraction
		{

			#region Definition
			private sealed class Definition : InteractionDefinition<Sim, Sim, HugSomeone>
			{
				/// <summary>
				/// Blocks self-targeting and child targets, requires the actor to hold Wonderland,
				/// and for autonomy requires neither Sim to hold EnjoyedWonderland.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a == target)
						return false;

					// Don't run sims to children
					if (target.SimDescription.ChildOrBelow)
						return false;

					// Check wonderland buff is on sim
					if (!a.BuffManager.HasElement(BuffNames.Wonderland))
						return false;

					// Whether the actor is experiencing the effect of this buff.
					if (isAutonomous)
					{
						if (a.BuffManager.HasElement(BuffNames.EnjoyedWonderland))
							return false;
						if (target.BuffManager.HasElement(BuffNames.EnjoyedWonderland))
							return false;
					}

					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Definition for the slave side queued on the target; its test always passes, so the
			/// master alone decides whether the hug can start.
			/// </summary>
			[DoesntRequireTuning]
			private sealed class SimBDefinition : InteractionDefinition<
				Sim, Sim, HugSomeone>
			{
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Actors/Sim/HugSomeone:InteractionName", new object[0]);
				}
			}
			public static readonly InteractionDefinition SimBSingleton = new SimBDefinition();
			#endregion

			[Tunable, TunableComment("Life time happiness gain from spreading the Spread the Happiness buff.")]
			static int kLHGain = 5;

			/// <summary>
			/// Created by the master and copied to the slave, so both route to the same jig.
			/// </summary>
			public SocialJigTwoPerson mSocialJig;

			/// <summary>
			/// True for the instance that starts the hug; the copy queued on the target is set to
			/// false.
			/// </summary>
			public bool mIsMaster = true;

			[Tunable, TunableComment("The maximum timeout in Sim minutes the actor will wait to sync up with another Sim before giving up and just hugging self")]
			static float kSyncTimeout = 10f;

			[Tunable, TunableComment("The effect range in meters of witnessing the HugSomeone.")]
			public static float kEffectRadius = 10.0f;
			[Tunable, TunableComment("Specifies whether or not the broadcaster effects object through walls that define an enclosed room boundary.")]
			public static bool kAffectBroadcasterRoomOnly = true;

			protected override int LHGain
			{
				get { return kLHGain; }
			}

			#region Run
			/// <summary>
			/// Replaces the base Run completely, so no reaction broadcaster is made; spreading
			/// happens only through AffectSurroundingSims. Every failure path ends in JustHugSelf,
			/// and after StartSync succeeds it also calls FinishLinkedInteraction first.
			/// </summary>
			protected override bool Run()
			{
				// The slave is not queued if the actor already has an exit reason or the target
				// already holds a slave hug.
				if (mIsMaster && !Actor.HasExitReason() && !Target.InteractionQueue.HasInteractionOfType(SimBSingleton))
				{
					HugSomeone interaction = SimBSingleton.CreateInstance(Actor, Target, GetPriority(), Autonomous, CancellableByPlayer) as HugSomeone;
					interaction.IsReaction = IsReaction;
					interaction.SourceSimDesId = this.SourceSimDesId;
					interaction.mIsMaster = false;
					interaction.mSocialJig = this.mSocialJig;
					interaction.LinkedInteractionInstance = this;
					// AddNext puts the slave right after the target's current interaction; if
					// refused the actor hugs itself.
					bool rtn = Target.InteractionQueue.AddNext(interaction);
					if (!rtn)
					{
						JustHugSelf();

						return false;
					}
				}

				if (!SafeToSync())
				{
					JustHugSelf();
					return false;
				}

				if (!StartSync(mIsMaster))
				{
					FinishLinkedInteraction(mIsMaster);
					JustHugSelf();

					return false;
				}

				// Create the social jig if master
				if (mIsMaster && mSocialJig == null)
				{
					// Made out of world and invisible, placed near the target, and only added to
					// the world once a valid spot is set.
					mSocialJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as Core.SocialJigTwoPerson;
					mSocialJig.RegisterParticipants(Actor, Target);
					mSocialJig.SetOpacity(0.0f, 0.0f);

					Vector3 position = Target.Position;
					Vector3 forward = Target.ForwardVector;
					if (!GlobalFunctions.FindGoodLocationNearby(mSocialJig, ref position, ref forward))
					{
						FinishLinkedInteraction(mIsMaster);
						JustHugSelf();

						return false;
					}

					mSocialJig.SetPosition(position);
					mSocialJig.SetForward(forward);

					mSocialJig.AddToWorld();
					HugSomeone other = this.LinkedInteractionInstance as HugSomeone;
					// Hands the jig to the slave, which checks for it after the Started sync.
					other.mSocialJig = this.mSocialJig;
				}

				Actor.SynchronizationLevel = Sim.SyncLevel.Started;
				// Each stage waits up to kSyncTimeout (10 Sim minutes by default) for the partner
				// to reach the same level.
				if (!Actor.WaitForSynchronizationLevelWithSim(Actor.SynchronizationTarget, Sim.SyncLevel.Started, kSyncTimeout))
				{
					FinishLinkedInteraction(mIsMaster);
					JustHugSelf();

					return false;
				}

				// Mainly guards the slave, which never creates a jig and depends on the master
				// having handed one over.
				if (mSocialJig == null)
				{
					FinishLinkedInteraction(mIsMaster);
					JustHugSelf();

					return false;
				}

				Route route = null;

				// The master takes jig slot A and the slave slot B so they stand facing each
				// other.
				if (mIsMaster)
				{
					route = mSocialJig.RouteToJigA(Actor);
				}
				else
				{
					route = mSocialJig.RouteToJigB(Actor);
				}

				if (!Actor.DoRoute(route))
				{
					FinishLinkedInteraction(mIsMaster);
					JustHugSelf();

					return false;
				}

				Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
				if (!Actor.WaitForSynchronizationLevelWithSim(Actor.SynchronizationTarget, Sim.SyncLevel.Routed, kSyncTimeout))
				{
					FinishLinkedInteraction(mIsMaster);
					JustHugSelf();

					return false;
				}

				// Standard entry
				StandardEntry(false);

				Actor.SynchronizationLevel = Sim.SyncLevel.Committed;
				if (!Actor.WaitForSynchronizationLevelWithSim(Actor.SynchronizationTarget, Sim.SyncLevel.Committed, kSyncTimeout))
				{
					FinishLinkedInteraction(mIsMaster);
					JustHugSelf();
					// Standard exit
					StandardExit(false, false);
					return false;
				}

				// Start the commodity updates
				BeginCommodityUpdates();

				// Run the specific ixn logic
				RunUnique();

				// affect people
				if (!IsReaction && mIsMaster)
				{
					AffectSurroundingSims();
				}

				// Ends the linked side before benefits, so each Sim grants its own benefits
				// afterwards.
				FinishLinkedInteraction(mIsMaster);

				// End the commodity updates
				EndCommodityUpdates(true);

				// Spread the happiness
				GiveInteractonBenefits();

				// Standard exit
				StandardExit(false, false);

				WaitForSyncComplete();

				return true;
			}
			#endregion

			/// <summary>
			/// Destroys whatever jig reference this instance still holds, master or slave.
			/// </summary>
			public override void Cleanup()
			{
				if (mSocialJig != null)
				{
					mSocialJig.Destroy();
					mSocialJig = null;
				}

				base.Cleanup();
			}

			#region Broadcast
			/// <summary>
			/// Returns null because HugSomeone.Run never calls it; nearby Sims are recruited
			/// directly by AffectSurroundingSims.
			/// </summary>
			protected override ReactionBroadcaster CreateReactionBroadcaster()
			{
				return null;
			}
			#endregion

			#region RunUnique
			/// <summary>
			/// The master drives both Sims through the shared social state machine with x and y
			/// roles; the slave just waits in DoLoop until it is released.
			/// </summary>
			protected override void RunUnique()
			{
				if (mIsMaster)
				{
					// Get Look At
					Actor.LookAtManager.EnableLookAts();
					Target.LookAtManager.EnableLookAts();

					// Enter
					EnterStateMachine("social_generic", "enter", "x", "y");

					// Set Anims
					SetParameter("AnimX", "a2a_soc_Neutral_FriendlyHug_Friendly_Neutral_x");
					SetParameter("AnimY", "a2a_soc_Neutral_FriendlyHug_Friendly_Neutral_y");
					SetParameter("AnimW", "a2a_soc_Neutral_FriendlyHug_Friendly_Neutral_x");
					SetParameter("AnimZ", "a2a_soc_Neutral_FriendlyHug_Friendly_Neutral_y");

					// Join
					AnimateJoinSims("social");
				}
				else
				{
					DoLoop(ExitReason.Default);
				}
			}
			#endregion

			#region Just Hug Self
			/// <summary>
			/// Fallback when the pair cannot hug: a solo hug animation without StandardEntry, full
			/// benefits, and the same spread rule as a successful hug.
			/// </summary>
			private void JustHugSelf()
			{
				Actor.PlaySoloAnimation(
							"a_utopiaLand_hugSelf_x",
							true,
							ProductVersion.BaseGame);

				GiveInteractonBenefits();

				if (!IsReaction && mIsMaster)
				{
					AffectSurroundingSims();
				}
			}
			#endregion

			#region Spread the Joy
			/// <summary>
			/// Looks within kEffectRadius of the actor, drops the target, and applies the room
			/// limit from kAffectBroadcasterRoomOnly; the actor itself fails the candidate check as
			/// its own source.
			/// </summary>
			private List<Sim> GetWonderlandEffectCandidates()
			{
				Sim[] sims = Queries.GetObjects<Sim>(Actor.Position, kEffectRadius);
				List<Sim> candidateList = new List<Sim>();

				foreach (Sim sim in sims)
				{
					if (sim != Target
						&& IsSimAWonderlandEffectCandidate(sim, Actor, kAffectBroadcasterRoomOnly, Singleton)
					   )
					{
						candidateList.Add(sim);
					}
				}
				return candidateList;
			}


			/// <summary>
			/// Pairs candidates in list order into HugSomeone reactions and gives any leftover Sim
			/// a HugSelf. For [A, B, C, D, E]: B hugs A and D hugs C, both queued on A's and C's
			/// queues, then E hugs itself.
			/// </summary>
			private void AffectSurroundingSims()
			{
				// Every queued reaction carries the actor's id, so a non-NPC actor gains lifetime
				// happiness from each completed reaction.
				ulong id = Actor.SimDescription.SimDescriptionId;

				List<Sim> candidateList = GetWonderlandEffectCandidates();

				while (candidateList.Count >= 2)
				{
					Sim simA = candidateList[0];
					candidateList.Remove(simA);
					Sim simB = candidateList[0];
					candidateList.Remove(simB);

					HugSomeone ixn =
						Singleton.CreateInstance(simB, simA, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true)
						as HugSomeone;

					// Mark this as a reaction.
					ixn.IsReaction = true;

					// Give the interaction the source sim's SimDescriptionID
					ixn.SourceSimDesId = id;

					simA.InteractionQueue.AddNextIfPossible(ixn);
				}

				// So there is an odd Sim out
				if (candidateList.Count >= 1)
				{
					Sim sim = candidateList[0];
					HugSelf ixn =
						HugSelf.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true)
						as HugSelf;

					ixn.IsReaction = true;

					ixn.SourceSimDesId = id;

					sim.InteractionQueue.AddNextIfPossible(ixn);
				}
			}
			#endregion
		}
		#endregion
	}
}
