// Stand-in for the engine's ScenePickObjectType: what a scene pick hit.
namespace Sims3.SimIFace
{
    public enum ScenePickObjectType
    {
        kNone = 0,
        kMapTag = 1,
        kGameObject = 2,
        mGameObject = 3,
        Terrain = 4,
        ColdplacedMesh = 5,
        Instanceless = 6,
        Surface = 7,
        mNone = 8,
        LotInfo = 9,
        kLotObject = 10,
        Object = 11,
        Instance = 12,
        mOpaqueGameObject = 13,
        None = 14,
        RecoloredInstance = 15,
        Soul = 16,
        RecoloredSurface = 17,
        Mesh = 18,
        Lot = 19
    }
}
