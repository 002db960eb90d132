namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// A debug sound box with one audio hook that, for a given object id, may rewrite the sound
	/// name and returns age, pitch modifier and flags.
	/// </summary>
	public interface IDebugSoundBox : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		void AudioEventModifier(ulong objectId, ref string name, out float age, out float voicePitchModifier, out uint flags);
	}
}
