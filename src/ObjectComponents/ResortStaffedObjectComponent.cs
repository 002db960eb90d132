/*
 * Links a resort object to the resort worker service that staffs it, and adds the player
 * interactions for choosing staffed shifts, hiring an employee, and planning or assigning that
 * employee's uniform. At startup the owner is registered with the ResortWorker service whose type
 * matches mServiceType. If no such service exists yet, registration is deferred, and Dispose
 * unregisters the owner. While a sim does the job personally ("moonlighting"), a repeating alarm
 * adds elapsed hours into a per-shift map. That map feeds MoonlightAdjustedShifts and lowers
 * upkeep in AdjustUpkeepForMoonlightStaffing. Only the shift bitmask is written and read by
 * ExportContent and ImportContent.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using static Sims3.UI.SetHoursDialog;
using Sims3.Gameplay.CelebritySystem;
using Sims3.UI.Resort;
using Sims3.UI.ObjectPicker;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// UpdateVersion rebuilds this component's fields from an argument list, reading the service
	/// type from index 1 and the localization sub key from index 2.
	/// </summary>
	[Version(1)]
	public class ResortStaffedObjectComponent : StaticObjectComponent
	{
		// Fields
		const uint kStaffedObjectComponentkey = 253973671u;

		/// <summary>
		/// Default staffed shifts are morning and afternoon; ImportContent supplies the same pair
		/// as its read default.
		/// </summary>
		private Shifts mShifts = Shifts.Morning | Shifts.Afternoon;
		/// <summary>
		/// Used by GetService to choose which registered service staffs this object; the
		/// constructor and UpdateVersion overwrite it.
		/// </summary>
		private ServiceType mServiceType = ServiceType.Resortworker;
		/// <summary>
		/// Property key for the shift bitmask inside the child stream keyed by
		/// kStaffedObjectComponentkey.
		/// </summary>
		private const uint kShiftKey = 253973685u;

		// Moonlighting Data!
		private DateAndTime mLastMoonlightingUpdateTime = DateAndTime.Invalid;
		/// <summary>
		/// Moonlighted hours per shift. It stays null until the first BeginMoonlightingUse, and
		/// while it is null every moonlighted percent reads as zero.
		/// </summary>
		private Dictionary<Shifts, float> mShiftToMoonlightHoursMap = null;
		/// <summary>
		/// Repeating alarm that calls MoonlightingUpdate; it holds kInvalidHandle when no
		/// moonlighting is in progress.
		/// </summary>
		private AlarmHandle mMoonlightUpdateAlarmHandle = AlarmHandle.kInvalidHandle;
		/// <summary>
		/// The sim currently doing this object's job in person; DoItYourselfBase.Cleanup reads it
		/// to decide when moonlighting ends.
		/// </summary>
		private Sim mMoonlightingSim = null;

		/// <summary>
		/// Suffix appended to localization keys, so each kind of staffed object gets its own
		/// interaction names.
		/// </summary>
		private string mLocSubKey = "";

		public override Type BaseType
		{
			get
			{
				return typeof(ResortStaffedObjectComponent);
			}
		}
		/// <summary>
		/// A main front desk on a lot that is not controllable, outside world-edit mode, reports
		/// all three shifts whatever mShifts holds. The setter writes mShifts directly.
		/// </summary>
		public Shifts Shifts
		{get
		{
			IResortFrontDesk resortFrontDesk = Owner as IResortFrontDesk;
			if (resortFrontDesk != null && resortFrontDesk.IsMainDesk && (!Owner.LotCurrent.IsControllable && !World.IsEditInGameFromWBMode()))
			{
				return Shifts.Morning | Shifts.Afternoon | Shifts.NightShift;
			}
			return mShifts;
		}
		set
		{
			mShifts = value;
		}}
		/// <summary>
		/// Starts from mShifts, not the Shifts property, and adds any shift whose moonlighted
		/// fraction reaches the threshold. For example, with mShifts = Morning and a NightShift
		/// fraction at or above the threshold, the result is Morning | NightShift.
		/// </summary>
		public Shifts MoonlightAdjustedShifts
		{
			get
			{
				Shifts result = mShifts;
				if (mShiftToMoonlightHoursMap != null)
				{
					if (GetShiftMoonlightedPercent(Shifts.Morning) >= ResortManager.kMoonlightStaffingThreshold)
					{
						result |= Shifts.Morning;
					}
					if (GetShiftMoonlightedPercent(Shifts.Afternoon) >= ResortManager.kMoonlightStaffingThreshold)
					{
						result |= Shifts.Afternoon;
					}
					if (GetShiftMoonlightedPercent(Shifts.NightShift) >= ResortManager.kMoonlightStaffingThreshold)
					{
						result |= Shifts.NightShift;
					}
				}
				return result;
			}
		}
		public ServiceType ServiceType
		{
			get
			{
				return mServiceType;
			}
		}
		/// <summary>
		/// Looked up from the service on every read; nothing is cached in the component.
		/// </summary>
		public SimDescription AssignedSimDescription
		{
			get
			{
				return GetService().GetAssignedWorker(Owner);
			}
		}
		/// <summary>
		/// Forwarded from the owner object, which is cast to IResortStaffedObject.
		/// </summary>
		public float EmployeeCost
		{
			get
			{
				IResortStaffedObject owner = Owner as IResortStaffedObject;
				return owner.EmployeeCost;
			}
		}
		public Sim MoonlightingSim
		{
			get
			{
				return mMoonlightingSim;
			}
		}
		public string LocSubKey
		{
			get
			{
				return mLocSubKey;
			}
		}

		public ResortStaffedObjectComponent()
		{
		}
		/// <summary>
		/// Sets the service type used to find the staffing service and the localization sub key for
		/// interaction names.
		/// </summary>
		public ResortStaffedObjectComponent(GameObject o, ServiceType serviceType, string locSubKey)
			: base(o)
		{
			mServiceType = serviceType;
			mLocSubKey = locSubKey;
		}

		/// <summary>
		/// Registration needs the matching service to exist. When Register finds none, the
		/// component is queued on ResortWorker so it can be registered later.
		/// </summary>
		public override void OnStartup()
		{
			Owner.AddInteraction(SetHours.Singleton);
			Owner.AddInteraction(HireNewEmployee.Singleton);
			Owner.AddInteraction(PlanResortUniform.Singleton);
			Owner.AddInteraction(AssignResortUniform.Singleton);

			if(!Register())
			{
				ResortWorker.AddDelayedRegisterComponent(this);
			}
			base.OnStartup();
		}

		/// <summary>
		/// Build/buy mode only gets the set-hours and hire interactions, not the uniform ones.
		/// </summary>
		public override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			buildBuyInteractions.Add(SetHours.Singleton);
			buildBuyInteractions.Add(HireNewEmployee.Singleton);
			base.AddBuildBuyInteractions(buildBuyInteractions);
		}

		/// <summary>
		/// Restores the service type and sub key from positions 1 and 2 of args and always reports
		/// success.
		/// </summary>
		public override bool UpdateVersion(int currentVersion, List<object> args)
		{
			mServiceType = (ServiceType)args[1];
			mLocSubKey = (string)args[2];
			return true;
		}

		/// <summary>
		/// Unregisters the owner only if the matching service can still be found.
		/// </summary>
		public override void Dispose()
		{
			ResortWorker service = GetService();
			if (service != null)
			{
				service.UnregisterObject(Owner);
			}
			base.Dispose();
		}

		#region SetHours

		/// <summary>
		/// Opens the shift window and stores the chosen shifts on the target's component.
		/// </summary>
		private sealed class SetHours : ImmediateInteraction<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, SetHours>, IResortManagementStaffingInteraction
			{
				public Definition() { }

				/// <summary>
				/// Offered only on controllable lots.
				/// </summary>
				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.LotCurrent.IsControllable;
				}
				
				/// <summary>
				/// The name is looked up under this interaction's key using the component's sub
				/// key, with a generic name as the fallback.
				/// </summary>
				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					ResortStaffedObjectComponent resortStaffedObjectComponent = target.ResortStaffedObjectComponent;
					if (resortStaffedObjectComponent != null)
					{
						return LocalizeString(resortStaffedObjectComponent.LocSubKey, new Object[0]);
					}
					return LocalizeString("InteractionName", new Object[0]);
				}
			}

			private const string sLocalizationKey = "Gameplay/ObjectComponents/ResortStaffedObjectComponent/SetHours";

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ObjectComponents/ResortStaffedObjectComponent/SetHours:" + name, parameters);
			}

			/// <summary>
			/// Fills ShiftTimeAndCost from ResortWorker's shift start times and the owner's
			/// ShiftCost array (index 0 day, 1 night, 2 graveyard). It then stores whatever bitmask
			/// the window returns straight into mShifts.
			/// </summary>
			protected override bool Run()
			{
				ResortStaffedObjectComponent component = Target.ResortStaffedObjectComponent;
				if (component != null)
				{
					ShiftTimeAndCost params1;
					params1.dayShiftStart = ResortWorker.kDayShiftStart;
					params1.nightShiftStart = ResortWorker.kNightShiftStart;
					params1.graveyardShiftStart = ResortWorker.kGraveyardShiftStart;
					IResortStaffedObject staffedObject = Target as IResortStaffedObject;
					params1.dayShiftCost = staffedObject.ShiftCost[0];
					params1.nightShiftCost = staffedObject.ShiftCost[1];
					params1.graeyardShiftCost = staffedObject.ShiftCost[2];
					// Start times are also turned into clock text for the window's labels.
					params1.dayShiftStartText = SimClockUtils.GetText((float)ResortWorker.kDayShiftStart);
					params1.nightShiftStartText = SimClockUtils.GetText((float)ResortWorker.kNightShiftStart);
					params1.graveyardShiftStartText = SimClockUtils.GetText((float)ResortWorker.kGraveyardShiftStart);
					component.mShifts = ShiftsWindow.Show(component.mShifts, params1);
				}
				return true;
			}
		}
		#endregion

		#region HireNewEmployee
		/// <summary>
		/// Lets the player pick a hireable sim and make it the worker for this object.
		/// </summary>
		public class HireNewEmployee : ImmediateInteraction<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, HireNewEmployee>, IResortManagementStaffingInteraction, IResortManagementInteraction
			{
				public Definition() { }

				/// <summary>
				/// Requires a controllable lot, a component, and a service found for its type, so
				/// the picker and Run can call GetService.
				/// </summary>
				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// do not allow any resort object interactions when we are in the resort controlling flow.
					if (!target.LotCurrent.IsControllable)
					{
						return false;
					}
					ResortStaffedObjectComponent resortStaffedObjectComponent = target.ResortStaffedObjectComponent;
					if (resortStaffedObjectComponent == null || resortStaffedObjectComponent.GetService() == null)
					{
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					ResortStaffedObjectComponent resortStaffedObjectComponent = target.ResortStaffedObjectComponent;
					if (resortStaffedObjectComponent != null)
					{
						return LocalizeString(resortStaffedObjectComponent.LocSubKey, new Object[0]);
					}
					return LocalizeString("InteractionName", new Object[0]);
				}

				/// <summary>
				/// Only one row can be selected. The service is asked for hireable descriptions
				/// with a count of 3, matching kNumberToShow.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{ 
					NumSelectableRows = 1;
					ResortStaffedObjectComponent resortStaffedObjectComponent = parameters.Target.ResortStaffedObjectComponent;
					PopulateSimPicker(ref parameters, out listObjs, out headers, resortStaffedObjectComponent.GetService().GetHireableSimDescriptions(3), false);
				}
			}

			private const string sLocalizationKey = "Gameplay/ObjectComponents/ResortStaffedObjectComponent/HireNewEmployee";
			public const int kNumberToShow = 3;

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ObjectComponents/ResortStaffedObjectComponent/HireNewEmployee:" + name, parameters);
			}

			/// <summary>
			/// The picked object is cast with as, so a selection that is not a SimDescription
			/// reaches SetWorker as null.
			/// </summary>
			protected override bool Run()
			{
				ResortStaffedObjectComponent resortStaffedObjectComponent = Target.ResortStaffedObjectComponent;
				if (resortStaffedObjectComponent != null)
				{
					resortStaffedObjectComponent.GetService().SetWorker(Target, GetSelectedObject() as SimDescription);
				}
				return true;
			}
		}
		#endregion

		#region PlanresortUniform
		/// <summary>
		/// Opens CAS on the worker's resort outfit so the player can design a custom uniform.
		/// </summary>
		private sealed class PlanResortUniform : ImmediateInteraction<Sim, IGameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, PlanResortUniform>, IResortManagementStaffingInteraction
			{
				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					ResortStaffedObjectComponent resortStaffedObjectComponent = target.ResortStaffedObjectComponent;
					if (resortStaffedObjectComponent != null)
					{
						return LocalizeString(resortStaffedObjectComponent.LocSubKey, new Object[0]);
					}
					return LocalizeString("InteractionName", new Object[0]);
				}

				/// <summary>
				/// Resolves the worker by trying the assigned description first, then the sim
				/// currently working the object. With neither, the menu item is greyed out with a
				/// NoEditableSim tooltip. With a live sim, the sim must pass the clothes-change
				/// test and must not be transformed, embarrassed with clothes hidden, or singed. It
				/// must also be a resort worker in a service situation on a lot the active
				/// household owns as a venue, and it must be using regular outfits. A description
				/// without an instantiated sim passes.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// do not allow any resort object interactions when we are in the resort controlling flow.
					if (!target.LotCurrent.IsControllable)
					{
						return false;
					}
					ResortStaffedObjectComponent resortStaffedObjectComponent = target.ResortStaffedObjectComponent;
					if (target.ResortStaffedObjectComponent == null)
					{
						return false;
					}
					ResortWorker resortWorker = resortStaffedObjectComponent.GetService();
					SimDescription assignedWorker = resortWorker.GetAssignedWorker(target);
					Sim sim = null;
					if (assignedWorker == null)
					{
						sim = resortWorker.GetWorker(target);
						if (sim != null)
						{
							assignedWorker = sim.SimDescription;
						}
					}
					else
					{
						sim = assignedWorker.CreatedSim;
					}
					if (assignedWorker == null)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("NoEditableSim", new Object[0]));
						return false;
					}
					if (sim != null)
					{
						if (!Sim.ChangeClothes.Test(sim, ref greyedOutTooltipCallback))
						{
							return false;
						}
						if (sim.BuffManager != null && sim.BuffManager.HasTransformBuff())
						{
							greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(sim.IsFemale, "Gameplay/Buffs/BuffTransformation:CantChangeClothesTooltip", new Object[] { sim }));
							return false;
						}
						if (sim.BuffManager.HasElement(BuffNames.EmbarrassedClothesHidden) || sim.CurrentOutfitCategory == OutfitCategories.Singed)
						{
							return false;
						}
						if (!ResortManager.IsResortWorker(sim))
						{
							return false;
						}
						ServiceSituation situation = sim.GetSituationOfType<ServiceSituation>();
						if (situation == null || Household.ActiveHousehold.RealEstateManager.FindVenueProperty(situation.Lot) == null)
						{
							return false;
						}
						return sim.SimDescription.IsUsingRegularOutfits;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();
			private const string sLocalizationKey = "Gameplay/Actors/Sim/PlanResortUniform";
			/// <summary>
			/// Set only when Run gets the state-change semaphore, so Cleanup releases only a
			/// semaphore that was actually taken.
			/// </summary>
			private bool mTookSemaphore;
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Actors/Sim/PlanResortUniform:" + name, parameters);
			}

			public override void Cleanup()
			{
				if (mTookSemaphore)
				{
					GameStates.ReleaseInteractionStateChangeSemaphore();
				}
				base.Cleanup();
			}

			/// <summary>
			/// Refuses during the intro tutorial (unless it is being exited), during a substate
			/// switch, or while a save runs. It resolves the worker the same way Test does and
			/// throws if none is found.
			/// </summary>
			protected override bool Run()
			{
				if (IntroTutorial.IsRunning && !IntroTutorial.AreYouExitingTutorial())
				{
					return false;
				}
				if (GameStates.IsCurrentlySwitchingSubStates)
				{
					return false;
				}
				ResortStaffedObjectComponent resortStaffedObjectComponent = Target.ResortStaffedObjectComponent;
				if (Target.ResortStaffedObjectComponent == null)
				{
					return false;
				}
				ResortWorker resortWorker = resortStaffedObjectComponent.GetService();
				SimDescription simDescription = resortWorker.GetAssignedWorker(Target);
				if (simDescription == null)
				{
					Sim worker = resortWorker.GetWorker(Target);
					if (worker != null)
					{
						simDescription = worker.SimDescription;
					}
				}
				if (simDescription == null)
				{
					throw new Exception("EditSimInCAS:  sim doesn't have a description!");
				}
				if (Responder.Instance.OptionsModel.SaveGameInProgress)
				{
					return false;
				}
				// CAS cannot be entered without this semaphore; returning false here leaves
				// mTookSemaphore false, so Cleanup releases nothing.
				mTookSemaphore = GameStates.WaitForInteractionStateChangeSemaphore();
				if (!mTookSemaphore)
				{
					return false;
				}
				// Loads resort outfit 0 into CAS on a temporary description with uniform editing
				// on. Clearing the change reporter makes CasCancelled describe only this session.
				ResortExpenseDialog.SwitchToCAS();
				CASLogic singleton = CASLogic.GetSingleton();
				singleton.LoadSim(simDescription, OutfitCategories.Resort, 0);
				singleton.UseTempSimDesc = true;
				singleton.IsEditingUniform = true;
				CASChangeReporter.Instance.ClearChanges();
				try
				{
					GameStates.TransitionToCASStylistMode();
					// Yields with Sleep(0) until no in-world substate is pending.
					while ((GameStates.NextInWorldStateId != InWorldState.SubState.None))
					{
						Simulator.Sleep(0);
					}
					// Unless CAS was cancelled, the new uniform is recorded. A ResortWorker marks
					// the description id as using a custom uniform, while a ResortMaintenance
					// service stores the resort outfit for this lot.
					if (!CASChangeReporter.Instance.CasCancelled)
					{
						ResortWorker service = simDescription.Service as ResortWorker;
						if (service != null)
						{
							service.SetIsUsingCustomUniform(simDescription.SimDescriptionId);
						}
						else
						{
							ResortMaintenance resortMaintenance = simDescription.Service as ResortMaintenance;
							if (resortMaintenance != null)
							{
								resortMaintenance.SetWorkerOutfit(simDescription, Target.LotCurrent.LotId, simDescription.GetOutfit(OutfitCategories.Resort, 0));
							}
						}
					}
					CASChangeReporter.Instance.ClearChanges();
				}
				finally
				{
					// Runs even if the CAS transition throws, so both dialogs return from CAS and
					// the uniform-editing flag is cleared.
					RealEstateDialog.SwitchFromCAS();
					ResortExpenseDialog.SwitchFromCAS();
					singleton.IsEditingUniform = false;
				}
				return true;
			}
		}
		#endregion

		#region AssignResortUniform
		/// <summary>
		/// Offers one submenu entry per uniform style and assigns the picked style to the object's
		/// worker.
		/// </summary>
		private sealed class AssignResortUniform : ImmediateInteraction<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, AssignResortUniform>, IResortManagementStaffingInteraction
			{
				/// <summary>
				/// Minus one in the registered template. AddInteractions makes one definition per
				/// index from -1 to kOutfitStyleNames.Length - 1, so four style names give five
				/// entries.
				/// </summary>
				public int ChosenIndex = -1;
				private string mLocSubKey = "";

				public Definition()
				{ }
				public Definition(int index, string locSubKey)
				{
					ChosenIndex = index;
					mLocSubKey = locSubKey;
				}

				/// <summary>
				/// Groups all the style entries under one submenu whose label key ends with the
				/// object's sub key.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[] { LocalizeString("AssignResortUniform" + mLocSubKey, new Object[0]) };
				}

				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return ResortWorker.GetLocalizedOutfitStyleName(ChosenIndex);
				}

				/// <summary>
				/// Copies the target's sub key into every generated definition, because GetPath
				/// runs on the definition and has no target.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
				{
					String locSubKey = "";
					ResortStaffedObjectComponent resortStaffedObjectComponent = target.ResortStaffedObjectComponent;
					if (resortStaffedObjectComponent != null)
					{
						locSubKey = resortStaffedObjectComponent.LocSubKey;
					}
					int num = ResortWorker.kOutfitStyleNames.Length;
					for (int i = -1; i < num; i++)
					{
						results.Add(new InteractionObjectPair(new AssignResortUniform.Definition(i, locSubKey), iop.Target));
					}
				}

				/// <summary>
				/// Same worker checks as PlanResortUniform.Definition.Test, with autonomous use
				/// refused first. The greyed-out tooltip reuses PlanResortUniform's NoEditableSim
				/// string.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous)
					{
						return false;
					}
					// do not allow any resort object interactions when we are in the resort controlling flow.
					if (!target.LotCurrent.IsControllable)
					{
						return false;
					}
					ResortStaffedObjectComponent resortStaffedObjectComponent = target.ResortStaffedObjectComponent;
					if (target.ResortStaffedObjectComponent == null)
					{
						return false;
					}
					ResortWorker resortWorker = resortStaffedObjectComponent.GetService();
					SimDescription simDescription = resortWorker.GetAssignedWorker(target);
					Sim sim = null;
					if (simDescription == null)
					{
						sim = resortWorker.GetWorker(target);
						if (sim != null)
						{
							simDescription = sim.SimDescription;
						}
					}
					else
					{
						sim = simDescription.CreatedSim;
					}
					if (simDescription == null)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim/PlanResortUniform:NoEditableSim", new Object[0]));
						return false;
					}
					if (sim != null)
					{
						if (!Sim.ChangeClothes.Test(sim, ref greyedOutTooltipCallback))
						{
							return false;
						}
						if (sim.BuffManager != null && sim.BuffManager.HasTransformBuff())
						{
							greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(sim.IsFemale, "Gameplay/Buffs/BuffTransformation:CantChangeClothesTooltip", new Object[] { sim }));
							return false;
						}
						if (sim.BuffManager.HasElement(BuffNames.EmbarrassedClothesHidden) || sim.CurrentOutfitCategory == OutfitCategories.Singed)
						{
							return false;
						}
						if (!ResortManager.IsResortWorker(sim))
						{
							return false;
						}
						ServiceSituation situation = sim.GetSituationOfType<ServiceSituation>();
						if (situation == null || Household.ActiveHousehold.RealEstateManager.FindVenueProperty(situation.Lot) == null)
						{
							return false;
						}
						return sim.SimDescription.IsUsingRegularOutfits;
					}
					return true;
				}
			}

			private const string sLocalizationKey = "Gameplay/ResortOutfits";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ResortOutfits:" + name, parameters);
			}

			/// <summary>
			/// Stores the chosen index with the service. Only when the worker is not in a custom
			/// uniform and has a live sim does it queue a change into that uniform as the sim's
			/// next interaction. Otherwise the stored index waits until the sim next changes.
			/// </summary>
			protected override bool Run()
			{
				ResortStaffedObjectComponent resortStaffedObjectComponent = Target.ResortStaffedObjectComponent;
				if (Target.ResortStaffedObjectComponent == null)
				{
					return false;
				}
				ResortWorker resortWorker = resortStaffedObjectComponent.GetService();
				SimDescription simDescription = resortWorker.GetAssignedWorker(Target);
				if (simDescription == null)
				{
					Sim worker = resortWorker.GetWorker(Target);
					if (worker != null)
					{
						simDescription = worker.SimDescription;
					}
				}
				if (simDescription == null)
				{
					return false;
				}
				AssignResortUniform.Definition definition = InteractionDefinition as AssignResortUniform.Definition;
				resortWorker.SetAssignedWorkerUniformIndex(simDescription.SimDescriptionId, definition.ChosenIndex, false);
				if (!IsWearingCustomUniform(simDescription, resortWorker))
				{
					Sim createdSim = simDescription.CreatedSim;
					if (createdSim != null)
					{
						Sim.ChangeIntoAssignedResortWorkerUniform changeIntoAssignedResortWorkerUniform = Sim.ChangeIntoAssignedResortWorkerUniform.Singleton.CreateInstance(createdSim, createdSim, GetPriority(), Autonomous, true) as Sim.ChangeIntoAssignedResortWorkerUniform;
						if (changeIntoAssignedResortWorkerUniform != null)
						{
							changeIntoAssignedResortWorkerUniform.ChosenIndex = definition.ChosenIndex;
							// The queued change keeps any custom uniform record rather than
							// clearing it.
							changeIntoAssignedResortWorkerUniform.ClearCustomUniform = false;
							createdSim.InteractionQueue.AddNext(changeIntoAssignedResortWorkerUniform);
						}
					}
				}
				return true;
			}

			/// <summary>
			/// Asks the service in its own way: ResortWorker by description id, ResortMaintenance
			/// by description and this lot. Any other service counts as not custom.
			/// </summary>
			private bool IsWearingCustomUniform(SimDescription sd, Service service)
			{
				ResortWorker resortWorker = service as ResortWorker;
				if (resortWorker != null)
				{
					return resortWorker.IsUsingCustomUniform(sd.SimDescriptionId);
				}
				ResortMaintenance resortMaintenance = service as ResortMaintenance;
				return resortMaintenance != null && resortMaintenance.IsUsingCustomUniform(sd, Target.LotCurrent.LotId);
			}
		}
		#endregion

		#region Do It Yourself!

		/// <summary>
		/// Base for interactions in which the actor does the object's job personally; it handles
		/// removing the staff worker and ending moonlighting.
		/// </summary>
		public abstract class DoItYourselfBase<TTarget> : Interaction<Sim, TTarget>
			where TTarget : GameObject
		{
			/// <summary>
			/// Cancels the current worker's interactions and sends it to the leaving state. It then
			/// polls with Sleep(10) until the worker stops using the target, and returns false if
			/// the actor gets an exit reason meanwhile. With no worker it returns true at once, and
			/// it returns false only when the component is missing.
			/// </summary>
			protected bool ClearWorkingSimAndWait()
			{
				ResortWorker resortWorker = null;
				ResortStaffedObjectComponent resortStaffedObjectComponent = Target.ResortStaffedObjectComponent;
				if (resortStaffedObjectComponent == null)
				{
					return false;
				}

				Sim worker = null;
				if ((resortWorker = resortStaffedObjectComponent.GetService()) != null)
				{
					if ((worker = resortWorker.GetWorker(Target)) != null)
					{
						worker.InteractionQueue.CancelAllInteractions();
						ServiceSituation.SetToLeavingState(worker);
					}
				}

				while (worker != null && Target.ActorsUsingMe.Contains(worker))
				{
					Simulator.Sleep(10);
					if (Actor.HasExitReason())
					{
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Ends moonlighting once the moonlighting sim has no posture or is posed in something
			/// other than the target. A sim still posed in the target keeps moonlighting.
			/// </summary>
			public override void Cleanup()
			{
				ResortStaffedObjectComponent resortStaffedObjectComponent = Target.ResortStaffedObjectComponent;
				if (resortStaffedObjectComponent != null) 
				{
					Sim moonlightingSim = resortStaffedObjectComponent.MoonlightingSim;
					if (moonlightingSim != null && (moonlightingSim.Posture == null || moonlightingSim.Posture.Container != Target))
					{
						resortStaffedObjectComponent.EndMoonlightingUse();
					}
				}

				base.Cleanup();
			}
		}
		#endregion

		/// <summary>
		/// Returns false when no matching service exists, which OnStartup uses to defer
		/// registration.
		/// </summary>
		public bool Register()
		{
			ResortWorker resortWorker = GetService();
			if (resortWorker != null)
			{
				resortWorker.RegisterObject(Owner);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first service whose type matches, cast with as. A match that is not a
		/// ResortWorker gives null without the search going on.
		/// </summary>
		public ResortWorker GetService()
		{
			foreach (Service service in Services.Services.AllServices)
			{
				if (service.ServiceType == mServiceType)
				{
					return service as ResortWorker;
				}
			}
			return null;
		}

		#region Moonlighting
		/// This starts the Moonlighting!
		/// We set up an alarm to keep track of how much moonlighting time has passed
		/// since the last update. Moonlighting is stopped in EndMoonlightingUse().
		public void BeginMoonlightingUse(Sim actor)
		{
			// Created and zeroed lazily so that the += in MoonlightingUpdate finds all three shift
			// keys.
			if (mShiftToMoonlightHoursMap == null)
			{
				mShiftToMoonlightHoursMap = new Dictionary<Shifts,float>();
				ResetMoonlightingData();
			}

			// Hours are counted from now, and the alarm first fires 15 game minutes from now, then
			// every 15 minutes; it is persisted with the save.
			mLastMoonlightingUpdateTime = SimClock.CurrentTime();
			mMoonlightUpdateAlarmHandle = this.Owner.AddAlarmRepeating(15f, TimeUnit.Minutes, MoonlightingUpdate, 15f, TimeUnit.Minutes, "Moonlighting Update Alarm", AlarmType.AlwaysPersisted);
			
			mMoonlightingSim = actor;
		}

		/// When an employee is done moonlighting, we stop moonlighting and store
		/// the amount of time they were moonlighting.
		public void EndMoonlightingUse()
		{
			// A final update credits the time since the last alarm before the timestamp is
			// invalidated and the alarm removed.
			MoonlightingUpdate();
			mLastMoonlightingUpdateTime = DateAndTime.Invalid;
			Owner.RemoveAlarm(mMoonlightUpdateAlarmHandle);
			mMoonlightUpdateAlarmHandle = AlarmHandle.kInvalidHandle;
			mMoonlightingSim = null;
		}

		/// This is called every time the alarm goes off. It figures out how much time the employee
		/// has spent since the last update, updates the moonlighting dictionary and then sets the
		/// new elapsed time as the current time.
		public void MoonlightingUpdate()
		{
			// An invalid timestamp means no moonlighting is running, so calls after
			// EndMoonlightingUse do nothing.
			if (mLastMoonlightingUpdateTime == DateAndTime.Invalid)
			{
				return;
			}

			DateAndTime currentTime = SimClock.CurrentTime();
			Shifts shift = ResortWorker.GetShiftForTime(mLastMoonlightingUpdateTime);
			Shifts shift2 = ResortWorker.GetShiftForTime(currentTime);

			// Elapsed hours go to the shift containing the previous update time. For example, an
			// update at 9:00 and one at 9:15 add 0.25 hours to the shift that holds 9:00.
			float timeElapsed = SimClock.ElapsedTime(TimeUnit.Hours, mLastMoonlightingUpdateTime, currentTime);
			mShiftToMoonlightHoursMap[shift] += timeElapsed;

			mLastMoonlightingUpdateTime = currentTime;
		}

		/// Resets the moonlighting times of each shift.
		public void ResetMoonlightingData()
		{
			// Does nothing before the map exists; otherwise zeroes the three shifts.
			if (mShiftToMoonlightHoursMap != null)
			{
				mShiftToMoonlightHoursMap[Shifts.Morning] = 0f;
				mShiftToMoonlightHoursMap[Shifts.Afternoon] = 0f;
				mShiftToMoonlightHoursMap[Shifts.NightShift] = 0f;
			}
		}

		/// Returns the fraction of the given shift that was spent moonlighting.
		public float GetShiftMoonlightedPercent(Shifts shift)
		{
			if (mShiftToMoonlightHoursMap == null)
			{
				return 0;
			}

			// Moonlighted hours divided by the shift's length; for example, 3 hours in a 6-hour
			// shift gives 0.5.
			float hoursForShift = ResortWorker.GetShiftDurationInHours(shift);
			return mShiftToMoonlightHoursMap[shift] / hoursForShift;
		}

		/// Lowers the upkeep cost of staffed shifts by the share of
		/// each shift that was spent moonlighting.
		public void AdjustUpkeepForMoonlightStaffing(float[] shiftCosts, ref float cost)
		{
			// Only shifts set in mShifts are reduced. Each cost is cut by its moonlighted
			// fraction: a morning cost of 100 with a fraction of 0.25 lowers cost by 25. The cost
			// array is indexed 0 morning, 1 afternoon, 2 night.
			int shifts = (int)mShifts;
			if ((shifts & (int)Shifts.Morning) != 0)
			{
				cost -= shiftCosts[0] * GetShiftMoonlightedPercent(Shifts.Morning);
			}
			if ((shifts & (int)Shifts.Afternoon) != 0)
			{
				cost -= shiftCosts[1] * GetShiftMoonlightedPercent(Shifts.Afternoon);
			}
			if ((shifts & (int)Shifts.NightShift) != 0)
			{
				cost -= shiftCosts[2] * GetShiftMoonlightedPercent(Shifts.NightShift);
			}
		}
		#endregion

		/// <summary>
		/// Only the shift bitmask goes into a child stream keyed by kStaffedObjectComponentkey;
		/// service type and sub key are not written.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			IPropertyStreamWriter resourceKeyOutputStream = writer.CreateChild(kStaffedObjectComponentkey);
			resourceKeyOutputStream.WriteUint32(kShiftKey, (uint)mShifts);
			writer.CommitChild();
			return true;
		}

		/// <summary>
		/// A missing child stream leaves mShifts unchanged. mShifts is assigned only when
		/// ReadUint32 returns true, with morning and afternoon given as the read's default, and the
		/// method reports success either way.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			IPropertyStreamReader resourceKeyInputStream = reader.GetChild(kStaffedObjectComponentkey);
			uint shifts;
			if (resourceKeyInputStream != null && resourceKeyInputStream.ReadUint32(kShiftKey, out shifts, (uint)Shifts.Morning | (uint)Shifts.Afternoon))
			{
				mShifts = (Shifts)shifts;
			}
			return true;
		}
	}
}
