/*
 * Carries one sim's pass through a portal object between two rooms on a lot to event handlers,
 * which can mark that passage locked or discouraged on the shared instance.
 */
using System;

using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Core
{
	public class PortalPlanEventArgs : EventArgs
	{
        public PortalPlanEventArgs(Sim actor, GameObject portalObject, Lot lot, int roomFrom, int roomTo, bool initialLockedSetting)
        {
            mbLocked = initialLockedSetting;
            mActor = actor;
            mPortalObject = portalObject;
            mRoomFrom = roomFrom;
            mRoomTo = roomTo;
            mLot = lot;
            // Discouraged always starts false; only Locked takes an initial value from the caller.
            mbDiscouraged = false;
        }

		public Lot Lot
		{
			get { return mLot; }
		}
		public int RoomFrom
		{
			get { return mRoomFrom; }
		}
		public int RoomTo
		{
			get { return mRoomTo; }
		}

		public Sim Actor
		{
			get { return mActor; }
		}
		public GameObject PortalObject
		{
			get { return mPortalObject; }
		}

		/// <summary>
		/// Locked and Discouraged are the only writable members, so they are how handlers report
		/// back to whoever raised the event.
		/// </summary>
		public bool Locked
		{
			get { return mbLocked; }
            set { mbLocked = value; }
		}
        public bool Discouraged
        {
            get { return mbDiscouraged; }
            set { mbDiscouraged = value; }
        }

        private bool mbLocked;
        private int mRoomFrom;
        private int mRoomTo;
        private Sim mActor;
        private GameObject mPortalObject;
        private Lot mLot;
        private bool mbDiscouraged;
	}
}
