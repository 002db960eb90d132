/*
 * Defines the private-eye career's interactions: searching an outdoor trash can or a mailbox,
 * snooping around a lot, dusting an object for prints, staking out a lot, breaking into a house
 * and celebrating a closed case, plus the reaction of sims who catch the detective. Most Run
 * methods follow the same order: switch to the work outfit, route, StandardEntry and commodity
 * updates, then a timed or custom loop driven by an animation state machine, then teardown.
 * Cleanup undoes props, object effects, broadcasters, alarms and door locks when a run ends early.
 * While the trash, mail and break-in loops run, a ReactionBroadcaster makes reached sims queue
 * PrivateEyeCaught against the detective, which can cancel the snooping. A stakeout may stage a
 * crime by queuing BeSketchy between two other sims, and the two interactions coordinate through
 * the Sketchy and SketchyStarted fields.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	/// <summary>
	/// Groups the career's interactions as nested types; the outer class itself holds only the
	/// shared blackmail-notice check.
	/// </summary>
	public class PrivateEyeInteractions
	{
		/// <summary>
		/// Decides whether a successful trash or mail search may start a blackmail timer and show
		/// its notice. A sim with the Good trait never gets it. With no active career opportunity
		/// the answer is true, the one case EP2_Case_DigDirtB2 is excluded, and every other case
		/// returns true. Example: a Good sim on any case gets false before the opportunity is even
		/// looked up.
		/// </summary>
		private static bool ShouldCaseDisplayBlackmailTNS(Sim Actor)
		{
			if (Actor.TraitManager.HasAnyElement(new TraitNames[]
			{
				TraitNames.Good
			}))
			{
				return false;
			}
			Opportunity activeOpportunity = Actor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career);
			if (activeOpportunity == null)
			{
				return true;
			}
			OpportunityNames guid = activeOpportunity.Guid;
			if (guid == OpportunityNames.EP2_Case_DigDirtB2)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Rummages through an outdoor trash can for a case clue. Sims the broadcaster reaches can
		/// catch the detective, and on success the search may open blackmail against the case's
		/// target sim.
		/// </summary>
		public class SearchThroughGarbage : Interaction<Sim, TrashcanOutside>, IPreventSocialization
		{
			/// <summary>
			/// Part of IPreventSocialization: returning false keeps other sims from starting
			/// socials with the busy sim, and GreyedOutTooltipText gives the reason on greyed-out
			/// socials, localized for simB's gender.
			/// </summary>
			public bool SocializationAllowed(Sim simA, Sim simB)
			{
				return false;
			}

			public string GreyedOutTooltipText(Sim simA, Sim simB)
			{
				string unlocalizedKey = "Gameplay/Socializing/SocialInteractionA:CannotSocializeAtWork";
				return Localization.LocalizeString(simB.IsFemale, unlocalizedKey, new object[]
				{
					simB.SimDescription
				});
			}

			/// <summary>
			/// The lid prop is set up, and its remove and add handlers are registered on script
			/// events 101 and 102, before StandardEntry, so the animation can take the lid off and
			/// put it back. The loop lasts kGarbageSearchLength minutes (30 by default). Its result
			/// is stored in success, which decides the commodity outcome, how effects restart and
			/// whether the blackmail step runs.
			/// </summary>
			protected override bool Run()
			{
				PrivateEye.SwitchToWorkOutfit(base.Actor);
				// Routing comes first. If it fails, only the outfit change has happened, so
				// returning false leaves Cleanup nothing but effects and an empty broadcaster to
				// handle.
				if (!base.Target.RouteToCan(base.Actor, true))
				{
					return false;
				}
				StateMachineClient stateMachine = base.Target.GetStateMachine(base.Actor, false);
				stateMachine.AddOneShotScriptEventHandler(101U, new SacsEventHandler(base.Target.EventCallbackRemoveLid));
				stateMachine.AddOneShotScriptEventHandler(102U, new SacsEventHandler(base.Target.EventCallbackAddLid));
				this.mLidGuid = base.Target.SetupLidProp(stateMachine);
				base.StandardEntry();
				// A slob gets an extra Hygiene commodity update with the value 0f, registered
				// ahead of the interaction's standard updates.
				if (base.Actor.HasTrait(TraitNames.Slob))
				{
					base.BeginCommodityUpdate(CommodityKind.Hygiene, 0f);
				}
				base.BeginCommodityUpdates();
				// Effects on the can are paused for the search and restarted afterwards with
				// !success, both here and in Cleanup.
				AdventureFXComponent.PauseEffectsOnObject(base.Target);
				// The broadcaster lives only for the timed loop, so sims react only while the
				// detective is rummaging.
				this.SearchThroughGarbageBroadcasterCreate();
				stateMachine.RequestState("x", "LoopRummage");
				this.success = base.DoTimedLoop(PrivateEyeInteractions.SearchThroughGarbage.kGarbageSearchLength);
				this.SearchThroughGarbageBroadcasterDestroy();
				stateMachine.RequestState("x", "Exit");
				AdventureFXComponent.ReStartEffectsOnObject(base.Target, !this.success);
				base.EndCommodityUpdates(this.success);
				// If the search left the sim Smelly, the buff is tagged as coming from dumpster
				// diving.
				BuffInstance element = base.Actor.BuffManager.GetElement(BuffNames.Smelly);
				if (element != null)
				{
					element.mBuffOrigin = Origin.FromDumpsterDiving;
				}
				base.StandardExit();
				// On success the target sim is read from the active career opportunity. The timer
				// and notice need that sim, a PrivateEye occupation and
				// ShouldCaseDisplayBlackmailTNS to agree. The opportunity itself is passed as the
				// notice's text parameter.
				if (this.success)
				{
					Sim sim = null;
					if (base.Actor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career).TargetObject != null)
					{
						sim = (base.Actor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career).TargetObject as Sim);
					}
					PrivateEye privateEye = base.Actor.Occupation as PrivateEye;
					if (sim != null && privateEye != null && PrivateEyeInteractions.ShouldCaseDisplayBlackmailTNS(base.Actor))
					{
						privateEye.AddOrUpdateBlackmailTimer(sim);
						base.Actor.ShowTNSIfSelectable(TNSNames.PrivateEyeGarbageNotifyCanBlackmail, base.Target, base.Actor, null, base.Actor.IsFemale, base.Actor.IsFemale, new object[]
						{
							base.Actor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career)
						});
					}
				}
				return this.success;
			}

			private void SearchThroughGarbageBroadcasterCreate()
			{
				this.mSearchThrougGarbageBroadcast = new ReactionBroadcaster(base.Actor, PrivateEyeInteractions.SearchThroughGarbage.kSearchThroughGarbageBroadcastParams, new ReactionBroadcaster.BroadcastCallback(PrivateEyeInteractions.SearchThroughGarbage.SearchThroughGarbageReactionCallback));
			}

			/// <summary>
			/// Can be called twice: the null check and the reset let Run and Cleanup both call it
			/// without disposing the broadcaster twice.
			/// </summary>
			private void SearchThroughGarbageBroadcasterDestroy()
			{
				if (this.mSearchThrougGarbageBroadcast != null)
				{
					this.mSearchThrougGarbageBroadcast.Dispose();
					this.mSearchThrougGarbageBroadcast = null;
				}
			}

			/// <summary>
			/// Runs for each sim s the broadcaster reaches. The broadcasting sim, the detective,
			/// becomes the target of a user-directed PrivateEyeCaught that s queues next.
			/// CreateInstance takes the target first and the actor second.
			/// </summary>
			private static void SearchThroughGarbageReactionCallback(Sim s, ReactionBroadcaster rb)
			{
				Sim sim = rb.BroadcastingObject as Sim;
				if (sim != null)
				{
					InteractionInstance interactionInstance = PrivateEyeInteractions.PrivateEyeCaught.Singleton.CreateInstance(sim, s, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
					s.InteractionQueue.AddNext(interactionInstance);
				}
			}

			/// <summary>
			/// Undoes whatever Run did not get to. It destroys the lid prop if a guid is still
			/// recorded, restarts the can's effects and disposes the broadcaster. This covers a run
			/// cut off mid-loop, for example by PrivateEyeCaught.
			/// </summary>
			public override void Cleanup()
			{
				base.Cleanup();
				if (this.mLidGuid != ObjectGuid.InvalidObjectGuid)
				{
					Simulator.DestroyObject(this.mLidGuid);
					this.mLidGuid = ObjectGuid.InvalidObjectGuid;
				}
				AdventureFXComponent.ReStartEffectsOnObject(base.Target, !this.success);
				this.SearchThroughGarbageBroadcasterDestroy();
			}

			/// <summary>
			/// Loop result. Cleanup also reads it, so it is still false when Run is cut short, and
			/// the can's effects restart with true.
			/// </summary>
			private bool success;

			private ReactionBroadcaster mSearchThrougGarbageBroadcast;

			/// <summary>
			/// Guid of the lid prop made by SetupLidProp; InvalidObjectGuid means there is none to
			/// destroy.
			/// </summary>
			private ObjectGuid mLidGuid = ObjectGuid.InvalidObjectGuid;

			[Tunable]
			[TunableComment("Broadcaster for rummaging through trash.")]
			private static ReactionBroadcasterParams kSearchThroughGarbageBroadcastParams = new ReactionBroadcasterParams();

			[Tunable]
			[TunableComment("Length of time in minutes for a sim to search through garbage before finding their clue")]
			private static float kGarbageSearchLength = 30f;

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.SearchThroughGarbage.Definition();

			/// <summary>
			/// Offers the search only for an upright can on a lot that has a household. The lot
			/// must not be the actor's home lot unless the actor is Insane, and the actor's
			/// opportunity manager must still accept the interaction for this can. GetVisualType
			/// marks it as an opportunity interaction.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, TrashcanOutside, PrivateEyeInteractions.SearchThroughGarbage>, IOverridesVisualType
			{
				protected override bool Test(Sim a, TrashcanOutside target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !target.IsTippedOver && target.LotCurrent.Household != null && ((target.LotCurrent != a.LotHome || a.TraitManager.HasElement(TraitNames.Insane)) && a.OpportunityManager != null && a.OpportunityManager.TestStillValid(a, target, this));
				}

				public InteractionVisualTypes GetVisualType
				{
					get
					{
						return InteractionVisualTypes.Opportunity;
					}
				}
			}
		}

		/// <summary>
		/// Played by a sim who caught the detective. Actor is the witness and Target is the
		/// detective. The witness reacts and, as an NPC, picks a fight or yells. The detective's
		/// snooping is cancelled and, depending on where the detective is, the detective is made to
		/// leave.
		/// </summary>
		public class PrivateEyeCaught : Interaction<Sim, Sim>
		{
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/PrivateEyeCaught:" + name, parameters);
			}

			protected override bool Run()
			{
				ReactionTypes[] array = new ReactionTypes[]
				{
					ReactionTypes.ViewHate,
					ReactionTypes.ViewDistressed
				};
				// Picks the reaction index with GetInt(array.Length - 1), a bound of 1 for the two
				// reactions listed.
				int @int = RandomUtil.GetInt(array.Length - 1);
				base.Actor.RouteTurnToFace(base.Target.Position);
				// Each sim shows a speech balloon with the other's thumbnail, so the exchange
				// reads as the two talking to each other.
				ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(base.Actor.GetThumbnailKey());
				balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
				base.Target.ThoughtBalloonManager.ShowBalloon(balloonData);
				ThoughtBalloonManager.BalloonData balloonData2 = new ThoughtBalloonManager.BalloonData(base.Target.GetThumbnailKey());
				balloonData2.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
				base.Actor.ThoughtBalloonManager.ShowBalloon(balloonData2);
				base.Actor.PlayReaction(array[@int], ReactionSpeed.ImmediateWithoutOverlay);
				// Only the three snooping interactions are cancelled; any other interaction the
				// detective is running is left alone.
				if (base.Target.CurrentInteraction is PrivateEyeInteractions.SearchThroughGarbage || base.Target.CurrentInteraction is PrivateEyeInteractions.LookThroughMail || base.Target.CurrentInteraction is PrivateEyeInteractions.BreakIntoHouse)
				{
					base.Target.AddExitReason(ExitReason.CanceledByScript);
				}
				// Only NPC witnesses are forced into a social. On their own home lot a HotHeaded,
				// Evil or MeanSpirited witness starts a fight and anyone else yells. Off their
				// home lot every NPC witness yells.
				if (base.Actor.IsNPC)
				{
					if (base.Actor.LotHome == base.Target.LotCurrent)
					{
						if (base.Actor.TraitManager.HasAnyElement(new TraitNames[]
						{
							TraitNames.HotHeaded,
							TraitNames.Evil,
							TraitNames.MeanSpirited
						}))
						{
							Sim.ForceSocial(base.Actor, base.Target, "Fight!", InteractionPriorityLevel.High, false);
						}
						else
						{
							Sim.ForceSocial(base.Actor, base.Target, "Yell At", InteractionPriorityLevel.High, false);
						}
					}
					else
					{
						Sim.ForceSocial(base.Actor, base.Target, "Yell At", InteractionPriorityLevel.High, false);
					}
				}
				// A detective who is a guest in a visit situation and indoors makes the guest
				// household exit to the yard for inappropriate behaviour. Otherwise, unless the
				// detective was at the trash can or mailbox, the caught-breaking-in notice shows
				// and the detective is sent home. A garbage or mail search caught outdoors only
				// ends the search.
				VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(base.Target);
				if (visitSituation != null && !LotManager.RoomIdIsOutside(base.Target.RoomId))
				{
					VisitSituation.MakeGuestHouseholdExitToYard(base.Target.LotCurrent, base.Actor, base.Target, VisitSituation.GuestLeaveReason.InappropriateBehavior, true);
				}
				else if (!(base.Target.CurrentInteraction is PrivateEyeInteractions.SearchThroughGarbage) && !(base.Target.CurrentInteraction is PrivateEyeInteractions.LookThroughMail))
				{
					base.Target.ShowTNSIfSelectable(TNSNames.PrivateEyeCaughtBreakingIn, base.Target, null, null, base.Target.IsFemale, base.Target.IsFemale, new object[0]);
					Sim.MakeSimGoHome(base.Target, false, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior));
				}
				return true;
			}

			private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/PrivateEyeCaught";

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.PrivateEyeCaught.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, PrivateEyeInteractions.PrivateEyeCaught>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return PrivateEyeInteractions.PrivateEyeCaught.LocalizeString("InteractionName", new object[0]);
				}

				/// <summary>
				/// The only test is that a sim cannot catch itself.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a != target;
				}
			}
		}

		/// <summary>
		/// Searches a mailbox for a clue about the case's target sim. The door that sim uses is
		/// searched when known, otherwise any door. Being caught plays an extra animation, and
		/// success can start blackmail just as a trash search does.
		/// </summary>
		internal sealed class LookThroughMail : Interaction<Sim, Mailbox>, IPreventSocialization
		{
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/LookThroughMail:" + name, parameters);
			}

			public bool SocializationAllowed(Sim simA, Sim simB)
			{
				return false;
			}

			public string GreyedOutTooltipText(Sim simA, Sim simB)
			{
				string unlocalizedKey = "Gameplay/Socializing/SocialInteractionA:CannotSocializeAtWork";
				return Localization.LocalizeString(simB.IsFemale, unlocalizedKey, new object[]
				{
					simB.SimDescription
				});
			}

			protected override bool Run()
			{
				// The target sim comes from the active career opportunity. When its target object
				// is not a Sim, simToGetMailFrom is null and GetAnyDoor is used instead.
				Opportunity activeOpportunity = base.Actor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career);
				Sim simToGetMailFrom = activeOpportunity.TargetObject as Sim;
				PrivateEye.SwitchToWorkOutfit(base.Actor);
				MailboxDoor doorOfSim = (simToGetMailFrom == null) ? base.Target.GetAnyDoor() : base.Target.GetDoorOfSim(simToGetMailFrom);
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, doorOfSim.Slot))
				{
					return false;
				}
				base.StandardEntry();
				base.BeginCommodityUpdates();
				AdventureFXComponent.PauseEffectsOnObject(base.Target);
				base.EnterStateMachine("mailbox", "Enter", "x", "mailbox");
				base.SetActor("wallMailboxes", base.Target);
				// A bill object is created out of world to serve as the animation's "bills" prop.
				// Run destroys it after Exit, and Cleanup destroys it if the run ends before that.
				this.mObjectInHand = GlobalFunctions.CreateObjectOutOfWorld("Bill", "Sims3.Gameplay.Core.Null", null);
				base.SetActor("bills", this.mObjectInHand);
				// The flag state and the wall-mailbox variant are passed to the state machine so
				// the search animation matches the box.
				bool flagUp = base.Target.FlagUp;
				base.SetParameter("IsFlagAlreadyUp", flagUp);
				base.SetParameter("IsWallMailbox", base.Target.IsWallMailboxVariant);
				if (doorOfSim != null)
				{
					doorOfSim.SetAnimParams(this.mCurrentStateMachine);
				}
				// The product version for the door animation is set around the search loop
				// animation. It is set again before Exit only when the sim was not caught.
				doorOfSim.SetProductVersionForDoorAnim(this.mCurrentStateMachine);
				base.AnimateSim("Search Loop");
				doorOfSim.UnsetProductVersionForDoorAnim(this.mCurrentStateMachine);
				// On wall mailboxes the bill is parented to the sim's right hand for the timed
				// loop.
				if (base.Target.IsWallMailboxVariant)
				{
					this.mObjectInHand.ParentToSlot(base.Actor, Sim.ContainmentSlots.RightHand);
				}
				this.MailBroadcasterCreate();
				// kMailSearchLength defaults to 15 minutes, half the trash search.
				this.success = base.DoTimedLoop(PrivateEyeInteractions.LookThroughMail.kMailSearchLength);
				this.MailBroadcasterDestroy();
				// mCaught is set by MailReactionCallback during the loop; a caught sim plays Get
				// Caught before Exit.
				if (this.mCaught)
				{
					base.AnimateSim("Get Caught");
				}
				else
				{
					doorOfSim.SetProductVersionForDoorAnim(this.mCurrentStateMachine);
				}
				base.AnimateSim("Exit");
				base.RemoveActor("bills");
				this.mObjectInHand.Destroy();
				this.mObjectInHand = null;
				AdventureFXComponent.ReStartEffectsOnObject(base.Target, !this.success);
				base.EndCommodityUpdates(this.success);
				base.StandardExit();
				if (this.success)
				{
					// Same blackmail step as the trash search, but it uses the mail notice and the
					// target sim read at the start of Run.
					PrivateEye privateEye = base.Actor.Occupation as PrivateEye;
					if (simToGetMailFrom != null && privateEye != null && PrivateEyeInteractions.ShouldCaseDisplayBlackmailTNS(base.Actor))
					{
						privateEye.AddOrUpdateBlackmailTimer(simToGetMailFrom);
						base.Actor.ShowTNSIfSelectable(TNSNames.PrivateEyeMailNotifyCanBlackmail, base.Target, base.Actor, null, base.Actor.IsFemale, base.Actor.IsFemale, new object[]
						{
							base.Actor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career)
						});
					}
				}
				return this.success;
			}

			private void MailBroadcasterCreate()
			{
				this.mLookThroughMailBroadcast = new ReactionBroadcaster(base.Actor, PrivateEyeInteractions.LookThroughMail.kLookThroughMailBroadcastParams, new ReactionBroadcaster.BroadcastCallback(this.MailReactionCallback));
			}

			private void MailBroadcasterDestroy()
			{
				if (this.mLookThroughMailBroadcast != null)
				{
					this.mLookThroughMailBroadcast.Dispose();
					this.mLookThroughMailBroadcast = null;
				}
			}

			/// <summary>
			/// Instance callback, unlike the trash version, so it can set mCaught on this
			/// interaction before queuing PrivateEyeCaught for the reacting sim s against the
			/// broadcasting detective.
			/// </summary>
			private void MailReactionCallback(Sim s, ReactionBroadcaster rb)
			{
				Sim sim = rb.BroadcastingObject as Sim;
				if (sim != null)
				{
					this.mCaught = true;
					InteractionInstance interactionInstance = PrivateEyeInteractions.PrivateEyeCaught.Singleton.CreateInstance(sim, s, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
					s.InteractionQueue.AddNext(interactionInstance);
				}
			}

			/// <summary>
			/// Restarts effects and releases the broadcaster and bill if Run exited early. Both the
			/// broadcaster and the bill are null-checked, so nothing Run already released is
			/// released again.
			/// </summary>
			public override void Cleanup()
			{
				base.Cleanup();
				AdventureFXComponent.ReStartEffectsOnObject(base.Target, !this.success);
				this.MailBroadcasterDestroy();
				if (this.mObjectInHand != null)
				{
					this.mObjectInHand.Destroy();
					this.mObjectInHand = null;
				}
			}

			private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/LookThroughMail";

			[Tunable]
			[TunableComment("Length of time in minutes for a sim to search through mail before finding their clue")]
			private static float kMailSearchLength = 15f;

			[Tunable]
			[TunableComment("Broadcaster for rummaging through trash.")]
			private static ReactionBroadcasterParams kLookThroughMailBroadcastParams = new ReactionBroadcasterParams();

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.LookThroughMail.Definition();

			private ReactionBroadcaster mLookThroughMailBroadcast;

			/// <summary>
			/// Set by MailReactionCallback; it selects the Get Caught animation at the end of Run.
			/// </summary>
			private bool mCaught;

			private IGameObject mObjectInHand;

			private bool success;

			/// <summary>
			/// Offers the mail search whenever the opportunity manager still accepts it for this
			/// mailbox, shown with the opportunity visual type.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, Mailbox, PrivateEyeInteractions.LookThroughMail>, IOverridesVisualType
			{
				protected override string GetInteractionName(Sim a, Mailbox target, InteractionObjectPair interaction)
				{
					return PrivateEyeInteractions.LookThroughMail.LocalizeString("InteractionName", new object[0]);
				}

				protected override bool Test(Sim a, Mailbox target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// With no opportunity manager, this test fails.
					return a.OpportunityManager != null && a.OpportunityManager.TestStillValid(a, target, this);
				}

				public InteractionVisualTypes GetVisualType
				{
					get
					{
						return InteractionVisualTypes.Opportunity;
					}
				}
			}
		}

		/// <summary>
		/// Sneaks around a lot snooping for clues, for a time that shrinks as Logic rises. It shows
		/// random flavour notices and walks between spots on the lot. The Definition's Test
		/// override rejects clicks that land in a pool.
		/// </summary>
		public class SnoopForClues : Interaction<Sim, Lot>, ICannotStartInPool
		{
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/SnoopForClues:" + name, parameters);
			}

			/// <summary>
			/// Gender-aware overload, used for the try-again notice.
			/// </summary>
			private static string LocalizeString(bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(isFemale, "Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/SnoopForClues:" + name, parameters);
			}

			/// <summary>
			/// Removes the finish alarm so it cannot fire after the interaction ends.
			/// </summary>
			public override void Cleanup()
			{
				base.Cleanup();
				this.RemoveAlarm();
			}

			/// <summary>
			/// Removes the alarm once and resets the handle, so both the loop's removal and
			/// Cleanup's can run.
			/// </summary>
			private void RemoveAlarm()
			{
				if (this.mSnoopDoneAlarm != AlarmHandle.kInvalidHandle)
				{
					base.Actor.RemoveAlarm(this.mSnoopDoneAlarm);
					this.mSnoopDoneAlarm = AlarmHandle.kInvalidHandle;
				}
			}

			protected override bool Run()
			{
				PrivateEye.SwitchToWorkOutfit(base.Actor);
				// Routes only when the actor is not already on the lot; a failed route ends the
				// interaction before StandardEntry.
				if (base.Actor.LotCurrent != base.Target && !base.Actor.RouteToLot(base.Target.LotId))
				{
					return false;
				}
				base.StandardEntry();
				// Adds the Logic skill so the level read below exists for the time multiplier.
				base.Actor.SkillManager.AddElement(SkillNames.Logic);
				base.BeginCommodityUpdates();
				base.EnterStateMachine("DetectiveKit", "Enter Snoop For Clues", new string[]
				{
					"x"
				});
				base.Actor.RequestWalkStyle(PrivateEyeInteractions.SnoopForClues.kSimSnoopWalkStyle);
				// Logic is clamped to 0..10, matching the eleven entries of
				// kTimeMultiplierPerLevel. Example: level 0 gives 120 × 5 = 600 minutes, level 6
				// gives 120 × 1 = 120, and level 10 gives 120 × 0.85 = 102.
				int num = MathUtils.Clamp(base.Actor.SkillManager.GetSkillLevel(SkillNames.Logic), 0, 10);
				this.mSnoopTime = PrivateEyeInteractions.SnoopForClues.kTimeToSnoop * PrivateEyeInteractions.SnoopForClues.kTimeMultiplierPerLevel[num];
				// The alarm handle is kept in mSnoopDoneAlarm, so RemoveAlarm can clear the
				// alarm; completion on the alarm path works by adding
				// ExitReason.Finished, which the loop also checks.
				this.mSnoopDoneAlarm = base.Actor.AddAlarm(this.mSnoopTime, TimeUnit.Minutes, new AlarmTimerCallback(this.SnoopAlarmDelegate), "Private Eye snoop finished alarm", AlarmType.AlwaysPersisted);
				// The loop's result decides both the commodity outcome and the return value.
				bool result = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.SnoopLoopDel), this.mCurrentStateMachine);
				base.AnimateSim("Exit Snoop");
				// Releases the sneak walk style requested before the loop; Exit Snoop plays first.
				base.Actor.UnrequestWalkStyle(PrivateEyeInteractions.SnoopForClues.kSimSnoopWalkStyle);
				base.EndCommodityUpdates(result);
				base.StandardExit();
				return result;
			}

			private void SnoopAlarmDelegate()
			{
				base.Actor.AddExitReason(ExitReason.Finished);
			}

			/// <summary>
			/// One pass of the snoop loop. It plays the snoop animation and either finishes or
			/// shows a random notice, idles and walks to a new spot.
			/// </summary>
			private void SnoopLoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				base.AnimateSim("DoSnoopAnimation");
				// The finish test covers two paths: the loop lifetime reaching mSnoopTime, or the
				// alarm having already added Finished. When the lot is not an opportunity target,
				// a try-again notice is shown whose suffix comes from GetInt(1, 2).
				if (loopData.mLifeTime >= this.mSnoopTime || base.Actor.HasExitReason(ExitReason.Finished))
				{
					this.RemoveAlarm();
					if (!this.IsTargetLotForOpp())
					{
						base.Actor.ShowTNSIfSelectable(PrivateEyeInteractions.SnoopForClues.LocalizeString(this.Actor.IsFemale, "SnoopForCluesTryAgain" + RandomUtil.GetInt(1, 2), new object[0]), StyledNotification.NotificationStyle.kSystemMessage, base.Actor.ObjectId, base.Target.ObjectId);
					}
					base.Actor.AddExitReason(ExitReason.Finished);
					return;
				}
				int num;
				// Redraws until the number differs from the last one shown, so the same notice
				// never appears twice in a row. mLastTNSShown starts at -1, so the first draw
				// always stands.
				do
				{
					num = RandomUtil.GetInt(1, 6);
				}
				while (num == this.mLastTNSShown);
				this.mLastTNSShown = num;
				base.Actor.ShowTNSIfSelectable(PrivateEyeInteractions.SnoopForClues.LocalizeString("SnoopForCluesRandomTNS" + num, new object[0]), StyledNotification.NotificationStyle.kSystemMessage, base.Actor.ObjectId, base.Target.ObjectId);
				base.AnimateSim("DoIdle");
				base.Actor.LoopIdle();
				base.AnimateSimNoYield("Walking");
				// Tries up to three random points within 5 units of a position on the actor's
				// current lot. It stops at the first plan that succeeded, ends on the target lot
				// and is outside a pool. If none qualifies, the last plan is still walked when it
				// succeeded, with DoRouteFail turned off.
				Route route = base.Actor.CreateRoute();
				route.SetOption(Route.RouteOption.HintMostlyForSims, true);
				int num2 = 3;
				while (num2 > 0)
				{
					num2--;
					RoutePlanResult routePlanResult = route.PlanToPointRadius(base.Actor.LotCurrent.GetRandomPosition(true, true), 5f);
					if (LotManager.GetLotAtPoint(routePlanResult.mDestination) == base.Target && !World.IsInPool(routePlanResult.mDestination) && routePlanResult.Succeeded())
					{
						break;
					}
				}
				if (route.PlanResult.Succeeded())
				{
					route.DoRouteFail = false;
					base.Actor.DoRoute(route);
				}
			}

			/// <summary>
			/// True when any listener of any opportunity points at this lot. Listeners with
			/// mOnlyMainMatters must have the lot as their main target, and the others are asked
			/// IsTargetValid. With no opportunity manager the answer is false.
			/// </summary>
			private bool IsTargetLotForOpp()
			{
				if (base.Actor.OpportunityManager == null)
				{
					return false;
				}
				using (List<Opportunity>.Enumerator enumerator = base.Actor.OpportunityManager.List.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						foreach (EventListener eventListener in enumerator.Current.GetEventAndCompletionListeners())
						{
							OpportunityInteractionCompleteListener opportunityInteractionCompleteListener = eventListener as OpportunityInteractionCompleteListener;
							if (opportunityInteractionCompleteListener != null)
							{
								if (opportunityInteractionCompleteListener.mOnlyMainMatters)
								{
									if (opportunityInteractionCompleteListener.GetMainTarget() as Lot == base.Target)
									{
										return true;
									}
								}
								else if (opportunityInteractionCompleteListener.IsTargetValid(base.Target))
								{
									return true;
								}
							}
						}
					}
				}
				return false;
			}

			[Tunable]
			[TunableComment("Time to snoop for clues in sim minutes")]
			private static float kTimeToSnoop = 120f;

			[Tunable]
			[TunableComment("Multiplier on how long it takes to snoop for clues per level in logic")]
			private static float[] kTimeMultiplierPerLevel = new float[]
			{
				5f,
				4f,
				3f,
				2f,
				1.5f,
				1.25f,
				1f,
				0.95f,
				0.9f,
				0.875f,
				0.85f
			};

			[Tunable]
			[TunableComment("walk style to use during the routing for snoop for clues")]
			private static Sim.WalkStyle kSimSnoopWalkStyle = Sim.WalkStyle.Sneak;

			private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/SnoopForClues";

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.SnoopForClues.Definition();

			/// <summary>
			/// Snoop length in minutes, set once in Run and compared against the loop lifetime.
			/// </summary>
			private float mSnoopTime;

			/// <summary>
			/// Suffix of the last random notice; -1 so the first draw is never rejected.
			/// </summary>
			private int mLastTNSShown = -1;

			private AlarmHandle mSnoopDoneAlarm = AlarmHandle.kInvalidHandle;

			/// <summary>
			/// Requires a magnifying glass in the inventory and an opportunity that still accepts
			/// this lot.
			/// </summary>
			public sealed class Definition : InteractionDefinition<Sim, Lot, PrivateEyeInteractions.SnoopForClues>, IOverridesVisualType
			{
				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.OpportunityManager != null && a.Inventory.ContainsType(typeof(IMagnifyingGlass), 1) && a.OpportunityManager.TestStillValid(a, target, this);
				}

				public InteractionVisualTypes GetVisualType
				{
					get
					{
						return InteractionVisualTypes.Opportunity;
					}
				}

				/// <summary>
				/// Rejects a click point that lies in a pool before the base test runs.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (World.IsInPool(parameters.Hit.mPoint))
					{
						return InteractionTestResult.Gen_BadTerrainType;
					}
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}
			}
		}

		/// <summary>
		/// Dusts an object for fingerprints for a time set by Logic. If routing fails with a route
		/// failure, the opportunity manager is asked to find another object for the case.
		/// </summary>
		public sealed class DustForPrints : Interaction<Sim, ICanBeDusted>
		{
			protected override bool Run()
			{
				PrivateEye.SwitchToWorkOutfit(base.Actor);
				if (!base.Target.RouteToObjectForDusting(this))
				{
					if (base.Actor.HasExitReason(ExitReason.RouteFailed))
					{
						// Only a RouteFailed exit reason triggers the search for a replacement
						// object; any other routing failure just returns false.
						base.Actor.OpportunityManager.FindNewObjectForDustForPrints(base.Target);
					}
					return false;
				}
				base.StandardEntry();
				base.BeginCommodityUpdates();
				AdventureFXComponent.PauseEffectsOnObject(base.Target);
				base.EnterStateMachine("DetectiveKit", "Enter Dust For Prints", new string[]
				{
					"x"
				});
				// Logic level and object height are animation parameters, and the state played is
				// the one named by the target's AnimationStateName.
				base.SetParameter("Logic", base.Actor.SkillManager.GetSkillLevelParameterForJazzGraph(SkillNames.Logic));
				base.SetParameter("ObjectHeight", base.Target.HeightForDusting);
				base.AnimateSim(base.Target.AnimationStateName.ToString());
				// Example: Logic 3 gives 30 × 2 = 60 minutes and Logic 10 gives 30 × 0.85 = 25.5.
				// Clamping to 0..10 keeps the index inside the eleven multipliers.
				int num = MathUtils.Clamp(base.Actor.SkillManager.GetSkillLevel(SkillNames.Logic), 0, 10);
				this.succeeded = base.DoTimedLoop(PrivateEyeInteractions.DustForPrints.kTimeToDustAnObject * PrivateEyeInteractions.DustForPrints.kTimeMultiplierPerLevel[num], ExitReason.Default);
				base.AnimateSim("Exit Dust");
				AdventureFXComponent.ReStartEffectsOnObject(base.Target, !this.succeeded);
				base.EndCommodityUpdates(this.succeeded);
				base.StandardExit();
				return this.succeeded;
			}

			/// <summary>
			/// Restarts the object's effects even if Run ended early; succeeded is then still
			/// false, so true is passed.
			/// </summary>
			public override void Cleanup()
			{
				AdventureFXComponent.ReStartEffectsOnObject(base.Target, !this.succeeded);
				base.Cleanup();
			}

			private bool succeeded;

			[Tunable]
			[TunableComment("Time to dust an object in sim minutes")]
			private static float kTimeToDustAnObject = 30f;

			[Tunable]
			[TunableComment("Multiplier on how long it takes to dust for prints per level in logic")]
			private static float[] kTimeMultiplierPerLevel = new float[]
			{
				5f,
				4f,
				3f,
				2f,
				1.5f,
				1.25f,
				1f,
				0.95f,
				0.9f,
				0.875f,
				0.85f
			};

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.DustForPrints.Definition();

			public sealed class Definition : InteractionDefinition<Sim, ICanBeDusted, PrivateEyeInteractions.DustForPrints>, IOverridesVisualType
			{
				protected override bool Test(Sim a, ICanBeDusted target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.Inventory.ContainsType(typeof(IDustingKit), 1) && a.OpportunityManager != null && a.OpportunityManager.TestStillValid(a, target, this);
				}

				public InteractionVisualTypes GetVisualType
				{
					get
					{
						return InteractionVisualTypes.Opportunity;
					}
				}
			}
		}

		/// <summary>
		/// Watches a lot for hours. The outcome (failed, deterred crime or witnessed crime) comes
		/// from the case's listener or is rolled from the detective's level. A witnessed crime is
		/// staged by queuing BeSketchy between two other sims, and the loop waits on them.
		/// </summary>
		public class Stakeout : InteractionGameObjectHit<Sim, Lot>
		{
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/Stakeout:" + name, parameters);
			}

			protected override bool Run()
			{
				// A click point on the target lot is approached to within 1 unit. Otherwise the
				// sim routes onto the lot, unless already there, and turns to face its center.
				if (LotManager.GetLotAtPoint(base.Hit.mPoint) == base.Target)
				{
					if (!base.Actor.RouteToPointRadialRange(base.Hit.mPoint, 0f, 1f))
					{
						return false;
					}
				}
				else if (base.Actor.LotCurrent != base.Target)
				{
					if (!base.Actor.RouteToLot(base.Target.LotId))
					{
						return false;
					}
					base.Actor.RouteTurnToFace(base.Target.GetCenterPosition());
				}
				// Returns false without a PrivateEye active career, whose level indexes the chance
				// tables.
				PrivateEye privateEye = base.Actor.OccupationAsActiveCareer as PrivateEye;
				if (privateEye == null)
				{
					return false;
				}
				PrivateEye.SwitchToWorkOutfit(base.Actor);
				// A case listener fixes the outcome through its mStakeoutResult. Without one,
				// mResultType keeps its default, SelectRandom.
				StakeoutInteractionCompleteListener opportunityEventListener = this.GetOpportunityEventListener();
				if (opportunityEventListener != null)
				{
					this.mResultType = opportunityEventListener.mStakeoutResult;
				}
				// Example at level 0 without Perceptive: failure has chance 0.6. Otherwise the
				// crime is witnessed with chance 0.4, so witness is 0.4 × 0.4 = 0.16 and deter is
				// 0.4 × 0.6 = 0.24 overall. Perceptive subtracts one bonus from the fail chance
				// and adds another to the witness chance.
				if (this.mResultType == PrivateEyeInteractions.StakeoutResult.SelectRandom)
				{
					float num = 0f;
					if (base.Actor.TraitManager.HasElement(TraitNames.Perceptive))
					{
						num = TraitTuning.PerceptiveBonusToNotFailOnStakeout;
					}
					if (RandomUtil.RandomChance01(PrivateEyeInteractions.Stakeout.kChanceOfFail[privateEye.Level] - num))
					{
						this.mResultType = PrivateEyeInteractions.StakeoutResult.Fail;
					}
					else
					{
						float num2 = 0f;
						if (base.Actor.TraitManager.HasElement(TraitNames.Perceptive))
						{
							num2 = TraitTuning.PerceptiveBonusToWitnessCrimeOnStakeout;
						}
						if (RandomUtil.RandomChance01(PrivateEyeInteractions.Stakeout.kChanceOfWitnessingCrimeIfSuccess[privateEye.Level] + num2))
						{
							this.mResultType = PrivateEyeInteractions.StakeoutResult.WitnessCrime;
						}
						else
						{
							this.mResultType = PrivateEyeInteractions.StakeoutResult.DeterCrime;
						}
					}
				}
				// The crime is set up before the loop. If a candidate existed but BeSketchy could
				// not be queued, InitiateCrimeToWitness turns the result into Fail.
				if (this.mResultType == PrivateEyeInteractions.StakeoutResult.WitnessCrime)
				{
					this.InitiateCrimeToWitness(opportunityEventListener);
				}
				base.BeginCommodityUpdates();
				base.EnterStateMachine("StakeOut", "Enter Stakeout", new string[]
				{
					"x"
				});
				base.AnimateSim("Loop");
				bool flag = false;
				// The first random notice is due after a gap between kMinTNSTime and kMaxTNSTime
				// minutes (20 and 50 by default).
				this.mNumMinutesNextTNS = RandomUtil.GetInt(PrivateEyeInteractions.Stakeout.kMinTNSTime, PrivateEyeInteractions.Stakeout.kMaxTNSTime);
				flag = this.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.WaitForCrimeLoop), this.mCurrentStateMachine);
				base.AnimateSim("Exit Stakeout");
				base.EndCommodityUpdates(flag);
				// A finished loop reports mResultType to the occupation. A Fail also shows its
				// notice and makes the interaction return false. A witnessed crime the case
				// required stores the BeSketchy actor for later, and otherwise a notice is shown.
				// A deterred crime shows its notice unless the case required exactly that. An
				// unfinished loop shows the try-again notice when the case needed a witnessed
				// crime.
				if (flag)
				{
					privateEye.FinishStakeout(this.mResultType);
					if (this.mResultType != PrivateEyeInteractions.StakeoutResult.DeterCrime)
					{
						if (this.mResultType != PrivateEyeInteractions.StakeoutResult.WitnessCrime)
						{
							if (this.mResultType == PrivateEyeInteractions.StakeoutResult.Fail)
							{
								base.Actor.ShowTNSIfSelectable(PrivateEyeInteractions.Stakeout.LocalizeString("FailFinish", new object[0]), StyledNotification.NotificationStyle.kSystemMessage, base.Actor.ObjectId, base.Target.ObjectId);
								flag = false;
							}
						}
						else if (opportunityEventListener != null && opportunityEventListener.mStakeoutResult == PrivateEyeInteractions.StakeoutResult.WitnessCrime)
						{
							privateEye.StoreSimForLater(this.Sketchy.Actor.SimDescription.SimDescriptionId);
						}
						else
						{
							base.Actor.ShowTNSIfSelectable(PrivateEyeInteractions.Stakeout.LocalizeString("WitnessCrimeFinish", new object[0]), StyledNotification.NotificationStyle.kSystemMessage, base.Actor.ObjectId, base.Target.ObjectId);
						}
					}
					else if (opportunityEventListener == null || opportunityEventListener.mStakeoutResult != PrivateEyeInteractions.StakeoutResult.DeterCrime)
					{
						base.Actor.ShowTNSIfSelectable(PrivateEyeInteractions.Stakeout.LocalizeString("DeterCrimeFinish", new object[0]), StyledNotification.NotificationStyle.kSystemMessage, base.Actor.ObjectId, base.Target.ObjectId);
					}
				}
				else if (opportunityEventListener != null && opportunityEventListener.mStakeoutResult == PrivateEyeInteractions.StakeoutResult.WitnessCrime)
				{
					base.Actor.ShowTNSIfSelectable(PrivateEyeInteractions.Stakeout.LocalizeString("WitnessCrimeTryAgain", new object[0]), StyledNotification.NotificationStyle.kSystemMessage, base.Actor.ObjectId, base.Target.ObjectId);
				}
				return flag;
			}

			/// <summary>
			/// Picks the sim who commits the crime. That is the case's required sim if it exists
			/// and is instantiated. Otherwise it is a random instantiated teen or older sim outside
			/// the detective's household whose occupation matches the listener; any occupation
			/// qualifies with no listener or OccupationNames.Any. A second sim from neither
			/// household becomes the BeSketchy target. The first sim is the BeSketchy actor and
			/// queues it next.
			/// </summary>
			private bool InitiateCrimeToWitness(StakeoutInteractionCompleteListener eventListener)
			{
				bool result = false;
				List<Sim> list = new List<Sim>();
				List<Sim> list2 = new List<Sim>();
				if (eventListener != null && eventListener.mRequiredSimID != 0UL)
				{
					SimDescription simDescription = SimDescription.Find(eventListener.mRequiredSimID);
					if (simDescription != null && simDescription.IsValidDescription && simDescription.CreatedSim != null)
					{
						list.Add(simDescription.CreatedSim);
					}
				}
				if (list.Count == 0)
				{
					using (List<SimDescription>.Enumerator enumerator = Household.AllSimsLivingInWorld().GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							SimDescription simDescription2 = enumerator.Current;
							if (simDescription2.CreatedSim != null && simDescription2.Household != base.Actor.Household && simDescription2.TeenOrAbove && (eventListener == null || eventListener.mOccupationName == OccupationNames.Any || (simDescription2.Occupation != null && eventListener.mOccupationName == simDescription2.Occupation.mCareerGuid)))
							{
								list.Add(simDescription2.CreatedSim);
							}
						}
					}
				}
				if (list.Count > 0)
				{
					Sim randomObjectFromList = RandomUtil.GetRandomObjectFromList<Sim>(list);
					using (List<SimDescription>.Enumerator enumerator = Household.AllSimsLivingInWorld().GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							SimDescription simDescription3 = enumerator.Current;
							if (simDescription3.CreatedSim != null && simDescription3.Household != base.Actor.Household && simDescription3.Household != randomObjectFromList.Household && simDescription3.TeenOrAbove)
							{
								list2.Add(simDescription3.CreatedSim);
							}
						}
					}
					if (list2.Count > 0)
					{
						Sim randomObjectFromList2 = RandomUtil.GetRandomObjectFromList<Sim>(list2);
						this.Sketchy = (PrivateEyeInteractions.BeSketchy.Singleton.CreateInstance(randomObjectFromList2, randomObjectFromList, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), base.Autonomous, true) as PrivateEyeInteractions.BeSketchy);
						this.Sketchy.StakeoutDetective = base.Actor;
						result = randomObjectFromList.InteractionQueue.AddNextIfPossible(this.Sketchy);
					}
					// Fail is set only when a candidate existed but no interaction was queued.
					// With no candidate at all, Sketchy stays null and WaitForCrimeLoop cancels
					// the stakeout on its first pass.
					if (!result)
					{
						this.mResultType = PrivateEyeInteractions.StakeoutResult.Fail;
					}
				}
				return result;
			}

			/// <summary>
			/// Finds the first StakeoutInteractionCompleteListener across all opportunities that is
			/// for this interaction and accepts this lot. Returns null when there is none or no
			/// opportunity manager.
			/// </summary>
			private StakeoutInteractionCompleteListener GetOpportunityEventListener()
			{
				if (base.Actor.OpportunityManager == null)
				{
					return null;
				}
				using (List<Opportunity>.Enumerator enumerator = base.Actor.OpportunityManager.List.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						foreach (EventListener eventListener in enumerator.Current.GetEventAndCompletionListeners())
						{
							StakeoutInteractionCompleteListener stakeoutInteractionCompleteListener = eventListener as StakeoutInteractionCompleteListener;
							if (stakeoutInteractionCompleteListener != null && stakeoutInteractionCompleteListener.InteractionOfType(base.InteractionDefinition) && stakeoutInteractionCompleteListener.IsTargetValid(base.Target))
							{
								return stakeoutInteractionCompleteListener;
							}
						}
					}
				}
				return null;
			}

			/// <summary>
			/// Runs once per loop pass. For a witnessed crime the stakeout is cancelled when
			/// BeSketchy is missing, cancelled or rejected, or has not started after
			/// kLengthOfStakeout (240 minutes). It counts as started once both sims are on the
			/// detective's lot, and it finishes once both have left. A hard limit cancels it at 480
			/// minutes. Other outcomes finish after 240 minutes.
			/// </summary>
			private void WaitForCrimeLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (this.mResultType == PrivateEyeInteractions.StakeoutResult.WitnessCrime)
				{
					if (this.Sketchy == null || this.Sketchy.Cancelled || this.Sketchy.IsRejected || (!this.SketchyStarted && loopData.mLifeTime > PrivateEyeInteractions.Stakeout.kLengthOfStakeout))
					{
						base.Actor.AddExitReason(ExitReason.CanceledByScript);
					}
					if (!this.SketchyStarted && this.Sketchy != null && this.Sketchy.Actor.LotCurrent == base.Actor.LotCurrent && this.Sketchy.Target.LotCurrent == base.Actor.LotCurrent)
					{
						this.SketchyStarted = true;
					}
					if (this.SketchyStarted && this.Sketchy != null && this.Sketchy.Actor.LotCurrent != base.Actor.LotCurrent && this.Sketchy.Target.LotCurrent != base.Actor.LotCurrent)
					{
						base.Actor.AddExitReason(ExitReason.Finished);
					}
					if (loopData.mLifeTime > PrivateEyeInteractions.Stakeout.kLengthOfStakeout * 2f)
					{
						base.Actor.AddExitReason(ExitReason.CanceledByScript);
					}
				}
				else if (loopData.mLifeTime > PrivateEyeInteractions.Stakeout.kLengthOfStakeout)
				{
					base.Actor.AddExitReason(ExitReason.Finished);
				}
				// The next notice is due at the current lifetime plus a fresh 20 to 50 minute gap.
				// The redraw keeps the same stakeout notice from showing twice in a row.
				if (loopData.mLifeTime >= this.mNumMinutesNextTNS)
				{
					this.mNumMinutesNextTNS = RandomUtil.GetInt(PrivateEyeInteractions.Stakeout.kMinTNSTime, PrivateEyeInteractions.Stakeout.kMaxTNSTime) + loopData.mLifeTime;
					int num;
					do
					{
						num = RandomUtil.GetInt(1, 10);
					}
					while (num == this.mLastTNSShown);
					this.mLastTNSShown = num;
					base.Actor.ShowTNSIfSelectable(PrivateEyeInteractions.Stakeout.LocalizeString("StakeoutRandomTNS" + num, new object[0]), StyledNotification.NotificationStyle.kSystemMessage, base.Actor.ObjectId, base.Target.ObjectId);
				}
			}

			[Tunable]
			[TunableComment("How long a stakeout lasts")]
			private static float kLengthOfStakeout = 240f;

			private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/Stakeout";

			private PrivateEyeInteractions.StakeoutResult mResultType;

			[Tunable]
			[TunableComment("Chance per private eye level of conducting a failed stakeout (this - perceptive trait bonus is the probability to fail)")]
			private static float[] kChanceOfFail = new float[]
			{
				0.6f,
				0.7f,
				0.75f,
				0.78f,
				0.8f,
				0.82f,
				0.84f,
				0.86f,
				0.88f,
				0.9f,
				0.91f
			};

			[Tunable]
			[TunableComment("Chance per private eye level of witnessing a crime if it is a successful stakeout (1-this is chance of detring crime)")]
			private static float[] kChanceOfWitnessingCrimeIfSuccess = new float[]
			{
				0.4f,
				0.4f,
				0.4f,
				0.4f,
				0.45f,
				0.45f,
				0.45f,
				0.45f,
				0.5f,
				0.5f,
				0.55f
			};

			[Tunable]
			[TunableComment("Minimum time between showing TNSes for the stakeout interaction- in minutes")]
			private static int kMinTNSTime = 20;

			[TunableComment("Maximum time between showing TNSes for the stakeout interaction- in minutes")]
			[Tunable]
			private static int kMaxTNSTime = 50;

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.Stakeout.Definition();

			/// <summary>
			/// The crime interaction staged for this stakeout; BeSketchy checks it is this instance
			/// before touching SketchyStarted.
			/// </summary>
			public PrivateEyeInteractions.BeSketchy Sketchy;

			/// <summary>
			/// Set when both crime sims reach the lot, or by BeSketchy on success. It switches the
			/// loop from waiting for them to waiting for them to leave.
			/// </summary>
			public bool SketchyStarted;

			private int mLastTNSShown = -1;

			/// <summary>
			/// Loop lifetime at which the next random notice is due.
			/// </summary>
			private float mNumMinutesNextTNS;

			/// <summary>
			/// Stakeout is only for private eyes. On a lot the case still accepts, it is shown as
			/// an opportunity. Elsewhere it is allowed only on community lots and uses the trait
			/// visual type.
			/// </summary>
			public sealed class Definition : InteractionDefinition<Sim, Lot, PrivateEyeInteractions.Stakeout>, IOverridesVisualType
			{
				/// <summary>
				/// Written by Test and read by GetVisualType on the single shared definition, so
				/// the visual type follows the most recent Test call.
				/// </summary>
				private bool mIsForOpp;

				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Reset on every call so a failing or non-case test leaves the trait visual
					// type.
					this.mIsForOpp = false;
					if (a.OpportunityManager != null && a.Occupation is PrivateEye)
					{
						if (a.OpportunityManager.TestStillValid(a, target, this))
						{
							this.mIsForOpp = true;
							return true;
						}
						return target.IsCommunityLot;
					}
					return false;
				}

				public InteractionVisualTypes GetVisualType
				{
					get
					{
						if (this.mIsForOpp)
						{
							return InteractionVisualTypes.Opportunity;
						}
						return InteractionVisualTypes.Trait;
					}
				}
			}
		}

		/// <summary>
		/// Lets a private eye start a stakeout by clicking terrain. Run builds a Stakeout for the
		/// lot under the click, copies the hit so the sim walks to that point, and pushes it as a
		/// continuation.
		/// </summary>
		public class StakeoutTerrain : TerrainInteraction
		{
			protected override bool Run()
			{
				PrivateEyeInteractions.Stakeout stakeout = PrivateEyeInteractions.Stakeout.Singleton.CreateInstance(LotManager.GetLotAtPoint(base.Hit.mPoint), base.Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer) as PrivateEyeInteractions.Stakeout;
				stakeout.Hit = base.Hit;
				return base.Actor.InteractionQueue.PushAsContinuation(stakeout, true);
			}

			/// <summary>
			/// Uses the clicked lot's thumbnail as the icon when the hit lies on a lot.
			/// </summary>
			public override ThumbnailKey GetIconKey()
			{
				Lot lotAtPoint = LotManager.GetLotAtPoint(base.Hit.mPoint);
				if (lotAtPoint != null)
				{
					return lotAtPoint.GetThumbnailKey();
				}
				return base.GetIconKey();
			}

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.StakeoutTerrain.Definition();

			public sealed class Definition : InteractionDefinition<Sim, Terrain, PrivateEyeInteractions.StakeoutTerrain>
			{
				protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// Passes only for terrain hits on a community lot, and only when the case does not
				/// accept a stakeout there. Lots the case accepts are therefore never offered
				/// through terrain, only through Stakeout itself.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (parameters.Hit.mType == GameObjectHitType.Terrain)
					{
						Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
						Sim sim = parameters.Actor as Sim;
						if (lotAtPoint == null || sim == null)
						{
							return InteractionTestResult.GenericFail;
						}
						if (sim.OpportunityManager != null && sim.Occupation is PrivateEye && !sim.OpportunityManager.TestStillValid(sim, lotAtPoint, PrivateEyeInteractions.Stakeout.Singleton) && lotAtPoint.IsCommunityLot)
						{
							return base.Test(ref parameters, ref greyedOutTooltipCallback);
						}
					}
					return InteractionTestResult.GenericFail;
				}
			}
		}

		/// <summary>
		/// The staged crime watched during a stakeout, built on DeliverInteraction. The actor meets
		/// the target in front of StakeoutDetective, they play a bribe exchange, and both go home.
		/// It reports to the detective's Stakeout through SketchyStarted, or cancels the stakeout
		/// when it ends without success.
		/// </summary>
		public class BeSketchy : DeliverInteraction
		{
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/BeSketchy:" + name, parameters);
			}

			/// <summary>
			/// Delivery always counts as successful.
			/// </summary>
			protected override bool ShouldDeliverSucceed()
			{
				return true;
			}

			/// <summary>
			/// Meets 3 units in front of the detective within 1 unit, falling back to 6 units in
			/// front within 7. Example: a detective at (0,0,0) facing +x gives a first goal of
			/// (3,0,0) and a fallback of (6,0,0).
			/// </summary>
			protected override bool RouteToGoodLocationForWait(Sim actor, Sim target)
			{
				return actor.RouteToPointRadialRange(this.StakeoutDetective.Position + this.StakeoutDetective.ForwardVector * 3f, 0f, 1f) || actor.RouteToPointRadialRange(this.StakeoutDetective.Position + this.StakeoutDetective.ForwardVector * 6f, 0f, 7f);
			}

			/// <summary>
			/// The delivery happens on the detective's current lot.
			/// </summary>
			protected override Lot GetLotForDelivery()
			{
				return this.StakeoutDetective.LotCurrent;
			}

			/// <summary>
			/// Plays the bribe animation with the actor as x and the target as y, then requests
			/// both exit states. It then marks the detective's stakeout as started if it still owns
			/// this interaction, and sends both sims home as continuations. mSuccess tells Cleanup
			/// the exchange happened.
			/// </summary>
			protected override void PostAnimateSuccess()
			{
				this.mCurrentStateMachine = StateMachineClient.Acquire(Actor, "StakeOutBribeInteraction");
				this.mCurrentStateMachine.SetActor("x", Actor);
				this.mCurrentStateMachine.SetActor("y", Target);
				this.mCurrentStateMachine.EnterState("x", "enter");
				this.mCurrentStateMachine.EnterState("y", "enter");
				this.mCurrentStateMachine.RequestState(false, "y", new string[]
				{
					"exit"
				});
				this.mCurrentStateMachine.RequestState(true, "x", new string[]
				{
					"exit"
				});
				PrivateEyeInteractions.Stakeout stakeout = this.StakeoutDetective.CurrentInteraction as PrivateEyeInteractions.Stakeout;
				if (stakeout != null && stakeout.Sketchy == this)
				{
					stakeout.SketchyStarted = true;
				}
				InteractionInstance interactionInstance = GoHome.Singleton.CreateInstance(Actor.LotHome, Actor, GetPriority(), Autonomous, true);
				if (interactionInstance != null)
				{
					Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
				}
				InteractionInstance interactionInstance2 = GoHome.Singleton.CreateInstance(Target.LotHome, Target, GetPriority(), Autonomous, true);
				if (interactionInstance2 != null)
				{
					Target.InteractionQueue.PushAsContinuation(interactionInstance2, true);
				}
				this.mSuccess = true;
			}

			/// <summary>
			/// Idles the actor, then yields each simulator tick until the target stops routing.
			/// </summary>
			protected override void PostPushWait()
			{
				Actor.LoopIdle();
				while (Target.RoutingComponent.IsRouting)
				{
					Simulator.Sleep(0U);
				}
			}

			/// <summary>
			/// Acts only if the detective is still on the stakeout that owns this interaction. A
			/// successful exchange marks the stakeout started; otherwise the detective gets
			/// ExitReason.Canceled, which ends the stakeout.
			/// </summary>
			public override void Cleanup()
			{
				base.Cleanup();
				PrivateEyeInteractions.Stakeout stakeout = this.StakeoutDetective.CurrentInteraction as PrivateEyeInteractions.Stakeout;
				if (stakeout != null && stakeout.Sketchy == this)
				{
					if (this.mSuccess)
					{
						stakeout.SketchyStarted = true;
						return;
					}
					this.StakeoutDetective.AddExitReason(ExitReason.Canceled);
				}
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, 
				BeSketchy>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return PrivateEyeInteractions.BeSketchy.LocalizeString("InteractionName", new object[0]);
				}
			}

			private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/BeSketchy";

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.BeSketchy.Definition();

			/// <summary>
			/// Set by Stakeout right after creating the instance; routing, the delivery lot and the
			/// stakeout checks all read it.
			/// </summary>
			public Sim StakeoutDetective;

			/// <summary>
			/// Set only at the end of PostAnimateSuccess.
			/// </summary>
			private bool mSuccess;
		}

		/// <summary>
		/// Plays the case-closed celebration, enter then exit, and always reports success.
		/// </summary>
		public class CelebrateCaseClosed : Interaction<Sim, Sim>
		{
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/CelebrateCaseClosed:" + name, parameters);
			}

			protected override bool Run()
			{
				base.StandardEntry();
				base.BeginCommodityUpdates();
				base.EnterStateMachine("PrivateEyeCaseClosed", "Enter", new string[]
				{
					"x"
				});
				base.AnimateSim("Exit");
				base.EndCommodityUpdates(true);
				base.StandardExit();
				return true;
			}

			private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/PrivateEyeInteractions/CelebrateCaseClosed";

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.CelebrateCaseClosed.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, PrivateEyeInteractions.CelebrateCaseClosed>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return PrivateEyeInteractions.CelebrateCaseClosed.LocalizeString("CasedClosed", new object[0]);
				}
			}
		}

		/// <summary>
		/// Picks the lock of a residential lot's front or apartment door to get onto the lot for a
		/// case. The time depends on private-eye level and Logic. Sims the broadcaster reaches
		/// catch the detective, and success makes the sim count as having arrived on the lot.
		/// </summary>
		public class BreakIntoHouse : Interaction<Sim, Lot>, IPreventSocialization
		{
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Core/SneakIntoHouse:" + name, parameters);
			}

			public bool SocializationAllowed(Sim simA, Sim simB)
			{
				return false;
			}

			public string GreyedOutTooltipText(Sim simA, Sim simB)
			{
				string unlocalizedKey = "Gameplay/Socializing/SocialInteractionA:CannotSocializeAtWork";
				return Localization.LocalizeString(simB.IsFemale, unlocalizedKey, new object[]
				{
					simB.SimDescription
				});
			}

			/// <summary>
			/// Unlocks the door for anybody again, since Run locks it to Nobody while picking; also
			/// disposes the broadcaster.
			/// </summary>
			public override void Cleanup()
			{
				if (this.mDoor != null)
				{
					this.mDoor.SetLockType(CommonDoor.tLock.Anybody);
					this.mDoor = null;
				}
				this.BreakIntoHouseBroadcasterDestroy();
				base.Cleanup();
			}

			protected override bool Run()
			{
				bool flag = false;
				bool flag2 = false;
				PrivateEye.SwitchToWorkOutfit(base.Actor);
				// Routes onto the lot first. flag2 records whether the sim actually ended up on
				// it, and without that nothing else runs.
				if (base.Actor.LotCurrent != base.Target)
				{
					Route route = base.Actor.CreateRoute();
					if (base.Target.PlanToLotEx(route).Succeeded())
					{
						flag = base.Actor.DoRoute(route);
						flag2 = (base.Actor.LotCurrent == base.Target);
					}
				}
				else
				{
					flag2 = true;
				}
				if (flag2)
				{
					// Logic and occupation level are clamped to 0..10 to index the two
					// eleven-entry multiplier tables.
					int num = MathUtils.Clamp(base.Actor.SkillManager.GetSkillLevel(SkillNames.Logic), 0, 10);
					int num2 = MathUtils.Clamp(base.Actor.Occupation.Level, 0, 10);
					// Lots with virtual residential slots use the apartment door; other lots use
					// the front door.
					if (base.Target.HasVirtualResidentialSlots)
					{
						this.mDoor = base.Target.FindApartmentDoor();
					}
					else
					{
						this.mDoor = base.Target.FindFrontDoor();
					}
					if (this.mDoor != null)
					{
						Slot slot;
						// Either upgrade slot, front or rear, is accepted; the one reached decides
						// which side the animation plays on.
						if (!base.Actor.RouteToSlotListAndCheckInUse(this.mDoor, new Slot[]
						{
							Door.RoutingSlots.Upgrade_Front,
							Door.RoutingSlots.Upgrade_Rear
						}, out slot))
						{
							return false;
						}
						// Locked to Nobody while the lock is picked; Cleanup restores Anybody.
						this.mDoor.SetLockType(CommonDoor.tLock.Nobody);
						// Example: level 5 with Logic 0 gives 30 × 1.0 × 1.5 = 45 minutes, and
						// level 10 with Logic 10 gives 30 × 0.5 × 0.5 = 7.5.
						float timeout = PrivateEyeInteractions.BreakIntoHouse.kTimeToPickLock * PrivateEyeInteractions.BreakIntoHouse.kPickLockTimeMultiplierPerPrivateEyeLevel[num2] * PrivateEyeInteractions.BreakIntoHouse.kPickLockTimeMultiplierPerLogicLevel[num];
						base.StandardEntry();
						base.BeginCommodityUpdates();
						base.EnterStateMachine("PrivateEyeBreakIntoHome", "Enter", new string[]
						{
							"x"
						});
						// Double doors always use the front-slot animation.
						bool flag3 = slot == Door.RoutingSlots.Upgrade_Front;
						if (this.mDoor is DoorDouble)
						{
							flag3 = true;
						}
						this.mCurrentStateMachine.SetParameter("usingFrontSlot", flag3);
						base.SetActor("Door", this.mDoor);
						base.AnimateSim("BreakInto");
						this.BreakIntoHouseBroadcasterCreate();
						flag = base.DoTimedLoop(timeout);
						this.BreakIntoHouseBroadcasterDestroy();
						base.AnimateSim("Exit");
						// Only a completed pick marks arrival and drops pending go-home
						// interactions.
						if (flag)
						{
							this.SimArrivedAtLot();
							Sim.RemoveGoHomeInteractions(base.Actor, false);
						}
						base.EndCommodityUpdates(flag);
					}
					else
					{
						// With no door found, the sim is marked as arrived, go-home interactions
						// are removed, and it routes straight into the lot. The return value stays
						// the result of the earlier route, or false if the sim started on the lot.
						Route route2 = base.Actor.CreateRoute();
						base.Target.PlanRouteIntoLot(route2, true, base.Actor);
						route2.DoRouteFail = false;
						this.SimArrivedAtLot();
						Sim.RemoveGoHomeInteractions(base.Actor, false);
						base.Actor.DoRoute(route2);
					}
					base.StandardExit();
				}
				return flag;
			}

			private void BreakIntoHouseBroadcasterCreate()
			{
				this.mBreakIntoHouseBroadcast = new ReactionBroadcaster(base.Actor, PrivateEyeInteractions.BreakIntoHouse.kBreakIntoHouseBroadcastParams, new ReactionBroadcaster.BroadcastCallback(PrivateEyeInteractions.BreakIntoHouse.BreakIntoHouseReactionCallback));
			}

			private void BreakIntoHouseBroadcasterDestroy()
			{
				if (this.mBreakIntoHouseBroadcast != null)
				{
					this.mBreakIntoHouseBroadcast.Dispose();
					this.mBreakIntoHouseBroadcast = null;
				}
			}

			/// <summary>
			/// Skips sims who already have PrivateEyeCaught queued, so a witness does not queue it
			/// twice. Otherwise it queues PrivateEyeCaught at High priority against the
			/// broadcasting detective.
			/// </summary>
			private static void BreakIntoHouseReactionCallback(Sim s, ReactionBroadcaster rb)
			{
				if (s.InteractionQueue.HasInteractionOfType(PrivateEyeInteractions.PrivateEyeCaught.Singleton))
				{
					return;
				}
				Sim sim = rb.BroadcastingObject as Sim;
				if (sim != null)
				{
					InteractionInstance interactionInstance = PrivateEyeInteractions.PrivateEyeCaught.Singleton.CreateInstance(sim, s, new InteractionPriority(InteractionPriorityLevel.High), false, true);
					s.InteractionQueue.AddNext(interactionInstance);
				}
			}

			/// <summary>
			/// Greets the actor on the lot, starts a sneak-onto-lot situation with a broadcaster
			/// and sends the visit-lot event.
			/// </summary>
			protected void SimArrivedAtLot()
			{
				this.Actor.GreetSimOnLot(this.Target);
				SneakOntoLotSituation.Create(this.Actor, this.Target, SneakOntoLotSituation.SneakType.WithBroadcaster);
				EventTracker.SendEvent(EventTypeId.kVisitLot, this.Actor, this.Target);
			}

			/// <summary>
			/// The icon key is built from the hash of an interface icon name; the other key parts
			/// are fixed.
			/// </summary>
			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(PrivateEyeInteractions.BreakIntoHouse.kIconNameHash, 796721156U, 0U), ThumbnailSize.Medium);
			}

			/// <summary>
			/// True when the active career case points at this lot. The case target can be the lot
			/// itself, the target sim's home lot, or the lot that owns the target object. Having no
			/// active case returns false. So does any case whose completion event or listed events
			/// include a delivered-to-sim event.
			/// </summary>
			public static bool CheckOpportunitiesForLot(Sim actor, ulong targetId)
			{
				Opportunity activeOpportunity = actor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career);
				if (activeOpportunity == null)
				{
					return false;
				}
				if (activeOpportunity.CompletionEvent != null && activeOpportunity.CompletionEvent.mEventId == EventTypeId.kDeliveredToSim)
				{
					return false;
				}
				foreach (Opportunity.OpportunitySharedData.EventInfo eventInfo in activeOpportunity.EventList)
				{
					if (eventInfo.mEventId == EventTypeId.kDeliveredToSim)
					{
						return false;
					}
				}
				GameObject gameObject = activeOpportunity.TargetObject;
				Lot lot = gameObject as Lot;
				if (lot != null && lot.LotId == targetId)
				{
					return true;
				}
				Sim sim = gameObject as Sim;
				if (sim != null && sim.LotHome != null && sim.LotHome.LotId == targetId)
				{
					return true;
				}
				if (gameObject != null)
				{
					lot = gameObject.GetOwnerLot();
					if (lot != null && lot.LotId == targetId)
					{
						return true;
					}
				}
				return false;
			}

			[Tunable]
			[TunableComment("Time to pick a lock in sim minutes")]
			private static float kTimeToPickLock = 30f;

			[TunableComment("Multiplier on how long it takes to pick a lock per Private Eye level")]
			[Tunable]
			private static float[] kPickLockTimeMultiplierPerPrivateEyeLevel = new float[]
			{
				1.5f,
				1.4f,
				1.3f,
				1.2f,
				1.1f,
				1f,
				0.9f,
				0.8f,
				0.7f,
				0.6f,
				0.5f
			};

			[TunableComment("Multiplier on how long it takes to pick a lock per Logic level")]
			[Tunable]
			private static float[] kPickLockTimeMultiplierPerLogicLevel = new float[]
			{
				1.5f,
				1.4f,
				1.3f,
				1.2f,
				1.1f,
				1f,
				0.9f,
				0.8f,
				0.7f,
				0.6f,
				0.5f
			};

			[TunableComment("Broadcaster for breaking into a house.")]
			[Tunable]
			private static ReactionBroadcasterParams kBreakIntoHouseBroadcastParams = new ReactionBroadcasterParams();

			public static readonly InteractionDefinition Singleton = new PrivateEyeInteractions.BreakIntoHouse.Definition();

			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_ringbell");

			private const string sLocalizationKey = "Gameplay/Core/SneakIntoHouse";

			private ReactionBroadcaster mBreakIntoHouseBroadcast;

			private Door mDoor;

			/// <summary>
			/// Offers a break-in only when the player directs it, on a residential lot where the
			/// actor is not greeted. The actor must be a selectable private eye whose case points
			/// at the lot.
			/// </summary>
			public class Definition : InteractionDefinition<Sim, Lot, PrivateEyeInteractions.BreakIntoHouse>
			{
				protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
				{
					return PrivateEyeInteractions.BreakIntoHouse.LocalizeString("BreakIntoHouse", new object[0]);
				}

				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous)
					{
						return false;
					}
					if (target.IsCommunityLot)
					{
						return false;
					}
					if (a.IsGreetedOnLot(target))
					{
						return false;
					}
					if (!PrivateEyeInteractions.BreakIntoHouse.Definition.CanBreakIntoHouse(a, target.LotId))
					{
						return false;
					}
					return true;
				}

				public static bool CanBreakIntoHouse(Sim actor, ulong targetId)
				{
					return actor.Occupation is PrivateEye && actor.IsSelectable && PrivateEyeInteractions.BreakIntoHouse.CheckOpportunitiesForLot(actor, targetId);
				}

				public bool bRingDoorbell = true;
			}
		}

		public enum DustingLoopState
		{
			DustWallLoop,
			DustChairLoop,
			DustTVLoop,
			DustDiningTableLoop,
			DustMicrowaveLoop,
			DustCounterLoop
		}

		/// <summary>
		/// Stakeout outcomes. SelectRandom is the default value and means the outcome is rolled in
		/// Run.
		/// </summary>
		public enum StakeoutResult
		{
			SelectRandom,
			DeterCrime,
			WitnessCrime,
			Fail
		}
	}
}
