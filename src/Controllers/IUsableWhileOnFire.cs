/*
 * An empty marker interface that declares no members.
 */
namespace Sims3.Gameplay.Controllers
{
    public interface IUsableWhileOnFire
    {
    }
}
