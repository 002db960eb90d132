/*
 * A house party variant in which a host in the political career collects campaign donations from
 * departing guests. When a guest who is not selectable leaves, a donation is computed from that
 * guest's hosted mood plus the liking on their relationship with the host. It is scaled by a
 * tunable, raised further when the host owns an open bar tab on the lot, then paid through the
 * political career's donation call. Each amount is stored per guest for the leaving message and
 * added to a total shown in the end-of-party notification.
 */
namespace Sims3.Gameplay.Situations
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Careers;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Objects.Electronics;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.Miscellaneous;
    using Sims3.Gameplay.Objects.Entertainment;
    using Sims3.Gameplay.Objects.Gardening;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Rewards;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Utilities;
    using Sims3.Gameplay.Services;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.RealEstate;
    using Sims3.Gameplay.Situations;
    using Sims3.Gameplay.Skills;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.UI;
    using System;
    using System.Collections.Generic;

    public class CampaignFundraiser : HouseParty
    {
        // Fields
        [Tunable, TunableComment("Tunable party parameters")]
        private static PartyParams kCampaignFundraiserParams = new PartyParams();
        /// <summary>
        /// Applied to mood plus liking, so with a multiplier of 1 a score of 70 yields a 70
        /// donation.
        /// </summary>
        [Tunable, TunableComment("The ratio from party score (0 to 200) to money received")]
        private static float kScoreToMoneyMultiplier = 1f;
        [Tunable, TunableComment("Range:  0+  Description:  When the campaign fundraiser has an open bar, apply this multiplier")]
        private static float kOpenBarMultiplier = 1.15f;
        /// <summary>
        /// Running sum of every recorded donation; read only by the end-of-party notification.
        /// </summary>
        private float mTotalCampaignContributions;
        /// <summary>
        /// Donation per guest keyed by object id; created by the parameterized constructor.
        /// </summary>
        private Dictionary<ObjectGuid, float> mContributionsPerPerson;

        // Methods
        public CampaignFundraiser()
        {
        }

        public CampaignFundraiser(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime) : base(lot, host, guests, clothingStyle, startTime)
        {
            this.mContributionsPerPerson = new Dictionary<ObjectGuid, float>();
            this.SetTopic();
        }

        public override string LeavingMessage(Sim sim)
        {
            string leavingMessage = base.LeavingMessage(sim);
            if (this.PoliticalCareer != null)
            {
                float num;
                // A guest with no entry leaves num at 0, so no donation line is appended.
                this.mContributionsPerPerson.TryGetValue(sim.ObjectId, out num);
                if (num > 0f)
                {
                    string str2 = Localization.LocalizeString(sim.IsFemale, "Gameplay/Notifications/Party:GuestDonation", new object[] { num });
                    return leavingMessage + "\n\n" + str2;
                }
            }
            return leavingMessage;
        }

        public override void OnSimGoingHome(Sim sim)
        {
            if (!sim.IsSelectable && (this.PoliticalCareer != null))
            {
                Relationship relationship = Relationship.Get(this.Host, sim, true);
                // Example: hosted mood 40 plus liking 30 gives 70, which rounds to 70 at the
                // default multiplier.
                float num = this.GetSimHostedMood(sim) + relationship.LTR.Liking;
                // Math.Round with zero digits rounds midpoints to the even neighbour, so 70.5
                // becomes 70.
                int maxValue = (int)Math.Round((double)(num * kScoreToMoneyMultiplier), 0);
                // A zero or negative score produces no donation and no record for this guest.
                if (maxValue > 0)
                {
                    if (Bartending.OwnsOpenTab(this.Host, this.Lot))
                    {
                        // The bar bonus is applied after rounding and the cast truncates, so 70
                        // becomes 80 rather than 80.5.
                        maxValue = (int)(maxValue * kOpenBarMultiplier);
                    }
                    Sims3.Gameplay.Careers.Political.CampaignDonation(this.Host, sim, maxValue, false);
                    // The same amount goes into the per-guest record and the running total,
                    // keeping the two consistent.
                    this.mContributionsPerPerson.Add(sim.ObjectId, (float)maxValue);
                    this.mTotalCampaignContributions += maxValue;
                }
            }
            // Buff cleanup runs for every departing guest, whether or not a donation was made.
            base.OnGoingHomeBuffCleanup(sim);
        }

        public override PartyParams GetParams()
        {
            return kCampaignFundraiserParams;
        }

        /// <summary>
        /// Chooses the base message from the party outcome and, for political hosts, appends the
        /// total collected.
        /// </summary>
        public override void ShowPartyEndTNS(Party.PartyOutcomes partyResult)
        {
            string identifier;
            switch (partyResult)
            {
                case Party.PartyOutcomes.kBadParty:
                    identifier = Localization.LocalizeString(this.Host.IsFemale, "Gameplay/Notifications/Party:BadParty", new object[] { this.Host.SimDescription });
                    break;

                case Party.PartyOutcomes.kGoodParty:
                    identifier = Localization.LocalizeString(this.Host.IsFemale, "Gameplay/Notifications/Party:GoodParty", new object[] { this.Host.SimDescription });
                    break;

                default:
                    identifier = Localization.LocalizeString(this.Host.IsFemale, "Gameplay/Notifications/Party:NormalParty", new object[] { this.Host.SimDescription });
                    break;
            }
            if (this.PoliticalCareer != null)
            {
                // The host's description and the float total are passed as arguments to the
                // localized campaign text.
                identifier = identifier + "\r\n" + Localization.LocalizeString(this.Host.IsFemale, "Gameplay/Notifications/Party:CampaignCont", new object[] { this.Host.SimDescription, this.mTotalCampaignContributions });
            }
            StyledNotification.Format format = new StyledNotification.Format(identifier, ObjectGuid.InvalidObjectGuid, this.Host.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
            StyledNotification.Show(format, "w_party");
        }

        private void SetTopic()
        {
            // Gives the host a campaign donation conversation topic for the length of the party.
            ActiveTopic.AddToSim(this.Host, "Campaign Donation");
        }

        // Properties
        private Sims3.Gameplay.Careers.Political PoliticalCareer
        {
            get
            {
                // This is null when the host is not in the political career, which disables every
                // donation step above.
                return (base.Host.Occupation as Sims3.Gameplay.Careers.Political);
            }
        }
    }
}
