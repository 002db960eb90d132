/*
 * Implements a viewable trophy object that records a competition type, a competition level, a
 * robot's name and whether that robot is female. The values arrive through
 * ServoBotTrophyParameters, which OnCreation reads, or through ImportContent. The level drives
 * most behaviour: it picks the material state set in OnStartup and on import, the price bump added
 * in Cost, and the state hash used for the thumbnail. Stacking compares level and type, and OnView
 * turns all four fields into a localized notification.
 */
using System;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Skills = Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Rewards
{
    public class ServoBotTrophy : GameObject, IViewable
    {
        #region Tunables
        /// <summary>
        /// Both view distances are returned unchanged by MinDistanceFromObjectToView and
        /// MaxDistanceFromObjectToView, so by default a viewing Sim is placed between 1 and 4 units
        /// away.
        /// </summary>
        [Tunable]
        [TunableComment("Minimum Distance at which the Sim would perform View Object interaction. Positive float.")]
        private static float kMinDistanceToView = 1f;

        [Tunable]
        [TunableComment("Maximum Distance at which the Sim would perform View Object interaction. Positive float.")]
        private static float kMaxDistanceToView = 4f;

        /// <summary>
        /// The three price bumps default to 0, so out of the box Cost equals base.Cost for every
        /// recognised level.
        /// </summary>
        [TunableComment("Cost: Simoleans.  Description: Price bump for Beginner Level Trophies.")]
        [Tunable]
        public static int kBegTrophyCost = 0;

        [Tunable]
        [TunableComment("Cost: Simoleans.  Description: Price bump for Advanced Level Trophies.")]
        public static int kAdvTrophyCost = 0;

        [TunableComment("Cost: Simoleans.  Description: Price bump for International Level Trophies.")]
        [Tunable]
        public static int kIntTrophyCost = 0;
        #endregion

        #region Other

        /// <summary>
        /// These three strings serve as material state names for SetMaterial, and their hashes are
        /// also used by GetThumbnailKey, so the model and its thumbnail stay in step.
        /// </summary>
        private const string kBeginnerLevelMaterial = "Beginner";

        private const string kAdvancedLevelMaterial = "Advanced";

        private const string kInternationalLevelMaterial = "International";

        /// <summary>
        /// Property keys for ExportContent and ImportContent; each field is written and read under
        /// the same key.
        /// </summary>
        private const uint kCompetitionType = 261673238u;

        private const uint kCompetitionLevel = 261673244u;

        private const uint kServoBotName = 261673247u;

        private const uint kServoBotIsFemale = 261673252u;

        private int mCompetitionType;

        private CompetitionLevel mCompetitionLevel;

        private string mServoBotName;

        private bool mWinnerIsFemale;

        #endregion

        /// <summary>
        /// Copies the creator's parameters into the fields before base.OnCreation runs; if no
        /// ServoBotTrophyParameters were supplied, the fields keep their defaults (type 0, null
        /// name, not female).
        /// </summary>
        public override void OnCreation()
        {
            ServoBotTrophyParameters param = Simulator.GetObjectInitParameters(ObjectId) as ServoBotTrophyParameters;
            if (param != null)
            {
                mCompetitionType = param.CompetitionType;
                mCompetitionLevel = param.CompetitionLevel;
                mServoBotName = param.SBName;
                mWinnerIsFemale = param.SBIsFemale;
            }

            base.OnCreation();
        }

        /// <summary>
        /// Any level other than the three handled ones yields an empty state name.
        /// </summary>
        private string GetMaterialState(CompetitionLevel level)
        {
            switch (level)
            {
                case CompetitionLevel.Beginner:
                    return ServoBotTrophy.kBeginnerLevelMaterial;
                case CompetitionLevel.Advanced:
                    return ServoBotTrophy.kAdvancedLevelMaterial;
                case CompetitionLevel.International:
                    return ServoBotTrophy.kInternationalLevelMaterial;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Runs after OnCreation, so mCompetitionLevel is already set when the material is chosen
        /// here.
        /// </summary>
        public override void OnStartup()
        {
            base.AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
            base.AddInteraction(ViewObjects.Singleton);
            this.SetMaterial(this.GetMaterialState(this.mCompetitionLevel));
        }

        /// <summary>
        /// Adds the tunable bump for the current level to the base price, e.g. base 100 with
        /// Advanced and kAdvTrophyCost 25 gives 125; an unrecognised level gives 0 rather than the
        /// base price.
        /// </summary>
        public override int Cost
        {
            get
            {
                switch (this.mCompetitionLevel)
                {
                    case CompetitionLevel.Beginner:
                        return base.Cost + kBegTrophyCost;
                    case CompetitionLevel.Advanced:
                        return base.Cost + kAdvTrophyCost;
                    case CompetitionLevel.International:
                        return base.Cost + kIntTrophyCost;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Builds the model key from the instance name, then hashes the same material state name
        /// used by SetMaterial, so the thumbnail shows the correct level variant.
        /// </summary>
        public override ThumbnailKey GetThumbnailKey()
        {
            ResourceKey key2 = UIUtils.GetModelResourceKey(base.ObjectInstanceName, ProductVersion.EP11);
            uint stateHash = ResourceUtils.HashString32(this.GetMaterialState(this.mCompetitionLevel));
            return new ThumbnailKey(key2, ThumbnailSize.Medium, 0, stateHash);
        }

        public override bool PackForMovingOverride()
        {
            return true;
        }

        /// <summary>
        /// Only level and type are compared; name and gender are not, so trophies won by different
        /// robots still stack when these two match.
        /// </summary>
        public override bool StacksWith(IGameObject other)
        {
            ServoBotTrophy trophy = other as ServoBotTrophy;
            return ((trophy != null) && ((trophy.mCompetitionLevel == this.mCompetitionLevel) && (trophy.mCompetitionType == this.mCompetitionType)));
        }

        #region IExportableContent Methods
        /// <summary>
        /// Writes the four trophy fields before handing off to the base export, which must see the
        /// same writer.
        /// </summary>
        public override bool ExportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteString(kServoBotName, mServoBotName);
            writer.WriteBool(kServoBotIsFemale, mWinnerIsFemale);
            writer.WriteInt32(kCompetitionType, mCompetitionType);
            writer.WriteInt32(kCompetitionLevel, (int)mCompetitionLevel);

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        /// <summary>
        /// Missing keys fall back to an empty name, not female, type 0 and level 0.
        /// </summary>
        public override bool ImportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadString(kServoBotName, out mServoBotName, string.Empty);
            reader.ReadBool(kServoBotIsFemale, out mWinnerIsFemale, false);

            int num;
            reader.ReadInt32(kCompetitionType, out num, 0);
            mCompetitionType = num;

            int num2;
            reader.ReadInt32(kCompetitionLevel, out num2, 0);
            // Only the low byte of the stored integer survives the cast, e.g. a stored 258 becomes
            // level 2.
            mCompetitionLevel = (CompetitionLevel)((byte)num2);

            // The material is reapplied here because imported values replace those that OnStartup
            // used.
            SetMaterial(GetMaterialState(mCompetitionLevel));

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }
        #endregion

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
            get
            {
                return kMinDistanceToView;
            }
        }

        public float MaxDistanceFromObjectToView
        {
            get
            {
                return kMaxDistanceToView;
            }
        }

        public bool IsViewable(Sim viewingSim)
        {
            return true;
        }

        /// <summary>
        /// The string held in level is looked up by the numeric competition type, and winnerLevel
        /// by the level's enum name; both use the gendered form chosen by mWinnerIsFemale. The
        /// robot name, level and winnerLevel fill the notification's three arguments in that order.
        /// </summary>
        public void OnView(Sim viewingSim)
        {
            string level = Localization.LocalizeString(mWinnerIsFemale, "Gameplay/Objects/RabbitHoles/ServoBotArena:" + mCompetitionType.ToString(), new object[0]);
            string winnerLevel = Localization.LocalizeString(mWinnerIsFemale, "Gameplay/Objects/RabbitHoles/ServoBotArena/EnterCompetition:" + mCompetitionLevel.ToString(), new object[0]);
            viewingSim.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Excel/Notifications:ViewServoBotTrophy", new object[] { mServoBotName, level, winnerLevel }), StyledNotification.NotificationStyle.kSystemMessage);
        }

        /// <summary>
        /// Viewing Sims route to the trophy itself.
        /// </summary>
        public GameObject GetViewRouteTarget()
        {
            return this;
        }
    }

    /// <summary>
    /// Carries award data from whoever creates the trophy to ServoBotTrophy.OnCreation, which reads
    /// it through Simulator.GetObjectInitParameters.
    /// </summary>
    public class ServoBotTrophyParameters : Simulator.ObjectInitParameters
    {
        public int CompetitionType;
        public CompetitionLevel CompetitionLevel;
        public string SBName;
        public bool SBIsFemale;

        protected ServoBotTrophyParameters()
        { }

        /// <summary>
        /// The robot's full name and gender are copied out at this point, so the trophy keeps no
        /// reference to the Sim; competitorBot must not be null.
        /// </summary>
        public ServoBotTrophyParameters(int competitionType, CompetitionLevel competitionLevel, Sim competitorBot)
        {
            this.CompetitionType = competitionType;
            this.CompetitionLevel = competitionLevel;
            this.SBName = competitorBot.FullName;
            this.SBIsFemale = competitorBot.SimDescription.IsFemale;
        }
    }
}
