/*
 * Identifies an alarm by a lot id paired with a 32-bit count, compared by value on both parts; the
 * all-zero pair is the invalid handle.
 */
namespace Sims3.Gameplay.Utilities
{
	public struct AlarmHandle
	{
		public static readonly AlarmHandle kInvalidHandle;

		private ulong mLotId;

		private uint mId;

		static AlarmHandle()
		{
			// Because both fields are zero, default(AlarmHandle) also compares equal to this
			// handle.
			AlarmHandle.kInvalidHandle = new AlarmHandle(0uL, 0u);
		}

		public AlarmHandle(ulong lotId, uint count)
		{
			this.mId = count;
			this.mLotId = lotId;
		}

		public override string ToString()
		{
			return string.Format("AlarmHandle - id={0}, lot={1}", this.mId.ToString("X8"), this.mLotId.ToString("X16"));
		}

		public static bool operator !=(AlarmHandle lhs, AlarmHandle rhs)
		{
			return !(lhs == rhs);
		}

		public static bool operator ==(AlarmHandle lhs, AlarmHandle rhs)
		{
			return (lhs.mId == rhs.mId) && (lhs.mLotId == rhs.mLotId);
		}

		public override bool Equals(object obj)
		{
			// The type check returns false for other types instead of letting the cast throw.
			if ((obj == null) || (base.GetType() != obj.GetType()))
			{
				return false;
			}
			return (this == ((AlarmHandle)obj));
		}

		public override int GetHashCode()
		{
			// Folds the lot's high 32 bits into its low bits, then xors with the id; e.g. lot
			// 0x100000002 and id 1 give 2.
			return (int)(this.mId ^ (this.mLotId ^ (this.mLotId >> 0x20)));
		}

		public void DebugDump(System.IO.BinaryWriter binWriter)
		{
			// Writes 12 bytes, the id before the lot.
			binWriter.Write(this.mId);
			binWriter.Write(this.mLotId);
		}
	}
}
