/*
 * A computer that can be studied from. It starts a video by type name, stops it, and holds a
 * settable game type.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IComputer : ICanStudyFromObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		void StartVideo(string videoType);

		void StopVideo();

		ComputerGames ComputerGameType
		{
			get;
			set;
		}
	}
}
