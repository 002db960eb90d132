/*
 * Tracks how dirty a game object is, from -100 (filthiest) to 0, and shows that level as a Clean,
 * Dirty or VeryDirty material. Use lowers the level through DirtyInc. A cleaning interaction calls
 * CleanStart and then CleanStop, which raises the level by the minutes elapsed. Each change passes
 * through MaterialChange, which swaps the material and creates or removes a broadcaster that hands
 * a complaint topic to nearby Sims. The level is saved and restored with ExportContent and
 * ImportContent, and generic clean, self-cleaning upgrade and debug interactions act on it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay;

namespace Sims3.Gameplay.ObjectComponents
{
	#region CleanableComponent
	public partial class CleanableComponent : StaticObjectComponent
	{
		#region LocalizationSupport
		private const  string sLocalizationKey = "Gameplay/ObjectComponents/CleanableComponent";
		static string LocalizeString(string name, params object[] parameters)
		{
			// Keys are built as "<component key>:<name>", so "ObjectDirty" resolves under the
			// CleanableComponent table.
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		public static string GreyedOutObjectDirtyText()
        {
            return LocalizeString("ObjectDirty");
        }
		#endregion

		/// <summary>
		/// MaterialChange assigns these states from the numeric level; comparisons elsewhere only
		/// test equality, but the stated order matches increasing dirt.
		/// </summary>
		public enum DirtyState
		{
			// Order is important  Clean < Dirty < VeryDirty
			Clean,
			Dirty,
			VeryDirty
		};

		/// <summary>
		/// Per-object tuning read in OnLoad. Levels run from -100 (mMaxDirty) up to 0, so the state
		/// thresholds are negative and ChangeToVeryDirtyState must be below ChangeToDirtyState for
		/// both states to be reachable. With the defaults a level below -30 is Dirty, below -60 is
		/// VeryDirty, and Clean is offered from -25 down.
		/// </summary>
		public class Tuning
		{
			[TunableComment("The value given when cleaning is completed by a neat Sim.  Should be greater than 0 which is what otehr sims clean to.")]
			public int PristineCleanValue = 30; //!!The value given when cleaning is completed by a neat Sim.
			[TunableComment("Dirty level (Dirty Level range is -100 to 0)that will turn on the model's dirty state.")]
			public int ChangeToDirtyState = -30;
			[TunableComment("Dirty level that will turn on the model's very dirty state.")]
			public int ChangeToVeryDirtyState = -60;
			[TunableComment("The amount that get's subtracted from the dirty level each time the object is used.")]
			public int DirtyIncPerUse = 5;
			[TunableComment("Dirty level of the object when Clean becomes available.")]
			public int DirtyThreshold = -25;
			[TunableComment("The amount that gets added to the dirty level every minute while cleaning.")]
			public float CleanDirtyDecPerMinute = 5f;
			public Handiness.UpgradeTuning UpgradeSelfCleaning = new Handiness.UpgradeTuning();
		}

		/// <summary>
		/// Fun motive rate handed to a slob's cleaning interaction through CleanStressPerHour.
		/// </summary>
		[Tunable]
		static int kCleanStressPerHour = 5;

		/// <summary>
		/// Applied in DirtyInc; with the default DirtyIncPerUse of 5 a neat user lowers the level
		/// by 4 instead of 5.
		/// </summary>
		[Tunable, TunableComment("Multiplier used on the tuned dirty increment for the object if your sim has the neat trait.  Typically this is less than 1.")]
		static float kDirtyIncNeatMultiplier = 0.8f;
		/// <summary>
		/// With the default DirtyIncPerUse of 5 a slob user lowers the level by 6. Neat is tested
		/// first, so a user with both traits gets the neat multiplier.
		/// </summary>
		[Tunable, TunableComment("Multiplier used on the tuned dirty increment for the object if your sim has the slob trait.  Typically this is greater than 1.")]
		static float kDirtyIncSlobMultiplier = 1.2f;

		/// <summary>
		/// Floor for GetCleaningTime, so even a barely dirty or pristine object shows a cleaning
		/// duration of at least this many minutes.
		/// </summary>
		[Tunable, TunableComment("The minimum cleaning time (in minutes)")]
		static float kMinCleaningTime = 10.0f;

		[Tunable, TunableComment("Glow on progress meter during cleaning. (None, Weak, Strong)")]
		static ProgressMeter.GlowType kCleaningGlow = ProgressMeter.GlowType.Weak;

		[Tunable, TunableComment("Autonomy scoring multiplier for the admonish buff.")]
		static float kCleaningScoringMultiplierForAdmonish = 1.5f;

		[Tunable, TunableComment("Broadcaster for dirty broadcaster")]
		static ReactionBroadcasterParams kDirtyBroadcasterParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Property-stream keys used by ExportContent and ImportContent; both methods must use the
		/// same pair or a saved level is not found on import.
		/// </summary>
		private const uint kCleanableComponentKey = 0x608ce2e;
		private const uint kDirtyLevelKey = 0x608ce81;

		/// <summary>
		/// Current dirt: 0 is clean, negative is dirtier, bounded below by mMaxDirty. It goes above
		/// 0 only when a neat Sim finishes a clean.
		/// </summary>
		protected float mDirtyLevel = 0.0f;
		public const float mMaxDirty = -100;
		public const float mMaxClean = 0.0f;
		/// <summary>
		/// Set by CleanStart and read by CleanStop to measure the minutes spent cleaning.
		/// </summary>
		DateAndTime mStart;
		/// <summary>
		/// Fun motive delta added in CleanStart for a slob and removed in CleanStop. Since this
		/// field and mStart hold one session, a second CleanStart on the same component overwrites
		/// them.
		/// </summary>
		MotiveDelta deltaHandle = null;
		/// <summary>
		/// Last state chosen by MaterialChange; it lags mDirtyLevel while the owner is charred or
		/// when a lighter change is skipped.
		/// </summary>
		DirtyState mVisualDirtyState = DirtyState.Clean;
		/// <summary>
		/// Stays null with the parameterless constructor until OnLoad finds tuning. Most members
		/// read it without a null check.
		/// </summary>
		protected CleanableComponent.Tuning mTuning = null;

		ReactionBroadcaster mDirtyBroadcaster = null;

		public int CleanStressPerHour
		{
			get { return kCleanStressPerHour; }
		}

		public override System.Type BaseType
		{
			get { return typeof(CleanableComponent); }
		}

		public bool NeedsToBeCleaned
		{
			// Can be true while the object still looks clean: with default tuning a level of -26
			// is at or below the -25 threshold but not below -30. A positive pristine level such
			// as 30 returns false unless the visual state lags.
			get { return VisuallyDirty || (mDirtyLevel<=mTuning.DirtyThreshold); }
		}

		public bool VisuallyDirty
		{
			get { return mVisualDirtyState!=DirtyState.Clean; }
		}

		public DirtyState VisualDirtyState
		{
			get { return mVisualDirtyState; }
		}

		public float DirtyLevel
		{
			get { return mDirtyLevel; }
		}

		public CleanableComponent()
		{
		}

		public CleanableComponent(GameObject o, CleanableComponent.Tuning tuningData) : base(o)
		{
			mTuning = tuningData;
		}

		public override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{		
			debugInteractions.Add(DEBUG_ForceDirty.Singleton);
			debugInteractions.Add(DEBUG_ForceAllDirty.Singleton);
			debugInteractions.Add(DEBUG_ForceAllDirtyAndCallMaid.Singleton);
			debugInteractions.Add(DEBUG_ForceSemiDirty.Singleton);
			debugInteractions.Add(DEBUG_ForceClean.Singleton);
			debugInteractions.Add(DEBUG_ForceAllClean.Singleton);
		}

		public override void OnLoad()
		{
			// Looks up a public "CleanableTuning" property on the owning script object by
			// reflection and takes its value as tuning. If the property is absent, mTuning keeps
			// whatever the constructor set.
			PropertyInfo prop = mScriptObject.GetType().GetProperty("CleanableTuning");
			if (prop != null)
			{
				object obj = prop.GetGetMethod().Invoke(mScriptObject, null);
				mTuning = (CleanableComponent.Tuning)obj;
			}
		}

		//! Should be overridden in derived classes!!!
		public virtual void SelfClean ()
		{
			// The base version just resets to fully clean; derived components may override it.
			// DirtyInc, DirtyIncFishtank and the Force Clean debug interaction call this method.
			ForceClean ();
		}

		//----------------------------------------------------------------
		// DirtyStateChanged ()
		//----------------------------------------------------------------
		public virtual void DirtyStateChanged ()
		{
			// Dirty and VeryDirty both keep a complaint broadcaster alive. Since MaterialChange
			// calls this on every update, the broadcaster methods rely on their own null checks to
			// avoid duplicates or double disposal.
			if ( mVisualDirtyState == DirtyState.VeryDirty )
				CreateDirtyReactionBroadcaster();
			else if ( mVisualDirtyState == DirtyState.Dirty )
				CreateDirtyReactionBroadcaster();
			else if ( mVisualDirtyState == DirtyState.Clean )
				RemoveDirtyReactionBroadcaster();
		}

		//----------------------------------------------------
		//	SetVisualState ()
		//----------------------------------------------------
		public virtual void SetVisualState (DirtyState state)
		{
			// Each state maps to a named material on the owner; any other value leaves the
			// material unchanged.
			switch ( state ) 
			{
				case DirtyState.Clean:
					Owner.SetMaterial ("Default");
					break;
				case DirtyState.Dirty:
					Owner.SetMaterial ("Dirty");
					break;
				case DirtyState.VeryDirty:
					Owner.SetMaterial ("VeryDirty");
					break;
			}
		}

		public void DirtyInc(IActor a)
		{
			// A null actor or a Sim with MakesNoMesses adds no dirt, but the self-clean check
			// below still runs. ForceDirty, ForceSemiDirty and CopyDirtyState rely on this by
			// passing null.
			if (a!=null && a.TraitManager.HasElement(TraitNames.MakesNoMesses)==false)
			{
				if (mDirtyLevel > mMaxDirty)
				{
					float inc = mTuning.DirtyIncPerUse;

					// Adjust the object dirtiness for sims with these traits
					if (a.TraitManager.HasElement(TraitNames.Neat) || a.TraitManager.HasElement(TraitNames.NeatPet))
					{
						// Neat sims ensure the objects they use are clean when they are done
						inc *= kDirtyIncNeatMultiplier;
					}
					else if (a.TraitManager.HasElement(TraitNames.Slob) || a.TraitManager.HasElement(TraitNames.PiggyPet))
					{
						// Slob sims leave a mess when they use objects
						inc *= kDirtyIncSlobMultiplier;
					}

					// The party multiplier applies on top of the trait multiplier. For example 5 ×
					// 1.2 for a slob, then multiplied again during a party.
					if (GameUtils.IsInstalled(ProductVersion.EP5) && WildParty.IsObjectInvolvedInAParty(mScriptObject))
					{
						inc *= WildParty.kDirtinessMultiplier;
					}

					// The level is clamped at mMaxDirty. MaterialChange(false) can then only move
					// the look toward dirtier: from Dirty, a level of -40 keeps Dirty, and only
					// dropping below -60 changes it to VeryDirty.
					mDirtyLevel -= inc;
					if (mDirtyLevel < mMaxDirty)
					{
						mDirtyLevel = mMaxDirty;
					}
					MaterialChange(false);
				}
			}

			// If durability==1 do a SelfClean()
			if (NeedsToBeCleaned && (((mScriptObject.Upgradable!=null) && mScriptObject.Upgradable.SelfCleaning) || mScriptObject.SculptureComponent!=null))
			{
				// Runs whenever the object needs cleaning and has the self-cleaning upgrade or a
				// sculpture component. This also covers a level already at the maximum, where no
				// dirt was added.
				SelfClean();
			}
		}

		public void DirtyIncFishtank() // This should not get added to Owner's InitialInteractions.
		{
			// Same as DirtyInc without actor traits, party scaling or the sculpture case; every
			// call lowers the level by the plain DirtyIncPerUse.
			if (mDirtyLevel > mMaxDirty)
			{
				float inc = mTuning.DirtyIncPerUse;
				mDirtyLevel -= inc;
				if (mDirtyLevel < mMaxDirty)
				{
					mDirtyLevel = mMaxDirty;
				}
				MaterialChange(false);
			}

			// If durability==1 do a SelfClean()
			if (NeedsToBeCleaned && (mScriptObject.Upgradable != null && mScriptObject.Upgradable.SelfCleaning))
			{
				SelfClean();
			}
		}

		//--------------------------------------------------------------
		// CleanStart ()
		//		Should be called from the CleanBase.OnPerfromStart() method.
		//--------------------------------------------------------------
		public void CleanStart (InteractionInstance instance)
		{
			// Must run before CleanStop, which reads mStart and deltaHandle. Stages are configured
			// on the target's cleanable component before StartStages so the timed stage uses the
			// current cleaning time. mStart is taken after the stages start.
			Sim sim = instance.InstanceActor;

			// Add moteve delta if this Sim has Slob trait
			if (sim.TraitManager.HasElement(TraitNames.Slob))
				deltaHandle = instance.AddMotiveDelta (CommodityKind.Fun, CleanStressPerHour, true, true);
			CleanableComponent cleanableComponent = instance.Target.Cleanable;
			if (cleanableComponent!=null)
			{
				cleanableComponent.ConfigureStages (instance);
			}
			instance.StartStages();

			mStart = SimClock.CurrentTime ();

			// An absent-minded Sim may get an alarm, with a random Gaussian delay in minutes, that
			// calls its absent-minded cleaning delegate. The alarm is dropped on reset.
			if (sim.TraitManager.HasElement(TraitNames.AbsentMinded) && RandomUtil.RandomChance01(TraitTuning.AbsentMindedTraitSimChanceToIdleWhileCleaning))
			{
				float frequency = RandomUtil.RandomFloatGaussianDistribution(TraitTuning.AbsentMindedTraitSimCleanIdleFrequencyStart, TraitTuning.AbsentMindedTraitSimCleanIdleFrequencyEnd);
				sim.AddAlarm(frequency, TimeUnit.Minutes, new AlarmTimerCallback(sim.AbsentMindedCleanDelegate), "Absent-Minded Trait: Cleaning", AlarmType.DeleteOnReset);
			}

			//should only be used by TidyUp currently. Allows different motives to be given to sims based on
			// different scenarios
			ICleaningInteractionDefinition customRoleDequeueClean = instance.InteractionDefinition as CleanableComponent.ICleaningInteractionDefinition;
			if ( customRoleDequeueClean != null )
				customRoleDequeueClean.SetFunMotive(instance.InstanceActor, instance);

			// The meter's duration comes from GetCleaningTime. For example, a level of -60 at 5
			// per minute shows 12 minutes.
			ProgressMeter.ShowProgressMeter(sim, 0, kCleaningGlow, GetCleaningTime(sim));
		}

		//--------------------------------------------------------------
		// CleanStop ()
		//		Should be called from the CleanBase.OnPerformCompleted() method.
		//--------------------------------------------------------------
		public void CleanStop (InteractionInstance instance)
		{
			// Credits cleaning by elapsed time rather than by stage completion. For example,
			// starting at -60 and stopping after 8 minutes at 5 per minute gives -20. That is not
			// finished, and MaterialChange(true) then shows Clean because -20 is not below -30.
			// After 12 minutes or more the level caps at exactly 0 and counts as finished.
			Sim sim = instance.InstanceActor;

			// Remove moteve delta if this Sim has Slob trait
			instance.RemoveMotiveDelta(deltaHandle);
			deltaHandle = null;

			// Compute the elapsed time since we began cleaning
			float cleaningTime = SimClock.ElapsedTime (TimeUnit.Minutes, mStart);
			mDirtyLevel += GetCleanDirtyDecPerMinute(sim) * cleaningTime;
			mDirtyLevel = Math.Min (mDirtyLevel, 0.0f);

			// Exact equality works because the Math.Min above pins any overshoot to 0.0.
			bool finishedObject = mDirtyLevel==0.0f;

			if (finishedObject && sim.LotCurrent!=null && sim.LotCurrent.Household!=null && sim.LotCurrent.Household.IsActive)
			{
				ActiveTopic.AddToSim(sim, "Thank For Cleaning");
			}

			// Let lot decorator know that we cleaned this object
			EventTracker.SendEvent(EventTypeId.kCleanedObject, instance.InstanceActor, instance.Target);

			ProgressMeter.HideProgressMeter (sim, finishedObject);

			if (finishedObject)
			{
				if (sim.TraitManager.HasElement(TraitNames.Neat))
				{
					// A neat Sim leaves the level positive, 30 by default, so later uses take
					// longer to make the object need cleaning again.
					mDirtyLevel = mTuning.PristineCleanValue;
				}

				// Passing true lets the look step back down from Dirty or VeryDirty to whatever
				// the new level warrants.
				MaterialChange (true);

				EventTracker.SendEvent (EventTypeId.kCleanedOrThrewAwayObject);

				IMinorPetTerrarium terrarium = Owner as IMinorPetTerrarium;
				if (terrarium != null)
				{
					EventTracker.SendEvent(EventTypeId.kCleanMinorPet, sim);
				}
			}
			else
			{
				MaterialChange (true);
			}

			// This is done only if the Sim is doing the task freely (not on potty or commanded or asleep).
			if (sim.CanBePunished && (cleaningTime >= Punishment.kAbsolvingCleanTime))
			{
				Punishment.ApplyAbsolvingActionToSim(sim, Punishment.AbsolvingActionType.CleaningHouseholdObjects);
			}
		}

        //_______________________________________________________________
        //
        // CopyDirtyState - gives this object obj's dirt level; only BuyModeSuite's swap task calls it, for the unit it swaps in.
        //
        //_______________________________________________________________
        public void CopyDirtyState( IGameObject obj )
        {
            // An object with no cleanable component leaves this one unchanged. After copying,
            // DirtyInc(null) adds no dirt but triggers a self-clean if this unit qualifies.
            CleanableComponent cleanable = obj.Cleanable;
            if ( cleanable == null )
                return;

            mDirtyLevel = cleanable.DirtyLevel;
            MaterialChange( true );
            DirtyInc( null );
        }

		public void ForceDirty()
		{
			// DirtyInc(null) afterwards adds nothing but lets a self-cleaning or sculpture object
			// clean itself straight away.
			mDirtyLevel = mMaxDirty;
			MaterialChange (true);
			DirtyInc (null);
		}

		public void ForceSemiDirty()
		{
			// One below the Dirty threshold: with defaults -31, which is Dirty but not VeryDirty
			// (-31 is not below -60).
			mDirtyLevel = mTuning.ChangeToDirtyState - 1;
			MaterialChange (true);
			DirtyInc (null);
		}

		public virtual void ForceClean()
		{
			// Resets to 0 even from a pristine positive level, so a neat Sim's bonus is lost.
			mDirtyLevel = 0.0f;
			MaterialChange (true);
		}

		public float GetCleaningTime(IActor actor)
		{
			// This would be negative dirtyLevel/positive dirt dec per minute, which = a positive time.
			float time = -mDirtyLevel / GetCleanDirtyDecPerMinute(actor);
			if (time < kMinCleaningTime)
			{
				time = kMinCleaningTime;
			}
			return time;
		}

		private void MaterialChange(bool checkAllStates)
		{
			// A charred owner keeps its material and broadcaster; the level still changes, so the
			// look can lag the level until a later call after the owner is no longer charred.
			if (Owner.Charred)
			{
				return; // Let this weird alter always be dirty charred item low hanging fruit stuff happen
			}
			// VeryDirty is always applied. Lighter states are set only when checkAllStates is true
			// or the object currently looks clean, so use can darken the look but only cleaning,
			// forcing or import can lighten it.
			if (mDirtyLevel<mTuning.ChangeToVeryDirtyState)
			{
				mVisualDirtyState = DirtyState.VeryDirty;
				SetVisualState (mVisualDirtyState);
				DirtyStateChanged ();
			}
			else if (checkAllStates || mVisualDirtyState==DirtyState.Clean)
			{
				if (mDirtyLevel<mTuning.ChangeToDirtyState)
				{
					mVisualDirtyState = DirtyState.Dirty;
					SetVisualState (mVisualDirtyState);
					DirtyStateChanged ();
				}
				else
				{
					mVisualDirtyState = DirtyState.Clean;
					SetVisualState (mVisualDirtyState);
					DirtyStateChanged ();
				}
			}
		}


		private float GetCleanDirtyDecPerMinute(IActor actor)
		{
			float decrementPerMinute = (float)mTuning.CleanDirtyDecPerMinute;
			// A speedy cleaner's rate is scaled, which shortens GetCleaningTime and increases the
			// dirt removed per minute in CleanStop.
			if (actor.TraitManager.HasElement(TraitNames.SpeedyCleaner))
			{
				decrementPerMinute *= TraitTuning.SpeedyCleanerCleanTimeMultiplier;
			}
			return decrementPerMinute;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			// Writes the level as one float inside its own child block, which ImportContent reads
			// back by the same keys.
			IPropertyStreamWriter cleanableWriter = writer.CreateChild(kCleanableComponentKey);

			cleanableWriter.WriteFloat(kDirtyLevelKey, mDirtyLevel);

			writer.CommitChild();
			
			return true;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			IPropertyStreamReader cleanableReader = reader.GetChild(kCleanableComponentKey);

			if (cleanableReader != null)
			{
				// When the child block is absent the current level is kept.
				cleanableReader.ReadFloat(kDirtyLevelKey, out mDirtyLevel, 0f);
			}

			// The imported level is clamped to -100..0, so a saved pristine positive level comes
			// back as 0. MaterialChange(true) then rebuilds the look from scratch.
			if (mDirtyLevel < CleanableComponent.mMaxDirty) // min
			{
				mDirtyLevel = CleanableComponent.mMaxDirty;
			}
			else if (mDirtyLevel > 0f) // max
			{
				mDirtyLevel = 0f;
			}

			MaterialChange(true);

			return true;
		}

		private void CreateDirtyReactionBroadcaster()
		{
			// The null check ensures one broadcaster per component, even though DirtyStateChanged
			// calls this on every dirty update.
			if (mDirtyBroadcaster == null)
			{
				mDirtyBroadcaster = new ReactionBroadcaster(mScriptObject, kDirtyBroadcasterParams, AddDirtyTopic);
			}
		}

		private void AddDirtyTopic(Sim sim, ReactionBroadcaster broadcaster)
		{
			GameObject gameObject = broadcaster.BroadcastingObject as GameObject;
			// Objects whose DirtyTopic is null broadcast but give no topic; otherwise the Sim gets
			// "Complain About Dirty " followed by the returned text.
			string dirtyTopic = gameObject.DirtyTopic();

			if (dirtyTopic != null)
			{
				string topicName = "Complain About Dirty " + dirtyTopic;
				ActiveTopic.AddToSim(sim, topicName, null);
			}
		}

		private void RemoveDirtyReactionBroadcaster()
		{
			if (mDirtyBroadcaster != null)
			{
				// Disposal and clearing the field let a later dirty state create a fresh
				// broadcaster.
				mDirtyBroadcaster.Dispose();
				mDirtyBroadcaster = null;
			}
		}

		public void ConfigureStages(InteractionInstance inst)
		{
			// Replaces any existing stages with one timed stage whose length is the actor's
			// GetCleaningTime at this moment.
			TimedStage stage = new TimedStage (inst.GetInteractionName(), GetCleaningTime(inst.InstanceActor), false, true, true);
			inst.Stages = new List<Stage> (new Stage[] {stage});
		}



		/// <summary>
		/// A Sim on butler service scores 1, or 0 while the target is prepared food younger than
		/// the butler's waiting time. Any other Sim falls through to CleaningScoringFunction.
		/// </summary>
		[ScoringFunction]
		public static float PutAwayLeftOversScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
		{
			if ( Actor.IsPerformingAnyServiceOfType(ServiceType.Butler) )
			{
				IPreparedFood preparedFood = interactionObjectPair.Target as IPreparedFood;
				if ( preparedFood != null )
				{
					float mStart = SimClock.ElapsedTime(TimeUnit.Minutes);
					if ( (mStart - preparedFood.TimeOfCreation) <= Butler.TimeWaitBeforePutawayLeftovers )
						return 0;
				}
				return 1;
			}
			else
				return CleaningScoringFunction(Actor, interactionObjectPair);
		}

		/// <summary>
		/// Returns 0 unless one of the listed cases applies. The case might be the Sim's home lot,
		/// a neat trait, cleaning service, a firefighter motive, servitude, an imaginary friend who
		/// is not real, or an ongoing clean. In that case it returns 1, or 1.5 when admonished.
		/// </summary>
		[ScoringFunction]
		public static float CleaningScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
		{
			float scoringValue;
			if ( Actor.BuffManager.HasElement(BuffNames.Admonished) )
				scoringValue = kCleaningScoringMultiplierForAdmonish;
			else
				scoringValue = 1;
			if ( Actor.LotHome == interactionObjectPair.Target.LotCurrent )
				return scoringValue;

			if ( Actor.TraitManager.HasElement(TraitNames.Neat) )
				return scoringValue;

			if ( Actor.IsPerformingAnyServiceOfType(Services.ServiceType.CleaningServices) )
				return scoringValue;

			if ( Actor.Motives.HasMotive(CommodityKind.BeScenarioFirefighter) )
				return scoringValue;

			if ( Actor.BuffManager.HasElement(BuffNames.Servitude) )
				return scoringValue;

			OccultImaginaryFriend instance;
			if ( OccultImaginaryFriend.TryGetOccultFromSim(Actor, out instance) && !instance.IsReal )
				return scoringValue;

			if (Actor.CurrentInteraction is Sim.CleanSomething || Actor.CurrentInteraction is OccultImaginaryFriend.ImaginaryFriendCleanHouse)
				return scoringValue;

			return 0;
		}

		#region Interaction<Sim, TObject>
		public abstract class Clean<TObject> : Interaction<Sim, TObject>
		where TObject : class, IGameObject
		{
			protected new class Definition<TInteraction> : InteractionDefinition<Sim, TObject, TInteraction>, ICleaningInteractionDefinition, INeatUsableWhileObjectIsDirty
			where TInteraction : InteractionInstance, new()
			{
				protected override bool Test(Sim actor, TObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Expects the target to have a cleanable component. Slobs are never offered
					// this autonomously, but can still be directed to it. A broken object, or one
					// that does not need cleaning, is never offered.
					RepairableComponent repairableComponent = target.Repairable;

					if (isAutonomous && actor.TraitManager.HasElement(TraitNames.Slob))
					{
						return false;
					}

					if (repairableComponent!=null && repairableComponent.Broken)
					{
						return false;
					}

					if (target.Cleanable.NeedsToBeCleaned==false)
					{
						return false;
					}

					if (!target.IsServiceableBySim(actor))
					{
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, TObject target, InteractionObjectPair iop)
				{
					// Neat Sims see the pristine-clean name, matching CleanStop raising their
					// result to PristineCleanValue.
					if (actor.TraitManager.HasElement(TraitNames.Neat))
					{
						return LocalizeString("CleanToPristine");
					}
					else
					{
						return LocalizeString("CleanInteractionName");
					}
				}

				//--------------------------------------------------------------
				// SetFunMotive()
				//		Currently only used by TidyUp.
				//--------------------------------------------------------------
				public void SetFunMotive(Sim actor, InteractionInstance interaction)
				{
					// Called by CleanStart when the definition implements
					// ICleaningInteractionDefinition; every Clean definition does.
					TraitFunctions.SetFunMotive(actor, interaction);
				}
			}
		}

		/// <summary>
		/// Marker interface with no members; it is implemented through
		/// ICleaningInteractionDefinition.
		/// </summary>
		public interface INeatUsableWhileObjectIsDirty
		{
		}

		public interface ICleaningInteractionDefinition : INeatUsableWhileObjectIsDirty
		{
			void SetFunMotive(Sim actor, InteractionInstance interaction);
		}
		#endregion
		#region UpgradeCleaning<TObject>
		public abstract class UpgradeSelfCleaning<TObject> : Interaction<Sim, TObject>, IOutfitChangeInteraction
		where TObject : GameObject
		{
			public override void ConfigureInteraction()
			{
				// Stages come from the owner's cleanable tuning, so the cleanable component must
				// have its tuning loaded before this interaction is configured.
				Target.Upgradable.ConfigureStages(this, Target.Cleanable.mTuning.UpgradeSelfCleaning, Upgrade.SelfCleaning);
			}

			Sim.SwitchOutfitHelper mSwitchOutfitHelper;

			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return mSwitchOutfitHelper;
				}
				set
				{
					// Assigning a different helper disposes the previous one; assigning the same
					// instance does nothing.
					if (mSwitchOutfitHelper != value)
					{
						if (mSwitchOutfitHelper != null)
						{
							mSwitchOutfitHelper.Dispose();
						}
						mSwitchOutfitHelper = value;
					}
				}
			}

			public override void Cleanup()
			{
				// Setting the property to null disposes any remaining outfit helper before the
				// base cleanup runs.
				SwitchOutfitHelper = null;
				base.Cleanup();
			}

			public Handiness.UpgradeTuning UpgradeTuning
			{
				get
				{
					return Target.Cleanable.mTuning.UpgradeSelfCleaning;
				}
			}

			protected abstract new class Definition<TInteraction> : InteractionDefinition<Sim, TObject, TInteraction>
			where TInteraction : InteractionInstance, new()
			{
				protected override bool Test(Sim a, TObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Not offered on broken objects or on objects that already have the
					// self-cleaning upgrade. Like the run path, it expects an upgradable
					// component.
					RepairableComponent RepairableComponent = target.Repairable;
					if (RepairableComponent != null && RepairableComponent.Broken == true)
					{
						return false;
					}
					if (target.Upgradable.SelfCleaning == true)
					{
						return false;
					}

					return true;
				}
			}
		}
		#endregion

		public class DEBUG_ForceDirty : ImmediateInteraction<IActor, GameObject>
		{
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<IActor, GameObject, DEBUG_ForceDirty>
			{
                protected override string GetInteractionName(IActor a, GameObject target, InteractionObjectPair interaction)
				{
					return "Force Dirty";
				}

                protected override bool Test(IActor a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Hidden once the object already looks very dirty; ForceDirty drops the level
					// to -100.
					return (target.Cleanable.VisualDirtyState != DirtyState.VeryDirty);
				}
			}

			protected override bool Run()
			{
				Target.Cleanable.ForceDirty();
				return true;
			}
		}

		public class DEBUG_ForceAllDirty : ImmediateInteraction<IActor, GameObject>
		{
            public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<IActor, GameObject, DEBUG_ForceAllDirty>
			{
				protected override string GetInteractionName(IActor a, GameObject target, InteractionObjectPair interaction)
				{
					return "Force All Dirty";
				}
				
				protected override bool Test(IActor a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			protected override bool Run()
			{
				// Objects in use are skipped, so a Sim's current object keeps its level.
				GameObject[] objects = Queries.GetObjects<GameObject>(Target.LotCurrent);
				foreach (GameObject o in objects)
				{
					if (!o.InUse && o.Cleanable!=null)
					{
						o.Cleanable.ForceDirty();
					}
				}

				return true;
			}
		}

		public class DEBUG_ForceAllDirtyAndCallMaid : ImmediateInteraction<IActor, GameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			sealed class Definition : ActorlessInteractionDefinition<IActor, GameObject, DEBUG_ForceAllDirtyAndCallMaid>
			{
				protected override string GetInteractionName(IActor a, GameObject target, InteractionObjectPair interaction)
				{
					return "Force All Dirty & Schedule Maid";
				}

				protected override bool Test(IActor a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			protected override bool Run()
			{
				GameObject[] objects = Queries.GetObjects<GameObject>(Target.LotCurrent);
				foreach (GameObject o in objects)
				{
					if (!o.InUse && o.Cleanable != null)
					{
						o.Cleanable.ForceDirty();
					}
				}

				// Dirt is applied even when no maid exists; the false result only reports that no
				// service request was made.
				Maid maid = Maid.Instance;
				if (maid != null)
				{
					// The maid request is made for the target's lot on behalf of the currently
					// selected Sim.
					maid.MakeServiceRequest(Target.LotCurrent, true, PlumbBob.SelectedActor.ObjectId);
					return true;
				}

				return false;
			}
		}

		public class DEBUG_ForceSemiDirty : ImmediateInteraction<IActor, GameObject>
		{
            public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<IActor, GameObject, DEBUG_ForceSemiDirty>
			{
				protected override string GetInteractionName(IActor a, GameObject target, InteractionObjectPair interaction)
				{
					return "Force Semi Dirty";
				}
				protected override bool Test(IActor a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Hidden only when the object already shows Dirty; from VeryDirty this can
					// lighten it to -31.
					return (target.Cleanable.VisualDirtyState != DirtyState.Dirty);
				}
			}

			protected override bool Run()
			{
				Target.Cleanable.ForceSemiDirty();
				return true;
			}
		}

		public class DEBUG_ForceClean : ImmediateInteraction<IActor, IGameObject>
		{
            public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<IActor, IGameObject, DEBUG_ForceClean>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "Force Clean";
				}
				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Calls SelfClean rather than ForceClean, so a component that overrides
					// SelfClean decides how it is cleaned.
					return target.Cleanable.NeedsToBeCleaned;
				}
			}

			protected override bool Run()
			{
				Target.Cleanable.SelfClean();
				return true;
			}
		}

		public class DEBUG_ForceAllClean : ImmediateInteraction<IActor, GameObject>
		{
            public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<IActor, GameObject, DEBUG_ForceAllClean>
			{
				protected override string GetInteractionName(IActor a, GameObject target, InteractionObjectPair interaction)
				{
					return "Force All Clean";
				}
				protected override bool Test(IActor a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			protected override bool Run()
			{
				// Unlike Force All Dirty, objects in use are not skipped, and ForceClean is called
				// directly rather than SelfClean.
				GameObject[] objects = Queries.GetObjects<GameObject>(Target.LotCurrent);
				foreach (GameObject o in objects)
				{
					if (o.Cleanable!=null)
					{
						o.Cleanable.ForceClean();
					}
				}
				return true;
			}
		}
	}
	#endregion
}
