/*
 * Drives the animations and visual effects of the sim preview model in Create-a-Sim. Init acquires
 * the idle state machine "cas" once and subscribes to CASLogic's preview, household and closing
 * events, which Dispose detaches again. Zoom, posture, body-shape, part and trait calls request
 * states on that machine, most of them first queuing the idle loop through RestartIdle. Looping
 * trait animations run on a second state machine guarded by a yield flag, so a newer trait request
 * aborts one still running. Fairy wings, robot face and hover effects, and occult visual overrides
 * are held in VisualEffect fields that are stopped and disposed before they are replaced.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.SACS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using System.Collections.Generic;

namespace Sims3.Gameplay.CAS
{
	/// <summary>
	/// Script logic for the preview object. Proxy must be set before Init, because Init and most
	/// effect and position calls read Proxy.ObjectId.
	/// </summary>
	public class CASSim : IScriptLogic, IHasScriptProxy
	{
		/// <summary>
		/// Effect handles owned by this instance; a handle is stopped and disposed before its field
		/// is cleared or given a new effect.
		/// </summary>
		private VisualEffect mFairyVFX;
		private VisualEffect mRobotFaceVFX;
		private VisualEffect mTalkingFaceVFX;
		private VisualEffect mRobotHoverVFX;
		private IScriptProxy mParent;
		private bool mRunningFacialAnimationTest;
		/// <summary>
		/// Last zoom value. mCloseUp is the close-up flag derived from it, and mSittingPosture
		/// picks the sitting or standing state variants.
		/// </summary>
		private float mZoom;
		private bool mCloseUp;
		private bool mSittingPosture;
		private VisualEffect mTraitVFX;
		/// <summary>
		/// smc is the idle machine acquired in Init; customSMC holds the per-trait machine for
		/// looping trait animations and is null otherwise.
		/// </summary>
		private StateMachineClient smc;
		private StateMachineClient customSMC;
		public ScriptExecuteType Init(bool postLoad)
		{
			// The machine is acquired only once, so calling Init again after a load keeps the
			// existing machine and its current state.
			if (smc == null)
			{
				smc = StateMachineClient.Acquire(Proxy.ObjectId, "cas", AnimationPriority.kAPPosture, false);
				smc.SetActor("x", this);
				smc.EnterState("x", "Enter");
				// The isBot parameter is set only in the two bot creator modes; other modes leave
				// the machine's default.
				if (CASLogic.GetSingleton().CASMode == CASMode.BotCreator || CASLogic.GetSingleton().CASMode == CASMode.BotCreatorTestInGame)
				{
					smc.SetParameter("isBot", YesOrNo.yes);
				}
			}

			// These handlers are detached in Dispose, and only when CASLogic.Instance still exists
			// at that point.
			CASLogic.Instance.OnSimPreviewChange += OnSimPreviewChange;
			CASLogic.Instance.OnSimAddedToHousehold += OnSimAddedToHousehold;
			CASLogic.Instance.ClosingDown += OnClosingDown;
			return ScriptExecuteType.kScriptExecute_IfLoaded;
		}

		public float Zoom
		{
			set
			{
				// Uses hysteresis. Going from 0.3 to 0.7 enters close-up, a later 0.5 stays in
				// close-up, and only 0.4 or less leaves it. Values between 0.4 and 0.6 never flip
				// the flag. Idle is restarted only while standing.
				if (mZoom != value)
				{
					if (value <= 0.4f)
					{
						if (mCloseUp)
						{
							mCloseUp = false;
							smc.SetParameter("zoom", false);
							if (!mSittingPosture)
							{
								RestartIdle();
							}
						}
					}
					else if (value >= 0.6f && !mCloseUp)
					{
						mCloseUp = true;
						smc.SetParameter("zoom", true);
						if (!mSittingPosture)
						{
							RestartIdle();
						}
					}
					// Stored even when no threshold was crossed, so the equality check on the next
					// call compares against the latest value.
					mZoom = value;
				}
			}
		}

		/// <summary>
		/// Acts only when the value actually changes. It sets SitPosture before RestartIdle, which
		/// reads mSittingPosture to choose PetFaceLoops or BodyLoops.
		/// </summary>
		public bool UseSitPosture
		{
			set
			{
				if (!value && mSittingPosture)
				{
					mSittingPosture = false;
					smc.SetParameter("SitPosture", false);
					RestartIdle();
				}
				else if (value && !mSittingPosture)
				{
					mSittingPosture = true;
					smc.SetParameter("SitPosture", true);
					RestartIdle();
				}
			}
		}

		/// <summary>
		/// A Fat or Flex one-shot is armed while the value is below the base threshold, plays once
		/// the value reaches the play level, and re-arms only after the value falls back to the
		/// base threshold. Example: weight 0.1 arms it, 0.8 plays Fat and disarms it, 0.5 keeps it
		/// disarmed, and 0.2 re-arms it.
		/// </summary>
		private float kMaxBaseWeightToEnableAnim = 0.20f;
		private float kWeightLevelToPlayAnim = 0.75f;
		private float kMaxBaseFitToEnableAnim = 0.40f;
		private float kFitLevelToPlayAnim = 0.75f;
		private bool mFitAnimEnabled = true;
		private bool mFatAnimEnabled = true;

		/// <summary>
		/// Arms the triggers from the starting body. A sim starting at weight 0.3 cannot play Fat
		/// until its weight drops to 0.2 or below.
		/// </summary>
		public void SetBaseBodyState(float weight, float fitness)
		{
			mFatAnimEnabled = (weight < kMaxBaseWeightToEnableAnim);
			mFitAnimEnabled = (fitness < kMaxBaseFitToEnableAnim);
		}
		public void SetWeight(float weight)
		{
			if (mFatAnimEnabled == true)
			{
				if (weight >= kWeightLevelToPlayAnim)
				{
					mFatAnimEnabled = false;
					// In close-up the animation is skipped, but the trigger is still disarmed, so
					// it will not fire after zooming out.
					if (!mCloseUp)
					{
						RestartIdle();
						smc.RequestState(false, "x", "Fat", DriverRequestFlags.kRun);
					}
				}
			}
			else
			{
				if (weight <= kMaxBaseWeightToEnableAnim)
				{
					mFatAnimEnabled = true;
				}
			}
		}

		public void SetFitness(float fit)
		{
			if (mFitAnimEnabled == true)
			{
				if (fit >= kFitLevelToPlayAnim)
				{
					mFitAnimEnabled = false;
					if (!mCloseUp)
					{
						RestartIdle();
						smc.RequestState(false, "x", "Flex", DriverRequestFlags.kRun);
					}
				}
			}
			else
			{
				if (fit <= kMaxBaseFitToEnableAnim)
				{
					mFitAnimEnabled = true;
				}
			}
		}
		/// <summary>
		/// Body types not listed here do nothing. Shoes and tops are skipped in close-up, tails are
		/// skipped while sitting, and ears play at any zoom in the variant matching the posture.
		/// </summary>
		public void AddPart(BodyTypes bodyType)
		{
			switch (bodyType)
			{
				case BodyTypes.Shoes:
					if (!mCloseUp)
					{
						RestartIdle();
						smc.RequestState(false, "x", "CheckOutBottom", DriverRequestFlags.kRun);
					}
					break;
				case BodyTypes.Top:
				case BodyTypes.TopOnly:
				case BodyTypes.FullBody:
					if (!mCloseUp)
					{
						RestartIdle();
						if (mSittingPosture)
						{
							smc.RequestState(false, "x", "CheckOutTopSitting", DriverRequestFlags.kRun);
						}
						else
						{
							smc.RequestState(false, "x", "CheckOutTop", DriverRequestFlags.kRun);
						}
					}
					break;
				case BodyTypes.Tail:
					if (!mSittingPosture)
					{
						RestartIdle();
						smc.RequestState(false, "x", "TailChanged", DriverRequestFlags.kRun);
					}
					break;
				case BodyTypes.LeftEar:
					RestartIdle();
					if (mSittingPosture)
					{
						smc.RequestState(false, "x", "AddedFloppyEarsSitting", DriverRequestFlags.kRun);
					}
					else
					{
						smc.RequestState(false, "x", "AddedFloppyEars", DriverRequestFlags.kRun);
					}
					break;
			}
		}

		/// <summary>
		/// Restarts the idle loop first, then queues the excited state variant that matches the
		/// posture.
		/// </summary>
		public void EnterAdvancedAnim()
		{
			RestartIdle();
			if (mSittingPosture)
			{
				smc.RequestState(false, "x", "PetExcitedSitting", DriverRequestFlags.kRun);
			}
			else
			{
				smc.RequestState(false, "x", "PetExcited", DriverRequestFlags.kRun);
			}
		}
		/// <summary>
		/// mbYieldingOnAnimation is true while a looping trait request runs. mExecutingThread is
		/// the task that set it, and mPendingThread is the latest task waiting for it to clear.
		/// </summary>
		private bool mbYieldingOnAnimation;
		private string mFXName = string.Empty;
		private ObjectGuid mExecutingThread = ObjectGuid.InvalidObjectGuid;
		private ObjectGuid mPendingThread = ObjectGuid.InvalidObjectGuid;
		/// <summary>
		/// Returns true at once when nothing is running. Otherwise it sets AbortRequested on both
		/// machines to break the running request, then waits. If another caller arrives meanwhile,
		/// it overwrites mPendingThread and the earlier waiter returns false, so only the newest
		/// caller goes on.
		/// </summary>
		private bool AcquireAnimationLock()
		{
			if (mbYieldingOnAnimation)
			{
				if (customSMC != null)
				{
					customSMC.AbortRequested = true;
				}
				smc.AbortRequested = true;

				mPendingThread = Simulator.CurrentTask;
				while (mbYieldingOnAnimation)
				{
					if (mPendingThread != Simulator.CurrentTask)
					{
						return false;
					}
					// Sleep(0) yields to the simulator each tick, so the running task can unwind
					// and clear the flag.
					Simulator.Sleep(0);
				}
			}
			return true;
		}

		/// <summary>
		/// Picks a trait idle clip and plays it. A looping clip runs on a fresh machine of its own;
		/// a one-shot clip goes through the AnimationName parameter of the idle machine. Either
		/// path can spawn the trait effect on script event 2002.
		/// </summary>
		public void SetTrait(TraitNames trait, CASAgeGenderFlags gender, CASAgeGenderFlags age, CASAgeGenderFlags species)
		{
			bool looping;
			ProductVersion pv;
			string animName = IdleManager.ChooseTraitIdle(trait, age, species, out looping, out pv);
			// Set before the empty-name check, so OnTraitFXEvent uses this name even when this
			// call returns without animating.
			mFXName = "ep5" + trait.ToString();
			if (animName == null || animName == "") { return; }

			// Only non-looping child clips are checked. The age-specific clip id is looked up, and
			// a missing clip ends the call before any sound or effect is stopped.
			if ((age == CASAgeGenderFlags.Child) && !looping)
			{
				AnimationAge animAge;
				PetManager.GetAnimationAgeForAgeSpecies(age, species, out animAge);
				uint clipGuid = SimIFace.Animation.GetClipInstanceIdForAges(animName, (uint)animAge, 0);
				if (!SimIFace.Animation.ClipExists(clipGuid, SimIFace.ResourceUtils.ProductVersionToGroupId(pv)))
				{
					return;
				}
			}
			Audio.StopAllObjectSound(Proxy.ObjectId);
			DriverRequestFlags sacsFlags = DriverRequestFlags.kTransitionStop | DriverRequestFlags.kEnqueue | DriverRequestFlags.kRun;

			// False means a newer SetTrait call has taken over while this one waited.
			if (!AcquireAnimationLock())
				return;

			StopVFX();

			if (looping)
			{
				try
				{
					// Set before the blocking requests below, so a concurrent SetTrait can abort
					// this one through AcquireAnimationLock.
					mbYieldingOnAnimation = true;
					mExecutingThread = Simulator.CurrentTask;
					// Cleared so an abort meant for the previous request does not cancel this one.
					smc.AbortRequested = false;
					smc.RequestState(true, "x", "Standing", sacsFlags);

					// The previous trait machine is released before a new one is acquired for this
					// clip.
					if (customSMC != null)
					{
						customSMC.RemoveActor(this);
						customSMC.Reset();
						customSMC.Dispose();
						customSMC = null;
					}

					customSMC = StateMachineClient.Acquire(Proxy.ObjectId, animName, AnimationPriority.kAPKiller);
					if (customSMC != null)
					{
						customSMC.SetActor("x", this);
						customSMC.SetParameter("x:Sex", gender);
						customSMC.SetParameter("x:Age", CASLogic.AgeFromFlags(age));
						customSMC.EnterState("x", "Enter");
						// One-shot handler: the trait effect spawns on the first 2002 event of
						// this clip only.
						customSMC.AddOneShotScriptEventHandler(2002U, OnTraitFXEvent);
						customSMC.RequestState(true, "x", "Loop", sacsFlags);
						customSMC.RequestState(true, "x", "Animate");
					}
					mbYieldingOnAnimation = false;
				}
				catch (SacsAbortException)
				{
				}
				catch (System.Exception)
				{
				}
				finally
				{
					// Only the task that set the flag clears it, so it cannot release a lock taken
					// by a newer request.
					if (mExecutingThread == Simulator.CurrentTask)
					{
						mbYieldingOnAnimation = false;
					}
				}
			}
			else
			{
				smc.AbortRequested = false;
				// A one-shot trait drops any looping trait machine, so the two paths never run
				// together.
				if (customSMC != null)
				{
					customSMC.Reset();
					customSMC.Dispose();
					customSMC = null;
				}
				smc.SetParameter("AnimationName", animName, pv);
				smc.AddOneShotScriptEventHandler(2002U, OnTraitFXEvent);
				smc.RequestState(false, "x", "Traits", sacsFlags);
				smc.RequestState(!TraitManager.IsTraitVisible(trait), "x", "Standing");
			}
			// Queues the idle loop again after either path.
			RestartIdle();
		}

		/// <summary>
		/// Runs on script event 2002. It replaces any current trait effect with one named mFXName,
		/// parented to the HatGrip joint and played once. An empty name does nothing.
		/// </summary>
		private void OnTraitFXEvent(StateMachineClient sender, IEvent evt)
		{
			if (!string.IsNullOrEmpty(mFXName))
			{
				if (mTraitVFX != null)
				{
					mTraitVFX.Stop();
					mTraitVFX.Dispose();
				}
				mTraitVFX = VisualEffect.Create(mFXName);
				mTraitVFX.ParentTo(this, Sim.FXJoints.HatGrip);
				mTraitVFX.SubmitOneShotEffect();
			}
		}

		/// <summary>
		/// Clears the field, so repeated calls do nothing.
		/// </summary>
		private void StopVFX()
		{
			if (mTraitVFX != null)
			{
				mTraitVFX.Stop();
				mTraitVFX.Dispose();
				mTraitVFX = null;
			}
		}

		public void ToggleFacialAnimation()
		{
			mRunningFacialAnimationTest = !mRunningFacialAnimationTest;
			RestartIdle();
		}
		/// <summary>
		/// Most animation calls run this before requesting their one-shot state. The state it
		/// queues depends only on posture.
		/// </summary>
		public void RestartIdle()
		{
			string restartState = "BodyLoops";
			if (mSittingPosture)
			{
				restartState = "PetFaceLoops";
			}
			smc.RequestState(false, "x", restartState);
		}

		/// <summary>
		/// Acts only when a trait machine exists, and stops the trait effect with it. The idle
		/// machine is left running.
		/// </summary>
		public void StopAnimations()
		{
			if (customSMC != null)
			{
				StopVFX();
				customSMC.Reset();
				customSMC.Dispose();
				customSMC = null;
			}
		}

		public Vector3 Position
		{
			get
			{
				return Sims3.SimIFace.Objects.GetPosition(Proxy.ObjectId);
			}
			set
			{
				Sims3.SimIFace.Objects.SetPosition(Proxy.ObjectId, value);
			}
		}

		/// <summary>
		/// Null before Init and after Dispose.
		/// </summary>
		public StateMachineClient IdleStateMachine
		{
			get { return smc; }
		}

		#region IScriptLogic Members

		public void Simulate()
		{
		}

		public void Stop()
		{
		}

		/// <summary>
		/// Stops the fairy, robot face (including talking) and hover effects. The trait effect and
		/// the state machines are left for Dispose.
		/// </summary>
		public void OnClosingDown()
		{
			StopFairyVFX();
			StopRobotFaceVFX();
			StopRobotHoverVFX();
		}

		/// <summary>
		/// Detaches the CASLogic handlers, stops the trait and fairy effects, and releases both
		/// state machines, nulling each so later calls see none.
		/// </summary>
		public void Dispose()
		{
			if (CASLogic.Instance != null)
			{
				CASLogic.Instance.OnSimPreviewChange -= OnSimPreviewChange;
				CASLogic.Instance.OnSimAddedToHousehold -= OnSimAddedToHousehold;
				CASLogic.Instance.ClosingDown -= OnClosingDown;
			}

			StopVFX();
			StopFairyVFX();
			if (smc != null)
			{
				smc.Dispose();
				smc = null;
			}
			if (customSMC != null)
			{
				customSMC.Dispose();
				customSMC = null;
			}
		}

		public IScriptProxy Proxy
		{
			get { return mParent; }
			set { mParent = value; }
		}

		public void OnReset()
		{		
		}

		#endregion

		#region Apriority Fairy

		/// <summary>
		/// Wing effect names are indexed by wing type 0 to 5. SetWingType rejects 6 and above, and
		/// SetWingColor returns for indexes past the table length.
		/// </summary>
		private static string[] sAdultWings = new string[] {"ep7SimFairyWings1_CAS", "ep7SimFairyWings2_CAS", "ep7SimFairyWings3_CAS", "ep7SimFairyWings4_CAS", "ep7SimFairyWings5_CAS", "ep7SimFairyWings6_CAS"};
		private static string[] sChildWings = new string[] {"ep7SmSimFairyWings1_CAS", "ep7SmSimFairyWings2_CAS", "ep7SmSimFairyWings3_CAS", "ep7SmSimFairyWings4_CAS", "ep7SmSimFairyWings5_CAS", "ep7SmSimFairyWings6_CAS"};

		private static string[] sAdultSubtractiveWings = new string[] {"Ep7DrkSimFairyWings1_cas", "Ep7DrkSimFairyWings2_cas", "Ep7DrkSimFairyWings3_cas", "Ep7DrkSimFairyWings4_cas", "Ep7DrkSimFairyWings5_cas", "Ep7DrkSimFairyWings6_cas" };
		private static string[] sChildSubtractiveWings = new string[] { "Ep7DrkSmSimFairyWings1_cas", "Ep7DrkSmSimFairyWings2_cas", "Ep7DrkSmSimFairyWings3_cas", "Ep7DrkSmSimFairyWings4_cas", "Ep7DrkSmSimFairyWings5_cas", "Ep7DrkSmSimFairyWings6_cas" };

		/// <summary>
		/// An empty name means no wing effect. The colour is the last requested one, white until
		/// set, and StartFairyVFX reapplies it.
		/// </summary>
		private string mFairyVFXName = string.Empty;
		private Vector3 mFairyVFXColor = new Vector3(1, 1, 1);

		/// <summary>
		/// Returns a new copy of the child table for Child and Teen and of the adult table for
		/// YoungAdult through Elder. Baby, Toddler and any other age give null, which callers must
		/// handle.
		/// </summary>
		public static List<string> GetFairyWingNames()
		{
			List<string> wingNames = null;

			switch (CASLogic.Instance.Age)
			{
				case CASAgeGenderFlags.Baby:
				case CASAgeGenderFlags.Toddler:
					break;
				case CASAgeGenderFlags.Child:
				case CASAgeGenderFlags.Teen:
					wingNames = new List<string>(sChildWings);
					break;
				case CASAgeGenderFlags.YoungAdult:
				case CASAgeGenderFlags.Adult:
				case CASAgeGenderFlags.Elder:
					wingNames = new List<string>(sAdultWings);
					break;
			}

			return wingNames;
		}

		/// <summary>
		/// Chooses the subtractive effect set from the colour's perceived luminance.
		/// </summary>
		public void SetWingColor(Vector3 newColor)
		{
			float perceivedLuminence = Sims3.SimIFace.Color.CalculatePerceivedLuminence(newColor);
			SetWingColor(newColor, CASLogic.IsSubtractiveRange(perceivedLuminence));
		}

		public void SetWingColor(Vector3 newColor, bool subtractive)
		{
			// Cached even when no effect exists or the wing type is invalid, so a later
			// StartFairyVFX applies it.
			mFairyVFXColor = newColor; // we cache the requested color so we can update it when the morph changes

			Vector3 v = newColor;
			string fxName = string.Empty;

			int wingType = (int)CASLogic.Instance.CurrentWingType;
			if (wingType >= sAdultSubtractiveWings.Length)
			{
				return; // we don't have wings defined for this type
			}

			// With no effect running, only the cached colour changes.
			if (mFairyVFX != null)
			{
				// flip the color if we're using the subtractive VFX
				if (subtractive)
				{
					// Subtractive effects take the inverted colour: (0.2, 0.5, 0.9) becomes (0.8,
					// 0.5, 0.1).
					v.x = 1 - v.x;
					v.y = 1 - v.y;
					v.z = 1 - v.z;

					// Baby leaves the name empty. In the subtractive set Teen uses the adult
					// table, while in the normal set below Teen uses the child table.
					switch (CASLogic.Instance.Age)
					{
						case CASAgeGenderFlags.Baby:
							break;
						case CASAgeGenderFlags.Toddler:
						case CASAgeGenderFlags.Child:
							fxName = sChildSubtractiveWings[wingType];
							break;
						case CASAgeGenderFlags.Teen:
						case CASAgeGenderFlags.YoungAdult:
						case CASAgeGenderFlags.Adult:
						case CASAgeGenderFlags.Elder:
							fxName = sAdultSubtractiveWings[wingType];
							break;
					}

					// ChangeFairyVFX restarts the effect, and StartFairyVFX calls SetWingColor
					// again. By then mFairyVFXName equals fxName, so that nested call only
					// recolours and does not recurse further.
					if (mFairyVFXName != fxName)
					{
						ChangeFairyVFX(fxName);
					}
				}
				else
				{
					switch (CASLogic.Instance.Age)
					{
						case CASAgeGenderFlags.Baby:
							break;
						case CASAgeGenderFlags.Toddler:
						case CASAgeGenderFlags.Child:
						case CASAgeGenderFlags.Teen:
							fxName = sChildWings[wingType];
							break;
						case CASAgeGenderFlags.YoungAdult:
						case CASAgeGenderFlags.Adult:
						case CASAgeGenderFlags.Elder:
							fxName = sAdultWings[wingType];
							break;
					}

					if (mFairyVFXName != fxName)
					{
						ChangeFairyVFX(fxName);
					}
				}

				// Applies the colour to the current effect, which may be the one just recreated
				// above.
				mFairyVFX.SetEffectColorScale(v);
			}
		}

		public void SetWingType(WingTypes newType)
		{
			// Values of 6 and above are ignored, leaving the current effect as it is.
			if ((uint)newType >= 6)
			{
				return; // 6 is None
			}

			int type = (int)newType;
			string fxName = string.Empty;

			// The table is chosen from the cached colour, so it matches the choice SetWingColor
			// made.
			if (CASLogic.IsSubtractiveRange(mFairyVFXColor))
			{
				switch (CASLogic.Instance.Age)
				{
					case CASAgeGenderFlags.Baby:
						break;
					case CASAgeGenderFlags.Toddler:
					case CASAgeGenderFlags.Child:
						fxName = sChildSubtractiveWings[type];
						break;
					case CASAgeGenderFlags.Teen:
					case CASAgeGenderFlags.YoungAdult:
					case CASAgeGenderFlags.Adult:
					case CASAgeGenderFlags.Elder:
						fxName = sAdultSubtractiveWings[type];
						break;
				}
			}
			else
			{
				switch (CASLogic.Instance.Age)
				{
					case CASAgeGenderFlags.Baby:
						break;
					case CASAgeGenderFlags.Toddler:
					case CASAgeGenderFlags.Child:
					case CASAgeGenderFlags.Teen:
						fxName = sChildWings[type];
						break;
					case CASAgeGenderFlags.YoungAdult:
					case CASAgeGenderFlags.Adult:
					case CASAgeGenderFlags.Elder:
						fxName = sAdultWings[type];
						break;
				}
			}

			// A new effect is created when none exists or the name changed. For a baby the name is
			// empty, so StartFairyVFX creates nothing.
			if (mFairyVFX == null || fxName != mFairyVFXName)
			{
				mFairyVFXName = fxName;

				ChangeFairyVFX(mFairyVFXName);
			}
		}

		public void SetupRandomWingTypeAndColor()
		{
			// The colour is set before the type so SetWingType picks its table from the new
			// colour. Both values are also stored in CASLogic.
			CASLogic.Instance.CurrentWingColor = Genetics.GenerateRandomWingColor(new Random());
			SetWingColor(CASLogic.Instance.CurrentWingColor);

			CASLogic.Instance.CurrentWingType = (WingTypes)RandomUtil.GetInt(5);
			SetWingType(CASLogic.Instance.CurrentWingType);
		}

		private void StopFairyVFX()
		{
			if (mFairyVFX != null)
			{
				mFairyVFX.Stop(VisualEffect.TransitionType.HardTransition);
				mFairyVFX.Dispose();
				mFairyVFX = null;
			}
		}

		/// <summary>
		/// Needs a non-empty name. After parenting to the Spine2 joint it applies the cached colour
		/// and starts the effect. It returns false for an empty name or a failed parenting; in the
		/// second case the created effect stays in the field.
		/// </summary>
		private bool StartFairyVFX()
		{
			if (mFairyVFXName != string.Empty)
			{
				mFairyVFX = VisualEffect.Create(mFairyVFXName);

				if (mFairyVFX.ParentTo(this, Sim.FXJoints.Spine2))
				{
					SetWingColor(mFairyVFXColor);

					mFairyVFX.Start();

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Stop, rename, start; a failed start leaves mFairyVFXName set to the new name.
		/// </summary>
		private void ChangeFairyVFX(string newVFXName)
		{
			StopFairyVFX();

			mFairyVFXName = newVFXName;

			StartFairyVFX();
		}
		#endregion

		#region Hidden Occult
		/// <summary>
		/// Removes the hidden trait of the old type and adds the one for the new type. Lycanthrope
		/// maps to LycanthropyHuman, and types not listed get no trait.
		/// </summary>
		void AddRemoveOccultTraits(OccultTypes oldType, OccultTypes newType)
		{
			switch (oldType)
			{
				case OccultTypes.Ghost:
					CASLogic.Instance.ExecuteRemoveTrait(TraitNames.GhostHiddenTrait);
					break;
				case OccultTypes.Vampire:
					CASLogic.Instance.ExecuteRemoveTrait(TraitNames.VampireHiddenTrait);
					break;
				case OccultTypes.Genie:
					CASLogic.Instance.ExecuteRemoveTrait(TraitNames.GenieHiddenTrait);
					break;
				case OccultTypes.Lycanthrope:
					CASLogic.Instance.ExecuteRemoveTrait(TraitNames.LycanthropyHuman);
					break;
				case OccultTypes.Fairy:
					CASLogic.Instance.ExecuteRemoveTrait(TraitNames.FairyHiddenTrait);
					break;
				case OccultTypes.Witch:
					CASLogic.Instance.ExecuteRemoveTrait(TraitNames.WitchHiddenTrait);
					break;
				default:
					break;
			}

			switch (newType)
			{
				case OccultTypes.Ghost:
					CASLogic.Instance.ExecuteAddTrait(TraitNames.GhostHiddenTrait, true);
					break;
				case OccultTypes.Vampire:
					CASLogic.Instance.ExecuteAddTrait(TraitNames.VampireHiddenTrait, true);
					break;
				case OccultTypes.Genie:
					CASLogic.Instance.ExecuteAddTrait(TraitNames.GenieHiddenTrait, true);
					break;
				case OccultTypes.Lycanthrope:
					CASLogic.Instance.ExecuteAddTrait(TraitNames.LycanthropyHuman, true);
					break;
				case OccultTypes.Fairy:
					CASLogic.Instance.ExecuteAddTrait(TraitNames.FairyHiddenTrait, true);
					break;
				case OccultTypes.Witch:
					CASLogic.Instance.ExecuteAddTrait(TraitNames.WitchHiddenTrait, true);
					break;
				default:
					break;
			}

		}

		/// <summary>
		/// Leaving fairy stops the wings. Becoming a fairy picks random wings, while staying a
		/// fairy keeps the wings and just restarts the effect. Traits are swapped only when the
		/// type actually changes.
		/// </summary>
		public void HandleOccultChange(OccultTypes oldType, OccultTypes newType)
		{
			if (newType != OccultTypes.Fairy)
			{
				StopFairyVFX();
			}

			if (newType == OccultTypes.Fairy)
			{
				if(oldType != OccultTypes.Fairy)
				{
					SetupRandomWingTypeAndColor();
				}

				StopFairyVFX();
				StartFairyVFX();
			}
			if (oldType != newType)
			{
				AddRemoveOccultTraits(oldType, newType);
			}

		}
		#endregion

		#region Robot

		/// <summary>
		/// Face effects attach to the Head joint; the hover effect uses the Pelvis joint.
		/// </summary>
		private static Slot kRobotFaceVFXJoint = Sim.FXJoints.Head;

		/// <summary>
		/// Stops both the base and the talking face. The finished-effect handler is detached only
		/// when a talking effect existed.
		/// </summary>
		private void StopRobotFaceVFX()
		{
			if (mRobotFaceVFX != null)
			{
				mRobotFaceVFX.Stop(VisualEffect.TransitionType.HardTransition);
				mRobotFaceVFX.Dispose();
				mRobotFaceVFX = null;
			}

			if (mTalkingFaceVFX != null)
			{
				mTalkingFaceVFX.Stop(VisualEffect.TransitionType.HardTransition);
				mTalkingFaceVFX.Dispose();
				mTalkingFaceVFX = null;

				VisualEffect.OnEffectFinishedEventHandler -= TalkingCompleteEffectCallback;
			}
		}

		/// <summary>
		/// While a talking effect plays, the base face is parented but not started;
		/// HandleStopTalkingVFX starts it when talking ends.
		/// </summary>
		private bool StartRobotFaceVFX(string name)
		{
			mRobotFaceVFX = VisualEffect.Create(name);

			if (mRobotFaceVFX != null)
			{
				if (mRobotFaceVFX.ParentTo(this, kRobotFaceVFXJoint))
				{
					if (mTalkingFaceVFX == null)
					{
						mRobotFaceVFX.Start();
					}

					return true;
				}
			}

			return false;
		}

		public bool SetRobotFaceVFX(string newVFXName)
		{
			StopRobotFaceVFX();

			bool result = StartRobotFaceVFX(newVFXName);
			return result;
		}

		/// <summary>
		/// Stops the base face without disposing it so it can resume, replaces any talking effect,
		/// and listens for the talking effect to finish.
		/// </summary>
		public bool PlayTalkingRobotFaceVFX(string fxName)
		{
			if (mRobotFaceVFX != null)
			{
				mRobotFaceVFX.Stop(VisualEffect.TransitionType.HardTransition);
			}

			if (mTalkingFaceVFX != null)
			{
				mTalkingFaceVFX.Stop(VisualEffect.TransitionType.HardTransition);
				mTalkingFaceVFX.Dispose();
				mTalkingFaceVFX = null;
			}

			mTalkingFaceVFX = VisualEffect.Create(fxName);

			if (mTalkingFaceVFX != null)
			{
				if (mTalkingFaceVFX.ParentTo(this, kRobotFaceVFXJoint))
				{
					mTalkingFaceVFX.Start(VisualEffect.TransitionType.HardTransition);

					VisualEffect.OnEffectFinishedEventHandler += new EventHandler(TalkingCompleteEffectCallback);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Receives finish events for every effect and reacts only to the talking one's object id.
		/// With no talking effect it simply detaches itself.
		/// </summary>
		private void TalkingCompleteEffectCallback(object sender, EventArgs e)
		{
			if (mTalkingFaceVFX == null)
			{
				VisualEffect.OnEffectFinishedEventHandler -= TalkingCompleteEffectCallback;

				return;
			}

			VisualEffect.EffectFinishedEventArgs evt = e as VisualEffect.EffectFinishedEventArgs;
			if (evt != null)
			{
				if (evt.ObjectId == mTalkingFaceVFX.ObjectId)
				{
					HandleStopTalkingVFX();
				}
			}
		}

		public void StopTalkingVFX()
		{
			if (mTalkingFaceVFX == null)
				return;

			HandleStopTalkingVFX();
		}

		/// <summary>
		/// The talking effect is stopped and disposed here, as in StopRobotFaceVFX.
		/// </summary>
		private void HandleStopTalkingVFX()
		{
			// Callers check that mTalkingFaceVFX is not null. The handler is detached before
			// disposal, and the base face restarts afterwards.
			VisualEffect.OnEffectFinishedEventHandler -= TalkingCompleteEffectCallback;

			mTalkingFaceVFX.Stop(VisualEffect.TransitionType.HardTransition);
			mTalkingFaceVFX.Dispose();
			mTalkingFaceVFX = null;

			if (mRobotFaceVFX != null)
			{
				mRobotFaceVFX.Start(VisualEffect.TransitionType.HardTransition);
			}
		}

		private static Slot kRobotHoverVFXJoint = Sim.FXJoints.Pelvis;
		private void StopRobotHoverVFX()
		{
			if (mRobotHoverVFX != null)
			{
				mRobotHoverVFX.Stop(VisualEffect.TransitionType.HardTransition);
				mRobotHoverVFX.Dispose();
				mRobotHoverVFX = null;
			}
		}

		private bool StartRobotHoverVFX(string name)
		{
			mRobotHoverVFX = VisualEffect.Create(name);

			if (mRobotHoverVFX != null)
			{
				if (mRobotHoverVFX.ParentTo(this, kRobotHoverVFXJoint))
				{
					mRobotHoverVFX.Start();

					return true;

				}
			}

			return false;
		}

		/// <summary>
		/// Replaces any hover effect; returns false if creation or parenting to the pelvis fails.
		/// </summary>
		public bool SetRobotHoverVFX(string newVFXName)
		{
			StopRobotHoverVFX();

			bool result = StartRobotHoverVFX(newVFXName);
			return result;
		}
		#endregion

		#region Occults
		/// <summary>
		/// First clears any override and resets the ghost state to 0 with the noshadow and
		/// notattachable flags, then applies the override for the type. The alien override comes
		/// last and replaces any occult override.
		/// </summary>
		public void SetVisualOverride(OccultTypes type, bool isAlien)
		{
			bool hasOccultApplied = false;
			SimIFace.World.ObjectSetVisualOverride(Proxy.ObjectId, SimIFace.eVisualOverrideTypes.kVisualOverride_None, null);
			SimIFace.World.ObjectSetGhostState(Proxy.ObjectId, 0, (uint) 
				((int)SimIFace.eObjectGhostFlags.kObjectGhostFlag_noshadow|(int)SimIFace.eObjectGhostFlags.kObjectGhostFlag_notattachable));
			switch (type)
			{
				case OccultTypes.Ghost:
					hasOccultApplied = true;
					uint ghostDeathTypeId = (uint)CASLogic.GetSingleton().GhostDeathType;
					// The ghost state id is CASLogic's current ghost death type, drawn with
					// transparent material.
					SimIFace.World.ObjectSetGhostState(Proxy.ObjectId, ghostDeathTypeId, (uint)SimIFace.eObjectGhostFlags.kObjectGhostFlags_TransparentMaterial);
					break;
				case OccultTypes.Vampire:
					hasOccultApplied = true;
					SimIFace.World.ObjectSetVisualOverride(Proxy.ObjectId, SimIFace.eVisualOverrideTypes.kVisualOverride_Vampire, null);
					break;
				case OccultTypes.Genie:
					hasOccultApplied = true;
					SimIFace.World.ObjectSetVisualOverride(Proxy.ObjectId, SimIFace.eVisualOverrideTypes.kVisualOverride_Genie, null);
					break;
				case OccultTypes.Lycanthrope:
					hasOccultApplied = true;
					SimIFace.World.ObjectSetVisualOverride(Proxy.ObjectId, SimIFace.eVisualOverrideTypes.kVisualOverride_Werewolf, null);
					break;

				case OccultTypes.Fairy:
				case OccultTypes.Witch:
				case OccultTypes.None:
					SimIFace.World.ObjectSetVisualOverride(Proxy.ObjectId, SimIFace.eVisualOverrideTypes.kVisualOverride_None, null);
					break;
			}

			if (isAlien)
			{
				hasOccultApplied = true;
				SimIFace.World.ObjectSetVisualOverride(Proxy.ObjectId, SimIFace.eVisualOverrideTypes.kVisualOverride_Alien, null);

			}

			// With no occult or alien look applied, one specific skin tone instance id still gets
			// the genie override.
			if (hasOccultApplied == false)
			{
				if(CASLogic.GetSingleton().SkinToneKey.InstanceId == 0xD6A6BE0673A460F8)
					SimIFace.World.ObjectSetVisualOverride(Proxy.ObjectId, eVisualOverrideTypes.kVisualOverride_Genie, null);
			}
		}

		/// <summary>
		/// Reapplies the visual overrides and rebuilds the wings. Random wings are chosen only when
		/// no wing type is stored yet.
		/// </summary>
		public void OnSimAddedToHousehold(int simIndex)
		{
			OccultTypes type = CASLogic.GetSingleton().CurrentOccultType;
			SetVisualOverride(type, CASLogic.GetSingleton().CurrentSimDescription.IsAlien);
			StopFairyVFX();
			if (type == OccultTypes.Fairy)
			{
				if (CASLogic.GetSingleton().CurrentWingType == WingTypes.None)
				{
					SetupRandomWingTypeAndColor();
				}

				StopFairyVFX();
				StartFairyVFX();
			}
		}

		/// <summary>
		/// Stops the wings first. SetWingColor then only caches the colour, since no effect exists,
		/// and SetWingType recreates the effect because mFairyVFX is null.
		/// </summary>
		void OnSimPreviewChange(int simIndex)
		{
			OccultTypes type = CASLogic.Instance.CurrentOccultType;
			StopFairyVFX();
			if (type == OccultTypes.Fairy)
			{
				SetWingColor(CASLogic.Instance.CurrentWingColor);
				SetWingType(CASLogic.Instance.CurrentWingType);
			}
		}
		#endregion

		public delegate void SimEventHandler(CASSim sender);

	}
}
