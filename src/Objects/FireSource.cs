/*
 * Represents the centre of a burning area on a lot. It plays a looping fire sound whose size
 * tracks the fire count and broadcasts reactions to Sims nearby. A caller moves it with
 * UpdateFireCentroid, which picks one of three sound levels and, once the count is high enough,
 * adds a second broadcaster that pushes WatchFire. The reaction broadcaster calls FireReaction for
 * each Sim in range. FireReaction filters through ShouldReactToFire and then queues either a
 * window extinguish or the hidden ReactToFire interaction, and FireExit cancels ReactToFire.
 * WatchFire records its actor in mSimsWatchingFire, and FireReaction checks that list so a watcher
 * is not also pushed into ReactToFire.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.TuningValues;
using static Sims3.Gameplay.Objects.Alchemy.MagicWand;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay.Objects
{
	public class FireSource : GameObject
	{
		/// <summary>
		/// Two ascending thresholds split the fire count into three sound levels. A count below the
		/// first gives level 0, a count below the second gives level 1, and anything else gives
		/// level 2. With 4 and 8, three fires play the small loop, five play the medium loop, and
		/// eight or more play the large loop.
		/// </summary>
		[TunableComment("Number of fires when the fire sound gets bigger sounding.  There are 3 levels of sound.")]
		[Tunable]
		private static int[] kFireSoundCount = new int[]
		{
			4,
			8
		};

		/// <summary>
		/// Compared with >= in UpdateFireCentroid, so the watch broadcaster starts once the
		/// count reaches or passes this value.
		/// </summary>
		[TunableComment("Minimum number of fires needed to broadcast Watch Fire interaction.")]
		[Tunable]
		private static int kNumberOfFiresForWatchFire = 10;

		/// <summary>
		/// Radius of the route WatchFire plans around an outdoor, non-emergency fire source, so
		/// watchers stand about this far away.
		/// </summary>
		[TunableComment("Radius used for Sims to watch a fire outside from.")]
		[Tunable]
		public static float kDistanceToWatchOutdoorFire = 5f;

		/// <summary>
		/// Used by BroadcastFire and BroadcastRadius only while EmergencyFireType is None.
		/// </summary>
		[TunableComment("Broadcaster for fire reactions.")]
		[Tunable]
		private static ReactionBroadcasterParams kFireReactionBroadcastParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Parameters for mReactToWatchFire, which is only created for non-emergency fires.
		/// </summary>
		[TunableComment("Broadcaster that causes Sims to watch a fire.")]
		[Tunable]
		private static ReactionBroadcasterParams kWatchFireBroadcastParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Chosen instead of kFireReactionBroadcastParams whenever EmergencyFireType is anything
		/// other than None.
		/// </summary>
		[TunableComment("Broadcaster for fire reactions when in Emergency Situation.")]
		[Tunable]
		private static ReactionBroadcasterParams kEmergencyFireReactionBroadcastParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Broadcasters are not saved. OnStartup rebuilds mReactToFire when it is null after a
		/// load. mReactToWatchFire is rebuilt at the next count update at or above
		/// kNumberOfFiresForWatchFire.
		/// </summary>
		[PersistableAttribute(false)]
		private ReactionBroadcaster mReactToFire;

		/// <summary>
		/// Stays null until BroadcastWatchFire first runs. Its null check keeps this to one
		/// broadcaster per fire source, and Dispose tolerates the null.
		/// </summary>
		[PersistableAttribute(false)]
		private ReactionBroadcaster mReactToWatchFire;

		/// <summary>
		/// Created lazily by WatchFire.Run. It holds the Sims whose WatchFire run is in progress,
		/// and FireReaction skips any Sim in it.
		/// </summary>
		private List<Sim> mSimsWatchingFire;

		/// <summary>
		/// One looping sound per level, indexed 0 to 2 to match the level PlaySound receives.
		/// OnCreation fills every slot, and Dispose assumes all three exist.
		/// </summary>
		private ObjectSound[] mFireSounds = new ObjectSound[3];

		/// <summary>
		/// -1 means no loop has started yet, so PlaySound has nothing to stop.
		/// </summary>
		private int mCurrentSoundBeingUsed = -1;

		private static readonly ulong kIconNameHash = ResourceUtils.HashString64("balloon_flames");

		/// <summary>
		/// None marks an ordinary fire. Any other value switches to the emergency broadcaster
		/// parameters and radius, stops the watch broadcaster from being created, and changes the
		/// ReactToFire and WatchFire paths. BroadcastFire reads it only when it builds the
		/// broadcaster, so a later change does not alter an existing broadcaster's parameters.
		/// </summary>
		public FireManager.FireSituationTypes EmergencyFireType;

		public override void OnCreation()
		{
			base.OnCreation();
			DisableFootprint("footprintShape");
			// All three sounds must exist before PlaySound(0), because PlaySound indexes straight
			// into the array.
			mFireSounds[0] = new ObjectSound(ObjectId, "fire_burn_small_lp");
			mFireSounds[1] = new ObjectSound(ObjectId, "fire_burn_medium_lp");
			mFireSounds[2] = new ObjectSound(ObjectId, "fire_burn_large_lp");
			PlaySound(0);
		}

		public override void OnStartup()
		{
			base.OnStartup();
			if (mReactToFire == null)
			{
				BroadcastFire();
			}
		}

		public override void Dispose()
		{
			// Broadcasters are released first, then all three sound slots, then the base object.
			mReactToFire.Dispose();
			if (mReactToWatchFire != null)
			{
				mReactToWatchFire.Dispose();
			}
			for (int i = 0; i < 3; i++)
			{
				mFireSounds[i].Dispose();
			}
			base.Dispose();
		}

		/// <summary>
		/// Moves the object to the new centre and re-selects the sound level on every call. With
		/// the default tunings, nine fires fail both tests against 4 and 8 and play level 2, and
		/// since nine is under 10 no watch broadcaster is created. A later call with 10 creates it.
		/// </summary>
		public void UpdateFireCentroid(Vector3 newPos, int numberOfFires)
		{
			SetPosition(newPos);
			if (numberOfFires < kFireSoundCount[0])
			{
				PlaySound(0);
			}
			else if (numberOfFires < kFireSoundCount[1])
			{
				PlaySound(1);
			}
			else
			{
				PlaySound(2);
			}
			// Any count at or above the threshold starts watching.
			// BroadcastWatchFire ignores repeat calls.
			if (numberOfFires >= kNumberOfFiresForWatchFire)
			{
				BroadcastWatchFire();
			}
		}

		/// <summary>
		/// Swaps the loop only when the level changes, so calling this on every centroid update
		/// does not restart the sound. For example, going from level 0 to level 2 stops the small
		/// loop, starts the large loop and records 2. Calling again with 2 does nothing.
		/// </summary>
		private void PlaySound(int soundId)
		{
			if (mCurrentSoundBeingUsed != soundId)
			{
				if (mCurrentSoundBeingUsed != -1)
				{
					mFireSounds[mCurrentSoundBeingUsed].Stop();
				}
				mFireSounds[soundId].StartLoop();
				mCurrentSoundBeingUsed = soundId;
			}
		}

		/// <summary>
		/// Builds the reaction broadcaster. FireReaction runs when a Sim is reached and FireExit
		/// runs when the Sim leaves. The parameter set depends on EmergencyFireType at the time of
		/// the call.
		/// </summary>
		private void BroadcastFire()
		{
			if (EmergencyFireType != FireManager.FireSituationTypes.None)
			{
				mReactToFire = new ReactionBroadcaster(this, kEmergencyFireReactionBroadcastParams, FireReaction, FireExit);
			}
			else
			{
				mReactToFire = new ReactionBroadcaster(this, kFireReactionBroadcastParams, FireReaction, FireExit);
			}
		}

		/// <summary>
		/// Runs a chain of exclusions in order, and the first match returns false. It returns true
		/// only when none apply. The first branch has side effects: an evil Sim away from home
		/// laughs and gains FiendishlyDelighted, and because the buff is part of the test this
		/// happens only while the buff is absent.
		/// </summary>
		public static bool ShouldReactToFire(Sim s, ReactionBroadcaster broadcaster)
		{
			if (s.TraitManager.HasElement(TraitNames.Evil) && !s.BuffManager.HasElement(BuffNames.FiendishlyDelighted) && !s.IsAtHome)
			{
				s.PlayReaction(ReactionTypes.EvilLaugh, ReactionSpeed.AfterInteraction);
				s.BuffManager.AddElement(BuffNames.FiendishlyDelighted, Origin.FromWatchingSimSuffer);
				return false;
			}
			// Witches ignore fires on a lot whose FireManager reports a fire started by a witch.
			if (s.SimDescription.IsWitch)
			{
				Lot lotCurrent = broadcaster.BroadcastingObject.LotCurrent;
				if (lotCurrent != null && lotCurrent.FireManager != null && lotCurrent.FireManager.HasFireStartedByWitch())
				{
					return false;
				}
			}
			if (FirefighterSituation.IsSimOnFire(s) || s.Service is GrimReaper)
			{
				return false;
			}
			// A Sim already running ReactToFire or ExtinguishWindow is skipped, so repeated
			// broadcaster pulses do not stack duplicate reactions.
			if (s.InteractionQueue.HasInteractionOfType(ReactToFire.Singleton))
			{
				return false;
			}
			if (s.InteractionQueue.HasInteractionOfType(Windows.ExtinguishWindow.Singleton))
			{
				return false;
			}
			// Heavy or turbo sleepers keep sleeping only when they are in a different room from
			// the fire source.
			if ((s.TraitManager.HasElement(TraitNames.HeavySleeper) || s.BuffManager.HasElement(BuffNames.TurboSleep)) && s.IsSleeping && s.RoomId != broadcaster.BroadcastingObject.RoomId)
			{
				return false;
			}
			if (FirefighterEmergencySituation.FindFirefighterEmergencySituationInvolvingSim(s) != null)
			{
				return false;
			}
			Lot lotCurrent2 = s.LotCurrent;
			if (lotCurrent2 != null && lotCurrent2.CommercialLotSubType == CommercialLotSubType.kEP11_FireStn)
			{
				return false;
			}
			// A selectable active firefighter who already has queued work is left alone when their
			// job's lot is the burning lot.
			if (s.IsSelectable && s.IsActiveFirefighter && !s.InteractionQueue.IsInteractionQueueEmpty())
			{
				Job currentJob = s.Occupation.CurrentJob;
				if (currentJob != null && currentJob.Lot == broadcaster.BroadcastingObject.LotCurrent)
				{
					return false;
				}
			}
			// These checks use the fire source's lot, not the Sim's. A unicorn ignores
			// unicorn-started fires, and everyone ignores a lot burning only leaf piles.
			Lot lotCurrent3 = broadcaster.BroadcastingObject.LotCurrent;
			if (lotCurrent3 != null)
			{
				FireManager fireManager = lotCurrent3.FireManager;
				if (fireManager != null && s.IsUnicorn && fireManager.HasFireStartedByUnicorn())
				{
					return false;
				}
				if (fireManager != null && fireManager.HasOnlyLeafPileFires())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Chosen interactions use Fire priority with value 0. The ReactToFire instance is queued
		/// hidden, and its Run reveals it.
		/// </summary>
		private void FireReaction(Sim s, ReactionBroadcaster broadcaster)
		{
			// The mermaid buff change happens before the watcher check and before
			// ShouldReactToFire, so it applies even to Sims who do not go on to react.
			if (s.SimDescription.IsMatureMermaid)
			{
				s.BuffManager.RemoveElement(BuffNames.CozyFire);
				s.BuffManager.RemoveElement(BuffNames.CozyBonfire);
				s.BuffManager.AddElement(BuffNames.DryingUp, Origin.FromFire);
			}
			if (mSimsWatchingFire != null && mSimsWatchingFire.Contains(s))
			{
				return;
			}
			if (ShouldReactToFire(s, broadcaster))
			{
				InteractionInstance interactionInstance = null;
				if (s.IsActiveFirefighter && s.IsSelectable)
				{
					// For selectable active firefighters, a nearby major window fire takes
					// precedence over the generic reaction. If none is found, the code falls
					// through to ReactToFire.
					Windows extinguishableWindowFire = LotCurrent.FireManager.GetClosestMajorWindowFire(s);
					if (extinguishableWindowFire != null)
					{
						interactionInstance = Windows.ExtinguishWindow.Singleton.CreateInstance(extinguishableWindowFire, s, new InteractionPriority(InteractionPriorityLevel.Fire, 0f), false, true);
					}
				}
				if (interactionInstance == null)
				{
					interactionInstance = ReactToFire.Singleton.CreateInstance(this, s, new InteractionPriority(InteractionPriorityLevel.Fire, 0f), false, true);
					interactionInstance.Hidden = true;
				}
				s.InteractionQueue.Add(interactionInstance);
			}
		}

		/// <summary>
		/// Only ReactToFire is cancelled when a Sim leaves range. ExtinguishWindow and WatchFire
		/// are not cancelled here.
		/// </summary>
		private void FireExit(Sim s, ReactionBroadcaster broadcaster)
		{
			s.InteractionQueue.CancelInteractionByType(ReactToFire.Singleton);
		}

		/// <summary>
		/// Returns the pulse radius of whichever parameter set BroadcastFire would pick for the
		/// current EmergencyFireType.
		/// </summary>
		public float BroadcastRadius()
		{
			if (EmergencyFireType != FireManager.FireSituationTypes.None)
			{
				return kEmergencyFireReactionBroadcastParams.PulseRadius;
			}
			return kFireReactionBroadcastParams.PulseRadius;
		}

		/// <summary>
		/// Called on every qualifying count update but acts once. The broadcaster pushes WatchFire
		/// directly and has no exit callback, so leaving range does not cancel watching.
		/// </summary>
		private void BroadcastWatchFire()
		{
			if (mReactToWatchFire == null && EmergencyFireType == FireManager.FireSituationTypes.None)
			{
				mReactToWatchFire = new ReactionBroadcaster(this, kWatchFireBroadcastParams, WatchFire.Singleton, null);
			}
		}

		public override ThumbnailKey GetThoughtBalloonThumbnailKey()
		{
			return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
		}

		/// <summary>
		/// Interaction queued by FireReaction with the fire source as target. Run routes toward the
		/// closest actual burning object and dispatches on the actor's species.
		/// </summary>
		public sealed class ReactToFire : InteractionUsableDuringFireBase
		{
			/// <summary>
			/// Vector3.Empty means unset, and GetTargetPosition then falls back to the base value.
			/// ConfigureInteraction stores the target's position, and DoHumanReactions later
			/// overwrites it with the nearest burning object's position.
			/// </summary>
			private Vector3 mTargetPosition = Vector3.Empty;

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// A scared coward is forced to faint when outdoors and more than this far from the
			/// fire, or when more than kNormalFaintDistance away anywhere.
			/// </summary>
			[Tunable]
			[TunableComment("If outside- distance away from fire to be before forcing fainting")]
			private static float kOutsideFaintDistance = 3f;

			[Tunable]
			[TunableComment("Distance away from fire to be before forcing fainting")]
			private static float kNormalFaintDistance = 10f;

			/// <summary>
			/// IsInStartleDistance tests this together with kPetStartleInsideDistance.
			/// </summary>
			[TunableComment("If outside- distance away from fire to be before forcing fainting")]
			[Tunable]
			private static float kPetStartleOutsideDistance = 3f;

			[Tunable]
			[TunableComment("Distance away from fire to be before forcing fainting")]
			private static float kPetStartleInsideDistance = 10f;

			[Tunable]
			[TunableComment("float 0-1, chance to startle, if not, will try hide under furniture")]
			private static float kCatStartleChance = 0.5f;

			[Tunable]
			[TunableComment("float 0-1, if not bark, will coward and run away")]
			private static float kDogBarkingChance = 0.5f;

			/// <summary>
			/// In DoDogReaction, a dog farther than this barks without routing. Otherwise the bark
			/// uses this as its distance.
			/// </summary>
			[TunableComment("float, the distance a dog should bark to the fire ")]
			[Tunable]
			private static float kDogBarkingDistance = 0.5f;

			[TunableComment("float 0-1, if not startle, will run away")]
			[Tunable]
			private static float kHorseStartleChance = 0.5f;

			/// <summary>
			/// Despite its tuning text, this is the chance that a loyal dog's run-away interaction
			/// carries the chosen Sim as SimToBeSaved.
			/// </summary>
			[Tunable]
			[TunableComment("float 0-1, the distance a dog should bark to the fire ")]
			private static float kHumanFollowChance = 0.9f;

			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_fire");

			/// <summary>
			/// When true, the fire manager is told the actor is reacting. When false, this
			/// interaction requests the run walk style itself.
			/// </summary>
			public bool ShouldRequestWalkStyle = true;

			public override void ConfigureInteraction()
			{
				mTargetPosition = Target.Position;
				base.ConfigureInteraction();
			}

			public override Vector3 GetTargetPosition()
			{
				if (mTargetPosition != Vector3.Empty)
				{
					return mTargetPosition;
				}
				return base.GetTargetPosition();
			}

			/// <summary>
			/// Builds one route, registers a room-change callback that replans it, and plans toward
			/// the nearest fire before branching by species. Only the human branch follows this
			/// route. Species not listed return false.
			/// </summary>
			protected override bool Run()
			{
				Hidden = false;
				bool flag2 = false;
				Route route = Actor.CreateRoute();
				route.RegisterCallback(RoomReplan, RouteCallbackType.PathAlteringEvent, RouteCallbackConditions.RoomChanged);
				GameObject nearestObjectOnFire = PlanToNearestFire(route) as GameObject;
				switch (Actor.SimDescription.Species)
				{
				case CASAgeGenderFlags.Human:
					flag2 = DoHumanReactions(nearestObjectOnFire, route);
					break;
				case CASAgeGenderFlags.Dog:
				case CASAgeGenderFlags.LittleDog:
					flag2 = DoDogReaction(nearestObjectOnFire);
					break;
				case CASAgeGenderFlags.Cat:
					flag2 = DoCatReaction(nearestObjectOnFire);
					break;
				case CASAgeGenderFlags.Horse:
					flag2 = (Actor.IsUnicorn ? DoUnicornReaction(nearestObjectOnFire) : DoHorseReaction(nearestObjectOnFire));
					break;
				case CASAgeGenderFlags.Raccoon:
				case CASAgeGenderFlags.Deer:
					flag2 = DoDeerRaccoonReaction(nearestObjectOnFire);
					break;
				}
				return flag2;
			}

			/// <summary>
			/// flag records whether this Sim may try to extinguish, flag3 marks a repo man, flag4 a
			/// burglar, and flag2 is the panic result that gets returned. When an extinguish is
			/// queued, panic is skipped and the method returns false.
			/// </summary>
			private bool DoHumanReactions(GameObject nearestObjectOnFire, Route r)
			{
				bool flag = true;
				bool flag2 = false;
				bool flag3 = Actor.Service != null && Actor.Service.ServiceType == ServiceType.Repoman;
				bool flag4 = Actor.Service != null && Actor.Service.ServiceType == ServiceType.Burglar;
				bool isActiveFirefighter = Actor.IsActiveFirefighter;
				if (nearestObjectOnFire != null)
				{
					Fire fire = nearestObjectOnFire as Fire;
					// A witch does not react to a witch-started fire.
					if (fire != null && fire.StartedByWitch && Actor.SimDescription.IsWitch)
					{
						return false;
					}
					FireSource fireSource = Target as FireSource;
					bool flag5 = false;
					if (fireSource != null)
					{
						flag5 = (fireSource.EmergencyFireType != FireManager.FireSituationTypes.None);
						// On an emergency fire, a selectable active firefighter goes straight to
						// extinguishing. Anyone else may not extinguish and only turns to face the
						// fire later.
						if (flag5)
						{
							if (isActiveFirefighter && Actor.IsSelectable)
							{
								return TryToExtinguishFire(isActiveFirefighter, nearestObjectOnFire);
							}
							flag = false;
						}
					}
					mTargetPosition = nearestObjectOnFire.Position;
					// A coward or mummy who is already scared by a fire reacts before routing. It
					// is forced to faint when far away, per the faint distances.
					if (!isActiveFirefighter && (Actor.HasTrait(TraitNames.Coward) || Actor.SimDescription.IsMummy))
					{
						BuffScared.BuffInstanceScared buffInstanceScared = Actor.BuffManager.GetElement(BuffNames.Scared) as BuffScared.BuffInstanceScared;
						if (buffInstanceScared != null && buffInstanceScared.ScaryObject is Fire)
						{
							float distanceToObject = Actor.GetDistanceToObject(nearestObjectOnFire);
							if (CowardReaction(nearestObjectOnFire, (Actor.IsOutside && distanceToObject > kOutsideFaintDistance) || distanceToObject > kNormalFaintDistance))
							{
								return true;
							}
						}
					}
					if (ShouldRequestWalkStyle)
					{
						nearestObjectOnFire.LotCurrent.FireManager.ReactingToFire(Actor);
					}
					else
					{
						RequestWalkStyle(Sim.WalkStyle.Run);
					}
					bool flag6 = false;
					// Emergency fires and Sims with the SavedByDogFromFire motive turn in place
					// instead of following the route.
					if (flag5 || Actor.Motives.HasMotive(CommodityKind.SavedByDogFromFire))
					{
						Actor.RouteTurnToFace(mTargetPosition);
						flag6 = true;
					}
					else
					{
						flag6 = Actor.DoRoute(r);
					}
					if (flag6)
					{
						EventTracker.SendEvent(EventTypeId.kWasInvolvedInAFire, Actor);
						// After arriving, cowards and mummies get Scared tied to this fire and
						// then faint or run. If that interaction succeeds, nothing further
						// happens.
						if (!isActiveFirefighter && (Actor.HasTrait(TraitNames.Coward) || Actor.SimDescription.IsMummy))
						{
							if (Actor.BuffManager.AddElement(BuffNames.Scared, Origin.FromFire))
							{
								BuffScared.BuffInstanceScared buffInstanceScared2 = Actor.BuffManager.GetElement(BuffNames.Scared) as BuffScared.BuffInstanceScared;
								buffInstanceScared2.ScaryObject = nearestObjectOnFire;
							}
							if (CowardReaction(nearestObjectOnFire, false))
							{
								return true;
							}
						}
						bool flag7 = false;
						// Repo men, burglars and mummies never try to extinguish. If no extinguish
						// is queued, the Sim panics.
						if (flag && !flag3 && !flag4 && !Actor.SimDescription.IsMummy)
						{
							flag7 = TryToExtinguishFire(isActiveFirefighter, nearestObjectOnFire);
						}
						if (!flag7)
						{
							flag2 = RunPanicAnimation();
						}
					}
				}
				// Repo men and burglars are sent away even when no burning object was found.
				if (flag3)
				{
					RepomanSituation repomanSituation = ServiceSituation.FindServiceSituationInvolving(Actor) as RepomanSituation;
					repomanSituation.RescheduleRepossessionThenLeave();
				}
				else if (flag4)
				{
					BurglarSituation burglarSituation = ServiceSituation.FindServiceSituationInvolving(Actor) as BurglarSituation;
					burglarSituation.SetToLeave();
				}
				return flag2;
			}

			/// <summary>
			/// Checks in order: a loyal dog's rescue, then startle range (bark or recoil and flee),
			/// then safe distance (just face the fire), then otherwise flee as a continuation. For
			/// example, a dog 2 m away passes startle range; if it wins the roll and is not
			/// skittish, 2 &gt; 0.5 so it barks in place.
			/// </summary>
			private bool DoDogReaction(GameObject nearestObjectOnFire)
			{
				if (nearestObjectOnFire == null)
				{
					return false;
				}
				if (TryLoyalDogSaving(nearestObjectOnFire))
				{
					return true;
				}
				if (IsInStartleDistance(nearestObjectOnFire))
				{
					if (RandomUtil.RandomChance01(kDogBarkingChance) && !Actor.TraitManager.HasElement(TraitNames.SkittishPet))
					{
						Sim.DogBark dogBark = Sim.DogBark.Singleton.CreateInstance(nearestObjectOnFire, Actor, Fire.PetFireReactionPriority, false, true) as Sim.DogBark;
						float distanceToObject = Actor.GetDistanceToObject(nearestObjectOnFire);
						if (distanceToObject > kDogBarkingDistance)
						{
							dogBark.ShouldRoute = false;
						}
						else
						{
							dogBark.BarkDistance = kDogBarkingDistance;
						}
						Actor.InteractionQueue.PushAsContinuation(dogBark, true);
					}
					else
					{
						// A dog that does not bark drops everything, recoils, and queues a
						// run-away.
						Actor.InteractionQueue.CancelAllInteractions();
						PetStartleReactionType petReactionType = PetStartleReactionType.Recoil;
						PetStartleBehavior.StartlePet(Actor, StartleType.Fire, Origin.FromFire, nearestObjectOnFire, true, petReactionType, Fire.PetFireReactionPriority);
						InteractionInstance interaction = Fire.PetRunAwayFromFire.Singleton.CreateInstance(nearestObjectOnFire, Actor, Fire.PetFireReactionPriority, false, true);
						return Actor.InteractionQueue.Add(interaction);
					}
				}
				else if (IsInSafeDistance(nearestObjectOnFire))
				{
					Actor.RouteTurnToFace(nearestObjectOnFire.Position);
				}
				else
				{
					InteractionInstance interaction2 = Fire.PetRunAwayFromFire.Singleton.CreateInstance(nearestObjectOnFire, Actor, Fire.PetFireReactionPriority, false, true);
					return Actor.InteractionQueue.PushAsContinuation(interaction2, false);
				}
				return false;
			}

			/// <summary>
			/// Works only for loyal pets and indoor fires. The Sim to save is the burning object
			/// itself when that is a Sim. Otherwise it is a random child-or-older Sim in the fire's
			/// room other than the dog. The dog barks at that Sim, then runs away, leading them
			/// with kHumanFollowChance. Returns whether the bark was pushed.
			/// </summary>
			private bool TryLoyalDogSaving(GameObject nearestObjectOnFire)
			{
				if (!Actor.TraitManager.HasElement(TraitNames.LoyalPet))
				{
					return false;
				}
				if (nearestObjectOnFire.IsOutside)
				{
					return false;
				}
				Lot lotCurrent = nearestObjectOnFire.LotCurrent;
				Sim sim = null;
				if (nearestObjectOnFire is Sim)
				{
					sim = (nearestObjectOnFire as Sim);
				}
				else
				{
					if (lotCurrent == null)
					{
						return false;
					}
					List<Sim> objectsInRoom = lotCurrent.GetObjectsInRoom<Sim>(nearestObjectOnFire.RoomId);
					if (objectsInRoom == null)
					{
						return false;
					}
					List<Sim> list = new List<Sim>();
					foreach (Sim sim2 in objectsInRoom)
					{
						if (sim2 != Actor && sim2.SimDescription.ChildOrAbove)
						{
							list.Add(sim2);
						}
					}
					if (list.Count == 0)
					{
						return false;
					}
					sim = RandomUtil.GetRandomObjectFromList(list);
				}
				if (sim == null)
				{
					return false;
				}
				InteractionInstance interaction = Sim.DogBark.Singleton.CreateInstance(sim, Actor, Fire.PetFireReactionPriority, true, false);
				bool flag = Actor.InteractionQueue.PushAsContinuation(interaction, true);
				if (flag)
				{
					Fire.PetRunAwayFromFire petRunAwayFromFire = Fire.PetRunAwayFromFire.Singleton.CreateInstance(nearestObjectOnFire, Actor, Fire.PetFireReactionPriority, false, true) as Fire.PetRunAwayFromFire;
					if (RandomUtil.RandomChance01(kHumanFollowChance))
					{
						petRunAwayFromFire.SimToBeSaved = sim;
					}
					Actor.InteractionQueue.PushAsContinuation(petRunAwayFromFire, true);
				}
				return flag;
			}

			/// <summary>
			/// A cat in startle range recoils on a kCatStartleChance roll. Otherwise it tries to
			/// hide, then flees if not at a safe distance, and finally just faces the fire.
			/// </summary>
			private bool DoCatReaction(GameObject nearestObjectOnFire)
			{
				if (nearestObjectOnFire == null)
				{
					return false;
				}
				if (RandomUtil.RandomChance01(kCatStartleChance) && IsInStartleDistance(nearestObjectOnFire))
				{
					PetStartleReactionType petReactionType = PetStartleReactionType.Recoil;
					PetStartleBehavior.StartlePet(Actor, StartleType.Fire, Origin.FromFire, nearestObjectOnFire, true, petReactionType, Fire.PetFireReactionPriority);
					return true;
				}
				if (TryHideUnderSofa())
				{
					return true;
				}
				if (!IsInSafeDistance(nearestObjectOnFire))
				{
					InteractionInstance interaction = Fire.PetRunAwayFromFire.Singleton.CreateInstance(nearestObjectOnFire, Actor, Fire.PetFireReactionPriority, false, true);
					return Actor.InteractionQueue.AddNext(interaction);
				}
				Actor.RouteTurnToFace(nearestObjectOnFire.Position);
				return false;
			}

			/// <summary>
			/// Indoors only. Scans the lot for beds and multi-seat objects that are not burning and
			/// offer HideUnderObject, and keeps the nearest one. Each candidate's interactions are
			/// searched only up to the first HideUnderObject definition. A tie keeps the earlier
			/// object.
			/// </summary>
			private bool TryHideUnderSofa()
			{
				if (Actor.IsOutside)
				{
					return false;
				}
				Lot lotCurrent = Actor.LotCurrent;
				if (lotCurrent == null)
				{
					return false;
				}
				GameObject[] objects = lotCurrent.GetObjects<GameObject>();
				float num = float.MaxValue;
				GameObject gameObject = null;
				GameObject[] array = objects;
				foreach (GameObject gameObject2 in array)
				{
					if ((gameObject2 is IBed || gameObject2 is MultiSeatObject) && !FireManager.IsObjectBurning(gameObject2))
					{
						foreach (InteractionObjectPair interaction in gameObject2.Interactions)
						{
							if (!(interaction.InteractionDefinition is InteractionDefinition<Sim, GameObject, Sim.HideUnderObject>))
							{
								continue;
							}
							float distanceToObject = Actor.GetDistanceToObject(gameObject2);
							if (!(distanceToObject < num))
							{
								break;
							}
							num = distanceToObject;
							gameObject = gameObject2;
							break;
						}
					}
				}
				if (gameObject != null)
				{
					InteractionInstance interaction2 = Sim.HideUnderObject.Singleton.CreateInstance(gameObject, Actor, Fire.PetFireReactionPriority, true, true);
					return Actor.InteractionQueue.PushAsContinuation(interaction2, false);
				}
				return false;
			}

			/// <summary>
			/// A startled horse snorts but still returns false. An unstartled horse flees unless it
			/// is outdoors at a safe distance, in which case it plays an aggressive reaction.
			/// </summary>
			private bool DoHorseReaction(GameObject nearestObjectOnFire)
			{
				if (nearestObjectOnFire == null)
				{
					return false;
				}
				if (IsInStartleDistance(nearestObjectOnFire) && RandomUtil.RandomChance01(kHorseStartleChance))
				{
					PetStartleReactionType petReactionType = PetStartleReactionType.Snort;
					PetStartleBehavior.StartlePet(Actor, StartleType.Fire, Origin.FromFire, nearestObjectOnFire, true, petReactionType, Fire.PetFireReactionPriority);
				}
				else
				{
					if (!IsInSafeDistance(nearestObjectOnFire))
					{
						InteractionInstance interaction = Fire.PetRunAwayFromFire.Singleton.CreateInstance(nearestObjectOnFire, Actor, Fire.PetFireReactionPriority, false, true);
						return Actor.InteractionQueue.AddNext(interaction);
					}
					Actor.PlayReaction(ReactionTypes.NegativePetAggressive, nearestObjectOnFire, ReactionSpeed.Immediate);
				}
				return false;
			}

			/// <summary>
			/// A null nearest object gives false through IsInStartleDistance. A unicorn in range of
			/// a fire it did not start neighs and queues its own extinguish.
			/// </summary>
			private bool DoUnicornReaction(GameObject nearestObjectOnFire)
			{
				if (IsInStartleDistance(nearestObjectOnFire))
				{
					Fire fire = nearestObjectOnFire as Fire;
					if (fire != null && fire.StartedByUnicorn)
					{
						return false;
					}
					PetStartleBehavior.StartlePet(Actor, StartleType.Fire, Origin.FromFire, nearestObjectOnFire, true, PetStartleReactionType.Neigh, Fire.PetFireReactionPriority);
					InteractionInstance interaction = OccultUnicorn.UnicornExtinguishFire.Singleton.CreateInstance(nearestObjectOnFire, Actor, Fire.PetFireReactionPriority, true, true);
					return Actor.InteractionQueue.Add(interaction);
				}
				return false;
			}

			private bool DoDeerRaccoonReaction(GameObject nearestObjectOnFire)
			{
				if (IsInStartleDistance(nearestObjectOnFire))
				{
					PetStartleReactionType petReactionType = PetStartleReactionType.SelfScratch;
					PetStartleBehavior.StartlePet(Actor, StartleType.Fire, Origin.FromFire, nearestObjectOnFire, true, petReactionType, Fire.PetFireReactionPriority);
					return true;
				}
				return false;
			}

			/// <summary>
			/// The inside threshold is tested without checking IsOutside, so any distance under
			/// kPetStartleInsideDistance qualifies. With defaults, an outdoor pet at 5 m fails 5
			/// &lt; 3 but passes 5 &lt; 10 and is startled.
			/// </summary>
			private bool IsInStartleDistance(GameObject nearestObjectOnFire)
			{
				if (nearestObjectOnFire != null)
				{
					float distanceToObject = Actor.GetDistanceToObject(nearestObjectOnFire);
					return (Actor.IsOutside && distanceToObject < kPetStartleOutsideDistance) || (distanceToObject < kPetStartleInsideDistance);
				}
				return false;
			}

			/// <summary>
			/// Indoors is never counted as safe. Outdoors is safe from the first run-away distance
			/// onward.
			/// </summary>
			private bool IsInSafeDistance(GameObject nearestObjectOnFire)
			{
				if (nearestObjectOnFire != null)
				{
					float distanceToObject = Actor.GetDistanceToObject(nearestObjectOnFire);
					return Actor.IsOutside && distanceToObject >= Fire.PetRunAwayFromFire.kRunAwayDistances[0];
				}
				return false;
			}

			/// <summary>
			/// First tries the ice blast spell on a Fire if its test passes. Otherwise, brave Sims,
			/// firefighters and protected Sims start with flag true and first try to help a burning
			/// Sim. A successful push sets flag false. A Sim left with flag false and no
			/// OddlyPowerful, Blizzard, Daredevil or ImmuneToFire returns false. Everyone else
			/// queues Extinguish on a Fire. Example: a brave Sim with nobody burning keeps flag
			/// true and queues Extinguish.
			/// </summary>
			private bool TryToExtinguishFire(bool actorIsFirefighter, GameObject nearestObjectOnFire)
			{
				bool flag = false;
				InteractionInstanceParameters parameters = new InteractionInstanceParameters(new InteractionObjectPair(CastIceBlastTerrain.Singleton, nearestObjectOnFire), Actor, new InteractionPriority(InteractionPriorityLevel.Fire, 5f), false, true);
				GreyedOutTooltipCallback greyedOutTooltipCallback = null;
				if (nearestObjectOnFire is Fire && InteractionDefinitionUtilities.IsPass(CastIceBlastTerrain.Singleton.Test(ref parameters, ref greyedOutTooltipCallback)))
				{
					flag = Actor.InteractionQueue.AddNext(CastIceBlastTerrain.Singleton.CreateInstanceFromParameters(ref parameters));
				}
				else
				{
					bool flag2 = Actor.BuffManager.HasElement(BuffNames.SomeoneToWatchOverMe);
					bool flag3 = false;
					if (flag2)
					{
						// flag3 becomes true if any other Sim on the lot has PromiseToProtect.
						List<Sim> sims = Actor.LotCurrent.GetSims();
						foreach (Sim sim in sims)
						{
							if (sim != Actor && sim.BuffManager.HasElement(BuffNames.PromiseToProtect))
							{
								flag3 = true;
							}
						}
					}
					if (Actor.IsBrave || actorIsFirefighter || flag3)
					{
						flag = true;
						List<Sim> objects = Actor.LotCurrent.GetObjects<Sim>(FirefighterSituation.IsSimOnFireAndNotBeingHelped);
						if (objects.Count > 0)
						{
							flag = !Fire.PushExtinguishSim(Actor, objects[0]);
						}
					}
					if ((!flag && !Actor.BuffManager.HasAnyElement(BuffNames.OddlyPowerful, BuffNames.Blizzard) && !Actor.TraitManager.HasElement(TraitNames.Daredevil) && !Actor.TraitManager.HasElement(TraitNames.ImmuneToFire)))
					{
						return flag;
					}
					if (nearestObjectOnFire is Fire)
					{
						InteractionInstance interaction = Fire.Extinguish.Singleton.CreateInstance(nearestObjectOnFire, Actor, new InteractionPriority(InteractionPriorityLevel.Fire, 5f), false, true);
						flag = Actor.InteractionQueue.AddNext(interaction);
					}
				}
				return flag;
			}

			/// <summary>
			/// Replans the same route object to the nearest fire each time the Sim changes room.
			/// </summary>
			private void RoomReplan(Route r, RouteEvent re)
			{
				PlanToNearestFire(r);
			}

			/// <summary>
			/// Runs the chosen interaction immediately, one priority value above the actor's
			/// inherited priority. It faints when forced or on the tuned chance, and otherwise runs
			/// away.
			/// </summary>
			private bool CowardReaction(GameObject nearestFire, bool forceFaint)
			{
				InteractionPriority priority = new InteractionPriority(Actor.InheritedPriority().Level, Actor.InheritedPriority().Value + 1f);
				if (forceFaint || RandomUtil.RandomChance01(TraitTuning.CowardTraitChanceToFaintWhenSeeingFire))
				{
					return TraitFunctions.CowardTraitFaint.Singleton.CreateInstance(Actor, Actor, priority, false, false).RunInteraction();
				}
				return TraitFunctions.CowardTraitCreateRunAwayInteraction(Actor, nearestFire, priority).RunInteraction();
			}

			/// <summary>
			/// Looks for the nearest Fire on the target's lot and falls back to the nearest burning
			/// Sim. It plans to a ring 1.5 to 3 m from that object in its room, preferring points
			/// near the start. If that fails, it ignores the object for routing and allows 0 to 3
			/// m, preferring farther points. Returns null without planning when nothing is burning.
			/// </summary>
			private IGameObject PlanToNearestFire(Route r)
			{
				List<Fire> objects = new List<Fire>(Target.LotCurrent.GetObjects<Fire>());
				IGameObject gameObject = GlobalFunctions.GetClosestObject(objects, Actor);
				if (gameObject == null)
				{
					gameObject = GlobalFunctions.GetClosestObject(Target.LotCurrent.GetSims(FirefighterSituation.IsSimOnFire), Actor);
				}
				if (gameObject != null)
				{
					r.PlanToPointRadialRange(gameObject.Position, 1.5f, 3f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, gameObject.LotCurrent.LotId, new int[]
					{
						gameObject.RoomId
					});
					if (!r.PlanResult.Succeeded())
					{
						r.AddObjectToIgnoreForRoute((gameObject as IScriptObject).ObjectId);
						r.PlanToPointRadialRange(gameObject.Position, 0f, 3f, RouteDistancePreference.PreferFartherFromRouteOrigin, RouteOrientationPreference.TowardsObject, gameObject.LotCurrent.LotId, new int[]
						{
							gameObject.RoomId
						});
					}
				}
				return gameObject;
			}

			/// <summary>
			/// Plays the panic loop until the interaction exits and returns the DoLoop result.
			/// </summary>
			private bool RunPanicAnimation()
			{
				bool flag = true;
				EnterStateMachine("ReactToFire", "Enter", "x");
				AnimateSim("Panic");
				flag = DoLoop(ExitReason.Default);
				AnimateSim("Exit");
				return flag;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Large);
			}

			private sealed class Definition : InteractionUsableDuringFireBase.InteractionUsableDuringFireDefinitionBase<ReactToFire>, IUsableDuringBirthSequence
			{
			}
		}

		/// <summary>
		/// Pushed by the watch broadcaster. Run places the Sim somewhere to watch and then loops
		/// the watch animation.
		/// </summary>
		public class WatchFire : InteractionUsableDuringFireBase
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_fire");

			/// <summary>
			/// Registers the watcher before routing, so FireReaction skips it even while it walks.
			/// Every return takes it back off mSimsWatchingFire.
			/// </summary>
			protected override bool Run()
			{
				FireSource fireSource = Target as FireSource;
				if (fireSource == null)
				{
					return false;
				}
				if (fireSource.mSimsWatchingFire == null)
				{
					fireSource.mSimsWatchingFire = new List<Sim>();
				}
				fireSource.mSimsWatchingFire.Add(Actor);
				// For an ordinary fire, an outdoor source is watched from within
				// kDistanceToWatchOutdoorFire. An indoor source is watched from the front door or
				// mailbox while facing the fire. A failed route ends the interaction.
				if (fireSource.EmergencyFireType == FireManager.FireSituationTypes.None)
				{
					if (fireSource.IsOutside)
					{
						Route route = Actor.RoutingComponent.CreateRoute();
						route.PlanToPointRadius(fireSource, fireSource.Position, kDistanceToWatchOutdoorFire, RouteOrientationPreference.TowardsObject, fireSource.LotCurrent.LotId, new int[]
						{
							fireSource.RoomId
						});
						if (!Actor.DoRoute(route))
						{
							fireSource.mSimsWatchingFire.Remove(Actor);
							return false;
						}
					}
					else
					{
						Door door = null;
						if (!fireSource.LotCurrent.RouteToFrontDoorOrMailbox(Actor, Sim.MinDistanceFromDoorWhenVisiting, 5f, ref door, true) || !Actor.RouteTurnToFace(fireSource.Position))
						{
							fireSource.mSimsWatchingFire.Remove(Actor);
							return false;
						}
					}
				}
				else
				{
					Lot lotCurrent = fireSource.LotCurrent;
					// On an emergency fire the watcher count, including this actor, sets how many
					// road spots are requested, and the actor takes the last one. For example, the
					// third watcher asks for three spots and uses the third. If none are found,
					// the lot entry point is used.
					int count = fireSource.mSimsWatchingFire.Count;
					Vector3[] pointsBuffer;
					Quaternion[] orientations;
					if (!World.FindPlacesOnRoad(Actor.Proxy, new ObjectGuid[0], lotCurrent.EntryPoint(), FindPlaceOnRoadOption.UseOuterEdgeOfLot, (uint)count, 3f, out pointsBuffer, out orientations))
					{
						pointsBuffer = new Vector3[1]
						{
							lotCurrent.EntryPoint()
						};
					}
					Route route2 = Actor.CreateRoute();
					route2.PlanToPointRadialRange(pointsBuffer[pointsBuffer.Length - 1], 0f, 5f, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.NoPreference, lotCurrent.LotId, new int[1]);
					RequestWalkStyle(Sim.WalkStyle.FastRun);
					Actor.DoRoute(route2);
					ClearRequestedWalkStyles();
					Actor.RouteTurnToFace(fireSource.Position);
					// On their own lot, residents panic instead of watching and leave here.
					if (Actor.IsAtHome)
					{
						EventTracker.SendEvent(EventTypeId.kWasInvolvedInAFire, Actor);
						EnterStateMachine("ReactToFire", "Enter", "x");
						AnimateSim("Panic");
						DoLoop(ExitReason.Default);
						EndCommodityUpdates(true);
						AnimateSim("Exit");
						fireSource.mSimsWatchingFire.Remove(Actor);
						return true;
					}
				}
				// Daredevils, Blizzard-buffed Sims and brave Sims do not stay to watch an ordinary
				// fire, even after routing there.
				if (fireSource.EmergencyFireType == FireManager.FireSituationTypes.None && (Actor.TraitManager.HasElement(TraitNames.Daredevil) || Actor.BuffManager.HasElement(BuffNames.Blizzard) || Actor.IsBrave))
				{
					fireSource.mSimsWatchingFire.Remove(Actor);
					return false;
				}
				EventTracker.SendEvent(EventTypeId.kWasInvolvedInAFire, Actor);
				EnterStateMachine("ReactToFire", "Enter", "x");
				AnimateSim("Watch");
				BeginCommodityUpdates();
				DoLoop(ExitReason.Default);
				EndCommodityUpdates(true);
				AnimateSim("Exit");
				fireSource.mSimsWatchingFire.Remove(Actor);
				return true;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Large);
			}

			private sealed class Definition : InteractionUsableDuringFireBase.InteractionUsableDuringFireDefinitionBase<WatchFire>
			{
				/// <summary>
				/// Rejects targets that are not fire sources and lots burning only leaf piles, then
				/// applies the base test. On the Sim's own home lot only emergency fires may be
				/// watched; anywhere else the base result stands.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					FireSource fireSource = target as FireSource;
					if (fireSource != null)
					{
						Lot lotCurrent = fireSource.LotCurrent;
						FireManager fireManager;
						if (lotCurrent != null && (fireManager = lotCurrent.FireManager) != null && fireManager.HasOnlyLeafPileFires())
						{
							return false;
						}
						if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
						{
							if (a.LotHome == target.LotCurrent)
							{
								return fireSource.EmergencyFireType != FireManager.FireSituationTypes.None;
							}
							return true;
						}
					}
					return false;
				}
			}
		}
	}
}
