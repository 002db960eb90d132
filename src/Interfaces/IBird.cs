/*
 * A bird contract with paired start and end calls for panic behaviour, and suspend and unsuspend
 * calls for cage behaviour, whose state IsSuspended reports.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBird : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		void StartPanicBehavior();

		void EndPanicBehavior();

		void SuspendCageBehavior();

		void UnsuspendCageBehavior(bool @yield);

		bool IsSuspended
		{
			get;
		}
	}
}
