/*
 * Persistable record of one impress try: when it happened, which kind of impress it was, and the
 * value attached to it. The parameterless constructor leaves all three fields at their defaults.
 */
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem
{
	[Persistable]
	internal class ImpressAttempt
	{
		public DateAndTime Timestamp;

		public CelebrityManager.CelebrityImpressType ImpressType;

		public ulong ImpressValue;

		public ImpressAttempt(DateAndTime timestamp, CelebrityManager.CelebrityImpressType impressType, ulong impressValue)
		{
			Timestamp = timestamp;

			ImpressType = impressType;

			ImpressValue = impressValue;
		}

        public ImpressAttempt()
        {
        }
	}
}
