/*
 * Runs a film-career task in which the job owner must complete a set number of successful
 * interactions with NPC sims gathered on one lot. The constructor gives the owner the role, adopts
 * qualifying sims already on the lot as job targets and enters a child state that asks the lot to
 * route in random NPCs for the rest. A sim-moved-to-lot listener then adds or drops targets as
 * sims arrive or leave. Each removal or failed route requests more sims. Subclasses supply the
 * task id and the per-target interaction; raising the success count reports the task and ends the
 * situation once none remain.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
	public abstract class FilmCareerSituation : RootSituation 
	{
		public Sim JobOwner;
		int mNumSuccessfulInteractions;
		List<Sim> mIgnoreList;
		List<Sim> mJobTargets;
		[Persistable(false)]
		EventListener mNewLotListener;
		/// <summary>
		/// Sims requested through RouteRandomNPCSimsHere that have neither arrived nor failed yet;
		/// they are counted with the targets so the same gap is not requested twice.
		/// </summary>
		int mSimsEnRoute;
		int mTargetSimsNeeded;
		bool mAdultsOnly;

		public int NumSucessfulInteractions
		{
			get
			{
				return mNumSuccessfulInteractions;
			}
			set
			{
				// Only increases are acted on, and each accepted set reports the task once,
				// however far the value jumps. The count is stored before the check, so with a
				// total of 3 the third success makes TargetSimsNeeded 0 and exits.
				if (value > mNumSuccessfulInteractions)
				{
					Occupation.SimCompletedTask( JobOwner, TaskToComplete, null );
					CareerManager manager = JobOwner.CareerManager;
					if (manager != null)
					{
						manager.UpdateJobTrackerUI();
					}
					mNumSuccessfulInteractions = value;
					if (TargetSimsNeeded == 0)
					{
						Exit();
					}
				}
				return;
			}
		}

		public int TargetSimsNeeded
		{
			get
			{
				// This is the remaining count, not the total that the setter stores: a total of 5
				// after 2 successes returns 3.
				return mTargetSimsNeeded - NumSucessfulInteractions;
			}
			set
			{
				mTargetSimsNeeded = value;
			}
		}
		public virtual TaskId TaskToComplete
		{
			get
			{
				return TaskId.Invalid;
			}
		}

		protected FilmCareerSituation()
		{

		}

		protected FilmCareerSituation(Sim owner, Lot lot, int interactionCount, bool adultsOnly)
			: base(lot)
		{
			JobOwner = owner;
			TargetSimsNeeded = interactionCount ;
			mAdultsOnly = adultsOnly;
			owner.AssignRole( this );
			if (mNewLotListener == null)
			{
				mNewLotListener = EventTracker.AddListener( EventTypeId.kEventSimMovedToLot, new ProcessEventDelegate( OnNewLot ) );
			}
			// Sims already on the lot raise no move event, so they are adopted here, and the child
			// state then requests only the remainder.
			foreach (Sim sim in lot.GetSims(IsValidSimTest))
			{
				AddJobTarget( sim );
			}
			SetState( new RouteNeededPeopleToLot( this ));
		}

		public override void PostLoad()
		{
			base.PostLoad();
			// The listener field is not persisted, so after a load it is registered again by a
			// zero-second alarm that is itself never saved.
			AlarmManager.Global.AddAlarm(0f, TimeUnit.Seconds, new AlarmTimerCallback(AddEventListener), "Add Event Listner after load", AlarmType.NeverPersisted, null);
		}

		void AddEventListener()
		{
			if (mNewLotListener == null)
			{
				mNewLotListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, new ProcessEventDelegate(OnNewLot));
			}
		}
		protected override void CleanUp()
		{
			JobOwner.RemoveRole(this);
			// Zeroing the total first makes the remaining count zero or negative, so the
			// replacement request inside each RemoveJobTarget returns at once instead of routing
			// new sims.
			TargetSimsNeeded = 0;
			if (mJobTargets != null)
			{
				// RemoveJobTarget takes the sim out of the list, so reading index 0 on each pass
				// empties it.
				while(mJobTargets.Count > 0)
				{
					Sim sim = mJobTargets[0];
					RemoveJobTarget( sim );
				}
			}
			mJobTargets = null;
			mIgnoreList = null;
			if (mNewLotListener != null)
			{
				EventTracker.RemoveListener(mNewLotListener);
				mNewLotListener = null;
			}
			base.CleanUp();
			return;
		}

		protected override void OnParticipantDeleted(Sim participant)
		{
			// Losing the owner ends the whole situation; any other sim is only dropped from
			// whichever list holds it.
			if (participant == JobOwner)
			{
				Exit();
			}
			if (IsInIgnoreList(participant))
			{
				RemoveFromIgnoreList(participant);
			}
			if (IsInTargetsList(participant))
			{
				RemoveJobTarget(participant);
			}
		}

		ListenerAction OnNewLot(Event e)
		{
			Sim actor = e.Actor as Sim;
			Lot lot = e.TargetObject as Lot;
			if (actor != null)
			{
				// Arriving on this lot adopts a valid sim; moving to any other lot drops a current
				// target, which in turn requests a replacement.
				if (lot == Lot)
				{
					if (IsValidSimTest(actor))
					{
						AddJobTarget( actor );
					}
				}
				else if (mJobTargets != null)
				{
					if (mJobTargets.Contains(actor))
					{
						RemoveJobTarget( actor );
					}
				}
			}
			// Keep leaves the listener registered for later moves.
			return ListenerAction.Keep;
		}

		public void AddJobTarget(Sim sim)
		{
			if (mJobTargets == null)
			{
				mJobTargets = new List<Sim>();
			}
			if (!mJobTargets.Contains(sim))
			{
				// Every new target counts as an arrival while sims are en route; the en-route
				// count never goes below zero.
				if (mSimsEnRoute > 0)
				{
					mSimsEnRoute--;
				}
				mJobTargets.Add(sim);
				sim.AssignRole( this );
				AddInteraction( sim );
			}
		}
		public bool IsInTargetsList(Sim sim)
		{
			if (mJobTargets != null)
			{
				return mJobTargets.Contains(sim);
			}
			return false;
		}
		public void RemoveJobTarget(Sim sim)
		{
			// With no list nothing happens; otherwise the role is removed even if the sim was not
			// a target, and a replacement is requested.
			if (mJobTargets != null)
			{
				sim.RemoveRole( this );
				mJobTargets.Remove(sim);
				BringRandomSimsToSession();
			}
		}
		public void AddToIgnoreList(Sim sim)
		{
			if (IsInTargetsList(sim))
			{
				RemoveJobTarget( sim );
			}
			if (mIgnoreList == null)
			{
				mIgnoreList = new List<Sim>();
			}
			if (!mIgnoreList.Contains(sim))
			{
				mIgnoreList.Add(sim);
			}
		}
		public bool IsInIgnoreList(Sim sim)
		{
			if (mIgnoreList != null)
			{
				return mIgnoreList.Contains(sim);
			}
			return false;
		}
		public void RemoveFromIgnoreList(Sim sim)
		{
			if (mIgnoreList != null)
			{
				mIgnoreList.Remove(sim);
			}
		}
		bool LivingWithOwner(Sim sim)
		{
			return sim.Household == JobOwner.Household;
		}
		bool BringRandomSimTest(Sim sim, Lot lot)
		{
			// Sims already on the lot are skipped, so routing only brings sims in from elsewhere.
			if (sim.LotCurrent == lot)
			{
				return false;
			}
			return IsValidSimTest(sim);
		}
		bool IsValidSimTest(Sim sim)
		{
			// A sim qualifies only if it is an NPC outside the owner's household, in neither list,
			// older than teen when mAdultsOnly is set or older than toddler otherwise, and not at
			// work.
			if (!sim.IsNPC)
			{
				return false;
			}
			if (LivingWithOwner(sim))
			{
				return false;
			}
			if (IsInTargetsList(sim))
			{
				return false;
			}
			if (IsInIgnoreList(sim))
			{
				return false;
			}
			if (mAdultsOnly)
			{
				if (sim.SimDescription.TeenOrBelow)
				{
					return false;
				}
			}
			else if (sim.SimDescription.ToddlerOrBelow)
			{
				return false;
			}
			if (sim.IsAtWork)
			{
				return false;
			}
			return true;
		}
		int GetNumSimsCurrentlyInSession()
		{
			int num = mSimsEnRoute;
			if (mJobTargets != null)
			{
				num = (num + mJobTargets.Count) ;
			}
			return num;
		}
		public void BringRandomSimsToSession()
		{
			int num = GetNumSimsCurrentlyInSession();
			// Compares against the remaining count, and the number requested below uses it too.
			if (num >= TargetSimsNeeded)
			{
				return;
			}
			else
			{
	 			// Example: a total of 6 with 1 success leaves 5; with 2 targets and 1 en route num
	 			// is 3, so 2 sims are requested and mSimsEnRoute rises to 3.
	 			int needed = (TargetSimsNeeded - num) ;
				Lot.RouteRandomNPCSimsHere(needed, new Lot.RouteRandomNPCSimsToLotTest( this.BringRandomSimTest ), new Callback( this.OnPromoteTargetRouteFail ));
				mSimsEnRoute = (mSimsEnRoute + needed);
				return;
			}
		}

		void OnPromoteTargetRouteFail(Sim actor, float x)
		{
			// A failed route frees one en-route slot, and unless the sim became a target anyway
			// the gap is requested again.
			if (mSimsEnRoute > 0)
			{
				mSimsEnRoute--;
			}
			if (!IsInTargetsList(actor))
			{
				BringRandomSimsToSession();
			}
		}
		/// <summary>
		/// Called once for each newly added target; the base does nothing.
		/// </summary>
		protected virtual void AddInteraction(Sim sim)
		{ }

		class RouteNeededPeopleToLot : ChildSituation<FilmCareerSituation>
		{
			protected RouteNeededPeopleToLot()
			{}
			public RouteNeededPeopleToLot(FilmCareerSituation parent)
				: base(parent)
			{
			}
			public override void Init(FilmCareerSituation parent)
			{
				if (Lot == null)
				{
					Exit();
				}
				// Entering this state makes the first fill-up request for the targets the
				// constructor did not find on the lot.
				parent.BringRandomSimsToSession();
			}
		}
	}
}
