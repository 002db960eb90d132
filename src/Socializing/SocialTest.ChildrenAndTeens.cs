/*
 * Static predicates decide whether a social interaction is offered between an actor and a target
 * sim, returning true to allow it. Most share one signature and read state from the two sims, such
 * as occult form, role, traits, buffs, motives, relationship, household and lot. Several pass the
 * decision on to other systems, such as velvet ropes, punishment, learn-to-drive or boarding
 * school. Some set the greyed-out tooltip callback when they refuse. Some tests are built from
 * others: a reject test negates its accept test, a negative test falls back on the positive one,
 * and both read-to-sleep entry points sort the pair into reader and child before using that role.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialTest
	{
		/// <summary>
		/// Passes on the actor's vampire state alone; the target, topic and autonomy flag are
		/// ignored.
		/// </summary>
		public static bool TestActorIsVampire(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.SimDescription.IsVampire;
		}

		/// <summary>
		/// Passes on the target's vampire state alone, the mirror of TestActorIsVampire.
		/// </summary>
		public static bool TestTargetIsVampire(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsVampire;
		}

		/// <summary>
		/// Either occult kind on the target is enough; the actor is not checked.
		/// </summary>
		public static bool TestTargetIsVampireOrWerewolf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsVampire || target.SimDescription.IsWerewolf;
		}

		public static bool TestHypnoticGaze(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Needs a vampire actor and a target without the Dazed buff, so a target that is
			// already dazed cannot be gazed at again.
			return (actor.SimDescription.IsVampire && (!target.BuffManager.HasElement(ActorSystems.BuffNames.Dazed)));
		}

		public static bool IsGossipCelebrityAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Accepts while the target's give-celebrity-gossip cooldown is not running.
			// IsGossipCelebrityReject returns the exact negation, so for any pair exactly one of
			// the two holds.
			return (!target.CelebrityManager.IsGiveCelebrityGossipCooldownInProgress());
		}

		public static bool IsGossipCelebrityReject(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (!IsGossipCelebrityAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback));
		}

		public static bool TestCanSimEnterVelvetRopes(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sim sim;
			Interfaces.IVelvetRopes velvetRopes;
			// Whichever sim holds an active Bouncer role supplies the velvet ropes through its
			// role-giving object, and the other sim is the one checked. The actor is tried first,
			// so if both are bouncers the target is the one checked. If neither is a bouncer, the
			// test fails.
			if ((actor.SimDescription.HasActiveRole && (actor.SimDescription.AssignedRole.Type == Roles.Role.RoleType.Bouncer)))
			{
				sim = target;
				velvetRopes = (actor.SimDescription.AssignedRole.RoleGivingObject as Interfaces.IVelvetRopes);
			}
			else
				if ((target.SimDescription.HasActiveRole && (target.SimDescription.AssignedRole.Type == Roles.Role.RoleType.Bouncer)))
				{
					sim = actor;
					velvetRopes = (target.SimDescription.AssignedRole.RoleGivingObject as Interfaces.IVelvetRopes);
				}
				else
				{
					return false;
				}
			// Entry is judged for the non-bouncer sim only.
			return velvetRopes.CanSimEnter(sim.SimDescription, false);
		}

		public static bool IsBouncerSocialAvailable(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sim sim;
			Interfaces.IVelvetRopes velvetRopes;
			// Bouncer and checked sim are chosen exactly as in TestCanSimEnterVelvetRopes.
			if ((actor.SimDescription.HasActiveRole && (actor.SimDescription.AssignedRole.Type == Roles.Role.RoleType.Bouncer)))
			{
				sim = target;
				velvetRopes = (actor.SimDescription.AssignedRole.RoleGivingObject as Interfaces.IVelvetRopes);
			}
			else
				if ((target.SimDescription.HasActiveRole && (target.SimDescription.AssignedRole.Type == Roles.Role.RoleType.Bouncer)))
				{
					sim = actor;
					velvetRopes = (target.SimDescription.AssignedRole.RoleGivingObject as Interfaces.IVelvetRopes);
				}
				else
				{
					return false;
				}
			// The social is offered only when the bouncer is available and the other sim does not
			// own the lot. An unavailable bouncer fails whatever the ownership.
			if (velvetRopes.IsBouncerAvailable())
			{
				return (!velvetRopes.DoesSimOwnLot(sim));
			}
			return false;
		}

		public static bool TestGoodbye(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Only butler targets lose the goodbye; targets with no service, or with any other
			// service type, pass.
			if ((target.Service != null) && (target.Service.ServiceType == Services.ServiceType.Butler))
			{
				return false;
			}
			return true;
		}

		public static bool CanWatchTheStars(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Depends only on the game clock; both sims are ignored.
			return Utilities.SimClock.IsNightTime();
		}

		public static bool ImaginaryFriendLeaveMeAloneTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			ActorSystems.OccultImaginaryFriend imaginaryFriend;
			// The target must be an imaginary friend in its imaginary form, not its real one, and
			// the actor must be its owner, matched by description id. A failed lookup also fails
			// the test.
			if (!ActorSystems.OccultImaginaryFriend.TryGetOccultFromSim(target, out imaginaryFriend) || imaginaryFriend.IsReal)
			{
				return false;
			}
			if (imaginaryFriend.OwnerSimDescriptionId != actor.SimDescription.SimDescriptionId)
			{
				return false;
			}
			return true;
		}

		public static bool ImaginaryFriendBlamePrankOnFriendlyTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Only targets currently holding the BelievesInImaginaryFriend topic pass.
			if (target.SocialComponent.HasActiveTopic("BelievesInImaginaryFriend"))
			{
				return true;
			}
			return false;
		}

		public static bool ImaginaryFriendBlamePrankOnProcTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Three conditions must all hold: the actor has a punishment record, the target is a
			// valid punisher, and the blame window after the last prank scold is still open.
			ChildAndTeenUpdates.Punishment punishment = actor.Punishment;
			if (punishment == null)
			{
				return false;
			}
			if (!ChildAndTeenUpdates.Punishment.IsSimValidPunisher(target))
			{
				return false;
			}
			// The deadline is the last prank scold time plus kMinutesAfterScoldToAllowBlamePrank
			// minutes. For example, with a 30-minute setting and a scold at 10:00, blaming is
			// allowed through 10:30 and fails once the clock is past it.
			if (Utilities.SimClock.Add(punishment.LastScoldTimeFromPrank, Utilities.TimeUnit.Minutes, ChildAndTeenUpdates.Punishment.kMinutesAfterScoldToAllowBlamePrank) < Utilities.SimClock.CurrentTime())
			{
				return false;
			}
			return true;
		}

		public static bool TestComplimentParty(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Only a young adult or older sim complimenting a teen who hosts a TeenParty situation
			// is blocked. Teens at someone else's party, and every other pair, pass.
			if (target.SimDescription.Teen && actor.SimDescription.YoungAdultOrAbove)
			{
				Situations.TeenParty situation = target.GetSituationOfType<Situations.TeenParty>();
				if (((situation != null) && (situation.Host == target)))
				{
					return false;
				}
			}
			return true;
		}

		public static bool ImaginaryFriendCleanUpForMeTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			ActorSystems.OccultImaginaryFriend imaginaryFriend;
			// The target must be an imaginary friend in imaginary form, and the actor must be on
			// the home lot.
			if (!ActorSystems.OccultImaginaryFriend.TryGetOccultFromSim(target, out imaginaryFriend) || imaginaryFriend.IsReal)
			{
				return false;
			}
			Core.Lot home = actor.LotHome;
			if (actor.LotCurrent != home)
			{
				return false;
			}
			// There is work to do if the friend's autonomy finds a BeMaid action on the home lot
			// under a constraint search, or if the lot has puddles or burnt tiles that clean-all
			// can handle. Only when both are absent does the test fail, with a nothing-to-clean-up
			// tooltip.
			Interactions.InteractionInstance beMaid = target.Autonomy.FindBestActionForCommodityOnLot(Autonomy.CommodityKind.BeMaid, home, Autonomy.AutonomySearchType.Constraint);
			if ((beMaid == null) && (!home.HasCleanAllAblePuddlesOrBurntTiles()))
			{
				greyedOutTooltipCallback = Interactions.InteractionInstance.CreateTooltipCallback(ActorSystems.OccultImaginaryFriend.LocalizeString("NothingToCleanUp", new object[0]));
				return false;
			}
			return true;
		}

		public static bool ImaginaryFriendTalkAboutTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Offered for any target except one that is itself an imaginary friend.
			if (target.SimDescription.IsImaginaryFriend)
			{
				return false;
			}
			return true;
		}

		public static bool ImaginaryFriendTalkAboutPositiveTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Believing in the imaginary friend is enough for a positive reaction on its own.
			if (target.SocialComponent.HasActiveTopic("BelievesInImaginaryFriend"))
			{
				return true;
			}
			// Otherwise any one of seven listed traits, or the GleefulGrape buff, makes the
			// reaction positive.
			if (target.HasTrait(ActorSystems.TraitNames.Childish) || target.HasTrait(ActorSystems.TraitNames.EasilyImpressed) || target.HasTrait(ActorSystems.TraitNames.Excitable) || target.HasTrait(ActorSystems.TraitNames.ExtraCreative) || target.HasTrait(ActorSystems.TraitNames.Friendly) || target.HasTrait(ActorSystems.TraitNames.Insane) || target.HasTrait(ActorSystems.TraitNames.Nurturing) || target.BuffManager.HasElement(ActorSystems.BuffNames.GleefulGrape))
			{
				return true;
			}
			return false;
		}

		public static bool ImaginaryFriendTalkAboutNegativeTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// MeanSpirited or NoSenseOfHumor makes the reaction negative even when the positive
			// test would pass. For example, a Friendly but MeanSpirited target reacts negatively.
			if ((target.HasTrait(ActorSystems.TraitNames.MeanSpirited) || target.HasTrait(ActorSystems.TraitNames.NoSenseOfHumor)))
			{
				return true;
			}
			// Otherwise this is the exact complement of the positive test, so a target with none
			// of the listed traits, buffs or topic reacts negatively.
			return !ImaginaryFriendTalkAboutPositiveTest(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		public static bool ImaginaryFriendGetMeASnackTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Core.Lot lotCurrent = actor.LotCurrent;
			// The actor must be at home, the target must be an imaginary friend in imaginary form,
			// and the home lot must hold at least one fridge.
			if (lotCurrent != actor.LotHome)
			{
				return false;
			}
			ActorSystems.OccultImaginaryFriend imaginaryFriend;
			if (!ActorSystems.OccultImaginaryFriend.TryGetOccultFromSim(target, out imaginaryFriend) || imaginaryFriend.IsReal)
			{
				return false;
			}
			return (lotCurrent.GetObjects<Objects.FoodObjects.IFridge>().Length > 0);
		}

		public static bool TestActiveCane(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The actor must be allowed a cane and must carry at least one Cane in inventory.
			if (!Objects.Cane.IsAllowedToUseCane(actor))
			{
				return false;
			}
			return actor.Inventory.ContainsType(typeof(Objects.Cane), 1);
		}

		public static bool TestCanTeachToDrive(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// A target who can already drive needs no teaching.
			if (target.SimDescription.CanDrive)
			{
				return false;
			}
			// Sims outside the actor's household need an existing relationship whose liking
			// reaches kTeachToDriveNonHouseholdSimsMinimumLTR. A missing relationship fails the
			// test.
			if (actor.Household != target.Household)
			{
				Relationship r = actor.SimDescription.GetRelationship(target.SimDescription, false);
				if (r == null)
				{
					return false;
				}
				if (r.LTR.Liking < Skills.LearnToDriveSkill.LearnToDrive.kTeachToDriveNonHouseholdSimsMinimumLTR)
				{
					return false;
				}
			}
			// A grounded learner cannot be taught.
			if (ChildAndTeenUpdates.Punishment.IsSimGrounded(target))
			{
				return false;
			}
			Objects.Vehicles.Vehicle vehicle;
			// Passing every check still requires a usable car; this call may set the tooltip when
			// none is found.
			return Skills.LearnToDriveSkill.TryGetCarForLearnToDrive(actor, target, false, out vehicle, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// Mirrors TestCanTeachToDrive with roles swapped: the actor is the learner, butler targets
		/// cannot teach, the liking threshold is kLearnToDriveNonHouseholdSimsMinimumLTR, and
		/// grounding is checked on the actor.
		/// </summary>
		public static bool TestCanLearnToDrive(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.CanDrive)
			{
				return false;
			}
			if ((target.Service != null) && (target.Service.ServiceType == Services.ServiceType.Butler))
			{
				return false;
			}
			if (actor.Household != target.Household)
			{
				Relationship r = actor.SimDescription.GetRelationship(target.SimDescription, false);
				if (r == null)
				{
					return false;
				}
				if (r.LTR.Liking < Skills.LearnToDriveSkill.LearnToDrive.kLearnToDriveNonHouseholdSimsMinimumLTR)
				{
					return false;
				}
			}
			if (ChildAndTeenUpdates.Punishment.IsSimGrounded(actor))
			{
				return false;
			}
			Objects.Vehicles.Vehicle vehicle;
			return Skills.LearnToDriveSkill.TryGetCarForLearnToDrive(actor, target, false, out vehicle, ref greyedOutTooltipCallback);
		}

		public static bool TestTalkAboutProblemsDaycareChild(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Passes the decision on to the daycare career's rules for the pair.
			return ActiveCareer.ActiveCareers.Daycare.TalkAboutProblems.CanTalkAboutProblems(actor, target);
		}

		public static bool TestAskToMakeAToast(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Passes the decision on to the bachelor party's rules for the pair.
			return Situations.BachelorParty.CanAskToMakeAToast(actor, target);
		}

		public static bool ReadToSleepProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Fails unless at least one of the two product versions EP4 or EP11 is installed.
			if ((!GameUtils.IsInstalled(ProductVersion.EP4)) && (!GameUtils.IsInstalled(ProductVersion.EP11)))
			{
				return false;
			}
			Sim parent;
			Sim child;
			// A teen or older actor is the reader and the target is the child; otherwise the roles
			// are reversed.
			if (actor.SimDescription.TeenOrAbove)
			{
				parent = actor;
				child = target;
			}
			else
			{
				parent = target;
				child = actor;
			}
			// Calls the shared test as a socialization that is not yet running. A child already in
			// a read-to-sleep object fails, and otherwise the first accepting lot object decides
			// through the book check.
			return TestReadToSleep(parent, child, true, false, ref greyedOutTooltipCallback);
		}

		public static bool ReadToSleepMotiveTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sim sim2;
			// Picks the child exactly as ReadToSleepProceduralTest does.
			if (actor.SimDescription.TeenOrAbove)
			{
				sim2 = target;
			}
			else
			{
				sim2 = actor;
			}
			float energyValue = sim2.Motives.GetValue(Autonomy.CommodityKind.Energy);
			// True when any motive other than energy that has a serious failure condition sits
			// below energy. For example, with energy at 40, such a motive at -20 returns true. If
			// every such motive is at or above energy, or none exist, the result is false.
			foreach (Autonomy.Motive m in sim2.Motives.AllMotives)
			{
				if (((m.Commodity != Autonomy.CommodityKind.Energy) && m.MotiveHasSeriousFailureCondition) && (m.Value < energyValue))
				{
					return true;
				}
			}
			return false;
		}

		public static bool TestReadToSleep(Sim parent, Sim child, bool fromSocialization, bool running, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The child needs at least one of the Sleepy, Tired or Exhausted buffs, or nothing
			// else is checked.
			if (!child.BuffManager.HasAnyElement(new ActorSystems.BuffNames[] { ActorSystems.BuffNames.Sleepy, ActorSystems.BuffNames.Tired, ActorSystems.BuffNames.Exhausted }))
			{
				return false;
			}
			Interfaces.IReadToSleepObject readToSleepObject = child.Posture.Container as Interfaces.IReadToSleepObject;
			// A child whose posture container is a read-to-sleep object accepting the pair fails
			// for socialization callers. Other callers need books while not running, and pass
			// outright while running.
			if ((readToSleepObject != null) && readToSleepObject.TestReadToSleep(parent, child))
			{
				if (fromSocialization)
				{
					return false;
				}
				if (!running)
				{
					return Actors.Sim.Sim_ReadToSleep_PickBook.HasBooksToRead(parent, child, ref greyedOutTooltipCallback);
				}
				return true;
			}
			// A non-social caller that is not running and whose child is of Child age fails here
			// instead of scanning the lot.
			if ((!fromSocialization && (!running)) && child.SimDescription.Child)
			{
				return false;
			}
			// Otherwise the first read-to-sleep object on the child's current lot that accepts the
			// pair decides, with the same book check while not running. No accepting object means
			// false.
			foreach (Interfaces.IReadToSleepObject o in child.LotCurrent.GetObjects<Interfaces.IReadToSleepObject>())
			{
				if (o.TestReadToSleep(parent, child))
				{
					if (!running)
					{
						return Actors.Sim.Sim_ReadToSleep_PickBook.HasBooksToRead(parent, child, ref greyedOutTooltipCallback);
					}
					return true;
				}
			}
			return false;
		}

		public static bool BegForForgivenessProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The punishment system decides whether the actor may beg the target for forgiveness.
			return ChildAndTeenUpdates.Punishment.CanSimBegForForgiveness(actor, target);
		}

		public static bool PunishmentForgiveProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The punishment system decides whether the actor may forgive the punished target.
			return ChildAndTeenUpdates.Punishment.CanSimForgivePunishedSim(actor, target);
		}

		public static bool ShouldSimBeDeniedForgiveness(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Only the actor is consulted; the target plays no part.
			return ChildAndTeenUpdates.Punishment.ShouldSimBeDeniedWhenBeggingForForgiveness(actor);
		}

		public static bool TestTalkAboutBoardingSchoolFriendly(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			ChildAndTeenUpdates.BoardingSchool.BoardingSchoolInfo actorInfo = actor.SimDescription.BoardingSchool;
			ChildAndTeenUpdates.BoardingSchool.BoardingSchoolInfo targetInfo = target.SimDescription.BoardingSchool;
			// Both sims need boarding school info. The test passes when their GraduatedHigh values
			// match, which includes both being None.
			if ((actorInfo == null) || (targetInfo == null))
			{
				return false;
			}
			return (actorInfo.GraduatedHigh == targetInfo.GraduatedHigh);
		}

		public static bool TestTalkAboutBoardingSchoolNeutral(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			ChildAndTeenUpdates.BoardingSchool.BoardingSchoolInfo actorInfo = actor.SimDescription.BoardingSchool;
			// The actor must have graduated from a school, meaning the value is not None.
			if ((actorInfo == null) || (actorInfo.GraduatedHigh == ChildAndTeenUpdates.BoardingSchool.BoardingSchoolTypes.None))
			{
				return false;
			}
			ChildAndTeenUpdates.BoardingSchool.BoardingSchoolData boardingSchoolData;
			// The target passes by having any one of that school's traits. A school with no entry
			// in the data list fails.
			if (ChildAndTeenUpdates.BoardingSchool.BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(actor.SimDescription.BoardingSchool.GraduatedHigh, out boardingSchoolData))
			{
				foreach (ActorSystems.TraitNames trait in boardingSchoolData.SchoolTraits)
				{
					if (target.HasTrait(trait))
					{
						return true;
					}
				}
			}
			return false;
		}

		public static bool AskToRemoveCostumeProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Only the target's costume matters.
			return Actors.Sim.PlayPretend.IsSimWearingACostume(target);
		}

		public static bool BeFriskyProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Both sims must have the JustMarried buff and the actor's partner must be the target.
			// The imaginary friend romance rule must also allow the pair.
			return ((((actor.BuffManager.HasElement(ActorSystems.BuffNames.JustMarried) && target.BuffManager.HasElement(ActorSystems.BuffNames.JustMarried)) && (actor.Partner == target.SimDescription)) && ActorSystems.OccultImaginaryFriend.CanSimGetRomanticWithSim(actor, target)));
		}

		public static bool TestCanNuzzleWith(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			CAS.SimDescription targetDescription = target.SimDescription;
			CAS.SimDescription actorDescription = actor.SimDescription;
			// Young animals and humans may only nuzzle a young adult or older member of the
			// matching species, checked both ways. Foals and humans need such a horse, puppies
			// such a dog-species sim, and kittens such a cat. For example, a human and an adult
			// horse pass, while a human and an adult dog fail here.
			if ((actor.IsFoal || actor.IsHuman) && (!target.IsHorse || !targetDescription.YoungAdultOrAbove))
			{
				return false;
			}
			if ((target.IsFoal || target.IsHuman) && (!actor.IsHorse || !actorDescription.YoungAdultOrAbove))
			{
				return false;
			}
			if (actor.IsPuppy && (!target.IsADogSpecies || !targetDescription.YoungAdultOrAbove))
			{
				return false;
			}
			if (target.IsPuppy && (!actor.IsADogSpecies || !actorDescription.YoungAdultOrAbove))
			{
				return false;
			}
			if ((actor.IsKitten && (!target.IsCat || !targetDescription.YoungAdultOrAbove)) || (target.IsKitten && (!actor.IsCat || !actorDescription.YoungAdultOrAbove)))
			{
				return false;
			}
			// Pairs where no rule applies, such as two adult dogs, pass.
			return true;
		}

		public static bool TestGhostStory(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Builds a TellGhostStory instance for the actor aimed at the target and returns that
			// instance's own Test result. Priority is AutonomousMax for autonomous requests and
			// UserDirected otherwise.
			Interactions.InteractionPriority priority = new Interactions.InteractionPriority(isAutonomous ? Interactions.InteractionPriorityLevel.AutonomousMax : Interactions.InteractionPriorityLevel.UserDirected);
			Actors.Sim.TellGhostStory.Definition definition = new Actors.Sim.TellGhostStory.Definition(target);
			Interactions.InteractionInstance instance = definition.CreateInstance(actor, actor, priority, isAutonomous, true);
			if (!instance.Test())
			{
				return false;
			}
			return true;
		}

		public static bool ShareInterestsProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// True while the actor still has conversation-learnable traits of the target to
			// discover. With no relationship or no information record, the test fails.
			Relationship relationship = actor.GetRelationship(target, false);
			if (relationship == null)
			{
				return false;
			}
			InformationLearnedAboutSim infoAbout = relationship.InformationAbout(target);
			if (infoAbout == null)
			{
				return false;
			}
			return (!infoAbout.KnowsAllTraitsLearnableThroughConversation(target.SimDescription));
		}

		public static bool PraiseScoldTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			ActorSystems.PetManager petManager = target.SimDescription.PetManager;
			// Targets with a pet reinforcement manager need at least one recorded reinforcement
			// event. Targets without one skip straight to the wild horse and unicorn check, which
			// decides the rest.
			if ((petManager != null) && petManager.HasReinforcementManager)
			{
				ActorSystems.PetReinforcementManager reinforcementManager = petManager.GetPetReinforcementManager();
				if (reinforcementManager.NumReinforcementEvents <= 0)
				{
					return false;
				}
			}
			return IsTargetNotWildHorseOrNPCUnicorn(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		public static bool StampAtProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Autonomy.Motives motives = actor.Motives;
			// An existing HorseStamp motive at 20 or above blocks the social with a
			// recently-stamped tooltip naming the target.
			if (motives.HasMotive(Autonomy.CommodityKind.HorseStamp) && (motives.GetValue(Autonomy.CommodityKind.HorseStamp) >= 20f))
			{
				greyedOutTooltipCallback = Interactions.InteractionInstance.CreateTooltipCallback(Utilities.Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim/StampAt:RecentlyStamped", new object[] { target }));
				return false;
			}
			// Autonomous stamping also needs the AggressivePet trait; user-directed stamping skips
			// this check.
			if (isAutonomous && (!actor.TraitManager.HasElement(ActorSystems.TraitNames.AggressivePet)))
			{
				return false;
			}
			return true;
		}

		public static bool BegForHarvestableProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// A horse being ridden fails silently, with no tooltip.
			if (actor.IsInBeingRiddenPosture)
			{
				return false;
			}
			Autonomy.Motives motives = actor.Motives;
			// A cooldown motive at or above kBegForHarvestableCooldownThreshold fails with a
			// begged-too-recently tooltip.
			if (motives.GetValue(Autonomy.CommodityKind.HorseBegForHarvestable) >= PetSocialTunables.kBegForHarvestableCooldownThreshold)
			{
				greyedOutTooltipCallback = Interactions.InteractionInstance.CreateTooltipCallback(Utilities.Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim/BegForHarvestable:BeggedTooRecentlyTooltip", new object[0]));
				return false;
			}
			return true;
		}

		public static bool HorseKickProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The checks run in order: a pregnant target fails first, then an autonomous kick
			// needs MeanPet. The can't-kick-with-rider tooltip appears only when both earlier
			// checks pass.
			if (target.SimDescription.IsPregnant)
			{
				return false;
			}
			if (isAutonomous && (!actor.TraitManager.HasElement(ActorSystems.TraitNames.MeanPet)))
			{
				return false;
			}
			if (actor.IsInBeingRiddenPosture)
			{
				greyedOutTooltipCallback = Interactions.InteractionInstance.CreateTooltipCallback(Utilities.Localization.LocalizeString("Gameplay/Actors/Sim/HorseKick:CantKickWithRiderTooltip", new object[] { actor }));
				return false;
			}
			return true;
		}

		public static bool GrowlAtCoinFlip(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Ignores its inputs and draws a fresh coin flip, so repeated calls for the same pair
			// can differ.
			return Core.RandomUtil.CoinFlip();
		}

		public static bool WhisperToHorseProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The riding skill alone decides whether the actor may use the whisper social.
			if (!Skills.RidingSkill.CanUseWhisperSocial(actor.SimDescription))
			{
				return false;
			}
			return true;
		}
	}
}
