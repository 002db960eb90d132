/*
 * Declares a marker attribute, usable at most once per property, that carries no data and defines
 * no behavior.
 */
using System;

namespace Sims3.Gameplay.Actors
{
	/// <summary>
	/// Summary description for DisplayableAttribute.
	/// </summary>
	/// 
	#region Attributes

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DisplayableAttribute : Attribute
	{
		public DisplayableAttribute()
		{
		}
	}

	#endregion
}
