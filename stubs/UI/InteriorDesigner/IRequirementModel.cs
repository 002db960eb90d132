// Stand-in for the engine UI's view of one requirement of an interior design job.
namespace Sims3.UI.InteriorDesigner
{
    public interface IRequirementModel
    {
        string Label { get; }
        bool IsSpecialObjectTask { get; }
    }
}
