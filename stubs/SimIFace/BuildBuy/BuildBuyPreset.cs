// Stand-in for the engine's BuildBuyPreset: one design preset of a catalog product.
namespace Sims3.SimIFace.BuildBuy
{
    public class BuildBuyPreset
    {
        public BuildBuyProduct Product;
        public uint ID;

        public BuildBuyPreset(BuildBuyProduct product, uint id)
        {
            Product = product;
            ID = id;
        }
    }
}
