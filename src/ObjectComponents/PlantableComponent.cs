/*
 * Attaches planting data to a game object: the plant definition it grows, a quality level, whether
 * it is a seed, and whether the player knows what it is. The full constructor resolves the
 * definition by name and turns a Quality into its median level. ExportContent and ImportContent
 * write and read these values under one child key, and import reports failure when no definition
 * is left. OnStartup registers the planting and pickup interactions, and OnCreation and OnLoad put
 * seeds on the seed model. Two static tests, an opportunity prerequisite and a gardening skill
 * check, decide whether a sim may plant the object.
 */
namespace Sims3.Gameplay.ObjectComponents
{

    using Sims3.UI;
    using Sims3.SimIFace;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Opportunities;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Utilities;
    using Sims3.Gameplay.Objects.Gardening;
    using Sims3.Gameplay.Core;
    using Sims3.SimIFace.CustomContent;


    public class PlantableComponent : StaticObjectComponent
    {
        /// <summary>
        /// Prefix for this component's strings; LocalizeString joins it to an entry name with a
        /// colon.
        /// </summary>
        const string
            sLocalizationKey = "Gameplay/ObjectComponents/PlantableComponent";

        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        const string
            kSeedModelName = "seed";

        public const string
            kGeoStateSurfaceAndSimCarry = "plantSurface",
            kGeoStateOnPlant = "plantHarvest",
            kPlantableCarryModelName = "harvestable";

        /// <summary>
        /// Property-stream keys run consecutively from the component key, and export and import
        /// share them, so changing any value means content written with the old keys is no longer
        /// found on import.
        /// </summary>
        const uint
            kPlantableComponentKey = 0x60CB0C1,
            kPlantKey = kPlantableComponentKey + 1,
            kQualityLevelKey = kPlantKey + 1,
            kIsSeedKey = kQualityLevelKey + 1,
            kPlayerKnowledgeKey = kIsSeedKey + 1;


        /// <summary>
        /// Set from the plant name in the constructor and on import; ImportContent returns false
        /// when this ends up null.
        /// </summary>
        public PlantDefinition
            PlantDef;

        /// <summary>
        /// Set only by the constructor or by import, and read by SeedInitializeModel to choose the
        /// seed model.
        /// </summary>
        bool
            mIsSeed;

        public PlayerDisclosure
            PlayerKnowledgeOfPlantableType;

        public bool
            InSeedSpawner;

        /// <summary>
        /// The parameterless constructor keeps this neutral median until ImportContent overwrites
        /// it.
        /// </summary>
        public float
            QualityLevel = Plant.GetQualityLevelMedian(Quality.Neutral);

        public override System.Type BaseType
        {
            get { return typeof(PlantableComponent); }
        }

        public bool
            IsSeed
        {
            get { return mIsSeed; }
        }

        public PlantableComponent()
        {
        }
        /// <summary>
        /// Shorthand for a neutral-quality, non-seed plantable that the player already knows.
        /// </summary>
        public PlantableComponent(GameObject o, string plantName) :
           this(o, plantName, Quality.Neutral, false, PlayerDisclosure.Exposed)
        {
        }
        /// <summary>
        /// The quality is stored as the median level for that quality, not as the enum value.
        /// </summary>
        public PlantableComponent(GameObject o, string plantName, Quality quality, bool isSeed,
                                  PlayerDisclosure playerKnowledgeOfPlantableType) :
           base(o)
        {
            PlantDef = PlantDefinition.GetPlantDefinition(plantName);
            QualityLevel = Plant.GetQualityLevelMedian(quality);
            mIsSeed = isSeed;
            PlayerKnowledgeOfPlantableType = playerKnowledgeOfPlantableType;
        }

        /// <summary>
        /// Player knowledge is reduced to a bool, true only for Exposed. CommitChild closes the
        /// child after all four writes, and the method returns true in every case.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            IPropertyStreamWriter child = writer.CreateChild(kPlantableComponentKey);
            child.WriteString(kPlantKey, PlantDef.PlantName);
            child.WriteFloat(kQualityLevelKey, QualityLevel);
            child.WriteBool(kIsSeedKey, mIsSeed);
            child.WriteBool(kPlayerKnowledgeKey, (PlayerKnowledgeOfPlantableType == PlayerDisclosure.Exposed));
            writer.CommitChild();
            return true;
        }

        /// <summary>
        /// Reads the same four keys with the defaults: empty name, quality 0, seed true, known
        /// true. If the child is absent, every field keeps its current value and the result depends
        /// only on the existing PlantDef.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            IPropertyStreamReader child = reader.GetChild(kPlantableComponentKey);
            if (child != null)
            {
                string plantDefName;
                child.ReadString(kPlantKey, out plantDefName, "");
                // A missing quality key gives 0, not the neutral median used by the constructors.
                child.ReadFloat(kQualityLevelKey, out QualityLevel, 0f);
                child.ReadBool(kIsSeedKey, out mIsSeed, true);
                bool playerKnowsPlantable;
                child.ReadBool(kPlayerKnowledgeKey, out playerKnowsPlantable, true);

                PlantDef = PlantDefinition.GetPlantDefinition(plantDefName);
                // Only two disclosure values come back, so any non-Exposed value written by
                // ExportContent is restored as Concealed.
                if (playerKnowsPlantable)
                {
                    PlayerKnowledgeOfPlantableType = PlayerDisclosure.Exposed;
                }
                else
                {
                    PlayerKnowledgeOfPlantableType = PlayerDisclosure.Concealed;
                }
            }

            // Fails the import when the name did not resolve, including when the child was absent
            // and no definition was set before.
            if (PlantDef == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pick-up and plant-here go on the object in the world, and plant and plant-many go in
        /// inventory; science analysis is added to both only when EP9 is installed.
        /// </summary>
        public override void OnStartup()
        {
            Owner.AddInteraction(PickUpPlantable.Singleton);
            Owner.AddInteraction(PlantObjectHere.Singleton);
            Owner.AddInventoryInteraction(PlantObject.Singleton);
            Owner.AddInventoryInteraction(PlantManyObjects.Singleton);
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                Owner.AddInteraction(Sims3.Gameplay.Skills.ScienceSkill.ScienceAnalyze.Singleton);
                Owner.AddInventoryInteraction(Sims3.Gameplay.Skills.ScienceSkill.ScienceAnalyze.Singleton);
            }
        }

        /// <summary>
        /// Runs here and in OnLoad so a seed shows the seed model both when first made and after a
        /// load; non-seeds keep their current model.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();

            SeedInitializeModel();
        }

        public override void OnLoad()
        {
            base.OnLoad();

            SeedInitializeModel();
        }

        void SeedInitializeModel()
        {
            if (IsSeed)
            {
                Owner.SetModel(kSeedModelName);
            }
        }

        /// <summary>
        /// Returns false when the object has no plantable component, or when its definition names a
        /// prerequisite opportunity the sim has not completed. A sim with no opportunity manager
        /// passes the check.
        /// </summary>
        public static bool PlantInteractionOpportunityTest(Sim sim, GameObject plantableObject)
        {
            PlantableComponent plantableComp = plantableObject.Plantable;

            if (plantableComp == null)
            {
                return false;
            }

            if (plantableComp.PlantDef.OpportunityPrerequisite != OpportunityNames.Undefined)
            {
                if (sim.OpportunityManager != null && !sim.OpportunityManager.HasCompletedOpportunity(plantableComp.PlantDef.OpportunityPrerequisite))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Example: a sim with no gardening skill passes for a Common plant and fails for any other
        /// rarity. With skill level 3 and a requirement of 5, the sim fails; at level 5 or above,
        /// it passes. Failing sets a greyed-out tooltip, and an object without the component fails
        /// with no tooltip.
        /// </summary>
        public static bool PlantInteractionGardeningSkillTest(Sim sim, GameObject plantableObject, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            PlantableComponent plantableComp = plantableObject.Plantable;

            if (plantableComp == null)
            {
                return false;
            }

            Skill gardeningSkill = sim.SkillManager.GetElement(SkillNames.Gardening);
            int plantSkillLevel = plantableComp.PlantDef.GetSkillRequirement();

            if (gardeningSkill == null && plantableComp.PlantDef.Rarity == PlantRarity.Common)
            {
                return true;
            }
            else if (gardeningSkill == null || gardeningSkill.SkillLevel < plantSkillLevel)
            {
                // The lambda captures sim, level and object, and builds the text only when the
                // tooltip is shown.
                greyedOutTooltipCallback = () => LocalizeString("CannotPlantInsufficientGardeningSkill", sim, plantSkillLevel, plantableObject);
                return false;
            }

            return true;
        }
    }
}
