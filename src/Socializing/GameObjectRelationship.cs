/*
 * Base for a relationship between one sim and a non-sim game object, tracked as a single liking
 * value that subclasses initialize, boost and decay. The constructor wraps the object through
 * GetNewDescription, seeds the liking, stamps the time and subscribes to the object's disposal.
 * When the object is disposed, the relationship removes itself from the sim's list. CurrentLTR and
 * CurrentLTRLiking apply decay before reading the liking, and the romance, enemy and trait members
 * of IMiniRelationship answer as empty or false.
 */
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Socializing
{
    [Persistable]
    public abstract class GameObjectRelationship : IMiniRelationship
    {
        protected SimDescription mSimDesc;
        protected GameObjectDescription mGameObjectDesc;
        /// <summary>
        /// The only relationship score; CurrentLTR maps it onto friendship tiers.
        /// </summary>
        protected float mLiking;
        /// <summary>
        /// Set to the creation time here and not read again by the base class; subclasses' decay
        /// logic has access to it.
        /// </summary>
        protected DateAndTime mLastUpdate;

        protected abstract GameObjectDescription GetNewDescription(IGameObject gameObject);
        protected abstract void InitializeLiking(IGameObject gameObject);
        public abstract void BoostLtr(float ltrDelta);
        protected abstract void UpdateLtrDecay();

        public GameObjectDescription GameObjectDescription
        {
            get { return mGameObjectDesc; }
        }

        protected GameObjectRelationship()
        { }

        /// <summary>
        /// The description is built before InitializeLiking runs, and both abstract calls execute
        /// before any derived constructor body.
        /// </summary>
        public GameObjectRelationship(SimDescription simDesc, IGameObject gameObject)
        {
            mSimDesc = simDesc;
            mGameObjectDesc = GetNewDescription(gameObject);
            InitializeLiking(gameObject);
            mLastUpdate = SimClock.CurrentTime();

            gameObject.ObjectDisposed += GameObjectDisposed;

            (Responder.Instance.HudModel as HudModel).OnRelationshipChanged();
        }

        /// <summary>
        /// Handles the disposal of any IGameObject despite the parameter name. The list is set to
        /// null once it is empty, and the HUD is refreshed only when a list existed.
        /// </summary>
        private void GameObjectDisposed(IGameObject vehicle)
        {
            List<GameObjectRelationship> rels = mSimDesc.GameObjectRelationships;
            if (rels != null)
            {
                rels.Remove(this);
                if (rels.Count == 0)
                {
                    mSimDesc.GameObjectRelationships = null;
                }

                (Responder.Instance.HudModel as HudModel).OnRelationshipChanged();
            }
        }

        /// <summary>
        /// Unlike the disposal handler, this leaves an empty list in place and sends no HUD update.
        /// </summary>
        protected virtual void RemoveRelationship()
        {
            mSimDesc.GameObjectRelationships.Remove(this);
        }

        public string GetDebugTextForRomanceVisibility(ulong simDescriptionId)
        {
            return null;
        }

        public void SetRomanceToCheating(ulong cheaterSimDescriptionId)
        {
            return;
        }

        public bool TryGetActiveRomanceStartTime(out long startTime)
        {
            startTime = 0;
            return false;
        }

        public float RomanceVisibilityPoints
        {
            get { return 0; }
        }

        public void CleanSlate(ulong simDescriptionId)
        { }

        public bool AreRoommates()
        {
            return false;
        }

        public bool IsPetRelationship
        {
            get { return false; }
        }

        public bool IsPetToPetRelationship
        {
            get { return false; }
        }

        /// <summary>
        /// Tiers after decay: below 15 is Stranger, below 30 Friend, below 50 GoodFriend, below 80
        /// BestFriend, otherwise BestFriendsForever. For example, a liking of 40 gives GoodFriend,
        /// and 80 gives BestFriendsForever.
        /// </summary>
        public LongTermRelationshipTypes CurrentLTR
        {
            get
            {
                UpdateLtrDecay();

                if (mLiking < 15f)
                {
                    return LongTermRelationshipTypes.Stranger;
                }
                else if (mLiking < 30f)
                {
                    return LongTermRelationshipTypes.Friend;
                }
                else if (mLiking < 50f)
                {
                    return LongTermRelationshipTypes.GoodFriend;
                }
                else if (mLiking < 80f)
                {
                    return LongTermRelationshipTypes.BestFriend;
                }
                else
                {
                    return LongTermRelationshipTypes.BestFriendsForever;
                }
            }
        }

        public float CurrentLTRLiking
        {
            get
            {
                UpdateLtrDecay();
                return mLiking;
            }
        }

        public bool AreAttracted
        {
            get { return false; }
        }

        public bool AreRomantic()
        {
            return false;
        }

        public bool WasRomantic()
        {
            return false;
        }

        /// <summary>
        /// Uses the same 15 cutoff as the Friend tier, but reads mLiking as stored without calling
        /// UpdateLtrDecay first.
        /// </summary>
        public bool AreFriends()
        {
            return mLiking >= 15f;
        }

        public bool AreEnemies()
        {
            return false;
        }

        public int KnownTraitsCount(IMiniSimDescription s)
        {
            return 0;
        }

        public bool KnownTraitsContains(IMiniSimDescription s, ulong traitName)
        {
            return false;
        }

        public bool HasInteractionBitSet(ulong bit)
        {
            return false;
        }

        public ulong GetOtherSimDescriptionId(IMiniSimDescription d)
        {
            return 0;
        }
    }
}
