/*
 * Runs a step-by-step introductory tutorial for one sim and moves through TutorialStates, where
 * each state is one bit, in bit order. ParseTutorialData loads step settings from the "Tutorial"
 * XML data and must run before StartGameplayTutorial. Starting hides the rest of the household,
 * pauses the game and triggers the first step not yet complete; TutorialStep shows that step's
 * bubble. Player input arrives through ContinueClicked, StateComplete, CameraTestTask, CouchMoved
 * and the mouse-over and dream callbacks, and each leads to InternalStateComplete, which marks the
 * step done and shifts to the next unfinished bit. Exiting restores the family, clears the static
 * state and sets an alarm that later starts a random stadium game, theatre show or store sale.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Tutorial
{
	/***************************************

			        READ ME!!!!!
			        
	Tutorial Data file contains:
	 * stringtables
	 * Lesson Definitions
	 * 
	 * New steps should be added to the
	 * TutorialStates enum and the xml
	 * 
	 * Data file is managed manually
	 
	****************************************/
	public static class IntroTutorial
	{
		#region Initialization functions
		/// <summary>
		/// Rebuilds the step table from scratch, then passes the same parsed data to Tutorialette
		/// so lessons come from the same resource.
		/// </summary>
		public static void ParseTutorialData()
		{
			sStepInfo = new Dictionary<TutorialStates, TutorialStep>();
			XmlDbData data = XmlDbData.ReadData("Tutorial");
			ParseSteps(data);
			Tutorialette.ParseLessons(data);
		}

		/// <summary>
		/// Adds one TutorialStep for each row whose StateName parses and whose IsStepUsed is true.
		/// Rows with IsStepUsed false are ORed into sStatesUnused so that the start and advance
		/// loops pass over them. Rows whose StateName does not parse are ignored, and a repeated
		/// StateName makes Dictionary.Add throw.
		/// </summary>
		public static void ParseSteps(XmlDbData data)
		{
			XmlDbTable table = null;
			data.Tables.TryGetValue("Tutorial", out table);

			TutorialStates state;
			TutorialBubbleDialog.Image imageToUse;
			TutorialControlMask.Groups maskId;

			foreach (XmlDbRow row in table.Rows)
			{
				if (row.TryGetEnum<TutorialStates>("StateName", out state, TutorialStates.None))
				{
					if (row.GetBool("IsStepUsed"))
					{
						// A missing or unparsable ImageToUse falls back to None, and a missing or
						// unparsable MaskId falls back to TutorialBubble.
						row.TryGetEnum("ImageToUse", out imageToUse, TutorialBubbleDialog.Image.None);
						row.TryGetEnum("MaskId", out maskId, TutorialControlMask.Groups.TutorialBubble);
						sStepInfo.Add(
							state,
							new TutorialStep(
								(uint)ParserFunctions.ParseHex(row["ControlId"]),
								row.GetBool("LockStep"),
								imageToUse,
								row.GetBool("ShowTail"),
								maskId,
								row.GetFloat("ArrowDelay")));
					}
					else
					{
						// Because each state is a single bit, unused states collect in one value
						// through OR.
						sStatesUnused |= state;
					}
				}
			}
		}
		#endregion
		#region Constants
		/// <summary>
		/// Used as the delay, in seconds, of the task that SimViewClicked queues before it
		/// completes the SimViewClicked step.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  1 - ???  Description:  Seconds to Wait before next step is enabled after clicking simview button.")]
		private static float kTimeTillZoomSatisfy = 5f;
		/// <summary>
		/// Added to the tutorial sim's funds when ConditionalTimer triggers, and also shown as
		/// floating "+" money text.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  1 - ???  Description:  Money given to the tutorial sim for the couch.")]
		private static int kMoneyForCouch = 500;
		[Tunable]
		[TunableComment("Range:  1 - ???  Description:  Second you must hover for a mouse over success.")]
		public static float kMouseOverTime = 2;
		/// <summary>
		/// Passed to AddOneOffDream for both tutorial dreams.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  1 - ???  Description:  Fulfillment points given for each tutorial dream completed.")]
		private static float kFullfilmentPointsPerDream = 150f;
		[Tunable]
		[TunableComment("Range:  1 - ???  Description:  Sim minutes of cool down before showing the same Lesson TNS.")]
		public static float kCoolDownSimMinutes = 30;
		[Tunable]
		[TunableComment("Range:  1 - ???  Description:  Sim minutes of cool down before showing any Lesson TNS.")]
		public static float kGlobalCoolDownSimMinutes = 15;
		/// <summary>
		/// Sim minutes passed to the alarm set by SetSpecialEventsAlarm.
		/// </summary>
		[Tunable, TunableComment("How many minutes until the 'special events' alarm is triggered post tutorial.")]
		static float kSpecialEventDelay = 30f;
		#endregion
		#region Variables
		public static bool TriggerPaperboy = false; // make sure to set to false after use
		#endregion
		#region Members
		/// <summary>
		/// Large thumbnails of the other household members, requested when the tutorial starts and
		/// dropped in BringBackFamily.
		/// </summary>
		static List<UIImage> sFamilyThumbs = null;
		#endregion
		#region Fields
		/// <summary>
		/// The sim the tutorial runs for. Null means no tutorial is running, and most handlers
		/// return early when it is null.
		/// </summary>
		static Sim sSim;
		static TutorialStates sStatesUnused;
		/// <summary>
		/// Bit set of finished steps. It is seeded with sStatesUnused, so unused steps count as
		/// already done.
		/// </summary>
		static TutorialStates sStatesComplete;
		/// <summary>
		/// Holds a single state bit. The advance loops shift it left one bit at a time.
		/// </summary>
		static TutorialStates sCurrentState;
		/// <summary>
		/// The one-off dream added at FirstWishPromised or SecondWishPromised, which
		/// ReturnedToLiveMode or SatOnCouch then completes.
		/// </summary>
		static ActiveDreamNode sCurrentDream;
		/// <summary>
		/// Created together with sSimIdleMachines when the first sim is hidden. Both are null
		/// whenever nobody is hidden.
		/// </summary>
		static List<Sim> sSimsRemovedFromHousehold;
		static List<StateMachineClient> sSimIdleMachines;
		static CameraTestTask sCameraTestTask = null;
		static Dictionary<TutorialStates, TutorialStep> sStepInfo;
		/// <summary>
		/// Two-phase tracking for the CouchMoved step. The first call records the couch position
		/// and the second call compares against it.
		/// </summary>
		private static bool mStepOneComplete = false;
		private static Vector3 mCouchStartPos = Vector3.Empty;
		#endregion

		public static IEnumerable<Sim> SimsRemovedFromHousehold
		{
			get { return sSimsRemovedFromHousehold; }
		}

		public static Sim TutorialSim
		{
			get { return sSim; }
		}

		public static bool IsRunning
		{
			get { return sSim != null; }
		}

		public static int HouseholdMembersHidden
		{
			get
			{
				if (sSimsRemovedFromHousehold != null)
				{
					return sSimsRemovedFromHousehold.Count;
				}
				return 0;
			}
		}

		/// <summary>
		/// Counts a pregnant hidden sim as two, so three hidden sims with one pregnant give 4.
		/// </summary>
		public static int HouseholdPregnancyMembersHidden
		{
			get
			{
				int val = 0;
				if (sSimsRemovedFromHousehold != null)
				{
					foreach (Sim sim in sSimsRemovedFromHousehold)
					{
						if (sim.SimDescription.IsPregnant)
						{
							val += 2;
						}
						else
						{
							val += 1;
						}
					}
				}
				return val;
			}
		}

		/// <summary>
		/// The command-line switch "tutorialIntro" comes before the saved option: "on" (any case)
		/// means not completed and "off" means completed. Otherwise the EnableIntroTutorial option
		/// decides, with 0 meaning completed.
		/// </summary>
		public static bool Completed
		{
			get
			{
				string tutorialSwitch = CommandLine.FindSwitch("tutorialIntro");
				if (string.Compare(tutorialSwitch, "on", true) == 0)
					return false;
				else if (string.Compare(tutorialSwitch, "off", true) == 0)
					return true;
				else
				{
					uint value = 1;
					OptionsModel.GetOptionSetting("EnableIntroTutorial", out value);
					return value == 0;
				}
			}
			// Stores the inverse of value and saves only when the getter reports a different
			// value. With the switch set to "off", for example, assigning true writes nothing.
			set
			{
				if (Completed != value)
				{
					OptionsModel.SetOptionSetting("EnableIntroTutorial", value ? 0 : (uint)1);
					OptionsModel.SaveOptionSettings();
				}
			}
		}

		/// <summary>
		/// Does nothing if a tutorial is already running. Every household member has its
		/// interactions cancelled and autonomy disabled once. The hidden members get the matching
		/// decrement in BringBackFamily and the actor gets it in InternalExitTutorial.
		/// </summary>
		public static void StartGameplayTutorial(Sim actor)
		{
			if (sSim != null)
			{
				return;
			}

			CameraController.SetTutorialMode(true);

			// Get zoomed thumbnail if needed
			ThumbnailKey key = new ThumbnailKey(actor.ObjectId, (int)HudModel.TranslateMood(actor), ThumbnailSize.Large);
			key.mAgeGender = (uint)actor.SimDescription.AgeGenderSpecies;
			UIManager.GetThumbnailImage(key);

			key = new ThumbnailKey(actor.ObjectId, (int)HudModel.TranslateMood(actor), ThumbnailSize.Large);
			key.mAgeGender = (uint)actor.SimDescription.AgeGenderSpecies;
			UIManager.GetThumbnailImage(key);

			Household household = actor.Household;

			foreach (Sim sim in household.AllActors)
			{
				if (sFamilyThumbs == null)
				{
					sFamilyThumbs = new List<UIImage>();
				}

				if (sim != actor)
				{
					// Get zoomed thumbnail if needed
					key = new ThumbnailKey(sim.ObjectId, (int)HudModel.TranslateMood(sim), ThumbnailSize.Large);
					key.mAgeGender = (uint)sim.SimDescription.AgeGenderSpecies;
					sFamilyThumbs.Add(UIManager.GetThumbnailImage(key));
					if (sSimsRemovedFromHousehold == null)
					{
						sSimsRemovedFromHousehold = new List<Sim>();
						sSimIdleMachines = new List<StateMachineClient>();
					}
					sSimsRemovedFromHousehold.Add(sim);
					// The sim is reset, taken out of the household, has its motive decay frozen
					// and is removed from the world. It keeps its idle state machine until the
					// family is brought back.
					sim.SetObjectToReset();
					household.RemoveSim(sim);
					sim.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);
					sim.RemoveFromWorld();

					// Each hidden sim gets an "idle_tutorial" machine with actor "x" placed in
					// state "idle". BringBackFamily disposes these machines.
					StateMachineClient idleMachine = StateMachineClient.Acquire(sim, "idle_tutorial");
					idleMachine.SetActor("x", sim);
					idleMachine.EnterState("x", "idle");
					sSimIdleMachines.Add(idleMachine);
				}
				sim.InteractionQueue.CancelAllInteractions();
				sim.Autonomy.IncrementAutonomyDisabled();
			}
			LotManager.SetWallsViewMode(300); // 0x12c
			TutorialControlMask.Show();
			HudController.ForceShowFullHud();
			// Pauses the game before the first bubble shows.
			Gameflow.SetGameSpeed(Gameflow.GameSpeed.Pause, Gameflow.SetGameSpeedContext.GameStates);

			sSim = actor;
			// Unused steps start out complete, so the search below never lands on them.
			sStatesComplete = sStatesUnused;

			// Trigger first step, tutorial started
			sCurrentState = TutorialStates.Intro;

			// We need to find the first non-completed step
			while ((sCurrentState & sStatesComplete) != 0)
			{
				// Example: if the Intro bit is in sStatesComplete, the shift moves to the next bit
				// and keeps going until it finds a bit that is not complete.
				sCurrentState = (TutorialStates)((uint)sCurrentState << 1);
			}

			// sStepInfo must already hold this state, because TriggerState uses the dictionary
			// indexer on it.
			TriggerState(sCurrentState);

			// Clicks on the bubble's Next button complete whichever state is current.
			TutorialBubbleDialog.AddButtonPressedHandler(new TutorialBubbleDialog.ButtonPressedEventHandler(ContinueClicked));
		}

		/// <summary>
		/// Shows a blocking dialog. Choosing End exits with the paperboy flag set and Completed set
		/// to true.
		/// </summary>
		public static bool AreYouExitingTutorial()
		{
			bool val = TwoButtonDialog.Show(
				Localization.LocalizeString("Gameplay/Tutorial:AreYouExiting"),
				Localization.LocalizeString("Gameplay/Tutorial:End"),
				Localization.LocalizeString("Gameplay/Tutorial:Continue"),
				true);
			if (val)
			{
				InternalExitTutorial(true);
			}
			return val;
		}

		public static void ExitTutorial()
		{
			ExitTutorial(null);
		}

		/// <summary>
		/// The callback is kept in a static field, so a second call before the queued task runs
		/// replaces the first callback.
		/// </summary>
		public static void ExitTutorial(Function callIfExited)
		{
			sCallIfExited = callIfExited;
			Simulator.AddObject(new OneShotFunctionTask(PromptExitTutorial));  // Usually triggered from sims, ui handlers cause unit tests to hang
		}

		static Function sCallIfExited;
		/// <summary>
		/// The callback runs only when the player picks End, and it runs after the tutorial state
		/// has been cleared.
		/// </summary>
		static void PromptExitTutorial()
		{
			if (TwoButtonDialog.Show(
				Localization.LocalizeString("Gameplay/Tutorial:AreYouSure"),
				Localization.LocalizeString("Gameplay/Tutorial:End"),
				Localization.LocalizeString("Gameplay/Tutorial:Continue"), true))
			{
				InternalExitTutorial(true);

				if (sCallIfExited != null)
				{
					sCallIfExited();
				}
			}
		}

		/// <summary>
		/// Exits without a prompt, sets the paperboy flag and marks the tutorial completed.
		/// </summary>
		public static void ForceExitTutorial()
		{
			InternalExitTutorial(true, true);
		}

		#region Clean Up
		/// <summary>
		/// Neither sets the paperboy flag nor marks the tutorial completed.
		/// </summary>
		public static void InternalExitTutorial()
		{
			InternalExitTutorial(false, false);
		}

		public static void InternalExitTutorial(bool triggerPaperBoy)
		{
			InternalExitTutorial(triggerPaperBoy, true);
		}

		/// <summary>
		/// Hides the mask and bubble and turns off camera tutorial mode even when no tutorial is
		/// running. The sim-specific cleanup runs only while sSim is set.
		/// </summary>
		static void InternalExitTutorial(bool triggerPaperBoy, bool flagCompleted)
		{
			TutorialControlMask.Hide(TutorialControlMask.Groups.All);
			TutorialBubbleDialog.Close();
			CameraController.SetTutorialMode(false);

			if (flagCompleted)
			{
				Completed = true;
			}

			if (sSim != null)
			{
				if (triggerPaperBoy)
				{
					TriggerPaperboy = true;
				}
				// A local copy is needed because sSim is cleared first, so IsRunning is already
				// false while the family is being restored.
				Sim tutorialSim = sSim;
				sCurrentDream = null;
				sSim = null;
				BringBackFamily(tutorialSim.Household);
				tutorialSim.Autonomy.DecrementAutonomyDisabled();

				if (sCameraTestTask != null)
				{
					Simulator.DestroyObject(sCameraTestTask.ObjectId);
					sCameraTestTask = null;
				}

				// reset Family's Selectable status
				DreamsAndPromisesManager.ResetSelectableFamilyDnP();

				// The post-tutorial events alarm is set only when a running tutorial ends.
				SetSpecialEventsAlarm();

				if (CameraController.IsMapViewModeEnabled())
				{
					Camera.ToggleMapView();
				}

				Responder.Instance.TrySpawnWeatherStone();
			}
		}

		/// <summary>
		/// If the selected actor can never be selected, the first returned sim that PlumbBob
		/// accepts becomes selected. Returned sims are added at opacity 0. They are shown at once
		/// when the game is paused, and otherwise fade in through an alarm one second later.
		/// TriggerState also calls this at SavedGameOrClosedOptions; after that the lists are null,
		/// so a later call from exit restores no one.
		/// </summary>
		private static void BringBackFamily(Household household)
		{
			bool selectActor = false;
			if (PlumbBob.SelectedActor.SimDescription.IsNeverSelectable)
			{
				selectActor = true;
			}

			if (sSimsRemovedFromHousehold != null)
			{
				foreach (Sim sim in sSimsRemovedFromHousehold)
				{
					sim.SetOpacity(0, 0);
					sim.AddToWorld();
					household.AddSim(sim);
					if (selectActor)
					{
						if (PlumbBob.SelectActor(sim))
						{
							selectActor = false;
						}
					}
					// Undoes the decay freeze applied at start, and the decrement below matches
					// the start's increment.
					sim.Motives.RestoreDecays();
					sim.Autonomy.DecrementAutonomyDisabled();
					if (Gameflow.CurrentGameSpeed == Gameflow.GameSpeed.Pause)
					{
						sim.SetOpacity(1, 0);
					}
					else
					{
						sim.AddAlarm(1f, TimeUnit.Seconds, sim.FadeMeIn, "Sim.FadeMeIn", AlarmType.AlwaysPersisted);
					}
				}
				sSimsRemovedFromHousehold = null;
			}

			if (sSimIdleMachines != null)
			{
				foreach (StateMachineClient idleMachine in sSimIdleMachines)
				{
					idleMachine.Dispose();
				}
				sSimIdleMachines = null;
			}

			if (sFamilyThumbs != null)
			{
				sFamilyThumbs = null;
			}
		}
		#endregion

		#region Tutorial State Management
		// Executed when the tutorial moves on to a new state from
		// a previously completed step
		private class TutorialStep
		{
			uint mControlId;
			public bool NextVisible;
			TutorialBubbleDialog.Image mImageToUse;
			bool mShowTail;
			TutorialControlMask.Groups mMaskId;
			float mArrowDelaySeconds;

			public TutorialStep(uint id, bool next, TutorialBubbleDialog.Image image, bool tail, TutorialControlMask.Groups mask, float arrowDelay)
			{
				mControlId = id;
				NextVisible = next;
				mImageToUse = image;
				mShowTail = tail;
				mMaskId = mask;
				mArrowDelaySeconds = arrowDelay;
			}

			/// <summary>
			/// Hides the mask group named for this step, then shows the bubble pointed at
			/// mControlId using the step's image, tail and arrow delay.
			/// </summary>
			public void ShowMessage(string key)
			{
				TutorialControlMask.Hide(mMaskId);
				TutorialBubbleDialog.Show(key, mControlId, NextVisible, mImageToUse, mShowTail, mArrowDelaySeconds);
			}
		}

		/// <summary>
		/// Chooses the bubble text key first. Multi variants are used when family members are
		/// hidden, a Mac variant is used for CouchRotated, and otherwise the key is built from the
		/// enum name. The switch then runs each state's side effects. Intro, ConditionalTimer and
		/// End enable Next immediately, and the camera states start a movement check.
		/// </summary>
		private static void TriggerState(TutorialStates state)
		{
			sCurrentState = state;
			TutorialStep step = sStepInfo[sCurrentState];
			if (state == TutorialStates.FirstWishPromised && sSimsRemovedFromHousehold != null)
			{
				step.ShowMessage("Gameplay/Tutorial/TutorialState:FirstWishPromisedMulti");
			}
			else if (state == TutorialStates.SavedGameOrClosedOptions && sSimsRemovedFromHousehold != null)
			{
				step.ShowMessage("Gameplay/Tutorial/TutorialState:SavedGameOrClosedOptionsMulti");
				BringBackFamily(sSim.Household);
			}
			else if (state == TutorialStates.CouchRotated && DeviceConfig.IsMac())
			{
				step.ShowMessage("Gameplay/Tutorial/TutorialState:CouchRotatedMac");
			}
			else
			{
				step.ShowMessage("Gameplay/Tutorial/TutorialState:" + state.ToString());
			}
			VisualEffect effect;
			string displayValue;
			switch (state)
			{
				case TutorialStates.Intro:
					LockStepComplete();
					break;
				case TutorialStates.CameraPanned:
				case TutorialStates.CameraRotated:
				case TutorialStates.CameraPitched:
				case TutorialStates.CameraZoomed:
					// Each camera step gets a new task. The task destroys itself and enables Next
					// once enough movement is seen.
					sCameraTestTask = new CameraTestTask();
					Simulator.AddObject(sCameraTestTask);
					break;
				case TutorialStates.FirstWishPromised:
					sCurrentDream = sSim.DreamsAndPromisesManager.AddOneOffDream(DreamNames.buy_a_couch, kFullfilmentPointsPerDream);
					break;
				case TutorialStates.SecondWishPromised:
					TutorialController.OpenRewardTraitsPanel();
					sCurrentDream = sSim.DreamsAndPromisesManager.AddOneOffDream(DreamNames.sit_on_couch, kFullfilmentPointsPerDream);
					break;
				case TutorialStates.MouseOverToDoList:
					TutorialController.StartListenForPromiseMouseover();
					break;
				case TutorialStates.SatOnCouch:
					TutorialController.CloseRewardTraitsPanel();
					break;
				case TutorialStates.ConditionalTimer:
					// Example: with kMoneyForCouch at 500, the funds grow by 500 and the floating
					// text is the money string for 500 with "+" in front.
					sSim.ModifyFunds(kMoneyForCouch);
					effect = VisualEffect.Create("simoleonPositiveHUD");
					displayValue = EAText.GetMoneyString((long)kMoneyForCouch);
					displayValue = displayValue.Insert(0, "+");
					effect.SetEffectHeadlineTextureOverride(displayValue);
					effect.SetFloatParams(2, new float[]{2.0f});
					effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
					TutorialBubbleDialog.SetNextButtonText(Localization.LocalizeString("Gameplay/Tutorial:HelpButtonText"));
					LockStepComplete();
					break;
				case TutorialStates.MouseOverMoodlet:
					TutorialController.StartListenForMoodletMouseover();
					break;
				case TutorialStates.MouseOverMoodBar:
					TutorialController.StartListenForMoodMouseover();
					break;
				case TutorialStates.End:
					TutorialBubbleDialog.HideExitButton();
					TutorialBubbleDialog.AddButtonPressedHandler(ContinueClicked);
					TutorialBubbleDialog.SetNextButtonText(Localization.LocalizeString("Gameplay/Tutorial:FinishButtonText"));
					LockStepComplete();
					Audio.StartSound("sting_new_game_start");
					break;
			}
		}

		/// <summary>
		/// An End completion closes the UI even after the tutorial has exited. Otherwise a
		/// completion counts only for the current state, with one exception: CouchSelected also
		/// counts while ConditionalTimer is current. In that case CouchSelected is marked done, so
		/// the shift loop passes over it, and the tutorial moves on past ConditionalTimer.
		/// </summary>
		private static void InternalStateComplete(TutorialStates state)
		{
			if (state == TutorialStates.End)
			{
				TutorialControlMask.Hide(TutorialControlMask.Groups.All);
				TutorialBubbleDialog.Close();
			}

			if (sSim == null)
			{
				return;
			}

			if (state == sCurrentState || (state == TutorialStates.CouchSelected && sCurrentState == TutorialStates.ConditionalTimer))
			{
				sStatesComplete |= state;

				switch (state)
				{
					case TutorialStates.CouchSelected:
						sStatesComplete |= TutorialStates.CouchSelected;
						if (sCurrentState == TutorialStates.ConditionalTimer)
						{
							state = sCurrentState;
						}
						break;
					case TutorialStates.ReturnedToLiveMode:
					case TutorialStates.SatOnCouch:
						if (sCurrentDream != null)
						{
							sCurrentDream.SetDebugComplete(ActiveDreamNode.DebugCompleteReasons.kGeneral);
							sSim.DreamsAndPromisesManager.SetToUpdate(true, false);
						}
						break;
					case TutorialStates.MouseOverToDoList:
						TutorialController.StopListenForPromiseMouseover();
						break;
					case TutorialStates.MouseOverMoodlet:
						TutorialController.StopListenForMoodletMouseover();
						break;
					case TutorialStates.MouseOverMoodBar:
						TutorialController.StopListenForMoodMouseover();
						break;
					case TutorialStates.SavedGameOrClosedOptions:
						IntroTutorial.InternalExitTutorial(true);
						// The tutorial has already exited on the line above, so the End step is
						// shown by the alarm and not by the loop below.
						sCurrentState = TutorialStates.End;
						AlarmManager.Global.AddAlarm(
							1f, // Minutes
							TimeUnit.Minutes,
							TriggerFinalStep,
							"Trigger Tutorial Final Message",
							AlarmType.NeverPersisted,
							null);
						// Trigger the Final Message One Minute After the save point is created
						// this ensures that the first save is gone.  This way if the player reloads
						// the tutorial should retrigger the SavedGameOrClosedOptions state but not
						// the End state (the final messages).
						return; // won't trigger next state
				}
				// Shifts at least once and skips done or unused bits. Example: if the current step
				// is A and the next bit B is unused, the tutorial lands on C.
				do
				{
					sCurrentState = (TutorialStates)((uint)sCurrentState << 1);
				} while ((sCurrentState & sStatesComplete) != 0);

				TriggerState(sCurrentState);
			}
		}

		/// <summary>
		/// Runs after exit while sSim is null. The End branch of TriggerState does not use sSim,
		/// and the later Finish click only closes the UI before InternalStateComplete returns.
		/// </summary>
		static void TriggerFinalStep()
		{
			IntroTutorial.TriggerState(TutorialStates.End);
		}

		/// <summary>
		/// Completion waits kTimeTillZoomSatisfy seconds and counts only if SimViewClicked is still
		/// current at that point.
		/// </summary>
		public static void SimViewClicked()
		{
			if (sSim != null)
			{
				Simulator.AddObject( new OneShotFunctionTask(SimViewProcessClicked, StopWatch.TickStyles.Seconds, kTimeTillZoomSatisfy) );
			}
		}

		/// <summary>
		/// Completes whatever state is current at the time of the call.
		/// </summary>
		public static void MouseOverComplete()
		{
			InternalStateComplete(sCurrentState);
		}

		/// <summary>
		/// Only enables the Next button. The step then completes through ContinueClicked.
		/// </summary>
		static void LockStepComplete()
		{
			TutorialBubbleDialog.NextEnabled = true;
		}

		static void ContinueClicked()
		{
			InternalStateComplete(sCurrentState);
		}

		static void SimViewProcessClicked()
		{
			InternalStateComplete(TutorialStates.SimViewClicked);
		}

		/// <summary>
		/// Ignored until the data has been parsed. A step without the Next button completes
		/// directly. A Next-button step only gets Next enabled, and only when it is the current
		/// step. state must be a key in sStepInfo.
		/// </summary>
		public static void StateComplete(TutorialStates state)
		{
			if (sStepInfo == null)
			{
				return;
			}
			if (!sStepInfo[state].NextVisible)
			{
				InternalStateComplete(state);
			}
			else if (state == sCurrentState)
			{
				LockStepComplete();
			}
		}

		// Tests for repeated camera movement of the kind the current step asks for
		private class CameraTestTask : Task
		{
			float startValue;
			int count;

			delegate float CameraTestFucntion();

			public override void Simulate()
			{
				try
				{
					CameraTestFucntion testFunction = null;
					switch (sCurrentState)
					{
						case TutorialStates.CameraPanned:
							testFunction = new CameraTestFucntion(CameraPanTest);
							break;
						case TutorialStates.CameraRotated:
							testFunction = new CameraTestFucntion(CameraController.GetYawDegrees);
							break;
						case TutorialStates.CameraPitched:
							testFunction = new CameraTestFucntion(CameraController.GetPitchDegrees);
							break;
						case TutorialStates.CameraZoomed:
							testFunction = new CameraTestFucntion(CameraController.GetZoom);
							break;
					}

					while (testFunction != null)
					{
						// A reading of exactly 0 is treated as having no baseline yet, so it is
						// read again on the next frame.
						if (startValue == 0)
						{
							startValue = testFunction();
						}
						else
						{
							float currentValue = testFunction();
							float diff = Math.Abs(currentValue - startValue);
							if (diff > 0.5f)
							{
								count++;
								startValue = currentValue;
								if (count >= 5)
								{
									break;
								}
							}
						}
						Simulator.Sleep(0);
					}
				}
				catch (ResetException)
				{
					// On reset the task removes itself without enabling Next and leaves
					// sCameraTestTask pointing at it.
					Simulator.DestroyObject(this.ObjectId);
					return; // Don't move state to completed
				}
				catch (Exception)
				{
				}

				// Reached after five counts, when the current state is not a camera step (no
				// measure chosen), or after any other exception.
				sCameraTestTask = null;
				LockStepComplete();
				Simulator.DestroyObject(this.ObjectId);
			}

			/// <summary>
			/// Uses the distance from the camera target to the tutorial sim, which changes as the
			/// camera pans.
			/// </summary>
			float CameraPanTest()
			{
				return CameraController.GetDistanceFromTargetToObject(sSim.ObjectId);
			}
		}

		/// <summary>
		/// Only acts during CouchMoved, and only when finalStep matches the phase. The first call
		/// records the position. The final call completes the step only if the couch has moved; an
		/// unchanged position just becomes the new start and the step waits for another final call.
		/// </summary>
		public static void CouchMoved(Vector3 couchPos, bool finalStep)
		{
			if (sCurrentState == TutorialStates.CouchMoved && mStepOneComplete == finalStep)
			{
				if (mStepOneComplete && mCouchStartPos != couchPos)
				{
					mStepOneComplete = false;
					InternalStateComplete(TutorialStates.CouchMoved);
				}
				else
				{
					mStepOneComplete = true;
					mCouchStartPos = couchPos;
				}
			}
		}

		/// <summary>
		/// Maps two dream ids to the two promise steps and ignores every other id.
		/// </summary>
		public static void DreamPromised(uint p)
		{
			switch (p)
			{
				case 0x4993F36:
					IntroTutorial.StateComplete(TutorialStates.FirstWishPromised);
					break;
				case 0xF9367CF9:
					IntroTutorial.StateComplete(TutorialStates.SecondWishPromised);
					break;
			}
		}

		/// <summary>
		/// While the tutorial runs, shows the wall-mode button control when open is true and hides
		/// it otherwise.
		/// </summary>
		public static void WallModeClicked(bool open)
		{
			if (sSim != null)
			{
				if (open)
				{
					TutorialControlMask.ShowControl(TutorialControlMask.ControlIds.BtnWallMode, false);
					return;
				}
				TutorialControlMask.HideControl(TutorialControlMask.ControlIds.BtnWallMode);
			}
		}
		#endregion

		#region Special Events
		/// <summary>
		/// The alarm is persisted and is not set when the edit-in-game-mode switch is present.
		/// </summary>
		public static void SetSpecialEventsAlarm()
		{
			if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
			{
				AlarmManager.Global.AddAlarm(kSpecialEventDelay, TimeUnit.Minutes, TutorialOverEvents,
				                             "Tutorial Over Events Version 2.0", AlarmType.AlwaysPersisted, null);
			}
		}

		/// <summary>
		/// If the selected sim is a toddler or younger, or a pet, the first other human household
		/// member aged child or above is used for the notice. Event kinds are drawn at random
		/// without repeats until one starts or all three have been tried. Each kind needs at least
		/// one venue, picks one at random, and acts only if nothing is already running there.
		/// </summary>
		static void TutorialOverEvents()
		{
			Sim selectedSim = PlumbBob.SelectedActor;
			if (selectedSim.SimDescription.ToddlerOrBelow || selectedSim.IsPet)
			{
				foreach (Sim adult in selectedSim.Household.Sims)
				{
					if (adult != selectedSim && adult.SimDescription.ChildOrAbove && adult.IsHuman)
					{
						selectedSim = adult;
						break;
					}
				}
			}
			List<int> triggeredOnce = new List<int>();

			bool eventTriggered = false;
			while (!eventTriggered && triggeredOnce.Count < 3)
			{
				SpecialEvents randomEvent = GetRandomEvent(triggeredOnce);

				switch (randomEvent)
				{
					case SpecialEvents.Game:
						List<IStadium> stadiums = new List<IStadium>(Queries.GetObjects<IStadium>());
						if (stadiums.Count > 0)
						{
							IStadium stadium = RandomUtil.GetRandomObjectFromList(stadiums);
							if (!stadium.IsGameHappening())
							{
								stadium.ForceGame();
								if (selectedSim.SimDescription.ChildOrAbove)
								{
									selectedSim.ShowTNSIfSelectable(
										Localization.LocalizeString(selectedSim.IsFemale, "Gameplay/Excel/Tutorial/PostTutorialEvents:StadiumGameTNS", selectedSim, stadium.GetLocalizedName()),
										StyledNotification.NotificationStyle.kGameMessagePositive,
										ObjectGuid.InvalidObjectGuid,
										selectedSim.ObjectId);
								}
								eventTriggered = true;
							}
						}
						break;
					case SpecialEvents.Show:
						List<ITheatre> theatre = new List<ITheatre>(Queries.GetObjects<ITheatre>());
						if (theatre.Count > 0)
						{
							ITheatre stage = RandomUtil.GetRandomObjectFromList(theatre);
							if (!stage.IsShowHappening())
							{
								stage.ForceShow();
								if (selectedSim.SimDescription.ChildOrAbove)
								{
									selectedSim.ShowTNSIfSelectable(
										Localization.LocalizeString(selectedSim.IsFemale, "Gameplay/Excel/Tutorial/PostTutorialEvents:TheatreShowTNS", selectedSim, stage.GetLocalizedName()),
										StyledNotification.NotificationStyle.kGameMessagePositive,
										ObjectGuid.InvalidObjectGuid,
										selectedSim.ObjectId);
								}
								eventTriggered = true;
							}
						}
						break;
					case SpecialEvents.StoreSale:
						List<ShoppingRabbitHole> shops = new List<ShoppingRabbitHole>(Queries.GetObjects<ShoppingRabbitHole>());
						if (shops.Count > 0)
						{
							ShoppingRabbitHole shop = RandomUtil.GetRandomObjectFromList(shops);
							if (!shop.SaleHappening)
							{
								shop.TriggerSale();
								if (selectedSim.SimDescription.ChildOrAbove)
								{
									selectedSim.ShowTNSIfSelectable(
										Localization.LocalizeString(selectedSim.IsFemale, "Gameplay/Excel/Tutorial/PostTutorialEvents:StoreSale", selectedSim, shop.GetLocalizedName()),
										StyledNotification.NotificationStyle.kGameMessagePositive,
										ObjectGuid.InvalidObjectGuid,
										selectedSim.ObjectId);
								}
								eventTriggered = true;
							}
						}
						break;
				}
				triggeredOnce.Add((int)randomEvent);
			}
		}

		enum SpecialEvents
		{
			Show,
			Game,
			StoreSale
		};

		/// <summary>
		/// Draws again until the value is not in triggeredEvents. The caller stops before the list
		/// reaches three entries.
		/// </summary>
		static SpecialEvents GetRandomEvent(List<int> triggeredEvents)
		{
			int val;
			do
			{
				val = RandomUtil.GetInt(0, 2);
			}
			while (triggeredEvents.Contains(val));
			return (SpecialEvents)val;
		}
		#endregion

		/// <summary>
		/// Starts the tutorial for the actor when none is running. Otherwise it exits with the
		/// paperboy flag set and the tutorial marked completed.
		/// </summary>
		public class ToggleTutorial : ImmediateInteraction<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new IntroTutorial.ToggleTutorial.Definition();

			protected override bool Run()
			{
				if (IntroTutorial.sSim == null)
				{
					StartGameplayTutorial(this.Actor);
				}
				else
				{
					IntroTutorial.InternalExitTutorial(true);
				}
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, IGameObject, IntroTutorial.ToggleTutorial>
			{
				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					if (IntroTutorial.sSim == null)
					{
						return "Start Tutorial";
					}
					else
					{
						return "Exit Tutorial";
					}
				}

				/// <summary>
				/// Exiting is available to any sim while the tutorial runs. Starting it requires a
				/// teen or older sim on its home lot.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return IntroTutorial.sSim != null || (a.SimDescription.TeenOrAbove && a.LotCurrent == a.LotHome);
				}
			}
		}
	}
}
