/*
 * Builds ColorInfo objects from a resource key, reading raw bytes through an ICASUtils fetched
 * once from the app domain's "CASUtils" slot.
 */
using System;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Core
{
	internal class ColorInfoAccess
	{
		private static ICASUtils sCASUtils;

		static ColorInfoAccess()
		{
			sCASUtils = (ICASUtils)System.AppDomain.CurrentDomain.GetData("CASUtils");
		}

		public static ColorInfo GetColorInfo(ResourceKey key)
		{
			return new ColorInfo(key, sCASUtils.GetColorInfoBytes(key));
		}
	}
}
