/*
 * Moves a sim from swimming into a scuba-diving posture and back again. ScubaDive finds a routable
 * spot on level 0 near the water edge and puts on a mermaid tail or a dive outfit. It then plays
 * the state machine's InScuba transition, whose script events move the camera, fade the sim out
 * and fade it back in at that spot. Finally it installs a ScubaDiving posture built on that state
 * machine. EndScubaDive reuses the diving posture's state machine, idles for at least a tuned time
 * and plays Surface. It then installs SwimmingInPool on the ocean with swimwear or a tail. Both
 * classes attach the same three one-shot handlers and detach them in Cleanup.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using System.Collections.Generic;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Scuba
{
	public sealed class ScubaDive : Interaction<Sim, Sim>, ITransitionForcesGetOutIntoWater
	{
		/// <summary>
		/// An empty menu path marks the default singleton. The two instances that AddInteractions
		/// creates carry a shared submenu path, and mRetroOutfit chooses between the retro and
		/// standard outfits.
		/// </summary>
		private sealed class Definition : InteractionDefinition<Sim, Sim, ScubaDive>
		{
			private bool mRetroOutfit;
			private string mMenuPath = "";
			public Definition()
			{
			}
			public Definition( string menuPath, bool retro )
			{
				mRetroOutfit = retro;
				mMenuPath = menuPath;
			}
			/// <summary>
			/// With no menu path the entry sits at the top level; otherwise it appears under one
			/// submenu named by the path.
			/// </summary>
			public override string[] GetPath(bool isFemale)
			{
				if (mMenuPath == "")
				{
					return new string[0];
				}
				return new string[]
				{
					mMenuPath
				};
			}
			/// <summary>
			/// A self-interaction: it is only valid with the actor as its own target.
			/// </summary>
			protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return actor == target;
			}
			/// <summary>
			/// Runs the scuba test for the actor's current lot first, then the base test, then the
			/// tooltip test. A failing base result is returned unchanged; other failures become
			/// Def_TestFailed.
			/// </summary>
			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (ScubaDiving.ScubaTest(parameters.Actor as Sim, parameters.Actor.LotCurrent))
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (InteractionDefinitionUtilities.IsPass(interactionTestResult))
					{
						if (!ScubaDiving.ScubaTestTooltips(parameters.Actor as Sim, parameters.Actor.LotCurrent, ref greyedOutTooltipCallback))
						{
							return InteractionTestResult.Def_TestFailed;
						}
						return InteractionTestResult.Pass;
					}
					return interactionTestResult;
				}
				return InteractionTestResult.Def_TestFailed;
			}
			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				return ScubaDiving.SharedGetInteractionName(mMenuPath, mRetroOutfit, actor);
			}
			/// <summary>
			/// The retro choice lives on the definition, but Run reads it from the instance, so it
			/// is copied over here.
			/// </summary>
			protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
			{
				ScubaDive scubaDive = base.CreateInstance(ref parameters) as ScubaDive;
				if (mRetroOutfit)
				{
					scubaDive.SetRetroOutfit();
				}
				return scubaDive;
			}
			/// <summary>
			/// A sim with maximum scuba skill who is neither a mature mermaid nor IsEP11Bot gets
			/// two entries under one localized path: retro first, then standard. Every other sim
			/// keeps the single default pair.
			/// </summary>
			protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
			{
				if (!actor.SimDescription.IsMatureMermaid && !actor.IsEP11Bot && actor.SkillManager.GetSkillLevel(SkillNames.ScubaDiving) == SkillManager.GetMaximumSupportedSkillLevel(SkillNames.ScubaDiving))
				{
					string path = Localization.LocalizeString("Gameplay/Actors/Sim/ScubaDive:InteractionName", new object[0]) + Localization.Ellipsis;
					results.Add(new InteractionObjectPair(new ScubaDive.Definition(path, true), target));
					results.Add(new InteractionObjectPair(new ScubaDive.Definition(path, false), target));
					return;
				}
				results.Add(iop);
			}
		}
		public static readonly InteractionDefinition Singleton = new ScubaDive.Definition();
		/// <summary>
		/// Spot where the sim reappears in FadeIn, found in Run; mFwd is the matching facing.
		/// </summary>
		private Vector3 mPos;
		private Vector3 mFwd;
		private bool mActorIsMermaid;
		private bool mRetroOutfit;
		/// <summary>
		/// Placed at the found spot during Run, then removed and destroyed in Cleanup whether or
		/// not Run succeeds.
		/// </summary>
		private Jig mJig;
		public override ThumbnailKey GetIconKey()
		{
			ResourceKey key = ResourceKey.CreatePNGKey("w_go_scuba_diving", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
			return new ThumbnailKey(key, ThumbnailSize.Medium);
		}
		public void SetRetroOutfit()
		{
			mRetroOutfit = true;
		}
		protected override bool Run()
		{
			// Adds the skill before any check, so the sim has a scuba skill element even if the
			// dive then fails.
			Actor.SkillManager.AddElement(SkillNames.ScubaDiving);
			this.mPos = Actor.Position;
			this.mFwd = Actor.ForwardVector;
			// Searches level 0 near the water edge. On failure Run returns before creating the jig
			// or changing the outfit, so nothing needs undoing.
			if (!GlobalFunctions.FindGoodLocationNearbyOnLevel(Actor, 0, ref this.mPos, ref this.mFwd, FindGoodLocationBooleans.Routable | FindGoodLocationBooleans.NearWaterEdge))
			{
				return false;
			}
			mJig = (GlobalFunctions.CreateJigFromObject(Actor) as Jig);
			mJig.AddToWorld();
			mJig.SetPosition(this.mPos);
			mJig.SetForward(this.mFwd);
			mActorIsMermaid = Actor.SimDescription.IsMatureMermaid;
			// For selectable sims only, this asks the NPC mermaid manager for a mermaid on this
			// lot.
			if (Actor.IsSelectable)
			{
				NPCMermaidManager.RequestNPCMermaidToDiveLot(Actor.LotCurrent);
			}
			if (this.mActorIsMermaid)
			{
				OccultMermaid.PutOnTailWithSpin(Actor.SimDescription);
				// Members of a mermaid household clear that request again, gain the tuned social
				// delta, and have energy, hunger, bladder and fun forced to maximum.
				if (Actor.Household.IsMermaidHousehold)
				{
					NPCMermaidManager.ClearNPCMermaidToDiveLotRequest(Actor.LotCurrent);
					Actor.Motives.ChangeValue(CommodityKind.Social, NPCMermaidManager.kNPCMermaidDiveSocialDelta);
					Actor.Motives.ForceSetMax(CommodityKind.Energy);
					Actor.Motives.ForceSetMax(CommodityKind.Hunger);
					Actor.Motives.ForceSetMax(CommodityKind.Bladder);
					Actor.Motives.ForceSetMax(CommodityKind.Fun);
				}
			}
			else
			{
				// Grim Reaper service sims and IsEP11Bot sims keep their outfit. For others, a
				// failed outfit change stops the dive with false. By then the jig already exists,
				// and Cleanup removes it.
				if (!(Actor.Service is GrimReaper) && !Actor.IsEP11Bot)
				{
					bool condition_already_worked = false;
					if (this.mRetroOutfit)
					{
						condition_already_worked = ScubaDiving.PutOnRetroScubaOutfit(Actor);
					}
					else
					{
						condition_already_worked = ScubaDiving.PutOnScubaOutfit(Actor);
					}
					if (!condition_already_worked)
					{
						return false;
					}
				}
			}
			this.BeginCommodityUpdates();
			this.EnterStateMachine("ScubaPosture", "Surface", "x");
			this.SetParameter("isMermaid", this.mActorIsMermaid);
			// Handlers are attached after entering the state machine and before AnimateSim, so
			// they are in place when the InScuba transition raises its script events. Being
			// one-shot, each one fires at most once.
			this.mCurrentStateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.TransitionCamera));
			this.mCurrentStateMachine.AddOneShotScriptEventHandler(102u, new SacsEventHandler(this.FadeOut));
			this.mCurrentStateMachine.AddOneShotScriptEventHandler(103u, new SacsEventHandler(this.FadeIn));
			this.AnimateSim("InScuba");
			this.EndCommodityUpdates(true);
			// Read before the posture is cleared, so the outgoing swimming posture is told to
			// leave a mermaid's tail on when it exits.
			SwimmingInPool swimmingInPool = Actor.Posture as SwimmingInPool;
			if (swimmingInPool != null && this.mActorIsMermaid)
			{
				swimmingInPool.mLeaveMermaidTailOnWhenExiting = true;
			}
			// The old posture is cleared first. The new ScubaDiving posture is then given the
			// state machine entered above, which EndScubaDive later picks up through
			// Posture.CurrentStateMachine.
			Actor.Posture = null;
			ScubaDiving scubaDiving = new ScubaDiving(this.mCurrentStateMachine, Ocean.Singleton, Actor);
			Actor.Posture = scubaDiving;
			scubaDiving.StartBubbleEffects();
			EventTracker.SendEvent(EventTypeId.kScubaDived, Actor);
			return true;
		}
		private void FadeOut(StateMachineClient sender, IEvent evt)
		{
			Actor.FadeOut(false, false, 0.4f);
		}
		/// <summary>
		/// Acts only when the camera is following this sim: it shows level 0 and follows the sim
		/// again.
		/// </summary>
		private void TransitionCamera(StateMachineClient sender, IEvent evt)
		{
			if (Camera.sCameraFollow != null && Camera.sCameraFollow.IsSimBeingFollowed(Actor))
			{
				Actor.LotCurrent.SetDisplayLevel(0);
				Camera.FollowSim(Actor, true);
			}
		}
		/// <summary>
		/// A mermaid's diving deficiency is satisfied here. The sim is then placed at the spot
		/// found in Run and faded in, and for selectable sims the HUD's lot level info is
		/// refreshed.
		/// </summary>
		private void FadeIn(StateMachineClient sender, IEvent evt)
		{
			if (this.mActorIsMermaid)
			{
				OccultMermaid.SatsifyDivingDeficiency(Actor);
			}
			Actor.SetPosition(this.mPos);
			Actor.SetForward(this.mFwd);
			Actor.FadeIn(false, 0.4f);
			if (Actor.IsSelectable)
			{
				HudModel hudModel = Responder.Instance.HudModel as HudModel;
				if (hudModel != null)
				{
					hudModel.OnLotLevelInfoChange(null, new World.LotLevelInfoChangeEventArgs(Actor.LotCurrent.LotId));
				}
			}
		}
		/// <summary>
		/// Detaches the three handlers so none stays on the state machine if its event never fired.
		/// The jig is then removed and destroyed.
		/// </summary>
		public override void Cleanup()
		{
			if (this.mCurrentStateMachine != null)
			{
				this.mCurrentStateMachine.RemoveEventHandler(new SacsEventHandler(this.TransitionCamera));
				this.mCurrentStateMachine.RemoveEventHandler(new SacsEventHandler(this.FadeOut));
				this.mCurrentStateMachine.RemoveEventHandler(new SacsEventHandler(this.FadeIn));
			}
			if ((this.mJig != null))
			{
				mJig.RemoveFromWorld();
				mJig.Destroy();
			}
			base.Cleanup();
		}
	}
	internal sealed class EndScubaDive : Interaction<Sim, Sim>
	{
		/// <summary>
		/// Only offered to a sim targeting itself while in the ScubaDiving posture.
		/// </summary>
		private sealed class Definition : InteractionDefinition<Sim, Sim, EndScubaDive>, IScubaDivingInteractionDefinition
		{
			protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return actor == target && actor.Posture is ScubaDiving;
			}
		}
		public static readonly InteractionDefinition Singleton = new EndScubaDive.Definition();
		private Vector3 mPos;
		private Vector3 mFwd;
		/// <summary>
		/// 1 on a diving lot and 0 elsewhere; used both for the location search and for the display
		/// level in TransitionCamera.
		/// </summary>
		private int mLevel;
		public override ThumbnailKey GetIconKey()
		{
			ResourceKey key = ResourceKey.CreatePNGKey("w_return_to_surface", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
			return new ThumbnailKey(key, ThumbnailSize.Medium);
		}
		protected override bool Run()
		{
			// The posture is checked again, since it can change between the test and the run.
			if (!(Actor.Posture is ScubaDiving))
			{
				return false;
			}
			this.mPos = Actor.Position;
			this.mFwd = Actor.ForwardVector;
			this.mLevel = 1;
			if (!Actor.LotCurrent.IsDivingLot)
			{
				this.mLevel = 0;
			}
			if (!GlobalFunctions.FindGoodLocationNearbyOnLevel(Actor, this.mLevel, ref this.mPos, ref this.mFwd, FindGoodLocationBooleans.Routable | FindGoodLocationBooleans.NearWaterEdge | FindGoodLocationBooleans.NearWall))
			{
				return false;
			}
			// On level 0 the height is replaced by sea level, so the sim surfaces at the water
			// line rather than at the height the search found.
			if (this.mLevel == 0)
			{
				mPos.y = SimIFace.World.GetSeaLevel();
			}
			this.BeginCommodityUpdates();
			// Reuses the diving posture's state machine instead of entering a new one, so the
			// handlers attach to the machine that is already playing.
			this.mCurrentStateMachine = Actor.Posture.CurrentStateMachine;
			this.mCurrentStateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.TransitionCamera));
			this.mCurrentStateMachine.AddOneShotScriptEventHandler(102u, new SacsEventHandler(this.FadeOut));
			this.mCurrentStateMachine.AddOneShotScriptEventHandler(103u, new SacsEventHandler(this.FadeIn));
			DateAndTime now = SimClock.CurrentTime();
			this.mCurrentStateMachine.RequestState(true, "x", "Idle", SACS.DriverRequestFlags.ImmediateStateEntry | SACS.DriverRequestFlags.IdleWhenNotPossible);
			// Only the remainder of the tuned idle time is waited. For example, a tuning of 5
			// minutes with 2 minutes spent on the Idle request leaves a 3-minute loop. If 5 or
			// more minutes have already passed, there is no loop and succeeded stays true.
			float timeDelta = ScubaDiving.kScubaEndScubaDiveIdleTime - SimClock.ElapsedTime(TimeUnit.Minutes, now);
			bool succeeded = true;
			if (timeDelta > 0f)
			{
				succeeded = this.DoTimedLoop(timeDelta);
			}
			this.AnimateSim("InScuba");
			// A user cancel during the idle stops after InScuba. The posture stays ScubaDiving and
			// the loop's result is returned.
			if (Actor.HasExitReason(ExitReason.UserCanceled))
			{
				this.EndCommodityUpdates(succeeded);
				return succeeded;
			}
			// Past this point the player can no longer cancel, so the surfacing and posture swap
			// always run to the end.
			this.CancellableByPlayer = false;
			this.AnimateSim("Surface");
			// For selectable sims the HUD is refreshed. The display returns to level 1 only if no
			// active-household sim on the same lot is still on the diving floor.
			if (Actor.IsSelectable)
			{
				HudModel hudModel = Responder.Instance.HudModel as HudModel;
				if (hudModel != null)
				{
					hudModel.OnLotLevelInfoChange(null, new World.LotLevelInfoChangeEventArgs(Actor.LotCurrent.LotId));
				}
				bool flag = false;
				foreach (Sim current in Household.ActiveHousehold.Sims)
				{
					if (current.LotCurrent == Actor.LotCurrent && current.IsOnDivingFloor)
					{
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					Actor.LotCurrent.SetDisplayLevel(1);
				}
			}
			// A new swimming posture on the ocean replaces ScubaDiving.
			SwimmingInPool swimmingInPool = new SwimmingInPool(Ocean.Singleton, Actor);
			Actor.Posture = swimmingInPool;
			bool flag2 = false;
			// A mature mermaid puts on her tail and skips the swimwear switch below, and IsEP11Bot
			// sims skip it too.
			if (Actor.SimDescription.IsMatureMermaid)
			{
				OccultMermaid.PutOnTailWithSpin(Actor.SimDescription);
				flag2 = true;
			}
			Actor.RequestWalkStyle(Sim.WalkStyle.SwimInPool);
			swimmingInPool.StartSwimmingUpdates(false);
			EventTracker.SendEvent(EventTypeId.kReturnedToSurface, Actor);
			this.EndCommodityUpdates(succeeded);
			if (!flag2 && !Actor.IsEP11Bot)
			{
				Actor.SwitchToOutfitWithSwimmingSpin(OutfitCategories.Swimwear, 0);
			}
			return succeeded;
		}
		private void FadeOut(StateMachineClient sender, IEvent evt)
		{
			Actor.FadeOut(false, false, 0.4f);
		}
		/// <summary>
		/// Shows the level chosen in Run, only while the camera follows this sim.
		/// </summary>
		private void TransitionCamera(StateMachineClient sender, IEvent evt)
		{
			if (Camera.sCameraFollow != null && Camera.sCameraFollow.IsSimBeingFollowed(Actor))
			{
				Actor.LotCurrent.SetDisplayLevel(this.mLevel);
			}
		}
		/// <summary>
		/// Runs while the posture is still ScubaDiving, because the posture is replaced only after
		/// the Surface animation returns. The cast therefore reaches the posture whose bubbles it
		/// stops. The sim is moved to the found spot before fading in.
		/// </summary>
		private void FadeIn(StateMachineClient sender, IEvent evt)
		{
			Actor.SetPosition(this.mPos);
			Actor.SetForward(this.mFwd);
			(Actor.Posture as ScubaDiving).StopBubbleEffects();
			Actor.FadeIn(false, 0.4f);
		}
		/// <summary>
		/// Detaches the three handlers in case their events never fired; unlike ScubaDive, there is
		/// no jig to remove.
		/// </summary>
		public override void Cleanup()
		{
			if (this.mCurrentStateMachine != null)
			{
				this.mCurrentStateMachine.RemoveEventHandler(new SacsEventHandler(this.TransitionCamera));
				this.mCurrentStateMachine.RemoveEventHandler(new SacsEventHandler(this.FadeOut));
				this.mCurrentStateMachine.RemoveEventHandler(new SacsEventHandler(this.FadeIn));
			}
			base.Cleanup();
		}
	}
}
