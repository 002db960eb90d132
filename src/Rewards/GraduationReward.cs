/*
 * Makes the graduation ribbon item a sim can carry in inventory and view, which records the school
 * name, the graduate's name and gender, and which school reward they got. The data arrives through
 * GraduationRewardInitParameters at creation, is saved and loaded under fixed property keys, and
 * picks both the ribbon material and its thumbnail. Viewing the ribbon shows a notification built
 * from the stored names and the localized reward. The catalog name comes from the reward's enum
 * name.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace;
using Sims3.UI;
using GraduationRewardChoices = Sims3.Gameplay.Careers.School.GraduationReward;

namespace Sims3.Gameplay.Rewards
{
    public class GraduationReward : GameObject, IViewable, INonPurgeableFromNPCInventory, GameObject.IDoNotDuplicateOnClone
    {
        #region IGameObject getters
        /// <summary>
        /// These tunables feed MinDistanceFromObjectToView and MaxDistanceFromObjectToView, which
        /// set how close a viewing sim stands.
        /// </summary>
        [Tunable, TunableComment("Minimum Distance at which the sim would perform View Object interaction. Positive float.")]
        static private float kMinDistanceToView = 1f;

        [Tunable, TunableComment("Maximum Distance at which the sim would perform View Object interaction. Positive float.")]
        static private float kMaxDistanceToView = 4f;
        #endregion
        #region Exportables
        /// <summary>
        /// Keys for the four saved fields. ExportContent and ImportContent must use the same key
        /// for each field, or loading falls back to the defaults.
        /// </summary>
        private const uint kSimName = 0x0AF367AE;
        private const uint kSchoolName = 0x0AF367B4;
        private const uint kIsFemale = 0x0AF367BA;
        private const uint kReward = 0x0AF367BD;

        private string mSchoolName;
        private string mSimName;
        private bool mIsFemale;
        private GraduationRewardChoices mReward;

        #endregion

        public GraduationReward()
        {
        }

        public override void OnCreation()
        {
            // The cast yields null when the object was created without these parameters, and the
            // fields then keep their default values.
            GraduationRewardInitParameters initializer = Simulator.GetObjectInitParameters(ObjectId) as GraduationRewardInitParameters;
            if (initializer != null)
            {
                mSchoolName = initializer.SchoolName;
                mSimName = initializer.Name;
                mIsFemale = initializer.IsFemale;
                mReward = initializer.Reward;
            }
            base.OnCreation();
        }

        public override void OnStartup()
        {
            // Makes the ribbon a sim inventory item. The no-stack flag keeps each ribbon, with its
            // own names and reward, as a separate entry.
            this.AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
            base.AddInteraction(ViewObjects.Singleton);
            AddFlags(FlagField.DoesNotStack);

            // Applies the reward's material at startup; ImportContent does this again after
            // reading saved data.
            UpdateMaterialState();
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            string materialName = GetMaterialName();
            if (materialName != null)
            {
                // Hashing the material name into the key gives each ribbon variant its own
                // thumbnail; rewards with no material use the base thumbnail.
                return new ThumbnailKey(CatalogModelKey, ThumbnailSize.Medium, 0, ResourceUtils.HashString32(materialName));
            }
            else
            {
                return base.GetThumbnailKey();
            }
        }

        /// <summary>
        /// MotiveFail and NeverLeaveHome both map to "ribbonLoser", and None maps to the
        /// valedictorian ribbon. Any reward value not listed here returns null, so no material is
        /// set.
        /// </summary>
        private string GetMaterialName()
        {
            switch (mReward)
            {
                case GraduationRewardChoices.Arrested:
                    return "ribbonRebellious";
                case GraduationRewardChoices.MotiveFail:
                    return "ribbonLoser";
                case GraduationRewardChoices.TakeOver:
                    return "ribbonGeniusEvil";
                case GraduationRewardChoices.LifetimeWish:
                    return "ribbonWorkaholic";
                case GraduationRewardChoices.OffendOthers:
                    return "ribbonInsane";
                case GraduationRewardChoices.BurnDown:
                    return "ribbonPyromaniac";
                case GraduationRewardChoices.SportsStar:
                    return "ribbonAthletic";
                case GraduationRewardChoices.Artistic:
                    return "ribbonArtistic";
                case GraduationRewardChoices.Novelist:
                    return "ribbonBookWorm";
                case GraduationRewardChoices.SaveTheWorld:
                    return "ribbonBrave";
                case GraduationRewardChoices.Hacker:
                    return "ribbonComputerWhiz";
                case GraduationRewardChoices.NeverLeaveHome:
                    return "ribbonLoser";
                case GraduationRewardChoices.Mediocre:
                    return "ribbonMediocre";
                case GraduationRewardChoices.BigFamily:
                    return "ribbonFamily";
                case GraduationRewardChoices.Popular:
                    return "ribbonCharismatic";
                case GraduationRewardChoices.Millionaire:
                    return "ribbonFrugal";
                case GraduationRewardChoices.ClassClown:
                    return "ribbonHumor";
                case GraduationRewardChoices.Electrocuted:
                    return "ribbonHandy";
                case GraduationRewardChoices.GetMarried:
                    return "ribbonHopelessRomantic";
                case GraduationRewardChoices.RockStar:
                    return "ribbonVirtuoso";
                case GraduationRewardChoices.None:
                    return "ribbonValedictorian";
                default:
                    return null;
            }
        }
        private void UpdateMaterialState()
        {
            string materialName = GetMaterialName();
            // A null name leaves the model's current material in place.
            if (!string.IsNullOrEmpty(materialName))
            {
                SetMaterial(materialName);
            }
        }

        public override bool PackForMovingOverride()
        {
            return true;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteString(kSimName, mSimName);
            writer.WriteString(kSchoolName, mSchoolName);
            writer.WriteBool(kIsFemale, mIsFemale);
            writer.WriteUint32(kReward, (uint)mReward);

            // The ribbon's own fields are written before the base object's data.
            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadString(kSimName, out mSimName, "");
            reader.ReadString(kSchoolName, out mSchoolName, "");
            reader.ReadBool(kIsFemale, out mIsFemale, false);
            uint rewardInt;
            // A missing key reads as 0, and the raw number is cast to the enum without a range
            // check, so an unknown value reaches GetMaterialName's default case and gets no
            // material.
            reader.ReadUint32(kReward, out rewardInt, 0);
            mReward = (GraduationRewardChoices)rewardInt;
            // Refreshes the material here because the reward may have changed since OnStartup.
            UpdateMaterialState();

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }



        public override string CatalogName
        {
            get
            {
                // The key is built from the enum member name; for example, SportsStar looks up
                // "Gameplay/Careers/School:SportsStar", with the stored gender choosing the text
                // form.
                return Localization.LocalizeString(mIsFemale, "Gameplay/Careers/School:" + mReward.ToString(), new object[] { });
            }
        }

        public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
        {
            return false;
        }

        public string GetViewInteractionName(Sim actor)
        {
            return ViewObjects.DefaultInteractionName;
        }

        public float MinDistanceFromObjectToView
        {
            get { return kMinDistanceToView; }
        }

        public float MaxDistanceFromObjectToView
        {
            get { return kMaxDistanceToView; }
        }

        public bool IsViewable(Sim viewingSim)
        {
            return true;
        }

        public void OnView(Sim viewingSim)
        {
            // The None reward uses a named notification that takes the school and sim names. Every
            // other reward gets a system message that combines the sim name with the localized
            // reward.
            if (mReward == GraduationRewardChoices.None) // Valedictorian has no prize, use flavor text.
            {
                viewingSim.ShowTNSIfSelectable(TNSNames.ValedictorianView, this, null, null, mIsFemale, false, mSchoolName, mSimName);
            }
            else
            {
                string localizedReward = Localization.LocalizeString(mIsFemale, "Gameplay/Careers/School:" + mReward.ToString(), new object[] { });
                string notificationText = Localization.LocalizeString(mIsFemale, "Gameplay/Careers:ViewTNS", mSimName, localizedReward);
                viewingSim.ShowTNSIfSelectable(notificationText, StyledNotification.NotificationStyle.kSystemMessage, ObjectId);
            }
        }

        public GameObject GetViewRouteTarget()
        {
            return this;
        }
    }

    public class GraduationRewardInitParameters : Simulator.ObjectInitParameters
    {
        public string SchoolName;
        public string Name;
        public bool IsFemale;
        public GraduationRewardChoices Reward;

        protected GraduationRewardInitParameters()
        {
        }

        /// <summary>
        /// Copies the sim's full name and gender when the ribbon is made, so the ribbon keeps
        /// showing them without any later reference to the sim; the sim passed in must not be null.
        /// </summary>
        public GraduationRewardInitParameters(string schoolName, GraduationRewardChoices reward, Sim sim)
        {
            this.SchoolName = schoolName;
            this.Name = sim.FullName;
            this.IsFemale = sim.SimDescription.IsFemale;
            this.Reward = reward;
        }
    }
}
