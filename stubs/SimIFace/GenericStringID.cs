// Stand-in for the engine's GenericStringID: the ids of the engine's build-information strings.
namespace Sims3.SimIFace
{
    public enum GenericStringID
    {
        BuildInfoTags,
        BuildInfoTagValues,
        BuildInfoCommandLine
    }
}
