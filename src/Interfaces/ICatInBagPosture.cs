/*
 * Posture state that holds a settable timestamp for when the lure was cancelled and a read-only
 * cooldown time for autonomous luring.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICatInBagPosture
	{
		DateAndTime LureCanceledTimeStamp
		{
			get;
			set;
		}

		int LureAutonomousCooldownTime
		{
			get;
		}
	}
}
