/*
 * Pet guarding is built from these pieces: a pet either guards one object or patrols its home lot,
 * and grumbles at sims, cars and burglars along the way; sims it grumbles at may flee. A player
 * sim picks a pet through CommandToGuardObject, which continues into the CommandToGuard social.
 * That social queues GuardObject on the pet, or GuardTheHouse when its definition carries the
 * guard-house flag. Both guard interactions run a timed loop that routes the pet, drifts between
 * sitting and standing through the shared static posture helpers, and keeps a route discourage
 * footprint that their Cleanup removes. When a guarding pet decides a sim should react, it queues
 * ReactToGuardingAnimal on that sim, which runs a short way within its room.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
namespace Sims3.Gameplay.Situations
{
  /// <summary>
  /// Holds only nested interaction types and the static posture helpers they share; it keeps no
  /// state of its own.
  /// </summary>
  public class PetGuardSitutation
  {
    /// <summary>
    /// Puts the pet on the ground in its own PetSittingOnGround posture unless that is already its
    /// posture; returns true only when the posture changed, which callers use to reset their
    /// carried posture-change chance.
    /// </summary>
    private static bool SwitchToSitting(Sim guardPet)
    {
      if (guardPet.Posture != guardPet.PetSittingOnGround)
      {
        PetSittingOnGroundPosture.SitOnGround(guardPet);
        guardPet.Posture = guardPet.PetSittingOnGround;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Stands the pet up only when its current posture is a PetSittingOnGroundPosture; returns true
    /// when it did and false for any other posture, so callers reset their carried chance only on a
    /// real change.
    /// </summary>
    private static bool SwitchToStanding(Sim guardPet)
    {
      PetSittingOnGroundPosture petSittingOnGroundPosture = guardPet.Posture as PetSittingOnGroundPosture;

      if (petSittingOnGroundPosture != null)
      {
        petSittingOnGroundPosture.Stand();
        return true;
      }

      return false;
    }

    /// <summary>
    /// One idle-loop step of the sit/stand drift: the increment for the current posture is added to
    /// the carried chance and rolled. Returns 0 after a successful switch, otherwise the grown
    /// chance, which the caller stores for the next pass. Example with GuardObject tunables, pet
    /// sitting, carried 0: pass 1 rolls 5, pass 2 rolls 10, pass 3 rolls 15; if pass 3 succeeds the
    /// pet stands and 0 comes back, so standing then grows by 15 per pass.
    /// </summary>
    private static float SwitchPostureIfNecessary(Sim guardPet, float baseChanceChangePosture,
                                           float chanceStandIncrement, float chanceSitIncrement)
    {
      PetSittingOnGroundPosture petSittingOnGroundPosture = guardPet.Posture as PetSittingOnGroundPosture;
      float chanceChangePosture = baseChanceChangePosture;

      // A sitting pet accumulates toward standing; any other posture accumulates toward sitting.
      if (petSittingOnGroundPosture != null)
      {
        chanceChangePosture += chanceStandIncrement;
      }
      else
      {
        chanceChangePosture += chanceSitIncrement;
      }

      // If the roll succeeds but the helper reports no change, the grown chance is kept rather
      // than reset.
      if (RandomUtil.RandomChance(chanceChangePosture))
      {
        if (petSittingOnGroundPosture != null)
        {
          if (SwitchToStanding(guardPet))
            return 0f;
        }
        else
        {
          if (SwitchToSitting(guardPet))
            return 0f;
        }
      }

      return chanceChangePosture;
    }

    #region Guard Object
    /// <summary>
    /// The pet routes near Target, sits, and repeats GuardObjectLoop until a randomly chosen guard
    /// time has passed; a lazy pet may instead nap right after arriving.
    /// </summary>
    public sealed class GuardObject : Interaction<Sim, GameObject>
    {
      /// <summary>
      /// Hidden DynamicSlot object whose id keys the discourage footprint around the pet; null
      /// whenever no footprint is registered.
      /// </summary>
      private GameObject mDiscourageArea;
      /// <summary>
      /// Posture-change chance carried between loop passes; set back to 0 whenever the pet is stood
      /// up or the drift switches posture.
      /// </summary>
      private float mChanceChangePosture;
      /// <summary>
      /// Guard duration picked in Run from kTimeRangeToGuard and compared with the loop lifetime at
      /// the end of each pass.
      /// </summary>
      private float mMaxGuardTime;

      /// <summary>
      /// Index 0 and index 1 are the lower and upper bounds passed to RandomUtil.GetFloat in Run.
      /// </summary>
      [Tunable]
      [TunableComment("Time range in sim minutes to guard.")]
      public static float[] kTimeRangeToGuard = new float[] { 30, 45 };
      /// <summary>
      /// Used as the radial range when routing near the object; index 1 also sets the drift
      /// distance that triggers rerouting in each pass (5, compared as 25 squared).
      /// </summary>
      [Tunable]
      [TunableComment("Distance away from the object that the pet should route to before guarding.")]
      public static float[] kDistanceFromObject = new float[] { 0, 5 };
      /// <summary>
      /// Also sets the half-width of the square discourage footprint, so the default gives a 10 by
      /// 10 square around the pet.
      /// </summary>
      [Tunable]
      [TunableComment("Radius around the object that pets will react to sims.")]
      public static float kBarkAtRadius = 5;
      /// <summary>
      /// Compared with the pet's liking for a sim in GetSimToGrumbleAt; sims below it are grumbled
      /// at even when they belong to the household.
      /// </summary>
      [Tunable]
      [TunableComment("Household sims below this LTR will get grumbled at.")]
      public static float kHouseholdSimLTRThreshold = -10;
      [Tunable]
      [TunableComment("Chance a lazy pet will route close to the object and fall asleep.")]
      public static float kLazyPetSleepChance = 0.10f;
      [Tunable]
      [TunableComment("Chance a clueless pet will route close to the object and bark at it.")]
      public static float kCluelessPetBarkAtChance = 0.10f;
      /// <summary>
      /// Returned unchanged by the scoring function, so by default an owned target scores five
      /// times what any other object gets.
      /// </summary>
      [Tunable]
      [TunableComment("Autonomy multiplier if the target of the guard interaction is owned by the actor.")]
      public static float kOwnedObjectScoreMultiplier = 5f;
      [Tunable]
      [TunableComment("Amount to either praise or scold a lazy pet for sleeping when they should be guarding.")]
      public static float kReinforcementTuningAmountToReinforceLazyPets = 1f;
      /// <summary>
      /// Index 0 and index 1 are passed, in that order, as the two flags of the lazy-pet
      /// reinforcement event.
      /// </summary>
      [Tunable]
      [TunableComment("Allow autonomous praising and scolding of lazy pets when they fall asleep.")]
      public static bool[] kReinforcementTuningAllowAutonomousPraiseScoldForLazyPets = new bool[]{ true, true };
      /// <summary>
      /// Only humans get one of these, chosen at random per grumble; other species play NegativePet
      /// instead.
      /// </summary>
      [Tunable]
      [TunableComment("List of reactions that will be randomly chosen when a pet barks at the sim.")]
      public static ReactionTypes[] kReactionsToBarkingPets = new ReactionTypes[]
      {
        ReactionTypes.BadNoise,
        ReactionTypes.Scared,
        ReactionTypes.Shocked,
        ReactionTypes.Startled,
        ReactionTypes.Annoyed
      };

      /// <summary>
      /// Added to the carried chance while the pet is not sitting; passed to
      /// SwitchPostureIfNecessary as its sit increment.
      /// </summary>
      [Tunable]
      [TunableComment("Range: positive floats 1-100. " +
                      "When a pet is standing while guarding, this is the chance that the pet will sit incremented per " +
                      "guard loop. So if the pet has been standing for 3 loops, the chance they'll sit will br 3x the " +
                      "value here. That way the longer they're standing, the more likely they'll sit.")]
      static float kChanceSitIncrementPerGuardStandLoop = 15;
      /// <summary>
      /// Added to the carried chance while the pet sits; passed to SwitchPostureIfNecessary as its
      /// stand increment.
      /// </summary>
      [Tunable]
      [TunableComment("Range: positive floats 1-100. " +
                      "When a pet is sitting while guarding, this is the chance that the pet will stand incremented per "+
                      "guard loop. So if the pet has been sitting for 3 loops, the chance they'll stand will be 3x the " +
                      "value here. That way the longer they're sitting, the more likely they'll stand.")]
      static float kChanceStandIncrementPerGuardSitLoop = 5;

      /// <summary>
      /// Replaced, not added to, when the sim has one of the cowardly traits.
      /// </summary>
      [Tunable]
      [TunableComment("Range: positive floats 0-1. Base chance a sim will run away from the pet.")]
      public static float kBaseChanceToReactToPet = 0.3f;
      [Tunable]
      [TunableComment("A list of traits that will use kCowardlyChanceToReactToPet when calculating " +
                      "if they run away from the pet.")]
      public static TraitNames[] kCowardlyTraitsToReact = new TraitNames[]
      {
        TraitNames.Coward,
        TraitNames.SkittishPet
      };
      [Tunable]
      [TunableComment("Range: positive floats 0-1. Chance a sim with kCowardlyTraitsToReact will run " +
                      "away from the pet.")]
      public static float kCowardlyChanceToReactToPet = 0.6f;
      /// <summary>
      /// Applied after the base or cowardly chance is chosen: 0.3 becomes 0.36 and 0.6 becomes
      /// 0.72.
      /// </summary>
      [Tunable]
      [TunableComment("Range: positive floats 0-1. Chance will be muliplied by this value to see if " +
                      "the sim should run away or not.")]
      public static float kAggressivePetMulitplier = 1.2f;

      /// <summary>
      /// Gives an autonomy multiplier: kOwnedObjectScoreMultiplier when the target is the pet's
      /// favourite sleeping spot or a pet bowl it owns, otherwise 1. The sleeping-spot check comes
      /// first, and a null PetManager skips it.
      /// </summary>
      [ScoringFunction]
      public static float GuardObjectScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
      {
        PetManager pm = Actor.SimDescription.PetManager;
        if (pm != null && pm.FavoriteSleepingSpotObject == interactionObjectPair.Target) {
          return kOwnedObjectScoreMultiplier;
        }

        IPetBowl bowl = interactionObjectPair.Target as IPetBowl;
        if (bowl != null && bowl.Owner == Actor) {
          return kOwnedObjectScoreMultiplier;
        }

        return 1;
      }

      /// <summary>
      /// Reports whether any pet other than ignorePet has a GuardObject on obj in its queue.
      /// Candidates are the actor's household pets plus every animal on obj's current lot; a
      /// household pet on that lot may be tested twice, which only repeats the same check.
      /// GuardObject's Test passes the actor as ignorePet so its own queued guard does not block
      /// it, while CommandToGuardObject passes null.
      /// </summary>
      public static bool IsBeingGuarded(Sim actor, GameObject obj, GameObject ignorePet)
      {
        List<Sim> petList = actor.Household.Pets;
        petList.AddRange(obj.LotCurrent.GetAnimals());

        foreach (Sim pet in petList)
        {
          if (ignorePet != pet)
          {
            if (pet.InteractionQueue.HasInteractionOfTypeAndTarget(Singleton, obj))
              return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Records a lazy-pet reinforcement event named after the interaction and starts its timer,
      /// the event the praise and scold tunables above describe. Each link from SimDescription to
      /// the reinforcement manager is null-checked and any missing link skips the event; it is also
      /// skipped when the LazyPet trait is not valid for the pet's age and species flags.
      /// </summary>
      public static void AddReinforcementEventForLazyPet(Sim pet, string interactionName)
      {
        SimDescription simDesc = pet.SimDescription;
        if (simDesc != null)
        {
          PetManager petManager = simDesc.PetManager;
          if (petManager != null)
          {
            PetReinforcementManager petReinforcementManager = petManager.GetPetReinforcementManager();
            if (petReinforcementManager != null)
            {
              Trait lazyPet = TraitManager.GetTraitFromDictionary(TraitNames.LazyPet);

              if (lazyPet.TraitValidForAgeSpecies(simDesc.GetCASAGSAvailabilityFlags()))
              {
                petReinforcementManager.AddEvent(TraitNames.LazyPet, interactionName, kReinforcementTuningAmountToReinforceLazyPets, 
                                                      kReinforcementTuningAllowAutonomousPraiseScoldForLazyPets[0], kReinforcementTuningAllowAutonomousPraiseScoldForLazyPets[1]);
                petReinforcementManager.StartEventTimer(TraitNames.LazyPet, false);
              }
            }
          }
        }
      }

      /// <summary>
      /// Rolls whether sim flees from pet: the base chance, or the cowardly chance when sim has any
      /// listed trait, then scaled up for an aggressive pet. With the defaults the chance tops out
      /// at 0.72, rolled with RandomChance01.
      /// </summary>
      public static bool ShouldReactToGuardingPet(Sim pet, Sim sim)
      {
        float chance = kBaseChanceToReactToPet;

        if (sim.TraitManager.HasAnyElement(kCowardlyTraitsToReact))
        {
          chance = kCowardlyChanceToReactToPet;
        }

        if (pet.TraitManager.HasElement(TraitNames.AggressivePet))
        {
          chance *= kAggressivePetMulitplier;
        }

        return RandomUtil.RandomChance01(chance);
      }
      /// <summary>
      /// Routes near the target first and gives up if that fails. Afterwards it either hands off to
      /// a nap for a lazy pet or runs the guard loop, bracketed by sitting down and standing up.
      /// </summary>
      protected override bool Run()
      {
        if (!RouteCloseToObject())
          return false;

        // A lazy pet skips guarding on 10% of runs by default: the reinforcement event is logged
        // before the nap is pushed, and Run returns whether the nap continuation could be pushed.
        if (Actor.HasTrait(TraitNames.LazyPet) && RandomUtil.RandomChance01(kLazyPetSleepChance))
        {
          AddReinforcementEventForLazyPet(Actor, GetInteractionName());

          PetSurfacePosture.LayDownHere.Definition definition = new PetSurfacePosture.LayDownHere.Definition(PetSurfacePosture.LayDownHere.LayDownType.Nap, Actor.Position);
          InteractionInstance napInteraction = definition.CreateInstance(Actor, Actor, GetPriority(), true, CancellableByPlayer) as PetSurfacePosture.LayDownHere;

          return Actor.InteractionQueue.TryPushAsContinuation(this, napInteraction);
        }
        else
        {
          // RouteCloseToObject may have left RouteFailed set; it is cleared before entering the
          // loop, and again at the end of every pass.
          Actor.RemoveExitReason(ExitReason.RouteFailed);
          SwitchToSitting(Actor);

          StandardEntry(false);
          BeginCommodityUpdates();
          EventTracker.SendEvent(EventTypeId.kGuardObject, Actor, Target);
          // With the default {30, 45} the guard time is a random value between 30 and 45, compared
          // with loopData.mLifeTime at the end of each pass.
          mMaxGuardTime = RandomUtil.GetFloat(kTimeRangeToGuard[0], kTimeRangeToGuard[1]);
          // Runs GuardObjectLoop until an exit reason is set, either Finished after the guard time
          // or CanceledByScript when a reroute fails.
          bool result = DoLoop(ExitReason.Default, GuardObjectLoop, mCurrentStateMachine);
          EndCommodityUpdates(result);
          // Stands the pet after the loop whatever its result, so a pet still sitting is on its
          // feet before StandardExit.
          SwitchToStanding(Actor);
          StandardExit(false, false);

          return result;
        }
      }
      /// <summary>
      /// One guard pass: keep the pet near the object, pick something to bark at (the object for a
      /// clueless pet, a sensed burglar, or a disliked or outside sim), then grumble at it standing
      /// or play idles with the sit/stand drift. Later choices overwrite barkAt, so a burglar or a
      /// grumble target wins over the clueless bark.
      /// </summary>
      private void GuardObjectLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
      {
        // Squared distance against the outer routing radius: with the default 5 the pet reroutes
        // once it is more than 5 from the object, being stood up and having its carried chance
        // reset first.
        if (Actor.GetDistanceToObjectSquared(Target) > kDistanceFromObject[1] * kDistanceFromObject[1])
        {
          if (PetGuardSitutation.SwitchToStanding(Actor))
          {
            mChanceChangePosture = 0f;
          }

          if (!RouteCloseToObject())
          {
            // A failed reroute ends the loop through the CanceledByScript exit reason, but the
            // rest of this pass still runs.
            Actor.AddExitReason(ExitReason.CanceledByScript);
          }
        }

        Vector3 barkAt = Vector3.Invalid;

        // A clueless pet barks at the guarded object itself on 10% of passes by default.
        if (Actor.HasTrait(TraitNames.CluelessPet) && RandomUtil.RandomChance01(kCluelessPetBarkAtChance))
        {
          barkAt = Target.Position;
        }

        // GetBurglarOnLot may give null; ShouldReactToBurglar returns false for a null burglar, so
        // the burglar branch only runs with one.
        Sim burglar = Target.LotCurrent.GetBurglarOnLot();

        if (GuardTheHouse.ShouldReactToBurglar(Actor, burglar)) {
          // Puts the burglar into its react-to-pet state with this pet before the pet grumbles.
          BurglarSituation.SetToReactToPetState(burglar, Actor);
          barkAt = burglar.Position;

          // The dislike balloon showing the burglar is only added when the pet has no balloon up
          // already.
          if (!Actor.ThoughtBalloonManager.HasBallon) {
            ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(burglar.GetThumbnailKey());
            bd.Duration = ThoughtBalloonDuration.Short;
            bd.HighAxis = ThoughtBalloonAxis.kDislike;
            Actor.ThoughtBalloonManager.ShowBalloon(bd);
          }

          EventTracker.SendEvent(EventTypeId.kCatchBurglar, Actor);
        }
        else
        {
          Sim grumbleAt = GetSimToGrumbleAt();

          if (grumbleAt != null)
          {
            if (SwitchToStanding(Actor))
            {
              mChanceChangePosture = 0f;
            }

            // The pet turns to the sim here, and turns again to barkAt, the same position, before
            // animating.
            Actor.RouteTurnToFace(grumbleAt.Position);

            if (grumbleAt.IsHuman)
            {
              ReactionTypes reactionChosen = RandomUtil.GetRandomObjectFromList<ReactionTypes>(kReactionsToBarkingPets);
              grumbleAt.OverlayComponent.PlayReaction(reactionChosen, Actor);
            }
            else
            {
              grumbleAt.PlayReaction(ReactionTypes.NegativePet,
                new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), Actor, ReactionSpeed.NowOrLater);
            }

            // The sim reacts when it has a cowardly trait, when its head interaction targets the
            // guarded object or its posture container is that object, or when the random roll
            // succeeds. The head-interaction test binds as (non-null and same target) or same
            // container.
            bool reactToPet = grumbleAt.TraitManager.HasAnyElement(kCowardlyTraitsToReact);

            if (!reactToPet)
            {
              InteractionInstance headInteraction = grumbleAt.InteractionQueue.GetHeadInteraction();
              if (headInteraction != null && headInteraction.Target == Target ||
                  grumbleAt.Posture.Container == Target)
              {
                reactToPet = true;
              }
            }

            if (!reactToPet)
            {
              reactToPet = ShouldReactToGuardingPet(Actor, grumbleAt);
            }

            // A ReactToGuardingAnimal already queued on the sim is not doubled; the new one goes
            // next in its queue with this pet as its target.
            if (reactToPet && !grumbleAt.InteractionQueue.HasInteractionOfType(ReactToGuardingAnimal.Singleton))
            {
              InteractionInstance reactToGuardingAnimal =
                ReactToGuardingAnimal.Singleton.CreateInstance(Actor, grumbleAt,
                  new InteractionPriority(InteractionPriorityLevel.High),
                  true, true);
              grumbleAt.InteractionQueue.AddNext(reactToGuardingAnimal);
            }

            barkAt = grumbleAt.Position;
          }
        }

        // Any bark target stands the pet and plays Grumble At; with none, the drift may switch
        // posture and Guarding Idles plays. Both paths enter and exit the GuardPet state machine
        // within this pass.
        if (barkAt != Vector3.Invalid)
        {
          if (SwitchToStanding(Actor))
          {
            mChanceChangePosture = 0f;
          }

          Actor.RouteTurnToFace(barkAt);
          EnterStateMachine("GuardPet", "Enter", "x");
          AnimateSim("Grumble At");
          AnimateSim("Exit");
        }
        else
        {
          mChanceChangePosture =
            SwitchPostureIfNecessary(Actor, mChanceChangePosture, kChanceStandIncrementPerGuardSitLoop,
              kChanceSitIncrementPerGuardStandLoop);

          EnterStateMachine("GuardPet", "Enter", "x");
          AnimateSim("Guarding Idles");
          AnimateSim("Exit");
        }

        Actor.RemoveExitReason(ExitReason.RouteFailed);

        // Checked last, so the pass that goes past the guard time still finishes its animation
        // first.
        if (loopData.mLifeTime > mMaxGuardTime)
        {
          Actor.AddExitReason(ExitReason.Finished);
        }
      }

      /// <summary>
      /// Picks a random sim within kBarkAtRadius of the pet, not of the object, excluding the pet
      /// itself. A sim qualifies if the pet's liking for it is below -10, or otherwise if it is
      /// outside the pet's owner household. Example: a stranger with no relationship qualifies, a
      /// household member at liking 0 does not, a household member at -20 does. Returns null when
      /// none qualify.
      /// </summary>
      private Sim GetSimToGrumbleAt()
      {
        Sim[] simsInArea = Queries.GetObjects<Sim>(Actor.Position, kBarkAtRadius);
        List<Sim> sims = new List<Sim>();

        foreach(Sim sim in simsInArea)
        {
          //Make sure not the actor
          if (Actor != sim)
          {
            Relationship r = Actor.GetRelationship(sim, false);

            //Sims that actor doesn't like
            if (r != null && r.CurrentLTRLiking < kHouseholdSimLTRThreshold)
            {
              sims.Add(sim);
            }
            //Is sim not part of our household
            else if (!Actor.SimIsInOwnerHousehold(sim))
            {
              sims.Add(sim);
            }
          }
        }

        if (sims.Count > 0)
        {
          return RandomUtil.GetRandomObjectFromList(sims);
        }

        return null;
      }

      /// <summary>
      /// Shared definition instance; IsBeingGuarded and GetPetsThatCanGuard detect queued guards by
      /// comparing against it.
      /// </summary>
      public static readonly InteractionDefinition Singleton = new Definition();

      #region Discourage Area Stroked
      /// <summary>
      /// Registers a square footprint centred on the pet's current position, aligned to its forward
      /// and side vectors, with half-width kBarkAtRadius. Corners go forward+side, forward-side,
      /// back-side, back+side; with the default 5 the square spans 10 by 10. The hidden DynamicSlot
      /// object supplies the id the footprint is keyed by.
      /// </summary>
      private void CreateRouteDiscourageArea()
      {
        mDiscourageArea = (GlobalFunctions.CreateObject("DynamicSlot", ProductVersion.BaseGame, Actor.Position,
                             Actor.Level, Actor.ForwardVector, null, null) as GameObject);

        mDiscourageArea.SetHiddenFlags(HiddenFlags.All);
        Vector3 position = Actor.Position;
        Vector3 look = Actor.ForwardVector;
        Vector3 side = Actor.SideVector;
        Vector3[] verts = new Vector3[4];

        for (int i = 0; i < verts.Length; i++)
        {
          verts[i] = position;
        }

        Vector3 sideRange = side * kBarkAtRadius;
        Vector3 lookRange = look * kBarkAtRadius;
        verts[0] += lookRange + sideRange;
        verts[1] += lookRange - sideRange;
        verts[2] += -lookRange - sideRange;
        verts[3] += -lookRange + sideRange;

        Route.AddDiscourageFootprint(mDiscourageArea.ObjectId.Value, verts, false, true);
      }

      /// <summary>
      /// Removes the footprint, destroys its slot object and clears the field; with no footprint it
      /// does nothing, so calling it again has no effect.
      /// </summary>
      private void RemoveRouteDiscourageArea()
      {
        if (mDiscourageArea != null)
        {
          Route.RemoveDiscourageFootprint(mDiscourageArea.ObjectId.Value);
          mDiscourageArea.Destroy();
          mDiscourageArea = null;
        }
      }
      #endregion

      /// <summary>
      /// Routes the pet to a spot 0 to 5 (default) from the target, restricted to the target's room
      /// and, when it has one, its lot, preferring spots nearest the pet. On success the pet turns
      /// away from the object and a fresh footprint is placed where it stands; on failure it
      /// returns false with no footprint present.
      /// </summary>
      private bool RouteCloseToObject()
      {
        // Drops any previous footprint first, so each call leaves at most one footprint
        // registered.
        RemoveRouteDiscourageArea();

        Route route = Actor.CreateRoute();
        // Stays 0 when the target is on no lot.
        ulong lotId = 0L;

        if (Target.LotCurrent != null)
        {
          lotId = Target.LotCurrent.LotId;
        }

        route.SetOption(Route.RouteOption.AllowWalkableFenceDestinationResultsToSucceed, true);
        route.SetOption(Route.RouteOption.AllowDiagonalDestinationResultsToSucceed, true);
        route.SetOption(Route.RouteOption.AllowFallback, true);
        route.SetOption(Route.RouteOption.MustRouteToValidRoomWhenPlanning, true);
        route.PlanToPointRadialRange(Target, Target.Position, kDistanceFromObject[0], kDistanceFromObject[1],
          RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, lotId,
          new int[] { Target.RoomId });
        
        if (!Actor.DoRoute(route))
          return false;

        // Normalised vector from object to pet; turning to the point one unit along it leaves the
        // pet facing outward with its back to the object.
        Vector3 desiredTargetFacing = (Actor.Position - Target.Position).Normalize();
        route = Actor.RoutingComponent.CreateRouteTurnToFace(Actor.Position + desiredTargetFacing);
        // A failed turn is not treated as a route failure, and its result is ignored.
        route.DoRouteFail = false;
        Actor.DoRoute(route);
        CreateRouteDiscourageArea();

        return true;
      }

      /// <summary>
      /// Removes the footprint however the interaction ends, including after a nap hand-off.
      /// </summary>
      public override void Cleanup()
      {
        RemoveRouteDiscourageArea();
        base.Cleanup();
      }

      private sealed class Definition : InteractionDefinition<Sim, GameObject, GuardObject>
      {
        /// <summary>
        /// Allowed only for sims in the target's owner household, for vehicles only when parented,
        /// and not while another pet already has a GuardObject on the target, in which case an
        /// already-guarded tooltip is supplied.
        /// </summary>
        protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (!target.SimIsInOwnerHousehold(a))
            return false;

          Vehicle v = target as Vehicle;
          if (v != null)
          {
            if (v.Parent == null)
            {
              return false;
            }
          }

          if (IsBeingGuarded(a, target, a))
          {
            greyedOutTooltipCallback =
              CreateTooltipCallback(Localization.LocalizeString("Gameplay/Abstracts/GameObject/GuardObject:AlreadyGuarded",
                new object[] { a }));

            return false;
          }

          return true;
        }
      }
    }
    #endregion
    #region Command To Guard Object
    /// <summary>
    /// Runs on an object: the sim picks one of its household's pets from a picker and continues
    /// into CommandToGuard, which has that pet guard this object.
    /// </summary>
    public sealed class CommandToGuardObject : Interaction<Sim, GameObject>
    {
      public static readonly InteractionDefinition Singleton = new Definition();

      protected override bool Run()
      {
        bool pushed = false;
        // The picker allows one row; with nothing chosen nothing is pushed and Run returns false.
        Sim secondaryPet = GetSelectedObject() as Sim;

        if (secondaryPet != null)
        {
          // CommandToGuard gets the chosen pet as its target and this sim as its actor;
          // ObjectToGuard is set before the push because CommandToGuard only queues GuardObject
          // when it is non-null.
          CommandToGuard csuco = CommandToGuard.Singleton.CreateInstance(secondaryPet, Actor, GetPriority(), Autonomous, CancellableByPlayer) as CommandToGuard;
          csuco.ObjectToGuard = Target;
          pushed = Actor.InteractionQueue.TryPushAsContinuation(this, csuco);
        }

        return pushed;
      }

      private sealed class Definition : InteractionDefinition<Sim, GameObject, CommandToGuardObject>
      {
        /// <summary>
        /// Checks in order: guardable type, not in an inventory, sim in the owner household,
        /// vehicles only when parented, at least one eligible pet, and no pet at all already
        /// guarding (null ignorePet). Only the last failure gives a tooltip.
        /// </summary>
        protected override bool Test(Sim a, GameObject target, bool isAutonomous,
          ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (!(target is IPetGuardable))
            return false;

          if (target.InInventory)
            return false;

          if (!target.SimIsInOwnerHousehold(a))
            return false;

          Vehicle v = target as Vehicle;
          if (v != null)
          {
            if (v.Parent == null)
            {
              return false;
            }
          }

          if (GetPetsThatCanGuard(a, target).Count == 0)
            return false;

          if (GuardObject.IsBeingGuarded(a, target, null))
          {
            greyedOutTooltipCallback = CreateTooltipCallback(
                Localization.LocalizeString(
                    "Gameplay/Abstracts/GameObject/GuardObject:AlreadyGuarded", new object[] { a }));
            return false;
          }

          return true;
        }

        public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters,
            out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
        {
          NumSelectableRows = 1;
          // Uses the same eligibility list as Test, so the picker offers exactly the pets that
          // made the interaction available.
          List<Sim> secondaryPets = GetPetsThatCanGuard((Sim)(parameters.Actor), (GameObject)(parameters.Target));
          PopulateSimPicker(ref parameters, out listObjs, out headers, secondaryPets, false);
        }

        /// <summary>
        /// Household pets that are not horses, puppies or kittens and are not already queued to
        /// guard target.
        /// </summary>
        private static List<Sim> GetPetsThatCanGuard(Sim actor, GameObject target)
        {
          List<Sim> list = new List<Sim>();

          foreach (Sim pet in actor.Household.Pets)
          {
            if (!pet.IsHorse)
            {
              if (pet.IsPuppy || pet.IsKitten)
                continue;

              if (pet.InteractionQueue.HasInteractionOfTypeAndTarget(GuardObject.Singleton, target))
                continue;

              list.Add(pet);
            }
          }

          return list;
        }
      }
    }
    #endregion
    #region Command To Guard
    /// <summary>
    /// Social in which the sim commands its pet, the Target, and after the shared animation queues
    /// a guard interaction on the pet. GuardHouseSingleton queues GuardTheHouse; Singleton queues
    /// GuardObject on ObjectToGuard.
    /// </summary>
    public sealed class CommandToGuard : SocialInteraction
    {
      /// <summary>
      /// Set by CommandToGuardObject before pushing; when null under the plain definition no guard
      /// is queued and Run returns false.
      /// </summary>
      public GameObject ObjectToGuard;
      public static readonly InteractionDefinition Singleton = new Definition(false);
      public static readonly InteractionDefinition GuardHouseSingleton = new Definition(true);

      protected override bool Run()
      {
        bool raisePriority = false;
        // Reads the flag from the definition this instance was created from; a definition of
        // another type leaves raisePriority false.
        Definition def = InteractionDefinition as Definition;

        if (def != null)
        {
          if (def.GuardHouse)
          {
            raisePriority = true;
          }
        }

        string localizedName = string.Empty;
        if (raisePriority)
        {
          localizedName = Localization.LocalizeString(
              "Gameplay/Abstracts/GameObject/CommandToGuardHouse:SocialBInteractionName", Target);
        }
        else
        {
          localizedName = Localization.LocalizeString(
              "Gameplay/Abstracts/GameObject/CommandToGuardObject:SocialBInteractionName", Target);
        }

        // The localized name labels the pet's side of the social; if the social cannot begin, no
        // animation or queueing happens.
        if (!BeginSocialInteraction(new SocialInteractionB.NoAgeCheckDefinition(localizedName, false), true, true))
        {
          return false;
        }

        bool result = false;
        EnterStateMachine("GuardPet", "Enter", "x");
        SetActorAndEnter("y", Target, "Enter");
        BeginCommodityUpdates();
        AnimateJoinSims("Command to Guard");
        AnimateSim("Exit Synched");

        if (raisePriority)
        {
          // GuardTheHouse is solo, so the pet is both target and actor of the new instance; it is
          // raised in priority and put next in the pet's queue, and Run returns whether that
          // insertion succeeded.
          InteractionInstance guardTheHouse =
            GuardTheHouse.Singleton.CreateInstance(Target, Target,
              new InteractionPriority(InteractionPriorityLevel.UserDirected),
              Autonomous, CancellableByPlayer);
          guardTheHouse.RaisePriority();
          result = Target.InteractionQueue.AddNext(guardTheHouse);
        }
        else if (ObjectToGuard != null)
        {
          InteractionInstance guardObject =
            GuardObject.Singleton.CreateInstance(ObjectToGuard, Target,
              new InteractionPriority(InteractionPriorityLevel.UserDirected),
              Autonomous, CancellableByPlayer);
          guardObject.RaisePriority();
          result = Target.InteractionQueue.AddNext(guardObject);
          // The commanding sim turns toward the object after the guard is queued on the pet.
          Actor.RouteTurnToFace(ObjectToGuard.Position);
        }

        EndCommodityUpdates(result);
        return result;
      }

      /// <summary>
      /// Two instances exist, differing only in GuardHouse; the private parameterless constructor
      /// leaves the flag false.
      /// </summary>
      private sealed class Definition : InteractionDefinition<Sim, Sim, CommandToGuard>
      {
        public bool GuardHouse;

        private Definition()
        {
        }

        public Definition(bool isGuardHouse)
        {
          GuardHouse = isGuardHouse;
        }

        /// <summary>
        /// A sleeping pet can never be commanded. For guard-house commands the pet must share the
        /// sim's home lot, that lot must have no virtual residential slots, and the pet must be
        /// neither a horse nor ChildOrBelow.
        /// </summary>
        protected override bool Test(Sim a, Sim target, bool isAutonomous,
          ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (target.IsSleeping)
            return false;

          if (GuardHouse)
          {
            if (a.LotHome != target.LotHome)
              return false;

            if (a.LotHome.HasVirtualResidentialSlots)
              return false;

            if (target.IsHorse || target.SimDescription.ChildOrBelow)
              return false;
          }

          return true;
        }

        /// <summary>
        /// Only the guard-house variant has its own name; the object variant keeps the base name.
        /// </summary>
        protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
        {
          if (GuardHouse)
          {
            return Localization.LocalizeString(
                "Gameplay/Abstracts/GameObject/CommandToGuardHouse:InteractionName", actor, target);
          }

          return base.GetInteractionName(actor, target, iop);
        }
      }
    }
    #endregion
    #region Guard the House
    /// <summary>
    /// Solo interaction in which the pet patrols its home lot: it starts at the front door, waits
    /// in one spot reacting to burglars, strangers and cars, moves to a new spot after
    /// kTimeToWaitInOneArea, and periodically rolls to spawn a burglar.
    /// </summary>
    public sealed class GuardTheHouse : Interaction<Sim, Sim>
    {
      [Tunable]
      [TunableComment("During the night, the interaction's autonomy score will be multiplied by this value.")]
      public static float kNightTimeAutonomyMultiplier = 10f;
      /// <summary>
      /// Squared distance: 60 means a burglar is sensed within about 7.75 units.
      /// </summary>
      [Tunable]
      [TunableComment("Distance squared from a burglar that regular pets will detect a burglar.")]
      public static float kRegularBurglarSenseDistanceSquared = 60f;
      [Tunable]
      [TunableComment("Distance squared from a burglar that clueless pets will detect a burglar.")]
      public static float kCluelessBurglarSenseDistanceSquared = 60f;
      [Tunable]
      [TunableComment("Chance a burglar will get spawned while the pet is guarding.")]
      public static float kChanceToSpawnBurglar = 0.25f;
      /// <summary>
      /// Compared with mTimeBetweenBurglarRolls, which only grows on passes with no burglar
      /// reaction.
      /// </summary>
      [Tunable]
      [TunableComment("Delay in sim minutes between trying to roll to spawn a burglar.")]
      public static float kTimeDelayBetweenTryingToSpawnBurglar = 20f;
      [Tunable]
      [TunableComment("Time in sim minutes that a pet will wait in an area before routing to another area.")]
      public static float kTimeToWaitInOneArea = 15f;
      /// <summary>
      /// Radial range around the door passed to RouteToDoor.
      /// </summary>
      [Tunable]
      [TunableComment("Range a pet will route to the front door when starting the interaction.")]
      public static float[] kFrontDoorRadialRouteRange = new float[] { 0, 2 };
      /// <summary>
      /// Index 1 also sets when the pet chases a burglar on the lot: out of sight or farther than 5
      /// (25 squared) by default.
      /// </summary>
      [Tunable]
      [TunableComment("Radial range that a pet will route to when chasing a burglar.")]
      public static float[] kFollowBurglarRadialRouteRange = new float[]{ 1, 5 };
      [Tunable]
      [TunableComment("Range that a pet will wander from after they're done waiting in an area.")]
      public static float[] kPatrolRouteRange = new float[]{ 5, 10 };
      [Tunable]
      [TunableComment("Radius in which a pet will react to a random sim.")]
      public static float kSimReactionRadius = 30f;
      /// <summary>
      /// Only sims outside the pet's family and household are tested; those with no relationship or
      /// liking below 10 qualify.
      /// </summary>
      [Tunable]
      [TunableComment("Sims with an LTR lower than this to the pet will get barked at.")]
      public static float kSimReactionLTRThreshold = 10f;
      [Tunable]
      [TunableComment("Radius in which a pet will react to a random car.")]
      public static float kCarReactionRadius = 50f;
      /// <summary>
      /// Half-width of the square footprint, so the default covers 3 by 3 around the pet.
      /// </summary>
      [Tunable]
      [TunableComment("Size of the route discourage footprint that gets added while a pet is guarding.")]
      public static float kDiscourageAreaSize = 1.5f;
      [Tunable]
      [TunableComment("Chance a lazy pet will fall asleep after routing an area to guard.")]
      public static float kLazyPetSleepChance = 0.10f;
      /// <summary>
      /// Rolled on each waiting pass for a clueless pet, before any search for real things to react
      /// to.
      /// </summary>
      [Tunable]
      [TunableComment("Chance a clueless pet will face the house and bark at it.")]
      public static float kCluelessPetBarkAtHouseChance = 0.75f;
      [Tunable]
      [TunableComment("Time in sim minutes that a burglar will freak out at a barking pet.")]
      public static float[] kBurglarFreakOutTimeRange = new float[]{ 5, 10 };
      [Tunable]
      [TunableComment("Chance a burglar will freak out when a pet is chasing them.")]
      public static float kChanceForBurglarToFreakOutAtBarkingPet = 0.75f;
      [Tunable]
      [TunableComment("Chance a burglar will run away after playing the freak out animations at a pet.  " +
                      "Otherwise, they will continue stealing.")]
      public static float kChanceForBurglarToRunAwayAfterFreakOut = 0.75f;
      /// <summary>
      /// Passed as the sit increment; at 30 it is twice GuardObject's value, so a standing house
      /// guard sits down sooner.
      /// </summary>
      [Tunable]
      [TunableComment("Range: positive floats 1-100. " +
                      "When a pet is standing while guarding, this is the chance that the pet will sit incremented per " +
                      "guard loop. So if the pet has been standing for 3 loops, the chance they'll sit will br 3x the " +
                      "value here. That way the longer they're standing, the more likely they'll sit.")]
      static float kChanceSitIncrementPerGuardStandLoop = 30;
      [Tunable]
      [TunableComment("Range: positive floats 1-100. " +
                      "When a pet is sitting while guarding, this is the chance that the pet will stand incremented per " +
                      "guard loop. So if the pet has been sitting for 3 loops, the chance they'll stand will be 3x the " +
                      "value here. That way the longer they're sitting, the more likely they'll stand.")]
      static float kChanceStandIncrementPerGuardSitLoop = 5;
      /// <summary>
      /// Bounds for the random guard time chosen in Run.
      /// </summary>
      [Tunable]
      [TunableComment("Time range in sim minutes to guard the house.")]
      public static float[] kTimeRangeToGuardHouse = new float[]{ 60, 120 };

      /// <summary>
      /// Time accumulated at the current patrol spot; reset after each patrol move.
      /// </summary>
      private float mTimeInState;
      /// <summary>
      /// Time since the last burglar-spawn roll; reset after each roll.
      /// </summary>
      private float mTimeBetweenBurglarRolls;
      private GameObject mDiscourageArea;
      /// <summary>
      /// The actor's home lot, captured once in Run; every later lot check compares against it.
      /// </summary>
      private Lot mLotToGuard;
      /// <summary>
      /// Set at the end of each pass so the next pass first plays Exit on the state machine entered
      /// in this one.
      /// </summary>
      private bool mAnimating;
      private float mChanceChangePosture;
      private float mMaxGuardTime;
      /// <summary>
      /// Returns kNightTimeAutonomyMultiplier at night and 1 otherwise.
      /// </summary>
      [ScoringFunction]
      public static float GuardHouseScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
      {
        //Make sure at night
        if (SimClock.IsNightTime())
        {
          return kNightTimeAutonomyMultiplier;
        }

        return 1f;
      }

      /// <summary>
      /// Fails at once with no home lot. Routes to the front door without checking the result,
      /// sits, places the footprint once for the whole interaction and loops until an exit reason
      /// is set; later passes move the footprint rather than recreate it.
      /// </summary>
      protected override bool Run()
      {
        mLotToGuard = Actor.LotHome;

        if (mLotToGuard == null)
        {
          return false;
        }

        RouteToFrontDoor();

        SwitchToSitting(Actor);
        StandardEntry();
        BeginCommodityUpdates();
        CreateRouteDiscourageArea();
        mMaxGuardTime = RandomUtil.GetFloat(kTimeRangeToGuardHouse[0], kTimeRangeToGuardHouse[1]);
        // Null state machine: each pass enters GuardPet itself.
        bool result = DoLoop(ExitReason.Default, GuardTheHouseLoop, null);
        EndCommodityUpdates(result);
        SwitchToStanding(Actor);
        StandardExit();
        return result;

      }

      private void GuardTheHouseLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
      {
        // Closes the previous pass's Grumble At or Guarding Idles before anything else, including
        // the time check.
        if (mAnimating)
        {
          AnimateSim("Exit");
        }

        //Check to see if pet gone through state long enough
        if (loopData.mLifeTime > mMaxGuardTime)
        {
          Actor.AddExitReason(ExitReason.Finished);
          return;
        }

        //If pet somehow ended up outside of their house, route them back
        if (Actor.LotCurrent != mLotToGuard)
        {
          // The footprint is parked out of the world while routing and brought back under the pet
          // by UpdateDiscourageAreaPosition later in the pass.
          HideDiscourageAreaPosition();

          if (SwitchToStanding(Actor))
          {
            mChanceChangePosture = 0f;
          }

          Actor.RouteToLot(mLotToGuard.LotId);
        }

        bool reactToSomething = false;

        Sim burglar = mLotToGuard.GetBurglarOnLot();
        // ShouldReactToBurglar returns false for a null burglar, so with no burglar this branch is
        // skipped.
        if (ShouldReactToBurglar(Actor, burglar))
        {
          BurglarSituation.SetToReactToPetState(burglar, Actor);

          //If burglar isn't inside the house...don't try and route to them
          if (burglar.LotCurrent == mLotToGuard)
          {
            // Chases only when the burglar is out of sight or more than 5 away (25 squared), using
            // the PetRun walk style for that route only.
            if (!Actor.CanSeeObject(burglar) ||
                Actor.GetDistanceToObjectSquared(burglar) > kFollowBurglarRadialRouteRange[1] * kFollowBurglarRadialRouteRange[1])
            {
              HideDiscourageAreaPosition();
              RequestWalkStyle(Sim.WalkStyle.PetRun);
              Actor.RouteToObjectRadialRange(burglar, kFollowBurglarRadialRouteRange[0], kFollowBurglarRadialRouteRange[1]);
              UnrequestWalkStyle(Sim.WalkStyle.PetRun);
            }
          }

          Actor.RouteTurnToFace(burglar.Position);
          ShowThoughtBalloon(burglar, true);
          EventTracker.SendEvent(EventTypeId.kCatchBurglar, Actor);
          // Burglar passes skip the stranger checks, the patrol timer and the spawn roll.
          reactToSomething = true;
        }
        else
        {
          //If the pet is inside, route them to the front door.
          if (!Actor.IsOutside)
          {
            // An indoor pet is sent back to the front door on every pass, before the wait timer is
            // checked.
            RouteToFrontDoor();
          }

          // Waiting phase: while mTimeInState is below 15 (default) the pet reacts from its spot;
          // once it reaches that, the next check moves it on.
          if (mTimeInState < kTimeToWaitInOneArea)
          {
            // A clueless pet barks at the centre of its own lot on 75% of waiting passes by
            // default, skipping the search for real targets.
            if (Actor.HasTrait(TraitNames.CluelessPet) && RandomUtil.RandomChance01(kCluelessPetBarkAtHouseChance))
            {
              if (SwitchToStanding(Actor))
              {
                mChanceChangePosture = 0f;
              }

              Actor.RouteTurnToFace(mLotToGuard.GetCenterPosition());
              reactToSomething = true;

            }
            else
            {
              // Non-null when a car or stranger qualifies; the pet stands, faces it and shows a
              // dislike balloon of it.
              GameObject obj = GetObjectToReactTo();

              if (obj != null)
              {
                if (SwitchToStanding(Actor))
                {
                  mChanceChangePosture = 0f;
                }

                Actor.RouteTurnToFace(obj.Position, 18014398509481984ul, 0);
                ShowThoughtBalloon(obj, true);

                reactToSomething = true;

                Sim sim = obj as Sim;

                if (sim != null)
                {
                  // Humans get a random reaction from GuardObject's list; other species play
                  // NegativePet.
                  if (sim.IsHuman)
                  {
                    ReactionTypes reactionChosen = RandomUtil.GetRandomObjectFromList(GuardObject.kReactionsToBarkingPets);
                    sim.OverlayComponent.PlayReaction(reactionChosen, Actor);
                  }
                  else
                  {
                    sim.PlayReaction(ReactionTypes.NegativePet,
                      new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), Actor, ReactionSpeed.NowOrLater);
                  }

                  // Unlike GuardObjectLoop, no trait or target checks force the reaction here;
                  // only the random roll decides. A sim that does not flee shows a dislike balloon
                  // of the pet instead, if it has no balloon showing.
                  if (GuardObject.ShouldReactToGuardingPet(Actor, sim))
                  {

                    if (!sim.InteractionQueue.HasInteractionOfType(ReactToGuardingAnimal.Singleton))
                    {
                      InteractionInstance reactToGuardingAnimal =
                        ReactToGuardingAnimal.Singleton.CreateInstance(Actor, sim,
                          new InteractionPriority(InteractionPriorityLevel.High),
                          true, true);
                      sim.InteractionQueue.AddNext(reactToGuardingAnimal);
                    }
                  }
                  else
                  {
                    if (!sim.ThoughtBalloonManager.HasBallon)
                    {
                      ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(Actor.GetThumbnailKey());
                      bd.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                      bd.LowAxis = ThoughtBalloonAxis.kDislike;
                      bd.Duration = ThoughtBalloonDuration.Medium;
                      sim.ThoughtBalloonManager.ShowBalloon(bd);
                    }
                  }


                }
              }
            }

            // Accumulated only on waiting passes; if each pass lasted 5, three passes bring it to
            // 15 and the next pass patrols.
            mTimeInState += loopData.mDeltaTime;
          }
          else
          {
            // Lazy pets may end guarding here on 10% of moves by default: reinforcement event, nap
            // pushed as continuation and Finished set. Test blocks autonomous runs for lazy pets,
            // so this applies to runs that were not autonomous.
            if (Actor.HasTrait(TraitNames.LazyPet) && RandomUtil.RandomChance01(kLazyPetSleepChance))
            {
              GuardObject.AddReinforcementEventForLazyPet(this.Actor, this.GetInteractionName());
              PetSurfacePosture.LayDownHere.Definition definition = new PetSurfacePosture.LayDownHere.Definition(PetSurfacePosture.LayDownHere.LayDownType.Nap, Actor.Position);
              InteractionInstance napInteraction = definition.CreateInstance(Actor, Actor, GetPriority(), true, CancellableByPlayer) as PetSurfacePosture.LayDownHere;

              Actor.InteractionQueue.TryPushAsContinuation(this, napInteraction);
              Actor.AddExitReason(ExitReason.Finished);
              return;
            }

            // Moves to a new spot and restarts the wait timer.
            RouteToPatrol();
            mTimeInState = 0;
          }

          // With the default 20 delay, the roll happens on the first pass after the total exceeds
          // 20, spawns a burglar 25% of the time, and the timer resets either way.
          mTimeBetweenBurglarRolls += loopData.mDeltaTime;

          //If pet has waited long pass time to check, roll to see if burglars spawns on
          //lot. This is so pets don't have an instant chance to catch a burglar
          if (mTimeBetweenBurglarRolls > kTimeDelayBetweenTryingToSpawnBurglar)
          {
            if (RandomUtil.RandomChance01(kChanceToSpawnBurglar))
            {
              mLotToGuard.SpawnBurglar();
            }

            mTimeBetweenBurglarRolls = 0;
          }
        }

        // Moves the footprint's slot object to wherever the pet ended up this pass.
        UpdateDiscourageAreaPosition();

        // Unlike GuardObjectLoop, Exit is not played here; the next pass plays it through
        // mAnimating.
        if (reactToSomething)
        {
          if (SwitchToStanding(Actor))
          {
            mChanceChangePosture = 0f;
          }

          EnterStateMachine("GuardPet", "Enter", "x");
          AnimateSim("Grumble At");
        }
        else
        {
          mChanceChangePosture =
            SwitchPostureIfNecessary(Actor, mChanceChangePosture, kChanceStandIncrementPerGuardSitLoop,
              kChanceSitIncrementPerGuardStandLoop);

          EnterStateMachine("GuardPet", "Enter", "x");
          AnimateSim("Guarding Idles");
        }

        // Sent on every pass, whatever the pet did.
        EventTracker.SendEvent(EventTypeId.kGuardHome, Actor);
        Actor.RemoveExitReason(ExitReason.RouteFailed);
        mAnimating = true;
      }

      /// <summary>
      /// Genius pets sense a burglar at any distance; other pets only within the squared sense
      /// distance, clueless pets using their own tunable (60 either way by default). Example: 7
      /// units away gives 49 &lt; 60, true; 8 units gives 64, false. A null pet or burglar gives
      /// false.
      /// </summary>
      public static bool ShouldReactToBurglar(Sim pet, Sim burglar)
      {
        if (pet == null || burglar == null)
        {
          return false;
        }

        if (!pet.HasTrait(TraitNames.GeniusPet))
        {
          float maxDistance = kRegularBurglarSenseDistanceSquared;
          float distance = pet.GetDistanceToObjectSquared(burglar);

          if (pet.HasTrait(TraitNames.CluelessPet))
          {
            maxDistance = kCluelessBurglarSenseDistanceSquared;
          }

          if (distance < maxDistance)
          {
            return true;
          }
        }
        else
        {
          return true;
        }

        return false;
      }

      /// <summary>
      /// Builds candidates from cars within 50 owned by any lot but the guarded one, and sims
      /// within 30 that are not burglars, not related or in the same household, and have no
      /// relationship or liking below 10. Clueless pets only consider what they can see. Returns
      /// one at random, or null when there are none.
      /// </summary>
      private GameObject GetObjectToReactTo()
      {
        List<GameObject> reactList = new List<GameObject>();
        Vector3 position = Actor.Position;
        Vehicle[] carsInArea = Queries.GetObjects<Vehicle>(position, kCarReactionRadius);

        //Get a car to react to outside the lot
        foreach (Vehicle car in carsInArea)
        {
          if (car.GetOwnerLot() != mLotToGuard)
          { 
            if (!Actor.TraitManager.HasElement(TraitNames.CluelessPet) ||
                Actor.CanSeeObject(car))
            {
              reactList.Add(car);
            }
          }
        }

        Sim[] sims = Queries.GetObjects<Sim>(position, kSimReactionRadius);
        foreach (Sim sim in sims)
        {
          //Make sure sim isn't a burglar
          if (!(sim.Service is Burglar))
          {
            Relationship r = Actor.GetRelationship(sim, false);
            //Check if the sim is related to this sim
            if (!Actor.IsRelatedOrSameHousehold(sim))
            {
              //If there's no relationship with the sim or less than threshold
              if (r == null || r.CurrentLTRLiking < kSimReactionLTRThreshold)
              {
                if (!Actor.TraitManager.HasElement(TraitNames.CluelessPet) ||
                    Actor.CanSeeObject(sim))
                {
                  reactList.Add(sim);
                }
              }
            }
          }
        }

        if (reactList.Count == 0)
          return null;

        return RandomUtil.GetRandomObjectFromList(reactList);
      }

      /// <summary>
      /// Parks the footprint, takes the formal front door or else the outside door nearest the
      /// lot's entrance point (or the pet's position when the lot has none), stands the pet, routes
      /// within 0 to 2 of the door and faces away from the lot centre. RouteFailed is cleared on
      /// both outcomes, so a failed route here does not leave that exit reason set.
      /// </summary>
      private bool RouteToFrontDoor()
      {
        HideDiscourageAreaPosition();

        Door frontDoor = mLotToGuard.GetFrontDoor(eFrontDoorType.kFormalOnly);

        if (frontDoor == null)
        {
          Vector3 useTarget = Actor.Position;

          if (mLotToGuard.IsEntranceFromTargetPoint())
          {
            useTarget = mLotToGuard.GetEntraceTargetPoint();
          }

          frontDoor = mLotToGuard.FindOutsideDoor(useTarget);
        }

        if (SwitchToStanding(Actor))
        {
          mChanceChangePosture = 0f;
        }

        Route route = Actor.CreateRoute();

        // frontDoor is also passed by ref and may be replaced by the door actually routed to.
        if (!mLotToGuard.RouteToDoor(frontDoor, Actor, kFrontDoorRadialRouteRange[0], kFrontDoorRadialRouteRange[1], ref frontDoor,
          true, ref route))
        {
          Actor.RemoveExitReason(ExitReason.RouteFailed);
          return false;
        }

        // Normalised vector from lot centre to pet; facing one unit along it points the pet
        // outward from the house.
        Vector3 desiredTargetFacing = (Actor.Position - mLotToGuard.GetCenterPosition()).Normalize();
        bool result = Actor.RouteTurnToFace(Actor.Position + desiredTargetFacing, 18014398509481984ul, 0);
        Actor.RemoveExitReason(ExitReason.RouteFailed);

        return result;
      }

      /// <summary>
      /// Parks the footprint, stands the pet, wanders 5 to 10 away by default and faces away from
      /// the lot centre; the wander result is not checked.
      /// </summary>
      private bool RouteToPatrol()
      {
        HideDiscourageAreaPosition();

        if (SwitchToStanding(Actor))
        {
          mChanceChangePosture = 0f;
        }

        Actor.Wander(kPatrolRouteRange[0], kPatrolRouteRange[1], true, RouteDistancePreference.NoPreference,
                     false);
        Vector3 desiredTargetFacing = (Actor.Position - mLotToGuard.GetCenterPosition()).Normalize();
        return Actor.RouteTurnToFace(Actor.Position + desiredTargetFacing, 18014398509481984ul, 0);
      }

      #region Discourage Area Stroked
      /// <summary>
      /// Same square as GuardObject's but sized by kDiscourageAreaSize and flattened: zeroing the y
      /// parts of the forward and side vectors keeps the corner offsets horizontal.
      /// </summary>
      private void CreateRouteDiscourageArea()
      {
        mDiscourageArea = (GlobalFunctions.CreateObject("DynamicSlot", ProductVersion.BaseGame, Actor.Position,
                             Actor.Level, Actor.ForwardVector, null, null) as GameObject);

        mDiscourageArea.SetHiddenFlags(HiddenFlags.All);
        Vector3 position = Actor.Position;
        Vector3 look = Actor.ForwardVector;
        Vector3 side = Actor.SideVector;
        look.y = side.y = 0;
        Vector3[] verts = new Vector3[4];

        for (int i = 0; i < verts.Length; i++)
        {
          verts[i] = position;
        }

        Vector3 sideRange = side * kDiscourageAreaSize;
        Vector3 lookRange = look * kDiscourageAreaSize;
        verts[0] += lookRange + sideRange;
        verts[1] += lookRange - sideRange;
        verts[2] += -lookRange - sideRange;
        verts[3] += -lookRange + sideRange;

        Route.AddDiscourageFootprint(mDiscourageArea.ObjectId.Value, verts, false, true);
      }

      /// <summary>
      /// Moves the slot object out of the world instead of removing the footprint, so the same
      /// object can be brought back by UpdateDiscourageAreaPosition.
      /// </summary>
      private void HideDiscourageAreaPosition()
      {
        if (mDiscourageArea != null)
        {
          mDiscourageArea.SetPosition(Vector3.OutOfWorld);
        }
      }

      private void UpdateDiscourageAreaPosition()
      {
        if (mDiscourageArea != null)
        {
          mDiscourageArea.SetPosition(Actor.Position);
        }
      }
      #endregion

      /// <summary>
      /// Shows a short balloon of obj on the pet unless one is already showing; isNegative picks
      /// the dislike or like axis, and every call in this class passes true.
      /// </summary>
      private void ShowThoughtBalloon(GameObject obj, bool isNegative)
      {
        if (!Actor.ThoughtBalloonManager.HasBallon)
        {
          ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(obj.GetThumbnailKey());
          bd.Duration = ThoughtBalloonDuration.Short;
          bd.HighAxis = isNegative ? ThoughtBalloonAxis.kDislike : ThoughtBalloonAxis.kLike;
          Actor.ThoughtBalloonManager.ShowBalloon(bd);
        }
      }

      /// <summary>
      /// Unregisters and destroys the footprint once at the end of the interaction, whether it is
      /// currently hidden or not.
      /// </summary>
      public override void Cleanup()
      {
        if (mDiscourageArea != null)
        {
          Route.RemoveDiscourageFootprint(mDiscourageArea.ObjectId.Value);
          mDiscourageArea.Destroy();
          mDiscourageArea = null;
        }

        base.Cleanup();
      }

      public static readonly ISoloInteractionDefinition Singleton = new Definition();
      private sealed class Definition : SoloSimInteractionDefinition<GuardTheHouse>
      {

        /// <summary>
        /// Autonomy never picks this for a lazy pet; sleeping pets, pets with no home lot and lots
        /// with virtual residential slots are excluded for every caller.
        /// </summary>
        protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (isAutonomous && a.TraitManager.HasElement(TraitNames.LazyPet))
            return false;

          if (target.IsSleeping)
            return false;

          if (a.LotHome == null)
            return false;

          if (a.LotHome.HasVirtualResidentialSlots)
            return false;

          return true;
        }
      }
    }
    #endregion
    #region React To Being Guarded
    /// <summary>
    /// Runs on a sim that a guarding pet chose to scare off, with the pet as Target. The sim shows
    /// a dislike balloon of the pet, may panic if human, then runs to a random spot up to 5 away
    /// inside its current room.
    /// </summary>
    public class ReactToGuardingAnimal : Interaction<Sim, Sim>
    {
      [Tunable]
      [TunableComment("Range a sim or pet should run away when reacting to a pet that's guarding.")]
      public static float[] kRangeToRunAwayFromPet = new float[]
      {
        0f,
        5f
      };
      [Tunable]
      [TunableComment("Chance of doing the 'freakout' animation before running.")]
      public static float kChanceForHumanFreakout = 0.5f;

      protected override bool Run()
      {
        //Show the pet thought balloon
        ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
        bd.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
        bd.LowAxis = ThoughtBalloonAxis.kDislike;
        bd.Duration = ThoughtBalloonDuration.Medium;
        Actor.ThoughtBalloonManager.ShowBalloon(bd);

        // Humans panic only from a standing posture and on half the runs by default, using the
        // ReactToFire Panic animation, then run; deer gallop and other animals run fast.
        if (Actor.IsHuman)
        {
          if (Actor.Posture is Sim.StandingPosture && RandomUtil.RandomChance01(kChanceForHumanFreakout))
          {
            Actor.RouteTurnToFace(Target.Position);
            EnterStateMachine("ReactToFire", "Enter", "x");
            AnimateSim("Panic");
            AnimateSim("Exit");
          }

          
          RequestWalkStyle(Sim.WalkStyle.Run);
        }
        else
        {
          RequestWalkStyle(Actor.IsDeer ? Sim.WalkStyle.PetGallop : Sim.WalkStyle.PetRunFast);
        }

        BeginCommodityUpdates();
        // The destination circle is centred on the sim's own position, radius 0 to 5 by default.
        RadialRangeDestination rangeDest = new RadialRangeDestination();
        rangeDest.mCenterPoint = Actor.Position;
        rangeDest.mFacingPreference = RouteOrientationPreference.NoPreference;
        rangeDest.mfMinRadius = kRangeToRunAwayFromPet[0];
        rangeDest.mfMaxRadius = kRangeToRunAwayFromPet[1];
        rangeDest.ScoreFunctionWeights[1u] = 1f;
        Route route = Actor.CreateRoute();
        // Limiting valid rooms to the sim's current room on its current lot keeps the flight
        // inside that room.
        route.SetOption(Route.RouteOption.MustRouteToValidRoomWhenPlanning, true);
        route.SetValidRooms(Actor.LotCurrent.LotId, new int[]
        {
          Actor.RoomId
        });
        route.AddDestination(rangeDest);
        route.Plan();
        bool result = Actor.DoRoute(route);
        // Commodity updates end with the route's success, which is also Run's result.
        EndCommodityUpdates(result);
        return result;
      }

      public static readonly InteractionDefinition Singleton = new Definition();
      private sealed class Definition : InteractionDefinition<Sim, Sim, ReactToGuardingAnimal>
      {
        protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
        {
          return Localization.LocalizeString("Gameplay/Actors/Sim/ReactToGuardingAnimal:InteractionName", new object[]{ actor, target });
        }

        /// <summary>
        /// Always available; the guard loops make their own checks before queueing it.
        /// </summary>
        protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }
      }
    }
    #endregion
  }
}
