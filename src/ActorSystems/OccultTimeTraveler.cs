/*
 * Defines the Time Traveler occult type and two solo interactions that only Sims with that occult
 * can run. When the occult is added, OnAddition ends any midlife crisis and can dress the Sim in
 * an age- and gender-specific uniform with a tuned body shape. On an addition that is not a
 * restore, it also switches off ageing and replaces all traits with a fixed set plus a hidden
 * marker trait. A live Sim then goes through SetupInstantiatedSim to refresh the HUD and gain the
 * conversation topic, which OnRemoval takes away again along with the motive, outfit, ageing lock
 * and hidden trait. The scan and almanac interactions each run an animation loop for a randomly
 * chosen length.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems {
   public class OccultTimeTraveler : OccultBaseClass {
		#region Tuning
		/// <summary>
		/// Applied in this order by OnAddition, after every existing trait is removed, and only
		/// when fromRestore is false.
		/// </summary>
		[Tunable, TunableComment("Traits that will be assigned to the TimeTraveler.")]
		private static TraitNames[] kRequiredTraits = new TraitNames[] { 
			TraitNames.Kleptomaniac,
			TraitNames.Brave,
			TraitNames.Genius,
			TraitNames.Childish,
			TraitNames.AbsentMinded,
			TraitNames.Lucky
		};
		
		/// <summary>
		/// Passed as is to ForceSetBodyShape.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0 - 1.0f  Description:  The body shape value for Weight.")]
      	private static float kTimeTravelerWeightMorph = 0.5f;

		/// <summary>
		/// Passed together with kTimeTravelerWeightMorph to ForceSetBodyShape, and only when
		/// OnAddition is asked to add the outfit.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0 - 1.0f  Description:  The body shape value for Fitness.")]
      	private static float kTimeTravelerFitnessMorph = 0.5f;
		#endregion

      /// <summary>
      /// The live Sim for the description, or null when none is instantiated; FixUpOccult binds it
      /// again.
      /// </summary>
      private Sim mOwningSim;

      public OccultTimeTraveler() {}

      public override OccultTypes ClassOccultType {
         get {
            return OccultTypes.TimeTraveler;
         }
      }

      #region Occult Overrides
      /// <summary>
      /// Adds the basic functionality and logic for this Occult type on the Sim.
      /// </summary>
      /// <param name="simDes">The Sim description to which the Sim is transforming.</param>
      public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore) {
         // CreatedSim can be null, so each later use of mOwningSim in this method is guarded.
         mOwningSim = simDes.CreatedSim;
		 
         // Kill the midlife crisis.
         if (simDes.MidlifeCrisisManager != null) {
            simDes.MidlifeCrisisManager.ForceEndCrisis(true);
         }

         if (addOutfit) {
            // The uniform name comes from age and gender, so an adult male gets "amTimeTraveler";
            // it is overlaid on the Everyday outfit using the Sim's own skin tone index.
            OverlayUniform(simDes, CreateUniformName(simDes.Age, simDes.Gender), ProductVersion.EP11, OutfitCategories.Everyday, CASSkinTones.All, simDes.SkinToneIndex);
			 if (mOwningSim != null) {
			 	mOwningSim.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);
			 }
			 simDes.ForceSetBodyShape(kTimeTravelerWeightMorph, kTimeTravelerFitnessMorph);
		 }

         // On restore, the stored traits and ageing flag are left as they are, so the trait list
         // isn't wiped a second time.
         if (!fromRestore) {
            simDes.AgingEnabled = false;
			
            if (simDes.TraitManager != null) {
               // Existing traits are cleared first, so only the tuned set plus the hidden marker
               // trait remains.
               simDes.TraitManager.RemoveAllElements();
               foreach (TraitNames traitName in kRequiredTraits) {
                  Trait trait = TraitManager.GetTraitFromDictionary(traitName);
                  simDes.AddTrait(trait);
               }
                simDes.TraitManager.AddHiddenElement(TraitNames.TimeTravelerHiddenTrait);
            }
         }

         if (mOwningSim != null) {
		 	if (!fromRestore) {
             	// Motives and conversation topics are rebuilt here because the traits and occult
             	// have just changed.
             	mOwningSim.Autonomy.RecreateAllMotives();
                mOwningSim.SocialComponent.UpdateTopicsForTraits();
			}
            SetupInstantiatedSim(mOwningSim);
         }
      }
      #endregion

      /// <summary>
      /// Runs for a live Sim carrying this occult. After base setup it tells the HUD the appearance
      /// changed, when a HUD model exists, and adds the "Time Traveler" conversation topic.
      /// </summary>
      public override void SetupInstantiatedSim(Sim owningSim) {
         base.SetupInstantiatedSim(owningSim);
		 HudModel HudModel = (HudModel)Responder.Instance.HudModel;
            if (HudModel != null) {
             HudModel.OnSimAppearanceChanged(owningSim.ObjectId);
         }
         ActiveTopic.AddToSim(owningSim, "Time Traveler");
      }

      /// <summary>
      /// Only rebinds mOwningSim to the description's current Sim; traits, outfit and motives are
      /// left untouched.
      /// </summary>
      public override void FixUpOccult(SimDescription simDescription) {    
         mOwningSim = simDescription.CreatedSim;
      }

      public override void OnRemoval(SimDescription simDes) {
         Sim simInstance = simDes.CreatedSim;
         // Drops the first Everyday outfit; the switch further down then refreshes a live Sim's
         // Everyday look.
         simDes.RemoveOutfit(OutfitCategories.Everyday, 0, true);
         // Ageing comes back and the hidden trait goes, but the other traits set on addition stay.
         simDes.AgingEnabled = true;
         if (simDes.TraitManager != null) {
            simDes.TraitManager.RemoveElement(TraitNames.TimeTravelerHiddenTrait);
         }
         
		 if (simInstance != null) {
            simInstance.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);
		 	
         	HudModel HudModel = (HudModel)Responder.Instance.HudModel;
            if (HudModel != null) {
				HudModel.OnSimAppearanceChanged(simInstance.ObjectId);
			}

            // Motive and topic exist only on a live Sim, so they are removed only
            // when one is present.
            simInstance.Motives.RemoveMotive(CommodityKind.BeTimeTraveler);
            ActiveTopic.RemoveTopicFromSim(simInstance, "Time Traveler");
		 }
      }

      public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info) {
         // Reports this occult's type and keeps the gender icon visible in the Sim's info.
         info.OccultType = ClassOccultType;
         info.ShowGenderIcon = true;
      }
      
      public override void CreateMotives(Sim sim, InteractionScorer scorer) {
         // Gives the Sim the BeTimeTraveler motive, the same one OnRemoval takes away.
         sim.Motives.CreateMotive(CommodityKind.BeTimeTraveler);
      }

      public static SimOutfit CreateTimeTravelerUniform(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags) {
         return CreateUniform(CreateUniformName(ageFlags, genderFlags), ageFlags, ProductVersion.EP11, default(CASSkinTones), 0f);
      }

      /// <summary>
      /// Joins a one-letter age prefix, a one-letter gender prefix and "TimeTraveler". Teen maps to
      /// "t", young adult and adult to "a", and any other value, including a combined set of flags,
      /// to "e". Any gender value other than exactly Male gives "f", so a teen female yields
      /// "tfTimeTraveler".
      /// </summary>
      private static string CreateUniformName(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags) {
         string agePrefix = String.Empty;
         switch(ageFlags) {
            case CASAgeGenderFlags.Teen:
               agePrefix = "t";
               break;
            case CASAgeGenderFlags.YoungAdult:
            case CASAgeGenderFlags.Adult:
               agePrefix = "a";
               break;
            default:
               agePrefix = "e";
               break;
         }

         string genderPrefix = (genderFlags == CASAgeGenderFlags.Male) ? "m" : "f";
         return agePrefix + genderPrefix + "TimeTraveler";
      }

      #region Time Traveler Interactions
		/// <summary>
		/// Routes to a nearby object on the same lot and scans it for a random time, keeping the
		/// Sim on that object's use list meanwhile.
		/// </summary>
		public class TimeTravelerScanObject : Interaction<Sim, Sim>
		{
			[Tunable]
			[TunableComment("Min and max values used for determining how long the Sim will scan the object.")]
			private static int[] kScanDuration = new int[2] {5, 10};
			
			[Tunable]
			[TunableComment("Min and max values used for radial range routing.")]
			private static float[] kRouteRadialRange = new float[2] { 1f, 3f };

			public static readonly ISoloInteractionDefinition Singleton = new Definition();
	
			/// <summary>
			/// Picked once per run in Run and read on each loop tick by LoopDel.
			/// </summary>
			private int mScanDuration = 0;
			private GameObject mScanObject = null;
	
			public override ThumbnailKey GetIconKey ()
			{
				// Shows the scanned object's thumbnail once Run has chosen one, and the default
				// icon before that.
				if (mScanObject != null) {
					return mScanObject.GetThumbnailKey ();
				}
				return base.GetIconKey ();
			}
	
			protected override bool Run ()
			{
				// Picks a nearby object that passes ObjectTest. If none is found, or the route to
				// it fails, Run returns false before any animation starts.
				mScanObject = GameObject.GetObjectForCommonInteraction (Actor.Position,
					new GameObject.GetObjectForCommonInteractionAdditionalTest (this.ObjectTest));

				if (mScanObject == null || !Actor.RouteToObjectRadialRangeAndCheckInUse (mScanObject,
					kRouteRadialRange [0], kRouteRadialRange [1])) {
						return false;
					}

				StandardEntry ();
				mScanObject.AddToUseList(Actor); // block the object so no one else uses it.

				// Begin Animation...
				EnterStateMachine ("TimeTraveler", "Enter", "x");
				AnimateSim ("Scan");

				BeginCommodityUpdates ();
				ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData (
					mScanObject.GetThumbnailKey ());
				balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
				balloonData.Duration = ThoughtBalloonDuration.Medium;
				Actor.ThoughtBalloonManager.ShowBalloon (balloonData);
				mScanDuration = RandomUtil.GetInt (kScanDuration [0], kScanDuration [1]);
				// DoLoop keeps the Scan animation running until LoopDel adds the Finished exit
				// reason or the interaction is stopped another way. Its result decides how
				// commodity updates end and what Run returns.
				bool succeeded = DoLoop (ExitReason.Default,
					new InteractionInstance.InsideLoopFunction (this.LoopDel), mCurrentStateMachine);

				EndCommodityUpdates (succeeded);

				AnimateSim ("Exit");
				mScanObject.RemoveFromUseList (Actor);
				// ...End Animation

				StandardExit ();
				return succeeded;
			}

			/// <summary>
			/// If Run stopped between AddToUseList and RemoveFromUseList, the Sim is still listed
			/// on the object, so it is released here before base cleanup.
			/// </summary>
			public override void Cleanup ()
			{
				if ((mScanObject != null) && mScanObject.ActorsUsingMe.Contains (Actor)) {
					mScanObject.RemoveFromUseList (Actor);
				}

				base.Cleanup ();
			}

			private void LoopDel (StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				// With a picked duration of 7, the first tick whose lifetime is 7 or more adds
				// Finished, which ends DoLoop.
				if (loopData.mLifeTime >= mScanDuration) {
					Actor.AddExitReason (ExitReason.Finished);
				}
			}
	
			/// <summary>
			/// Accepts an object only when it is not INotHauntable, is on the Sim's current lot and
			/// is not an IPowerCell.
			/// </summary>
			private bool ObjectTest (GameObject obj)
			{
				if (obj is INotHauntable) {
					// Can't scan ghosts or equivalent.
					return false;
				}

				if (obj.LotCurrent != Actor.LotCurrent) {
					return false;
				}

				if (obj is IPowerCell) {
					return false;
				}
	
				return true;
			}
	
			private sealed class Definition : SoloSimInteractionDefinition<TimeTravelerScanObject>
			{
				protected override bool Test (Sim a, Sim target, bool isAutonomous,
					ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only to Sims with the Time Traveler occult, and not while the Sim is
					// on the world lot.
					return ((a.OccultManager != null) && a.OccultManager.HasOccultType(OccultTypes.TimeTraveler) && !a.LotCurrent.IsWorldLot);
				}
			}
		}

		/// <summary>
		/// Plays the almanac reference animation with a thought balloon for a random duration, with
		/// no target object and no routing.
		/// </summary>
		public sealed class ReferenceTimeAlmanac : Interaction<Sim, Sim>
		{
			[Tunable]
			[TunableComment("Min and max values used for determining how long the Sim will Reference the Time Almanac.")]
			private static int[] kReferenceDuration = new int[2] {5, 10};
			
			public static readonly ISoloInteractionDefinition Singleton = new Definition();
	
			private int mReferenceDuration = 0;
	
			protected override bool Run ()
			{
				StandardEntry ();
				EnterStateMachine ("TimeTraveler", "Enter", "x");

				AnimateSim ("Reference");
				BeginCommodityUpdates ();
				ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData (
					"ReferenceTimeAlmanac");
				balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
				balloonData.Duration = ThoughtBalloonDuration.Medium;
				Actor.ThoughtBalloonManager.ShowBalloon (balloonData);
				// Picked between the tuned min and max, then compared against the loop lifetime in
				// LoopDel, the same way the scan interaction does it.
				mReferenceDuration = RandomUtil.GetInt (kReferenceDuration [0], kReferenceDuration [1]);
				bool succeeded = DoLoop (ExitReason.Default,
					new InteractionInstance.InsideLoopFunction (this.LoopDel), mCurrentStateMachine);

				EndCommodityUpdates (succeeded);

				AnimateSim ("Exit");

				StandardExit ();
				return succeeded;
			}
	
			private void LoopDel (StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime >= mReferenceDuration) {
					Actor.AddExitReason (ExitReason.Finished);
				}
			}
	
			private sealed class Definition : SoloSimInteractionDefinition<ReferenceTimeAlmanac>
			{
				protected override bool Test (Sim a, Sim target, bool isAutonomous,
					ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Unlike scanning, this test doesn't check the world lot.
					return ((a.OccultManager != null) && a.OccultManager.HasOccultType(OccultTypes.TimeTraveler));
				}
			}
		}
		#endregion
   }
}
