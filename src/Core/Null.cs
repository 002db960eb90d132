/*
 * Defines a bare game object whose only behaviour is a fixed text label and a refusal of hand-tool
 * pickup; the cane props elsewhere inherit both.
 */
using Sims3.SimIFace;
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Core
{
	public class Null : GameObject
	{
		public Null() {}

		#region Protected Methods

		/// <summary>
		/// Returns a constant, so every instance and each subclass that does not override this
		/// share the same label.
		/// </summary>
		protected override string DefineToString()
		{
			return "Null Object";
		}

		#endregion // Protected Methods

		#region Public Methods

		/// <summary>
		/// Always false, so the hand tool cannot pick up this object or any subclass that does not
		/// override it.
		/// </summary>
		public override bool HandToolAllowUserPickup()
		{
			return false;
		}

		#endregion // Public Methods
	}
}
