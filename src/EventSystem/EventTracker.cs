/*
 * Dispatches events to listeners registered per event id and per key, through one process-wide
 * instance created by PreWorldStartup and cleared by PreWorldShutdown. Listeners sit in a
 * two-level map from event id to key to list, and a send walks the list for the event's own key,
 * then the list under key 0. While a list is being walked it sits on an active stack, and any add
 * or remove aimed at it is queued and applied once no dispatch still holds it. After dispatch,
 * queued dreams-and-promises managers are updated, and the event goes on to the life event and
 * dynamic challenge managers.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.DynamicChallenges;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.UI.CAS;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Situations;
using Sims3.UI;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Opportunities;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.Gameplay.EventSystem
{
    public class EventTracker
    {
        /// <summary>
        /// The single instance. It is null before PreWorldStartup and after PreWorldShutdown, and
        /// SendEvent then drops events and returns null.
        /// </summary>
        private static EventTracker sInstance;
        /// <summary>
        /// Holds the lists that ProcessEvent is iterating right now. It is a stack because a
        /// listener can send another event, which nests a dispatch over another list or the same
        /// one.
        /// </summary>
        private Stack<List<EventListener>> mActiveList = new Stack<List<EventListener>>();
        /// <summary>
        /// Maps event id to key to listeners. The id is the enum's int value widened to ulong,
        /// computed the same way in every method so lookups match, and empty lists and empty inner
        /// maps are pruned.
        /// </summary>
        private Dictionary<ulong, Dictionary<ulong, List<EventListener>>> mListeners;
        /// <summary>
        /// Hold pending (list, listener) changes for lists that were active when the change was
        /// asked for. Both are created on first use and drained by ProcessEvent.
        /// </summary>
        private List<Pair<List<EventListener>, EventListener>> mRemoveList;
        private List<Pair<List<EventListener>, EventListener>> mAddList;

        /// <summary>
        /// Stops the manager update loop in ProcessEvent from re-entering when an Update sends
        /// events of its own.
        /// </summary>
        private static bool sCurrentlyUpdatingDreamsAndPromisesManagers = false;
        public static void PreWorldStartup()
        {
            sInstance = new EventTracker();
        }

        public static void PreWorldShutdown()
        {
            sInstance = null;
        }

        public static EventTracker Instance
        {
            get
            {
                return sInstance;
            }
        }

        private EventTracker()
        {
            mListeners = new Dictionary<ulong, Dictionary<ulong, List<EventListener>>>();
        }

        public static Event SendEvent(EventTypeId id)
        {
            return EventTracker.SendEvent(new Event(id));
        }

        public static Event SendEvent(EventTypeId id, IActor a)
        {
            return EventTracker.SendEvent(new Event(id, a));
        }

        public static Event SendEvent(EventTypeId id, IActor a, IGameObject target)
        {
            return EventTracker.SendEvent(new Event(id, a, target));
        }

        /// <summary>
        /// Returns the same event object, so callers can see any state that listeners set on it.
        /// With no instance it returns null without dispatching.
        /// </summary>
        public static Event SendEvent(Event e)
        {
            if (Instance == null)
            {
                return null;
            }
            Instance.ProcessEvent(e);
            return e;
        }

        public static void RemoveSimReferences(IActor actor)
        {
            if ((Instance != null) && (actor != null))
            {
                Instance.RemoveSimReferencesInternal(actor);
            }
        }

        private void ProcessEvent(Event e)
        {
            Dictionary<ulong, List<EventListener>> dictionary;
            if (Instance.mListeners.TryGetValue((ulong)((int)e.Id), out dictionary))
            {
				// Runs two passes: first the listeners under the event's own key, then those under
				// key 0. With e.Key of 42, the lists at 42 and then at 0 are visited; if e.Key is
				// already 0, the loop runs once.
				ulong key = e.Key;
				while (true)
				{
					List<EventListener> list;
					if (dictionary.TryGetValue(key, out list))
					{
						// Marks the list as active, so adds and removes made by listeners during
						// this loop are queued instead of changing the list under the index.
						this.mActiveList.Push(list);
						// The count is fixed before the loop, so listeners queued for addition
						// during dispatch are not called for this event.
						int count = list.Count;
						for (int j = 0; j < count; j++)
						{
							EventListener eventListener = list[j];
							try
							{
								// A listener is dropped only when it both applies and asks for
								// removal, and the triggering event is then stored as its
								// CompletionEvent.
								if (eventListener.DoesEventApply(e) && eventListener.ProcessEvent(e) == ListenerAction.Remove)
								{
									eventListener.CompletionEvent = e;
									this.RemoveListener(list, eventListener);
								}
							}
							catch (Exception)
							{
								// An exception from a listener unregisters it without rethrowing,
								// and dispatch continues with the rest of the list.
								// CompletionEvent is not set in this case.
								this.RemoveListener(list, eventListener);
							}
						}
						this.mActiveList.Pop();
						// Applies queued additions whose list is no longer active. Entries for
						// lists still held by an outer dispatch stay queued, and j advances only
						// past those, because RemoveAt shifts the later entries down.
						if (this.mAddList != null && this.mAddList.Count > 0)
						{
							count = this.mAddList.Count;
							int j = 0;
							while (j < count)
							{
								List<EventListener> list2 = this.mAddList[j].First;
								if (this.mActiveList.Contains(list2))
								{
									j++;
								}
								else
								{
									list2.Add(this.mAddList[j].Second);
									this.mAddList.RemoveAt(j);
									count--;
								}
							}
						}
						// Drains queued removals the same way. Additions are applied first, so a
						// listener that was both added and removed while its list was active ends
						// up removed.
						if (this.mRemoveList != null && this.mRemoveList.Count > 0)
						{
							count = this.mRemoveList.Count;
							int j = 0;
							while (j < count)
							{
								List<EventListener> list2 = this.mRemoveList[j].First;
								if (this.mActiveList.Contains(list2))
								{
									j++;
								}
								else
								{
									list2.Remove(this.mRemoveList[j].Second);
									this.mRemoveList.RemoveAt(j);
									count--;
								}
							}
						}
						// Prunes the now-empty list, and the id entry too if that was its last
						// key, so the map keeps no empty entries.
						if (list.Count == 0)
						{
							dictionary.Remove(key);
							if (dictionary.Count == 0)
							{
								this.mListeners.Remove((ulong)((int)e.Id));
							}
						}
					}
					if (key == 0uL)
					{
						break;
					}
					key = 0uL;
				}
            }
            // Only the outermost ProcessEvent drains the queue. Nested sends from inside an Update
            // skip this block, and the outer loop picks up any managers they add. The finally
            // clears the flag even if an Update throws.
            if (!EventTracker.sCurrentlyUpdatingDreamsAndPromisesManagers)
            {
                try
                {
                    EventTracker.sCurrentlyUpdatingDreamsAndPromisesManagers = true;
                    while (DreamsAndPromisesManager.sNeedToUpdateList.Count > 0)
                    {
                        DreamsAndPromisesManager dreamsAndPromisesManager = DreamsAndPromisesManager.sNeedToUpdateList[0];
                        dreamsAndPromisesManager.Update();
                        // The head entry is removed only after its Update, so the manager stays at
                        // the front of the list while it runs.
                        DreamsAndPromisesManager.sNeedToUpdateList.Remove(DreamsAndPromisesManager.sNeedToUpdateList[0]);
                    }
                }
                finally
                {
                    EventTracker.sCurrentlyUpdatingDreamsAndPromisesManagers = false;
                }
            }
            // These two calls run for every processed event, whether or not any listener matched.
            LifeEventManager.SendLifeEvent(e);
            DynamicChallengeManager.Instance.RunTestHarnessFunctions(e);
        }
        /// <summary>
        /// Wraps a delegate in a DelegateListener for the id, optionally narrowed by sim and
        /// target, and registers it.
        /// </summary>
        public static EventListener AddListener(EventTypeId id, ProcessEventDelegate d)
        {
            return EventTracker.AddListener(new DelegateListener(id, d));
        }

        public static EventListener AddListener(EventTypeId id, ProcessEventDelegate d, Sim a)
        {
            return EventTracker.AddListener(new DelegateListener(id, d, a));
        }

        public static EventListener AddListener(EventTypeId id, ProcessEventDelegate d, Sim a, GameObject target)
        {
            return AddListener(new DelegateListener(id, d, a, target));
        }


        /// <summary>
        /// Creates the id entry and the key list on first use, then adds through the instance
        /// method so that an add to a list under dispatch is deferred. Requires an existing
        /// instance, since Instance is dereferenced without a check. Returns the same listener, so
        /// the caller can keep it for RemoveListener.
        /// </summary>
        public static EventListener AddListener(EventListener toadd)
        {
            Dictionary<ulong, List<EventListener>> d;
            if (!Instance.mListeners.TryGetValue((ulong)((int)toadd.EventId), out d))
            {
                d = new Dictionary<ulong, List<EventListener>>();
                Instance.mListeners.Add((ulong)((int)toadd.EventId), d);
            }
            List<EventListener> list;
            if (!d.TryGetValue(toadd.Key, out list))
            {
                list = new List<EventListener>();
                d.Add(toadd.Key, list);
            }
            Instance.AddListener(list, toadd);
            return toadd;
        }

        /// <summary>
        /// A null listener, or an unknown id or key, is ignored. A removal deferred during dispatch
        /// leaves the list non-empty here, so pruning for that case happens in ProcessEvent
        /// instead.
        /// </summary>
        public static void RemoveListener(EventListener toRemove)
        {
            Dictionary<ulong, List<EventListener>> dictionary;
            List<EventListener> list;
            if ((((toRemove != null) && Instance.mListeners.TryGetValue((ulong)((int)toRemove.EventId), out dictionary)) && dictionary.TryGetValue(toRemove.Key, out list))) 
            {
                Instance.RemoveListener(list, toRemove);
                if (list.Count == 0)
                {
                    dictionary.Remove(toRemove.Key);
                    if (dictionary.Count == 0)
                    {
                        Instance.mListeners.Remove((ulong)((int)toRemove.EventId));
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the live list. A listener whose add is still queued reports false, and one
        /// whose removal is still queued reports true.
        /// </summary>
        public static bool ContainsListener(EventListener toCheck)
        {
            Dictionary<ulong, List<EventListener>> a;
            List<EventListener> list;
            return (((toCheck != null) && Instance.mListeners.TryGetValue((ulong)((int)toCheck.EventId), out a)) && (a.TryGetValue(toCheck.Key, out list) && list.Contains(toCheck)));
        }

        /// <summary>
        /// Adds directly unless the list is on the active stack; in that case the pair is queued
        /// for ProcessEvent to apply.
        /// </summary>
        private void AddListener(List<EventListener> list, EventListener listener)
        {
            if (!mActiveList.Contains(list))
            {
                list.Add(listener);
            } 
            else
            {
                if (mAddList == null)
                {
                    mAddList = new List<Pair<List<EventListener>, EventListener>>();
                }
                mAddList.Add(new Pair<List<EventListener>, EventListener>(list, listener));
            }
        }

        /// <summary>
        /// Mirrors the add path: removes directly when the list is idle and queues the removal
        /// otherwise. List.Remove drops only the first matching occurrence.
        /// </summary>
        private void RemoveListener(List<EventListener> list, EventListener listener)
        {
            if (!mActiveList.Contains(list))
            {
                list.Remove(listener);
            } 
            else
            {
                if (mRemoveList == null)
                {
                    mRemoveList = new List<Pair<List<EventListener>, EventListener>>();
                }
                mRemoveList.Add(new Pair<List<EventListener>, EventListener>(list, listener));
            }
        }

        /// <summary>
        /// For every event id, drops the whole listener list stored under the actor's object id, so
        /// listeners keyed to that actor stop receiving events. Lists under other keys, key 0
        /// included, are untouched.
        /// </summary>
        private void RemoveSimReferencesInternal(IActor actor)
        {
            ulong key = actor.ObjectId.Value;
            foreach (KeyValuePair<ulong, Dictionary<ulong, List<EventListener>>> pair in mListeners)
            {
                if (pair.Value.ContainsKey(key))
                {
                    pair.Value.Remove(key);
                }
            }
        }

    }
}
