/*
 * Carries ingredient-specific creation data into object initialisation: the ingredient data, seed
 * and mushroom flags, plantable quality, and how much the player knows about the plantable type.
 * The two public constructors set the same five fields. The second one also passes position,
 * level, facing, group and hidden flags to the base parameters.
 */
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.FoodObjects;

public class IngredientInitParameters : Simulator.ObjectInitParameters
{
    public IngredientData IngredientData;

    public bool IsSeed;

    public bool IsMushroom;

    public PlayerDisclosure PlayerKnowledgeOfPlantableType;

    /// <summary>
    /// Neutral stays the value only for the protected constructor. Both public ones overwrite it
    /// with the given quality.
    /// </summary>
    public Quality PlantableQuality = Quality.Neutral;

    protected IngredientInitParameters()
    {
    }

    public IngredientInitParameters(IngredientData data, Quality quality, bool isSeed, bool isMushroom, PlayerDisclosure playerKnowledgeOfPlantableType)
    {
        IngredientData = data;
        PlantableQuality = quality;
        IsSeed = isSeed;
        IsMushroom = isMushroom;
        PlayerKnowledgeOfPlantableType = playerKnowledgeOfPlantableType;
    }

    public IngredientInitParameters(ulong createGroupId, Vector3 createAtPostion, int level, Vector3 createFacing, HiddenFlags hiddenFlags, IngredientData data, Quality quality, bool isSeed, bool isMushroom, PlayerDisclosure playerKnowledgeOfPlantableType)
        : base(createGroupId, createAtPostion, level, createFacing, hiddenFlags)
    {
        IngredientData = data;
        PlantableQuality = quality;
        IsSeed = isSeed;
        IsMushroom = isMushroom;
        PlayerKnowledgeOfPlantableType = playerKnowledgeOfPlantableType;
    }
}
