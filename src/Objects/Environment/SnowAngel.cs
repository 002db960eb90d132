/*
 * Implements a temporary snow angel object and the interactions that make and flatten it.
 * MakeSnowAngel checks a clicked outdoor ground point, spawns a hidden angel, routes the sim onto
 * it and reveals the New model on an animation event. AutonomousMakeSnowAngel feeds that same
 * interaction with the sim's own position. After that, the object's own state drives its life:
 * mState picks the model, one alarm handle times the New-to-Old and Old-to-puddle steps, and a
 * snow-level listener melts it early once snow is no longer deep. DestroySnowAngel flattens a New
 * angel, triggers reactions from nearby sims and hands the angel to the puddle timer.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Route=Sims3.SimIFace.Route;

namespace Sims3.Gameplay.Objects.Environment
{
	/// <summary>
	/// The placed angel. mSimID ties it to its maker for reactions and scoring, and mIsAdultSize
	/// chooses between the adult and child model sets.
	/// </summary>
	public class SnowAngel : GameObject, IBuildBuyListener, INotHauntable, ICanNotAddToFamilyInventory
	{
		/// <summary>
		/// Targets a ground hit, not an existing angel. The SnowAngel it spawns is held in
		/// mSnowAngel until Cleanup either melts it or hands it to its own timers.
		/// </summary>
		public class MakeSnowAngel : InteractionGameObjectHit<Sim, GameObject>
		{
			private sealed class Definition : InteractionDefinition<Sim, GameObject, SnowAngel.MakeSnowAngel>
			{
				/// <summary>
				/// Turns down hits on objects, bad or obscured tiles, portals, indoor points,
				/// unroutable points, residential lots where the sim is not greeted, and pools. The
				/// pool check still runs when the hit type is None.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					GameObjectHit hit = parameters.Hit;
					GameObjectHitType mType = hit.mType;
					Vector3 mPoint = hit.mPoint;
					if (mType != GameObjectHitType.None)
					{
						GameObjectHitType gameObjectHitType = mType;
						switch (gameObjectHitType)
						{
							case GameObjectHitType.FloorOfObscuredTile:
							case GameObjectHitType.Object:
							case GameObjectHitType.NonGoodLocationTile:
							case GameObjectHitType.OutOfBounds:
							case GameObjectHitType.PlumbingPipe:
							case GameObjectHitType.Column:
							case GameObjectHitType.Porch:
							{
								return InteractionTestResult.Gen_BadTerrainType;
							}
							case GameObjectHitType.Portal:
							{
								return InteractionTestResult.GenericBlocked;
							}
						}
						if (!World.IsPositionOutside(mPoint))
						{
							return InteractionTestResult.Common_DisallowedInRoom;
						}
						Route route = parameters.Actor.CreateRoute();
						if (!route.IsPointRoutable(mPoint))
						{
							return InteractionTestResult.Gen_BadTerrainType;
						}
						Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
						if (lotAtPoint.IsResidentialLot && !(parameters.Actor as Sim).IsGreetedOnLot(lotAtPoint))
						{
							return InteractionTestResult.Tuning_LotAvailability;
						}
					}
					LotLocation empty = LotLocation.Invalid;
					ulong lotLocationAtFloor = World.GetLotLocationAtFloor(mPoint, ref empty);
					if (World.HasPool(lotLocationAtFloor, empty))
					{
						return InteractionTestResult.Gen_BadTerrainType;
					}
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				/// <summary>
				/// Always passes, because every real check is in the parameter-based Test above.
				/// </summary>
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new SnowAngel.MakeSnowAngel.Definition();

			private SnowAngel mSnowAngel;

			/// <summary>
			/// Exists only while a face-down angel is being made. Both Run and Cleanup call
			/// KillBroadcaster, so an interrupted run still disposes it.
			/// </summary>
			private ReactionBroadcaster mPointAndLaughBroadcast;

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_snowangel", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)), ThumbnailSize.Large);
			}

			protected override bool Run()
			{
				// When the jig can't be placed, only a player-directed sim shows the
				// not-enough-space notice; an autonomous attempt fails silently.
				if (!CreateAndPlaceJig())
				{
					if (!Autonomous)
					{
						Actor.ShowTNSIfSelectable(TNSNames.NotEnoughSpaceToMakeSnowAngel);
					}
					return false;
				}
				// On a failed route the jig is destroyed and the field nulled, so Cleanup skips
				// the puddle and timer handling.
				if (!Actor.RouteToSlot(mSnowAngel, Slot.RoutingSlot_0, false, mSnowAngel.ObjectId))
				{
					mSnowAngel.Destroy();
					mSnowAngel = null;
					return false;
				}
				// Being on the use list makes CanDestroy false while the angel is being made;
				// Cleanup takes the sim off the list again.
				mSnowAngel.AddToUseList(Actor);
				if (Actor.HasTrait(TraitNames.Daredevil))
				{
					Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Swimwear);
				}
				Actor.LookAtManager.DisableLookAts();
				EnterStateMachine("SnowAngel", "Enter", "x");
				SetActor("angel", mSnowAngel);
				// Script event 100 fires partway through the animation and reveals the angel,
				// which stays invisible until then.
				AddOneShotScriptEventHandler(100u, OnAnimationEvent);
				bool flag = false;
				// Face-down needs a sim that is not visually pregnant, has one of the listed
				// traits and passes the percentage roll. For example, a Clumsy sim at the default
				// 50 gets a face-down angel on about half of its attempts.
				if (!Actor.SimDescription.IsVisuallyPregnant && Actor.TraitManager.HasAnyElement(SnowAngel.kTraitsCanMakeFaceDownAngel) && RandomUtil.RandomChance(SnowAngel.kChanceMakeFaceDownAngel))
				{
					flag = true;
				}
				BeginCommodityUpdates();
				AnimateSim(flag ? "Loop Make Front" : "Loop Make Back");
				if (flag)
				{
					mPointAndLaughBroadcast = new ReactionBroadcaster(Actor, SnowAngel.kReactToFaceFirstAngelBroadcastParams, new ReactionBroadcaster.BroadcastCallback(OnEnterWatchFaceFirstAngelBroadcaster));
				}
				// At the defaults the loop lasts 10 sim minutes, or 5 for an All Weather Champion.
				int time = Actor.HasTrait(TraitNames.AllWeatherChampion) ? SnowAngel.kMakeAngelTimeAllWeatherChamp : SnowAngel.kMakeAngelTime;
				// Whether the timed loop finished decides both how commodity updates end and the
				// return value of Run.
				bool flag2 = DoTimedLoop((float)time);
				EndCommodityUpdates(flag2);
				AnimateSim("Exit");
				EventTracker.SendEvent(EventTypeId.kMadeSnowAngel, Actor);
				if (flag)
				{
					// Only a face-down angel gives the FrostyFace buff and ends the
					// point-and-laugh broadcast early. A back angel instead makes the sim turn to
					// look at it.
					Actor.BuffManager.AddElement(BuffNames.FrostyFace, Origin.FromFaceFirstSnowAngel);
					KillBroadcaster();
				}
				else
				{
					Actor.RouteTurnToFace(mSnowAngel.Position);
				}
				Actor.PlayReaction(RandomUtil.CoinFlip() ? ReactionTypes.LaudAngel : ReactionTypes.Smile, ReactionSpeed.ImmediateWithoutOverlay);
				return flag2;
			}

			/// <summary>
			/// Runs whether Run succeeded or not. Look-ats are restored here because Run disabled
			/// them.
			/// </summary>
			public override void Cleanup()
			{
				Actor.LookAtManager.EnableLookAts();
				KillBroadcaster();
				if (mSnowAngel != null)
				{
					if (mSnowAngel.ActorsUsingMe.Contains(Actor))
					{
						mSnowAngel.RemoveFromUseList(Actor);
					}
					// Without Seasons, or when snow is not deep, the new angel melts straight into
					// a puddle. In deep snow it gets the snow-level listener and the 24-hour fade
					// alarm.
					if (!SeasonsManager.Enabled || SeasonsManager.CurrentSnowLevel != SnowLevel.Deep)
					{
						PuddleManager.AddPuddle(mSnowAngel.Position);
						mSnowAngel.FadeOut(false, true);
					}
					else
					{
						mSnowAngel.CreateSnowLevelChangedListener();
						mSnowAngel.CreateFadeAlarm();
					}
				}
				base.Cleanup();
			}

			public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
			{
				// Switches to the New model at full opacity at once and turns the floor cutout on,
				// so the imprint shows in the snow.
				mSnowAngel.SetVisualState(SnowAngel.SnowAngelState.New);
				mSnowAngel.SetOpacity(1f, 0f);
				World.SetFloorCutoutStateForObject(mSnowAngel.ObjectId, true);
			}

			private bool CreateAndPlaceJig()
			{
				// Teens and older get the adult-size model, and the flag is copied onto the object
				// so that later model swaps pick the matching set.
				bool mIsAdultSize = Actor.SimDescription.TeenOrAbove;
				// Created out of the world at first, so it can be fitted with state before it is
				// placed.
				mSnowAngel = (GlobalFunctions.CreateObject(mIsAdultSize ? "snowAngelAdult" : "snowAngelChild", ProductVersion.EP8, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null) as SnowAngel);
				if (mSnowAngel == null)
				{
					return false;
				}
				// Drops any snow-level listener (OnStartup registers one) so that a change of snow
				// level can't melt the half-made angel. Cleanup adds the listener back only in
				// deep snow.
				mSnowAngel.RemoveSnowLevelChangedListener();
				mSnowAngel.SetVisualState(SnowAngel.SnowAngelState.Empty);
				mSnowAngel.mSimID = Actor.SimDescription.SimDescriptionId;
				mSnowAngel.mIsAdultSize = mIsAdultSize;
				// An autonomous run starts the search at the sim's own position, and a
				// player-directed run at the clicked point.
				Vector3 mPosition = Autonomous ? Actor.Position : Hit.mPoint;
				Vector3 mForward = Actor.ForwardVector;
				FindGoodLocationBooleans findGoodLocationBooleans = FindGoodLocationBooleans.IsUnreserved;
				// FindGoodLocationNearby may move both the position and the facing to an
				// unreserved spot nearby. If it finds none, the jig is destroyed.
				if (!GlobalFunctions.FindGoodLocationNearby(mSnowAngel, ref mPosition, ref mForward, 0f, GlobalFunctions.FindGoodLocationStrategies.All, findGoodLocationBooleans))
				{
					mSnowAngel.Destroy();
					mSnowAngel = null;
					return false;
				}
				mSnowAngel.SetPosition(mPosition);
				mSnowAngel.SetForward(mForward);
				// Added to the world fully transparent and with the cutout off; OnAnimationEvent
				// reveals it later.
				mSnowAngel.SetOpacity(0f, 0f);
				mSnowAngel.AddToWorld();
				World.SetFloorCutoutStateForObject(mSnowAngel.ObjectId, false);
				return true;
			}

			private void OnEnterWatchFaceFirstAngelBroadcaster(Sim s, ReactionBroadcaster broadcaster)
			{
				s.PlayReaction(ReactionTypes.PointLaugh, Actor, ReactionSpeed.Immediate);
			}

			private void KillBroadcaster()
			{
				if (mPointAndLaughBroadcast != null)
				{
					mPointAndLaughBroadcast.Dispose();
					mPointAndLaughBroadcast = null;
				}
			}
		}

		/// <summary>
		/// Flattens an existing angel. Cleanup, not Run, decides what happens to the angel
		/// afterwards.
		/// </summary>
		public class DestroySnowAngel : Interaction<Sim, SnowAngel>
		{
			private sealed class Definition : InteractionDefinition<Sim, SnowAngel, SnowAngel.DestroySnowAngel>
			{
				protected override bool Test(Sim a, SnowAngel target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// When acting on its own, a sim won't flatten the angel it made unless it is
					// Insane. Every other case falls to CanDestroy.
					if (isAutonomous && a.SimDescription.SimDescriptionId == target.mSimID && !a.HasTrait(TraitNames.Insane))
					{
						return false;
					}
					return target.CanDestroy();
				}
			}

			public static readonly InteractionDefinition Singleton = new SnowAngel.DestroySnowAngel.Definition();

			private ReactionBroadcaster mDestroyReactionBroadcaster;

			protected override bool Run()
			{
				// Uses routing slot 1, while the maker uses slot 0.
				if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_1, false, Target.ObjectId))
				{
					return false;
				}
				// In-use and state are checked again after routing, because the angel may have
				// changed while the sim walked to it.
				if (Target.InUse)
				{
					return false;
				}
				if (Target.mState == SnowAngel.SnowAngelState.Destroyed || Target.mState == SnowAngel.SnowAngelState.Old)
				{
					return false;
				}
				StandardEntry();
				// Cancels the pending alarm and the snow-level listener, so the angel can't melt
				// during the destroy animation.
				Target.RemoveFadeAlarm();
				Target.RemoveSnowLevelChangedListener();
				EnterStateMachine("SnowAngel", "Enter", "x");
				SetActor("angel", Target);
				// Script event 101 swaps in the Destroyed model partway through the loop.
				AddOneShotScriptEventHandler(101u, OnAnimationEvent);
				AnimateSim("Loop Destroy");
				BeginCommodityUpdates();
				mDestroyReactionBroadcaster = new ReactionBroadcaster(Actor, SnowAngel.kReactToDestroySnowAngelBroadcastParams, new ReactionBroadcaster.BroadcastCallback(OnEnterReactToDestroySnowAngelBroadcaster));
				bool completedLoop = DoTimedLoop((float)SnowAngel.kDestroyAngelTime);
				EndCommodityUpdates(completedLoop);
				EventTracker.SendEvent(EventTypeId.kDestroyedSnowAngel, Actor);
				AnimateSim("Exit");
				KillBroadcaster();
				// Walks the sim off the flattened angel before the interaction exits.
				RouteOutOfAngel();
				StandardExit();
				return completedLoop;
			}

			public override void Cleanup()
			{
				KillBroadcaster();
				// A destroyed angel skips the faded stage and goes straight to the puddle timer.
				// This Cleanup also runs when Run returned early, for example on a failed route or
				// a target that is in use. In that case an untouched New angel has its existing
				// alarm removed and replaced by the puddle alarm.
				if (!SeasonsManager.Enabled || SeasonsManager.CurrentSnowLevel != SnowLevel.Deep)
				{
					PuddleManager.AddPuddle(Target.Position);
					Target.FadeOut(false, true);
				}
				else
				{
					Target.CreateSnowLevelChangedListener();
					Target.RemoveFadeAlarm();
					Target.CreatePuddleAlarm();
				}
				base.Cleanup();
			}

			private bool RouteOutOfAngel()
			{
				// Raises priority so this exit route is less likely to be cut short.
				SetPriority(InteractionPriorityLevel.RequiredNPCBehavior);
				Route route = Actor.CreateRoute();
				route.AddObjectToIgnoreForRoute(Target.ObjectId);
				// Ignores the angel itself and aims for a point 2 to 4 metres from where the sim
				// stands.
				route.PlanToPointRadialRangeFromPoint(Actor.Position, Actor.Position, 2f, 4f);
				return Actor.DoRoute(route);
			}

			public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
			{
				Target.SetVisualState(SnowAngel.SnowAngelState.Destroyed);
			}

			private void OnEnterReactToDestroySnowAngelBroadcaster(Sim s, ReactionBroadcaster broadcaster)
			{
				// The sim who made the angel reacts differently from bystanders. A child or
				// younger throws a tantrum; an older maker gets angry and, at the default 80
				// percent, is pushed into a fight.
				if (s.SimDescription.SimDescriptionId == Target.mSimID)
				{
					if (s.SimDescription.ChildOrBelow)
					{
						s.PlayReaction(ReactionTypes.TantrumIntense, Actor, ReactionSpeed.Immediate);
					}
					else
					{
						s.PlayReaction(ReactionTypes.Angry, Actor, ReactionSpeed.Immediate);
						if (RandomUtil.RandomChance(SnowAngel.kChanceToPushFightAfterDestroy))
						{
							Sim.ForceSocial(s, Actor, "Fight!", InteractionPriorityLevel.UserDirected, true);
						}
					}
					// The maker's relationship is requested with true and a bystander's with
					// false; a null result skips the liking change. For example, liking 15 becomes
					// 5 at the default -10.
					Relationship relationship = s.GetRelationship(Actor, true);
					if (relationship != null)
					{
						relationship.LTR.SetLiking(relationship.LTR.Liking + SnowAngel.kLTRDecreaseForDestroy);
					}
				}
				else
				{
					Relationship relationship2 = s.GetRelationship(Actor, false);
					// At the default threshold of -20, a bystander whose liking is -20 cheers and
					// one at -21 boos, as does a bystander with no relationship.
					if (relationship2 != null && relationship2.CurrentLTRLiking >= SnowAngel.kLTRToReactPositiveToDestroyAngel)
					{
						s.PlayReaction(ReactionTypes.Cheer, Actor, ReactionSpeed.Immediate);
					}
					else
					{
						s.PlayReaction(ReactionTypes.Boo, Actor, ReactionSpeed.Immediate);
					}
				}
			}

			private void KillBroadcaster()
			{
				if (mDestroyReactionBroadcaster != null)
				{
					mDestroyReactionBroadcaster.Dispose();
					mDestroyReactionBroadcaster = null;
				}
			}
		}

		/// <summary>
		/// An autonomous solo entry point that only wraps MakeSnowAngel.
		/// </summary>
		public class AutonomousMakeSnowAngel : ImmediateInteraction<Sim, Sim>
		{
			private class Definition : SoloSimInteractionDefinition<SnowAngel.AutonomousMakeSnowAngel>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Counts angels on the sim's current lot. With the default limit of 5,
					// autonomy is allowed at 4 angels and blocked at 5.
					return Queries.CountObjects<SnowAngel>(a.LotCurrent) < SnowAngel.kNumSnowAngelsToDisallowAutonomy;
				}
			}

			public static ISoloInteractionDefinition Singleton = new SnowAngel.AutonomousMakeSnowAngel.Definition();

			protected override bool Run()
			{
				// Builds a MakeSnowAngel on the terrain that carries over this interaction's
				// priority, autonomy and cancel setting. It is then given a floor-click hit at the
				// sim's position and queued as a continuation.
				SnowAngel.MakeSnowAngel makeSnowAngel = SnowAngel.MakeSnowAngel.Singleton.CreateInstance(Terrain.Singleton, Actor, GetPriority(), Autonomous, CancellableByPlayer) as SnowAngel.MakeSnowAngel;
				makeSnowAngel.Hit = new GameObjectHit(GameObjectHitType.FloorClick);
				makeSnowAngel.Hit.mPoint = Actor.Position;
				return Actor.InteractionQueue.PushAsContinuation(makeSnowAngel, false);
			}
		}

		/// <summary>
		/// The numeric order matters: each value indexes the adult and child model name arrays.
		/// </summary>
		private enum SnowAngelState
		{
			Empty,
			New,
			Old,
			Destroyed
		}

		private static readonly string sLocalizationKey = "Gameplay/Objects/Environment/SnowAngel:";

		private SnowAngel.SnowAngelState mState;

		/// <summary>
		/// SimDescriptionId of the sim who made the angel, compared during the destroy test, the
		/// reactions and the scoring.
		/// </summary>
		private ulong mSimID;

		private bool mIsAdultSize;

		/// <summary>
		/// By default a made angel turns Old after 24 sim hours and becomes a puddle 24 hours
		/// later, 48 hours in all; a destroyed angel takes 24 hours.
		/// </summary>
		[Tunable]
		[TunableComment("Num sim hours after creation of snow angel to switch to faded snow angel model")]
		private static int kNumHoursToFadedState = 24;

		[TunableComment("Num sim hours after angel switches to faded or destroyed state to switch to puddle on ground and destroy the angel")]
		[Tunable]
		private static int kNumHoursToPuddleState = 24;

		[TunableComment("Num sim minutes to play Make Snow Angel loop anims")]
		[Tunable]
		private static int kMakeAngelTime = 10;

		[TunableComment("Num sim minutes to play Make Snow Angel loop anims for All Weather Champions.")]
		[Tunable]
		private static int kMakeAngelTimeAllWeatherChamp = 5;

		[Tunable]
		[TunableComment("Broadcaster parameters for when a sim reacts to seeing a sim make a snow angle by falling forward on their face.")]
		private static ReactionBroadcasterParams kReactToFaceFirstAngelBroadcastParams = new ReactionBroadcasterParams();

		[TunableComment("Sims with these traits have tunable chance to make their snow angels face down")]
		[Tunable]
		private static TraitNames[] kTraitsCanMakeFaceDownAngel = new TraitNames[]
		{
			TraitNames.Insane,
			TraitNames.AbsentMinded,
			TraitNames.Clumsy
		};

		/// <summary>
		/// Passed to RandomChance as a percentage.
		/// </summary>
		[TunableComment("Range[0-100] Chance of sims with tuned traits kTraitsCanMakeFaceDownAngel will make a snow angel face down instead of on their back")]
		[Tunable]
		private static int kChanceMakeFaceDownAngel = 50;

		[TunableComment("Num sim minutes to play destroy Snow Angel loop anims")]
		[Tunable]
		private static int kDestroyAngelTime = 10;

		[Tunable]
		[TunableComment("Broadcaster parameters for when a sim destroys a snow angel.")]
		private static ReactionBroadcasterParams kReactToDestroySnowAngelBroadcastParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Together with the multiplier below, this drives DestroySnowAngelScoringFunction.
		/// </summary>
		[Tunable]
		[TunableComment("LTR below which a sim is more likely to choose to do the destroy snow angel interaction")]
		private static int kLTRToIncreaseDestroyChance = -20;

		[Tunable]
		[TunableComment("Scoring multiplier applied to Destroy Snow angel interaction if relationship between destroyer and maker is below tunable level")]
		private static float kDestroyScoringMultiplier = 5f;

		[Tunable]
		[TunableComment("Range[0-100] Chance of pushing fight interaction between sim that made snow angel and sim that destroyed it if sim that made it is nearby when its destroyed")]
		private static int kChanceToPushFightAfterDestroy = 80;

		[Tunable]
		[TunableComment("Range [int < 0] Amount of LTR to add to relationship between destroyer and sim who made angel if maker is reacting")]
		private static int kLTRDecreaseForDestroy = -10;

		[Tunable]
		[TunableComment("LTR between Destroyer and observer above which observer will react positively to angel being destroyed and below which will act negatively")]
		private static int kLTRToReactPositiveToDestroyAngel = -20;

		[Tunable]
		[TunableComment("int > 0: After this many snow angels are on the lot sims will stop autonomously choosing to make snow angels until one melts bringing the number back below this tunable.")]
		private static int kNumSnowAngelsToDisallowAutonomy = 5;

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, SnowAngel.sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// Kept so the same listener object can be added again or removed. It is nulled when
		/// removed or when its callback asks to be removed.
		/// </summary>
		private EventListener mSnowLevelChangedListener;

		/// <summary>
		/// One handle serves both the fade alarm and the puddle alarm, so RemoveFadeAlarm cancels
		/// whichever is pending.
		/// </summary>
		private AlarmHandle mFadeAlarmHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Every angel offers the destroy interaction and listens for changes in snow level from
		/// startup.
		/// </summary>
		public override void OnStartup()
		{
			AddInteraction(SnowAngel.DestroySnowAngel.Singleton);
			CreateSnowLevelChangedListener();
		}

		public override void Dispose()
		{
			RemoveSnowLevelChangedListener();
			base.Dispose();
		}

		/// <summary>
		/// Entries line up with SnowAngelState: Empty, New, faded for Old, Destroyed.
		/// </summary>
		private static string[] kAdultModelNames = new string[]
		{
			"snowAngelAdultEmpty",
			"snowAngelAdult",
			"snowAngelAdultFaded",
			"snowAngelAdultDestroyed"
		};

		private static string[] kChildModelNames = new string[]
		{
			"snowAngelChildEmpty",
			"snowAngelChild",
			"snowAngelChildFaded",
			"snowAngelChildDestroyed"
		};

		/// <summary>
		/// Records the state and loads the model from the set picked by mIsAdultSize, indexed by
		/// the enum value.
		/// </summary>
		private void SetVisualState(SnowAngel.SnowAngelState state)
		{
			mState = state;
			if (mIsAdultSize)
			{
				SetModel(SnowAngel.kAdultModelNames[(int)state], ProductVersion.EP8);
			}
			else
			{
				SetModel(SnowAngel.kChildModelNames[(int)state], ProductVersion.EP8);
			}
		}

		/// <summary>
		/// Only a New angel that no sim is using can be destroyed, so Empty, Old and Destroyed
		/// angels are all excluded.
		/// </summary>
		public bool CanDestroy()
		{
			return mState == SnowAngel.SnowAngelState.New && !InUse;
		}

		/// <summary>
		/// Builds the listener the first time; after that the stored listener object is registered
		/// again.
		/// </summary>
		private void CreateSnowLevelChangedListener()
		{
			if (mSnowLevelChangedListener == null)
			{
				mSnowLevelChangedListener = EventTracker.AddListener(EventTypeId.kSnowLevelChanged, new ProcessEventDelegate(OnSnowLevelChanged));
			}
			else
			{
				EventTracker.AddListener(mSnowLevelChangedListener);
			}
		}

		private void RemoveSnowLevelChangedListener()
		{
			if (mSnowLevelChangedListener != null)
			{
				EventTracker.RemoveListener(mSnowLevelChangedListener);
				mSnowLevelChangedListener = null;
			}
		}

		private ListenerAction OnSnowLevelChanged(Event e)
		{
			// Acts only on a snow-level event for an angel that is not in an inventory and only
			// when the new level is not Deep; every other event keeps the listener.
			if (e is SnowLevelChangeEvent && !InInventory && (e as SnowLevelChangeEvent).SnowLevel != SnowLevel.Deep)
			{
				// Cleared before returning Remove, so the field does not keep a listener the
				// tracker is dropping.
				mSnowLevelChangedListener = null;
				RemoveFadeAlarm();
				PuddleManager.AddPuddle(Position);
				FadeOut(false, true);
				return ListenerAction.Remove;
			}
			return ListenerAction.Keep;
		}

		private void CreateFadeAlarm()
		{
			mFadeAlarmHandle = AddAlarm((float)SnowAngel.kNumHoursToFadedState, TimeUnit.Hours, new AlarmTimerCallback(OnFadeAlarmCallback), "snow angel fade alarm", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// Stores into the same handle as the fade alarm and calls the same callback, which melts
		/// anything that is not New.
		/// </summary>
		private void CreatePuddleAlarm()
		{
			mFadeAlarmHandle = AddAlarm((float)SnowAngel.kNumHoursToPuddleState, TimeUnit.Hours, new AlarmTimerCallback(OnFadeAlarmCallback), "snow angel fade alarm", AlarmType.AlwaysPersisted);
		}

		private void RemoveFadeAlarm()
		{
			if (mFadeAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				RemoveAlarm(mFadeAlarmHandle);
				mFadeAlarmHandle = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// A New angel becomes Old and starts the puddle timer. Old or Destroyed angels leave a
		/// puddle and fade out. For example, an angel made at hour 0 turns Old at hour 24 and melts
		/// at hour 48.
		/// </summary>
		public void OnFadeAlarmCallback()
		{
			switch (mState)
			{
				case SnowAngel.SnowAngelState.New:
				{
					SetVisualState(SnowAngel.SnowAngelState.Old);
					CreatePuddleAlarm();
					break;
				}
				default:
				{
					PuddleManager.AddPuddle(Position);
					FadeOut(false, true);
					break;
				}
			}
		}

		/// <summary>
		/// Returns 1 unless the actor's liking for the maker is at or below the threshold. At the
		/// defaults, a liking of -20 or lower gives a score multiplier of 5.
		/// </summary>
		[ScoringFunction]
		public static float DestroySnowAngelScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
		{
			float result = 1f;
			if (interactionObjectPair.Target is SnowAngel)
			{
				SnowAngel snowAngel = interactionObjectPair.Target as SnowAngel;
				SimDescription simDescription = SimDescription.Find(snowAngel.mSimID);
				if (simDescription != null)
				{
					Relationship relationship = Actor.GetRelationship(simDescription, false);
					if (relationship != null && relationship.CurrentLTRLiking <= (float)SnowAngel.kLTRToIncreaseDestroyChance)
					{
						result = SnowAngel.kDestroyScoringMultiplier;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The hand tool may place an angel only while Seasons reports deep snow. Otherwise a
		/// localized error string is returned.
		/// </summary>
		public override bool HandToolAllowPlacement(ref string errorStr)
		{
			if (SeasonsManager.Enabled && SeasonsManager.CurrentSnowLevel == SnowLevel.Deep)
			{
				return true;
			}
			errorStr = SnowAngel.LocalizeString(false, "CanOnlyPlaceOnDeepSnow", new object[0]);
			return false;
		}

		/// <summary>
		/// Shows the Adult or Child ghosted model and turns the floor cutout off for the length of
		/// Build/Buy mode.
		/// </summary>
		public void OnEnterBuildBuyMode()
		{
			string str = "snowAngel";
			str += (mIsAdultSize ? "Adult" : "Child");
			str += "Ghosted";
			SetModel(str, ProductVersion.EP8);
			World.SetFloorCutoutStateForObject(ObjectId, false);
		}

		/// <summary>
		/// Restores the model for the stored state and turns the cutout back on.
		/// </summary>
		public void OnExitBuildBuyMode()
		{
			SetVisualState(mState);
			World.SetFloorCutoutStateForObject(ObjectId, true);
		}
	}
}
