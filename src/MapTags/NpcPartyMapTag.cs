/*
 * Tags an NPC party on the map by placing the tag on the party's lot, with a tag type chosen from
 * the party type so each kind of party gets its own render target. The party object is kept for
 * the life of the tag. The host, clothing, start time and celebrity properties read from it on
 * every call. Each property checks for a missing party, and the host-based ones also check for a
 * missing host; in those cases they return an invalid guid, an empty string or zero.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.MapTags
{
    public class NpcPartyMapTag : MapTag, INpcPartyMapTag
    {
        /// <summary>
        /// Stays null only when the protected constructor is used; the public one always sets it.
        /// </summary>
        private NpcParty mNpcParty;

        protected NpcPartyMapTag() { }

        /// <summary>
        /// npcParty must not be null, because its Lot is read for the base constructor before the
        /// body runs.
        /// </summary>
        public NpcPartyMapTag(NpcParty npcParty, Sim owner)
            : base(npcParty.Lot, owner)
        {
            mNpcParty = npcParty;

            // Depending on the type of party, the map tag will have a unique icon.
            // The type will decide the map tag type, each type needs to have a unique 
            // render target.
            switch (npcParty.GetPartyType)
            {
                // The player and NPC versions of each party type share one tag type; for example,
                // Bonfire and NPCBonfire both give MapTagPartyBonfire.
                case Party.PartyType.JuiceKeggerParty:
                case Party.PartyType.NPCJuiceKeggerParty:
                    {
                        mType = MapTagType.MapTagPartyJuice;
                        break;
                    }

                case Party.PartyType.Bonfire:
                case Party.PartyType.NPCBonfire:
                    {
                        mType = MapTagType.MapTagPartyBonfire;
                        break;
                    }

                case Party.PartyType.MasqueradeBall:
                case Party.PartyType.NPCMasqueradeBall:
                    {
                        mType = MapTagType.MapTagPartyMasquerade;
                        break;
                    }

                case Party.PartyType.TailgatingParty:
                case Party.PartyType.NPCTailgatingParty:
                    {
                        mType = MapTagType.MapTagPartyTailgate;
                        break;
                    }

                case Party.PartyType.VictoryParty:
                case Party.PartyType.NPCVictoryParty:
                    {
                        mType = MapTagType.MapTagPartyVictory;
                        break;
                    }

                case Party.PartyType.VideoGameLan:
                case Party.PartyType.NPCVideoGameLan:
                    {
                        mType = MapTagType.MapTagPartyVideo;
                        break;
                    }

                // Any party type not listed above gets the plain MapTagParty type.
                default:
                    mType = MapTagType.MapTagParty;
                    break;
            }
        }

        public ObjectGuid HostGuid
        {
            get
            {
                if (mNpcParty != null)
                {
                    // The host is fetched fresh from the party on each read, not cached in the
                    // tag.
                    Sim host = mNpcParty.Host;
                    if (host != null)
                    {
                        return host.ObjectId;
                    }
                }
                return ObjectGuid.InvalidObjectGuid;
            }
        }

        public string HostName
        {
            get
            {
                if (mNpcParty != null)
                {
                    Sim host = mNpcParty.Host;
                    if (host != null)
                    {
                        // The host's gender selects the string variant, and the host Sim is passed
                        // as the string's parameter.
                        return Localization.LocalizeString(host.IsFemale, "Gameplay/MapTags/NpcPartyMapTag:Host", host);
                    }
                }
                return string.Empty;
            }
        }

        public string ClothingStyle
        {
            get
            {
                if (mNpcParty != null)
                {
                    // The party supplies the clothing style text, which is inserted into the
                    // Clothing string.
                    string sourceLocalizationKey = mNpcParty.GetLocalizedClothingStyle();
                    return Localization.LocalizeString("Gameplay/MapTags/NpcPartyMapTag:Clothing", sourceLocalizationKey);
                }
                return string.Empty;
            }
        }

        public string StartTime
        {
            get
            {
                if (mNpcParty != null)
                {
                    // The party's StartTime is passed as the parameter of the Time string.
                    return Localization.LocalizeString("Gameplay/MapTags/NpcPartyMapTag:Time", mNpcParty.StartTime);
                }
                return string.Empty;
            }
        }

        public uint CelebrityLevel
        {
            get
            {
                if (mNpcParty != null)
                {
                    Sim host = mNpcParty.Host;
                    if (host != null)
                    {
                        // Returns the host's CelebrityManager level; 0 is returned when there is
                        // no party or no host.
                        return host.CelebrityManager.Level;
                    }
                }
                return 0;
            }
        }
    }
}
