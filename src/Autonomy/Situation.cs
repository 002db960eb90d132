/*
 * Models nested situations as a chain: each Situation holds at most one child, and the root (no
 * parent) is kept in the static sAllSituations registry. While active, a situation adds per-sim
 * checks, lot checks, desires, situation-specific or forced interactions and walk-style requests.
 * CleanUp undoes all of them. SetState swaps out everything below a node for a new child, while
 * Exit tears down the whole chain from leaf to root and raises OnExit on the root only.
 * RootSituation supplies the lot, caching it and looking it up again by id when the cached
 * reference is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Autonomy
{
	[Persistable]
	public abstract class Situation : IDisposable, IAlarmOwner
	{
		private class TimeCallbackPair
		{
			public float mTime;
			public Callback mCallback;

			public TimeCallbackPair(float t, Callback f)
			{
				mTime = t;
				mCallback = f;
			}
		}

		public delegate void SituationCallback(Situation assignment);

		/// <summary>
		/// Two-level table: sim -&gt; Hashtable keyed by CheckType -&gt; ArrayList of Check, filled
		/// by AddChecks.
		/// </summary>
		public Hashtable mChecks = new Hashtable();
		/// <summary>
		/// Lot -&gt; ArrayList of the checks this situation put into that lot's Checks list, so
		/// CleanUp can take exactly those back out.
		/// </summary>
		public Hashtable LotChecks = new Hashtable();
		private Situation mChild;
		protected Situation mParent;
		/// <summary>
		/// Each desire here is removed from its own InteractionScorer during CleanUp.
		/// </summary>
		protected ArrayList mDesires = new ArrayList();
		protected List<InteractionInstance> mInteractions = new List<InteractionInstance>();
		/// <summary>
		/// Used as a set; the bool value is always true. AddSituationSpecificInteraction writes it
		/// on the root of the chain, not on the calling node.
		/// </summary>
		protected Dictionary<Sim, bool> mSimsWithInteractions = new Dictionary<Sim, bool>();
		/// <summary>
		/// Sim plus interaction id of every forced interaction, used to cancel them by id later.
		/// </summary>
		private List<Pair<Sim, ulong>> mForcedInteractions = new List<Pair<Sim, ulong>>();
		/// <summary>
		/// Backing delegate for the OnExit event.
		/// </summary>
		private SituationCallback ew;
		private bool mbSituationExited = false;
		private SimRoutingComponent.WalkStyleRequestHelper mWalkStyleRequestHelper = null;

		public static bool sHasChangedState = false;
		public static List<Situation> sAllSituations = new List<Situation>();

		public abstract Lot Lot
		{
			get;
		}

		public Situation Child
		{
			get
			{
				return mChild;
			}
		}

		public Situation GenericParent
		{
			get
			{
				return mParent;
			}
		}

		public Hashtable Checks
		{
			get
			{
				return mChecks;
			}
		}

		public virtual bool AllowRoles
		{
			get
			{
				return true;
			}
		}

		public virtual bool AllowOutOfTown
		{
			get
			{
				return true;
			}
		}

		protected AlarmManager AlarmManager
		{
			get
			{
				return AlarmManager.Global;
			}
		}

		/// <summary>
		/// Add and remove are synchronized so concurrent subscribers do not lose each other's
		/// handlers when combining delegates.
		/// </summary>
		public event SituationCallback OnExit
		{
            [MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				ew = (SituationCallback)Delegate.Combine(ew, value);
			}
            [MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ew = (SituationCallback)Delegate.Remove(ew, value);
			}
		}

		public ICollection<Sim> SimsWithInteractions
		{
			get
			{
				return mSimsWithInteractions.Keys;
			}
		}

		public IEnumerable<InteractionInstance> Interactions
		{
			get
			{
				return mInteractions;
			}
		}

		public bool SituationExited
		{
			get
			{
				return mbSituationExited;
			}
		}

		/// <summary>
		/// Walks mParent links up to the node with no parent; returns this when already at the top.
		/// </summary>
		private Situation Root
		{
			get
            {
                Situation parent = this;
                while (parent.mParent != null)
                {
                    parent = parent.mParent;
                }
                return parent;
            }
		}

		protected abstract void OnParticipantDeleted(Sim participant);

		public virtual void Dispose()
		{
			Dispose(false);
		}

		public abstract void Initialize(Situation parent);

		public abstract bool IsRoot();

		/// <summary>
		/// Exited flags are set on the whole chain before any cleanup, so callbacks run during
		/// teardown already see SituationExited as true. The second loop reads the parent before
		/// CleanUp, because CleanUp nulls mParent and would otherwise end the walk after the leaf.
		/// Only the node without a parent (the root) raises OnExit, after its descendants are
		/// cleaned up but before its own CleanUp.
		/// </summary>
		public void Exit()
		{
			Situation leaf = GetLeaf();
			for (Situation situation = leaf; situation != null; situation = situation.mParent)
			{
				situation.mbSituationExited = true;
			}
			Situation mParent;
			for (Situation result = leaf; result != null; result = mParent)
			{
				mParent = result.mParent;

				if (mParent == null && result.ew != null)
				{
					result.ew(result);
				}

                result.CleanUp();
				result.Dispose();
			}
		}

		/// <summary>
		/// Recurses through mChild until a node has no child; returns this for a childless node.
		/// </summary>
		public Situation GetLeaf()
		{
			if (mChild == null)
			{
				return this;
			}
			return mChild.GetLeaf();
		}

		/// <summary>
		/// Returns the last dot-separated part of the type name, e.g. "Sims3.Gameplay.Autonomy.Foo"
		/// becomes "Foo".
		/// </summary>
		public override string ToString()
		{
			string result = GetType().ToString();
			string[] array = result.Split(new char[1]
			{
				'.'
			});
			return array[array.Length - 1];
		}

		/// <summary>
		/// Replaces this node's subtree with a new child. Old descendants are cleaned up from the
		/// leaf upward, stopping at this, and each CleanUp unlinks itself from its parent. The new
		/// child's Initialize is passed this node as the parent.
		/// </summary>
		public void SetState(Situation child)
		{
			if (mChild != null)
			{
				Situation leaf = mChild.GetLeaf();
				while (leaf != this)
				{
					Situation mParent = leaf.mParent;
					leaf.CleanUp();
					leaf.Dispose();
					leaf = mParent;
				}
			}
			mChild = child;
			mChild.Initialize(this);
			sHasChangedState = true;
		}

		/// <summary>
		/// Runs the subclass Destructor hook first, while links and state are still intact. It then
		/// detaches from the parent and releases everything registered. Lot checks are removed from
		/// each lot's own list, alarms are handed to the global manager's OnDispose with this as
		/// owner, and the post-load subscription is dropped.
		/// </summary>
		protected virtual void CleanUp()
		{
			Destructor();
			if (mParent != null)
			{
				mParent.mChild = null;
				mParent = null;
			}
			mChild = null;
			mChecks.Clear();
			foreach (Desire desire in mDesires)
			{
				desire.InteractionScorer.RemoveDesire(desire);
			}
			mDesires.Clear();
			ClearSituationSpecificInteractions();
			sHasChangedState = true;
			foreach (DictionaryEntry item in LotChecks)
			{
				Lot lot = item.Key as Lot;
				ArrayList arrayList = item.Value as ArrayList;
				foreach (Check item2 in arrayList)
				{
					lot.Checks.Remove(item2);
				}
			}
			AlarmManager.OnDispose(this);
			LoadSaveManager.ObjectGroupsPostLoad -= PostLoad;
			CleanupWalkStyleRequests();
		}

		public virtual void Destructor()
		{
		}

		public virtual void OnReset(Sim s)
		{
		}

		public virtual void OnSocializedWith(Sim sim)
		{
		}

		public virtual void OnParticipantHomeLotChanged(Sim sim)
		{
		}

		public virtual bool ShouldPauseFakeMetaAutonomy
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// bFromDtor is true only from the finalizer. On explicit Dispose the finalizer is
		/// suppressed, so registry removal is not repeated.
		/// </summary>
		private void Dispose(bool bFromDtor)
		{
			sAllSituations.Remove(this);
			if (!bFromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// For each interaction whose target is a sim, its pair is taken out of that sim's list for
		/// the actor. When that list becomes empty, the actor's whole entry is removed from the
		/// target.
		/// </summary>
		protected virtual void ClearSituationSpecificInteractions()
		{
			foreach (InteractionInstance mInteraction in mInteractions)
			{
                mInteraction.InteractionObjectPair.ClearCallbacks();
				Sim sim = mInteraction.Target as Sim;
				if (sim != null)
				{
					List<InteractionObjectPair> situationSpecificInteractionsForActor = sim.GetSituationSpecificInteractionsForActor(mInteraction.InstanceActor);
					if (situationSpecificInteractionsForActor != null)
					{
						situationSpecificInteractionsForActor.Remove(mInteraction.InteractionObjectPair);
						if (situationSpecificInteractionsForActor.Count == 0)
						{
							sim.RemoveSituationSpecificInteractions(mInteraction.InstanceActor);
						}
					}
				}
			}
			mInteractions.Clear();
		}

		public virtual void AddPerson(Sim s)
		{
		}

		public virtual void UpdateRelationship(Relationship r)
		{
		}

		public virtual bool CanSimAgeUp(Sim s)
		{
			return true;
		}

		public virtual bool DoesSituationRuleOutJealousy(Sim observer, Sim actor, Sim target, JealousyLevel level)
		{
			return false;
		}

		/// <summary>
		/// x is the sim that offers the interaction and s the actor. The pair is registered on x
		/// for s at Autonomous priority, and s's autonomy is told to respond to it. x is recorded
		/// on the root so the whole chain knows which sims carry situation interactions.
		/// </summary>
		public void AddSituationSpecificInteraction(Sim x, Sim s, InteractionDefinition i, Callback callbackOnStart, Callback callbackOnCompletion, Callback callbackOnFailure, string tuningFile)
		{
			InteractionInstance interactionInstance = CreateSituationSpecificInteraction(x, s, i, new InteractionPriority(InteractionPriorityLevel.Autonomous), callbackOnStart, callbackOnCompletion, callbackOnFailure, tuningFile);
			InteractionObjectPair interactionObjectPair = interactionInstance.InteractionObjectPair;
			x.AddSituationSpecificInteraction(s, interactionObjectPair);
			s.Autonomy.RespondToEvent(interactionObjectPair, InteractionFlags.ContinueToNextInteraction);
			mInteractions.Add(interactionInstance);
			Situation root = Root;
			if (!root.mSimsWithInteractions.ContainsKey(x))
			{
				root.mSimsWithInteractions[x] = true;
			}
		}

		public InteractionInstance ForceSituationSpecificInteraction(IGameObject x, Sim s, InteractionDefinition i)
		{
			return ForceSituationSpecificInteraction(x, s, i, null, null, null);
		}

		/// <summary>
		/// Uses the actor's force-push priority when no explicit priority is given.
		/// </summary>
		public InteractionInstance ForceSituationSpecificInteraction(IGameObject x, Sim s, InteractionDefinition i, Callback callbackOnStart, Callback callbackOnCompletion, Callback callbackOnFailure)
		{
			InteractionPriority priority = s.ForcePushPriority();
			return ForceSituationSpecificInteraction(x, s, i, callbackOnStart, callbackOnCompletion, callbackOnFailure, priority);
		}

		public InteractionInstance ForceSituationSpecificInteraction(IGameObject x, Sim s, InteractionDefinition i, Callback callbackOnStart, Callback callbackOnCompletion, Callback callbackOnFailure, InteractionPriorityLevel priorityLevel)
		{
			return ForceSituationSpecificInteraction(x, s, i, callbackOnStart, callbackOnCompletion, callbackOnFailure, new InteractionPriority(priorityLevel));
		}

		public InteractionInstance ForceSituationSpecificInteraction(IGameObject x, Sim s, InteractionDefinition i, Callback callbackOnStart, Callback callbackOnCompletion, Callback callbackOnFailure, InteractionPriority priority)
		{
			InteractionInstance instance = CreateSituationSpecificInteraction(x, s, i, priority, callbackOnStart, callbackOnCompletion, callbackOnFailure, "");
			return ForceSituationSpecificInteraction(s, instance);
		}

		/// <summary>
		/// All Force overloads end here. The instance is queued as the actor's next interaction,
		/// and its id is kept so RemoveAllInteractionsFromThisSituation can cancel it.
		/// </summary>
		public InteractionInstance ForceSituationSpecificInteraction(Sim s, InteractionInstance instance)
		{
			mInteractions.Add(instance);
			s.InteractionQueue.AddNext(instance);
			mForcedInteractions.Add(new Pair<Sim, ulong>(s, instance.Id));
			return instance;
		}

		/// <summary>
		/// Cancels by stored id through each sim's queue; the forced list itself is left as is.
		/// </summary>
		public void RemoveAllInteractionsFromThisSituation()
		{
			foreach (Pair<Sim, ulong> mForcedInteraction in mForcedInteractions)
			{
				Sim first = mForcedInteraction.First;
				first.InteractionQueue.CancelInteraction(mForcedInteraction.Second);
			}
		}

		/// <summary>An interaction of this situation with no start, completion or failure callbacks.</summary>
		protected InteractionInstance CreateSituationSpecificInteraction(IGameObject x, Sim s, InteractionDefinition i, InteractionPriority priority)
		{
			return CreateSituationSpecificInteraction(x, s, i, priority, null, null, null, string.Empty);
		}

		protected InteractionInstance CreateSituationSpecificInteraction(IGameObject x, Sim s, InteractionDefinition i, InteractionPriority priority, Callback callbackOnStart, Callback callbackOnCompletion, Callback callbackOnFailure)
		{
			return CreateSituationSpecificInteraction(x, s, i, priority, callbackOnStart, callbackOnCompletion, callbackOnFailure, string.Empty);
		}

		/// <summary>
		/// The pair type depends on two questions: whether any callback is given and whether
		/// tuningFile is non-empty. With no callbacks and an empty tuningFile, a plain
		/// InteractionObjectPair is built. With a callback and a tuning file, an
		/// IopWithCallbacksAndCustomTuning is built, and so on. The instance is marked MustRun.
		/// </summary>
		private InteractionInstance CreateSituationSpecificInteraction(IGameObject x, Sim s, InteractionDefinition i, InteractionPriority priority, Callback callbackOnStart, Callback callbackOnCompletion, Callback callbackOnFailure, string tuningFile)
		{
			InteractionObjectPair interactionObjectPair;
			if (callbackOnStart == null && callbackOnCompletion == null && callbackOnFailure == null)
			{
				InteractionTuning interactionTuning = null;
				if (!string.IsNullOrEmpty(tuningFile))
				{
					interactionTuning = AutonomyTuning.GetTuning(tuningFile, x.GetType());
					interactionObjectPair = new IopWithCustomTuning(i, x, interactionTuning, x.GetType());
				}
				else
				{
					interactionObjectPair = new InteractionObjectPair(i, x);
				}
			}
			else
			{
				InteractionTuning interactionTuning2 = null;
				if (!string.IsNullOrEmpty(tuningFile))
				{
					interactionTuning2 = AutonomyTuning.GetTuning(tuningFile, x.GetType());
					interactionObjectPair = new IopWithCallbacksAndCustomTuning(i, x, interactionTuning2, x.GetType(), callbackOnStart, callbackOnCompletion, callbackOnFailure);
				}
				else
				{
					interactionObjectPair = new IopWithCallbacks(i, x, callbackOnStart, callbackOnCompletion, callbackOnFailure);
				}
			}
			InteractionInstanceParameters parameters = new InteractionInstanceParameters(interactionObjectPair, s, priority, AutonomySearchType.NormalAutonomy, InteractionFlags.ContinueToNextInteraction);
			InteractionInstance interactionInstance = i.CreateInstanceFromParameters(ref parameters);
			interactionInstance.MustRun = true;
			return interactionInstance;
		}

		/// <summary>
		/// Hashtable returns null for missing keys, so both levels are created on first use. Two
		/// checks of the same type for one sim end up in one ArrayList, in call order.
		/// </summary>
		protected void AddChecks(Sim s, params Check[] checks)
		{
			if (mChecks[s] == null)
			{
				mChecks[s] = new Hashtable();
			}
			Hashtable hashtable = mChecks[s] as Hashtable;
			Check[] array = checks;
			foreach (Check check in array)
			{
				CheckType mType = check.mType;
				if (hashtable[mType] == null)
				{
					hashtable[mType] = new ArrayList();
				}
				ArrayList arrayList = hashtable[mType] as ArrayList;
				arrayList.Add(check);
			}
		}

		/// <summary>
		/// Removes every check of the given type for the sim at once; it does nothing if the sim
		/// has no entry.
		/// </summary>
		public void RemoveCheck(Sim s, CheckType check)
		{
			if (mChecks[s] != null)
			{
				(mChecks[s] as Hashtable).Remove(check);
			}
		}

		protected void RemoveAllChecks(Sim s)
		{
			if (mChecks[s] != null)
			{
				mChecks.Remove(s);
            }
		}

		/// <summary>
		/// Registers nothing. It calls f(actor, 0) immediately once for each check of type t on the
		/// actor's current interaction, and does nothing when there is no current interaction or no
		/// checks.
		/// </summary>
		protected void AddCheckOnCurrentAction(Sim actor, CheckType t, Callback f)
		{
			InteractionInstance currentInteraction = actor.InteractionQueue.GetCurrentInteraction();
			if (currentInteraction != null)
			{
				List<CheckWhat> checks = currentInteraction.InteractionObjectPair.Checks;
				if (checks != null)
				{
					foreach (CheckWhat item in checks)
					{
						if (item.mType == t)
						{
							f(actor, 0f);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adding the same check twice puts it twice in both the lot's list and LotChecks.
		/// </summary>
		public void AddLotCheck(Lot lot, Check c)
		{
			lot.Checks.Add(c);
			if (!LotChecks.ContainsKey(lot))
			{
				LotChecks[lot] = new ArrayList();
			}
			ArrayList arrayList = LotChecks[lot] as ArrayList;
			arrayList.Add(c);
		}

		/// <summary>
		/// Only affects a current interaction that is autonomous; it asks the sim to exit it with
		/// CanceledByScript.
		/// </summary>
		public static void CancelAutonomousInteractions(Sim s)
		{
			if (s.CurrentInteraction != null && s.CurrentInteraction.Autonomous)
			{
				s.AddExitReason(ExitReason.CanceledByScript);
			}
		}

		/// <summary>
		/// Filters the registry with an as-cast and returns a new list, so callers can change it
		/// without touching sAllSituations.
		/// </summary>
		public static List<T> GetSituations<T>() where T : class
		{
			List<T> list = new List<T>();
			foreach (Situation sAllSituation in sAllSituations)
			{
				T item = sAllSituation as T;
				if (item != null)
				{
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Registers in sAllSituations but does not subscribe PostLoad.
		/// </summary>
		public Situation(Lot lot)
		{
			sAllSituations.Add(this);
		}

		/// <summary>
		/// Only links the parent; a child is not added to the registry here.
		/// </summary>
		public Situation(Situation parent)
		{
			mParent = parent;
		}

		/// <summary>
		/// Calls the virtual IsRoot before any derived constructor body has run, so the override
		/// must not rely on derived fields.
		/// </summary>
		protected Situation()
		{
            LoadSaveManager.ObjectGroupsPostLoad += PostLoad;

			if (IsRoot())
			{
				sAllSituations.Add(this);
			}
		}

		~Situation()
		{
			Dispose(true);
		}

		private void CleanupWalkStyleRequests()
		{
			if (mWalkStyleRequestHelper != null)
			{
				mWalkStyleRequestHelper.Clear();
			}
		}

		/// <summary>
		/// The helper is created lazily on the first replace or request. The clear and unrequest
		/// methods below do nothing if it was never created.
		/// </summary>
		protected void ReplaceWalkStyle(Sim sim, Sim.WalkStyle walkStyle)
		{
			if (mWalkStyleRequestHelper == null)
			{
				mWalkStyleRequestHelper = new SimRoutingComponent.WalkStyleRequestHelper();
			}
			mWalkStyleRequestHelper.ReplaceAllRequests(sim, walkStyle);
		}

		protected void RequestWalkStyle(Sim sim, Sim.WalkStyle walkStyle)
		{
			if (mWalkStyleRequestHelper == null)
			{
				mWalkStyleRequestHelper = new SimRoutingComponent.WalkStyleRequestHelper();
			}
			mWalkStyleRequestHelper.Request(sim, walkStyle);
		}

		protected void ClearRequestedWalkStyles(Sim sim)
		{
			if (mWalkStyleRequestHelper != null)
			{
				mWalkStyleRequestHelper.UnrequestAll(sim);
			}
		}

		protected void UnrequestWalkStyle(Sim sim, Sim.WalkStyle walkStyle)
		{
			if (mWalkStyleRequestHelper != null)
			{
				mWalkStyleRequestHelper.Unrequest(sim, walkStyle);
			}
		}

		/// <summary>
		/// Unsubscribes first so the handler runs only once per subscription. A situation saved
		/// after exiting is dropped from the registry. Interactions are kept only if they have a
		/// pair and OnLoadFixup succeeds, and index advances only on keep. For example, with [ok,
		/// fail, ok], index 0 keeps, index 1 removes "fail", and the last item moves to index 1 and
		/// is checked there.
		/// </summary>
		public virtual void PostLoad()
		{
			LoadSaveManager.ObjectGroupsPostLoad -= PostLoad;
			if (mbSituationExited)
			{
				sAllSituations.Remove(this);
			}
			if (mInteractions != null)
			{
				int index = 0;
				while (index < mInteractions.Count)
				{
					bool flag = false;
					InteractionInstance interactionInstance = mInteractions[index];
					if (interactionInstance != null && interactionInstance.InteractionObjectPair != null)
                    {
						flag = interactionInstance.OnLoadFixup();
					}
					if (flag)
					{
						index++;
					}
					else
					{
						mInteractions.RemoveAt(index);
					}
				}
			}
		}

		public virtual void OnExitBuildBuyMode()
		{
		}

		/// <summary>
		/// Recurses to the child first, so the deepest node handles the deletion before its
		/// ancestors. Each node then drops the sim's walk-style requests, forced-interaction
		/// entries and membership in mSimsWithInteractions.
		/// </summary>
		public void NotifyParticipantDeleted(Sim participant)
		{
			if (mChild != null)
			{
				mChild.NotifyParticipantDeleted(participant);
			}
			ClearRequestedWalkStyles(participant);
			OnParticipantDeleted(participant);
			int i = 0;
			while (i < mForcedInteractions.Count)
			{
				if (mForcedInteractions[i].First == participant)
				{
					mForcedInteractions.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
			if (mSimsWithInteractions.ContainsKey(participant))
			{
				mSimsWithInteractions.Remove(participant);
			}
		}

		public virtual void OnBecameActiveLot()
		{
		}

		public virtual void OnBecameInactiveLot()
		{
		}

		/// <summary>
		/// Both households must be non-null, since their LotHome is read directly. The registry is
		/// copied because the callbacks may change it during iteration. If old and new lot are the
		/// same, only OnBecameInactiveLot runs.
		/// </summary>
		public static void OnActiveHouseholdChanged(Household oldHousehold, Household newHousehold)
        {
        Lot oldLot = oldHousehold.LotHome;
        Lot newLot = newHousehold.LotHome;

        List<Situation> situations = new List<Situation>(sAllSituations);

        foreach (Situation situation in situations)
        {
            if(situation.Lot == oldLot)
                {
                    situation.OnBecameInactiveLot();
                }
                else if (situation.Lot == newLot)
            {
                situation.OnBecameActiveLot();
                    }
                }
		}
	}

	public abstract class RootSituation : Situation
	{
		/// <summary>
		/// Cached lot; when null, the getter resolves mLotId again.
		/// </summary>
		private Lot mLot = null;
		private ulong mLotId;

		/// <summary>
		/// If LotManager.GetLot returns null, mLot stays null and every later read repeats the
		/// lookup.
		/// </summary>
		public override Lot Lot
		{
			get
            {
                if (mLot != null)
                {
                    return mLot;
                }

                Lot lot = LotManager.GetLot(mLotId);
                mLot = lot;
                return mLot;
            }
		}

		/// <summary>
		/// Goes through the registering base constructor, which does not subscribe PostLoad.
		/// </summary>
		public RootSituation(Lot lot)
            : base(lot)
        {
            mLot = lot;
            mLotId = (ulong)(lot != null ? (long)lot.LotId : 0L);
        }

		/// <summary>
		/// Uses the protected base constructor, which subscribes PostLoad and registers the
		/// instance because IsRoot returns true.
		/// </summary>
		protected RootSituation()
		{
		}

		public override void Initialize(Situation parent)
		{
		}

		public override bool IsRoot()
		{
			return true;
		}
	}
}
