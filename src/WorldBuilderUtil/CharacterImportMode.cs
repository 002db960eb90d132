/*
 * Internal import modes, with None as zero and the default.
 */
namespace Sims3.Gameplay.WorldBuilderUtil
{
	internal enum CharacterImportMode
	{
		None,
		ResetInformation,
		SetGameplayInformation
	}
}
