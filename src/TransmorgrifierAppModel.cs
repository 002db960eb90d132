/*
 * Backs a phone app that lets the holding sim force the long-term relationship between two chosen
 * sims and earn social networking skill for it. The dialog calls InitApp to clear state,
 * SetupSourceSim and SetupTargetSim to pick each sim through the phone picker, and
 * PopulateComboBox to list the relationship kinds the holder's skill and the pair allow. It then
 * calls SetupRelationShip to store the choice and ChangeRelationship to apply it once IsFullySetup
 * passes. The choices live in fields of one shared model instance, so every step sees the others'
 * results.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Opportunities;
using Sims3.UI.Hud;


namespace Sims3.Gameplay
{
    public class TransmorgrifierAppModel : SmartPhoneBaseModel, ITransmorgrifierAppModel
    {

        // the social networking level each RelationshipBits entry unlocks at (indexed by RelationshipBits)
        [Tunable]
        [TunableComment("(Friend, GoodFriend, BestFriend, Partner, RomanticInterest, Stranger, Acquaintance, Disliked, Enemy) Level that the kRelationshipToUnlockEnums array of RelationshipBits unlock at each level (0-10)")]
        static int[] kRelationshipToUnlockLevel = { 7, 7, 7, 7, 7, 8, 8, 9, 9 };

        /// <summary>
        /// Added once per applied change, to the phone holder's SocialNetworkingSkill.
        /// </summary>
        [Tunable]
        [TunableComment("Points to add to social networking when the user changes a relationship")]
        static float kSocialNetworkingSkillPointsToAward = 20;

        /// <summary>
        /// A bot that has this trait chip is not treated as a robot when romantic choices are
        /// filtered.
        /// </summary>
        private const ulong kChatterboxTraitChipGuid = 16;

        /// <summary>
        /// Values 0 to 8 double as indexes into kRelationshipToUnlockLevel, as combo box values
        /// and, via ToString, as localization key names; Undefined marks that no choice is made.
        /// </summary>
        private enum RelationshipBits
        {
            Undefined = -1,
            Friend = 0,
            GoodFriend = 1,
            BestFriend = 2,
            Partner = 3,
            RomanticInterest = 4,
            Stranger = 5,
            Acquaintance = 6,
            Disliked = 7,
            Enemy = 8,
            NumRelationshipBits = 9
        }

        private const string sLocalizationKey = "UI/Caption/TransmorgrifierApp";

        protected static string LocalizeString(string name, params object[] parameters)
        {
            // For example, name "SourceSim" is looked up as
            // "UI/Caption/TransmorgrifierApp:SourceSim".
            return Responder.Instance.LocalizationModel.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        private static ITransmorgrifierAppModel sSingleton = null;
        // model singleton accesor
        public static ITransmorgrifierAppModel Instance
        {
            get
            {
                // Created on first use and never replaced in this class, so its fields carry over
                // between app sessions until InitApp clears them.
                if (sSingleton == null)
                    sSingleton = new TransmorgrifierAppModel();
                return sSingleton;
            }
        }

        // app data saved
        SimDescription mSourceSimDesc = null;
        SimDescription mTargetSimDesc = null;
        RelationshipBits mTargetRelationShip = RelationshipBits.Undefined;

        public TransmorgrifierAppModel()
        {

        }

        // reset state of dialog
        public void InitApp(ObjectGuid simId)
        {
            // simId is not used; only the three choices are cleared.
            mSourceSimDesc = mTargetSimDesc = null;
            mTargetRelationShip = RelationshipBits.Undefined;
        }

        // use phone picker to select a source
        public UIImage SetupSourceSim(ObjectGuid simId)
        {
            List<PhoneSimPicker.SimPickerInfo> callees = null;

            // The sim already chosen as target is left out of the list, so one sim cannot be
            // picked for both roles.
            ObjectGuid exclude = (mTargetSimDesc == null) ? ObjectGuid.InvalidObjectGuid : new ObjectGuid(mTargetSimDesc.SimDescriptionId);

            callees = GetValidCallees(simId, exclude);

            List<object> selections = PhoneSimPicker.Show(true, ModalDialog.PauseMode.PieMenu, callees, LocalizeString("SourceSim"),
                                                          LocalizeString("Confirm"), LocalizeString("Cancel"), (int)PhoneSimPicker.NumSelectionsMode.Single);
            // On cancel or an empty choice null is returned and any earlier source choice stays as
            // it was.
            if (selections != null && selections.Count > 0)
            {
                // Only the first selection is used; an item that is not a SimDescription is
                // treated like a cancel.
                SimDescription sd = (selections[0] as SimDescription);
                if (sd != null)
                {
                    mSourceSimDesc = sd;
                    // get the thumbnail
                    ThumbnailKey key = sd.GetThumbnailKey(ThumbnailSize.Large, 0);
                    // The large thumbnail is returned for the dialog to show the chosen sim.
                    return UIManager.GetThumbnailImage(key);
                }
            }
            return null;
        }

        // use phone picker to select a target
        public UIImage SetupTargetSim(ObjectGuid simId)
        {
            List<PhoneSimPicker.SimPickerInfo> callees = null;

            // Mirrors SetupSourceSim with the roles swapped: the chosen source is excluded and the
            // pick goes to mTargetSimDesc.
            ObjectGuid exclude = (mSourceSimDesc == null) ? ObjectGuid.InvalidObjectGuid : new ObjectGuid(mSourceSimDesc.SimDescriptionId);

            callees = GetValidCallees(simId, exclude);

            List<object> selections = PhoneSimPicker.Show(true, ModalDialog.PauseMode.PieMenu, callees, LocalizeString("TargetSim"),
                                                          LocalizeString("Confirm"), LocalizeString("Cancel"), (int)PhoneSimPicker.NumSelectionsMode.Single);
            if (selections != null && selections.Count > 0)
            {
                SimDescription sd = (selections[0] as SimDescription);
                if (sd != null)
                {
                    mTargetSimDesc = sd;
                    // get the thumbnail
                    ThumbnailKey key = sd.GetThumbnailKey(ThumbnailSize.Large, 0);
                    return UIManager.GetThumbnailImage(key);
                }
            }

            return null;
        }

        public void PopulateComboBox(ObjectGuid phoneHolder, ref ComboBox relationshipTypes)
        {
            Sim phoneHolderSim = GameObject.GetObject<Sim>(phoneHolder);
            // The holder's social networking level decides which entries unlock below.
            int socialSkillLevel = phoneHolderSim.SkillManager.GetSkillLevel(SkillNames.SocialNetworking);

            relationshipTypes.ValueList.Clear();

            // A pair counts as involving a robot if either chosen sim is an EP11 bot without the
            // chatterbox chip; an unset sim never counts.
            bool sourceOrTargetIsRobot = (((mSourceSimDesc != null) && mSourceSimDesc.IsEP11Bot && !mSourceSimDesc.TraitChipManager.HasElement(kChatterboxTraitChipGuid)) || 
                ((mTargetSimDesc != null) && mTargetSimDesc.IsEP11Bot && !mTargetSimDesc.TraitChipManager.HasElement(kChatterboxTraitChipGuid)));

            // check skill level
            for (int i = 0; i < (int)RelationshipBits.NumRelationshipBits; i++)
            {
                // Partner and RomanticInterest are dropped here for robots and again below in
                // FutureWorld.
                if (sourceOrTargetIsRobot &&  (i == (int)RelationshipBits.Partner || i == (int)RelationshipBits.RomanticInterest))
                {
                    continue;
                }

                RelationshipBits relationshipBits = (RelationshipBits)(i);

                // FW: If the game is FW, don't let this be possible
                if ((relationshipBits == RelationshipBits.Partner || relationshipBits == RelationshipBits.RomanticInterest) && GameUtils.IsFutureWorld())
                {
                    continue;
                }

                // Example with the default tuning: at level 8, indexes 0 to 6 (Friend through
                // Acquaintance) pass, while Disliked and Enemy need 9.
                if (socialSkillLevel >= kRelationshipToUnlockLevel[i])
                {
                    string bitName = ((RelationshipBits)(i)).ToString();
                    // Until both sims are chosen, every unlocked kind is listed without the age
                    // and kinship checks.
                    if (mSourceSimDesc == null || mTargetSimDesc == null)
                    {
                        // The stored value is the enum index i, matching what SetupRelationShip
                        // casts back.
                        relationshipTypes.ValueList.Add(LocalizeString(bitName), (object)i);
                    }
                    // Check whether the two sims can have a romantic/partnership interaction
                    // to see if we should even add which relationship we show.
                    else if (relationshipBits != RelationshipBits.RomanticInterest &&
                              relationshipBits != RelationshipBits.Partner)
                    {
                        relationshipTypes.ValueList.Add(LocalizeString(bitName), (object)i);
                    }
                    //both sims are teens OR both Sims are Young adults or above and not related by close blood these interactions can be done
                    else if ((mSourceSimDesc.Teen && mTargetSimDesc.Teen) ||
                        (mSourceSimDesc.YoungAdultOrAbove && mTargetSimDesc.YoungAdultOrAbove))
                    {
                        if ( !(mSourceSimDesc.Genealogy.IsSufficientlyRelatedToRuleOutRomance(mTargetSimDesc.Genealogy)))
                        {
                            relationshipTypes.ValueList.Add(LocalizeString(bitName), (object)i);
                        }
                    }
                }
            }
        }

        public void SetupRelationShip(int relationshipIdx)
        {
            // No range check is made; the index is cast straight to RelationshipBits.
            mTargetRelationShip = (RelationshipBits)relationshipIdx;
        }

        public bool IsFullySetup()
        {
            // Both sims must be set and different, and a relationship kind must be chosen.
            return (mSourceSimDesc != null && mTargetSimDesc != null && mSourceSimDesc != mTargetSimDesc && mTargetRelationShip != RelationshipBits.Undefined);
        }

        // perform the action (give skill points etc.)
        public void ChangeRelationship(ObjectGuid simId)
        {
            if (IsFullySetup())
            {
                // The source's relationship with the target is fetched, passing true, and forced
                // to the mapped long-term state.
                Relationship rel = mSourceSimDesc.GetRelationship(mTargetSimDesc, true);
                LongTermRelationshipTypes ltrState = RelationshipMap(mTargetRelationShip);

                rel.ForceChangeState(ltrState);

                // The relationship change stands even if the phone holder cannot be found or has
                // no social networking skill; only the reward is skipped.
                Sim currentPhoneHolder = GameObject.GetObject<Sim>(simId);
                if (currentPhoneHolder != null)
                {
                    SocialNetworkingSkill skill = (currentPhoneHolder.SkillManager.GetElement(SkillNames.SocialNetworking) as SocialNetworkingSkill);
                    if (skill != null)
                    {
                        // award SocialNetworking skill points
                        skill.AddPoints(kSocialNetworkingSkillPointsToAward);
                        // Records the change on the skill; Partner and RomanticInterest results
                        // also count a matchmaker.
                        skill.AddTransmorgrifiedRelationship(ltrState, mSourceSimDesc, mTargetSimDesc);
                        // add matchmaker
                        if (ltrState == LongTermRelationshipTypes.Partner || ltrState == LongTermRelationshipTypes.RomanticInterest)
                            skill.AddMatchmaker();
                    }
                }
            }
        }

        private List<PhoneSimPicker.SimPickerInfo> GetValidCallees(ObjectGuid actorId, ObjectGuid excludeId)
        {
            Sim actor = GameObject.GetObject<Sim>(actorId);

            List<PhoneSimPicker.SimPickerInfo> callees = new List<PhoneSimPicker.SimPickerInfo>();
            // An unknown actor gives an empty list.
            if (actor != null)
            {
                // The other sim is looked up again for each check, and only one that passes the
                // age, pet and ghost tests and is not the excluded sim becomes an entry.
                foreach (Relationship relationship in actor.SocialComponent.Relationships)
                {
                    // Skip children and pets
                    if (!relationship.GetOtherSimDescription(actor.SimDescription).TeenOrAbove ||
                        relationship.GetOtherSimDescription(actor.SimDescription).IsPet)
                    {
                        continue;
                    }

                    // Skip ghosts
                    SimDescription otherSimDescription = relationship.GetOtherSimDescription(actor.SimDescription);
                    if ((otherSimDescription.OccultManager != null) && otherSimDescription.OccultManager.HasOccultType(OccultTypes.Ghost))
                    {
                        continue;
                    }

                    // An invalid exclude id lets every remaining sim through.
                    if (excludeId == ObjectGuid.InvalidObjectGuid || excludeId.Value != otherSimDescription.SimDescriptionId)
                    {
                        // Other sims' entries are built by PhoneSimPicker from the actor's side of
                        // the relationship.
                        PhoneSimPicker.SimPickerInfo spi = PhoneSimPicker.CreateForeignSimPickerInfo(actor.SimDescription, otherSimDescription, relationship);
                        callees.Add(spi);
                    }
                }

                // Add this sim as a target too if it is not excluded
                if (excludeId == ObjectGuid.InvalidObjectGuid || excludeId.Value != actor.SimDescription.SimDescriptionId)
                {
                    // The self entry is filled in by hand because there is no relationship object
                    // to build it from.
                    PhoneSimPicker.SimPickerInfo spiSelf = new PhoneSimPicker.SimPickerInfo();
                    spiSelf.FirstName = actor.SimDescription.FirstName;
                    spiSelf.LastName = actor.SimDescription.LastName;
                    spiSelf.Thumbnail = actor.SimDescription.GetThumbnailKey(ThumbnailSize.Large, 0);
                    spiSelf.RelationshipText = LocalizeString("Self");
                    // No relationship value or long-term type applies to oneself, so these are
                    // left at zero and Undefined.
                    spiSelf.RelationShip = 0;
                    spiSelf.LtrType = LongTermRelationshipTypes.Undefined;
                    spiSelf.IsPetToPetRel = false;
                    spiSelf.CoWorker = false;
                    spiSelf.Friend = true;
                    spiSelf.RelationshipWithFirstName = actor.SimDescription.FirstName;
                    spiSelf.SimDescription = actor.SimDescription;
                    spiSelf.HomeWorld = actor.SimDescription.HomeWorld;
                    spiSelf.PreSelected = false;
                    callees.Add(spiSelf);
                }
            }

            return callees;
        }

        private SocialNetworkingSkill GetSocialNetworkingSkill(ObjectGuid simGuid)
        {
            Sim sim = GameObject.GetObject<Sim>(simGuid);
            if (sim == null)
            {
                return null;
            }
            // Null when the sim is unknown or the element is not a SocialNetworkingSkill, since
            // the as cast yields null for other types.
            return sim.SkillManager.GetElement(SkillNames.SocialNetworking) as SocialNetworkingSkill;
        }

        private LongTermRelationshipTypes RelationshipMap(RelationshipBits relationship)
        {
            // Undefined and NumRelationshipBits reach no case and map to Default.
            LongTermRelationshipTypes ltrType = LongTermRelationshipTypes.Default;

            switch (relationship)
            {
                case RelationshipBits.Acquaintance:
                    ltrType = LongTermRelationshipTypes.Acquaintance;
                    break;
                case RelationshipBits.BestFriend:
                    ltrType = LongTermRelationshipTypes.BestFriend;
                    break;
                case RelationshipBits.Disliked:
                    // The names differ here: Disliked maps to Dislike.
                    ltrType = LongTermRelationshipTypes.Dislike;
                    break;
                case RelationshipBits.Enemy:
                    ltrType = LongTermRelationshipTypes.Enemy;
                    break;
                case RelationshipBits.Friend:
                    ltrType = LongTermRelationshipTypes.Friend;
                    break;
                case RelationshipBits.GoodFriend:
                    ltrType = LongTermRelationshipTypes.GoodFriend;
                    break;
                case RelationshipBits.Partner:
                    ltrType = LongTermRelationshipTypes.Partner;
                    break;
                case RelationshipBits.RomanticInterest:
                    ltrType = LongTermRelationshipTypes.RomanticInterest;
                    break;
                case RelationshipBits.Stranger:
                    ltrType = LongTermRelationshipTypes.Stranger;
                    break;
                default:
                    break;
            }

            return ltrType;
        }

        public static bool ShowTransmorgrifierApp(Sim actor)
        {
            // Opens the dialog for the actor's object id and returns its result.
            return TransmorgrifierAppDialog.Show(actor.ObjectId);
        }
    }
}
