/*
 * Runs a fire-service worker on a lot as a chain of child states. The constructor routes the
 * worker to the lot and then enters StartBusinessOrChargeFine, which either restarts firefighting,
 * scolds someone, or hangs around. ExtinguishSim handles burning sims one at a time and falls
 * through to ExtinguishFire for Fire objects. HangAroundThenExtinguish routes toward targets that
 * could not be reached and counts failures until the worker gives up, while
 * HangAroundBeforeLeaving warns a sim and waits on an alarm before leaving. Every state reads and
 * writes one shared FirefighterInformation per lot, kept in Firefighter.sFirefighterDictionary
 * under the lot id, so several firefighters on one lot coordinate through it.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ObjectComponents;
using StartBusinessOrChargeFine = Sims3.Gameplay.Services.FirefighterSituation.StartBusinessOrChargeFine;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Autonomy;
using Sims3.UI;
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.Services
{
	/// <summary>
	/// One instance exists per worker. Lot-wide bookkeeping lives in the shared dictionary entry,
	/// not in fields here, and the last worker removed from FirefightersActiveOnLot settles the
	/// visit.
	/// </summary>
	public class FirefighterSituation : LimitedAutonomyServiceSituation
	{
		/// <summary>
		/// OnFailToAccessFire compares with &gt;=, so at 6 the worker leaves once the sixth attempt
		/// that played a fail reaction has been counted.
		/// </summary>
		[TunableComment("Firefighters are failing to reach the burning objects. Once this number is reached, they will start leaving. " +
		 "Positive integer. Constraint: At least 1. Initial GPE default 6.")]
		[Tunable]
		private static int kNumAttemptsBeforeFirefighterLeaves = 6;

		public static int NumAttemptsBeforeFirefighterLeaves
		{
			get { return kNumAttemptsBeforeFirefighterLeaves; }
		}

		/// <summary>
		/// Private and only incremented, in HangAroundThenExtinguish.Init, so failures add up over
		/// the worker's whole visit rather than per target.
		/// </summary>
		private int mFailedAttemptsToReachBurningObject = 0;

		/// <summary>
		/// Sets no worker, lot or state.
		/// </summary>
		public FirefighterSituation()
		{ }

		public FirefighterSituation(Service service, Lot lot, Sim worker, int cost)
			: base(service, lot, worker, cost)
		{
			// The order matters: role first, then motives frozen at maximum with an empty
			// exception list, so nothing decays during the call, and meta autonomy off.
			worker.AssignRole(this);
			Worker.Autonomy.Motives.MaxEverything();
			Worker.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[] { });
			Worker.Autonomy.AllowedToRunMetaAutonomy = false;
			// Registers the worker in the lot entry before any state runs, because later states
			// look that entry up and skip their work if it is missing.
			SetFirefighterSituationInitialParameters(worker, lot);
			// The route state is parameterized with StartBusinessOrChargeFine as the state to
			// enter after arrival.
			SetState(new RouteToLot<FirefighterSituation, StartBusinessOrChargeFine>(this));
			ScheduleSwitchWorkerToServiceOutfit();
		}

		public override void SetToLeave()
		{
			// Used both by the alarm in HangAroundBeforeLeaving and directly when a scold finishes
			// or fires are judged unreachable.
			SetState(new LeaveLot<FirefighterSituation>(this));
		}

		public override void EndService()
		{
			// Motives are restored before the worker is detached, and mDestroyWorkerOnExit is
			// cleared before Exit runs.
			RestoreMotives();
			Worker.Service = null;
			mDestroyWorkerOnExit = false;
			Exit();
		}

		/// <summary>
		/// Resolves the end of a visit. If reachable fire remains, the worker goes back to
		/// extinguishing and nothing is charged. Otherwise the worker is removed from the active
		/// list, and only the one whose removal empties the list charges. For example, with two
		/// firefighters the first caller leaves a count of 1 and does nothing, and the second
		/// reaches 0.
		/// </summary>
		public override void ChargeForService(Callback callbackOnCompletion)
		{
			Firefighter.FirefighterInformation firefighterInfo;
			if (Firefighter.sFirefighterDictionary.TryGetValue(Lot.LotId, out firefighterInfo))
			{
				// An early return here skips the completion callback, so the caller is not
				// notified while firefighting resumes.
				if (!firefighterInfo.KnownUnreachableFiresLeftOnLot && DoesFireExistOnLot(Lot))
				{
					SetStateExtinguishSim(null);
					firefighterInfo.ValidFirefighterRequest = true;
					return;
				}

				// Remove returns false if this worker was already taken off, for example by
				// CleanUp, which keeps one worker from settling the visit twice.
				if (firefighterInfo.FirefightersActiveOnLot.Remove(Worker))
				{
					// Last Firefighter to leave the lot.
					if (firefighterInfo.FirefightersActiveOnLot.Count == 0)
					{
						// The base charge applies only when no burning sim or free fire was ever
						// recorded for this visit, that is, a call with nothing to put out.
						if (!firefighterInfo.ValidFirefighterRequest)
						{
							base.ChargeForService(callbackOnCompletion);
						}
						firefighterInfo.HasBeenRequestedOnce = false;

						// Fires given up on as unreachable are cleared from the lot when the last
						// firefighter goes.
						if (firefighterInfo.KnownUnreachableFiresLeftOnLot)
						{
							Lot.RemoveAllFires();
							firefighterInfo.KnownUnreachableFiresLeftOnLot = false;
						}
					}
				}
			}

			// The callback is invoked with 0 whether or not a charge happened, unless the early
			// return above was taken.
			if (callbackOnCompletion != null)
			{
				callbackOnCompletion(Worker, 0f);
			}
		}

		public override void SetToSocializing()
		{
			// Settles the charge first, then ends service, whatever state ChargeForService set.
			ChargeForService(null);
			EndService();
		}

		public override string NotEnoughFundsMessage()
		{
			return "Gameplay/Services/Firefighter:NotEnoughFunds";
		}

		public override void OnReset(Sim s)
		{
			// After a reset, work restarts in ExtinguishSim with no target, which picks a burning
			// sim or moves on to fires.
			base.OnReset(s);
			SetStateExtinguishSim(null);
		}

		protected override void CleanUp()
		{
			Firefighter.FirefighterInformation firefighterInfo;
			// Lot can be null here, so it is checked before the lookup. When the last worker is
			// removed, the unreachable flag is cleared so a later call on this lot starts fresh.
			if (Lot != null && Firefighter.sFirefighterDictionary.TryGetValue(Lot.LotId, out firefighterInfo))
			{
				firefighterInfo.FirefightersActiveOnLot.Remove(Worker);
				if (firefighterInfo.FirefightersActiveOnLot.Count == 0)
				{
					firefighterInfo.KnownUnreachableFiresLeftOnLot = false;
				}
			}

			base.CleanUp();
		}

		private void SetStateExtinguishSim(Sim burningSim)
		{
			SetState(new ExtinguishSim(this, burningSim));
		}

		/// <summary>
		/// Static entry point for code that holds only the firefighter Sim. It does nothing if that
		/// Sim has no FirefighterSituation.
		/// </summary>
		public static void SetSituationToExtinguishSim(Sim actor, Sim burningSim)
		{
			FirefighterSituation firefighter = FindFirefighterSituationForActor(actor);
			if (firefighter != null)
			{
				firefighter.SetStateExtinguishSim(burningSim);
			}
		}

		private static FirefighterSituation FindFirefighterSituationForActor(Sim actor)
		{
			// Returns the first FirefighterSituation in the actor's situation order.
			foreach (Situation situation in actor.Autonomy.SituationComponent.Situations)
			{
				FirefighterSituation firefightingSituation = situation as FirefighterSituation;
				if (firefightingSituation != null)
				{
					return firefightingSituation;
				}
			}
			return null;
		}

		/// <summary>
		/// Creates the lot entry on first arrival, then records newly burning sims and marks the
		/// worker active.
		/// </summary>
		private static void SetFirefighterSituationInitialParameters(Sim worker, Lot lot)
		{
			Firefighter.FirefighterInformation firefighterInfo;
			if (!Firefighter.sFirefighterDictionary.TryGetValue(lot.LotId, out firefighterInfo))
			{
				firefighterInfo = new Firefighter.FirefighterInformation();
				Firefighter.sFirefighterDictionary.Add(lot.LotId, firefighterInfo);
			}

			List<Sim> burningSims = lot.GetObjects<Sim>(IsSimOnFire);
			if (burningSims != null)
			{
				foreach (Sim burningSim in burningSims)
				{
					// A sim already in either list is skipped, so a second firefighter arriving
					// does not queue a sim that is already being handled.
					if (!firefighterInfo.SimsThatAreBurning.Contains(burningSim) &&
						!firefighterInfo.SimsThatAreBeingExtinguished.Contains(burningSim))
					{
						firefighterInfo.SimsThatAreBurning.Add(burningSim);
					}
				}
			}

			List<Fire> fires = lot.GetObjects<Fire>(FireNotBeingExtinguished);
			// The OR keeps the flag sticky: once any arrival saw free fires or burning sims, later
			// arrivals cannot reset it to false.
			firefighterInfo.ValidFirefighterRequest = firefighterInfo.ValidFirefighterRequest ||
				fires.Count > 0 || burningSims.Count > 0;
			firefighterInfo.FirefightersActiveOnLot.Add(worker);
		}

		private static bool FireNotBeingExtinguished(Fire fire)
		{
			// A null fire never counts as available.
			if (fire == null)
			{
				return false;
			}
			// A use count of zero means no one is using the fire, so it is free to claim for
			// Fire.Extinguish.
			return fire.UseCount == 0;
		}

		public static bool IsSimOnFireAndNotBeingHelped(Sim sim)
		{
			// Despite the name, this only tests whether the sim's current interaction is
			// Sim.OnFirePanic.
			return sim.CurrentInteraction is Sim.OnFirePanic;
		}

		public static bool IsSimOnFire(IActor sim)
		{
			// Either of the two buffs counts as on fire.
			return sim.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.OnFire, BuffNames.Torched });
		}

		public static void PutFireOnSimOut(Sim sim)
		{
			// Both buffs are removed, matching the pair IsSimOnFire checks.
			sim.BuffManager.RemoveElement(BuffNames.OnFire);
			sim.BuffManager.RemoveElement(BuffNames.Torched);
		}

		/// <summary>
		/// Broad test: any burning sim, or any Fire object at all, even one in use. Burning sims
		/// are checked first.
		/// </summary>
		public static bool DoesFireExistOnLot(Lot lot)
		{
			List<Sim> burningSims = lot.GetObjects<Sim>(IsSimOnFire);
			if (burningSims != null && burningSims.Count > 0)
			{
				return true;
			}

			Fire[] fires = lot.GetObjects<Fire>();
			if (fires != null && fires.Length > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Narrower test than DoesFireExistOnLot: it counts only panicking sims and fires with a
		/// use count of zero.
		/// </summary>
		public static bool DoesFireExistOnLotAndIsNotCurrentlyBeingDealtWith(Lot lot)
		{
			List<Sim> burningSims = lot.GetObjects<Sim>(IsSimOnFireAndNotBeingHelped);
			if (burningSims != null && burningSims.Count > 0)
			{
				return true;
			}

			List<Fire> fires = lot.GetObjects<Fire>(FireNotBeingExtinguished);
			if (fires != null && fires.Count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Shared by StartBusinessOrChargeFine and HangAroundBeforeLeaving. Unlike ChargeForService
		/// and OnLeaving, it does not consult KnownUnreachableFiresLeftOnLot.
		/// </summary>
		private bool TryRestartFirefighting(Firefighter.FirefighterInformation firefighterInfo)
		{
			if (DoesFireExistOnLot(Lot))
			{
				SetStateExtinguishSim(null);
				firefighterInfo.ValidFirefighterRequest = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// First state after arrival. It decides between fighting fire and the end-of-visit
		/// behaviour.
		/// </summary>
		public class StartBusinessOrChargeFine : ChildSituation<FirefighterSituation>
		{
			private StartBusinessOrChargeFine() : base()
			{ }
			public StartBusinessOrChargeFine(FirefighterSituation parent) : base(parent)
			{ }

			/// <summary>
			/// If the lot entry is missing, Init does nothing and the state stays as it is.
			/// </summary>
			public override void Init(FirefighterSituation parent)
			{
				Firefighter.FirefighterInformation firefighterInfo = null;
				if (parent.Lot != null && parent.Worker != null &&
					Firefighter.sFirefighterDictionary.TryGetValue(parent.Lot.LotId, out firefighterInfo))
				{
					if (!parent.TryRestartFirefighting(firefighterInfo))
					{
						ScoldIfNecessary(parent, firefighterInfo);
					}
				}
			}

			/// <summary>
			/// Picks who receives the warning or fine. The recorded requester is used once and then
			/// cleared. Otherwise a random young adult or older sim who belongs to a household that
			/// owns the lot it is on is chosen. If there is no such sim, or the pick is off this
			/// lot, the worker itself is returned.
			/// </summary>
			public static Sim GetSimToScold(FirefighterSituation parent, Firefighter.FirefighterInformation firefighterInfo)
			{
				Sim targetSim = firefighterInfo.SimThatRequestedService;
				if (targetSim == null)
				{
					List<Sim> candidateSims = parent.Lot.GetObjects<Sim>(IsAdultSimFromServiceRequestingLot);
					if (candidateSims != null && candidateSims.Count > 0)
					{
						targetSim = RandomUtil.GetRandomObjectFromList(candidateSims);
					}
				}
				else
				{
					// The requester is consumed here, so the next call falls back to a random
					// candidate.
					firefighterInfo.SimThatRequestedService = null;
				}

				if (targetSim == null || targetSim.LotCurrent != parent.Lot)
				{
					targetSim = parent.Worker;
				}
				return targetSim;
			}

			/// <summary>
			/// A valid request leads to hanging around and a thank-you style message. A call with
			/// nothing to put out sends the worker to scold a sim, and either outcome ends in
			/// leaving.
			/// </summary>
			private void ScoldIfNecessary(FirefighterSituation parent, Firefighter.FirefighterInformation firefighterInfo)
			{
				if (firefighterInfo.ValidFirefighterRequest)
				{
					// Called directly with the callback signature, so the state switches to
					// HangAroundBeforeLeaving immediately.
					HangAround(parent.Worker, 0f);
					if (parent.Lot.EffectiveHousehold != null && parent.Lot.EffectiveHousehold.IsActive)
					{
						string key = "BeCarefulFromFire";
						// With rain assistance and seasons enabled, the key becomes
						// "BeCarefulFromFireRainAssisted".
						if (firefighterInfo.RainAssisted && SeasonsManager.Enabled)
						{
							key += "RainAssisted";
						}

						StyledNotification.Format format = new StyledNotification.Format(RouteToScold.LocalizeString(key),
							parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
						StyledNotification.Show(format);
					}
				}
				else
				{
					Sim targetSim = GetSimToScold(parent, firefighterInfo);
					// Success and failure share OnRoute, so the worker leaves even if the scold
					// route fails.
					ForceSituationSpecificInteraction(targetSim, parent.Worker, RouteToScold.Singleton,
						null, new Callback(OnRoute), new Callback(OnRoute));
				}
			}

			private void OnRoute(Sim actor, float x)
			{
				Parent.SetToLeave();
			}

			private void HangAround(Sim actor, float x)
			{
				Parent.SetState(new HangAroundBeforeLeaving(Parent));
			}

			private static bool IsAdultSimFromServiceRequestingLot(Sim sim)
			{
				// Both conditions must hold: the sim's household owns the lot it currently stands
				// on, and the sim is a young adult or older.
				return sim.HouseholdOwnsResidentialLot(sim.LotCurrent) && sim.SimDescription.YoungAdultOrAbove;
			}
		}

		/// <summary>
		/// Handles burning sims one at a time. It loops on itself until none are left and then
		/// hands off to ExtinguishFire.
		/// </summary>
		public class ExtinguishSim : ChildSituation<FirefighterSituation>
		{
			/// <summary>
			/// Null means "pick one from the lot entry in Init". A non-null value is a sim handed
			/// in directly.
			/// </summary>
			private Sim mSimToExtinguish;

			private ExtinguishSim() : base()
			{ }

			public ExtinguishSim(FirefighterSituation parent, Sim simToExtinguish) : base(parent)
			{
				mSimToExtinguish = simToExtinguish;
			}

			public override void Init(FirefighterSituation parent)
			{
				Firefighter.FirefighterInformation firefighterInfo = null;
				// parent.Lot is dereferenced without a check, unlike in the other states.
				if (parent.Worker != null && Firefighter.sFirefighterDictionary.TryGetValue(parent.Lot.LotId, out firefighterInfo))
				{
					RequestWalkStyle(parent.Worker, Sim.WalkStyle.FastRun);
					parent.Worker.SimDescription.ShowSocialsOnSim = false;

					if (mSimToExtinguish == null)
					{
						// Stale entries are pruned before picking, so the random choice is drawn
						// only from sims still panicking.
						UpdateListOfBurningAndCurrentlyExtinguishedSims(parent.Lot);
						if (firefighterInfo.SimsThatAreBurning.Count > 0)
						{
							Sim simToExtinguish = RandomUtil.GetRandomObjectFromList(firefighterInfo.SimsThatAreBurning);
							if (simToExtinguish != null)
							{
								// Moving the sim from the burning list to the being-extinguished
								// list keeps other firefighters on the lot from picking it too.
								firefighterInfo.SimsThatAreBurning.Remove(simToExtinguish);
								if (!firefighterInfo.SimsThatAreBeingExtinguished.Contains(simToExtinguish))
								{
									firefighterInfo.SimsThatAreBeingExtinguished.Add(simToExtinguish);
								}

								mSimToExtinguish = simToExtinguish;
							}
						}
					}

					if (mSimToExtinguish != null)
					{
						// The priority value here is 6, against 5 for Fire.Extinguish in
						// ExtinguishFire.
						ForceSituationSpecificInteraction(mSimToExtinguish, parent.Worker, Sim.ExtinguishSim.Singleton,
							null, new Callback(ExtinguishSuccessful), new Callback(FailedToExtinguish), new InteractionPriority(
								InteractionPriorityLevel.Fire, 6f));
					}
					else
					{
						// With no burning sim to handle, the state moves on to Fire objects.
						parent.SetState(new ExtinguishFire(Parent));
					}
				}
			}

			private void ExtinguishSuccessful(Sim actor, float x)
			{
				Firefighter.FirefighterInformation firefighterInfo = null;
				if (Lot != null && Firefighter.sFirefighterDictionary.TryGetValue(Lot.LotId, out firefighterInfo))
				{
					firefighterInfo.SimsThatAreBeingExtinguished.Remove(mSimToExtinguish);
				}

				// A fresh state with a null target repeats the pick, so sims are handled until the
				// burning list is empty.
				Parent.SetState(new ExtinguishSim(Parent, null));
			}

			private void FailedToExtinguish(Sim actor, float x)
			{
				// When Simulator.CheckYieldingContext(false) is false, the handler returns and the
				// state is left unchanged.
				if (!Simulator.CheckYieldingContext(false))
				{
					return;
				}

				Firefighter.FirefighterInformation firefighterInfo = null;
				if (Lot != null &&
					Firefighter.sFirefighterDictionary.TryGetValue(Lot.LotId, out firefighterInfo) &&
					mSimToExtinguish != null && !mSimToExtinguish.HasBeenDestroyed)
				{
					// A failed sim goes back to the burning list, unless it was destroyed, so it
					// can be picked again later.
					firefighterInfo.SimsThatAreBeingExtinguished.Remove(mSimToExtinguish);
					if (!firefighterInfo.SimsThatAreBurning.Contains(mSimToExtinguish))
					{
						firefighterInfo.SimsThatAreBurning.Add(mSimToExtinguish);
					}
				}

				// Passing true makes HangAroundThenExtinguish count this as a failed attempt and
				// play the fail reaction.
				Parent.SetState(new HangAroundThenExtinguish(Parent, mSimToExtinguish, true));
			}

			/// <summary>
			/// Removing from a list inside foreach invalidates the enumerator. Each pass therefore
			/// removes at most one entry and breaks out, and the loop repeats until a full pass
			/// removes nothing.
			/// </summary>
			private void UpdateListOfBurningAndCurrentlyExtinguishedSims(Lot lot)
			{
				Firefighter.FirefighterInformation firefighterInfo = null;
				if (lot != null &&
					Firefighter.sFirefighterDictionary.TryGetValue(lot.LotId, out firefighterInfo))
				{
					bool restart = true;
					while (restart)
					{
						restart = false;
						foreach (Sim burningSim in firefighterInfo.SimsThatAreBurning)
						{
							if (burningSim != null)
							{
								// A sim leaves the burning list once it is destroyed or no longer
								// in Sim.OnFirePanic.
								if (burningSim.HasBeenDestroyed || !IsSimOnFireAndNotBeingHelped(burningSim))
								{
									firefighterInfo.SimsThatAreBurning.Remove(burningSim);
									// Restart enumeration.
									restart = true;
									break;
								}
							}
						}
					}

					restart = true;
					while (restart)
					{
						restart = false;
						foreach (Sim extinguishedSim in firefighterInfo.SimsThatAreBeingExtinguished)
						{
							// The being-extinguished list is pruned only of destroyed sims. Live
							// ones are removed by the success and failure handlers.
							if (extinguishedSim != null && extinguishedSim.HasBeenDestroyed)
							{
								firefighterInfo.SimsThatAreBeingExtinguished.Remove(extinguishedSim);
								// Restart enumeration.
								restart = true;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles Fire objects after the burning sims are done. It prefers free fires, then in-use
		/// fires, then burning sims, and finally hangs around before leaving.
		/// </summary>
		public class ExtinguishFire : ChildSituation<FirefighterSituation>
		{
			private Fire mFireToExtinguish;

			private ExtinguishFire()
				: base()
			{ }

			public ExtinguishFire(FirefighterSituation parent)
				: base(parent)
			{ }

			public override void Init(FirefighterSituation parent)
			{
				if (parent.Lot != null && parent.Worker != null)
				{
					List<Fire> fires = parent.Lot.GetObjects<Fire>(FirefighterSituation.FireNotBeingExtinguished);
					if (fires != null && fires.Count > 0)
					{
						// Only fires with a use count of zero are candidates, so two firefighters
						// do not claim the same free fire.
						mFireToExtinguish = RandomUtil.GetRandomObjectFromList(fires);
						ForceSituationSpecificInteraction(mFireToExtinguish, parent.Worker, Sims3.Gameplay.Objects.Fire.Extinguish.Singleton,
							null, new Callback(ExtinguishSuccessful), new Callback(FailedToExtinguish), new InteractionPriority(
								InteractionPriorityLevel.Fire, 5f));
						return;
					}

					Fire[] allFires = parent.Lot.GetObjects<Fire>();
					if (allFires != null && allFires.Length > 0)
					{
						// We can't touch some fires.  Route to them.
						Parent.SetState(new HangAroundThenExtinguish(Parent, allFires[0], false));
						return;
					}

					List<Sim> burningSims = parent.Lot.GetObjects<Sim>(IsSimOnFire);
					if (burningSims != null && burningSims.Count > 0)
					{
						// Reached only when no Fire objects remain but a sim still has the on-fire
						// buffs.
						Parent.SetState(new HangAroundThenExtinguish(Parent, burningSims[0], false));
						return;
					}

					Parent.SetState(new HangAroundBeforeLeaving(Parent));
				}
			}

			private void ExtinguishSuccessful(Sim actor, float x)
			{
				// A success re-runs the whole selection, so fires are handled one by one until
				// none are left.
				Parent.SetState(new ExtinguishFire(Parent));
			}

			private void FailedToExtinguish(Sim actor, float x)
			{
				if (!Simulator.CheckYieldingContext(false))
				{
					return;
				}

				// The fire that failed is the one routed to, and this hand-off counts as a failed
				// attempt.
				Parent.SetState(new HangAroundThenExtinguish(Parent, mFireToExtinguish, true));
			}
		}

		/// <summary>
		/// Final stage of a visit: the worker can socialize, warns a sim, and then waits on an
		/// alarm before leaving.
		/// </summary>
		public class HangAroundBeforeLeaving : ChildSituation<FirefighterSituation>
		{
			/// <summary>
			/// Set only in OnLeaving. CleanUp and OnSocializedWith use it.
			/// </summary>
			private AlarmHandle mAlarmHandle;

			private const string sLocalizationKey = "Gameplay/Services/FirefighterSituation/HangAroundBeforeLeaving";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			private HangAroundBeforeLeaving() : base()
			{ }

			public HangAroundBeforeLeaving(FirefighterSituation parent) : base(parent)
			{ }

			public override void Init(FirefighterSituation parent)
			{
				Firefighter.FirefighterInformation firefighterInfo = null;
				if (parent.Worker != null &&
					Firefighter.sFirefighterDictionary.TryGetValue(parent.Lot.LotId, out firefighterInfo))
				{
					// Autonomy is turned back on before the fire check, so it stays on even if
					// firefighting restarts.
					parent.EnableAutonomyAndSocialization();
					if (!parent.TryRestartFirefighting(firefighterInfo))
					{
						Sim targetSim = StartBusinessOrChargeFine.GetSimToScold(parent, firefighterInfo);
						// Success and failure both go to OnLeaving, so the wait starts whether or
						// not the warning ran.
						ForceSituationSpecificInteraction(targetSim, parent.Worker, RouteCloseToSimAndWarnToBeCareful.Singleton,
							null, new Callback(OnLeaving), new Callback(OnLeaving));
					}
				}
			}

			private void TimeToGo()
			{
				Parent.SetToLeave();
			}

			private void OnLeaving(Sim actor, float x)
			{
				// When Simulator.CheckYieldingContext(false) is false, the handler returns and no
				// alarm is set.
				if (!Simulator.CheckYieldingContext(false))
				{
					return;
				}

				Firefighter.FirefighterInformation firefighterInfo = null;
				if (Parent.Worker != null &&
					Firefighter.sFirefighterDictionary.TryGetValue(Parent.Lot.LotId, out firefighterInfo))
				{
					// New reachable fire restarts extinguishing instead of starting the departure
					// countdown.
					if (!firefighterInfo.KnownUnreachableFiresLeftOnLot && DoesFireExistOnLot(Parent.Lot))
					{
						Parent.SetStateExtinguishSim(null);
						firefighterInfo.ValidFirefighterRequest = true;
						return;
					}

					firefighterInfo.SimThatRequestedService = null;
					// The requester and the unreachable flag are cleared before the countdown, so
					// later requests on this lot start clean.
					firefighterInfo.KnownUnreachableFiresLeftOnLot = false;
					// After Firefighter.DelayBeforeLeaving hours, TimeToGo calls SetToLeave.
					// AlarmType.DeleteOnReset drops the alarm on reset.
					mAlarmHandle = AlarmManager.AddAlarm(Firefighter.DelayBeforeLeaving, TimeUnit.Hours,
						TimeToGo, "Firefighter waiting to leave", AlarmType.DeleteOnReset, Parent.Worker);

					Parent.Worker.SimDescription.ShowSocialsOnSim = true;
				}
			}

			protected override void CleanUp()
			{
				// Removes the countdown so TimeToGo cannot fire after this state is replaced.
				AlarmManager.RemoveAlarm(mAlarmHandle);

				base.CleanUp();
			}

			public override void OnSocializedWith(Sim sim)
			{
				// Extends the stay when a sim socializes near the end. For example, with
				// ExtraWaitTimeAfterSocializing 2 and 0.5 hours left, the value passed is 2 - 0.5
				// = 1.5. With 2 or more hours left, nothing changes.
				float timeLeft = AlarmManager.GetTimeLeft(mAlarmHandle, TimeUnit.Hours);

				if (timeLeft < Firefighter.ExtraWaitTimeAfterSocializing)
				{
					float newTime = Firefighter.ExtraWaitTimeAfterSocializing - timeLeft;
					AlarmManager.UpdateAlarmTime(mAlarmHandle, newTime, TimeUnit.Hours);
				}
			}
		}

		/// <summary>
		/// Routes near a target that could not be handled. It then either retries through
		/// ExtinguishSim or, past the threshold, gives up and leaves.
		/// </summary>
		public class HangAroundThenExtinguish : ChildSituation<FirefighterSituation>
		{
			private GameObject mBurningObject;
			/// <summary>
			/// True only when entered from a failed extinguish. It controls both the embarrassed
			/// reaction and the counter increment.
			/// </summary>
			private bool mShouldPlayFailReaction;

			private const string sLocalizationKey = "Gameplay/Services/FirefighterSituation/HangAroundThenExtinguish";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Services/FirefighterSituation/HangAroundThenExtinguish:" + name, parameters);
			}

			private HangAroundThenExtinguish() : base() { }

			public HangAroundThenExtinguish(FirefighterSituation parent, GameObject burningObject,
				bool shouldPlayFailReaction) : base(parent)
			{
				mBurningObject = burningObject;
				mShouldPlayFailReaction = shouldPlayFailReaction;
			}

			public override void Init(FirefighterSituation parent)
			{
				// Both callbacks are OnFailToAccessFire, so the threshold check runs after every
				// route, whether it succeeded or not.
				RouteCloseToFire interaction = ForceSituationSpecificInteraction(mBurningObject, parent.Worker,
					RouteCloseToFire.Singleton, null, new Callback(OnFailToAccessFire),
					new Callback(OnFailToAccessFire)) as RouteCloseToFire;
				// The flag is set on the interaction after it is forced, so RouteCloseToFire.Run
				// reads it.
				interaction.mPlayFailReaction = mShouldPlayFailReaction;
				if (mShouldPlayFailReaction)
				{
					// The increment happens before the route's callback runs. With the default of
					// 6, the sixth counted entry makes the check in OnFailToAccessFire pass.
					parent.mFailedAttemptsToReachBurningObject++;
				}
			}

			private void OnFailToAccessFire(Sim actor, float x)
			{
				if (!Simulator.CheckYieldingContext(false))
				{
					return;
				}

				// Once the limit is reached, the lot is marked as having fires that cannot be
				// reached. ChargeForService then skips resuming and has the last firefighter
				// remove all fires.
				if (Parent.mFailedAttemptsToReachBurningObject >= kNumAttemptsBeforeFirefighterLeaves)
				{
					Firefighter.FirefighterInformation firefighterInfo = null;
					if (Firefighter.sFirefighterDictionary.TryGetValue(Parent.Lot.LotId, out firefighterInfo))
					{
						firefighterInfo.KnownUnreachableFiresLeftOnLot = true;
					}
					Parent.SetToLeave();
				}
				else
				{
					// For a Fire target the cast gives null, so ExtinguishSim picks a new burning
					// sim or falls through to ExtinguishFire.
					Parent.SetStateExtinguishSim(mBurningObject as Sim);
				}
			}
		}

		/// <summary>
		/// When the target is the worker itself, which is the fallback of GetSimToScold, routing is
		/// skipped and only the message and reaction play.
		/// </summary>
		public sealed class RouteToScold : Interaction<Sim, Sim>
		{
			private const string sLocalizationKey = "Gameplay/Services/FirefighterSituation/RouteToScold";
			public static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			protected override bool Run()
			{
				if (Target != Actor)
				{
					// The worker stops within a radius of 1.5 of the target and then turns to face
					// it.
					Actor.RouteToDynamicObjectRadius(Target, 1.5f);
					Actor.RouteTurnToFace(Target.Position);
				}

				// The fine notification and the angry reaction appear only on lots whose effective
				// household is the active one.
				if (Actor.LotCurrent != null && Actor.LotCurrent.EffectiveHousehold != null &&
				   Actor.LotCurrent.EffectiveHousehold.IsActive)
				{
					string locID = "ChargeHousehold";
					if (Target.IsActiveFirefighter)
					{
						locID = "ChargeHouseholdActiveFirefighter";
					}

					// Firefighter.FineForFalseCall is passed as the format parameter of the
					// localized message.
					StyledNotification.Format format = new StyledNotification.Format(LocalizeString(locID, Firefighter.FineForFalseCall), Actor.ObjectId,
						StyledNotification.NotificationStyle.kGameMessagePositive);
					StyledNotification.Show(format);
					Actor.PlayReaction(ReactionTypes.Angry, ReactionSpeed.Immediate);
				}

				return true;
			}

			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			public sealed class Definition : InteractionDefinition<Sim, Sim, RouteToScold>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("RouteToScold");
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Always passes, because the interaction is only ever forced by the situation.
					return true;
				}
			}
		}

		/// <summary>
		/// Routes to a ring around the target and, when flagged, plays a fail reaction and a
		/// notification limited by time.
		/// </summary>
		public sealed class RouteCloseToFire : Interaction<Sim, GameObject>
		{
			private const string sLocalizationKey = "Gameplay/Services/FirefighterSituation/RouteCloseToFireAndPlayFailReaction";
			public bool mPlayFailReaction = false;

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			protected override bool Run()
			{
				if (Actor != null && Target != null)
				{
					RequestWalkStyle(Sim.WalkStyle.FastRun);

					Route r = Actor.CreateRoute();
					// The plan targets a point between 1 and 5 from the target, nearest to the
					// worker's start, facing the object, on the target's lot. If planning fails,
					// no route is taken but the code below still runs.
					if (r.PlanToPointRadialRange(Target.Position, 1f, 5f,
						RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject,
						Target.LotCurrent.LotId).Succeeded())
					{
						Actor.DoRoute(r);
					}
				}

				if (mPlayFailReaction)
				{
					Actor.PlayReaction(ReactionTypes.Embarrassed, ReactionSpeed.NowOrLater);
					Firefighter.FirefighterInformation firefighterInfo = null;
					if (Firefighter.sFirefighterDictionary.TryGetValue(Actor.LotCurrent.LotId, out firefighterInfo))
					{
						// To prevent spam, only allow them to happen every so often.
						if (SimClock.CurrentTime().Ticks - firefighterInfo.LastFailTNSTimeStamp.Ticks > Firefighter.MinimumFailTNSDelayTime)
						{
							StyledNotification.Format format = new StyledNotification.Format(LocalizeString("CantReachObject"), Actor.ObjectId,
								ObjectGuid.InvalidObjectGuid, StyledNotification.NotificationStyle.kGameMessagePositive);

							StyledNotification.Show(format);
							firefighterInfo.LastFailTNSTimeStamp = SimClock.CurrentTime();
						}
					}
				}

				// Always reports success, so the forced interaction's outcome does not depend on
				// whether the route worked.
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			public sealed class Definition : InteractionDefinition<Sim, GameObject, RouteCloseToFire>, IUsableDuringFire
			{
				protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
				{
					return "RouteCloseToFireAndPlayFailReaction (Will Never Be Shown)";
				}

				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		public sealed class RouteCloseToSimAndWarnToBeCareful : Interaction<Sim, Sim>
		{
			private const string sLocalizationKey = "Gameplay/Services/FirefighterSituation/RouteCloseToSimAndWarnToBeCareful";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			protected override bool Run()
			{
				// Runs only for a selectable target. For any other sim it does nothing and still
				// returns true, so OnLeaving follows either way.
				if (Target != null && Target.IsSelectable)
				{
					// The worker stops within a radius of 2 of the target, then reacts angrily
					// before the notice is shown.
					Actor.RouteToDynamicObjectRadius(Target, 2f);
					Actor.PlayReaction(ReactionTypes.Angry, ReactionSpeed.NowOrLater);
					string locID = "BeCareful";
					// An active firefighter gets the "BeCarefulActiveFirefighter" wording instead
					// of "BeCareful".
					if (Target.IsActiveFirefighter)
					{
						locID = "BeCarefulActiveFirefighter";
					}

					StyledNotification.Format format = new StyledNotification.Format(LocalizeString(locID),
						Actor.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
					StyledNotification.Show(format);
				}

				return true;
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			public sealed class Definition : InteractionDefinition<Sim, Sim, RouteCloseToSimAndWarnToBeCareful>, IUsableDuringFire
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "RouteCloseToSimAndWarnToBeCareful (Will Never Be Shown)";
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Always passes, because the interaction is only ever forced by
					// HangAroundBeforeLeaving.
					return true;
				}
			}
		}
	}
}
