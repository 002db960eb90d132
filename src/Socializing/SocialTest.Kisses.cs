/*
 * Boolean availability tests for social interactions between an actor Sim and a target Sim, all
 * sharing one signature. Most read a single fact: the target's career, occult flags, household,
 * lot, buffs, relationship record or owned objects. The kiss tests add their own gate and then
 * defer to TestKissBase, TestKiss or TestApologize, so a kiss variant passes only when its extra
 * rule and the shared kiss rules both hold. The tooltip reference is passed through untouched
 * except in TestJetPackKiss, the only method here that assigns it directly.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialTest
	{
		/// <summary>
		/// Compares the target's home lot with the home lot of the Sim carried by the topic's
		/// parameter. A parameter with no created Sim fails instead of comparing against null. The
		/// topic itself is read without a null check, so callers must supply one.
		/// </summary>
		public static bool TestComplimentGarden(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (topic.Parameter.CreatedSim == null)
			{
				return false;
			}
			return target.LotHome == topic.Parameter.CreatedSim.LotHome;
		}

		/// <summary>
		/// Reads the career from the target's CareerManager and compares its GUID with one
		/// OccupationNames entry; a target with no occupation fails. The next nine career tests
		/// repeat this pattern, each with a different entry.
		/// </summary>
		public static bool TargetHasJournalismCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.Journalism;
			}
			return false;
		}

		public static bool TargetHasBusinessCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.Business;
			}
			return false;
		}

		public static bool TargetHasScienceCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.Science;
			}
			return false;
		}

		public static bool TargetHasMilitaryCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.Military;
			}
			return false;
		}

		public static bool TargetHasMusicalCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.Music;
			}
			return false;
		}

		public static bool TargetHasLawEnforcementCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.LawEnforcement;
			}
			return false;
		}

		public static bool TargetHasCulinaryCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.Culinary;
			}
			return false;
		}

		public static bool TargetHasPoliticalCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.Political;
			}
			return false;
		}

		public static bool TargetHasCriminalCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.Criminal;
			}
			return false;
		}

		public static bool TargetHasMedicalCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.CareerManager.Occupation != null)
			{
				return target.CareerManager.Occupation.mCareerGuid == OccupationNames.Medical;
			}
			return false;
		}

		/// <summary>
		/// Passes when the actor has an occupation or, lacking one, holds the Fired buff, so an
		/// unemployed actor with that buff still qualifies.
		/// </summary>
		public static bool TestComplainAboutWork(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Occupation != null)
			{
				return true;
			}
			if (actor.BuffManager.HasElement(BuffNames.Fired))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Both Sims need an occupation; the target is only checked once the actor has one.
		/// </summary>
		public static bool TestActorAndTargetHasWork(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Occupation != null)
			{
				return target.Occupation != null;
			}
			return false;
		}

		public static bool TestActorHasWork(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.Occupation != null;
		}

		/// <summary>
		/// The occult tests from here on each read one flag on the target's SimDescription and use
		/// no other input.
		/// </summary>
		public static bool TargetIsWerewolf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsWerewolf;
		}

		public static bool TargetIsNotWerewolf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !target.SimDescription.IsWerewolf;
		}

		public static bool TargetIsWitch(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsWitch;
		}

		public static bool TargetIsMummy(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsMummy;
		}

		public static bool TargetIsUnicorn(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsUnicorn;
		}

		public static bool TargetIsFairy(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsFairy;
		}

		public static bool TargetIsGhost(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsGhost;
		}

		/// <summary>
		/// Both Sims must be ghosts. This reads IsGhost only, not the playable-ghost flag that
		/// TestInterview also consults.
		/// </summary>
		public static bool ActorAndTargetAreGhosts(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.IsGhost)
			{
				return target.SimDescription.IsGhost;
			}
			return false;
		}

		public static bool TargetIsImaginaryFriend(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsImaginaryFriend;
		}

		public static bool TargetIsVampire(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsVampire;
		}

		/// <summary>
		/// Reads the IsFrankenstein flag of the target's description.
		/// </summary>
		public static bool TargetIsSimBot(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsFrankenstein;
		}

		public static bool TargetIsGenie(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsGenie;
		}

		/// <summary>
		/// Unlike TestActorHasWork, the target's job only counts when the actor's relationship
		/// record marks the target's career as known. A missing relationship or an unknown career
		/// both fail, even when the target is employed. Relationship.Get is called with false, and
		/// a null result is treated as no relationship.
		/// </summary>
		public static bool TestTargetHasWork(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Relationship relationship = Relationship.Get(actor, target, false);
			if (relationship != null)
			{
				if (relationship.InformationAbout(target).CareerKnown)
				{
					return target.Occupation != null;
				}
				return false;
			}
			return false;
		}

		private static bool TestInviteToPark(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !actor.LotCurrent.IsPark;
		}

		public static bool TestIsAtLaundromat(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.LotCurrent.GetMetaAutonomyType == Lot.MetaAutonomyType.Laundromat;
		}

		/// <summary>
		/// Scans every CarOwnable returned by Queries.GetObjects, not only those on the home lot.
		/// It stops at the first car whose owner lot is the actor's home lot and that is flagged
		/// new.
		/// </summary>
		public static bool TestHasNewCar(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			foreach (CarOwnable objects in Queries.GetObjects<CarOwnable>())
			{
				if (objects.GetOwnerLot() == actor.LotHome && objects.IsNewCar)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same scan as TestHasNewCar, with one more requirement: the car's Value must exceed
		/// CarOwnable.kExpensiveCarTestThreshold. A value exactly equal to the threshold fails
		/// because the comparison is strict.
		/// </summary>
		public static bool TestHasExpensiveNewCar(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			foreach (CarOwnable objects in Queries.GetObjects<CarOwnable>())
			{
				if (objects.GetOwnerLot() == actor.LotHome && objects.IsNewCar && objects.Value > CarOwnable.kExpensiveCarTestThreshold)
				{
					return true;
				}
			}
			return false;
		}

		public static bool TestBoastAboutCar(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// An actor without a home lot fails here, which also keeps the lot calls below from
			// running on null.
			if (actor.LotHome == null)
			{
				return false;
			}
			// The count check returns early for a lot with no cars, before the object array is
			// fetched.
			if (actor.LotHome.CountObjects<CarOwnable>() == 0u)
			{
				return false;
			}
			CarOwnable[] objects = actor.LotHome.GetObjects<CarOwnable>();
			foreach (CarOwnable carOwnable in objects)
			{
				// Being on the home lot is not enough; the car must also report the home lot as
				// its owner lot, so a car whose owner lot differs does not count.
				if (carOwnable.GetOwnerLot() == actor.LotHome)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Mirrors TestBoastAboutCar for Bicycle objects, with the same null, empty and owner-lot
		/// checks.
		/// </summary>
		public static bool TestBoastAboutBicycle(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.LotHome == null)
			{
				return false;
			}
			if (actor.LotHome.CountObjects<Bicycle>() == 0u)
			{
				return false;
			}
			Bicycle[] objects = actor.LotHome.GetObjects<Bicycle>();
			foreach (Bicycle bicycle in objects)
			{
				if (bicycle.GetOwnerLot() == actor.LotHome)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike the car and bicycle tests, any Pool on the home lot is enough; no owner-lot check
		/// is made.
		/// </summary>
		public static bool TestBoastAboutPool(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.LotHome == null)
			{
				return false;
			}
			if (actor.LotHome.CountObjects<Pool>() == 0u)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Passes for Sims related closely enough to rule out romance, or for fiancés and spouses.
		/// The genealogy question is asked from the actor's side.
		/// </summary>
		public static bool TestFamilyHug(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.Genealogy.IsSufficientlyRelatedToRuleOutRomance(target.SimDescription.Genealogy))
			{
				return true;
			}
			if (Relationship.AreFianceeOrSpouse(actor, target))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Exact negation of TestFamilyHug, so for a given pair one of the two hug tests passes and
		/// the other fails.
		/// </summary>
		public static bool TestFriendlyHug(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !TestFamilyHug(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// A missing BuffManager fails the test rather than being read as not a toad.
		/// </summary>
		public static bool TestisNotToad(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.BuffManager != null)
			{
				return !actor.BuffManager.HasElement(BuffNames.ToadSim);
			}
			return false;
		}

		/// <summary>
		/// Both Sims need a BuffManager. The actor must hold the ToadSim buff and the target must
		/// not.
		/// </summary>
		public static bool TestisToadAndTargetNot(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!(actor.BuffManager != null))
			{
				return false;
			}
			if (!(target.BuffManager != null))
			{
				return false;
			}
			return actor.BuffManager.HasElement(BuffNames.ToadSim) && !target.BuffManager.HasElement(BuffNames.ToadSim);
		}

		/// <summary>
		/// Requires an existing relationship whose long-term record lacks the Kissed bit, and only
		/// then calls TestKissBase. TestKiss and TestSparkKiss look for the opposite state of that
		/// bit.
		/// </summary>
		public static bool TestFirstKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Relationship relationship = Relationship.Get(actor, target, false);
			return relationship != null && !relationship.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Kissed) && TestKissBase(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// Passes only for Sims from different households; TestRequestTakeOutTheTrash requires the
		/// same household instead.
		/// </summary>
		public static bool TestTalkAboutFamily(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Household != target.Household)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// All four conditions must hold. The actor has an occupation, that occupation accepts the
		/// target for an interview, the target is not a ghost unless it is a playable ghost, and
		/// the two Sims do not share a home lot. Example: a non-playable ghost target fails even
		/// when CanInterview accepts it.
		/// </summary>
		public static bool TestInterview(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Occupation != null && actor.Occupation.CanInterview(target.SimDescription) && (!target.SimDescription.IsGhost || target.SimDescription.IsPlayableGhost) && actor.LotHome != target.LotHome)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Passes only for Sims in different households; TestBorrowIngredients and
		/// TestProposeToMoveInWith apply the same rule.
		/// </summary>
		public static bool TestProposeToSpendTheNight(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Household == target.Household)
			{
				return false;
			}
			return true;
		}

		public static bool TestBorrowIngredients(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Household == target.Household)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Besides the household rule, SocialCallback.GetAvailableRecipesForSimToLearn must return
		/// at least one recipe the actor can learn from the target.
		/// </summary>
		public static bool TestAskForRecipe(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Household == target.Household)
			{
				return false;
			}
			return SocialCallback.GetAvailableRecipesForSimToLearn(actor, target).Count > 0;
		}

		/// <summary>
		/// Each Sim must be in a posture that satisfies Standing or PostureSocializing. The posture
		/// checks run before the fairy check, so a fairy target in any other posture still fails.
		/// </summary>
		public static bool TestAskForFairyDust(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!actor.Posture.Satisfies(CommodityKind.Standing, null) && !actor.Posture.Satisfies(CommodityKind.PostureSocializing, null))
			{
				return false;
			}
			if (!target.Posture.Satisfies(CommodityKind.Standing, null) && !target.Posture.Satisfies(CommodityKind.PostureSocializing, null))
			{
				return false;
			}
			return target.SimDescription.IsFairy;
		}

		/// <summary>
		/// Passes if either Sim is ChildOrBelow; the target is only consulted when the actor is
		/// older.
		/// </summary>
		public static bool TestActorOrTargetIsChild(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!actor.SimDescription.ChildOrBelow)
			{
				return target.SimDescription.ChildOrBelow;
			}
			return true;
		}

		public static bool TestProposeToMoveInWith(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Household == target.Household)
			{
				return false;
			}
			return true;
		}

		public static bool TestRequestTakeOutTheTrash(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Household != target.Household)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Passes when the actor has an occupation and the target is not that occupation's boss,
		/// compared by SimDescription reference.
		/// </summary>
		public static bool TestAnnouncePromotion(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Occupation != null)
			{
				return actor.Occupation.Boss != target.SimDescription;
			}
			return false;
		}

		/// <summary>
		/// Finds the visit situation in which the actor is a guest and passes only if the target
		/// hosts it. An actor who is not a guest in any visit fails.
		/// </summary>
		public static bool TestComplimentHome(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
			if (visitSituation != null)
			{
				return visitSituation.IsHost(target);
			}
			return false;
		}

		/// <summary>
		/// Inspects the current short-term relationship commodity. A positive commodity never
		/// allows an apology. A negative symmetric one allows it from either side. A negative
		/// asymmetric one allows it only when the relationship's perceived Sim is the actor's
		/// SimDescription. Example: with a negative asymmetric commodity whose PerceivedSim is the
		/// target, this actor fails.
		/// </summary>
		public static bool TestApologize(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Relationship relationship = Relationship.Get(actor, target, false);
			if (relationship != null)
			{
				CommodityData commodityData = CommodityData.Get(relationship.STC.CurrentCommodity);
				if (!commodityData.mIsPositive)
				{
					if (!commodityData.mIsSymmetric)
					{
						if (relationship.STC.PerceivedSim == actor.SimDescription)
						{
							return true;
						}
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The age gate comes first: both Sims must be teens, or both must be young adult or older.
		/// Example: a teen actor with a young-adult target fails both clauses and is rejected
		/// before any relationship lookup. After that the pair needs a romantic relationship, must
		/// pass TestKissBase, and must pass TestApologize, which looks up the relationship again on
		/// its own.
		/// </summary>
		public static bool TestKissAndMakeUp(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((!actor.SimDescription.Teen || !target.SimDescription.Teen) && (!actor.SimDescription.YoungAdultOrAbove || !target.SimDescription.YoungAdultOrAbove))
			{
				return false;
			}
			Relationship relationship = Relationship.Get(actor, target, false);
			if (relationship == null)
			{
				return false;
			}
			if (!relationship.AreRomantic())
			{
				return false;
			}
			if (!TestKissBase(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
			{
				return false;
			}
			return TestApologize(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// The actor must hold HeartBroken or Betrayed before the shared kiss rules in TestKissBase
		/// are applied.
		/// </summary>
		public static bool TestReboundKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!actor.BuffManager.HasElement(BuffNames.HeartBroken) && !actor.BuffManager.HasElement(BuffNames.Betrayed))
			{
				return false;
			}
			return TestKissBase(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// The actor must hold the HerbCinnamon buff, and then the shared kiss rules apply.
		/// </summary>
		public static bool TestCinnamonKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!actor.BuffManager.HasElement(BuffNames.HerbCinnamon))
			{
				return false;
			}
			return TestKissBase(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// Checks the actor's OccultManager for the Fairy type, whereas TargetIsFairy reads the
		/// target's SimDescription flag. A missing OccultManager fails.
		/// </summary>
		public static bool TestSimIsAFairy(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.OccultManager != null && actor.OccultManager.HasOccultType(OccultTypes.Fairy))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Passes only when the topic's parameter is the actor's own SimDescription, compared by
		/// reference. A null topic fails before that comparison.
		/// </summary>
		public static bool TestSnubApologize(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (topic == null)
			{
				return false;
			}
			return topic.Parameter == actor.SimDescription;
		}

		/// <summary>
		/// A missing BuffManager is treated as not having the Lunacy buff.
		/// </summary>
		public static bool TestLunaticBuff(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.BuffManager != null && actor.BuffManager.HasElement(BuffNames.Lunacy))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rejects pairs related closely enough to rule out romance, asking from the target's side.
		/// It then requires each Sim to hold ABitJuiced or SuperJuiced. Example: a SuperJuiced
		/// actor and an ABitJuiced target pass, but a target with neither buff fails. TestKissBase
		/// is not called.
		/// </summary>
		public static bool TestJuicedKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Genealogy genealogy = target.Genealogy;
			Genealogy genealogy2 = actor.Genealogy;
			bool flag = genealogy.IsSufficientlyRelatedToRuleOutRomance(genealogy2);
			if (flag)
			{
				return false;
			}
			bool flag2 = actor.BuffManager.HasElement(BuffNames.ABitJuiced);
			flag2 |= actor.BuffManager.HasElement(BuffNames.SuperJuiced);
			bool flag3 = target.BuffManager.HasElement(BuffNames.ABitJuiced);
			flag3 |= target.BuffManager.HasElement(BuffNames.SuperJuiced);
			if (flag2)
			{
				return flag3;
			}
			return false;
		}

		/// <summary>
		/// Applies the same checks as TestJuicedKiss, so a change to one test without the other
		/// makes the kiss and make-out offers diverge.
		/// </summary>
		public static bool TestJuicedMakeOut(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Genealogy genealogy = target.Genealogy;
			Genealogy genealogy2 = actor.Genealogy;
			bool flag = genealogy.IsSufficientlyRelatedToRuleOutRomance(genealogy2);
			if (flag)
			{
				return false;
			}
			bool flag2 = actor.BuffManager.HasElement(BuffNames.ABitJuiced);
			flag2 |= actor.BuffManager.HasElement(BuffNames.SuperJuiced);
			bool flag3 = target.BuffManager.HasElement(BuffNames.ABitJuiced);
			flag3 |= target.BuffManager.HasElement(BuffNames.SuperJuiced);
			if (flag2)
			{
				return flag3;
			}
			return false;
		}

		/// <summary>
		/// Adds no rule of its own beyond TestKissBase.
		/// </summary>
		public static bool TestHeatOfMomentKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return TestKissBase(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// Checks run in this order: the shared jetpack test, the actor's Future skill against
		/// kFutureSkillRequiredJetpackKiss, the fly-around space check, and finally TestKiss. Only
		/// a failed space check sets a tooltip, so the earlier failures leave the callback as the
		/// caller passed it.
		/// </summary>
		public static bool TestJetPackKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!Jetpack.JetpackTestCommon(actor, target))
			{
				return false;
			}
			if (actor.SkillManager.GetSkillLevel(SkillNames.Future) < kFutureSkillRequiredJetpackKiss)
			{
				return false;
			}
			// The jig is passed by reference to CheckSpaceForFlyAroundJig and is not read
			// afterwards in this method.
			SocialJig jetpackFlyAroundSocialJig = null;
			if (!Jetpack.CheckSpaceForFlyAroundJig(actor, target, ref jetpackFlyAroundSocialJig, true, true))
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/EP11/Jetpack:NotEnoughSpace", target));
				return false;
			}
			return TestKiss(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// The actor must be an EP11 bot, and the target must be one too or have the BotFan trait.
		/// The pair must already carry the Kissed bit, and then TestKissBase decides.
		/// </summary>
		public static bool TestSparkKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!actor.SimDescription.IsEP11Bot)
			{
				return false;
			}
			if (!target.SimDescription.IsEP11Bot && !target.TraitManager.HasElement(TraitNames.BotFan))
			{
				return false;
			}
			Relationship relationship = Relationship.Get(actor, target, false);
			if (relationship == null || !relationship.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Kissed))
			{
				return false;
			}
			return TestKissBase(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// Needs an existing relationship plus either a past kiss recorded in the long-term
		/// relationship or the Inappropriate trait on the actor, which lets a pair with no recorded
		/// kiss through. Only then does TestKissBase run. TestJetPackKiss builds on this test.
		/// </summary>
		public static bool TestKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Relationship relationship = Relationship.Get(actor, target, false);
			if (relationship == null)
			{
				return false;
			}
			if (relationship.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Kissed) || actor.TraitManager.HasElement(TraitNames.Inappropriate))
			{
				return TestKissBase(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
			}
			return false;
		}
	}
}
