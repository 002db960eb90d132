/*
 * Holds the shared state and behaviour of every time statue: which statue type an instance stands
 * for, who holds its record, and the icon and image keys shown in the UI. Subclasses register
 * listeners in AddEventListeners, decide when a Sim qualifies, and call MakeSimBreakTheRecord.
 * That method stores the new holder, raises the gained-statue event and notifies the player. The
 * UI reads name, description, perk and inscription through ITimeStatueUiData, and each of these
 * goes through GetCurrentRecordHolderDescription, which creates a holder first if mRecordHolderId
 * is zero.
 */
using System;
using System.Text;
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
    [Persistable]
    public abstract class TimeStatueRecordData : ITimeStatueUiData
    {
        public abstract void AddEventListeners();

        public abstract void RemoveEventListeners();

        /// <summary>
        /// The holder id is set and the event is sent in every world. The notification and the
        /// holographic time traveler are skipped in the future world.
        /// </summary>
        public virtual void MakeSimBreakTheRecord(Sim sim)
        {
            mRecordHolderId = sim.SimDescription.SimDescriptionId;
            EventTracker.SendEvent(new TimeStatueEvent(EventTypeId.kGainedTimeStatue, sim, null, mType));
            if (!GameUtils.IsFutureWorld())
            {
                string recordStringKey = "";
                // Maps each statue type to its achievement message key. The message is localized
                // with the winner's gender and takes the winner as its argument, and it is shown
                // only if the winner is selectable.
                switch (mType)
                {
                    case TimeStatueType.Entertainer:
                        recordStringKey = "Gameplay/Socializing/TimeStatues:AchievedTimeStatueEntertainer";
                        break;
                    case TimeStatueType.ParentOfRobotics:
                        recordStringKey = "Gameplay/Socializing/TimeStatues:AchievedTimeStatueParentOfRobotics";
                        break;
                    case TimeStatueType.Philanthropist:
                        recordStringKey = "Gameplay/Socializing/TimeStatues:AchievedTimeStatuePhilanthropist";
                        break;
                    case TimeStatueType.TimeKeeper:
                        recordStringKey = "Gameplay/Socializing/TimeStatues:AchievedTimeStatueTimeKeeper";
                        break;
                    case TimeStatueType.Trendsetter:
                        recordStringKey = "Gameplay/Socializing/TimeStatues:AchievedTimeStatueTrendsetter";
                        break;
                }
                Sims3.UI.StyledNotification.NotificationStyle style = Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive;
                string text = Localization.LocalizeString(sim.IsFemale, recordStringKey, new Object[] { sim });
                sim.ShowTNSIfSelectable(text, style, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
                if (TimeTraveler.Instance.mTimeTravelerSocial == "")
                {
                    TimeTravelerSituation.SendHolographicTimeTravelerToSim(sim, "Time Statue Achieved", mType);
                }
            }
        }

        /// <summary>
        /// Returns the raw id without creating a holder, so the result can be zero. The subclasses'
        /// holder checks compare against this same field.
        /// </summary>
        public ulong GetCurrentRecordHolderId()
        {
            return mRecordHolderId;
        }

        /// <summary>
        /// Creating a holder first means there is normally an id to look up. The result can still
        /// be null if no mini description is found for that id.
        /// </summary>
        public IMiniSimDescription GetCurrentRecordHolderDescription()
        {
            CreateRandomRecordHolderIfNecessary();
            IMiniSimDescription result = SimDescription.GetIMiniSimDescription(mRecordHolderId);
            return result;
        }

        /// <summary>
        /// The random holder is an adult of random gender from the current world, with random
        /// traits and names, and is added to the NPC household. It stays holder until
        /// MakeSimBreakTheRecord replaces it.
        /// </summary>
        protected virtual void CreateRandomRecordHolderIfNecessary()
        {
            if (mRecordHolderId == 0uL)
            {
                WorldName currentWorld = GameUtils.GetCurrentWorld();
                SimDescription simDesc = Genetics.MakeSim(CASAgeGenderFlags.Adult, RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female, currentWorld, 4u);
                Genetics.AssignRandomTraits(simDesc);
                simDesc.FirstName = SimUtils.GetRandomGivenName(simDesc.IsMale, currentWorld);
                simDesc.LastName = SimUtils.GetRandomFamilyName(currentWorld);
                CAS.Household.NpcHousehold.Add(simDesc);
                mRecordHolderId = simDesc.SimDescriptionId;
            }
        }

        public string GetStatueName()
        {
            // The grammatical gender of the name follows the record holder.
            return Localization.LocalizeString(GetCurrentRecordHolderDescription().IsFemale, "Gameplay/Systems/TimeTravel/StatueRecords:" + mType.ToString() + "Name", new Object[0]);
        }

        public ResourceKey GetStatueIcon()
        {
            return mStatueIcon;
        }

        public ResourceKey GetStatueImage()
        {
            return mStatueImage;
        }

        /// <summary>
        /// The string's gender follows the passed description. The holder and the caption of the
        /// holder's home world are the format arguments.
        /// </summary>
        public virtual string GetStatueDescription(IMiniSimDescription desc)
        {
            WorldFileMetadata worldFileMetadata = new WorldFileMetadata();
            worldFileMetadata.mWorldFile = GetCurrentRecordHolderDescription().HomeWorld.ToString();
            Responder.Instance.MainMenuModel.GetWorldFileDetails(ref worldFileMetadata);
            return Localization.LocalizeString(desc.IsFemale, kStringKeyPrefix + mType.ToString() + "Desc", new Object[]
            {
                GetCurrentRecordHolderDescription(),
                worldFileMetadata.mCaption
            });
        }

        /// <summary>
        /// Subclasses with a threshold override this to pass that threshold as a format argument.
        /// </summary>
        public virtual string GetStatueRequirements()
        {
            return Localization.LocalizeString(kStringKeyPrefix + mType.ToString() + "Reqs", new Object[0]);
        }

        /// <summary>
        /// Uses the same format arguments as the description, but the string is localized without a
        /// gender.
        /// </summary>
        public string GetStatuePerk()
        {
            WorldFileMetadata worldFileMetadata = new WorldFileMetadata();
            worldFileMetadata.mWorldFile = GetCurrentRecordHolderDescription().HomeWorld.ToString();
            Responder.Instance.MainMenuModel.GetWorldFileDetails(ref worldFileMetadata);
            return Localization.LocalizeString(kStringKeyPrefix + mType.ToString() + "Perk", new Object[]
            {
                GetCurrentRecordHolderDescription(),
                worldFileMetadata.mCaption
            });
        }

        /// <summary>
        /// Produces the statue name, a comma and a space, then the holder's full name.
        /// </summary>
        public string GetStatueInscription()
        {
            StringBuilder inscription = new StringBuilder();
            inscription.Append(GetStatueName());
            inscription.Append(", ");
            inscription.Append(GetCurrentRecordHolderDescription().FullName);
            return inscription.ToString();
        }

        IMiniSimDescription ITimeStatueUiData.GetCurrentRecordHolder()
        {
            return GetCurrentRecordHolderDescription();
        }

        /// <summary>
        /// Returns true only when the guid resolves to a Sim who shares a household with the
        /// holder. Calling it may create a random holder as a side effect.
        /// </summary>
        public bool IsRecordHolderHouseholdMember(Sims3.SimIFace.ObjectGuid simId)
        {
            IMiniSimDescription recordHolderDesc = GetCurrentRecordHolderDescription();
            Sim sim = GameObject.GetObject<Sim>(simId);
            if (sim != null && recordHolderDesc != null)
            {
                if (sim.SimDescription.IsMemberOfMyHousehold(recordHolderDesc))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the current lot of the first placed statue of this type that the query finds, or
        /// the invalid guid if none is placed.
        /// </summary>
        public ObjectGuid GetStatueLotObjectGuid()
        {
            foreach (ITimeStatue timeStatue in Queries.GetObjects<ITimeStatue>())
            {
                if (timeStatue.GetTimeStatueType() == mType)
                {
                    return ((IGameObject)timeStatue).LotCurrent.ObjectId;
                }
            }
            return Sims3.SimIFace.ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// Builds the same key that GetStatueName localizes, without needing an instance.
        /// </summary>
        public static string GetStatueNameKey(TimeStatueType type)
        {
            return "Gameplay/Systems/TimeTravel/StatueRecords:" + type.ToString() + "Name";
        }

        /// <summary>
        /// Returns a medium thumbnail of the icon held in the service's record data for the type.
        /// It returns the invalid key when the service has no data for that type.
        /// </summary>
        public static Sims3.SimIFace.ThumbnailKey GetStatueThumbnail(TimeStatueType type)
        {
            TimeStatueRecordData statueData = CauseEffectService.GetTimeStatueData(type);
            if (statueData != null)
            {
                ResourceKey imageKey = statueData.GetStatueIcon();
                return new Sims3.SimIFace.ThumbnailKey(imageKey, ThumbnailSize.Medium);
            }
            return ThumbnailKey.kInvalidThumbnailKey;
        }

        protected static string kStringKeyPrefix = "Gameplay/Systems/TimeTravel/StatueRecords:";

        protected TimeStatueType mType;

        /// <summary>
        /// Zero means no holder; otherwise this is the current holder's SimDescriptionId.
        /// </summary>
        protected ulong mRecordHolderId;

        protected ResourceKey mStatueIcon = ResourceKey.kInvalidResourceKey;

        protected ResourceKey mStatueImage = ResourceKey.kInvalidResourceKey;
    }
}
