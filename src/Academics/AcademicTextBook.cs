/*
 * An academic textbook object that sims study from or use to make a cheat sheet, built on the base
 * Book type. Books are created off-lot either from a given data entry or from a random catalog
 * entry for a degree. On reload the data is found again through mBookId. The two registered
 * interactions do not do the work themselves. StudyFromBookChooser pushes StudyFromBook directly
 * or through GetBookToStudyFrom, which picks the book up first. GetBookToMakeCheatSheet places the
 * book on a homework surface and then pushes MakeCheatSheet. Every Test except the debug toggle's
 * requires an academic career unless the book's mRequireAcademics flag has been switched off.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using ObjectInitParameters = Sims3.SimIFace.Simulator.ObjectInitParameters;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Academics
{
	public class AcademicTextBook : Book, IAcademicTextBook, ICanStudyFromObject, INonPurgeableFromNPCInventory
	{
		private const string sLocalizationKey = "Gameplay/Academics/AcademicTextBook";
		/// <summary>
		/// Resource name, product version and script class passed together to
		/// GlobalFunctions.CreateObjectOutOfWorld by both creation paths below.
		/// </summary>
		private const string kAcademicTextBookMedatorName = "BookGeneral";
		private const ProductVersion kAcademicTextBookMedatorProductVersion = ProductVersion.BaseGame;
		private const string kAcademicTextBookScriptName = "Sims3.Gameplay.Academics.AcademicTextBook";

		/// <summary>
		/// Set by callers through IsStudying. While true, ShouldShowProgress reports false so the
		/// base reading progress is hidden.
		/// </summary>
		private bool mIsStudying;

		/// <summary>
		/// When true, the Test methods refuse sims without an academic career. In the shown code it
		/// is written only by DEBUG_ToggleAcademicRequirements, and the attribute excludes it from
		/// persistence.
		/// </summary>
		[Persistable(false)]
		private bool mRequireAcademics = true;

		public bool IsStudying
		{
			get
			{
				return mIsStudying;
			}
			set
			{
				mIsStudying = value;
			}
		}

		/// <summary>
		/// Falls back to Undefined when Data is null or is not academic textbook data.
		/// </summary>
		public AcademicDegreeNames DegreeName
		{
			get
			{
				if (AcademicData != null)
				{
					return AcademicData.DegreeName;
				}

				return AcademicDegreeNames.Undefined;
			}
		}

		/// <summary>
		/// The `as` cast yields null for any other Data type; TestReadBook relies on that null to
		/// refuse non-academic data.
		/// </summary>
		public AcademicTextBookData AcademicData => Data as AcademicTextBookData;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Academics/AcademicTextBook:" + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Academics/AcademicTextBook:" + name, parameters);
		}

		/// <summary>
		/// Returns null if the created object is not an AcademicTextBook. Otherwise the book gets a
		/// clone of data rather than the catalog entry itself. mBookId takes the data's ID so
		/// OnLoad can look the entry up again, and geometry and material are applied from the data.
		/// </summary>
		public static AcademicTextBook CreateOutOfWorld(AcademicTextBookData data, SimDescription Actor)
		{
			AcademicTextBook academicTextBook = GlobalFunctions.CreateObjectOutOfWorld(kAcademicTextBookMedatorName, kAcademicTextBookMedatorProductVersion, kAcademicTextBookScriptName, null) as AcademicTextBook;
			if (academicTextBook != null)
			{
				academicTextBook.Data = data.Clone();
				academicTextBook.mBookId = academicTextBook.Data.ID;
				academicTextBook.SetGeometryState(academicTextBook.Data.GeometryState);
				academicTextBook.SetMaterial(academicTextBook.Data.MaterialState);
			}
			return academicTextBook;
		}

		/// <summary>
		/// Collects every catalog entry whose DegreeName matches and creates a book from one chosen
		/// at random. For example, three matching entries give three candidates and one of them is
		/// used. With no match the method returns null and creates nothing.
		/// </summary>
		public static AcademicTextBook CreateOutOfWorld(AcademicDegreeNames degreeName, SimDescription Actor)
		{
			AcademicTextBookData academicTextBookData = null;
			List<AcademicTextBookData> candidateBooksList = new List<AcademicTextBookData>();

			foreach (AcademicTextBookData value in BookData.AcademicTextBookDataList.Values)
			{
				if (value.DegreeName == degreeName)
				{
					candidateBooksList.Add(value);
				}
			}
			if (candidateBooksList.Count > 0)
			{
				academicTextBookData = RandomUtil.GetRandomObjectFromList(candidateBooksList);
				return CreateOutOfWorld(academicTextBookData, Actor);
			}
			return null;
		}

		public AcademicTextBook()
		{
		}

		/// <summary>
		/// Creates the object with the given init parameters and returns only its id, or
		/// InvalidObjectGuid when creation fails.
		/// </summary>
		public static ObjectGuid CreateOutOfWorldID(AcademicTextBookData data, ref ObjectInitParameters initData)
		{
			IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld(kAcademicTextBookMedatorName, kAcademicTextBookMedatorProductVersion, kAcademicTextBookScriptName, initData);
			if (gameObject == null)
			{
				return ObjectGuid.InvalidObjectGuid;
			}
			return gameObject.ObjectId;
		}

		/// <summary>
		/// Initializes the book from data through the base InitBookCommon, then takes it out of the
		/// world.
		/// </summary>
		public static void ProcessCallback(AcademicTextBookData data, AcademicTextBook book)
		{
			book.InitBookCommon(data);
			book.RemoveFromWorld();
		}

		/// <summary>
		/// Swaps Data for the catalog entry keyed by mBookId before the base load runs. When the id
		/// is null or absent from AcademicTextBookDataList, Data is left unchanged.
		/// </summary>
		public override void OnLoad()
		{
			AcademicTextBookData academicTextBookData = null;
			if (mBookId != null && BookData.AcademicTextBookDataList.TryGetValue(mBookId, out academicTextBookData))
			{
				Data = academicTextBookData;
			}
			base.OnLoad();
		}

		/// <summary>
		/// Only the chooser and the cheat-sheet starter are registered, each for both world and
		/// inventory use. GetBookToStudyFrom, StudyFromBook and MakeCheatSheet are reached as
		/// continuations pushed by them.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(StudyFromBookChooser.Singleton);
			AddInventoryInteraction(StudyFromBookChooser.Singleton);
			AddInteraction(GetBookToMakeCheatSheet.Singleton);
			AddInventoryInteraction(GetBookToMakeCheatSheet.Singleton);
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			base.AddDebugInteractions(debugInteractions);
			debugInteractions.Add(DEBUG_ToggleAcademicRequirements.Singleton);
		}

		/// <summary>
		/// Ignores actor and autonomy: a book is readable exactly when its data is academic
		/// textbook data.
		/// </summary>
		public override bool TestReadBook(Sim Actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (AcademicData != null)
			{
				return true;
			}
			return false;
		}

		protected override bool ShouldShowProgress(Sim Actor)
		{
			return !mIsStudying && base.ShouldShowProgress(Actor);
		}

		public InteractionInstance CreateStudyInteractionInstance(Sim actor, InteractionPriority priority, bool isAutonomus, bool cancellableByPlayer)
		{
			return StudyFromBookChooser.Singleton.CreateInstance(this, actor, priority, isAutonomus, cancellableByPlayer);
		}

		/// <summary>
		/// True only for a sittable object occupying one of the chair slots tied to the surface
		/// slot that holds this book. A book that is not parented to a surface, such as one in an
		/// inventory, always yields false.
		/// </summary>
		public override bool IsObjectInFrontOfMe(IGameObject gameObject)
		{
			ISittable sit = gameObject as ISittable;
			if (sit == null)
			{
				return false;
			}
			if (Parent is ISurface surface)
			{
				SurfaceSlot surfaceSlotFromContainedObject = surface.Surface.GetSurfaceSlotFromContainedObject(this);
				foreach (Slot chairSlot in surfaceSlotFromContainedObject.ChairSlots)
				{
					if (surface.GetContainedObject(chairSlot) == sit)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Works on the interaction's actor and target and looks for the nearest Homework surface
		/// on the actor's current lot. If no surface exists or the put-down fails while the actor
		/// has the Default exit reason, the book goes to the inventory, or to the floor if that
		/// fails, and the method returns false. Without that exit reason the method returns true
		/// even though the book was not placed.
		/// </summary>
		public bool PlaceTextBook(InteractionInstance interaction, Sim simToWorkNear)
		{
			Sim instanceActor = interaction.InstanceActor;
			AcademicTextBook academicTextBook = interaction.Target as AcademicTextBook;
			if (instanceActor == null || academicTextBook == null)
			{
				return false;
			}
			List<ISurface> surfaces = new List<ISurface>(instanceActor.LotCurrent.GetObjects<ISurface>());
			ISurface surface = null;

			surface = GlobalFunctions.FindNearestSurfaceOfType(instanceActor, SurfaceType.Homework, academicTextBook, surfaces, true);

			if (surface == null || !CarrySystem.PutDownOnSurface(instanceActor, surface, SurfaceType.Homework))
			{
				if (instanceActor.HasExitReason(ExitReason.Default))
				{
					if (!CarrySystem.PutInSimInventory(instanceActor))
					{
						CarrySystem.PutDownOnFloor(instanceActor);
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Entry interaction for studying; it only decides which continuation to push.
		/// </summary>
		public class StudyFromBookChooser : Interaction<Sim, AcademicTextBook>
		{
			public sealed class Definition : InteractionDefinition<Sim, AcademicTextBook, StudyFromBookChooser>, IOverridesVisualType, IOverridesPostureIcon
			{
				protected override string GetInteractionName(Sim a, AcademicTextBook target, InteractionObjectPair interaction)
				{
					return LocalizeString("Study", target.Data.Title);
				}

				/// <summary>
				/// After the career gate, the book is refused when the base TestRockAndRead check
				/// passes, when autonomous on a world lot, or when it is already in use.
				/// </summary>
				protected override bool Test(Sim a, AcademicTextBook target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.OccupationAsAcademicCareer != null || !target.mRequireAcademics)
					{
						if (target.TestRockAndRead(a, isAutonomous, ref greyedOutTooltipCallback))
						{
							return false;
						}
						if (isAutonomous && a.LotCurrent.IsWorldLot)
						{
							return false;
						}
						if (target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback))
						{
							return !target.InUse;
						}
					}
					return false;
				}

				public bool AllowPostureIcon(Sim actor, IGameObject target)
				{
					return ShouldStayInPosture(actor, target);
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// A book in the actor's inventory while the actor is not standing is studied in place,
			/// without being picked up.
			/// </summary>
			public static bool ShouldStayInPosture(Sim actor, IGameObject target)
			{
				return actor.Inventory.Contains(target) && !(actor.Posture is Sim.StandingPosture);
			}

			/// <summary>
			/// Cane and backpack postures are dropped first. The result is whether the continuation
			/// was queued, and that result also closes the commodity updates.
			/// </summary>
			protected override bool Run()
			{
				bool flag = false;
				Actor.PopCanePostureIfNecessary();
				Actor.PopBackpackPostureIfNecessary();
				BeginCommodityUpdates();
				if (ShouldStayInPosture(Actor, Target))
				{
					// Studying in place starts StudyFromBook with fromInventory true, so the book
					// returns to the inventory afterwards.
					InteractionDefinition definition = new StudyFromBook.Definition(fromInventory: true);
					InteractionInstance interactionInstance = definition.CreateInstance(Target, Actor, GetPriority(), Autonomous, cancellableByPlayer: true);
					flag = Actor.InteractionQueue.TryPushAsContinuation(this, interactionInstance);
				}
				else
				{
					InteractionDefinition definition2 = new GetBookToStudyFrom.Definition();
					InteractionInstance ic = definition2.CreateInstance(Target, Actor, GetPriority(), Autonomous, cancellableByPlayer: true);
					flag = Actor.InteractionQueue.TryPushAsContinuation(this, ic);
				}
				EndCommodityUpdates(flag);
				return flag;
			}

			protected override bool RunFromInventory()
			{
				return Run();
			}
		}

		/// <summary>
		/// Picks the book up, from the world or the inventory, and hands off to StudyFromBook.
		/// </summary>
		public class GetBookToStudyFrom : Interaction<Sim, AcademicTextBook>
		{
			public sealed class Definition : InteractionDefinition<Sim, AcademicTextBook, GetBookToStudyFrom>
			{
				protected override string GetInteractionName(Sim a, AcademicTextBook target, InteractionObjectPair interaction)
				{
					return LocalizeString("Study", target.Data.Title);
				}

				protected override bool Test(Sim a, AcademicTextBook target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.OccupationAsAcademicCareer != null || !target.mRequireAcademics)
					{
						// Excludes exactly the in-place case the chooser handles itself, so the
						// two paths never apply to the same situation.
						if (a.Inventory.Contains(target) && !(a.Posture is Sim.StandingPosture))
						{
							return false;
						}
						if (target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback))
						{
							return !target.InUse;
						}
					}
					return false;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// If StudyFromBook cannot be queued, the just-picked-up book is put down on a normal
			/// surface so it is not left in hand.
			/// </summary>
			protected override bool Run()
			{
				if (!CarrySystem.PickUp(Actor, Target))
				{
					return false;
				}
				InteractionDefinition definition = new StudyFromBook.Definition(fromInventory: false);
				InteractionInstance ic = definition.CreateInstance(Target, Actor, GetPriority(), Autonomous, cancellableByPlayer: true);
				if (Actor.InteractionQueue.TryPushAsContinuation(this, ic))
				{
					StandardExit(false, false);
					return true;
				}
				CarrySystem.PutDown(Actor, SurfaceType.Normal);
				StandardExit(false, false);
				return false;
			}

			/// <summary>
			/// Mirrors Run but undoes a failed hand-off by putting the book back in the inventory.
			/// </summary>
			protected override bool RunFromInventory()
			{
				if (!CarrySystem.PickUpFromSimInventory(Actor, Target))
				{
					return false;
				}
				InteractionDefinition definition = new StudyFromBook.Definition(fromInventory: true);
				InteractionInstance ic = definition.CreateInstance(Target, Actor, GetPriority(), Autonomous, cancellableByPlayer: true);
				if (Actor.InteractionQueue.TryPushAsContinuation(this, ic))
				{
					StandardExit(false, false);
					return true;
				}
				CarrySystem.PutInSimInventory(Actor);
				StandardExit(false, false);
				return false;
			}
		}

		public class StudyFromBook : Interaction<Sim, AcademicTextBook>, IPushAsContinuationCanFail
		{
			public sealed class Definition : InteractionDefinition<Sim, AcademicTextBook, StudyFromBook>
			{
				/// <summary>
				/// Default true; the parameterized constructor lets callers state where the book
				/// came from.
				/// </summary>
				public bool FromInventory = true;

				public Definition()
				{
				}

				public Definition(bool fromInventory)
				{
					FromInventory = fromInventory;
				}

				protected override string GetInteractionName(Sim a, AcademicTextBook target, InteractionObjectPair interaction)
				{
					return LocalizeString("Study", target.Data.Title);
				}

				/// <summary>
				/// Besides the gate and the rock-and-read check, the book must be either in the
				/// inventory of a non-standing actor or already in the right hand, as after
				/// GetBookToStudyFrom.
				/// </summary>
				protected override bool Test(Sim a, AcademicTextBook target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.OccupationAsAcademicCareer != null || !target.mRequireAcademics)
					{
						if (target.TestRockAndRead(a, isAutonomous, ref greyedOutTooltipCallback))
						{
							return false;
						}
						if (a.Inventory.Contains(target) && !(a.Posture is Sim.StandingPosture))
						{
							return target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback);
						}
						if (a.GetObjectInRightHand() == target)
						{
							return target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback);
						}
					}
					return false;
				}
			}

			public bool ExitAfterFinishingBookForFirstTimeOrMaxingSkill = true;

			/// <summary>
			/// Copied from the definition in ConfigureInteraction and forced true by
			/// RunFromInventory. It decides whether a standing actor wanders before reading and
			/// whether the book ends in the inventory.
			/// </summary>
			protected bool FromInventory;

			/// <summary>
			/// Length of the single timed stage built in SetupInteractionStages.
			/// </summary>
			[TunableComment("Description:  How long a sim will spend studying.")]
			[Tunable]
			private static float kTimeToSpendStudying = 60f;

			/// <summary>
			/// Base multipliers for the three tones. SetupInteractionTones adds the degree
			/// performance multiplier to each.
			/// </summary>
			[Tunable]
			[TunableComment("Description:  The Motive Gain multiplier to the Academic Performance motive when using the Light Studying tone.")]
			private static float kAcademicPerformanceGainMultiplierForLightStudying = 0.8f;

			[Tunable]
			[TunableComment("Description:  The Motive Gain multiplier to the Academic Performance motive when using the Normal Studying tone.")]
			private static float kAcademicPerformanceGainMultiplierForNormalStudying = 1f;

			[TunableComment("Description:  The Motive Gain multiplier to the Academic Performance motive when using the Heavy Studying tone.")]
			[Tunable]
			private static float kAcademicPerformanceGainMultiplierForHeavyStudying = 1.2f;

			public static readonly InteractionDefinition FromSimInventorySingleton = new Definition(fromInventory: true);
			public static readonly InteractionDefinition NotFromInventorySingleton = new Definition(fromInventory: false);

			/// <summary>
			/// The light tone is kept out of the selectable list and applies whenever no tone is
			/// selected.
			/// </summary>
			private AcademicStudyTone mDefaultTone;

			/// <summary>
			/// Falls back to mDefaultTone only when CurrentTone is null.
			/// </summary>
			private AcademicStudyTone CurrentStudyTone
			{
				get
				{
					if (CurrentTone != null)
					{
						return CurrentTone as AcademicStudyTone;
					}
					return mDefaultTone;
				}
			}

			/// <summary>
			/// Factory for a fresh "ReadBook" state machine, used when the posture has none to
			/// supply. Its sitting and relaxing parameters come from the actor's current posture.
			/// </summary>
			private StateMachineClient GetDefaultStateMachine()
			{
				StateMachineClient stateMachineClient = StateMachineClient.Acquire(Actor.Proxy.ObjectId, "ReadBook");
				stateMachineClient.SetActor("x", Actor);
				stateMachineClient.SetParameter("isSitting", Actor.Posture.Satisfies(CommodityKind.Sitting, Target));
				stateMachineClient.SetParameter("isRelaxing", Actor.Posture.Satisfies(CommodityKind.Relaxing, Target));
				stateMachineClient.EnterState("x", "Enter");
				return stateMachineClient;
			}

			/// <summary>
			/// Stages and tones are built here, before Run, so the timed stage and the tone list
			/// exist when the interaction starts.
			/// </summary>
			public override void ConfigureInteraction()
			{
				Definition definition = InteractionDefinition as Definition;
				FromInventory = definition.FromInventory;

				SetupInteractionStages();
				SetupInteractionTones();
			}

			private void SetupInteractionStages()
			{
				List<Stage> list = new List<Stage>();
				// One stage named after the interaction and lasting kTimeToSpendStudying.
				TimedStage item = new TimedStage(GetInteractionName(), kTimeToSpendStudying);
				list.Add(item);
				Stages = list;
			}

			/// <summary>
			/// Each tone's multiplier is its base value plus degreeMult, which stays 0 here, plus
			/// the degree's performance multiplier. For example, a performance multiplier of 0.1
			/// gives light 0.9, normal 1.1 and hard 1.3.
			/// </summary>
			private void SetupInteractionTones()
			{
				List<Tone> list = new List<Tone>();
				float degreeMult = 0;
				float perfectScoreMult = 0;

				if (Actor != null)
				{
					AcademicCareer academicCareer = Actor.OccupationAsAcademicCareer;
					if (academicCareer != null && academicCareer.DegreeInformation != null)
					{
						perfectScoreMult += academicCareer.DegreeInformation.GetPerformanceMultiplier(Actor.SimDescription);
					}
				}
				mDefaultTone = new AcademicStudyTone("StudyLight", kAcademicPerformanceGainMultiplierForLightStudying + degreeMult + perfectScoreMult);
				AcademicStudyTone item = new AcademicStudyTone("StudyNormal", kAcademicPerformanceGainMultiplierForNormalStudying + degreeMult + perfectScoreMult, true);
				AcademicStudyTone item2 = new AcademicStudyTone("StudyHard", kAcademicPerformanceGainMultiplierForHeavyStudying + degreeMult + perfectScoreMult, true);
				list.Add(item);
				list.Add(item2);
				SetAvailableTones(list);
				// With the StudyFatigue buff no tone is selected, so the light default applies.
				// Otherwise studying starts on the normal tone.
				if (Actor.BuffManager.HasElement(BuffNames.StudyFatigue))
				{
					CurrentTone = null;
				}
				else
				{
					CurrentTone = list[0];
				}
			}

			public override string DefaultToneText => mDefaultTone.Name();

			public override string DefaultToneDescription => mDefaultTone.Description();

			protected override bool Run()
			{
				return DoStudyFromBook(addToUseList: false);
			}

			/// <summary>
			/// The book must leave the inventory before study. On failure the exit reason is
			/// recorded and nothing else runs.
			/// </summary>
			protected override bool RunFromInventory()
			{
				if (!Actor.Inventory.TryToRemove(Target))
				{
					Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
					return false;
				}
				FromInventory = true;
				return DoStudyFromBook(addToUseList: true);
			}

			/// <summary>
			/// Shared body of both run paths; addToUseList is true when the book came from the
			/// inventory.
			/// </summary>
			private bool DoStudyFromBook(bool addToUseList)
			{
				if (Actor.Posture is Sim.StandingPosture)
				{
					if (!FromInventory)
					{
						// A standing actor who took the book from the world wanders a short way
						// inside the current room before reading.
						Actor.Wander(kReadStandingWanderDistanceMin, kReadStandingWanderDistanceMax, RouteDistancePreference.MostDirect, new int[1]
						{
							Actor.RoomId
						});
					}

					ulong[] ignoreActors = new ulong[1] { Actor.ObjectId.mValue };

					// A nonzero result means the spot is not fine to idle in, so the actor, if
					// still running this interaction, wanders again.
					if (Actor.CurrentInteraction == this && Route.IsOkToIdleAtCurrentLocation(Actor.ObjectId, ignoreActors, Sim.kPortalIntersectRadius, Actor.SimDescription.AgeGenderSpecies) != 0)
					{
						Actor.Wander(kReadStandingWanderDistanceMin, kReadStandingWanderDistanceMax, RouteDistancePreference.MostDirect, new int[1]
						{
							Actor.RoomId
						});
					}
				}
				// An existing state machine is reused. Otherwise the posture's ReadBook machine is
				// taken, built with GetDefaultStateMachine if needed.
				if (mCurrentStateMachine == null)
				{
					mCurrentStateMachine = Actor.Posture.GetPostureStateMachine(PostureInteractions.ReadBook, GetDefaultStateMachine);
					SetActor("book", Target);
					SetParameter("inInventory", false);
				}
				StandardEntry(addToUseList);
				BeginCommodityUpdates();
				// Animation event 100 fires once and is handled by the book's
				// PutBookInInventoryHandler.
				AddOneShotScriptEventHandler(100u, Target.PutBookInInventoryHandler);
				AnimateSim("ReadBook");
				Actor.RegisterGroupTalk();
				StartStages();
				// The study loop runs until the Default exit reason. Its result gates the kStudied
				// event below, not the return value.
				bool school = DoLoop(ExitReason.Default, StudyLoopDelegate);
				Actor.UnregisterGroupTalk();
				// When the book should go to the inventory, the use list is forced on so
				// StandardExit can store it.
				bool flag = ShouldPutInInventory();
				if (flag && !addToUseList)
				{
					addToUseList = true;
				}
				EndCommodityUpdates(true);
				// The method returns this StopUsingBook result rather than the loop's result.
				bool result = Target.StopUsingBook(Actor, mCurrentStateMachine, flag);

				// One-shot delete books skip the use list and inventory handling on exit.
				if (Target.IsOneShotDelete)
				{
					StandardExit(false, false);
				}
				else
				{
					StandardExit(addToUseList, flag);
				}
				if (school && Actor.OccupationAsAcademicCareer != null)
				{
					EventTracker.SendEvent(new AcademicEvent(EventTypeId.kStudied, Actor, Actor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName));
				}
				return result;
			}

			/// <summary>
			/// Runs on every loop tick, so a tone change mid-study takes effect on the next tick.
			/// </summary>
			private void StudyLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				SetMotiveMultiplier(CommodityKind.AcademicPerformance, CurrentStudyTone.GetToneMotiveMultiplier());
				if (Actor.ShouldDoGroupTalk())
				{
					Actor.DoGroupTalk();
				}
			}

			/// <summary>
			/// A book taken from the inventory always goes back. One taken from the world goes to
			/// the inventory only on the home lot: when relaxing, or when not cancelled by posture.
			/// For example, studying a library book away from home leaves it out.
			/// </summary>
			private bool ShouldPutInInventory()
			{
				bool result = FromInventory;
				if (!FromInventory && Actor.LotCurrent == Actor.LotHome)
				{
					if (Actor.Posture.Satisfies(CommodityKind.Relaxing, Actor))
					{
						result = true;
					}
					else if (Actor.HasExitReason(ExitReason.CancelledByPosture))
					{
						result = false;
					}
					else
					{
						result = true;
					}
				}
				return result;
			}

			/// <summary>
			/// Only acts when the book is not already in the inventory. From-inventory study tries
			/// PutInInventory, falling back to PutBookDown through the failure callback. World
			/// study puts the book down.
			/// </summary>
			public override void PostureTransitionFailed(bool transitionExitReason)
			{
				if (!Actor.Inventory.Contains(Target))
				{
					if (FromInventory)
					{
						InteractionInstance interactionInstance = PutInInventory.Singleton.CreateInstanceWithCallbacks(Target, Actor, GetPriority(), isAutonomous: false, CancellableByPlayer, null, null, PutInInvetoryFailureCallback);
						Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
					}
					else
					{
						InteractionInstance interactionInstance2 = PutBookDown.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
						Actor.InteractionQueue.PushAsContinuation(interactionInstance2, true);
					}
				}
			}

			private void PutInInvetoryFailureCallback(Sim s, float f)
			{
				InteractionInstance interactionInstance = PutBookDown.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
				Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
			}

			/// <summary>
			/// Accepts the target moving into the actor's inventory only if the book had no
			/// inventory when the interaction was created and the actor is in a relaxing posture.
			/// Every other inventory change is reported invalid.
			/// </summary>
			protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
			{
				if (mTargetInventoryWhenCreated == null && newInventory == Actor.Inventory && Actor.Posture.Satisfies(CommodityKind.Relaxing, Actor))
				{
					return true;
				}
				return false;
			}

			public override void Cleanup()
			{
				base.Cleanup();
			}
		}

		public class GetBookToMakeCheatSheet : Interaction<Sim, AcademicTextBook>
		{
			public sealed class Definition : InteractionDefinition<Sim, AcademicTextBook, GetBookToMakeCheatSheet>
			{
				protected override string GetInteractionName(Sim a, AcademicTextBook target, InteractionObjectPair interaction)
				{
					return LocalizeString("MakeCheatSheet", target.Data.Title);
				}

				/// <summary>
				/// Available only when the book is free and readable and, while requirements apply,
				/// the actor is in an academic career with a test coming up.
				/// </summary>
				protected override bool Test(Sim a, AcademicTextBook target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.InUse)
					{
						return false;
					}
					if (!target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback))
					{
						return false;
					}
					if (target.mRequireAcademics)
					{
						AcademicCareer academicCareer = a.OccupationAsAcademicCareer;
						if (academicCareer == null)
						{
							return false;
						}

						if (!academicCareer.IsTestComingUp())
						{
							return false;
						}
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				return DoGetTextBookAndRouteToDesk(runningFromInventory: false);
			}

			protected override bool RunFromInventory()
			{
				return DoGetTextBookAndRouteToDesk(runningFromInventory: true);
			}

			/// <summary>
			/// Nothing is added to the use list. The book is taken from the inventory, kept if
			/// already in the right hand, or picked up from the world.
			/// </summary>
			private bool DoGetTextBookAndRouteToDesk(bool runningFromInventory)
			{
				bool addToUseList = false;
				StandardEntry(addToUseList);
				bool pickedUp = false;
				if (runningFromInventory)
				{
					pickedUp = CarrySystem.PickUpFromSimInventory(Actor, Target);
				}
				else if (Actor.GetObjectInRightHand() == Target)
				{
					pickedUp = true;
				}
				else
				{
					pickedUp = CarrySystem.PickUp(Actor, Target);
				}
				if (!pickedUp)
				{
					StandardExit(addToUseList);
					return false;
				}
				// The book is placed on the nearest homework surface before MakeCheatSheet is
				// queued.
				bool succeeded = Target.PlaceTextBook(this, null);
				if (succeeded)
				{
					InteractionDefinition definition = new MakeCheatSheet.Definition();
					InteractionInstance interactionInstance = definition.CreateInstance(Target, Actor, GetPriority(), Autonomous, cancellableByPlayer: true);
					// A book with a parent was placed on a surface. MakeCheatSheet then needs the
					// actor seated in front of that surface with the chair scooted in.
					if (Target.Parent != null)
					{
						ChildUtils.SetPosturePrecondition(interactionInstance, CommodityKind.Sitting, new CommodityKind[]
						{
							CommodityKind.InFrontOfSurfaceForTarget,
							CommodityKind.ChairScootedIntoSurface
						});
					}
					succeeded = Actor.InteractionQueue.PushAsContinuation(interactionInstance, false);
				}
				// If placement or the push fails, the book goes back where it came from: the
				// inventory or a normal surface.
				if (!succeeded)
				{
					if (runningFromInventory)
					{
						CarrySystem.PutInSimInventory(Actor);
					}
					else
					{
						CarrySystem.PutDown(Actor, SurfaceType.Normal);
					}
				}
				StandardExit(addToUseList);
				return succeeded;
			}
		}

		public class MakeCheatSheet : Interaction<Sim, AcademicTextBook>, IGroupTalk
		{
			public class Definition : InteractionDefinition<Sim, AcademicTextBook, MakeCheatSheet>
			{
				protected override string GetInteractionName(Sim a, AcademicTextBook target, InteractionObjectPair interaction)
				{
					return LocalizeString("MakeCheatSheet", target.Data.Title);
				}

				/// <summary>
				/// Same checks as GetBookToMakeCheatSheet, repeated so the continuation is checked
				/// again when it runs.
				/// </summary>
				protected override bool Test(Sim a, AcademicTextBook target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.InUse)
					{
						return false;
					}
					if (!target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback))
					{
						return false;
					}
					if (target.mRequireAcademics)
					{
						AcademicCareer academicCareer = a.OccupationAsAcademicCareer;
						if (academicCareer == null)
						{
							return false;
						}

						if (!academicCareer.IsTestComingUp()) {
							return false;
						}
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Surface and containment slot the book sat in. The homework prop is parented there
			/// while notes are written.
			/// </summary>
			private ISurface mHomeworkSurface;

			private Slot mHomeworkSlot;

			/// <summary>
			/// Homework prop created invisible for each run and destroyed in Cleanup.
			/// </summary>
			private GameObject mHomeworkObject;

			/// <summary>
			/// Four timed phases: read, take notes, read, take notes. With the defaults a full run
			/// is 40 sim minutes.
			/// </summary>
			[Tunable]
			[TunableComment("Float: Number of Sim Minutes to read the text book in the first pass")]
			private static float kDurationToReadBookPassOne = 10f;

			[Tunable]
			[TunableComment("Float: Number of Sim Minutes to read the text book in the second pass")]
			private static float kDurationToReadBookPassTwo = 10f;

			[Tunable]
			[TunableComment("Float: Number of Sim Minutes to take notes and write cheats on paper in the first pass")]
			private static float kDurationToTakeNotesPassOne = 10f;

			[Tunable]
			[TunableComment("Float: Number of Sim Minutes to take notes and write cheats on paper in the second pass")]
			private static float kDurationToTakeNotesPassTwo = 10f;

			private Vector3 mPosition = Vector3.Invalid;

			protected override bool RunFromInventory()
			{
				return Run();
			}

			/// <summary>
			/// Refuses when the book sits on a surface but the actor is not seated. The prop is
			/// created before the surface check, so Cleanup must destroy it on every exit path.
			/// </summary>
			protected override bool Run()
			{
				if (Target.Parent != null && !(Actor.Posture is SittingPosture))
				{
					return false;
				}
				StandardEntry();
				mHomeworkObject = (GlobalFunctions.CreateObjectOutOfWorld("Homework", "Sims3.Gameplay.Core.Null", null) as GameObject);
				mHomeworkObject.SetOpacity(0, 1);
				EnterStateMachine("CheatSheetBook", "Enter", "x");
				SetActor("book", Target);
				SetActor("homework2", mHomeworkObject);
				SetActor("chair", InstanceActor.Posture.Container);
				SetActor("table", Target.Parent);
				mPosition = Target.Position;
				mHomeworkSurface = (Target.Parent as ISurface);
				// Without a surface parent there is no slot to place the prop, so the run ends
				// here.
				if (mHomeworkSurface == null)
				{
					StandardExit();
					return false;
				}
				SurfaceSlot surfaceSlotFromContainedObject = mHomeworkSurface.Surface.GetSurfaceSlotFromContainedObject(Target);
				mHomeworkSlot = surfaceSlotFromContainedObject.ContainmentSlot;
				// The slot is recorded before the book is unparented, since afterwards the book no
				// longer identifies it.
				Target.UnParent();
				Target.ResetBindPose();
				BeginCommodityUpdates();
				Actor.LookAtManager.DisableLookAts();
				Actor.RegisterGroupTalk();
				AnimateSim("ReadBook");
				bool flag = DoTimedLoop(kDurationToReadBookPassOne);
				// Each phase runs only if the previous timed loop returned true, so an
				// interruption skips the remaining phases.
				if (flag)
				{
					AnimateSim("ReadBookToCheatSheet");
					// The prop takes the book's old slot and becomes visible. Events 100 and 101
					// then re-seat it during the note-taking animation.
					mHomeworkObject.ParentToSlot(mHomeworkSurface, mHomeworkSlot);
					mHomeworkObject.SetOpacity(1, 1);
					mCurrentStateMachine.AddSynchronousOneShotScriptEventHandler(100u, EventCallbackParentToSurface);
					mCurrentStateMachine.AddSynchronousOneShotScriptEventHandler(101u, EventCallbackParentToSurface);
					AnimateSim("CheatSheet");
					flag = DoTimedLoop(kDurationToTakeNotesPassOne);
				}
				if (flag)
				{
					AnimateSim("CheatSheetToReadBook");
					Target.SetOpacity(1, 2);
					AnimateSim("ReadBook");
					flag = DoTimedLoop(kDurationToReadBookPassTwo);
				}
				if (flag)
				{
					AnimateSim("ReadBookToCheatSheet");
					mHomeworkObject.ParentToSlot(mHomeworkSurface, mHomeworkSlot);
					mHomeworkObject.SetOpacity(1, 1);
					mCurrentStateMachine.AddSynchronousOneShotScriptEventHandler(100u, EventCallbackParentToSurface);
					mCurrentStateMachine.AddSynchronousOneShotScriptEventHandler(101u, EventCallbackParentToSurface);
					AnimateSim("CheatSheet");
					flag = DoTimedLoop(kDurationToTakeNotesPassTwo);
				}
				Actor.LookAtManager.EnableLookAts();
				Actor.UnregisterGroupTalk();
				AnimateSim("Exit");
				// The cheat sheet buff is granted only when all four phases finish.
				if (flag)
				{
					Actor.BuffManager.AddElement(BuffNames.CheatSheet, Origin.FromTextBook);
				}
				EndCommodityUpdates(flag);
				StandardExit();
				return flag;
			}

			/// <summary>
			/// Destroys the prop, then tries to add the book to the actor's inventory and unparents
			/// it, whatever the outcome of the run.
			/// </summary>
			public override void Cleanup()
			{
				if (mHomeworkObject != null)
				{
					mHomeworkObject.Destroy();
					mHomeworkObject = null;
				}
				if (Actor.Inventory != null && !Actor.Inventory.Contains(Target))
				{
					Actor.Inventory.TryToAdd(Target);
					Target.UnParent();
				}
				base.Cleanup();
			}

			/// <summary>
			/// If the actor cannot reach the required posture, the book is sent to the inventory.
			/// </summary>
			public override void PostureTransitionFailed(bool transitionExitResult)
			{
				InteractionInstance interactionInstance = PutInInventory.Singleton.CreateInstance(Target, Actor, GetPriority(), isAutonomous: false, CancellableByPlayer);
				Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
			}

			/// <summary>
			/// Re-seats the prop in the recorded slot on each event. Event 100 sets geometry state
			/// "geoState_open" and event 101 sets "default".
			/// </summary>
			private void EventCallbackParentToSurface(StateMachineClient sender, IEvent evt)
			{
				mHomeworkObject.UnParent();
				mHomeworkObject.ResetBindPose();
				mHomeworkObject.ParentToSlot(mHomeworkSurface, mHomeworkSlot);
				if (evt.EventId == 100)
				{
					mHomeworkObject.SetGeometryState("geoState_open");
				}
				if (evt.EventId == 101)
				{
					mHomeworkObject.SetGeometryState("default");
				}
			}
		}

		/// <summary>
		/// Flips mRequireAcademics for this one book and shows a debug notification with the new
		/// state. It is offered through AddDebugInteractions, and its test always passes.
		/// </summary>
		private sealed class DEBUG_ToggleAcademicRequirements : ImmediateInteraction<Sim, AcademicTextBook>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, AcademicTextBook, DEBUG_ToggleAcademicRequirements>
			{
				protected override string GetInteractionName(Sim a, AcademicTextBook target, InteractionObjectPair interaction)
				{
					return "DEBUG Toggle Academic Restrictions";
				}

				protected override bool Test(Sim a, AcademicTextBook target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Target.mRequireAcademics = !Target.mRequireAcademics;
				string message = string.Empty;
				if (Target.mRequireAcademics)
				{
					message = "In order to use this Academic Textbook, you must now be in the Academic Career";
				}
				else
				{
					message = "You no longer must be in the Academic Career to use this Academic Textbook";
				}

				StyledNotification.Format format = new StyledNotification.Format(message, Target.ObjectId, StyledNotification.NotificationStyle.kDebugAlert);
				StyledNotification.Show(format);
				return true;
			}
		}
	}
}
