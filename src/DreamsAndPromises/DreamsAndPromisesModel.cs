/*
 * Singleton bridge between the interface and the dreams-and-promises manager of the active Sim.
 * The interface subscribes to the events here, and the Fire methods raise them. After raising an
 * event, those methods may ask the interface what it shows and have the manager check it against
 * its own state. Interface callbacks such as DreamRemoved, DreamPromised and PromiseBroken route
 * back into ActiveDreamsAndPromisesManager. A Sim-selected listener, registered by the constructor
 * and removed by Shutdown or by replacing the singleton, refreshes the manager or clears the
 * interface on each selection change.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using System.Collections.Generic;

namespace Sims3.Gameplay.DreamsAndPromises
{
	public class DreamsAndPromisesModel : IDreamsAndPromisesModel
	{
		#region Singleton

		/// <summary>
		/// Null until CreateSingleton runs and again after DestroySingleton.
		/// </summary>
		public static DreamsAndPromisesModel Singleton {
			get { 
				return gSingleton;
			}
		}
		private static DreamsAndPromisesModel gSingleton;

		[PersistableStatic]
		private static bool sHasShownMidlifeCrisisPromisePrompt = false;
		private static bool sHasShownMidlifeCrisisPromisePromptThisSession = false;

		/// <summary>
		/// The old instance's listener is removed first; otherwise both the old and the new model
		/// would react to every Sim selection.
		/// </summary>
		public static DreamsAndPromisesModel CreateSingleton()
		{
			if (gSingleton != null)
			{
				gSingleton.RemoveSelectionListener();
			}
			gSingleton = new DreamsAndPromisesModel();
			return gSingleton;
		}

		public static void DestroySingleton()
		{
			if (gSingleton != null)
			{
				gSingleton.RemoveSelectionListener();
			}
			gSingleton = null;
		}

		#endregion

		#region Events

		/// <summary>
		/// Each event accessor only forwards to its private backing delegate.
		/// </summary>
		public event DreamAndPromiseDelegate AddDream {
			add { mAddDream += value; }
			remove { mAddDream -= value; }
		}
		private DreamAndPromiseDelegate mAddDream;

		/// <summary>
		/// Verification runs only after subscribers are invoked; with no subscribers, nothing is
		/// raised and nothing is verified.
		/// </summary>
		public void FireAddDream (IDreamAndPromise dream)
		{
			if (mAddDream != null) {
				mAddDream(dream);
				FireVerifyUI();
			}
		}

		public event DreamAndPromiseDelegate RemoveDream {
			add { mRemoveDream += value; }
			remove { mRemoveDream -= value; }
		}
		private DreamAndPromiseDelegate mRemoveDream;

		public void FireRemoveDream (IDreamAndPromise dream)
		{
			if (mRemoveDream != null) {
				mRemoveDream(dream);
				FireVerifyUI();
			}
		}

		public event DreamAndPromiseDelegate PromiseDream {
			add { mPromiseDream += value; }
			remove { mPromiseDream -= value; }
		}
		private DreamAndPromiseDelegate mPromiseDream;

		public void FirePromiseDream (IDreamAndPromise dream)
		{
			if (mPromiseDream != null) {
				mPromiseDream(dream);
				FireVerifyUI();
			}
		}

		public event DreamAndPromiseDelegate BreakPromise {
			add { mBreakPromise += value; }
			remove { mBreakPromise -= value; }
		}
		private DreamAndPromiseDelegate mBreakPromise;

		public void FireBreakPromise (IDreamAndPromise dream)
		{
			if (mBreakPromise != null) {
				mBreakPromise(dream);
				FireVerifyUI();
			}
		}

		public event DreamAndPromiseDelegate FulfillPromise {
			add { mFulfillPromise += value; }
			remove { mFulfillPromise -= value; }
		}
		private DreamAndPromiseDelegate mFulfillPromise;

		/// <summary>
		/// Unlike the other Fire methods, this one raises nothing for a dream whose owner is not
		/// the active Sim's manager, or for an object that is not an ActiveDreamNode.
		/// </summary>
		public void FireFulfillPromise (IDreamAndPromise dream)
		{
			if (IsDreamOnActiveSim(dream) && mFulfillPromise != null)
			{
				mFulfillPromise(dream);
				FireVerifyUI();
			}
		}

		public event DreamAndPromiseRefreshDelegate RefreshAll {
			add { mRefreshAll += value; }
			remove { mRefreshAll -= value; }
		}
		private DreamAndPromiseRefreshDelegate mRefreshAll;

		/// <summary>
		/// With verifyUI false, the event is raised but the interface is not checked against the
		/// manager.
		/// </summary>
		public void FireRefreshAll (IDreamAndPromise[] promises, List<IDreamAndPromise> dreams, bool verifyUI)
		{
			if (mRefreshAll != null) {
				mRefreshAll (promises, dreams);
				if (verifyUI)
				{
					FireVerifyUI();
				}
			}
		}

		public void ClearUI()
		{
			// Refreshes the interface with five empty promise slots and no dreams. It passes false
			// because there is no state to compare the empty display with.
			IDreamAndPromise[] promises = new IDreamAndPromise[5];
			List<IDreamAndPromise> dreams = new List<IDreamAndPromise>();
			FireRefreshAll(promises, dreams, false);
		}

		public event DreamsAndPromisesVerifyDelegate VerifyUI {
			add { mVerifyUI += value; }
			remove { mVerifyUI -= value; }
		}
		private DreamsAndPromisesVerifyDelegate mVerifyUI;

		/// <summary>
		/// All three conditions must hold: the verifyDnPUI switch, a subscriber and an active
		/// manager. The interface fills promises and dreams through the out delegate, and Export is
		/// called only when the manager reports a mismatch.
		/// </summary>
		public void FireVerifyUI()
		{
			if (sVerifyUIOnChanges && (mVerifyUI != null) && (DreamsAndPromisesManager.ActiveDreamsAndPromisesManager != null))
			{
				IDreamAndPromise[] promises;
				List<IDreamAndPromise> dreams;
				mVerifyUI(out promises, out dreams);
				if (!DreamsAndPromisesManager.ActiveDreamsAndPromisesManager.VerifyUI(promises, dreams))
				{
					DreamsAndPromisesManager.ActiveDreamsAndPromisesManager.Export();
				}
			}
		}

		/// <summary>
		/// Same query as verification but with no check; both outputs are null when nothing is
		/// subscribed.
		/// </summary>
		public void GetUIData(out IDreamAndPromise[] promises, out List<IDreamAndPromise> dreams)
		{
			if (mVerifyUI != null)
			{
				mVerifyUI (out promises, out dreams);
			} else
			{
				promises = null;
				dreams = null;
			}
		}

		public void DreamRemoved(IDreamAndPromise dream)
		{
			ActiveDreamNode node = dream as ActiveDreamNode;
			if ((node != null) && (DreamsAndPromisesManager.ActiveDreamsAndPromisesManager != null)) {
				DreamsAndPromisesManager.ActiveDreamsAndPromisesManager.RemoveActiveNode(node);
			}
		}

		/// <summary>
		/// A major wish becomes the Sim's lifetime wish only while LifetimeWish is 0. When one is
		/// already set, the major wish is promised like any other wish.
		/// </summary>
		public void DreamPromised(IDreamAndPromise dream)
		{
			ActiveDreamNode node = dream as ActiveDreamNode;
			DreamsAndPromisesManager manager = DreamsAndPromisesManager.ActiveDreamsAndPromisesManager;

			if ((node != null) && (manager != null)) 
			{				
				if (node.IsMajorWish && (manager.Actor.SimDescription.LifetimeWish == 0))
				{
					manager.Actor.SimDescription.LifetimeWish = node.NodeInstance.PrimitiveId;
					manager.TryAddLifetimeWish();
				} else
				{
					DreamsAndPromisesManager.ActiveDreamsAndPromisesManager.PromiseDream(node, true);
				}
			}
		}

		/// <summary>
		/// Handled exactly like DreamRemoved: the node is removed from the active manager.
		/// </summary>
		public void PromiseBroken(IDreamAndPromise dream)
		{
			ActiveDreamNode node = (dream as ActiveDreamNode);
			if ((node != null) && (DreamsAndPromisesManager.ActiveDreamsAndPromisesManager != null)) { 
                DreamsAndPromisesManager.ActiveDreamsAndPromisesManager.RemoveActiveNode(node); 
            }
        }

        public int MajorWishIndex
        {
            get { return 0; }
        }

		public void PromiseFullfilled(IDreamAndPromise dream)
		{
		}

		/// <summary>
		/// True only for a major wish when the active Sim exists, is teen or younger, and has no
		/// lifetime wish; every other case, including a null node or no active manager, gives
		/// false.
		/// </summary>
		public bool IsLifetimeWishForChild(IDreamAndPromise dream)
		{
			ActiveDreamNode node = (dream as ActiveDreamNode);
			if ((node != null) && (DreamsAndPromisesManager.ActiveDreamsAndPromisesManager != null)) {
				SimDescription simDescription = (DreamsAndPromisesManager.ActiveDreamsAndPromisesManager.Actor != null) ? DreamsAndPromisesManager.ActiveDreamsAndPromisesManager.Actor.SimDescription : null;
				if (node.IsMajorWish && (simDescription != null) && simDescription.TeenOrBelow && !simDescription.HasLifetimeWish) {
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Trace: with both flags false, the first call sets both and returns true, and later calls
        /// return false. If the persistent flag is already true, the session flag is set and the
        /// call returns false, so the prompt appears at most once.
        /// </summary>
        public bool ShouldShowMidlifeCrisisPromisePrompt()
        {
			if (sHasShownMidlifeCrisisPromisePrompt) {
				sHasShownMidlifeCrisisPromisePromptThisSession = true;
			}
			if (!sHasShownMidlifeCrisisPromisePromptThisSession) {
				sHasShownMidlifeCrisisPromisePromptThisSession = sHasShownMidlifeCrisisPromisePrompt = true;
    			return true;
            }
            return false;
        }

		/// <summary>
		/// Set by every constructor from the command line, so it is shared by all instances.
		/// </summary>
		private static bool sVerifyUIOnChanges;

		#endregion

		#region Init/shutdown

		public DreamsAndPromisesModel ()
		{
            // The selection listener refreshes or clears the interface whenever the selected Sim
            // changes; it is kept until the model is shut down, destroyed or replaced.
            mEventListener = EventTracker.AddListener(EventTypeId.kEventSimSelected, new ProcessEventDelegate(this.OnSelectedSimChanged));
            // The switch only has to exist; its value is not read.
            sVerifyUIOnChanges = CommandLine.FindSwitch("verifyDnPUI") != null;
		}

		/// <summary>
		/// Re-adds the listener only when it is missing, such as after Shutdown, so repeated calls
		/// do not register duplicates.
		/// </summary>
		public void Init()
		{
			if (mEventListener == null)
			{
				mEventListener = EventTracker.AddListener(EventTypeId.kEventSimSelected, new ProcessEventDelegate(this.OnSelectedSimChanged));
			}
			if (DreamsAndPromisesManager.ActiveDreamsAndPromisesManager != null)
			{
				DreamsAndPromisesManager.ActiveDreamsAndPromisesManager.Refresh();
			} else
			{
				ClearUI();
			}
		}

		public void Shutdown()
		{
			RemoveSelectionListener();
			// Runs after the listener is gone, so no selection event can refill the interface
			// afterwards.
			ClearUI();
		}

		private void RemoveSelectionListener()
		{
			if (mEventListener != null)
			{
				EventTracker.RemoveListener(mEventListener);
				mEventListener = null;
			}
		}

        private ListenerAction OnSelectedSimChanged(Event e)
        {
            if (DreamsAndPromisesManager.ActiveDreamsAndPromisesManager != null)
            {
                DreamsAndPromisesManager.ActiveDreamsAndPromisesManager.Refresh();
            }
            else
            {
                ClearUI();
            }

            // Keep leaves the listener registered for later selection changes.
            return ListenerAction.Keep;
        }

        EventListener mEventListener;

		#endregion

		#region Internal data/parameters

        private bool IsDreamOnActiveSim(IDreamAndPromise dream)
        {
			ActiveDreamNode node = dream as ActiveDreamNode;
			// Compares the owner's manager by reference with the active one; a node without an
			// owner counts as not on the active Sim.
			return ((node != null) && (node.Owner != null) && (node.Owner.DreamsAndPromisesManager == DreamsAndPromisesManager.ActiveDreamsAndPromisesManager));
		}

		#endregion
	}
}
