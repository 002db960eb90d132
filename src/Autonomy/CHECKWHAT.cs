/*
 * Persistable pairing of a check kind with a float threshold, reported in the cache manager's
 * persistence group; the parameterless constructor leaves both at defaults.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Autonomy
{
	[Persistable]
	public class CheckWhat : IPersistGroupAffinity
	{	public CheckType mType;
		public float mThreshold;
		private CheckWhat() { }
		public CheckWhat(CheckType t, float threshold)
		{
			mType = t;
			mThreshold = threshold;
		}
		public object PersistGroup
		{
			get
			{
				return CacheManager.PersistGroup;
			}
		}
	}
}
