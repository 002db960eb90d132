/*
 * Awards the Time Keeper time statue to a Sim older than a teen who has triggered all futures and
 * whose liking toward the time traveler has reached the score of the time-traveler-friend
 * relationship level. AddEventListeners registers OnFutureChangedListener, which runs that check
 * on every future-world change. When no one holds the record, this class makes the time traveler
 * the default holder. Its MakeSimBreakTheRecord override gives the winner a remote object before
 * the shared award steps run.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Dialogs;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.TimeTravel
{
    public class TimeKeeperRecordData : TimeStatueRecordData
    {
        [Tunable]
        public static string kTimeStatueIconPngName = "Time_Almanac_Statue01";

        [Tunable]
        public static string kTimeStatueImagePngName = "Time_Almanac_Statue01";

        public TimeKeeperRecordData()
        {
            mType = TimeStatueType.TimeKeeper;
            mStatueIcon = ResourceKey.CreatePNGKey(kTimeStatueIconPngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
            mStatueImage = ResourceKey.CreatePNGKey(kTimeStatueImagePngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
        }

        public override void AddEventListeners()
        {
            mFutureChangeListener = EventTracker.AddListener(EventTypeId.kFutureWorldChanged, OnFutureChangedListener);
        }

        public override void RemoveEventListeners()
        {
            EventTracker.RemoveListener(mFutureChangeListener);
            mFutureChangeListener = null;
        }

        /// <summary>
        /// The threshold is the Score of the TimeTravelerFriend relationship data. It is compared
        /// with the Sim's current liking toward the traveler, who is found through the
        /// cause-and-effect service. Nothing is awarded when the service, the traveler's mini
        /// description or the relationship between the two is missing.
        /// </summary>
        private ListenerAction OnFutureChangedListener(Event e)
        {
            Sim sim = e.Actor as Sim;
            if (!(sim == null || sim.SimDescription.TeenOrBelow || sim.SimDescription.SimDescriptionId == mRecordHolderId || !CauseEffectService.HasSimTriggeredAllFutures(sim.SimDescription.SimDescriptionId)))
            {
                int level = LTRData.Get(LongTermRelationshipTypes.TimeTravelerFriend).Score;
                if (CauseEffectService.GetInstance() != null)
                {
                    ulong timeTravelerId = CauseEffectService.GetInstance().GetTimeTravelerSimID();
                    IMiniSimDescription timeTraveler = SimDescription.GetIMiniSimDescription(timeTravelerId);
                    if (timeTraveler != null)
                    {
                        IMiniRelationship rel = sim.SimDescription.GetMiniRelationship(timeTraveler);
                        if (rel != null)
                        {
                            if (rel.CurrentLTRLiking >= level)
                            {
                                MakeSimBreakTheRecord(sim);
                            }
                        }
                    }
                }
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// The default holder is the time traveler. When none exists yet, one is made and packed up
        /// to its mini description, which the service unpacks when the traveler is next requested.
        /// </summary>
        protected override void CreateRandomRecordHolderIfNecessary()
        {
            // With no holder set there are three outcomes. If there is no traveler yet, a new one
            // is requested and becomes holder. If an existing traveler resolves to a mini
            // description, it becomes holder and the method returns. Otherwise, including when the
            // service is missing, the base class makes a random adult.
            if (mRecordHolderId == 0uL)
            {
                CauseEffectService service = CauseEffectService.GetInstance();
                if (service != null)
                {
                    ulong timeTravelerId = service.GetTimeTravelerSimID();
                    if (timeTravelerId == 0uL)
                    {
                        SimDescription travelerDesc = service.RequestTimeTravelerSimDesc(null);
                        mRecordHolderId = travelerDesc.SimDescriptionId;
                        travelerDesc.PackUpToMiniSimDescription();
                    }
                    else if (SimDescription.GetIMiniSimDescription(timeTravelerId) != null)
                    {
                        mRecordHolderId = timeTravelerId;
                        return;
                    }
                }
                // After the first branch mRecordHolderId is no longer zero, so this call does
                // nothing there; it only creates a random holder in the fallback cases.
                base.CreateRandomRecordHolderIfNecessary();
            }
        }

        /// <summary>
        /// The remote is created out of the world and added to the winner's inventory only when
        /// creation succeeds. The base award steps run whether or not it was added.
        /// </summary>
        public override void MakeSimBreakTheRecord(Sim sim)
        {
            IGameObject obj = GlobalFunctions.CreateObject("causeAndEffectRemote", ProductVersion.EP11, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null);
            if (!(obj is FailureObject) && obj != null)
            {
                sim.Inventory.TryToAdd(obj);
            }
            base.MakeSimBreakTheRecord(sim);
        }

        private EventListener mFutureChangeListener;
    }
}
