/*
 * Identifies one completed or in-progress job run by its job, lot, sim and occupation ids, along
 * with a date. Equality and hashing use only those four ids, so records for the same job, lot, sim
 * and occupation match whatever their dates. An in-progress record stores a zero-tick date, and
 * Date then reports the current clock time instead.
 */
using System;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Careers
{
	public struct JobCooldownRecord
	{
		public readonly JobId JobId;

		public readonly ulong LotId;

		public readonly ulong SimId;

		public readonly OccupationNames OccupationId;

		private readonly DateAndTime mDate;

		private static DateAndTime NullDate = new DateAndTime(0L);

		public DateAndTime Date
		{
			get
			{
				if (mDate == NullDate)
				{
					return SimClock.CurrentTime();
				}
				return mDate;
			}
		}

		public JobCooldownRecord(Job job, bool inProgress)
			: this(job, (!inProgress) ? SimClock.CurrentTime() : NullDate)
		{
		}

		public JobCooldownRecord(Job job, DateAndTime date)
		{
			JobId = job.Id;
			LotId = job.Lot.LotId;
			SimId = job.Occupation.OwnerDescription.SimDescriptionId;
			OccupationId = job.Occupation.Guid;
			mDate = date;
		}

		public override bool Equals(object obj)
		{
			JobCooldownRecord jobCooldownRecord = (JobCooldownRecord)obj;
			return jobCooldownRecord.JobId == JobId && jobCooldownRecord.LotId == LotId && jobCooldownRecord.SimId == SimId && jobCooldownRecord.OccupationId == OccupationId;
		}

		public override int GetHashCode()
		{
			ulong num = (uint)JobId ^ LotId ^ SimId ^ (ulong)OccupationId;
			// This folds the 64-bit xor into 32 bits by xoring its halves. For example, num
			// 0x0000000100000002 gives 2 ^ 1 = 3.
			return (int)num ^ (int)(num >> 32);
		}
	}
}
