using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Socializing
{
    [Persistable]
    public class ReputationStatistics : IExportableContent
    {
        #region Export Guids

        /// <summary>
        /// These keys identify each field in the saved stream. Changing one makes older saves load
        /// that field as its default.
        /// </summary>
        private const uint kHashReputation = 0xAE91A95;
        private const uint kHashNumberOfRomanticBetrayals = 0xAE91A96;
        private const uint kHashLongestRomanceSimDescriptionId = 0xAE91A97;
        private const uint kHashLongestRomanceSimDays = 0xAE91A98;
        private const uint kHashNumberOfCheatingRelationships = 0xAE91A99;

        #endregion // Export Guids

        #region Fields

        private Reputation mReputation;         // Current Sim's reputation
        private int mNumberOfRomanticBetrayals; // Total number of times Sim flirted or got married
        private int mNumberOfCheatingRelationships; // Total number of love interests or spouses to flirt or marry
        private ulong mLongestRomanceSimDescriptionId;
        private float mLongestRomanceSimDays;

        #endregion // Fields

        /// <summary>
        /// C'Tor
        /// </summary>
        public ReputationStatistics()
        {
            // Set all the fields to their default values
            SetDefaultValues();
        }

        #region Properties

        /// <summary>
        /// Reputation of the current Sim
        /// </summary>
        public Reputation Reputation
        {
            get { return mReputation; }
        }

        /// <summary>
        /// Number of times the current Sim flirted or got married
        /// </summary>
        public int NumberOfRomanticBetrayals
        {
            get { return mNumberOfRomanticBetrayals; }
        }

        /// <summary>
        /// Number of unique Sims that the current Sim flirted or got married
        /// </summary>
        public int NumberOfCheatingsRelationships
        {
            get { return mNumberOfCheatingRelationships; }
        }

        /// <summary>
        /// SimDescriptionId of the Sim this Sim stayed happily engaged or married for the longest.
        /// </summary>
        public ulong LongestRomanceSimDescriptionId
        {
            get { return mLongestRomanceSimDescriptionId; }
        }

        /// <summary>
        /// Number of days this Sim stayed happily engaged or married to their longest engagee or spouse.
        /// </summary>
        public int LongestRomanceSimDays
        {
            // The stored value is fractional days, and the cast drops the fraction, so 12.9 days
            // reads as 12.
            get { return (int)mLongestRomanceSimDays; }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Export the content to the Persistable set for this object
        /// </summary>
        /// <param name="resKeyTable">The resource key table that's being exported to</param>
        /// <param name="objIdTable">The object id table that's being exported to</param>
        /// <param name="writer">The writer stream to export data to</param>
        /// <returns>True if the conent was exported, false if an error occurred</returns>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // Export the reputation
            writer.WriteInt16(kHashReputation, (Int16)this.mReputation);

            // Export the number of romantic betrayals
            writer.WriteInt32(kHashNumberOfRomanticBetrayals, this.mNumberOfRomanticBetrayals);

            // Export the longest romance Sim description.
            writer.WriteUint64(kHashLongestRomanceSimDescriptionId, this.mLongestRomanceSimDescriptionId);

            // Export the amount of time spent in a longest romance.
            writer.WriteFloat(kHashLongestRomanceSimDays, this.mLongestRomanceSimDays);

            // Export the number of cheating relationships
            writer.WriteInt32(kHashNumberOfCheatingRelationships, this.mNumberOfCheatingRelationships);

            return true;
        }

        /// <summary>
        /// Import the content to the Persistable set for this object
        /// </summary>
        /// <param name="resKeyTable">The resource key table that's being imported from</param>
        /// <param name="objIdTable">The object id table that's being imported from</param>
        /// <param name="reader">The reader stream to read data from</param>
        /// <returns>True if the conent was imported, false if an error occurred</returns>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // Import the reputation
            short reputation;
            // When the key is missing, 0 is used. The cast assumes the reputation enum defines 0
            // as a valid member.
            reader.ReadInt16(kHashReputation, out reputation, (Int16)0);
            // Import sets the field directly, so no event fires and no buffs or effectiveness are
            // changed on load.
            this.mReputation = (Reputation) reputation;

            // Import the number of romantic betrayals
            reader.ReadInt32(kHashNumberOfRomanticBetrayals, out this.mNumberOfRomanticBetrayals, 0);

            // Import the longest romance Sim description.
            reader.ReadUint64(kHashLongestRomanceSimDescriptionId, out this.mLongestRomanceSimDescriptionId, 0);

            // Import the longest romance days.
            reader.ReadFloat(kHashLongestRomanceSimDays, out this.mLongestRomanceSimDays, 0);

            // Import the number of cheating relationships
            reader.ReadInt32(kHashNumberOfCheatingRelationships, out this.mNumberOfCheatingRelationships, 0);

            return true;
        }

        /// <summary>
        /// This will set the reputation value.
        /// </summary>
        /// <param name="simDescription">Sim's description</param>
        /// <param name="newReputation">New reputation value</param>
        public void SetReputation(SimDescription simDescription, Reputation newReputation)
        {
            // Setting the same reputation again does nothing: no event fires and no buffs or
            // effectiveness change, so repeated calls are harmless.
            if (newReputation == this.mReputation)
            {
                return;
            }

            // Kept so that the effectiveness bonuses granted by the previous reputation can be
            // removed after the new ones are added.
            Reputation oldReputation = mReputation;

            // Set the reputation
            this.mReputation = newReputation;

            bool reputationFaithfulBuffNeeded = false;
            bool reputationEternallyFaithfulBuffNeeded = false;

            // Stays null for Faithful, EternallyFaithful and any reputation without a bonus track,
            // so no effectiveness is added for them.
            SocialManager.SocialEffectiveness[] incresedEffectiveness = null;

            // Determine what buffs we need to add
            switch (this.mReputation)
            {
                case Reputation.Faithful:
                    reputationFaithfulBuffNeeded = true;
                    break;
                case Reputation.EternallyFaithful:
                    reputationEternallyFaithfulBuffNeeded = true;
                    break;
                case Reputation.Manipulator:
                case Reputation.Casanova:
                    incresedEffectiveness = RomanceVisibilityState.kRomancerReputationTrackIncreasedSocialEffectiveness;
                    break;
                case Reputation.Player:                
                case Reputation.DonJuan:
                    incresedEffectiveness = RomanceVisibilityState.kExperiencedReputationTrackIncreasedSocialEffectiveness;
                    break;
            }

            // Send notification about reputation update

            Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new ReputationEvent(this.mReputation, simDescription));

            // Get the Sim
            Sim sim = simDescription.CreatedSim;
            // With no created Sim the new reputation is stored but its buffs and effectiveness are
            // not applied. Calling again with the same value later will not apply them, because of
            // the early return above.
            if (sim == null)
            {
                return;
            }

            // Get the Sim's buff manager
            BuffManager buffManager = sim.BuffManager;
            if (buffManager != null)
            {
                // EternallyFaithful replaces Faithful, and Faithful replaces EternallyFaithful
                // when a Sim moves down to Faithful, since that also passes through this
                // method.
                if (reputationEternallyFaithfulBuffNeeded)
                {
                    // Sim has been faithful for a long time. Make sure to remove Faithful buff if it's there.
                    buffManager.RemoveElement(BuffNames.Faithful);

                    // Update buffs to reflect this depth of affection
                    buffManager.AddElement(BuffNames.EternallyFaithful, Origin.FromPureReputationTrack);
                }
                else if (reputationFaithfulBuffNeeded)
                {
                    // Sim was faithful but over a shorter period of time
                    buffManager.RemoveElement(BuffNames.EternallyFaithful);
                    buffManager.AddElement(BuffNames.Faithful, Origin.FromPureReputationTrack);
                }
                else
                {
                    // Make sure to remove both of them
                    buffManager.RemoveElement(BuffNames.Faithful);
                    // Any non-faithful reputation clears both faithful buffs.
                    buffManager.RemoveElement(BuffNames.EternallyFaithful);
                }
            }

            // Get the Sim's social component
            SocialComponent socialComponent = sim.SocialComponent;
            if (socialComponent != null)
            {
                // Update social effectiveness based on reputation
                if (incresedEffectiveness != null)
                {
                    // New bonuses are added before the old ones are removed. If old and new
                    // reputations share a track, for example Manipulator to Casanova, the same
                    // array is added and then removed, so the net result depends on how the
                    // component counts repeated adds.
                    foreach (SocialManager.SocialEffectiveness effect in incresedEffectiveness)
                    {
                        socialComponent.AddIncreasedEffectiveness(effect);
                    }
                }
                SocialManager.SocialEffectiveness[] lostEffectiveness = null;
                // This mirrors the switch on the new reputation and must stay in step with it, or
                // bonuses will be left on the Sim or removed wrongly.
                switch (oldReputation)
                {
                    case Reputation.Manipulator:
                    case Reputation.Casanova:
                        lostEffectiveness = RomanceVisibilityState.kRomancerReputationTrackIncreasedSocialEffectiveness;
                        break;
                    case Reputation.Player:
                    case Reputation.DonJuan:
                        lostEffectiveness = RomanceVisibilityState.kExperiencedReputationTrackIncreasedSocialEffectiveness;
                        break;
                    default:
                        break;
                }
                if (lostEffectiveness != null)
                {
                    foreach (SocialManager.SocialEffectiveness effect in lostEffectiveness)
                    {
                        socialComponent.RemoveIncreasedEffectiveness(effect);
                    }
                }
            }
        }

        /// <summary>
        /// Set default values for each element
        /// </summary>
        internal void SetDefaultValues()
        {
            this.mReputation = Reputation.None;
            this.mNumberOfRomanticBetrayals = 0;

            this.mLongestRomanceSimDescriptionId = 0;
            this.mLongestRomanceSimDays = 0;

            this.mNumberOfCheatingRelationships = 0;
        }

        /// <summary>
        /// This will increment the number of times a Sim flirted with the same person after being married or engaged to them.
        /// </summary>
        internal void IncrementNumberOfRomanticBetrayals()
        {
            this.mNumberOfRomanticBetrayals++;
        }

        /// <summary>
        ///  This will increment the number of times a Sim has had a cheating relationship (flirted or beome married with someone who is already in a strong romantic relationship).
        /// </summary>
        internal void IncrementNumberOfCheatingRelationships()
        {
            this.mNumberOfCheatingRelationships++;
        }

        /// <summary>
        ///  This will update the longest romance statstics if the newlongestRomanceSimDays value is higher
        /// </summary>
        internal void UpdateLongestRomanceStatisticsIfNecessary(ulong longestRomanceSimId, float longestRomanceSimDays)
        {
            // The record only grows: a strictly longer romance replaces it, and a tie keeps the
            // earlier partner. An id of 0 is never recorded, which keeps 0 meaning "no partner".
            if (longestRomanceSimDays > mLongestRomanceSimDays && longestRomanceSimId != 0)
            {
                mLongestRomanceSimDays = longestRomanceSimDays;

                mLongestRomanceSimDescriptionId = longestRomanceSimId;
            }
        }

        #endregion // Methods
    }
}
