/*
 * A certificate contract that gives the number of bonus travel days and the WorldName the
 * certificate belongs to.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICertificateOfPartnership : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		int BonusDaysOfTravel
		{
			get;
		}

		WorldName CertificatesWorld
		{
			get;
		}
	}
}
