/*
 * Implements a placeable balancing ball that performer Sims use for up to three tricks. Each trick
 * is offered only once the career level of the owner or the actor reaches that trick's tuned
 * unlock level. The object side tracks its owning Sim, keeps its geometry visible and builds one
 * interaction per unlocked trick. The nested interaction routes the Sim to the ball and plays the
 * mount, trick and outcome animations, then rolls for epic failure, epic success or plain success.
 * Each outcome adjusts the performance meter and, on a stage, career XP, and the result is
 * reported through the event tracker.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.WorldBuilderUtil;

namespace Sims3.Gameplay.Objects.Misc
{
	public class BalancingBall : GenericPerformanceObject
	{
		/// <summary>
		/// Keys are looked up under sLocalizationKey, so LocalizeString("Trick1") resolves
		/// "Gameplay/Objects/PerformanceObjects/BalancingBall:Trick1".
		/// </summary>
		public static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Values 0 to 2 double as indexes into kTrickUnlockLevel, and Count (3) bounds the loops
		/// that build per-trick interactions; None is -1 and so lies outside those loops.
		/// </summary>
		public enum Trick
		{
			None = -1,
			Trick1,
			Trick2,
			Trick3,
			Count
		}

		/// <summary>
		/// Indexed by Trick value, so it needs at least Count entries; with {6,7,8} a career level
		/// of 7 unlocks Trick1 and Trick2.
		/// </summary>
		[Tunable]
		[TunableComment("Performance Level at which trick 1, 2 and 3 is unlocked respectively")]
		public static int[] kTrickUnlockLevel = {6,7,8};

		[Tunable]
		[TunableComment("Chance of Epic Success. Range 0 - 100")]
		private static int kChanceOfEpicSuccess = 10;

		/// <summary>
		/// Base percentage only; Run lowers it for the NaturalBornPerformer trait and raises it by
		/// the career's heckle chance before rolling.
		/// </summary>
		[Tunable]
		[TunableComment("Chance of Epic Failure. Range 0 - 100")]
		private static int kChanceOfEpicFailure = 10;
		[Tunable]
		[TunableComment("Bonus to performance meter on doing the Perform trick success. Range 0 - 1")]
		private static float kTrickSuccess = 0.1f; //Success - 10% Bonus
		[Tunable]
		[TunableComment("Bonus to performance meter on doing the Perform Epic success. Range 0 - 1")]
		private static float kTrickEpicSuccess =  0.1f; // Epic  - 10% Bonus

		/// <summary>
		/// Subtracted from the meter, so the default moves it by -0.1 on an epic failure.
		/// </summary>
		[Tunable]
		[TunableComment("Additional De-bonus to performance meter on doing the Perform trick epic failure. Range 0 - 1")]
		private static float kTrickEpicFail = 0.1f;


		[Tunable]
		[TunableComment("Experience earned for performing a trick")]
		public static float kXPforTrick = 10.0f;

		[Tunable]
		[TunableComment("Experience earned for failing a trick")]
		public static float kXPforFailingTrick = 5.0f;

		public BalancingBall()
		{

		}

		/// <summary>
		/// Subscribes to the owner's inventory events so that the geometry returns to visible when
		/// the ball starts a new stack; if the owner, its Sim or the inventory is missing, no
		/// subscription is made.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(BalanceBall.Singleton);
			SetGeometryState("matVisible");
			if (SimOwner != null && SimOwner.CreatedSim != null && SimOwner.CreatedSim.Inventory != null)
			{
				SimOwner.CreatedSim.Inventory.EventCallback += OnInventoryEvent;
			}
		}

		/// <summary>
		/// Turning the pathing footprint off here covers a reset that interrupts Run before Run
		/// reaches its own DisableFootprint call.
		/// </summary>
		protected override void DoReset(ResetInformation resetInformation)
		{
			PendingStageSetup = false;
			DisableFootprint(FootprintPathingHash);
			SetGeometryState("matVisible");
			base.DoReset(resetInformation);

		}

		/// <summary>
		/// Any value other than the three tricks, including None and Count, maps to kInvalid.
		/// </summary>
		public static PerformanceTricks GetPerformanceTricksFromBalanceBallTrickType(Trick trick)
		{
			PerformanceTricks perform = PerformanceTricks.kInvalid;
			switch (trick)
			{
				case Trick.Trick1:
					perform = PerformanceTricks.kBalanceBallTrick1;
					break;
				case Trick.Trick2:
					perform = PerformanceTricks.kBalanceBallTrick2;
					break;
				case Trick.Trick3:
					perform = PerformanceTricks.kBalanceBallTrick3;
					break;
			}
			return perform;
		}

		/// <summary>
		/// Offers tricks based on the owning Sim's career rather than the asking Sim's; with no
		/// owner Sim or no performance career, the list comes back empty.
		/// </summary>
		public override List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target)
		{
			List<InteractionObjectPair> iops = new List<InteractionObjectPair>();
			Sim owner = SimOwner != null ? SimOwner.CreatedSim : null;
			if (owner == null || owner.OccupationAsPerformanceCareer == null)
			{
				return iops;
			}
			for (int i = 0; i < (int)Trick.Count; ++i)
			{
				if (SimOwner.CreatedSim.OccupationAsPerformanceCareer.Level >= kTrickUnlockLevel[i])
				{
					Trick t = (Trick)i;
					iops.Add(new InteractionObjectPair(new BalanceBall.Definition(t.ToString(),t), this));
				}
			}
			return iops;
		}


		public override void PostPlacedBehavior(Sim actor)
		{
			base.PostPlacedBehavior(actor);
			SetGeometryState("matVisible");
			// Placing the ball makes the placing Sim its owner, and that owner's career decides
			// the trick list in GetAllProxyInteractions.
			SimOwner = actor.SimDescription;
		}

		void OnInventoryEvent(uint stackNumber, InventoryEvent inventoryEvent, IGameObject obj)
		{
			if (inventoryEvent == InventoryEvent.kStackCreated)
			{
				SetGeometryState("matVisible");
			}
		}

		public override void AddedToShowStage(Sim actor)
		{
			SimOwner = actor.SimDescription;
		}

		/// <summary>
		/// The routing radius is 2.0 when the ball is placed in the world and 0.5 otherwise.
		/// </summary>
		public override float CarryRouteToObjectRadius
		{
			get
			{
				if (this.Placed)
					return 2.0f;
				else
					return 0.5f;
			}
		}
		public override kPerformerType PerformerType
		{
			get
			{
				return kPerformerType.PerformanceArtist;
			}
		}
		/// <summary>
		/// Unhooks the handler added in OnStartup, so the owner's inventory stops calling into this
		/// object after disposal.
		/// </summary>
		public override void Dispose()
		{
			if (SimOwner != null && SimOwner.CreatedSim != null)
			{
				SimOwner.CreatedSim.Inventory.EventCallback -= OnInventoryEvent;
			}

			base.Dispose();
		}

		/// <summary>
		/// "Sims3." is six characters, so Substring(6) drops it and the result is
		/// "Gameplay/Objects/PerformanceObjects/BalancingBall".
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.PerformanceObjects".Substring(6).Replace('.', '/') + "/BalancingBall";
		private static uint FootprintPathingHash = ResourceUtils.HashString32("ballBalancing_ftp_pathingToggleShape");

		public sealed class BalanceBall : Interaction<Sim, BalancingBall>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Registered as a one-shot handler for animation event 301, only on an epic failure
			/// while the Sim is on a stage, so the stage's failure effect fires together with the
			/// EpicFail animation.
			/// </summary>
			void StartFailStageEffect(StateMachineClient sender, IEvent evt)
			{
				PerformanceCareer career = Actor.Occupation as Sims3.Gameplay.ActiveCareer.ActiveCareers.PerformanceCareer;
				ShowEventType effect = ShowEventType.kShowEffectFailure;

				if (career != null && career.StagePerformingOn != null)
				{
					career.StagePerformingOn.PostEvent(effect);
				}
			}

			public override ThumbnailKey GetIconKey()
			{
				ThumbnailKey icon = ThumbnailKey.kInvalidThumbnailKey;
				// The cast expects the interaction to come from a Definition; a parameterless
				// Definition reports Trick1.
				Trick trick = (InteractionDefinition as Definition).mSelectedTrick;
				switch (trick)
				{
					case Trick.Trick1:
						icon = new ThumbnailKey(ResourceKey.CreatePNGKey("w_balancing_ball_flips", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
						break;
					case Trick.Trick2:
						icon = new ThumbnailKey(ResourceKey.CreatePNGKey("w_balancing_ball_gymnastics", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
						break;
					case Trick.Trick3:
						icon = new ThumbnailKey(ResourceKey.CreatePNGKey("w_balancing_ball_handstand", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
						break;
					default:
						icon = base.GetIconKey();
						break;
				}
				return icon;
			}

			/// <summary>
			/// Returns false only when routing to the ball's slot fails; once the Sim is on the
			/// ball, success stays true whatever the trick outcome, and failure is reported through
			/// the tracker event instead.
			/// </summary>
			protected override bool Run()
			{
				bool success = true;
				Trick trick = (InteractionDefinition as Definition).mSelectedTrick;
				if (!Actor.RouteToSlotAndCheckInUse(Target as IGameObject, (Slot)824351308))
				{
					Actor.AddExitReason(ExitReason.RouteFailed);
					return false;
				}
				// The footprint stays enabled from here until after StandardExit, and DoReset
				// clears it if the run is cut short.
				Target.EnableFootprint(BalancingBall.FootprintPathingHash);
				StandardEntry();
				EnterStateMachine("BalanceBall", "Enter", "x", "ball");
				BeginCommodityUpdates();

				//Turn off the performance meter on entry
				if (Actor.SkillManager.SkillMeter != null)
				{
					Actor.SkillManager.SkillMeter.HideMeter();
				}

				AnimateSim("Mount");
				if (Actor.OccupationAsPerformanceCareer.Level > BalancingBall.kTrickUnlockLevel[(int)trick])
				{
					SetParameter("performSkill", SkillLevel.Advanced);
				}
				else
				{
					SetParameter("performSkill", SkillLevel.Master);
				}

				PerformanceArtistCareer career = Actor.Occupation as Sims3.Gameplay.ActiveCareer.ActiveCareers.PerformanceArtistCareer;
				if (career != null && career.StagePerformingOn != null)
				{
					career.StagePerformingOn.PostEvent(ShowEventType.kShowEffect5);
				}

				//Do trick based on selected trick
				switch (trick)
				{
					case Trick.Trick1: //perform the Trick1
						AnimateSim("Trick1");
						break;
					case Trick.Trick2://perform the Trick2

						AnimateSim("Trick2");
						break;
					case Trick.Trick3:
						//perform the Trick3
						AnimateSim("Trick3");
						break;
				}
				// Worked example: a base of 10, no NaturalBornPerformer trait and a heckle chance
				// of 0.05 give 10 + 5 = 15 percent.
				int chanceOfEpicFailure = kChanceOfEpicFailure;
				bool failed = false;
				if (Actor.HasTrait(TraitNames.NaturalBornPerformer))
				{
					chanceOfEpicFailure -= (int)TraitTuning.kNaturalBornPerformerReducedChanceToFailWhilePerforming;
				}
				chanceOfEpicFailure += (int)(Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail * 100.0f);
				// A Sim with the BornToDoThis buff never takes the failure branch.
				if (!Actor.BuffManager.HasElement(BuffNames.BornToDoThis) && RandomUtil.RandomChance(chanceOfEpicFailure))
				{
					if (career != null && career.StagePerformingOn != null)
					{
						base.AddOneShotScriptEventHandler(301u, StartFailStageEffect);
					}

					// The meter penalty applies both on and off stage, while the smaller failure
					// XP is granted only when performing on a stage.
					PerformanceMeter.AddPerformanceProgress(Actor, -kTrickEpicFail, GetPerformanceTricksFromBalanceBallTrickType(trick), Autonomous);

					//Animation for EpicFail
					AnimateSim("EpicFail");
					//Update Career Xp
					PerformanceArtistCareer career2 = Actor.Occupation as Sims3.Gameplay.ActiveCareer.ActiveCareers.PerformanceArtistCareer;
					if (career2 != null && career2.StagePerformingOn != null)
					{
						career2.UpdateXp(kXPforFailingTrick);
					}
					failed = true;
				}
				else
				{
					// The epic-success roll happens only after the failure roll is passed, so with
					// the defaults (10 failure, 10 epic) and no trait or heckle modifiers, about 9
					// percent of attempts are epic successes.
					if (RandomUtil.RandomChance(kChanceOfEpicSuccess))
					{
						PerformanceMeter.AddPerformanceProgress(Actor, kTrickEpicSuccess, GetPerformanceTricksFromBalanceBallTrickType(trick), Autonomous);
						AnimateSim("EpicSuccess");
					}
					else
					{
						PerformanceMeter.AddPerformanceProgress(Actor, kTrickSuccess, GetPerformanceTricksFromBalanceBallTrickType(trick), Autonomous);
						AnimateSim("Success");
					}
					PerformanceArtistCareer career2 = Actor.Occupation as Sims3.Gameplay.ActiveCareer.ActiveCareers.PerformanceArtistCareer;
					if (career2 != null && career2.StagePerformingOn != null)
					{
						career2.UpdateXp(kXPforTrick);
					}
				}
				EndCommodityUpdates(success);
				StandardExit();
				//Disable footprint here..
				Target.DisableFootprint(BalancingBall.FootprintPathingHash);
				// The success flag is !failed, so epic and plain successes are reported alike.
				switch (trick)
				{
					case Trick.Trick1: //perform the Trick1
						EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, PerformanceTricks.kBalanceBallTrick1, !failed));
						break;
					case Trick.Trick2://perform the Trick2
						EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, PerformanceTricks.kBalanceBallTrick2, !failed));
						break;
					case Trick.Trick3:
						//perform the Trick3
						EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, PerformanceTricks.kBalanceBallTrick3, !failed));
						break;
				}

				return success;
			}

			public sealed class Definition : InteractionDefinition<Sim, BalancingBall, BalanceBall>, IUsableDuringShow
			{
				/// <summary>
				/// Selects which trick Run animates and scores; Definitions built by the
				/// parameterless constructor, including Singleton, keep the default value 0, which
				/// is Trick1.
				/// </summary>
				public Trick mSelectedTrick;
				/// <summary>
				/// Empty means no per-trick name, so GetInteractionName falls back to the
				/// PerformTrick label.
				/// </summary>
				private string mNameKey = string.Empty;

				//--Accessors
				public Trick SelectedTrick{ get { return mSelectedTrick; } }
				//--Constructors
				public Definition()
				{
				}

				public Definition(string Key, Trick performTrick)
				{
					mNameKey = Key;
					mSelectedTrick = performTrick;
				}

				/// <summary>
				/// A PerformanceTricks value outside the three ball tricks leaves the name key
				/// empty and the trick at Trick1.
				/// </summary>
				public Definition(PerformanceTricks performTrick)
				{
					switch (performTrick)
					{
						case PerformanceTricks.kBalanceBallTrick1:
							mNameKey = Trick.Trick1.ToString();
							mSelectedTrick = Trick.Trick1;
							break;
						case PerformanceTricks.kBalanceBallTrick2:
							mNameKey = Trick.Trick2.ToString();
							mSelectedTrick = Trick.Trick2;
							break;
						case PerformanceTricks.kBalanceBallTrick3:
							mNameKey = Trick.Trick3.ToString();
							mSelectedTrick = Trick.Trick3;
							break;
					}
				}
				//----Interactions versions----
				protected override bool Test(Sim a, BalancingBall target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return GenericPerformanceObject.CommonStageTest(a, target);
				}

				/// <summary>
				/// Mirrors GetAllProxyInteractions but checks the acting Sim's career level, adding
				/// one pair per unlocked trick.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, BalancingBall target, List<InteractionObjectPair> results)
				{
					for (int i = 0; i < (int)Trick.Count; ++i)
					{
						if (actor.OccupationAsPerformanceCareer != null && actor.OccupationAsPerformanceCareer.Level >= BalancingBall.kTrickUnlockLevel[i])
						{
							Trick t = (Trick)i;
							results.Add(new InteractionObjectPair(new BalanceBall.Definition(t.ToString(), t), target));
						}
					}
				}

				public override string[] GetPath(bool isFemale)
				{
					// Groups all trick entries under a single "PerformTrick..." submenu.
					return new string[] { LocalizeString("PerformTrick") + Localization.Ellipsis };
				}

				protected override string GetInteractionName(Sim actor, BalancingBall target, InteractionObjectPair iop)
				{
					// Trick-specific definitions use keys such as "Trick1", which LocalizeString
					// prefixes with the class key.
					if (mNameKey != string.Empty)
					{
						return BalancingBall.LocalizeString(mNameKey);
					}
					return BalancingBall.LocalizeString("PerformTrick");
				}
			}
		}
	}
}
