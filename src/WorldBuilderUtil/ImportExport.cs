/*
 * Declares ImportCallback, which receives an object id and a name.
 */
namespace Sims3.Gameplay.WorldBuilderUtil
{
	public delegate void ImportCallback(ulong objectId, string name);
}
