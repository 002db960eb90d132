/*
 * Records what one sim, the learner, has found out about the other sim in a relationship. This
 * covers flags for partner, career, pregnancy, wealth, zodiac sign, alma mater, celebrity level
 * and home, plus lists of known traits, degrees and trait chips. Most setters act only when the
 * value changes and may raise a game event. For an active learner they also show a notification
 * unless the static sSuppressTNS flag is on, and most refresh the socializing UI through the
 * owning Relationship. Trait learning runs from random selection helpers into LearnTrait, which
 * can make the target learn a shared trait back. State can also be loaded in bulk from a
 * MiniRelationship or copied from another record.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Socializing
{
    /// <summary>
    /// One record belongs to a Relationship (mParent) and holds what mLearner knows about the other
    /// side. The relationship hands it out through InformationAbout, keyed by the sim the
    /// information is about.
    /// </summary>
    [Persistable]
    public class InformationLearnedAboutSim
    {
        /// <summary>
        /// True once the learner knows whether the other sim has a partner. An unchanged value does
        /// nothing. Otherwise the setter may show a notification, stores the value, spreads the
        /// knowledge to the partner's record and refreshes the UI, in that order.
        /// </summary>
        public bool PartnerKnown
        {
            get
            {
                return mPartnerKnown;
            }
            set
            {
                if (mPartnerKnown != value)
                {
                    // Returns whichever side of mParent is not mLearner; the code allows for null
                    // here and guards each later use.
                    SimDescription otherSimDescription = mParent.GetOtherSimDescription(mLearner);
                    // The notification needs all of these: not suppressed, the learner is not the
                    // other sim's own partner, the learner has an instantiated sim that is the
                    // active one, and the other sim is a teen or older. The data changes below
                    // still happen when this is skipped.
                    if (!sSuppressTNS && otherSimDescription != null && mLearner != otherSimDescription.Partner && mLearner.CreatedSim != null && mLearner.CreatedSim.IsActiveSim && otherSimDescription.TeenOrAbove)
                    {
                        string text = null;
                        // With no partner in the loaded description, a sim from another world may
                        // still have one recorded in its MiniSimDescription. That lookup is tried
                        // first, and the single message is the fallback.
                        if (otherSimDescription.Partner == null)
                        {
                            if (otherSimDescription.HomeWorld != GameUtils.GetCurrentWorld())
                            {
                                MiniSimDescription miniSimDescription = MiniSimDescription.Find(otherSimDescription.SimDescriptionId);
                                // A PartnerId of 0 is treated as no partner, so the second lookup
                                // is skipped.
                                if (miniSimDescription != null && miniSimDescription.PartnerId != 0UL)
                                {
                                    MiniSimDescription miniSimDescription2 = MiniSimDescription.Find(miniSimDescription.PartnerId);
                                    if (miniSimDescription2 != null)
                                    {
                                        text = Localization.LocalizeString("Gameplay/Socializing/Learn:InRelationship", new object[]
                                        {
                                            mLearner,
                                            otherSimDescription,
                                            miniSimDescription2
                                        });
                                    }
                                }
                            }
                            // Reached when the sim is in the current world and also when either
                            // mini lookup fails, so every unpartnered case still gets a message.
                            if (string.IsNullOrEmpty(text))
                            {
                                text = Localization.LocalizeString("Gameplay/Socializing/Learn:IsSingle", new object[]
                                {
                                    mLearner,
                                    otherSimDescription
                                });
                            }
                        }
                        else
                        {
                            text = Localization.LocalizeString("Gameplay/Socializing/Learn:InRelationship", new object[]
                            {
                                mLearner,
                                otherSimDescription,
                                otherSimDescription.Partner
                            });
                        }
                        // The notification carries the other sim's extra-large thumbnail template
                        // id and no object guid; every styled notification in this class follows
                        // this pattern.
                        StyledNotification.Format notification = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0).mTemplateObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                        StyledNotification.Show(notification, "tns_icon_bulb");
                    }
                    // Stored before the partner step below. The nested setter on the partner's
                    // record tries to mark this sim as known in turn, finds the value already set
                    // and stops. Without this order the two setters would call each other without
                    // end.
                    mPartnerKnown = value;
                    // Knowing this sim's partner also marks the partner's partner as known for the
                    // learner. The relationship to the partner is created if it does not exist.
                    // This check skips the step when the other sim's description is missing.
                    if (otherSimDescription != null && otherSimDescription.Partner != null && otherSimDescription.Partner.CreatedSim != null && mLearner != otherSimDescription.Partner)
                    {
                        // The shared static flag is saved, forced on to silence the nested
                        // setter's notification, then restored so that an outer suppression stays
                        // in effect.
                        bool flag = sSuppressTNS;
                        sSuppressTNS = true;
                        Relationship relationship = Relationship.Get(mLearner, otherSimDescription.Partner, true);
                        relationship.InformationAbout(otherSimDescription.Partner).PartnerKnown = true;
                        sSuppressTNS = flag;
                    }
                    // Runs only when the value actually changed.
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, the field and the UI refresh run on every assignment, even an
        /// unchanged one. The notification and event run only on a real change with a known other
        /// sim and an instantiated learner. When the result is true, the other sim's career topic
        /// is also given to the learner.
        /// </summary>
        public bool CareerKnown
        {
            get
            {
                return mCareerKnown;
            }
            set
            {
                SimDescription otherSimDescription = mParent.GetOtherSimDescription(mLearner);
                if (mCareerKnown != value && otherSimDescription != null && mLearner.CreatedSim != null)
                {
                    if (!sSuppressTNS && mLearner.CreatedSim.IsActiveSim && otherSimDescription.TeenOrAbove)
                    {
                        // Without an occupation, the message is chosen in this order: a service
                        // sim's service title, then an assigned role's career title, then the
                        // no-job text.
                        if (otherSimDescription.CareerManager.Occupation == null)
                        {
                            if (otherSimDescription.CreatedByService != null)
                            {
                                // The service type enum's name completes the title key, and the
                                // gendered lookup picks the form for the other sim's sex.
                                string sType = otherSimDescription.CreatedByService.ServiceType.ToString();
                                string phrase = Localization.LocalizeString(otherSimDescription.IsFemale, "Gameplay/Services/Title:" + sType, new object[0]);
                                string text = Localization.LocalizeString("Gameplay/Socializing/Learn:HasJob", new object[]
                                {
                                    mLearner,
                                    otherSimDescription,
                                    phrase
                                });
                                StyledNotification.Format notification = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0).mTemplateObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                                StyledNotification.Show(notification, "tns_icon_bulb");
                            }
                            else if (otherSimDescription.AssignedRole != null && !string.IsNullOrEmpty(otherSimDescription.AssignedRole.CareerTitleKey))
                            {
                                string phrase2 = Localization.LocalizeString(otherSimDescription.IsFemale, otherSimDescription.AssignedRole.CareerTitleKey, new object[0]);
                                string text2 = Localization.LocalizeString("Gameplay/Socializing/Learn:HasJob", new object[]
                                {
                                    mLearner,
                                    otherSimDescription,
                                    phrase2
                                });
                                StyledNotification.Format notification2 = new StyledNotification.Format(text2, ObjectGuid.InvalidObjectGuid, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0).mTemplateObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                                StyledNotification.Show(notification2, "tns_icon_bulb");
                            }
                            else
                            {
                                string text3 = Localization.LocalizeString("Gameplay/Socializing/Learn:NoJob", new object[]
                                {
                                    mLearner,
                                    otherSimDescription
                                });
                                StyledNotification.Format notification3 = new StyledNotification.Format(text3, ObjectGuid.InvalidObjectGuid, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0).mTemplateObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                                StyledNotification.Show(notification3, "tns_icon_bulb");
                            }
                        }
                        else
                        {
                            Occupation occupation = otherSimDescription.Occupation;
                            // Coworker and boss pairs get no message. The occupation builds the
                            // text itself, and an empty result shows nothing.
                            if (occupation != null && !Occupation.HaveCoworkerRelation(mLearner, otherSimDescription) && !Occupation.HaveBossRelation(mLearner, otherSimDescription))
                            {
                                string tnsMessageForLearningInfoAboutSim = occupation.GetTnsMessageForLearningInfoAboutSim(mLearner);
                                if (!string.IsNullOrEmpty(tnsMessageForLearningInfoAboutSim))
                                {
                                    StyledNotification.Format notification4 = new StyledNotification.Format(tnsMessageForLearningInfoAboutSim, ObjectGuid.InvalidObjectGuid, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0).mTemplateObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                                    StyledNotification.Show(notification4, "tns_icon_bulb");
                                }
                            }
                        }
                    }
                    // Sent on every real change, whether or not a notification appeared, including
                    // a change back to false.
                    EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kLearnedOccupationOfOtherSim, mLearner.CreatedSim, otherSimDescription));
                }
                mCareerKnown = value;
                UpdateUI();
                // Runs on any assignment of true, so assigning true again calls AddToSim again.
                // Only human learners with an instantiated sim, whose other sim has a career with
                // a non-empty topic, get the topic.
                if (mCareerKnown && otherSimDescription != null)
                {
                    Career occupationAsCareer = otherSimDescription.CareerManager.OccupationAsCareer;
                    if (occupationAsCareer != null)
                    {
                        string topic = occupationAsCareer.Topic;
                        Sim createdSim = mLearner.CreatedSim;
                        if (createdSim != null && !string.IsNullOrEmpty(topic) && createdSim.IsHuman)
                        {
                            ActiveTopic.AddToSim(createdSim, topic);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes no UI and shows no notification. Only a change to true, with both sims
        /// instantiated, raises the found-out-pregnant event.
        /// </summary>
        public bool IsPregnancyKnown
        {
            get
            {
                return mIsPregnancyKnown;
            }
            set
            {
                if (mIsPregnancyKnown != value)
                {
                    mIsPregnancyKnown = value;
                    if (value && mLearner.CreatedSim != null)
                    {
                        // GetOtherSim takes the learner's Sim rather than its description, and its
                        // result is checked for null before the event is sent.
                        Sim otherSim = mParent.GetOtherSim(mLearner.CreatedSim);
                        if (otherSim != null)
                        {
                            EventTracker.SendEvent(EventTypeId.kFoundOutThatSimIsPregnant, mLearner.CreatedSim, otherSim);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The field and the UI update first on any change. The notification and event follow only
        /// when the value became true, the other sim lives in a different household and the learner
        /// is instantiated, so learning this about a housemate is silent.
        /// </summary>
        public bool IsRichKnown
        {
            get
            {
                return mIsRichKnown;
            }
            set
            {
                if (mIsRichKnown != value)
                {
                    mIsRichKnown = value;
                    UpdateUI();
                    SimDescription otherSimDescription = mParent.GetOtherSimDescription(mLearner);
                    if (mIsRichKnown && otherSimDescription != null && otherSimDescription.Household != mLearner.Household && mLearner.CreatedSim != null)
                    {
                        if (!sSuppressTNS && mLearner.CreatedSim.IsActiveSim)
                        {
                            // A rich sim always gets the is-rich message. A sim who is not rich
                            // gets the isn't-rich message only when the learner has a dream about
                            // learning that someone is rich.
                            if (otherSimDescription.IsRich)
                            {
                                string text = Localization.LocalizeString(otherSimDescription.IsFemale, "Gameplay/Socializing/Learn:IsRich", new object[]
                                {
                                    mLearner,
                                    otherSimDescription
                                });
                                StyledNotification.Format notification = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0).mTemplateObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                                StyledNotification.Show(notification, "tns_icon_bulb");
                            }
                            else if (mLearner.CreatedSim.DreamsAndPromisesManager != null && mLearner.CreatedSim.DreamsAndPromisesManager.HasDreamToLearnAboutSomeoneBeingRich())
                            {
                                string text2 = Localization.LocalizeString(otherSimDescription.IsFemale, "Gameplay/Socializing/Learn:IsntRich", new object[]
                                {
                                    mLearner,
                                    otherSimDescription
                                });
                                StyledNotification.Format notification2 = new StyledNotification.Format(text2, ObjectGuid.InvalidObjectGuid, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0).mTemplateObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                                StyledNotification.Show(notification2, "tns_icon_bulb");
                            }
                        }
                        // Sent for both rich and non-rich results, even while notifications are
                        // suppressed.
                        EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kFoundOutIfSimIsRich, mLearner.CreatedSim, otherSimDescription));
                    }
                }
            }
        }

        /// <summary>
        /// Calls IsRich on the other sim only when its description is found.
        /// </summary>
        public bool IsRichAndKnownToBeRich
        {
            get
            {
                // An unknown status reports false even for a rich sim.
                if (mIsRichKnown)
                {
                    SimDescription otherSimDescription = mParent.GetOtherSimDescription(mLearner);
                    if (otherSimDescription != null && otherSimDescription.IsRich)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// On a change in either direction, stores the value and refreshes the UI. Then, when the
        /// other sim is known and IsEP11Bot is false, it sorts the pair by HasCompatibleSign to
        /// choose the notification and events.
        /// </summary>
        public bool SignKnown
        {
            get
            {
                return mSignKnown;
            }
            set
            {
                if (value != mSignKnown)
                {
                    mSignKnown = value;
                    UpdateUI();
                    SimDescription otherSimDescription = mParent.GetOtherSimDescription(mLearner);
                    if (otherSimDescription != null && !otherSimDescription.IsEP11Bot)
                    {
                        // The zodiac enum value's name completes the caption key, giving the
                        // sign's display name that is passed into the message.
                        string arg = Localization.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + otherSimDescription.Zodiac, new object[0]);
                        if (mLearner.HasCompatibleSign(otherSimDescription))
                        {
                            if (!sSuppressTNS && mLearner.CreatedSim != null && mLearner.CreatedSim.IsActiveSim)
                            {
                                NotificationSystem.Show(TNSNames.HasCompatibleSign, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), null, null, new bool[]
                                {
                                    otherSimDescription.IsFemale
                                }, otherSimDescription.IsFemale, null, new object[]
                                {
                                    mLearner.CreatedSim,
                                    otherSimDescription,
                                    arg
                                });
                            }
                            // Compatible pairs raise both the met-compatible and learned-sign
                            // events, while the other branch raises only learned-sign. The events
                            // fire even while notifications are suppressed.
                            EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kMetCompatibleSign, mLearner.CreatedSim, otherSimDescription));
                            EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kLearnedSign, mLearner.CreatedSim, otherSimDescription));
                        }
                        else
                        {
                            if (!sSuppressTNS && mLearner.CreatedSim != null && mLearner.CreatedSim.IsActiveSim)
                            {
                                NotificationSystem.Show(TNSNames.NotHasCompatibleSign, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), null, null, new bool[]
                                {
                                    otherSimDescription.IsFemale
                                }, otherSimDescription.IsFemale, null, new object[]
                                {
                                    mLearner.CreatedSim,
                                    otherSimDescription,
                                    arg
                                });
                            }
                            EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kLearnedSign, mLearner.CreatedSim, otherSimDescription));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On a change, stores the value and refreshes the UI. Then, only for a non-suppressed
        /// active learner and a known other sim, it picks one notification. The choice depends on
        /// whether ProductVersion.EP4 and EP9 are installed, whether the other sim has degree
        /// entries, and whether both sims share an alma mater name. Each branch returns after its
        /// message, and no event is raised.
        /// </summary>
        public bool AlmaMaterKnown
        {
            get
            {
                return mAlmaMaterKnown;
            }
            set
            {
                if (value != mAlmaMaterKnown)
                {
                    mAlmaMaterKnown = value;
                    UpdateUI();
                    SimDescription otherSimDescription = mParent.GetOtherSimDescription(mLearner);
                    if (otherSimDescription != null && !sSuppressTNS && mLearner.CreatedSim != null && mLearner.CreatedSim.IsActiveSim)
                    {
                        if (GameUtils.IsInstalled(ProductVersion.EP4))
                        {
                            // Degree names are shown only when EP9 is installed and the other sim
                            // has at least one entry; otherwise this falls through to the plain
                            // alma mater messages below.
                            if (GameUtils.IsInstalled(ProductVersion.EP9) && otherSimDescription.CareerManager.DegreeManager.GetDegreeEntries().Count > 0)
                            {
                                string text = string.Empty;
                                // Each name is followed by Localization.Comma, and the trailing
                                // separator characters are trimmed at the end. Degrees X and Y
                                // give X, the separator, then Y.
                                foreach (IDegreeEntry degreeEntry in otherSimDescription.CareerManager.DegreeManager.GetDegreeEntries())
                                {
                                    text += degreeEntry.DegreeName;
                                    text += Localization.Comma;
                                }
                                text = text.TrimEnd(Localization.Comma.ToCharArray());
                                // A shared alma mater uses the same-preset text with no learner
                                // image. A different one passes the learner's sim as the second
                                // image and adds the university caption as an extra argument.
                                if (mLearner.AlmaMaterName == otherSimDescription.AlmaMaterName)
                                {
                                    NotificationSystem.Show(TNSNames.LearnAlmaMaterAndUniversity_SamePreset, null, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), null, null, new bool[]
                                    {
                                        mLearner.IsFemale,
                                        otherSimDescription.IsFemale
                                    }, otherSimDescription.IsFemale, null, new object[]
                                    {
                                        mLearner.CreatedSim,
                                        otherSimDescription,
                                        otherSimDescription.AlmaMaterName,
                                        text
                                    });
                                    return;
                                }
                                string arg = Localization.LocalizeString("Ui/Caption/HUD/KnownInfoTooltip:UniversityAlmaMater", new object[0]);
                                NotificationSystem.Show(TNSNames.LearnAlmaMaterAndUniversity, mLearner.CreatedSim, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), null, null, new bool[]
                                {
                                    mLearner.IsFemale,
                                    otherSimDescription.IsFemale
                                }, otherSimDescription.IsFemale, null, new object[]
                                {
                                    mLearner.CreatedSim,
                                    otherSimDescription,
                                    otherSimDescription.AlmaMaterName,
                                    text,
                                    arg
                                });
                                return;
                            }
                            if (mLearner.AlmaMaterName == otherSimDescription.AlmaMaterName)
                            {
                                NotificationSystem.Show(TNSNames.LearnAlmaMater_SamePreset, null, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), null, null, new bool[]
                                {
                                    mLearner.IsFemale,
                                    otherSimDescription.IsFemale
                                }, otherSimDescription.IsFemale, null, new object[]
                                {
                                    mLearner.CreatedSim,
                                    otherSimDescription,
                                    otherSimDescription.AlmaMaterName
                                });
                                return;
                            }
                            NotificationSystem.Show(TNSNames.LearnAllmaMater_OtherPreset, mLearner.CreatedSim, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), null, null, new bool[]
                            {
                                mLearner.IsFemale,
                                otherSimDescription.IsFemale
                            }, otherSimDescription.IsFemale, null, new object[]
                            {
                                mLearner.CreatedSim,
                                otherSimDescription,
                                otherSimDescription.AlmaMaterName
                            });
                            return;
                        }
                        // Without ProductVersion.EP4 but with EP9, only the degree list is shown,
                        // and it is an empty string when the sim has no entries. With neither
                        // installed, nothing is shown.
                        if (GameUtils.IsInstalled(ProductVersion.EP9))
                        {
                            string text2 = string.Empty;
                            foreach (IDegreeEntry degreeEntry2 in otherSimDescription.CareerManager.DegreeManager.GetDegreeEntries())
                            {
                                text2 += degreeEntry2.DegreeName;
                                text2 += Localization.Comma;
                            }
                            text2 = text2.TrimEnd(Localization.Comma.ToCharArray());
                            NotificationSystem.Show(TNSNames.LearnUniversityAlmaMater, mLearner.CreatedSim, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), null, null, new bool[]
                            {
                                mLearner.IsFemale,
                                otherSimDescription.IsFemale
                            }, otherSimDescription.IsFemale, null, new object[]
                            {
                                mLearner.CreatedSim,
                                otherSimDescription,
                                text2
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// As with IsRichKnown, only a change to true about a sim from another household can
        /// notify, and only for a non-suppressed active learner with an instantiated sim.
        /// </summary>
        public bool KnowsCelebrityLevel
        {
            get
            {
                return mKnowsCelebrityLevel;
            }
            set
            {
                if (mKnowsCelebrityLevel != value)
                {
                    mKnowsCelebrityLevel = value;
                    UpdateUI();
                    SimDescription otherSimDescription = mParent.GetOtherSimDescription(mLearner);
                    if (mKnowsCelebrityLevel && otherSimDescription != null && otherSimDescription.Household != mLearner.Household)
                    {
                        Sim createdSim = mLearner.CreatedSim;
                        if (createdSim != null && !sSuppressTNS && createdSim.IsActiveSim)
                        {
                            // The higher-level message needs both sims to be celebrities with the
                            // learner's level at least the other's. A learner at 3 and another sim
                            // at 2 picks it. A learner at 2 against 3, or a learner who is no
                            // celebrity, falls through to the second message. Both messages show
                            // the other sim's level name.
                            if (mLearner.IsCelebrity && otherSimDescription.IsCelebrity && mLearner.CelebrityLevel >= otherSimDescription.CelebrityLevel)
                            {
                                NotificationSystem.Show(TNSNames.LearnHigherCelebrityLevel, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), createdSim, null, null, new bool[]
                                {
                                    otherSimDescription.IsFemale
                                }, otherSimDescription.IsFemale, null, new object[]
                                {
                                    mLearner.CreatedSim,
                                    otherSimDescription,
                                    otherSimDescription.CelebrityManager.LevelName
                                });
                                return;
                            }
                            // This branch puts the learner's sex in the gender array, where the
                            // first branch puts the other sim's.
                            NotificationSystem.Show(TNSNames.LearnMyCelebrityLevel, otherSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0), createdSim, null, null, new bool[]
                            {
                                createdSim.IsFemale
                            }, otherSimDescription.IsFemale, null, new object[]
                            {
                                mLearner.CreatedSim,
                                otherSimDescription,
                                otherSimDescription.CelebrityManager.LevelName
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Social groups count as always known; there is no setter or backing field.
        /// </summary>
        public bool IsSocialGroupsKnown
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// No change check and no notification: every assignment stores the value and refreshes the
        /// UI.
        /// </summary>
        public bool HomeKnown
        {
            get
            {
                return mHomeKnown;
            }
            set
            {
                mHomeKnown = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Traits, Degrees and TraitChips return the stored lists themselves, not copies. Callers
        /// see later additions, and Degrees and TraitChips, typed as List, can be changed through
        /// them.
        /// </summary>
        public IEnumerable<TraitNames> Traits
        {
            get
            {
                return TraitsKnown;
            }
        }

        public List<AcademicDegreeNames> Degrees
        {
            get
            {
                return DegreesKnown;
            }
        }

        public List<TraitChipName> TraitChips
        {
            get
            {
                return TraitChipsKnown;
            }
        }

        /// <summary>
        /// Each Knows check is a linear Contains over its list.
        /// </summary>
        public bool KnowsTrait(TraitNames trait)
        {
            return TraitsKnown.Contains(trait);
        }

        public bool KnowsDegree(AcademicDegreeNames degree)
        {
            return DegreesKnown.Contains(degree);
        }

        public bool KnowsTraitChip(TraitChipName chip)
        {
            return TraitChipsKnown.Contains(chip);
        }

        /// <summary>
        /// Only traits that CanBeLearnedThroughConversation are checked, so a sim with no such
        /// traits counts as fully known.
        /// </summary>
        public bool KnowsAllTraitsLearnableThroughConversation(SimDescription targetSim)
        {
            foreach (Trait trait in targetSim.TraitManager.List)
            {
                if (trait.CanBeLearnedThroughConversation && !KnowsTrait(trait.Guid))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only completed degree entries count, and a sim with no career or degree manager counts
        /// as fully known. Each entry's DegreeGuid is cast to AcademicDegreeNames for the
        /// comparison.
        /// </summary>
        public bool KnowsAllDegrees(SimDescription targetSim)
        {
            if (targetSim.CareerManager != null && targetSim.CareerManager.DegreeManager != null)
            {
                foreach (IDegreeEntry degreeEntry in targetSim.CareerManager.DegreeManager.GetCompletedDegreeEntries())
                {
                    if (!KnowsDegree((AcademicDegreeNames)degreeEntry.DegreeGuid))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public int NumTraitsKnown()
        {
            return TraitsKnown.Count;
        }

        /// <summary>
        /// Counts entries, including a degree added more than once through LearnAboutDegree.
        /// </summary>
        public int NumDegreesKnown()
        {
            return DegreesKnown.Count;
        }

        /// <summary>
        /// True once at least one trait is known, including traits loaded from a MiniRelationship
        /// or copied from another record.
        /// </summary>
        public bool HasLearnedTrait
        {
            get
            {
                return TraitsKnown.Count > 0;
            }
        }

        /// <summary>
        /// Looks the trait up by name, and an unknown name does nothing. Otherwise the trait is
        /// learned with animations and notification on.
        /// </summary>
        public void LearnTrait(TraitNames traitName, SimDescription actor, SimDescription targetSim)
        {
            Trait traitFromDictionary = TraitManager.GetTraitFromDictionary(traitName);
            if (traitFromDictionary != null)
            {
                LearnTrait(traitFromDictionary, actor, targetSim, true);
            }
        }

        /// <summary>
        /// Passes shouldShowTNS as true; the name-based overload, LearnOneTrait and LearnXTraits
        /// use this.
        /// </summary>
        private void LearnTrait(Trait trait, SimDescription actorDescription, SimDescription targetSimDescription, bool playAnimations)
        {
            LearnTrait(trait, actorDescription, targetSimDescription, playAnimations, true);
        }

        /// <summary>
        /// Records a trait that actorDescription found out about targetSimDescription and raises
        /// the actor's charisma count. For non-pet sims with an instantiated actor, it sends an
        /// event. If the actor shares the trait, the target learns it back. Otherwise, for an
        /// active actor holding a trait in one of the new trait's additional sets, an
        /// incompatibility reaction plays. A notification and UI refresh follow unless suppressed.
        /// </summary>
        public void LearnTrait(Trait trait, SimDescription actorDescription, SimDescription targetSimDescription, bool playAnimations, bool shouldShowTNS)
        {
            // Already-known traits and traits not learnable through conversation stop here.
            // Repeated calls count once, and a trait learnable only at random is never recorded.
            if (!KnowsTrait(trait.Guid) && trait.CanBeLearnedThroughConversation)
            {
                // Added before the reciprocal call below. That call comes back here through the
                // target's record, finds the trait known and stops, which keeps the two records
                // from recursing without end.
                TraitsKnown.Add(trait.Guid);
                // Each newly learned trait raises TraitsLearned by one before the lifetime
                // opportunity check reads it.
                actorDescription.CharismaStats.TraitsLearned = actorDescription.CharismaStats.TraitsLearned + 1;
                SimDescription charismaSimDescription = actorDescription;
                Charisma.CheckForNewLifetimeOpp(charismaSimDescription);
                // With a pet on either side, the trait and charisma count are still recorded, but
                // events, reactions, the notification and the UI refresh are skipped.
                if (actorDescription.IsPet || targetSimDescription.IsPet)
                {
                    return;
                }
                Sim createdSim = actorDescription.CreatedSim;
                if (createdSim != null)
                {
                    EventTracker.SendEvent(new LearnedTraitEvent(createdSim, targetSimDescription, trait.Guid));
                    // Reactions are skipped while in the edit town state or while
                    // World.IsEditInGameFromWBMode is true.
                    if (!GameStates.IsEditTownState && !World.IsEditInGameFromWBMode())
                    {
                        Sim createdSim2 = targetSimDescription.CreatedSim;
                        if (createdSim2 != null)
                        {
                            // A shared trait makes the target learn it about the actor too, with
                            // animations off and the same shouldShowTNS.
                            if (createdSim.TraitManager.HasElement(trait.Guid))
                            {
                                Relationship relationship = Relationship.Get(actorDescription, targetSimDescription, true);
                                InformationLearnedAboutSim informationLearnedAboutSim = relationship.InformationAbout(actorDescription);
                                informationLearnedAboutSim.LearnTrait(trait, targetSimDescription, actorDescription, false, shouldShowTNS);
                                // Only with animations requested and the actor in a social do both
                                // sims show the trait icon. The actor then queues a Trait Bonding
                                // social toward the target as its next interaction, at critical
                                // NPC priority.
                                if (playAnimations && createdSim.IsSocializing)
                                {
                                    ThumbnailKey balloonIconKey = new ThumbnailKey(trait.IconKey, ThumbnailSize.Medium);
                                    createdSim.ThoughtBalloonManager.ShowBalloon(new ThoughtBalloonManager.BalloonData(balloonIconKey));
                                    createdSim2.ThoughtBalloonManager.ShowBalloon(new ThoughtBalloonManager.BalloonData(balloonIconKey));
                                    createdSim.InteractionQueue.AddNext(new SocialInteractionA.Definition("Trait Bonding", null, null, false).CreateInstance(createdSim2, createdSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false));
                                }
                            }
                            else if (createdSim.IsActiveSim && trait.AdditionalSetNumbers != null)
                            {
                                // For an active actor without the trait, each of the trait's
                                // additional set numbers is checked against the actor's own
                                // traits, and the first match for a set ends that set's search.
                                foreach (int num in trait.AdditionalSetNumbers)
                                {
                                    foreach (Trait trait2 in createdSim.TraitManager.List)
                                    {
                                        if (trait2.IsSet(num))
                                        {
                                            // Without animations or an ongoing social, a match
                                            // only ends the search for that set, with no reaction.
                                            if (!playAnimations || !createdSim.IsSocializing)
                                            {
                                                break;
                                            }
                                            // Each sim shows one of the two clashing trait icons
                                            // on the dislike axis, and the actor queues a Trait
                                            // Incompatibility social toward the target. When
                                            // several set numbers match, this runs once per
                                            // matching set.
                                            ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(new ThumbnailKey(trait.IconKey, ThumbnailSize.Medium));
                                            balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
                                            createdSim.ThoughtBalloonManager.ShowBalloon(balloonData);
                                            ThoughtBalloonManager.BalloonData balloonData2 = new ThoughtBalloonManager.BalloonData(new ThumbnailKey(trait2.IconKey, ThumbnailSize.Medium));
                                            balloonData2.LowAxis = ThoughtBalloonAxis.kDislike;
                                            createdSim2.ThoughtBalloonManager.ShowBalloon(balloonData2);
                                            createdSim.InteractionQueue.AddNext(new SocialInteractionA.Definition("Trait Incompatibility", null, null, false).CreateInstance(createdSim2, createdSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // The notification needs an active, non-suppressed actor and
                        // shouldShowTNS; the UI refresh needs only the flag to be off.
                        if (!sSuppressTNS)
                        {
                            if (createdSim.IsActiveSim)
                            {
                                if (shouldShowTNS)
                                {
                                    string text = LocalizeString("LearnTraitText", new object[]
                                    {
                                        createdSim,
                                        createdSim2,
                                        trait.Predicate(createdSim2)
                                    });
                                    StyledNotification.Format notification = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, targetSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0).mTemplateObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                                    StyledNotification.Show(notification, "tns_icon_bulb");
                                }
                            }
                            UpdateUI();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds with no duplicate check, so a known degree is listed again and counted twice.
        /// </summary>
        public void LearnAboutDegree(AcademicDegreeNames degreeLearned)
        {
            DegreesKnown.Add(degreeLearned);
            UpdateUI();
        }

        /// <summary>
        /// Candidates are the target's completed degrees that are not yet known; one is picked at
        /// random and learned.
        /// </summary>
        public void LearnAboutRandomDegree(SimDescription target)
        {
            List<IDegreeEntry> list = new List<IDegreeEntry>();
            foreach (IDegreeEntry degreeEntry in target.CareerManager.DegreeManager.GetCompletedDegreeEntries())
            {
                if (!KnowsDegree((AcademicDegreeNames)degreeEntry.DegreeGuid))
                {
                    list.Add(degreeEntry);
                }
            }
            IDegreeEntry randomObjectFromList = RandomUtil.GetRandomObjectFromList<IDegreeEntry>(list);
            LearnAboutDegree((AcademicDegreeNames)randomObjectFromList.DegreeGuid);
        }

        /// <summary>
        /// A target with no trait chip manager counts as fully known; otherwise every installed
        /// chip must be in the known list.
        /// </summary>
        public bool KnowsAllTraitChips(SimDescription target)
        {
            if (target.TraitChipManager == null)
            {
                return true;
            }
            foreach (TraitChip traitChip in target.TraitChipManager.GetInstalledTraitChips())
            {
                if (!KnowsTraitChip(traitChip.TraitChipName))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the notification by default.
        /// </summary>
        public void LearnAllTraitChips(SimDescription sim, SimDescription targetSim)
        {
            LearnAllTraitChips(sim, targetSim, true);
        }

        /// <summary>
        /// Adds each installed chip not yet known. Then, unless notifications are off, the learner
        /// is not active or the target has no chips, it shows one message listing every installed
        /// chip, not only the new ones.
        /// </summary>
        public void LearnAllTraitChips(SimDescription sim, SimDescription targetSim, bool showTNS)
        {
            if (targetSim.TraitChipManager == null)
            {
                return;
            }
            foreach (TraitChip traitChip in targetSim.TraitChipManager.GetInstalledTraitChips())
            {
                if (!KnowsTraitChip(traitChip.TraitChipName))
                {
                    TraitChipsKnown.Add(traitChip.TraitChipName);
                }
            }
            if (targetSim != null && !sSuppressTNS && showTNS && sim.CreatedSim.IsActiveSim && targetSim.TraitChipManager.GetInstalledTraitChips().Count > 0)
            {
                string text = string.Empty;
                foreach (TraitChip traitChip2 in targetSim.TraitChipManager.GetInstalledTraitChips())
                {
                    text += Localization.LocalizeString(traitChip2.TraitChipNameKey, new object[0]);
                    text += Localization.Comma;
                }
                // Trims the separator left after the last chip name, as in the degree list above.
                text = text.TrimEnd(Localization.Comma.ToCharArray());
                NotificationSystem.Show(TNSNames.LearnedTraitChips, targetSim.CreatedSim, sim.CreatedSim, null, null, new bool[]
                {
                    sim.IsFemale,
                    targetSim.IsFemale
                }, targetSim.IsFemale, null, new object[]
                {
                    sim.CreatedSim,
                    targetSim,
                    text
                });
            }
        }

        /// <summary>
        /// Candidates are unknown traits that CanBeLearnedRandomly and whose IntimacyLevel is at
        /// most socialIntimacyLevel. Null means there is no trait manager or no candidate. When
        /// there are no more candidates than traitsDesired, all of them are returned; otherwise
        /// traitsDesired distinct random picks are returned.
        /// </summary>
        public List<Trait> FindRandomTraitToLearn(SimDescription sim, SimDescription targetSim, int socialIntimacyLevel, int traitsDesired)
        {
            if (targetSim.TraitManager == null)
            {
                return null;
            }
            List<Trait> list = new List<Trait>();
            foreach (Trait trait in targetSim.TraitManager.List)
            {
                if (!KnowsTrait(trait.Guid) && socialIntimacyLevel >= trait.IntimacyLevel && trait.CanBeLearnedRandomly)
                {
                    list.Add(trait);
                }
            }
            if (list.Count != 0)
            {
                if (list.Count <= traitsDesired)
                {
                    return list;
                }
                List<int> list2 = new List<int>();
                // Draws indices from 0 to Count-1 until traitsDesired distinct ones are held,
                // discarding repeats. With 5 candidates and 2 wanted, draws of 3, 3, 1 give
                // indices 3 and 1. The loop ends because traitsDesired is below Count here.
                while (list2.Count < traitsDesired)
                {
                    int randomIndex = RandomUtil.GetInt(0, list.Count - 1);
                    if (!list2.Contains(randomIndex))
                    {
                        list2.Add(randomIndex);
                    }
                }
                List<Trait> list3 = new List<Trait>();
                foreach (int index in list2)
                {
                    list3.Add(list[index]);
                }
                return list3;
            }
            return null;
        }

        /// <summary>
        /// Rolls 0 to 100 once. A Perceptive learner passes under its own tuning threshold, and any
        /// learner passes under the base threshold. A roll of 30 passes only thresholds above 30.
        /// Only a passing roll calls LearnRandomTrait, whose result is returned.
        /// </summary>
        public bool ConsiderLearningRandomTrait(SimDescription sim, SimDescription targetSim, int socialIntimacyLevel)
        {
            float num = RandomUtil.GetFloat(0f, 100f);
            return ((sim.TraitManager.HasElement(TraitNames.Perceptive) && num < TraitTuning.kPercentChanceOfLearningRandomTraitPerceptive) || num < SocialComponent.kPercentChanceOfLearningRandomTrait) && LearnRandomTrait(sim, targetSim, socialIntimacyLevel, true, true);
        }

        /// <summary>
        /// Uses socialIntimacyLevel as a percent chance: at level 30, rolls below 30 succeed. Only
        /// an unknown status can be learned. Success goes through the IsRichKnown setter, so its
        /// event and notification run.
        /// </summary>
        public bool ConsiderLearningWhetherSimIsRich(SimDescription sim, SimDescription targetSim, int socialIntimacyLevel)
        {
            float num = RandomUtil.GetFloat(0f, 100f);
            if (num < socialIntimacyLevel && !IsRichKnown)
            {
                IsRichKnown = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills in a housemate's record in one go. First come one to four random trait attempts at
        /// full intimacy with no animation or notification. Next the partner, career, sign,
        /// celebrity and alma mater flags are set through their setters, with notifications
        /// governed by suppressTNS. Last come all installed trait chips. IsRichKnown, HomeKnown and
        /// pregnancy are left as they are.
        /// </summary>
        public void LearnInfoAboutHouseholdMember(SimDescription sim, SimDescription targetSim, bool suppressTNS)
        {
            // The static flag is set for the setters below and set to false afterwards, whatever
            // it held before.
            sSuppressTNS = suppressTNS;
            // Each attempt can learn one or two traits depending on charisma, so up to eight
            // traits can be learned, fewer when candidates run out.
            int num = RandomUtil.GetInt(1, 4);
            for (int i = 0; i < num; i++)
            {
                LearnRandomTrait(sim, targetSim, 100, false, false);
            }
            PartnerKnown = true;
            CareerKnown = true;
            SignKnown = true;
            KnowsCelebrityLevel = true;
            AlmaMaterKnown = true;
            sSuppressTNS = false;
            // Chips are added with no known check, so a second call lists them twice.
            if (targetSim.TraitChipManager != null)
            {
                foreach (TraitChip traitChip in targetSim.TraitChipManager.GetInstalledTraitChips())
                {
                    TraitChipsKnown.Add(traitChip.TraitChipName);
                }
            }
        }

        /// <summary>
        /// Seeks one trait, or two when the learner's charisma skill IsPersonable. Returns true
        /// when any candidate was found, even if LearnTrait records nothing for a trait not
        /// learnable through conversation.
        /// </summary>
        public bool LearnRandomTrait(SimDescription sim, SimDescription targetSim, int socialIntimacyLevel, bool playAnimations, bool shouldShowTNS)
        {
            int num = 1;
            if (sim.SkillManager != null)
            {
                Charisma skill = sim.SkillManager.GetSkill<Charisma>(SkillNames.Charisma);
                if (skill != null && skill.IsPersonable())
                {
                    num = 2;
                }
            }
            List<Trait> list = FindRandomTraitToLearn(sim, targetSim, socialIntimacyLevel, num);
            if (list != null)
            {
                foreach (Trait trait in list)
                {
                    LearnTrait(trait, sim, targetSim, playAnimations, shouldShowTNS);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignores intimacy and picks one random, unknown, randomly learnable trait to learn with
        /// animations and notification. The returned trait may not be recorded, since LearnTrait
        /// also needs CanBeLearnedThroughConversation. Null means there was no candidate.
        /// </summary>
        public Trait LearnOneTrait(Sim sim, Sim targetSim)
        {
            Trait trait = null;
            List<Trait> list = new List<Trait>();
            foreach (Trait trait2 in targetSim.TraitManager.List)
            {
                if (!KnowsTrait(trait2.Guid) && trait2.CanBeLearnedRandomly)
                {
                    list.Add(trait2);
                }
            }
            if (list.Count != 0)
            {
                int randomIndex = RandomUtil.GetInt(0, list.Count - 1);
                trait = list[randomIndex];
            }
            if (trait != null)
            {
                LearnTrait(trait, sim.SimDescription, targetSim.SimDescription, true);
            }
            return trait;
        }

        /// <summary>
        /// Set only by LearnXTraits, and carried over by CopyInfo.
        /// </summary>
        public bool HasBeenObserved
        {
            get
            {
                return mbHasBeenObserved;
            }
        }

        /// <summary>
        /// Picks up to targetNumTraitsToLearn distinct traits without replacement, removing each
        /// pick from the pool; asking for 3 with 2 candidates learns 2. The observed flag is set
        /// even when nothing was learned.
        /// </summary>
        public void LearnXTraits(Sim sim, Sim targetSim, int targetNumTraitsToLearn)
        {
            int num = targetNumTraitsToLearn;
            List<Trait> list = new List<Trait>();
            foreach (Trait trait in targetSim.TraitManager.List)
            {
                if (!KnowsTrait(trait.Guid) && trait.CanBeLearnedRandomly)
                {
                    list.Add(trait);
                }
            }
            num = Math.Min(targetNumTraitsToLearn, list.Count);
            for (int i = 0; i < num; i++)
            {
                int randomIndex = RandomUtil.GetInt(0, list.Count - 1);
                Trait trait2 = list[randomIndex];
                LearnTrait(trait2, sim.SimDescription, targetSim.SimDescription, true);
                list.Remove(trait2);
            }
            mbHasBeenObserved = true;
        }

        /// <summary>
        /// The sim argument is not read. Both overloads return true as soon as one unknown,
        /// randomly learnable trait remains.
        /// </summary>
        public bool CanSimLearnAnyMoreTraits(Sim sim, Sim targetSim)
        {
            foreach (Trait trait in targetSim.TraitManager.List)
            {
                if (!KnowsTrait(trait.Guid) && trait.CanBeLearnedRandomly)
                {
                    return true;
                }
            }
            return false;
        }

        public bool CanSimLearnAnyMoreTraits(SimDescription targetSim)
        {
            foreach (Trait trait in targetSim.TraitManager.List)
            {
                if (!KnowsTrait(trait.Guid) && trait.CanBeLearnedRandomly)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every UI refresh goes through the owning relationship.
        /// </summary>
        private void UpdateUI()
        {
            mParent.UpdateSocializingUI();
        }

        /// <summary>
        /// Loads five flags and the trait list straight into the fields, bypassing the setters, so
        /// no events, notifications or UI refresh happen. Pregnancy, home, observed, celebrity,
        /// degrees and trait chips keep their values, and the trait list is replaced by whatever
        /// KnownTraits returns.
        /// </summary>
        internal void UpdateFromMiniRelationship(MiniRelationship mr)
        {
            mPartnerKnown = mr.HasFlags(MiniRelationship.FlagField.KnowsPartner);
            mCareerKnown = mr.HasFlags(MiniRelationship.FlagField.KnowsCareer);
            mIsRichKnown = mr.HasFlags(MiniRelationship.FlagField.IsKnownRich);
            mSignKnown = mr.HasFlags(MiniRelationship.FlagField.SignKnown);
            mAlmaMaterKnown = mr.HasFlags(MiniRelationship.FlagField.AlmaMaterKnown);
            TraitsKnown = mr.KnownTraits();
        }

        /// <summary>
        /// Binds the record to its learner and its owning relationship; every setter and UpdateUI
        /// depend on both.
        /// </summary>
        public InformationLearnedAboutSim(SimDescription learner, Relationship r)
        {
            mLearner = learner;
            mParent = r;
        }

        /// <summary>
        /// Leaves mLearner and mParent null, while the three lists still get their field
        /// initializers.
        /// </summary>
        private InformationLearnedAboutSim()
        {
        }

        /// <summary>
        /// Copies every flag, but the three lists are copied by reference. Afterwards both records
        /// share the same list objects, so a trait learned through either appears in both. mLearner
        /// and mParent are not copied.
        /// </summary>
        internal void CopyInfo(InformationLearnedAboutSim info)
        {
            mPartnerKnown = info.mPartnerKnown;
            mCareerKnown = info.mCareerKnown;
            mIsPregnancyKnown = info.mIsPregnancyKnown;
            mIsRichKnown = info.mIsRichKnown;
            mHomeKnown = info.mHomeKnown;
            mbHasBeenObserved = info.mbHasBeenObserved;
            mSignKnown = info.mSignKnown;
            mKnowsCelebrityLevel = info.mKnowsCelebrityLevel;
            mAlmaMaterKnown = info.mAlmaMaterKnown;
            TraitsKnown = info.TraitsKnown;
            DegreesKnown = info.DegreesKnown;
            TraitChipsKnown = info.TraitChipsKnown;
        }

        /// <summary>
        /// Prefixes the key with this class's localization section; LearnTrait builds its message
        /// through this.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Socializing/InformationLearnedAboutSim:" + name, parameters);
        }

        /// <summary>
        /// Same text as the prefix built in LocalizeString.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Socializing/InformationLearnedAboutSim";

        /// <summary>
        /// Static and shared by every record, so suppression set for one learner silences
        /// notifications from all records until it is cleared. Setters still change data, and most
        /// still raise events, while it is on.
        /// </summary>
        public static bool sSuppressTNS;

        /// <summary>
        /// The sim doing the learning; the other side of the relationship comes from mParent.
        /// </summary>
        private SimDescription mLearner;

        /// <summary>
        /// The relationship holding this record; it supplies the other sim and the UI refresh.
        /// </summary>
        private Relationship mParent;

        private bool mPartnerKnown;

        private bool mCareerKnown;

        private bool mIsPregnancyKnown;

        private bool mIsRichKnown;

        private bool mHomeKnown;

        private bool mbHasBeenObserved;

        private bool mSignKnown;

        private bool mAlmaMaterKnown;

        private bool mKnowsCelebrityLevel;

        /// <summary>
        /// LearnTrait adds only unknown traits, but loading or copying replaces the whole list.
        /// </summary>
        private List<TraitNames> TraitsKnown = new List<TraitNames>();

        /// <summary>
        /// Can hold repeats, since LearnAboutDegree does not check before adding.
        /// </summary>
        private List<AcademicDegreeNames> DegreesKnown = new List<AcademicDegreeNames>();

        /// <summary>
        /// LearnAllTraitChips checks for repeats before adding; LearnInfoAboutHouseholdMember does
        /// not.
        /// </summary>
        private List<TraitChipName> TraitChipsKnown = new List<TraitChipName>();
    }
}
