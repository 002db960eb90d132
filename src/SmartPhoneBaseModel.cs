/*
 * Reports whether a sim's smart phone is broken by finding the sim from its guid, then the phone
 * in its inventory; a missing sim or phone counts as not broken.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay
{
	public class SmartPhoneBaseModel : ISmartPhoneBaseModel
	{
		// Checks if the phone of the sim of choice is broken.
		public bool IsSmartPhoneBroken(ObjectGuid simGuid)
		{
			Sim sim = GameObject.GetObject<Sim>(simGuid);
			if (sim == null)
			{
				return false;
			}

			// Any phone type implementing IPhoneSmart matches this search.
			IPhoneSmart phone = sim.Inventory.Find<IPhoneSmart>();
			if (phone == null)
			{
				return false;
			}

			return phone.IsBroken;
		}
	}
}
