/*
 * Declares one method that converts the implementer into an IStackReference.
 */
namespace Sims3.Gameplay.Interactions
{
    public interface IStackMarshalable
    {
        IStackReference ConvertToStackReference();
    }
}
