// Stand-in for the engine's TransformParentingReturnCode: the outcome of parenting an object to a slot.
namespace Sims3.SimIFace
{
    public enum TransformParentingReturnCode
    {
        Success = 0,
        InvalidParentSlot = 1
    }
}
