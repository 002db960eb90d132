/*
 * Runs the shared checks that decide whether an interaction may be offered or run, and builds the
 * strings and scores the interaction menus and autonomy use. CommonTests, SpecialCaseTests and
 * SpecialCaseTooltipTests each walk a fixed chain of early-returning checks and give back the
 * first failing InteractionTestResult, or Pass when none fails. The age-specific checks flow from
 * GetSpecialCaseAgeTests through TestSpecialCaseAgeTests into RunSpecialCaseAgeTests, which calls
 * GetHouseholdRelationship. CalculatePostureCheckScore multiplies per-condition factors from
 * GetPostureCheckScore or from a definition's own provider. Localization keys are built from
 * tuning names and probed up the target's base-type chain.
 */
using System;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Interactions
{
	/// <summary>
	/// Stateless helpers; the only shared value is the key suffix field below.
	/// </summary>
	public static class InteractionDefinitionUtilities
	{
		/// <summary>
		/// Suffix appended to every key GetInteractionLocalizationKey builds; it is a mutable
		/// static, so changing it changes every later lookup.
		/// </summary>
		public static string kInteractionNameConstant = ":InteractionName";

		public static string GetInteractionNameForUI(ref InteractionInstanceParameters parameters)
		{
			string name = parameters.InteractionDefinition.GetInteractionName(ref parameters);
			// The banned-name wrapping applies only when EP4 is installed and the punishment
			// system reports this actor, target and definition as banned.
			if (GameUtils.IsInstalled(ProductVersion.EP4) && ChildAndTeenUpdates.Punishment.IsInteractionBanned(parameters.Actor as Sim, parameters.Target, parameters.InteractionDefinition))
			{
				name = Localization.LocalizeString("Gameplay/Excel/Punishment/BanFunObject:InteractionNameAppended", name);
			}
			return name;
		}

		public static string GetInteractionLocalizationKey(Type targetType, InteractionObjectPair iop)
		{
			// Without tuning there is nothing to build a key from, so the method returns
			// string.Empty.
			InteractionTuning tuning = iop.Tuning;
			if (tuning != null)
			{
				string shortName = tuning.ShortInteractionName;
				// An empty tuned short name falls back to one derived from the definition's nested
				// type name.
				if (shortName == null || shortName == string.Empty)
				{
					shortName = GuessShortInteractionNameFromType(iop);
				}
				// The first probe uses the tuning's object name; later probes use the base types
				// of targetType, starting with its direct base, not targetType itself.
				string typeName = tuning.FullObjectName;
				Type type = targetType;
				string key;
				do
				{
					StringBuilder stringBuilder = new StringBuilder();
					// Substring(6) drops the first six characters, the length of "Sims3.", before
					// dots become slashes. Example: "Sims3.Gameplay.Objects.Chair" with short name
					// "Sit" gives "Gameplay/Objects/Chair/Sit:InteractionName".
					stringBuilder.Append(typeName.Substring(6).Replace('.', '/'));
					stringBuilder.Append("/");
					stringBuilder.Append(shortName);
					stringBuilder.Append(kInteractionNameConstant);
					key = stringBuilder.ToString();
					if (StringTable.HasLocalizedString(key))
					{
						return key;
					}
					// Climbing to the base type lets a subclass reuse its parent's localized name
					// when it has none of its own.
					type = type.BaseType;
					typeName = type.ToString();
				}
				while (typeName.IndexOf("Sims3") != -1);
				return key;
			}
			return string.Empty;
		}

		internal static string GuessShortInteractionNameFromType(InteractionObjectPair iop)
		{
			// Example: "Sims3.Gameplay.Objects.Chair+Sit+Definition" becomes
			// "Chair+Sit+Definition" after the last dot, then "Chair+Sit" after cutting at the
			// last '+', then "Sit".
			string name = iop.InteractionDefinition.GetType().FullName;
			name = name.Substring(name.LastIndexOf(".") + 1);
			int definitionSeparator = name.LastIndexOf('+');
			// The definition type is expected to be nested, since this cut needs at least one '+'
			// in the name.
			name = name.Substring(0, definitionSeparator);
			if (name.Contains("+"))
			{
				int outerSeparator = name.LastIndexOf("+");
				name = name.Substring(outerSeparator + 1);
			}
			return name;
		}

		public static InteractionTestResult RunSpecialCaseAgeTests(ref InteractionInstanceParameters parameters, Sim actorSim, Sim targetSim, SpecialCaseAgeTests tests)
		{
			// Both sims are required; a missing one fails before any flag is read.
			if (actorSim == null || targetSim == null)
			{
				return InteractionTestResult.GenericFail;
			}
			if (tests == SpecialCaseAgeTests.Pass)
			{
				return InteractionTestResult.Pass;
			}
			// The held-by-other-sim check applies only to effectively autonomous requests; a sim
			// holding itself or held by the actor is not blocked.
			if ((tests & SpecialCaseAgeTests.DisallowIfHeldByOtherSim) != 0 && parameters.EffectivelyAutonomous)
			{
				Sim holder = targetSim.Posture.Container as Sim;
				if (holder != null && holder != targetSim && holder != actorSim)
				{
					return InteractionTestResult.Age_HeldByOtherSim;
				}
			}
			if ((tests & SpecialCaseAgeTests.DisallowIfTargetRunningUserDirectedInteraction) != 0)
			{
				InteractionInstance headInteraction = targetSim.InteractionQueue.GetHeadInteraction();
				// Blocks only when the target's current head interaction outranks this request's
				// priority and the request is effectively autonomous.
				if (headInteraction != null && parameters.EffectivelyAutonomous && headInteraction.GetPriority().Level > parameters.Priority.Level)
				{
					return InteractionTestResult.Age_TargetRunningUserDirectedInteraction;
				}
			}
			// A shared household, or a Bonehilda actor, passes here and skips every later check,
			// including the away-from-home and relationship tests.
			if ((tests & SpecialCaseAgeTests.AllowIfSameHousehold) != 0 && (actorSim.Household == targetSim.Household || actorSim.SimDescription.IsBonehilda))
			{
				return InteractionTestResult.Pass;
			}
			// Being in daycare with this provider or babysitter exempts the target from the
			// away-from-home and relationship checks below.
			bool inDaycare = DaycareSituation.IsChildInDaycareSituationWithDaycareProviderOrBabysitter(targetSim, actorSim);
			if ((tests & SpecialCaseAgeTests.DisallowIfTargetIsAwayFromHome) != 0 && targetSim.LotCurrent != targetSim.LotHome && !inDaycare)
			{
				return InteractionTestResult.Age_TargetIsAwayFromHome;
			}
			bool requiresHouseholdMember = 0 != (tests & SpecialCaseAgeTests.DisallowIfNotHouseholdMember);
			bool requiresHouseholdOrFriend = 0 != (tests & SpecialCaseAgeTests.DisallowIfNotHouseholdOrFriend);
			// Active firefighters and sims working a job on the target's current lot skip the
			// relationship requirement entirely.
			if (requiresHouseholdMember || requiresHouseholdOrFriend)
			{
				if (!actorSim.IsActiveFirefighter && !Occupation.SimIsWorkingAtJobOnLot(actorSim, targetSim.LotCurrent) && !inDaycare)
				{
					GetHouseholdRelationship(actorSim, targetSim, out var positive, out var friendly);
					// Fails when the required level is missing: "positive" for household-member
					// tests, "friendly" for household-or-friend tests.
					if ((requiresHouseholdMember && !positive) || (requiresHouseholdOrFriend && !friendly))
					{
						// Babysitter, child-protection and butler services excuse the missing
						// relationship, but a Bonehilda actor is refused even while performing
						// one.
						if (!actorSim.IsPerformingAnyServiceOfType(ServiceType.Babysitter | ServiceType.SocialWorkerChildProtection | ServiceType.Butler) || actorSim.SimDescription.IsBonehilda)
						{
							return InteractionTestResult.Age_InsufficientHouseholdRelationship;
						}
					}
				}
			}
			return InteractionTestResult.Pass;
		}

		public static void GetHouseholdRelationship(Sim actor, Sim target, out bool positive, out bool friendly)
		{
			// Both outputs start false, so a target without a household yields false and false.
			positive = false;
			friendly = false;
			Household household = target.Household;
			if (household != null)
			{
				foreach (Sim sim in household.Sims)
				{
					Relationship relationship = Relationship.Get(actor, sim, false);
					if (relationship != null)
					{
						// Members the actor likes less than the stranger threshold are skipped
						// outright, even if the two are friends or romantic.
						if (relationship.LTR.Liking < Sim.kBabyToddlerLikingThresholdToAllowInteractionsWithStrangers)
						{
							continue;
						}
						// positive becomes true as soon as any member clears the liking threshold;
						// friendly additionally needs friendship or romance with that same member,
						// and ends the search.
						positive = true;
						if (relationship.AreFriendsOrRomantic())
						{
							friendly = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns a 0 to 1 factor that CalculatePostureCheckScore multiplies into a posture's
		/// score; a condition with no case here scores 0.
		/// </summary>
		public static float GetPostureCheckScore(CommodityKind condition, InteractionObjectPair iop, IGameObject target)
		{
			switch (condition)
			{
			case CommodityKind.NextToTarget:
			{
				// Non-actor targets and actors without a posture score 0; otherwise 1 only when
				// the candidate is the container the target's posture sits in.
				if (!(target is IActor targetActor) || targetActor.Posture == null)
				{
					return 0f;
				}
				if (iop.Target == targetActor.Posture.Container)
				{
					return 1f;
				}
				return 0f;
			}
			case CommodityKind.IsTarget:
				if (iop.Target == target)
				{
					return 1f;
				}
				return 0f;
			case CommodityKind.InFrontOfSurfaceForTarget:
				if (target.IsObjectInFrontOfMe(iop.Target))
				{
					return 1f;
				}
				return 0f;
			// Scooting state is not scored here, so both chair conditions are neutral.
			case CommodityKind.ChairNotScootedIntoSurface:
			case CommodityKind.ChairScootedIntoSurface:
				return 1f;
			case CommodityKind.NextToSim:
			{
				// The eating surface is taken from the candidate itself or, for a dining chair
				// parented to a surface, from that chair's parent.
				IGameObject chairTarget = iop.Target;
				IChairOwningEatingSurface chairOwningEatingSurface = chairTarget as IChairOwningEatingSurface;
				if (chairOwningEatingSurface == null)
				{
					IChairDining chairDining = chairTarget as IChairDining;
					if (chairDining == null || !chairDining.IsParentedToSurface())
					{
						return 0f;
					}
					if (chairTarget != null)
					{
						chairOwningEatingSurface = chairTarget.Parent as IChairOwningEatingSurface;
					}
				}
				if (chairOwningEatingSurface != null)
				{
					// Preference falls in steps: a relative at the surface scores 1, a friend 0.5,
					// an empty surface 0.3, anything else 0.1.
					if (chairOwningEatingSurface.HasRelativeSittingAtSurface(target.Parent as Sim))
					{
						return 1f;
					}
					if (chairOwningEatingSurface.HasFriendSittingAtSurface(target.Parent as Sim))
					{
						return 0.5f;
					}
					if (chairOwningEatingSurface.HasNoOne())
					{
						return 0.3f;
					}
				}
				return 0.1f;
			}
			case CommodityKind.ChairIsNotBarstool:
				if (iop.Target is IChairBarStool)
				{
					return 0f;
				}
				return 1f;
			case CommodityKind.MutualFacing:
				return GameObject.MutuallyFacing(iop.Target, target);
			case CommodityKind.CanGroupChat:
			{
				IGameObject container = null;
				IGameObject chatTarget = iop.Target;
				// A target already contained by the candidate scores 1; otherwise the two must
				// share a room, be closer than the group-talk range minus 2 units, and each lie in
				// the other's vision cone.
				if (target is Sim sim)
				{
					container = sim.Posture.Container;
				}
				if (container == chatTarget)
				{
					return 1f;
				}
				if (chatTarget.RoomId == target.RoomId && chatTarget.GetDistanceToObject(target) < Sim.MaxDistanceForGroupTalk - 2f && chatTarget.PointIsInVisionCone(target.Position) && target.PointIsInVisionCone(chatTarget.Position))
				{
					return 1f;
				}
				return 0f;
			}
			case CommodityKind.MayCarryChild:
				return 1f;
			case CommodityKind.TargetInInventory:
			{
				// Needs an actor with a posture; the score is 1 only if the candidate object is in
				// that actor's inventory.
				if (!(target is IActor inventoryActor) || inventoryActor.Posture == null)
				{
					return 0f;
				}
				if (inventoryActor.Inventory.Contains(iop.Target))
				{
					return 1f;
				}
				return 0f;
			}
			case CommodityKind.PreferIfCurrentPosture:
				if (target is IActor postureActor)
				{
					bool outputsStanding = false;
					// A 1 is returned as soon as the current posture satisfies any of the
					// tradeoff's outputs; otherwise an output of Standing gives 0.5, and
					// everything else, including non-actor targets, gets 0.1.
					foreach (CommodityChange output in iop.Tradeoff.mOutputs)
					{
						if (postureActor.Posture.Satisfies(output.Commodity, target))
						{
							return 1f;
						}
						if (output.Commodity == CommodityKind.Standing)
						{
							outputsStanding = true;
						}
					}
					if (outputsStanding)
					{
						return 0.5f;
					}
				}
				return 0.1f;
			case CommodityKind.ContainerParentedToTarget:
				// A null target passes; otherwise the candidate must be parented directly to it.
				if (target != null && iop.Target.Parent != target)
				{
					return 0f;
				}
				return 1f;
			case CommodityKind.ScoredByTargetInteraction:
				return 1f;
			case CommodityKind.FacingTarget:
				return iop.Target.ObjectFacingMe(target);
			}
			return 0f;
		}

		public static float CalculatePostureCheckScore(InteractionDefinition interactionDefinition, Sim actor, PreconditionSet set, InteractionObjectPair iop, IGameObject target)
		{
			// Starts from the precondition set's base value and multiplies in one factor per
			// posture-check condition. Example: value 2, factors 0.5 and 1, with a head
			// interaction giving 0.5 each, yields 2 × 0.5 × 0.5 × 1 × 0.5 = 0.25.
			float score = set.Value;
			IProvidesPostureCheckScore providesPostureCheckScore = interactionDefinition as IProvidesPostureCheckScore;
			IProvidesPostureCheckScore headPostureCheckScore = null;
			InteractionInstance headInteraction = actor.InteractionQueue.GetHeadInteraction();
			if (headInteraction != null)
			{
				headPostureCheckScore = headInteraction.InteractionDefinition as IProvidesPostureCheckScore;
			}
			foreach (CommodityKind condition in set.Conditions)
			{
				if (CommodityTest.IsPostureCheck(condition))
				{
					// A definition that scores postures itself replaces the default scorer; the
					// head interaction's scorer, when present, multiplies in addition.
					if (providesPostureCheckScore != null)
					{
						score *= providesPostureCheckScore.GetPostureCheckScore(condition, iop, target);
					}
					else
					{
						score *= GetPostureCheckScore(condition, iop, target);
					}
					if (headPostureCheckScore != null)
					{
						score *= headPostureCheckScore.GetPostureCheckScore(condition, iop, target);
					}
				}
				// Once any factor makes the product zero no later factor can change it, so the
				// loop stops.
				if (score == 0f)
				{
					break;
				}
			}
			float sittingMultiplier = 1f;
			// Sitting results get an extra chair-based multiplier; a chair already in use returns
			// 0 immediately.
			if (score > 0f && set.Commodity == CommodityKind.Sitting)
			{
				GameObject gameObject = iop.Target as GameObject;
				if (gameObject.InUse)
				{
					return 0f;
				}
				sittingMultiplier *= Autonomy.Autonomy.SittingOnChairMultiplier(gameObject, actor);
				if (iop.Target.Parent is ISurface surface)
				{
					// Every chair in use at the same parent surface multiplies in its own sitting
					// multiplier for this actor.
					foreach (SurfaceSlot surfaceSlot in surface.Surface.AddOn.SurfaceSlots)
					{
						foreach (ISittable chair in surface.Surface.GetChairs(surfaceSlot))
						{
							if (chair != null && chair.BeingUsed)
							{
								sittingMultiplier *= Autonomy.Autonomy.SittingOnChairMultiplier(chair as GameObject, actor);
							}
						}
					}
				}
			}
			return score * sittingMultiplier;
		}

		internal static InteractionTestResult CommonTests(InteractionDefinition interactionDefinition, Sim actor, IGameObject target, InteractionInstanceParameters parameters)
		{
			// The block-state, charred and out-of-world checks run only for autonomous requests
			// while the actor's autonomy cache is active.
			if (parameters.Autonomous)
			{
				if (actor.Autonomy.IsCacheActive())
				{
					if (target.IsBlocked)
					{
						return InteractionTestResult.Common_Blocked;
					}
					if (target.Charred)
					{
						return InteractionTestResult.Common_Charred;
					}
					if (!target.InWorld && !target.InInventory)
					{
						return InteractionTestResult.Common_OutOfWorld;
					}
				}
				Lot lot = target.LotCurrent;
				int targetRoomId = target.RoomId;
				// A target not on any lot, such as a terrain click, takes its lot and room from
				// the hit point instead.
				if (lot == null)
				{
					LotLocation lotLocation = default(LotLocation);
					World.GetLotLocation(parameters.Hit.mPoint, ref lotLocation);
					targetRoomId = lotLocation.mRoom;
					lot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
				}
				// A lot id of ulong.MaxValue skips the room permission check.
				if (lot.LotId != ulong.MaxValue)
				{
					bool checkRoom = !(interactionDefinition is IIgnoreIsAllowedInRoomCheck);
					InteractionTuning tuning = parameters.InteractionObjectPair.Tuning;
					// Definitions marked to ignore the room check, or tuned to allow it
					// autonomously, skip it.
					if (checkRoom && tuning != null)
					{
						checkRoom = !tuning.Availability.HasFlags(Availability.FlagField.AllowEvenIfNotAllowedInRoomAutonomous);
					}
					if (checkRoom)
					{
						Sim sim = actor;
						int roomId = targetRoomId;
						ulong lotId = lot.LotId;
						// For these definitions the check is reversed: the target sim must be
						// allowed in the actor's room on the actor's lot.
						if (interactionDefinition is IUseTargetForAutonomousIsAllowedInRoomCheck && target is Sim targetSim)
						{
							sim = targetSim;
							roomId = actor.RoomId;
							lotId = actor.LotCurrent.LotId;
						}
						if (!sim.IsAllowedInRoom(lotId, roomId))
						{
							return InteractionTestResult.Common_DisallowedInRoom;
						}
					}
				}
			}
			if (actor != null)
			{
				// Catches the case where the active sim has died but is still driving
				// interactions.
				if (!actor.IsSelectable && actor.IsActiveSim && actor.SimDescription.DeathStyle != 0 && actor.GetHiddenFlags() != 0)
				{
					return InteractionTestResult.Common_LastActiveSimDied;
				}
				switch (actor.SimDescription.Age)
				{
				case CASAgeGenderFlags.Baby:
					if ((GetSpecialCaseAgeTests(interactionDefinition) & SpecialCaseAgeTests.DisallowIfActorIsBaby) != 0)
					{
						return InteractionTestResult.Common_ActorIsBaby;
					}
					break;
				case CASAgeGenderFlags.Toddler:
				{
					SpecialCaseAgeTests specialCaseAgeTests = GetSpecialCaseAgeTests(interactionDefinition);
					// Toddlers may not reach objects on another floor, except items in their own
					// inventory; terrain targets compare the clicked point's level.
					if ((specialCaseAgeTests & SpecialCaseAgeTests.DisallowIfTargetIsOnDifferentLevel) != 0 && !actor.Inventory.Contains(target))
					{
						if (target is Terrain)
						{
							LotLocation location = LotLocation.Invalid;
							World.GetLotLocation(parameters.Hit.mPoint, ref location);
							if (location.mLevel != actor.Level)
							{
								return InteractionTestResult.Common_TargetIsOnDifferentLevel;
							}
						}
						else if (target.Level != actor.Level)
						{
							return InteractionTestResult.Common_TargetIsOnDifferentLevel;
						}
					}
					if ((specialCaseAgeTests & SpecialCaseAgeTests.DisallowIfNotStanding) != 0 && parameters.Autonomous)
					{
						// Standing, toddler walking and being in a fairy house all count as
						// standing for this check.
						bool isStanding = actor.Posture.Satisfies(CommodityKind.Standing, null) || actor.Posture.Satisfies(CommodityKind.WalkingToddler, null) || actor.Posture.Satisfies(CommodityKind.InFairyHouse, null);
						if (!isStanding)
						{
							return InteractionTestResult.Common_NotStanding;
						}
					}
					break;
				}
				}
			}
			InteractionPriorityLevel level = parameters.Priority.Level;
			// The birth and fire checks only filter requests below user-directed priority.
			if (level < InteractionPriorityLevel.UserDirected)
			{
				if (actor.Autonomy.BabyIsComing && !(interactionDefinition is Sims3.Gameplay.ActorSystems.IUsableDuringBirthSequence))
				{
					return InteractionTestResult.Common_Birth;
				}
				// The grim reaper is exempt from the fire checks.
				if (level <= InteractionPriorityLevel.AutonomousRequired && !(actor.Service is GrimReaper))
				{
					if (actor.Autonomy.IsOnFire && !(interactionDefinition is IUsableWhileOnFire))
					{
						return InteractionTestResult.Common_OnFire;
					}
					// A fire on the lot blocks only priorities strictly below AutonomousRequired,
					// and not for a witch when the fire was started by a witch.
					if (level < InteractionPriorityLevel.AutonomousRequired && actor.Autonomy.IsFireOnLot && (!actor.LotCurrent.FireManager.HasFireStartedByWitch() || !actor.SimDescription.IsWitch) && !(interactionDefinition is IUsableDuringFire))
					{
						return InteractionTestResult.Common_OnFire;
					}
				}
			}
			// Terrain is tested by the clicked point, other objects by their own position, against
			// fogged tomb rooms.
			bool inFoggedRoom = (target is Terrain) ? TombRoomManager.IsPointInAFoggedRoom(parameters.Hit.mPoint) : TombRoomManager.IsObjectInAFoggedRoom(target, true);
			if (!(interactionDefinition is IUsableInFoggedRoom) && inFoggedRoom && TombRoomManager.IsObjectFoggable(target))
			{
				return InteractionTestResult.Common_InFoggedRoom;
			}
			if (GameUtils.IsInstalled(ProductVersion.EP6))
			{
				if (actor.OccupationAsPerformanceCareer != null && actor.OccupationAsPerformanceCareer.IsPerformingAShow && !(interactionDefinition is IUsableDuringShow))
				{
					return InteractionTestResult.Special_IsPerformingShow;
				}
				if (target is Sim performerSim && performerSim.OccupationAsPerformanceCareer != null && performerSim.OccupationAsPerformanceCareer.IsPerformingAShow && !(interactionDefinition is IUsableDuringShow))
				{
					return InteractionTestResult.Special_IsPerformingShow;
				}
			}
			if (GameUtils.IsInstalled(ProductVersion.EP7) && actor.SimDescription.IsZombie && target != actor && target is Sim && !(interactionDefinition is IZombieAllowedDefinition))
			{
				return InteractionTestResult.Special_IsZombieForbidden;
			}
			// Scuba checks run last, so any earlier failure takes precedence.
			InteractionTestResult interactionTestResult = ScubaLotTests(interactionDefinition, actor, target, parameters);
			if (interactionTestResult != InteractionTestResult.Pass)
			{
				return interactionTestResult;
			}
			return InteractionTestResult.Pass;
		}

		internal static InteractionTestResult ScubaLotTests(InteractionDefinition interactionDefinition, Sim actor, IGameObject target, InteractionInstanceParameters parameters)
		{
			// Nothing here applies unless EP10 is installed, both parties exist, and the game is
			// outside build/buy-like states.
			if (GameUtils.IsInstalled(ProductVersion.EP10) && target != null && actor != null && !GameStates.IsBuildBuyLikeState)
			{
				bool isDivingArea = false;
				bool actorIsThere = false;
				if (target.IsOnDivingFloor)
				{
					isDivingArea = true;
					if (actor.LotCurrent == target.LotCurrent && actor.Level == target.Level)
					{
						actorIsThere = true;
					}
				}
				else if (target is Terrain)
				{
					// Terrain counts as a diving area only when the hit id resolves to a diving
					// lot and the hit type is terrain.
					Lot lot = LotManager.GetLot(parameters.Hit.mId);
					if (lot != null && lot.IsDivingLot && parameters.Hit.mType == GameObjectHitType.Terrain)
					{
						isDivingArea = true;
						if (actor.LotCurrent == lot && actor.Level == 0)
						{
							actorIsThere = true;
						}
					}
				}
				else
				{
					ItemComponent itemComponent = target.ItemComp;
					if (itemComponent != null && itemComponent.InventoryParent != null && itemComponent.InventoryParent.Owner != null)
					{
						Lot lotCurrent = itemComponent.InventoryParent.Owner.LotCurrent;
						if (lotCurrent != null && lotCurrent.IsDivingLot)
						{
							// An item inside its owner's inventory marks a diving area only when
							// the actor is on that lot at level 0; an item not in that inventory
							// marks it regardless.
							if (itemComponent.InventoryParent.Contains(target))
							{
								if (actor.LotCurrent == lotCurrent && actor.Level == 0)
								{
									isDivingArea = true;
									actorIsThere = true;
								}
							}
							else
							{
								isDivingArea = true;
								if (actor.LotCurrent == lotCurrent && actor.Level == 0)
								{
									actorIsThere = true;
								}
							}
						}
					}
				}
				if (isDivingArea)
				{
					// In a diving area the actor on site needs a scuba definition or a scuba-lot
					// target; an actor elsewhere may only use the proxy that travels to the lot
					// and dives.
					if (actorIsThere)
					{
						if (!(interactionDefinition is IScubaDivingInteractionDefinition) && !(target is IScubaLotObject))
						{
							return InteractionTestResult.Special_ScubaTestsFailed;
						}
					}
					else if (!(interactionDefinition is ProxyGoToTargetsLotAndScubaDive.Definition))
					{
						return InteractionTestResult.Special_ScubaTestsFailed;
					}
				}
			}
			return InteractionTestResult.Pass;
		}

		internal static InteractionTestResult TestSpecialCaseAgeTests(InteractionDefinition interactionDefinition, ref InteractionInstanceParameters parameters, Sim actorSim, Sim targetSim)
		{
			// Force priority and above bypass every age test.
			if (parameters.Priority.Level >= InteractionPriorityLevel.Force)
			{
				return InteractionTestResult.Pass;
			}
			SpecialCaseAgeTests specialCaseAgeTests = GetSpecialCaseAgeTests(interactionDefinition);
			return RunSpecialCaseAgeTests(ref parameters, actorSim, targetSim, specialCaseAgeTests);
		}

		private static SpecialCaseAgeTests GetSpecialCaseAgeTests(InteractionDefinition interactionDefinition)
		{
			// Definitions without their own override get the Standard flag set.
			if (!(interactionDefinition is IOverridesAgeTests overridesAgeTests))
			{
				return SpecialCaseAgeTests.Standard;
			}
			return overridesAgeTests.GetSpecialCaseAgeTests();
		}

		internal static InteractionTestResult SpecialCaseTests(InteractionDefinition interactionDefinition, Sim actor, IGameObject target, InteractionInstanceParameters parameters)
		{
			bool autonomous = parameters.Autonomous;
			InteractionTestResult interactionTestResult = InteractionTestResult.GenericFail;
			if (actor != null)
			{
				if (target is Sim targetSim)
				{
					// Only baby and toddler targets go through the special age tests.
					switch (targetSim.SimDescription.Age)
					{
					case CASAgeGenderFlags.Baby:
					case CASAgeGenderFlags.Toddler:
						interactionTestResult = TestSpecialCaseAgeTests(interactionDefinition, ref parameters, actor, targetSim);
						if (interactionTestResult != InteractionTestResult.Pass)
						{
							return interactionTestResult;
						}
						break;
					}
					// Horses in a box-stall posture refuse non-continuation requests at autonomous
					// priority or below unless the definition allows it; a horse targeting itself
					// is not blocked.
					if (targetSim != actor && targetSim.IsHorse && !parameters.Continuation && parameters.Priority.Level <= InteractionPriorityLevel.Autonomous && targetSim.Posture is IInBoxStallPosture && !(interactionDefinition is IBoxStallAllowedInteractionDefinition))
					{
						return InteractionTestResult.Special_BoxStallProhibitedInteraction;
					}
				}
				if (target.InteractionsAreDisabled(ref parameters))
				{
					return InteractionTestResult.Special_InteractionsDisabled;
				}
				if (target != null && target.HarvestableComponent != null)
				{
					return InteractionTestResult.Special_HarvestableOnPlant;
				}
				// An imaginary-friend actor may only use allowed targets during autonomous,
				// non-posture-transition requests.
				if (autonomous && !parameters.PostureTransition && OccultImaginaryFriend.TryGetOccultFromSim(actor, out var actorFriend) && !actorFriend.CanInteractWith(target, interactionDefinition))
				{
					return InteractionTestResult.Special_ImaginaryFriendProhibitedTargetObject;
				}
				// Buff auto-solve searches also respect whether an imaginary-friend target will
				// socialize with the actor.
				if (autonomous || parameters.AutonomySearchType == AutonomySearchType.BuffAutoSolve)
				{
					if (OccultImaginaryFriend.TryGetOccultFromSim(target as Sim, out var targetFriend) && !targetFriend.CanSocializeWith(actor))
					{
						return InteractionTestResult.Special_ImaginaryFriendProhibitedTargetObject;
					}
				}
				if (parameters.AutonomySearchType != AutonomySearchType.PostureTransition && autonomous && ChildAndTeenUpdates.Punishment.IsInteractionBanned(actor, target, parameters.InteractionDefinition))
				{
					return InteractionTestResult.Special_PunishmentProhibitedAutonomousInteraction;
				}
				// Objects with no viewable component are refused when any ancestor is an art
				// pedestal, unless the definition allows it or it is ViewObjects aimed at a
				// pedestal.
				if (target != null && !(interactionDefinition is IAllowWhileOnArtPedestal) && (interactionDefinition != ViewObjects.Singleton || !(target is IArtPedestal)) && target.GetViewable() == null)
				{
					for (IGameObject parent = target.Parent; parent != null; parent = parent.Parent)
					{
						if (parent is IArtPedestal)
						{
							return InteractionTestResult.Special_ObjectOnPedestal;
						}
					}
				}
				if (target != null && target.Parent is ITreasurePedestal && !(interactionDefinition is ITreasurePedestalAllowedInteraction))
				{
					return InteractionTestResult.Special_ObjectOnPedestal;
				}
				// A shut-down EP11 robot target accepts only BootUp.
				if (GameUtils.IsInstalled(ProductVersion.EP11) && target is Sim botSim && botSim.SimDescription.IsEP11Bot && botSim.OccultManager.GetOccultType(OccultTypes.Robot) is OccultRobot occultRobot && occultRobot.IsShutdown && interactionDefinition != Sim.BootUp.Singleton)
				{
					return InteractionTestResult.GenericFail;
				}
				if (target.IsOnRoof)
				{
					return InteractionTestResult.Special_ObjectOnRoof;
				}
			}
			return InteractionTestResult.Pass;
		}

		public static bool ResortTests(InteractionDefinition interactionDefinition, Sim actor, Lot ownerLot, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The checks apply only on player-owned resorts, and only to definitions not exempt
			// from check-in.
			if (ownerLot != null && ownerLot.CommercialLotSubType == CommercialLotSubType.kEP6_Resort_OwnedByPlayer && !(interactionDefinition is IDontNeedToBeCheckedInResort))
			{
				// A selectable actor on a non-controllable resort must be checked in; the failure
				// sets a greyed-out tooltip telling them to check in.
				if (actor.IsSelectable && !ownerLot.IsControllable && !ownerLot.IsCheckedInResort(actor))
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Resort/ResortFrontDesk:CheckInFirst"));
					return false;
				}
				ResortManager resortManager = ownerLot.ResortManager;
				// A closed resort on a non-controllable lot fails without setting a tooltip.
				if (!ownerLot.IsControllable && resortManager.Closed)
				{
					return false;
				}
			}
			return true;
		}

		internal static InteractionTestResult SpecialCaseTooltipTests(InteractionDefinition interactionDefinition, Sim actor, IGameObject target, InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Lot ownerLot = target.GetOwnerLot();
			// Definitions that need a check-in on terrain fall back to the lot under the hit
			// point.
			if (ownerLot == null && interactionDefinition is IRequiresCheckinTerrainInteraction)
			{
				ownerLot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
			}
			if (!ResortTests(interactionDefinition, actor, ownerLot, ref greyedOutTooltipCallback))
			{
				return InteractionTestResult.Special_SimNotCheckedInResort;
			}
			// Neat sims avoid visibly dirty objects unless the interaction is immediate or marked
			// usable on dirty objects, and a greyed-out tooltip explains why.
			if (actor.Autonomy.IsNeat)
			{
				ObjectComponents.CleanableComponent cleanableComponent = target.Cleanable;
				if (cleanableComponent != null && cleanableComponent.VisuallyDirty)
				{
					if (interactionDefinition is IImmediateInteraction || interactionDefinition is ObjectComponents.CleanableComponent.INeatUsableWhileObjectIsDirty)
					{
						return InteractionTestResult.Pass;
					}
					greyedOutTooltipCallback = ObjectComponents.CleanableComponent.GreyedOutObjectDirtyText;
					return InteractionTestResult.Special_Tooltip_Dirty;
				}
			}
			return InteractionTestResult.Pass;
		}

		public static void StartInteraction(Sim actor, IGameObject target)
		{
			// Starting an interaction pulls the actor out of any conversation it is in.
			if (actor != null && actor.Conversation != null)
			{
				actor.SocialComponent.LeaveConversation();
			}
		}

		public static bool IsPass(InteractionTestResult result)
		{
			// Relies on enum ordering: every value at or below Pass counts as passing.
			return result <= InteractionTestResult.Pass;
		}

		public static InteractionTestResult FromBool(bool success)
		{
			if (!success)
			{
				return InteractionTestResult.GenericFail;
			}
			return InteractionTestResult.Pass;
		}

		public static Type GetTargetType(InteractionDefinition interactionDefinition)
		{
			// Walks up the definition's base types to the three-argument InteractionDefinition
			// generic and returns its second type argument; when none is found it returns
			// IGameObject.
			Type type = interactionDefinition.GetType();
			while (type != null)
			{
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(InteractionDefinition<, ,>))
				{
					return type.GetGenericArguments()[1];
				}
				type = type.BaseType;
			}
			return typeof(IGameObject);
		}

		public static bool TargetTypeIsSim(InteractionDefinition interactionDefinition)
		{
			// Exact type equality, so a target type derived from Sim does not count.
			return GetTargetType(interactionDefinition) == typeof(Sim);
		}
	}
}
