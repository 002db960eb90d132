/*
 * Owns a sculpture mesh by its resource key and deletes it once, on Dispose or on finalization.
 */
using System;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Utilities
{
	[Persistable]
	public class ModelGrab : IDisposable
	{
		public ResourceKey Key
		{
			get
			{
				return mKey;
			}
		}

		private ModelGrab()
		{
			return;
		}

		public ModelGrab (ResourceKey key)
		{
			mKey = key;
		}

		~ModelGrab()
		{
			Dispose(true);
			return;
		}


		public void Dispose()
		{
			Dispose(false);
			return;
		}

		/// <summary>
		/// The key is reset after deletion, so repeated calls do nothing; only the explicit Dispose
		/// suppresses the finalizer.
		/// </summary>
		public void Dispose(bool fromDtor)
		{
			if (mKey != ResourceKey.kInvalidResourceKey)
			{
				World.DeleteSculptureMesh(mKey);
				mKey = ResourceKey.kInvalidResourceKey;
			}

			if (!fromDtor)
				GC.SuppressFinalize(this);

			return;
		}

		ResourceKey mKey;
	}
}
