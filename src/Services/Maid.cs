/*
 * Runs the maid service as one shared instance: it is created or torn down per world, decides for
 * each lot when a maid (or a second maid) should be sent, and builds the situation the spawned NPC
 * runs, along with that NPC's flags and traits. It also holds two static registries of action
 * finders that a MaidSituation queries to pick an inappropriate action. Which registry is used
 * depends on whether the maid is alone on the lot. The constructor publishes itself through sMaid,
 * so Instance stays null until Create has built one.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.Metadata;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Scenarios;

namespace Sims3.Gameplay.Services
{
	public class Maid : Service, IAmCleaningService
	{
		/// <summary>
		/// The maid turns to face the first Bonehilda sim found on the target lot, if there is a
		/// target and such a sim. It then plays the BonehildaReaction animation and shows the quit
		/// notification. The definition's Test always passes, so nothing on this side blocks the
		/// push.
		/// </summary>
		public sealed class QuitBecauseOfBonehilda : Interaction<Sim, Lot>
		{
			protected override bool Run()
			{
				bool flag = base.Target != null;
				if (flag)
				{
					foreach (Sim sim in base.Target.GetSims())
					{
						bool isBonehilda = sim.SimDescription.IsBonehilda;
						if (isBonehilda)
						{
							base.Actor.RouteTurnToFace(sim.Position);
							break;
						}
					}
				}
				base.EnterStateMachine("BonehildaReaction", "Enter", "x");
				base.AnimateSim("Exit");
				PlumbBob.SelectedActor.ShowTNSIfSelectable(TNSNames.MaidQuitBonehilda, base.Actor, null, new object[0]);
				return true;
			}

			public static readonly InteractionDefinition Singleton = new QuitBecauseOfBonehilda.Definition();

			public sealed class Definition : InteractionDefinition<Sim, Lot, QuitBecauseOfBonehilda>
			{
				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		public static int MinCleaningTime
		{
			get
			{
				return kMinCleaningTime;
			}
		}

		public static int MaxCleaningTime
		{
			get
			{
				return kMaxCleaningTime;
			}
		}

		protected override Service.ServiceTuning Tuning
		{
			get
			{
				return kServiceTuning;
			}
		}

		public static float DelayBeforeArriving
		{
			get
			{
				return kDelayBeforeArriving;
			}
		}

		public static float DelayBeforeLeaving
		{
			get
			{
				return kDelayBeforeLeaving;
			}
		}

		public static float CheckTime
		{
			get
			{
				return kCheckTime;
			}
		}

		/// <summary>
		/// Converts the integer tuning to float, so the default of 3 checks becomes 3f.
		/// </summary>
		public static float NumChecksWithNothingLeft
		{
			get
			{
				return (float)kChecksWithNothingLeft;
			}
		}

		public static float ExtraWaitTimeAfterSocializing
		{
			get
			{
				return kExtraWaitTimeAfterSocializing;
			}
		}

		public static int DirtyObjectsForSecondMaid
		{
			get
			{
				return kDirtyObjectsForSecondMaid;
			}
		}

		/// <summary>
		/// Each construction overwrites sMaid, which is why Create only constructs when sMaid is
		/// null.
		/// </summary>
		public Maid()
		{
			Maid.sMaid = this;
		}

		/// <summary>
		/// When the current world supports maids, this either builds the single instance or runs
		/// PostLoadFixup on the one that already exists. When the world does not support maids, it
		/// tears the instance down instead.
		/// </summary>
		public static void Create()
		{
			bool flag = ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Maid);
			if (flag)
			{
				bool flag2 = Maid.sMaid == null;
				if (flag2)
				{
					new Maid();
				}
				else
				{
					Maid.sMaid.PostLoadFixup();
				}
			}
			else
			{
				Maid.DestroyMaid();
			}
		}

		public static void Destroy()
		{
			Maid.DestroyMaid();
		}

		private static void DestroyMaid()
		{
			Service.Destroy(Maid.sMaid);
			// Clearing the reference makes Instance return null and lets a later Create build a
			// fresh instance.
			Maid.sMaid = null;
		}

		public static Maid Instance
		{
			get
			{
				return Maid.sMaid;
			}
		}

		/// <summary>
		/// Returns the static registry itself rather than a copy, so changes made by a caller
		/// affect every later lookup.
		/// </summary>
		public static List<Maid.ActionFinder> GetInappropriateActions(MaidSituation situation)
		{
			bool flag = Maid.MaidIsAlone(situation);
			List<Maid.ActionFinder> result;
			if (flag)
			{
				result = Maid.InappropriateActionsWhenAlone;
			}
			else
			{
				result = Maid.InappropriateActionsWhenNotAlone;
			}
			return result;
		}

		/// <summary>
		/// Any other sim on the lot counts as company only if it is young adult or older and has no
		/// Service. Children, teens and other service NPCs never count. A lot with nobody else on
		/// it yields true.
		/// </summary>
		public static bool MaidIsAlone(MaidSituation situation)
		{
			foreach (Sim sim in situation.Lot.GetSims())
			{
				bool flag = sim != situation.Worker && sim.SimDescription.YoungAdultOrAbove && sim.Service == null;
				if (flag)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Wraps the definition in an ActionFinderHelper, whose constructor throws
		/// ArgumentNullException when singleton is null, so a bad registration fails right away. If
		/// onlyWhenAlone is true, the finder goes into the alone registry; otherwise it goes into
		/// the other one.
		/// </summary>
		public static void AddInappropriateAction<TTarget, TInteraction>(InteractionDefinition<Sim, TTarget, TInteraction> singleton, bool onlyWhenAlone) where TTarget : class, IGameObject where TInteraction : InteractionInstance, new()
		{
			bool flag = onlyWhenAlone;
			if (flag)
			{
				Maid.InappropriateActionsWhenAlone.Add(new Maid.ActionFinder(new Maid.ActionFinderHelper<TTarget, TInteraction>(singleton).Find));
			}
			else
			{
				Maid.InappropriateActionsWhenNotAlone.Add(new Maid.ActionFinder(new Maid.ActionFinderHelper<TTarget, TInteraction>(singleton).Find));
			}
		}

		public static void AddInappropriateAction(Maid.ActionFinder finder, bool onlyWhenAlone)
		{
			bool flag = onlyWhenAlone;
			if (flag)
			{
				Maid.InappropriateActionsWhenAlone.Add(finder);
			}
			else
			{
				Maid.InappropriateActionsWhenNotAlone.Add(finder);
			}
		}

		public override ServiceType ServiceType
		{
			get
			{
				return ServiceType.Maid;
			}
		}

		/// <summary>
		/// A lot with a Rodents move-in scenario always gets a maid. Otherwise, if the lot was not
		/// assigned earlier today, the hour is inside the arrival window, service is requested and
		/// nobody is assigned, the result is true. For example, at 14:00 with 6 dirty objects
		/// against the default threshold of 5, the result is true and AssignAnother is also set. If
		/// the lot was assigned today, the result is true only to add a second maid.
		/// </summary>
		protected override bool NeedsAssignment(Lot lot)
		{
			bool flag = lot.MoveInScenario is Rodents;
			bool result;
			if (flag)
			{
				result = true;
			}
			else
			{
				// This value is 0 when the lot was already assigned earlier on the same calendar
				// day, which sends control to the second-maid branch.
				int num = SimClock.ElapsedCalendarDays() - base.WhenLastAssignedToLot(lot);
				bool flag2 = num > 0;
				if (flag2)
				{
					int hours = SimClock.Hours24;
					// Both bounds are inclusive, so by default hours 10 through 21 qualify.
					bool flag3 = hours >= Maid.kEarliestTimeSimCanArrive && hours <= Maid.kLatestTimeSimCanArrive;
					if (flag3)
					{
						bool flag4 = base.IsServiceRequested(lot) && !base.IsAnySimAssignedToLot(lot);
						if (flag4)
						{
							bool flag5 = lot.FindAllObjectsToClean().Count >= Maid.kDirtyObjectsForSecondMaid;
							if (flag5)
							{
								AssignAnother = true;
							}
							return true;
						}
					}
				}
				else
				{
					bool flag6 = base.IsServiceRequested(lot);
					if (flag6)
					{
						List<Sim> simsAssignedToLot = base.GetSimsAssignedToLot(lot);
						// A second maid is added only when exactly one sim is assigned, that sim
						// is not a move-in service, and the dirt threshold is met.
						bool flag7 = simsAssignedToLot.Count == 1 && !simsAssignedToLot[0].Service.IsMoveInService && lot.FindAllObjectsToClean().Count >= Maid.kDirtyObjectsForSecondMaid;
						if (flag7)
						{
							return true;
						}
					}
				}
				result = false;
			}
			return result;
		}

		/// <summary>
		/// A Rodents scenario builds its own situation. The scenario is then cleared so that later
		/// requests for this lot produce an ordinary MaidSituation.
		/// </summary>
		protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
		{
			bool flag = assignedLot.MoveInScenario is Rodents;
			if (flag)
			{
				ServiceSituation result = assignedLot.MoveInScenario.SetupSituation(this, createdSim);
				assignedLot.MoveInScenario = null;
				return result;
			}
			createdSim.CanBeFired = true;
			return new MaidSituation(this, assignedLot, createdSim, cost);
		}

		protected override void SetServiceNPCProperties(SimDescription simDescription)
		{
			simDescription.MotivesDontDecay = true;
			simDescription.CanBeKilledOnJob = true;
			simDescription.Marryable = true;
			simDescription.Contactable = true;
		}

		/// <summary>
		/// Every maid gets Neat, Brave and the hidden MakesNoMesses trait. On top of these come two
		/// distinct picks from three candidates. Removing each pick prevents duplicates: after
		/// picking Flirty, only Kleptomaniac and Charismatic remain.
		/// </summary>
		protected override void SetTraits(SimDescription simDescription)
		{
			simDescription.TraitManager.AddElement(TraitNames.Neat);
			simDescription.TraitManager.AddElement(TraitNames.Brave);
			simDescription.TraitManager.AddHiddenElement(TraitNames.MakesNoMesses);
			List<TraitNames> list = new List<TraitNames>(new TraitNames[]
			{
				TraitNames.Flirty,
				TraitNames.Kleptomaniac,
				TraitNames.Charismatic
			});
			for (int i = 0; i < 2; i++)
			{
				TraitNames randomObjectFromList = RandomUtil.GetRandomObjectFromList<TraitNames>(list);
				simDescription.TraitManager.AddElement(randomObjectFromList);
				list.Remove(randomObjectFromList);
			}
		}

		public override string GetServiceTopic(Sim serviceSim)
		{
			return "Maid Service";
		}

		public override List<CommodityKind> ServiceMotives
		{
			get
			{
				// Builds a new list on every get, so callers can change it without affecting other
				// callers.
				return new List<CommodityKind>(new CommodityKind[]
				{
					CommodityKind.BeMaid
				});
			}
		}

		public override bool CanRequestServiceFromPhone(Lot lot)
		{
			// Base-camp lots can never request a maid by phone, whatever the base class allows.
			return base.CanRequestServiceFromPhone(lot) && !lot.IsBaseCampLotType;
		}

		/// <summary>
		/// Filled by AddInappropriateAction and never cleared in this class. Entries stay for the
		/// life of the process.
		/// </summary>
		private static List<Maid.ActionFinder> InappropriateActionsWhenNotAlone = new List<Maid.ActionFinder>();

		private static List<Maid.ActionFinder> InappropriateActionsWhenAlone = new List<Maid.ActionFinder>();

		[Tunable]
		[TunableComment("% chance that a Maid will be spawned with the Inappropriate trait.")]
		public static float kChanceToBeInappropriate = 1f;

		[Tunable]
		[TunableComment("Maximum number of minutes the Maid will spend being inappropriate at a time.")]
		public static float kMaximimTimeToSpendBeingInappropriate = 30f;

		[Tunable]
		[TunableComment("Minimum number of minutes between inappropriate actions.")]
		public static float kInappropriateCooldownTime = 30f;

		[Tunable]
		[TunableComment("% chance that an inappropriate maid will choose to do something inappropriate each time the check time (kCheckTime) elapses if it has been long enough since the last inappropriate action (kInappropriateCooldownTime) and they aren't actively cleaning something.  It is safe to leave this at 1, but can be tuned down if necessary.")]
		public static float kCheckTimeChanceToBeInappropriate = 1f;

		/// <summary>
		/// With the minimum and maximum both at 2 by default, the stay length is fixed unless one
		/// of them is tuned.
		/// </summary>
		[Tunable]
		[TunableComment("Range: Hours. Min number of hours that maid will stay at the house")]
		private static int kMinCleaningTime = 2;

		[Tunable]
		[TunableComment("Range: Hours. Max number of hours that maid will stay at the house")]
		private static int kMaxCleaningTime = 2;

		[Tunable]
		[TunableComment("Range: Hours. Max number of hours that an inappropriate maid will stay at the house")]
		public static int kMaxCleaningTimeInappropriate = 6;

		/// <summary>
		/// Together with kLatestTimeSimCanArrive, this forms the inclusive window that
		/// NeedsAssignment compares against SimClock.Hours24.
		/// </summary>
		[Tunable]
		[TunableComment("The earliest time (in hours) the maid can arrive ")]
		private static int kEarliestTimeSimCanArrive = 10;

		[Tunable]
		[TunableComment("The latest time (in hours) that the maid can arrive")]
		private static int kLatestTimeSimCanArrive = 21;

		[Tunable]
		private static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();

		[Tunable]
		[TunableComment("Length of time (in hours) that maid waits before routing to lot")]
		private static float kDelayBeforeArriving = 1f;

		[Tunable]
		[TunableComment("Length of time (in hours) that maid waits before leaving the lot, after his work is done")]
		private static float kDelayBeforeLeaving = 0.3f;

		[Tunable]
		[TunableComment("Length of time (in minutes) between checks that everything is cleaned")]
		private static float kCheckTime = 5f;

		[Tunable]
		[TunableComment("Number of failed Checks before bailing on Cleaning.")]
		private static int kChecksWithNothingLeft = 3;

		[Tunable]
		[TunableComment("Extra time (in hours) to wait before leaving if the service NPC is socialized with")]
		private static float kExtraWaitTimeAfterSocializing = 0.5f;

		/// <summary>
		/// Used in both branches of NeedsAssignment: to set AssignAnother on a fresh assignment,
		/// and to add a second maid on the same day.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  Dirty objects.  Description:  Number of dirty objects on a lot to warrant a second maid coming to help out.")]
		private static int kDirtyObjectsForSecondMaid = 5;

		private static Maid sMaid;

		/// <summary>
		/// Binds one interaction definition to a target type, so that Find can look for a usable
		/// target on the maid's lot.
		/// </summary>
		private class ActionFinderHelper<TTarget, TInteraction> where TTarget : class, IGameObject where TInteraction : InteractionInstance, new()
		{
			public ActionFinderHelper(InteractionDefinition<Sim, TTarget, TInteraction> definition)
			{
				bool flag = definition == null;
				if (flag)
				{
					throw new ArgumentNullException();
				}
				this.mDefinition = definition;
			}

			/// <summary>
			/// Collects every object of type TTarget on the lot and shuffles them, so repeated
			/// calls pick varied targets. It returns the first pair whose Test passes for the
			/// worker at NonCriticalNPCBehavior priority. It returns null when the query gives null
			/// or no object passes.
			/// </summary>
			public InteractionObjectPair Find(MaidSituation situation)
			{
				TTarget[] objects = Queries.GetObjects<TTarget>(situation.Lot);
				bool flag = objects != null;
				if (flag)
				{
					List<TTarget> list = new List<TTarget>(objects);
					RandomUtil.RandomizeListOfObjects<TTarget>(list);
					foreach (TTarget ttarget in list)
					{
						InteractionObjectPair interactionObjectPair = new InteractionObjectPair(this.mDefinition, ttarget);
						InteractionInstanceParameters interactionInstanceParameters = new InteractionInstanceParameters(interactionObjectPair, situation.Worker, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, false);
						GreyedOutTooltipCallback greyedOutTooltipCallback = null;
						bool flag2 = this.mDefinition.Test(ref interactionInstanceParameters, ref greyedOutTooltipCallback) == InteractionTestResult.Pass;
						if (flag2)
						{
							return interactionObjectPair;
						}
					}
				}
				return null;
			}

			/// <summary>
			/// Stored as the base definition type, which is the type InteractionObjectPair and Test
			/// are called with here.
			/// </summary>
			private InteractionDefinition mDefinition;
		}

		/// <summary>
		/// A finder returns the interaction and target for the maid to run, or null when it finds
		/// nothing suitable on the lot.
		/// </summary>
		public delegate InteractionObjectPair ActionFinder(MaidSituation situation);
	}
}
