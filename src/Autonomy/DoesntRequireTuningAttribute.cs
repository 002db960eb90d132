using System;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// This tells autonomy that this interaction wont need tuning
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class DoesntRequireTuningAttribute : Attribute
	{
	}
}
