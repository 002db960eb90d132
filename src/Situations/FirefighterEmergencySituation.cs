/*
 * Runs one emergency on a lot for a firefighting job. It tracks three things: the player's active
 * firefighters on the lot, every other sim as a victim with a VictimState keyed by SimDescription,
 * and rubble piles mapped to the sim under each one. The constructor records the given victims and
 * enrolls the firefighters already present. It then schedules a one-shot task that, for large
 * fires, moves the remaining sims to road spots, lists them as victims and switches to the Panic
 * child state. Lot-change events keep both lists current, and each firefighter gets a rescue
 * interaction on each victim, chosen by the victim's age. Panic keeps re-pushing panic,
 * fire-watching or rubble-trapped interactions from completion callbacks until a rescue marks the
 * victim ConvincedToRun.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Situations
{
	public class FirefighterEmergencySituation : RootSituation
	{
		/// <summary>
		/// Holds the selectable active firefighters now on the lot. It is filled by the constructor
		/// and OnSimLotChanged, shrinks as they leave, and CleanUp walks it to remove the emergency
		/// motive.
		/// </summary>
		public List<Sim> Firefighters;

		/// <summary>
		/// Stays null until the first victim is recorded, so every reader checks it for null. The
		/// live sim is reached through CreatedSim, which is null-checked before use.
		/// </summary>
		public Dictionary<SimDescription, VictimState> Victims;

		/// <summary>
		/// Created lazily by Panic.AddRubbleTrappedPerson. Each pile maps to the sim placed under
		/// it, and a pile's entry is removed by OnRubbleDisposed when the pile is disposed.
		/// </summary>
		public Dictionary<GameObject, Sim> RubblePiles;

		/// <summary>
		/// Its Id picks the behaviour. LargeFires relocates sims and lets window fires spread,
		/// GnomeInvasion sends new victims to gnomes, and the Earthquake ids make victims watch the
		/// fire.
		/// </summary>
		public FireFightingJob Job;

		/// <summary>
		/// Set to null when the task body starts or in CleanUp, so CleanUp destroys the task only
		/// while it is still pending.
		/// </summary>
		private OneShotFunctionTask mPlaceSimTask;
        
		/// <summary>
		/// Leaves every field null and does not subscribe to lot changes; PostLoad does that
		/// subscription.
		/// </summary>
		public FirefighterEmergencySituation()
		{
		}

		/// <summary>
		/// Reached only through CreateFirefighterEmergencySituation. Sims in victims start as
		/// TrappedInRoom and sims in rubbleVictims as TrappedUnderRubble, and both take this
		/// situation's role. A sim listed in both would make Dictionary.Add throw ArgumentException
		/// on the duplicate key.
		/// </summary>
		private FirefighterEmergencySituation(Lot lot, List<Sim> victims, List<Sim> rubbleVictims, FireFightingJob job) : base(lot)
		{
			Job = job;
			Firefighters = new List<Sim>();
			if (victims != null)
			{
				Victims = new Dictionary<SimDescription, VictimState>();
				foreach (Sim sim in victims)
				{
					Victims.Add(sim.SimDescription, VictimState.TrappedInRoom);
					sim.AssignRole(this);
				}
			}
			if (rubbleVictims != null)
			{
				if (Victims == null)
				{
					Victims = new Dictionary<SimDescription, VictimState>();
				}
				foreach (Sim sim2 in rubbleVictims)
				{
					Victims.Add(sim2.SimDescription, VictimState.TrappedUnderRubble);
					sim2.AssignRole(this);
				}
			}
			// Only firefighters already standing on the lot are enrolled here; later arrivals are
			// handled by OnSimLotChanged.
			foreach (Sim sim3 in Lot.GetSims())
			{
				if (sim3.IsActiveFirefighter && sim3.IsSelectable)
				{
					Firefighters.Add(sim3);
					FirefighterAddedToLot(sim3);
				}
			}
			// PlaceSimTaskFunction yields with Simulator.Sleep, so it runs as its own simulator
			// object instead of inside the constructor.
			mPlaceSimTask = new OneShotFunctionTask(PlaceSimTaskFunction);
			Simulator.AddObject(mPlaceSimTask);
			// Bound here and in PostLoad, and unbound in Dispose; without the unbind a disposed
			// situation would keep reacting to lot changes.
			Sim.OnLotChangedEvent += OnSimLotChanged;
		}

		public override void PostLoad()
		{
			base.PostLoad();
			// The parameterless constructor never subscribes, so an instance built that way only
			// starts receiving lot changes here.
			Sim.OnLotChangedEvent += OnSimLotChanged;
		}

		public override void Dispose()
		{
			base.Dispose();
			Sim.OnLotChangedEvent -= OnSimLotChanged;
		}

		/// <summary>
		/// Does nothing when Victims is null. Otherwise it strips every firefighter's rescue
		/// interactions from the deleted sim, then drops the sim's victim entry and role.
		/// </summary>
		protected override void OnParticipantDeleted(Sim participant)
		{
			if (Victims != null)
			{
				foreach (Sim sim in Firefighters)
				{
					participant.RemoveSituationSpecificInteractions(sim);
				}
				Victims.Remove(participant.SimDescription);
				participant.RemoveRole(this);
			}
		}

		/// <summary>
		/// Teardown order matters: the pending placement task goes first so it cannot start Panic
		/// after cleanup. Then victims lose their queue and role, the rubble piles are deleted, and
		/// the firefighters lose the emergency motive.
		/// </summary>
		protected override void CleanUp()
		{
			base.CleanUp();
			if (mPlaceSimTask != null)
			{
				Simulator.DestroyObject(mPlaceSimTask.ObjectId);
				mPlaceSimTask = null;
			}
			if (Victims != null)
			{
				foreach (SimDescription simDescription in Victims.Keys)
				{
					Sim sim = simDescription.CreatedSim;
					if (sim != null)
					{
						sim.InteractionQueue.CancelAllInteractions();
						sim.RemoveRole(this);
					}
				}
				Victims = null;
			}
			if (RubblePiles != null)
			{
				// Disposing a pile can raise ObjectDisposed, whose handler OnRubbleDisposed
				// removes that pile from RubblePiles. Iterating a copy of the keys keeps that
				// removal from breaking this loop.
				List<GameObject> list = new List<GameObject>(RubblePiles.Keys);
				foreach (GameObject gameObject in list)
				{
					gameObject.Destroy();
					gameObject.Dispose();
				}
			}
			foreach (Sim sim2 in Firefighters)
			{
				sim2.Motives.RemoveMotive(CommodityKind.BeInFirefighterEmergency);
			}
		}

		/// <summary>
		/// When Panic is the active child, a reset sim gets the interaction that matches its victim
		/// state pushed again.
		/// </summary>
		public override void OnReset(Sim s)
		{
			base.OnReset(s);
			Panic panic = Child as Panic;
			if (panic != null)
			{
				panic.AddSimInteractionOnReset(s);
			}
		}

		/// <summary>
		/// Runs once from mPlaceSimTask. Under LargeFires every sim on the lot that is neither a
		/// firefighter nor a victim is reset and moved to a road spot. Each such sim still on the
		/// lot afterwards becomes a victim, and the state then moves to Panic.
		/// </summary>
		private void PlaceSimTaskFunction()
		{
			// Cleared first so that CleanUp will not try to destroy a task that has already run.
			mPlaceSimTask = null;
			// A snapshot of the lot's sims. Later moves can take sims off the lot without changing
			// this list.
			List<Sim> list = new List<Sim>(Lot.GetSims());
			bool flag = false;
			Vector3[] positions = null;
			if (Job.Id == JobId.LargeFires)
			{
				flag = true;
				Quaternion[] array;
				// One road spot is requested for each sim on the lot, 3 apart, around the lot
				// entry point. If none can be found, the entry point becomes the only spot.
				// list[0] is read only when the lot holds at least one sim.
				if (list.Count > 0 && !World.FindPlacesOnRoad(list[0].Proxy, new ObjectGuid[0], Lot.EntryPoint(), FindPlaceOnRoadOption.Default, (uint)list.Count, 3f, out positions, out array))
				{
					positions = new Vector3[]
					{
						Lot.EntryPoint()
					};
				}
			}
			if (list != null && list.Count > 0)
			{
				if (Victims == null)
				{
					Victims = new Dictionary<SimDescription, VictimState>();
				}
				// Newly found sims count as already convinced, so Panic sends them to watch the
				// fire. FirefighterAddedToLot also skips ConvincedToRun entries, so these sims get
				// no rescue interactions.
				VictimState state = VictimState.ConvincedToRun;
				if (Job.Id == JobId.GnomeInvasion)
				{
					state = VictimState.RunToGnome;
				}
				for (int i = 0; i < list.Count; i++)
				{
					Sim sim = list[i];
					SimDescription simDescription = sim.SimDescription;
					// The spot index is i, the sim's place in the full list including firefighters
					// and existing victims, not a count of the sims moved so far.
					if (!Firefighters.Contains(sim) && !Victims.ContainsKey(simDescription))
					{
						if (flag)
						{
							Vector3 vector;
							// This is the fallback when there are more sims than spots. Example: 3
							// sims and only the entry point found. The sim at index 0 uses
							// positions[0] as is, while the sims at 1 and 2 start there and are
							// nudged, in a random direction, to a good location in the same room.
							if (i >= positions.Length)
							{
								vector = positions[0];
								Vector3 randomDirXZ = RandomUtil.GetRandomDirXZ();
								GlobalFunctions.FindGoodLocationInSameRoom(sim, ref vector, ref randomDirXZ);
							}
							else
							{
								vector = positions[i];
							}
							// The sim is reset, then the task yields once with Sleep(0) before the
							// move, so the move follows the reset.
							sim.SetObjectToReset();
							Simulator.Sleep(0U);
							sim.SetPosition(vector);
						}
						// A sim whose move took it off the lot is not recorded as a victim.
						if (sim.LotCurrent == Lot)
						{
							Victims.Add(simDescription, state);
							sim.AssignRole(this);
						}
					}
				}
			}
			// Panic.Init then pushes interactions for every recorded victim, including those
			// passed to the constructor.
			SetState(new Panic(this));
		}

		/// <summary>
		/// Gives the firefighter the emergency motive and adds rescue interactions for victims that
		/// still need help. It also extends the job timeout and lets fire spread, including window
		/// fires for LargeFires.
		/// </summary>
		private void FirefighterAddedToLot(Sim s)
		{
			s.Motives.CreateMotive(CommodityKind.BeInFirefighterEmergency);
			if (Victims != null)
			{
				foreach (KeyValuePair<SimDescription, VictimState> keyValuePair in Victims)
				{
					// TrappedInRoom, RunToGnome and TryingToBeCarriedOut victims qualify. Rubble
					// victims are freed when their pile is disposed, and convinced victims need no
					// rescue.
					if (keyValuePair.Value != VictimState.ConvincedToRun && keyValuePair.Value != VictimState.TrappedUnderRubble)
					{
						// CreatedSim may be null here; AddSituationInteraction ignores a null
						// victim.
						AddSituationInteraction(s, keyValuePair.Key.CreatedSim);
					}
				}
			}
			Occupation occupation = s.SimDescription.Occupation;
			if (occupation != null)
			{
				// Pushes back the occupation's current job timeout by the temporary increase while
				// this firefighter is on scene.
				occupation.CurrentJob.RestartTimer(ActiveCareer.ActiveCareer.kTemporaryTimeoutIncreaseForJob);
			}
			Lot.FireManager.AllowFireToSpread();
			if (Job.Id == JobId.LargeFires)
			{
				Lot.FireManager.AllowWindowFireToSpread();
			}
		}

		/// <summary>
		/// Adds the rescue on the victim for this firefighter, chosen by age: teens and older get
		/// ConvinceToRun, children get CarryOutChild, and all others get CarryOutSim. The type-name
		/// strings go along with each interaction.
		/// </summary>
		private void AddSituationInteraction(Sim firefighter, Sim victim)
		{
			if (victim != null)
			{
				if (victim.SimDescription.TeenOrAbove)
				{
					AddSituationSpecificInteraction(victim, firefighter, ConvinceToRun.Singleton, null, null, null, "Sims3.Gameplay.Situations.FirefighterEmergencySituation+ConvinceToRun+Definition");
					return;
				}
				if (victim.SimDescription.Child)
				{
					AddSituationSpecificInteraction(victim, firefighter, CarryOutChild.Singleton, null, null, null, "Sims3.Gameplay.Situations.FirefighterEmergencySituation+CarryOutChild+Definition");
					return;
				}
				// Sims that are neither teen-or-older nor child end up here. CarryOutSim carries
				// them with PickUpChild and then PlaceSimDown.
				AddSituationSpecificInteraction(victim, firefighter, CarryOutSim.Singleton, null, null, null, "Sims3.Gameplay.Situations.FirefighterEmergencySituation+CarryOutSim+Definition");
			}
		}

		/// <summary>
		/// On arrival, a selectable active firefighter who is not visibly pregnant joins
		/// Firefighters. Any other arriving sim not yet listed becomes a ConvincedToRun victim. On
		/// departure, a firefighter loses the motive and its rescue interactions, while any other
		/// sim loses its victim entry and role.
		/// </summary>
		private void OnSimLotChanged(Sim s, Lot oldLot, Lot newLot)
		{
			if (newLot == Lot)
			{
				if (!Firefighters.Contains(s))
				{
					if (s.IsSelectable && s.IsActiveFirefighter && !s.SimDescription.IsVisuallyPregnant)
					{
						Firefighters.Add(s);
						FirefighterAddedToLot(s);
						return;
					}
					if (Victims == null)
					{
						Victims = new Dictionary<SimDescription, VictimState>();
					}
					VictimState state;
					// A sim already in Victims keeps its state and role when it comes back.
					if (!Victims.TryGetValue(s.SimDescription, out state))
					{
						Victims.Add(s.SimDescription, VictimState.ConvincedToRun);
						s.AssignRole(this);
						// Child stays null until PlaceSimTaskFunction sets Panic. Sims arriving
						// before then are still recorded and get their interactions when
						// Panic.Init walks Victims.
						if (Child != null)
						{
							Child.AddPerson(s);
						}
					}
				}
			}
			else if (oldLot == Lot)
			{
				if (Firefighters.Remove(s))
				{
					s.Motives.RemoveMotive(CommodityKind.BeInFirefighterEmergency);
					if (Victims != null)
					{
						foreach (SimDescription simDescription in Victims.Keys)
						{
							if (simDescription.CreatedSim != null)
							{
								simDescription.CreatedSim.RemoveSituationSpecificInteractions(s);
							}
						}
					}
					// When the last firefighter leaves, the timeout is restarted with
					// kJobTimeOutTime through the static ActiveFireFighter.sActiveJob rather than
					// this situation's Job.
					if (Firefighters.Count == 0)
					{
						ActiveFireFighter.sActiveJob.RestartTimer(ActiveFireFighter.kJobTimeOutTime);
					}
				}
				else if (Victims != null)
				{
					// Removing a sim that is not listed is harmless, because Dictionary.Remove
					// just returns false.
					Victims.Remove(s.SimDescription);
					s.RemoveRole(this);
				}
			}
		}

		public bool HasBeenConvincedToRun(SimDescription victimDesc)
		{
			VictimState x = VictimState.NotAVictim;
			// False when Victims is null or the sim is not listed; TryGetValue overwrites x's
			// starting value.
			return Victims != null && Victims.TryGetValue(victimDesc, out x) && x == VictimState.ConvincedToRun;
		}

		/// <summary>
		/// An exact match on the state; false for sims that are not listed or when Victims is null.
		/// </summary>
		public bool IsVictimState(Sim victim, VictimState state)
		{
			if (Victims != null)
			{
				VictimState x;
				SimDescription simDescription = victim.SimDescription;
				if (Victims.TryGetValue(simDescription, out x))
				{
					return state == x;
				}
			}
			return false;
		}

		public static FirefighterEmergencySituation CreateFirefighterEmergencySituation(Lot lot, List<Sim> victims, List<Sim> rubbleVictims, FireFightingJob job)
		{
			return new FirefighterEmergencySituation(lot, victims, rubbleVictims, job);
		}

		/// <summary>
		/// Looks only at the situations this sim's autonomy component holds, returning the first
		/// that lists it as a victim. Firefighters are never in Victims, so they get null, and so
		/// does a sim with no Autonomy.
		/// </summary>
		public static FirefighterEmergencySituation FindFirefighterEmergencySituationInvolvingSim(Sim victim)
		{
			SimDescription simDescription = victim.SimDescription;
			if (victim.Autonomy != null)
			{
				foreach (Situation situation in victim.Autonomy.SituationComponent.Situations)
				{
					FirefighterEmergencySituation firefighterEmergencySituation = situation as FirefighterEmergencySituation;
					if (firefighterEmergencySituation != null && firefighterEmergencySituation.Victims != null && firefighterEmergencySituation.Victims.ContainsKey(simDescription))
					{
						return firefighterEmergencySituation;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Scans every live FirefighterEmergencySituation and returns the sim under the pile, or
		/// null when no situation owns it.
		/// </summary>
		public static Sim FindSimTrappedUnderRubble(GameObject rubblePile)
		{
			List<FirefighterEmergencySituation> situations = GetSituations<FirefighterEmergencySituation>();
			foreach (FirefighterEmergencySituation firefighterEmergencySituation in situations)
			{
				if (firefighterEmergencySituation.RubblePiles != null)
				{
					Sim result = null;
					if (firefighterEmergencySituation.RubblePiles.TryGetValue(rubblePile, out result))
					{
						return result;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Acts only when the sim is a victim of some situation, overwriting the entry or adding
		/// one; for any other sim it does nothing.
		/// </summary>
		public static void SetVictimHasBeenConvincedToRun(Sim victim)
		{
			FirefighterEmergencySituation firefighterEmergencySituation = FindFirefighterEmergencySituationInvolvingSim(victim);
			if (firefighterEmergencySituation != null && firefighterEmergencySituation.Victims != null)
			{
				VictimState value;
				SimDescription simDescription = victim.SimDescription;
				if (firefighterEmergencySituation.Victims.TryGetValue(simDescription, out value))
				{
					firefighterEmergencySituation.Victims[simDescription] = VictimState.ConvincedToRun;
					return;
				}
				firefighterEmergencySituation.Victims.Add(simDescription, VictimState.ConvincedToRun);
			}
		}

		public static bool IsSimTrappedUnderRubble(Sim victim)
		{
			FirefighterEmergencySituation firefighterEmergencySituation = FindFirefighterEmergencySituationInvolvingSim(victim);
			if (firefighterEmergencySituation != null && firefighterEmergencySituation.Victims != null)
			{
				VictimState x;
				SimDescription simDescription = victim.SimDescription;
				if (firefighterEmergencySituation.Victims.TryGetValue(simDescription, out x))
				{
					return x == VictimState.TrappedUnderRubble;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true only after passing the death to the owning situation's Job through SimDied;
		/// it returns false when the sim is in no situation or the situation has no job.
		/// </summary>
		public static bool DelayReaper(Sim s)
		{
			FirefighterEmergencySituation firefighterEmergencySituation = FindFirefighterEmergencySituationInvolvingSim(s);
			if (firefighterEmergencySituation != null && firefighterEmergencySituation.Job != null)
			{
				firefighterEmergencySituation.Job.SimDied(s);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Changes the state only for sims already listed; an unlisted sim is not added.
		/// </summary>
		public static void SetVictimState(Sim s, VictimState state)
		{
			FirefighterEmergencySituation firefighterEmergencySituation = FindFirefighterEmergencySituationInvolvingSim(s);
			if (firefighterEmergencySituation != null && firefighterEmergencySituation.Victims != null)
			{
				SimDescription simDescription = s.SimDescription;
				if (firefighterEmergencySituation.Victims.ContainsKey(simDescription))
				{
					firefighterEmergencySituation.Victims[simDescription] = state;
				}
			}
		}

		/// <summary>
		/// The child state that is active after placement. It pushes one interaction per victim,
		/// and the completion callbacks keep each victim occupied: panic, rubble-trapped, or once
		/// ConvincedToRun, fire-watching or running.
		/// </summary>
		private class Panic : ChildSituation<FirefighterEmergencySituation>
		{
			private Panic()
			{
			}

			public Panic(FirefighterEmergencySituation parent) : base(parent)
			{
			}

			/// <summary>
			/// Service sims and sims younger than child are skipped. While a fire burns, a victim
			/// watches the fire instead of panicking in three cases: the fire type is Limitied, the
			/// job is Earthquake or EarthquakeSubJob, or under LargeFires the victim is outside and
			/// ConvincedToRun.
			/// </summary>
			public override void AddPerson(Sim s)
			{
				if (s.Service != null)
				{
					return;
				}
				JobId id = Parent.Job.Id;
				if (s.SimDescription.ChildOrAbove)
				{
					// NoFire means no fire is burning, so flag is true while any fire is burning.
					bool flag = !Lot.FireManager.NoFire;
					if (flag)
					{
						FireSource fireSource = Lot.FireManager.FireSource;
						if (fireSource != null && 
							((id == JobId.LargeFires && s.IsOutside && Parent.IsVictimState(s, VictimState.ConvincedToRun)) 
							|| (fireSource.EmergencyFireType == FireManager.FireSituationTypes.Limitied || id == JobId.Earthquake || id == JobId.EarthquakeSubJob)))
						{
							// Only this watch-fire branch clears the queue first; the panic push
							// below does not.
							s.InteractionQueue.CancelAllInteractions();
							ForceSituationSpecificInteraction(fireSource, s, FireSource.WatchFire.Singleton, null, new Callback(InteractionDone), new Callback(InteractionDone));
							return;
						}
					}
					// Both callbacks are InteractionDone, so panic is pushed again whether it ends
					// or fails.
					ForceSituationSpecificInteraction(s, s, PanicInteraction.Singleton, null, new Callback(InteractionDone), new Callback(InteractionDone));
				}
			}

			/// <summary>
			/// Spawns a rubble pile at the sim's position, level and facing, then forces
			/// RubbleTrapped, whose callbacks repeat it. Once the pile is disposed,
			/// OnRubbleDisposed marks the sim ConvincedToRun and ends the loop.
			/// </summary>
			private void AddRubbleTrappedPerson(Sim s)
			{
				if (s.Service != null)
				{
					return;
				}

				GameObject gameObject = GlobalFunctions.CreateObject("fireRubblePile", ProductVersion.EP2, s.Position, s.Level, s.ForwardVector, null, null) as GameObject;
				gameObject.ObjectDisposed += OnRubbleDisposed;
				if (Parent.RubblePiles == null)
				{
					Parent.RubblePiles = new Dictionary<GameObject, Sim>();
				}
				Parent.RubblePiles.Add(gameObject, s);
				s.InteractionQueue.CancelAllInteractions();
				ForceSituationSpecificInteraction(s, s, RubbleTrapped.Singleton, null, InteractionRubbleTrappedDone, InteractionRubbleTrappedDone);
			}

			/// <summary>
			/// Called from OnReset. A rubble victim gets a new pile and RubbleTrapped, any other
			/// listed victim goes through AddPerson, and an unlisted sim gets nothing.
			/// </summary>
			public void AddSimInteractionOnReset(Sim s)
			{
				VictimState victimState;
				if (Parent.Victims != null && Parent.Victims.TryGetValue(s.SimDescription, out victimState))
				{
					if (victimState == VictimState.TrappedUnderRubble)
					{
						AddRubbleTrappedPerson(s);
						return;
					}
					AddPerson(s);
				}
			}

			/// <summary>
			/// Runs when the situation switches to Panic. Victims whose CreatedSim is null are
			/// skipped.
			/// </summary>
			public override void Init(FirefighterEmergencySituation parent)
			{
				Dictionary<SimDescription, VictimState> victims = parent.Victims;
				if (victims != null)
				{
					foreach (KeyValuePair<SimDescription, VictimState> pair in victims)
					{
						Sim sim = pair.Key.CreatedSim;
						if (sim != null)
						{
							if (pair.Value == VictimState.TrappedUnderRubble)
							{
								AddRubbleTrappedPerson(sim);
							}
							else
							{
                                AddPerson(sim);
							}
						}
					}
				}
			}

			/// <summary>
			/// The callback for panic and fire-watching. It returns early outside a yielding
			/// context, while the reaper's KillSim is queued, or once Victims is gone. Convinced
			/// victims move on to PushConvincedToRunInteractions. Others restart panic: forced on a
			/// cleared queue, except while being carried out, when panic is only queued so the
			/// carry is not cancelled.
			/// </summary>
			private void InteractionDone(Sim s, float x)
			{
				if (!Simulator.CheckYieldingContext(false))
				{
					return;
				}
				if (s.InteractionQueue.HasInteractionOfType(Urnstone.KillSim.Singleton))
				{
					return;
				}
				if (Parent.Victims == null)
				{
					return;
				}
				if (Parent.HasBeenConvincedToRun(s.SimDescription))
				{
					PushConvincedToRunInteractions(s);
					return;
				}
				if (!s.HasBeenDestroyed && s.SimDescription.ChildOrAbove)
				{
					if (!Parent.IsVictimState(s, VictimState.TryingToBeCarriedOut))
					{
						s.InteractionQueue.CancelAllInteractions();
						ForceSituationSpecificInteraction(s, s, PanicInteraction.Singleton, null, InteractionDone, InteractionDone);
						return;
					}
					InteractionInstance interaction = CreateSituationSpecificInteraction(s, s, PanicInteraction.Singleton, s.ForcePushPriority(), null, InteractionDone, InteractionDone);
					s.InteractionQueue.AddAfterCheckingForDuplicates(interaction);
				}
			}

			/// <summary>
			/// Repeats RubbleTrapped while the victim is not convinced. After OnRubbleDisposed
			/// marks the victim convinced, it switches to the convinced interactions.
			/// </summary>
			private void InteractionRubbleTrappedDone(Sim s, float x)
			{
				if (!Simulator.CheckYieldingContext(false))
				{
					return;
				}
				if (Parent.HasBeenConvincedToRun(s.SimDescription))
				{
					PushConvincedToRunInteractions(s);
					return;
				}
				if (!s.HasBeenDestroyed)
				{
					ForceSituationSpecificInteraction(s, s, RubbleTrapped.Singleton, null, InteractionRubbleTrappedDone, InteractionRubbleTrappedDone);
				}
			}

			/// <summary>
			/// The failure callback for the watch-fire pushed by PushConvincedToRunInteractions. A
			/// victim still inside drops back to TrappedInRoom, so HasBeenConvincedToRun turns
			/// false and rescue tests pass again; InteractionDone then restarts panic. A victim
			/// outside is left alone.
			/// </summary>
			private void InteractionFail(Sim s, float x)
			{
				if (!Simulator.CheckYieldingContext(false))
				{
					return;
				}
				if (!s.IsOutside && Parent.Victims != null && Parent.Victims.ContainsKey(s.SimDescription))
				{
					Parent.Victims[s.SimDescription] = VictimState.TrappedInRoom;
					InteractionDone(s, x);
				}
			}

			/// <summary>
			/// Marks the trapped sim ConvincedToRun and adds UserCanceled, which ends its
			/// RubbleTrapped loop. Its callback then takes the convinced path. The pile's entry is
			/// removed even when it maps to no sim.
			/// </summary>
			protected void OnRubbleDisposed(GameObject objDisposed)
			{
				Sim sim = null;
				if (Parent.RubblePiles.TryGetValue(objDisposed, out sim))
				{
					SetVictimHasBeenConvincedToRun(sim);
					sim.AddExitReason(ExitReason.UserCanceled);
				}
				Parent.RubblePiles.Remove(objDisposed);
			}

			/// <summary>
			/// While a fire burns, the queue is cleared, a non-selectable sim's motives are maxed
			/// and the sim watches the fire, with InteractionFail on failure. With no fire it
			/// panics instead, and jobs with a Fires or IsolatedFires task set RunOutside, so the
			/// panic starts with a run to a random lot position.
			/// </summary>
			private void PushConvincedToRunInteractions(Sim s)
			{
				FireSource fireSource = Lot.FireManager.FireSource;
				if (fireSource != null && !Lot.FireManager.NoFire)
				{
					s.InteractionQueue.CancelAllInteractions();
					RubbleTrapped.MaximizeMotives(s);
					ForceSituationSpecificInteraction(fireSource, s, FireSource.WatchFire.Singleton, null, InteractionDone, InteractionFail);
					return;
				}
				PanicInteraction panicInteraction = ForceSituationSpecificInteraction(s, s, PanicInteraction.Singleton, null, InteractionDone, InteractionDone) as PanicInteraction;
				if (Parent != null && Parent.Job != null)
				{
					List<TaskId> tasks = Parent.Job.Tasks;
					if (tasks != null)
					{
						if (tasks.Contains(TaskId.Fires) || tasks.Contains(TaskId.IsolatedFires))
						{
							panicInteraction.RunOutside = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// How a victim reacts. It maxes a non-selectable sim's motives, sends RunToGnome victims
		/// running to a random gnome, moves convinced victims to a spot where they may idle, faces
		/// the emergency, and loops the panic animation until the sim is no longer a victim.
		/// </summary>
		private sealed class PanicInteraction : Interaction<Sim, Sim>
		{
			[Tunable]
			[TunableComment("Range:  float  Description:  Range sim should route near gnome")]
			private static float kRouteRadiusToPanicFromGnome = 4f;

			public static readonly InteractionDefinition Singleton = new Definition();

			public bool RunOutside;

			protected override bool Run()
			{
				bool flag = true;
				RubbleTrapped.MaximizeMotives(Actor);
				FirefighterEmergencySituation firefighterEmergencySituation = FindFirefighterEmergencySituationInvolvingSim(Actor);
				if (firefighterEmergencySituation != null)
				{
					// RunToGnome is switched to ConvincedToRun here, so the ConvincedToRun block
					// just below also runs in the same pass.
					if (firefighterEmergencySituation.IsVictimState(Actor, VictimState.RunToGnome))
					{
						IMagicGnome[] objects = firefighterEmergencySituation.Lot.GetObjects<IMagicGnome>();
						if (objects != null && objects.Length > 0)
						{
							IMagicGnome randomObjectFromList = RandomUtil.GetRandomObjectFromList(objects);
							RequestWalkStyle(Sim.WalkStyle.Run);
							Actor.RouteToObjectRadius(randomObjectFromList, kRouteRadiusToPanicFromGnome);
							ClearRequestedWalkStyles();
						}
						SetVictimHasBeenConvincedToRun(Actor);
					}
					if (firefighterEmergencySituation.IsVictimState(Actor, VictimState.ConvincedToRun))
					{
						if (RunOutside)
						{
							Vector3 position = Actor.LotCurrent.GetRandomPosition(false, true);
							RequestWalkStyle(Sim.WalkStyle.Run);
							flag = Actor.RouteToPointRadialRange(position, 2f, 3f);
							ClearRequestedWalkStyles();
						}
						ulong[] objectIdsToIgnore = new ulong[]
						{
							Actor.ObjectId.mValue
						};
						// The sim ignores itself when judging its spot. Any result other than
						// OkToIdleHere or TooManyIdlers makes it wander 1 to 2 units away.
						RouteIsOkToIdleFlags routeIsOkToIdleFlags = Route.IsOkToIdleAtCurrentLocation(Actor.ObjectId, objectIdsToIgnore, Sim.kPortalIntersectRadius, Actor.SimDescription.AgeGenderSpecies);
						if (routeIsOkToIdleFlags != RouteIsOkToIdleFlags.OkToIdleHere && routeIsOkToIdleFlags != RouteIsOkToIdleFlags.TooManyIdlers)
						{
							Actor.Wander(1f, 2f, false, RouteDistancePreference.PreferNearestToRoutingActor, false);
						}
					}
					
					DoFaceEmergency(firefighterEmergencySituation);
				}
				EnterStateMachine("ReactToFire", "Enter", "x");
				AnimateSim("Panic");
				// The loop ends when LoopDel adds Finished or another exit reason arrives, such as
				// UserCanceled from a rescue. Run returns the loop's result.
				flag = DoLoop(ExitReason.Default, LoopDel, null);
				AnimateSim("Exit");
				return flag;
			}

			/// <summary>
			/// Checked on every loop pass. Once no situation lists the sim, for example after
			/// CleanUp or after it leaves the lot, the loop finishes.
			/// </summary>
			private void LoopDel(StateMachineClient smc, LoopData ld)
			{
				FirefighterEmergencySituation firefighterEmergencySituation = FindFirefighterEmergencySituationInvolvingSim(Actor);
				if (firefighterEmergencySituation == null)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			/// <summary>
			/// Faces the rabbit hole for the rescue jobs, the nearest gnome for GnomeInvasion, and
			/// otherwise the nearest fire. It falls back to the lot centre when nothing is found,
			/// and does not turn at all if the position is Vector3.Invalid.
			/// </summary>
			private void DoFaceEmergency(FirefighterEmergencySituation fes)
			{
				Job job = fes.Job;
				if (job != null && fes.Lot != null)
				{
					Vector3 position = fes.Lot.GetCenterPosition();
					switch (job.Id)
					{
					case JobId.GenericRabbitholeRescue:
					case JobId.EpicScienceRescue:
					case JobId.EpicHospitalRescue:
					case JobId.EpicCriminalRescue:
						position = job.RabbitHole.Position;
						break;
					default:
						if (job.Id == JobId.GnomeInvasion)
						{
							List<IMagicGnome> objects = new List<IMagicGnome>(fes.Lot.GetObjects<IMagicGnome>());
							IGameObject closestObject = GlobalFunctions.GetClosestObject<IMagicGnome>(objects, Actor);
							if (closestObject != null)
							{
								position = closestObject.Position;
							}
						}
						else
						{
							List<Fire> objects2 = new List<Fire>(fes.Lot.GetObjects<Fire>());
							IGameObject closestObject2 = GlobalFunctions.GetClosestObject<Fire>(objects2, Actor);
							if (closestObject2 != null)
							{
								position = closestObject2.Position;
							}
						}
						break;
					}
					if (position != Vector3.Invalid)
					{
						Actor.RouteTurnToFace(position);
					}
				}
			}

			/// <summary>
			/// The test always passes and no special age tests apply, so the situation can force
			/// this on any victim AddPerson reaches.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, Sim, PanicInteraction>, IUsableDuringFire, IOverridesAgeTests
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public SpecialCaseAgeTests GetSpecialCaseAgeTests()
				{
					return SpecialCaseAgeTests.None;
				}
			}
		}

		/// <summary>
		/// The rescue for teen-or-older victims. It runs to within kRadiusRoute of the target and
		/// plays the convince animation. It then marks the target convinced, ends its current loop,
		/// credits the TrappedSims task and sends kFirefighterSaveSims.
		/// </summary>
		private sealed class ConvinceToRun : Interaction<Sim, Sim>
		{
			[Tunable]
			[TunableComment("Range:  float  Description:  Radius sim needs to route to convince a sim to run")]
			private static float kRadiusRoute = 2f;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				RequestWalkStyle(Sim.WalkStyle.Run);
				// A failed route is tolerated only when actor and target share both lot and room.
				// Example: the route fails but both stand in one room, so the firefighter goes on;
				// the route fails and the rooms differ, so Run returns false.
				if (!Actor.RouteToObjectRadius(Target, kRadiusRoute) && (Actor.LotCurrent != Target.LotCurrent || Actor.RoomId != Target.RoomId))
				{
					UnrequestWalkStyle(Sim.WalkStyle.Run);
					return false;
				}
				UnrequestWalkStyle(Sim.WalkStyle.Run);
				Actor.RouteTurnToFace(Target.Position);
				Actor.PlaySoloAnimation("a_firefighter_convinceToRun_x", true, ProductVersion.EP2);
				FirefighterEmergencySituation firefighterEmergencySituation = FirefighterEmergencySituation.FindFirefighterEmergencySituationInvolvingSim(Target);
				// Checked again after the animation, so a target already convinced by someone else
				// earns no second credit.
				if (firefighterEmergencySituation == null || firefighterEmergencySituation.HasBeenConvincedToRun(Target.SimDescription))
				{
					return false;
				}
				SetVictimHasBeenConvincedToRun(Target);
				// Ends the victim's current panic or rubble loop; its callback then sees
				// ConvincedToRun and pushes the convinced interactions.
				Target.AddExitReason(ExitReason.UserCanceled);
				Occupation.SimCompletedTask(Actor, TaskId.TrappedSims, null);
				EventTracker.SendEvent(EventTypeId.kFirefighterSaveSims, Actor, Target);
				return true;
			}

			public ConvinceToRun()
			{
			}

			private sealed class Definition : InteractionDefinition<Sim, Sim, ConvinceToRun>, IUsableDuringFire
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only while the target is an unconvinced victim that is neither dying
					// nor dead and stands on the actor's lot.
					FirefighterEmergencySituation firefighterEmergencySituation = FirefighterEmergencySituation.FindFirefighterEmergencySituationInvolvingSim(target);
					if (firefighterEmergencySituation == null || firefighterEmergencySituation.HasBeenConvincedToRun(target.SimDescription))
					{
						return false;
					}
					if (target.IsDying() || target.SimDescription.IsDead)
					{
						return false;
					}
					return a.LotCurrent == target.LotCurrent;
				}
			}
		}

		/// <summary>
		/// Runs at Fire priority with the lowest sub-priority. Each continuation is inserted right
		/// after the running interaction, so PickUpChild, pushed second, runs before PlaceSimDown.
		/// </summary>
		private sealed class CarryOutSim : Interaction<Sim, Sim>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				SetPriority(new InteractionPriority(InteractionPriorityLevel.Fire, float.MinValue));
				Actor.InteractionQueue.PushAsContinuation(PlaceSimDown.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, false), false);
				InteractionInstance interaction = PickUpChild.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
				Actor.InteractionQueue.PushAsContinuation(interaction, false);
				return true;
			}

			private sealed class Definition : InteractionDefinition<Sim, Sim, CarryOutSim>, IUsableDuringFire, IOverridesAgeTests
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					FirefighterEmergencySituation firefighterEmergencySituation = FirefighterEmergencySituation.FindFirefighterEmergencySituationInvolvingSim(target);
					// The same gate as ConvinceToRun but without the dying or dead check.
					return firefighterEmergencySituation != null && !firefighterEmergencySituation.HasBeenConvincedToRun(target.SimDescription) && a.LotCurrent == target.LotCurrent;
				}

				public SpecialCaseAgeTests GetSpecialCaseAgeTests()
				{
					return SpecialCaseAgeTests.None;
				}
			}
		}

		/// <summary>
		/// Finds a good spot near the lot's mailbox and queues PutDownChild to set the carried sim
		/// down there. The rescue is credited by InteractionDone once that put-down ends. If no
		/// spot is found, nothing is queued and no credit is given, though Run still returns true.
		/// </summary>
		private sealed class PlaceSimDown : Interaction<Sim, Sim>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Lot lotCurrent = Actor.LotCurrent;
				Mailbox mailbox = lotCurrent.FindMailbox();
				Vector3 position = mailbox.Position;
				Vector3 forwardVector = mailbox.ForwardVector;
				bool foundPosition = GlobalFunctions.FindGoodLocationNearby(mailbox, ref position, ref forwardVector);
				if (foundPosition)
                {
					SetPriority(new InteractionPriority(InteractionPriorityLevel.Fire, float.MinValue));
					PutDownChild putDownChild = PutDownChild.Singleton.CreateInstanceWithCallbacks(Actor.CarryingChildPosture.Container, Actor, GetPriority(), false, true, null, InteractionDone, null) as PutDownChild;
					putDownChild.PutDownType = ChildUtils.Where.SpecificSpot;
					putDownChild.PutDownTargetLocation = position;
					Actor.InteractionQueue.Add(putDownChild);
				}
				return true;
			}

			/// <summary>
			/// Target is the carried victim and Actor the firefighter, matching how CarryOutSim
			/// created this interaction.
			/// </summary>
			private void InteractionDone(Sim s, float x)
			{
				SetVictimHasBeenConvincedToRun(Target);
				Occupation.SimCompletedTask(Actor, TaskId.TrappedSims, null);
				EventTracker.SendEvent(EventTypeId.kFirefighterSaveSims, Actor, Target);
			}

			private sealed class Definition : InteractionDefinition<Sim, Sim, PlaceSimDown>, IUsableDuringFire
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Carries a child victim to the mailbox, using a two-person social jig to line up pick-up
		/// and put-down.
		/// </summary>
		public class CarryOutChild : SocialInteraction
		{
			public static readonly DebugDefinition DebugSingleton = new DebugDefinition();

			public static readonly Definition Singleton = new Definition();

			public static readonly Slot ToddlerCarrySlot = Sim.ContainmentSlots.RightCarry;
			
			public CarryOutChild()
			{
			}

			/// <summary>
			/// Marks the child TryingToBeCarriedOut so its panic callback queues instead of
			/// forcing, and drops back to TrappedInRoom if the child will not join. It then picks
			/// the child up, carries it to a jig placed near the mailbox, sets it at the jig's SimB
			/// slot and credits the rescue.
			/// </summary>
			protected override bool Run()
			{
				if (!SafeToSync())
				{
					return false;
				}
				SetPriority(new InteractionPriority(InteractionPriorityLevel.Fire, float.MinValue));
				RequestWalkStyle(Sim.WalkStyle.FastJog);
				SocialJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;
				string name = ChildUtils.Localize(Target.SimDescription.IsFemale, "BePickedUp", new object[0]);
				FirefighterEmergencySituation.SetVictimState(Target, FirefighterEmergencySituation.VictimState.TryingToBeCarriedOut);
				bool isActor = BeginSocialInteraction(new SocialInteractionB.NoAgeCheckDefinition(name, false), true, false);
				if (!isActor)
				{
					FirefighterEmergencySituation.SetVictimState(Target, FirefighterEmergencySituation.VictimState.TrappedInRoom);
					return false;
				}
				CancellableByPlayer = false;
				BeginCommodityUpdates();
				EnterStateMachine("CarryChildOut", "Enter", "x", "y");
				mCurrentStateMachine.SetActor("socialTemplate", SocialJig);
				AnimateJoinSims("PickUp");
				mCurrentStateMachine.RemoveActor("socialTemplate");
				mCurrentStateMachine.RequestState(false, "y", "IdleY");
				mCurrentStateMachine.RequestState(true, "x", "IdleX");
				// The child rides in ToddlerCarrySlot. Its dynamic footprint is turned off while
				// carried and restored after the put-down.
				Slots.AttachToSlot(Target.ObjectId, Actor.ObjectId, (uint)ToddlerCarrySlot, true, false);
				Target.Posture = new BeingCarriedPosture(Actor, Target, mCurrentStateMachine);
				Target.SimRoutingComponent.DisableDynamicFootprint();
				Mailbox mailbox = Actor.LotCurrent.FindMailbox();
				RequestWalkStyle(Sim.WalkStyle.FireFighterWalk);
				Vector3 position = mailbox.Position;
				Vector3 forwardVector = mailbox.ForwardVector;
				bool foundPosition = GlobalFunctions.FindGoodLocationNearby(SocialJig, ref position, ref forwardVector, true);
				if (foundPosition)
				{
					SocialJig.SetPosition(position);
					SocialJig.SetForward(forwardVector);
					SocialJig.SetOpacity(0f, 0f);
					SocialJig.AddToWorld();
					// Within 0.1 units of the spot, the firefighter only turns toward the SimB
					// slot; farther away it routes to the jig's A slot. Neither route plays the
					// route-fail reaction.
					if ((Actor.Position - position).Length() < 0.1f)
					{
						Route route = Actor.RoutingComponent.CreateRouteTurnToFace(SocialJig.GetSlotPosition(SocialJigTwoPerson.RoutingSlots.SimB));
						route.AddObjectToIgnoreForRoute(SocialJig.ObjectId);
						route.DoRouteFail = false;
						Actor.DoRoute(route);
					}
					else
					{
						Route route2 = SocialJig.RouteToJigA(Actor);
						route2.DoRouteFail = false;
						Actor.DoRoute(route2);
					}
				}
				ClearRequestedWalkStyles(Actor);
				Slots.DetachFromSlot(Target.ObjectId);
				Target.SetPosition(SocialJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
				Target.SetForward(SocialJig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
				AnimateJoinSims("PutDown");
				AnimateSim("Exit");
				Target.Posture = Target.Standing;
				Target.SimRoutingComponent.EnableDynamicFootprint();
				Target.SimRoutingComponent.ForceUpdateDynamicFootprint();
				FinishLinkedInteraction();
				EndCommodityUpdates(true);
				WaitForSyncComplete();
				// Credit is given after the sync completes, whether or not a mailbox spot was
				// found.
				FirefighterEmergencySituation.SetVictimHasBeenConvincedToRun(Target);
				Occupation.SimCompletedTask(Actor, TaskId.TrappedSims, null);
				EventTracker.SendEvent(EventTypeId.kFirefighterSaveSims, Actor, Target);
				return true;
			}

			[DoesntRequireTuning]
			public class DebugDefinition : SocialInteractionDefinition<CarryOutChild>
			{
				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return Localization.LocalizeString("Gameplay/Actors/Sim/CarryOutChild:InteractionName", new object[0]);
				}

				protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return actor.SimDescription.TeenOrAbove && target.SimDescription.Child;
				}
			}

			/// <summary>
			/// Offered only to active firefighters, for child targets that are unconvinced victims.
			/// </summary>
			public class Definition : InteractionDefinition<Sim, Sim, CarryOutChild>, IUsableDuringFire, IOverridesAgeTests
			{
				private const int kAutonomyBlacklistPriorityLevel = 12;

				protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.IsActiveFirefighter)
					{
						return false;
					}

					FirefighterEmergencySituation situation = FindFirefighterEmergencySituationInvolvingSim(target);

					return situation != null && !situation.HasBeenConvincedToRun(target.SimDescription) && target.SimDescription.Child;
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Sim sim;
					// An autonomous push below priority level 12 fails while the actor is already
					// carrying a child. Example: level 11, autonomous, while carrying gives
					// GenericFail; user-directed or higher-priority pushes skip this check.
					if (parameters.Autonomous && (int)parameters.Priority.Level < kAutonomyBlacklistPriorityLevel)
					{
						sim = (parameters.Actor as Sim);
						if (sim != null && sim.CarryingChildPosture != null)
						{
							return InteractionTestResult.GenericFail;
						}
					}
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (!InteractionDefinitionUtilities.IsPass(interactionTestResult))
					{
						return interactionTestResult;
					}
					return InteractionTestResult.Pass;
				}

				public SpecialCaseAgeTests GetSpecialCaseAgeTests()
				{
					// Refused when the child is already held by another sim.
					return SpecialCaseAgeTests.DisallowIfHeldByOtherSim;
				}
			}
		}

		/// <summary>
		/// A victim's loop under a rubble pile. Autonomy is turned off while it runs, and
		/// socializing with the sim is blocked, showing the CantSocialize tooltip.
		/// </summary>
		public class RubbleTrapped : Interaction<Sim, Sim>, IPreventSocialization
		{
			private const string sLocalizationKey = "Gameplay/Situations/FirefighterEmergencySituation/RubbleTrapped";

			public static readonly InteractionDefinition Singleton = new Definition();

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Situations/FirefighterEmergencySituation/RubbleTrapped:" + name, parameters);
			}

			public bool SocializationAllowed(Sim simA, Sim simB)
			{
				return false;
			}

			public string GreyedOutTooltipText(Sim simA, Sim simB)
			{
				return LocalizeString("CantSocialize", new object[0]);
			}

			public override bool Test()
			{
				return true;
			}

			protected override bool Run()
			{
				// Raised before any early return, and Cleanup makes the matching decrement.
				Actor.Autonomy.IncrementAutonomyDisabled();
				MaximizeMotives(Actor);
				FirefighterEmergencySituation firefighterEmergencySituation = FindFirefighterEmergencySituationInvolvingSim(Actor);
				if (firefighterEmergencySituation == null)
				{
					return false;
				}
				// Snaps the sim onto its pile's position and facing; if several piles map to this
				// sim, the last one visited wins.
				foreach (KeyValuePair<GameObject, Sim> keyValuePair in firefighterEmergencySituation.RubblePiles)
				{
					if (keyValuePair.Value == Actor)
					{
						GameObject key = keyValuePair.Key;
						Actor.SetPosition(key.Position);
						Actor.SetForward(key.ForwardVector);
					}
				}
				FirefighterSituation.PutFireOnSimOut(Actor);
				base.StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("rubbleTrapped", "Enter", "x");
				AnimateSim("TrappedLoop");
				// Loops until an exit reason arrives, such as UserCanceled from OnRubbleDisposed.
				DoLoop(ExitReason.Default);
				AnimateSim("Exit");
				EndCommodityUpdates(false);
				base.StandardExit();
				return true;
			}

			public override void Cleanup()
			{
				Actor.Autonomy.DecrementAutonomyDisabled();
				base.Cleanup();
			}

			/// <summary>
			/// Applies only to non-selectable sims; player sims keep their real motives.
			/// </summary>
			public static void MaximizeMotives(Sim s)
			{
				if (!s.IsSelectable)
				{
					Motives motives = s.Motives;
					motives.ForceSetMax(CommodityKind.Bladder);
					motives.ForceSetMax(CommodityKind.Hunger);
					motives.ForceSetMax(CommodityKind.Energy);
					motives.ForceSetMax(CommodityKind.Hygiene);
					motives.ForceSetMax(CommodityKind.Fun);
				}
			}

			private sealed class Definition : InteractionDefinition<Sim, Sim, RubbleTrapped>, IUsableDuringFire
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		public enum VictimState
		{
			/// <summary>
			/// NotAVictim serves only as a starting value; it is never stored in Victims.
			/// </summary>
			NotAVictim = 0,
			ConvincedToRun = 1,
			TrappedInRoom = 2,
			TrappedUnderRubble = 3,
			RunToGnome = 4,
			TryingToBeCarriedOut = 5
		}
	}
}
