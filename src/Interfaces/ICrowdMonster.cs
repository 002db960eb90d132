/*
 * A crowd monster contract with separate calls to create a standing or a sitting crowd monster.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICrowdMonster : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		void CreateStandingCrowdMonster();

		void CreateSittingCrowdMonster();
	}
}
