/*
 * Tracks one sim sneaking onto a lot as a root situation. Create rejects a null lot, a sim on no
 * lot or at home, and an empty-lot request on an occupied lot. It reuses an existing sneak on the
 * same lot, or else builds the situation in ArrivedOnLot, which starts the sneak walk and greets
 * the sim. A repeating alarm, the sim's home-lot change and a moved-to-lot listener end it when an
 * empty lot gains a household or the sim is off the lot. The broadcaster variant also lets
 * onlookers react, and the tomb-room states switch the sneak walk off and on. CleanUp tears down
 * the role, broadcaster, listener and alarm.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Situations
{
	public class SneakOntoLotSituation : RootSituation
	{
		/// <summary>
		/// True while this situation holds no sneak walk request; every release or re-request flips
		/// it, so a request is released at most once.
		/// </summary>
		public bool mSneakingEnded;

		/// <summary>
		/// Tuning for the broadcaster, which is only created in the WithBroadcaster variant.
		/// </summary>
		[Tunable]
		[TunableComment("Broadcaster for after sim has broken into a house")]
		static ReactionBroadcasterParams kBrokeIntoHouseBroadcastParams = new ReactionBroadcasterParams();
		/// <summary>
		/// IsEmptyLot is only created on a lot with no household; WithBroadcaster is created
		/// regardless and also broadcasts.
		/// </summary>
		public enum SneakType
		{
			IsEmptyLot,
			WithBroadcaster,
		}

		/// <summary>
		/// Prefix for LocalizeString keys, joined to the entry name with a colon.
		/// </summary>
		const string sLocalizationKey = "Gameplay/Situations/SneakOntoLotSituation";

		EventListener mEventListener;
		ReactionBroadcaster mBrokeIntoHouseBroadcast;
		SneakType mCurrentSneakType;
		Sim mSneakingSim;
		public Sim SneakingSim
		{
			get
			{
				return mSneakingSim;
			}
		}

		/// <summary>
		/// Repeating alarm started in the constructor and removed in CleanUp.
		/// </summary>
		AlarmHandle mCheckForArrivingAndLeaving;

		private SneakOntoLotSituation()
		{ }

		private SneakOntoLotSituation(Sim sneakingSim, Lot lot, SneakType currentSneakType)
			: base(lot)
		{
			mCurrentSneakType = currentSneakType;
			lot.TimeOfLastVisit = SimClock.CurrentTime();

			// Both types start the same alarm, first after 5 minutes and then every 10; only
			// WithBroadcaster creates the broadcaster.
			switch (mCurrentSneakType)
			{
				case SneakType.IsEmptyLot:
					mCheckForArrivingAndLeaving = AlarmManager.AddAlarmRepeating(5, TimeUnit.Minutes, CheckForArrivingAndLeaving, 10, TimeUnit.Minutes, "Visit checking if hosts have arrived or left", AlarmType.AlwaysPersisted, mSneakingSim);
					break;
				case SneakType.WithBroadcaster:
					mCheckForArrivingAndLeaving = AlarmManager.AddAlarmRepeating(5, TimeUnit.Minutes, CheckForArrivingAndLeaving, 10, TimeUnit.Minutes, "Visit checking if hosts have arrived or left", AlarmType.AlwaysPersisted, mSneakingSim);
					BreakIntoHouseBroadcasterCreate(sneakingSim);
					break;
			}

			// dont need any branching since they both have this in common
			mSneakingSim = sneakingSim.AssignRole(this);
			// Filtered to the sneaking sim; stored so PostLoad can re-register it and CleanUp can
			// remove it.
			mEventListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, new ProcessEventDelegate(SneakingSimLeftLot), mSneakingSim);
		}

		#region Overrides

		protected override void OnParticipantDeleted(Sim participant)
		{
			OnParticipantRemoved(participant);
		}

		/// <summary>
		/// Other participants are ignored; for the sneaker, the walk is released if still held,
		/// then the situation exits.
		/// </summary>
		void OnParticipantRemoved(Sim participant)
		{
			if (participant == mSneakingSim)
			{
				if (!mSneakingEnded)
				{
					mSneakingSim.UnrequestWalkStyle(Sim.WalkStyle.Sneak);
					mSneakingEnded = true;
				}
				Exit();
			}
		}

		/// <summary>
		/// A home lot change may make the sim part of the lot's household, so the alarm's checks
		/// run at once.
		/// </summary>
		public override void OnParticipantHomeLotChanged(Sim sim)
		{
			CheckForArrivingAndLeaving();
		}

		public override void PostLoad()
		{
			base.PostLoad();

			EventTracker.AddListener(mEventListener);
		}

		#endregion

		#region Event Handling Function

		/// <summary>
		/// On an empty-lot sneak, any household now on the lot ends it, turning it first into a
		/// greeted visit when that household is not the sneaker's. Separately, the situation exits
		/// whenever the sim is no longer on the lot.
		/// </summary>
		void CheckForArrivingAndLeaving()
		{
			// (There are newly set owners or tenants and this is a sneak/empty lot situation) Or this sim is not in a lot, while this still exists, then exit.
			if (mCurrentSneakType == SneakType.IsEmptyLot && Lot.Household != null)
			{
				// if someone comes back during that, make a visit
				if (Lot.Household != mSneakingSim.Household)
				{
					VisitSituation.Create(mSneakingSim, Lot);
					VisitSituation.SetVisitToGreeted(mSneakingSim);
				}
				Exit();
			}

			if (mSneakingSim.LotCurrent != Lot)
			{
				Exit();
			}
		}

		// passed to a ReactionBroadcaster: called when a sim notices the broadcasting sim after it has broken into a house.
		private void BrokeIntoHouseReactionCallback(Sim s, ReactionBroadcaster rb)
		{
			// Only a sim broadcaster causes a reaction: the noticing sim gets PrivateEyeCaught
			// against the broadcasting sim as its next action. Only if that was queued is Exit
			// scheduled as a one-shot function on the noticing sim.
			Sim reactingReaper = rb.BroadcastingObject as Sim;
			if (reactingReaper != null)
			{
				InteractionInstance wo = PrivateEyeInteractions.PrivateEyeCaught.Singleton.CreateInstance(reactingReaper, s, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
				bool flag = s.InteractionQueue.AddNext(wo);

				if (flag == true)
				{
					s.StartOneShotFunction(new Function(Exit), GameObject.OneShotFunctionDisposeFlag.OnReset);
				}
			}
		}

		// method passed to the event system for when the sneaking sim moves to a lot
		private ListenerAction SneakingSimLeftLot(Event e)
		{
			if (!mSneakingEnded)
			{
				mSneakingSim.UnrequestWalkStyle(Sim.WalkStyle.Sneak);
				mSneakingEnded = true;
			}
			Exit();

			// Remove unregisters the listener after the first move, since the situation has
			// exited.
			return ListenerAction.Remove;
		}
		#endregion

		#region Static Functions
		public static SneakOntoLotSituation Create(Sim guest, Lot lot, SneakType currentSneakType)
		{
			if (lot == null)
			{
				return null;
			}

			//If guest is somewhere (like a cultivate lot) where we can't do this, back out.
			if (guest.LotCurrent == null)
			{
				return null;
			}

			// guest sim is on its own home lot, return null to say nothing to play out
			if (guest.LotHome == lot)
			{
				return null;
			}

			// see if this sim is already sneaking into somewhere. if so, just return that situation instead
			SneakOntoLotSituation existingSneakSituation = FindSneakSituationInvolvingSim(guest);
			// A sneak on a different lot does not block a new one for this lot.
			if (existingSneakSituation != null && existingSneakSituation.Lot == lot)
			{
				return existingSneakSituation;
			}

			switch (currentSneakType)
			{
				case SneakType.IsEmptyLot:
					if (lot.Household == null)
					{
						SneakOntoLotSituation sneakSituation = new SneakOntoLotSituation(guest, lot, currentSneakType);
						sneakSituation.SetState(new ArrivedOnLot(sneakSituation));
						return sneakSituation;
					}
					break;
				case SneakType.WithBroadcaster:
					{
						SneakOntoLotSituation sneakSituation = new SneakOntoLotSituation(guest, lot, currentSneakType);
						sneakSituation.SetState(new ArrivedOnLot(sneakSituation));
						return sneakSituation;
					}
				default:
					return null;
			}
			return null;
		}

		#region Sneaking Sim Private Methods



		/// <summary>
		/// Returns the first situation on the sim that is a sneak with this sim as sneaker, or
		/// null.
		/// </summary>
		public static SneakOntoLotSituation FindSneakSituationInvolvingSim(Sim guest)
		{
			foreach (Situation situation in guest.Autonomy.SituationComponent.Situations)
			{
				SneakOntoLotSituation ssSituation = situation as SneakOntoLotSituation;

				if (ssSituation != null && ssSituation.SneakingSim == guest)
				{
					return ssSituation;
				}
			}
			return null;
		}

		/// <summary>
		/// Does nothing when the sim has no sneak situation; LeaveTombRoom behaves the same.
		/// </summary>
		public static void EnterTombRoom(Sim sneakingSim)
		{
			SneakOntoLotSituation eachLivingRoom = FindSneakSituationInvolvingSim(sneakingSim);

			if (eachLivingRoom != null)
			{
				eachLivingRoom.SetState(new InTombRoom(eachLivingRoom));
			}
		}

		public static void LeaveTombRoom(Sim sneakingSim)
		{
			SneakOntoLotSituation eachLivingRoom = FindSneakSituationInvolvingSim(sneakingSim);

			if (eachLivingRoom != null)
			{
				eachLivingRoom.SetState(new LeftTombRoom(eachLivingRoom));
			}
		}

		void BreakIntoHouseBroadcasterCreate(Sim sneakingSim)
		{
			// The broadcaster is attached to the sneaking sim, so the callback receives each sim
			// that notices it.
			mBrokeIntoHouseBroadcast = new ReactionBroadcaster(sneakingSim, kBrokeIntoHouseBroadcastParams, new ReactionBroadcaster.BroadcastCallback(BrokeIntoHouseReactionCallback));
		}

		void BreakIntoHouseBroadcasterDestroy()
		{
			if (mBrokeIntoHouseBroadcast != null)
			{
				mBrokeIntoHouseBroadcast.Dispose();
				mBrokeIntoHouseBroadcast = null;
			}
		}
		#endregion
		#endregion

		#region Cleanup

		/// <summary>
		/// The walk is released and the role removed before the greeting is decided.
		/// </summary>
		protected override void CleanUp()
		{
			bool hasArrivedInLotBefore = false;

			if (mSneakingSim != null)
			{
				if (!mSneakingEnded)
				{
					mSneakingSim.UnrequestWalkStyle(Sim.WalkStyle.Sneak);
					mSneakingEnded = true;
				}
				mSneakingSim.RemoveRole(this);
			}

			// this is for greeting the sim, arriving never visiting before
			foreach (Sim otherSim in Lot.GetSims())
			{
				if (otherSim != mSneakingSim && otherSim.Household == mSneakingSim.Household)
				{
					hasArrivedInLotBefore = true;
				}
			}

			if (!hasArrivedInLotBefore && mSneakingSim.Household != null && mSneakingSim.LotCurrent != Lot)
			{
				mSneakingSim.RemoveSimGreetedOnLot(Lot);
			}

			BreakIntoHouseBroadcasterDestroy();
			EventTracker.RemoveListener(mEventListener);
			AlarmManager.RemoveAlarm(mCheckForArrivingAndLeaving);

			base.CleanUp();
		}
		#endregion

		#region Child Scopes
		class ArrivedOnLot : ChildSituation<SneakOntoLotSituation>
		{
			private ArrivedOnLot()
			{ }
			public ArrivedOnLot(SneakOntoLotSituation parent)
				: base(parent)
			{ }

			/// <summary>
			/// Starts the sneak walk, greets the sim, points the display level, wall view and
			/// cutaway focus at it, and drops its go-home interactions.
			/// </summary>
			public override void Init(SneakOntoLotSituation parent)
			{
				Lot lot = parent.Lot;
				Sim sim = parent.mSneakingSim;

				sim.RequestWalkStyle(Sim.WalkStyle.Sneak);

				sim.GreetSimOnLot(lot);

				// if the sneaking sim is on that level, show it
				int d = LotManager.GetBestLevelToDisplayForSim(sim, lot);
				lot.SetDisplayLevel(d);
				LotManager.SetWallsViewMode(302u);
				World.SetWallCutawayFocusPos(sim.Position);

				Sim.RemoveGoHomeInteractions(sim, false);
			}
		}

		class InTombRoom : ChildSituation<SneakOntoLotSituation>
		{
			private InTombRoom()
			{ }
			public InTombRoom(SneakOntoLotSituation parent)
				: base(parent)
			{ }
			public override void Init(SneakOntoLotSituation parent)
			{
				// Releases the sneak walk only if it is still held.
				if (!parent.mSneakingEnded)
				{
					parent.mSneakingSim.UnrequestWalkStyle(Sim.WalkStyle.Sneak);
					parent.mSneakingEnded = true;
				}
			}
		}

		class LeftTombRoom : ChildSituation<SneakOntoLotSituation>
		{
			private LeftTombRoom()
			{ }
			public LeftTombRoom(SneakOntoLotSituation parent)
				: base(parent)
			{ }
			public override void Init(SneakOntoLotSituation parent)
			{
				// Restores the sneak walk only if something released it.
				if (parent.mSneakingEnded)
				{
					parent.mSneakingSim.RequestWalkStyle(Sim.WalkStyle.Sneak);
					parent.mSneakingEnded = false;
				}
			}
		}
		#endregion

		#region UI Methods

		static string LocalizeString(string name, params object[] parameters)
		{
			// Looks the entry up under the situation's prefix, joined by a colon.
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		#endregion
	}
}
