/*
 * Subscribes to hot-install store text blobs and runs the callbacks that they list. Each blob is
 * loaded as a string and split on '|', and each piece is parsed as a hex CallbackMethod value and
 * dispatched. Only PetRegister has a handler: it finds a type by name through reflection and calls
 * that type's static InstallCallback. Unknown values, a type that can't be found and a missing
 * method all do nothing. CreateHotInstallListeners must run for any of this to happen.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.StoreSystems
{
	[Persistable(false)]
	public static class HotInstallCallbackHelper
	{
		/// <summary>
		/// The signature that the reflected InstallCallback must match: no parameters and a void
		/// return.
		/// </summary>
		private delegate void CallbackDelegate();

		private enum CallbackMethod : ulong
		{
			None = 0ul,
			PetRegister = 344374837535752496ul
		}

		public static void CreateHotInstallListeners()
		{
			UIManager.NewHotInstallStoreTextBlob += LoadNewlyAddedCallbackRecords;
		}

		/// <summary>
		/// A null key array and empty or missing blob strings are skipped.
		/// </summary>
		private static void LoadNewlyAddedCallbackRecords(ResourceKey[] keys)
		{
			if (keys != null)
			{
				for (int i = 0; i < keys.Length; i++)
				{
					string text = Simulator.LoadXMLString(keys[i]);
					if (!string.IsNullOrEmpty(text))
					{
						string[] array = text.Split(new char[]
						{
							'|'
						});
						if (array.Length != 0)
						{
							CallbackMethod callback = CallbackMethod.None;
							for (int j = 0; j < array.Length; j++)
							{
								// Each piece is dispatched on its own, and a value with no case in
								// the switch falls through as a no-op.
								callback = (CallbackMethod)ParserFunctions.ParseHex(array[j]);
								ExecuteHotInstallCallback(callback);
							}
						}
					}
				}
			}
		}

		private static void ExecuteHotInstallCallback(CallbackMethod callback)
		{
			CallbackDelegate callbackDelegate = null;
			switch (callback)
			{
			case CallbackMethod.PetRegister:
			{
				// Assembly-qualified lookup; it returns null if the type can't be loaded, and the
				// callback is then skipped.
				Type type = Type.GetType("Sims3.Gameplay.Objects.Register.PetstoreRegister,Sims3GameplayObjects");
				if (type != null)
				{
					// With throwOnBindFailure set to false, CreateDelegate returns null when no
					// matching static InstallCallback exists, so the null check below skips the
					// call.
					callbackDelegate = (Delegate.CreateDelegate(typeof(CallbackDelegate), type, "InstallCallback", false, false) as CallbackDelegate);
				}
				break;
			}
			}
			if (callbackDelegate != null)
			{
				callbackDelegate();
			}
		}
	}
}
