using System;

namespace Sims3.Gameplay.Utilities
{
	/// <summary>
	/// Provides a Guid of type E, which must be a value type implementing IConvertible.
	/// </summary>
	public interface IHasGuid<E> where E : struct, IConvertible
	{
		E Guid
		{
			get;
		}
	}
}
