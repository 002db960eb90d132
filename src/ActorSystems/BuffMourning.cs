/*
 * Mourning buff whose instance records the missed Sim and whether the mourner has been consoled or
 * has mourned, and saves these with the buff. ShouldAdd refuses Sims who are toddlers or younger
 * and Stone Hearted Sims before the base checks run. Each addition schedules a medium distress
 * idle, and removal disposes the instance. The three multipliers are only exposed through getters;
 * nothing in this class applies them.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffMourning : Buff
	{
		[Tunable, TunableComment("Range:  Multiplier under 1.0f.  Description:  Multiplier for the percentage of the negative mood hit of Mourning after having been consoled by someone (one-time only).")]
		private static float kConsoleSocialEffectMultiplier = 0.5f;
		[TunableComment("Range:  Multiplier under 1.0f.  Description:  Multiplier for the percentage of the negative mood hit of Mourning after having mourned on the tombstone (one-time only)."), Tunable]
		private static float kMournEffectMultiplier = 0.5f;
		[TunableComment("Range:  Multiplier under 1.0f.  Description:  Multiplier for the percentage of the negative mood hit of Mourning after the urnstone of the missed Sim is placed in graveyard."), Tunable]
		private static float kBuriedInGraveyardEffectMultiplier = 0.5f;

		public BuffMourning(BuffData info) : base(info)
		{
		}

		public static float ConsoleSocialEffectMultiplier
		{
			get { return BuffMourning.kConsoleSocialEffectMultiplier; }
		}

		public static float MournEffectMultiplier
		{
			get { return BuffMourning.kMournEffectMultiplier; }
		}

		public static float BuriedInGraveyardEffectMultiplier
		{
			get { return BuffMourning.kBuriedInGraveyardEffectMultiplier; }
		}

		public override BuffInstance CreateBuffInstance()
		{
			// Returns the subclass so that the missed Sim and both flags can be stored and saved.
			return new BuffInstanceMourning(this, base.BuffGuid, this.EffectValue, base.TimeoutSimMinutes);
		}

		public class BuffInstanceMourning : BuffInstance
		{
			/// <summary>
			/// May hold a full or a mini description; import tries the full one first.
			/// </summary>
			public IMiniSimDescription MissedSim;
			public bool HasBeenConsoled;
			public bool HasMourned;

			/// <summary>
			/// Save keys; export and import must agree on each one.
			/// </summary>
			private const uint kHashSimDescriptionID = 0x88FD176;
			private const uint kHashHasBeenConsoled = 0x88FD179;
			private const uint kHashHasMourned = 0x88FD17D;

			public BuffInstanceMourning()
			{
			}

			public BuffInstanceMourning(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				// Only the base fields are copied; in the clone MissedSim and both flags start at
				// their defaults.
				return new BuffInstanceMourning(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
			}

			public override void Dispose(BuffManager bm)
			{
				// Adds nothing to the base disposal; this instance has no broadcaster to release.
				base.Dispose(bm);
			}

			public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				base.ExportContent(resKeyTable, objIdTable, writer);
				// The id is written only when a Sim is known; otherwise import reads the default
				// 0.
				if (this.MissedSim != null)
				{
					writer.WriteUint64(kHashSimDescriptionID, this.MissedSim.SimDescriptionId);
				}
				writer.WriteBool(kHashHasBeenConsoled, this.HasBeenConsoled);
				writer.WriteBool(kHashHasMourned, this.HasMourned);
				return true;
			}

			public override void ImportContentSpecial(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				base.ImportContentSpecial(resKeyTable, objIdTable, reader);
				ulong simDescriptionId;
				reader.ReadUint64(kHashSimDescriptionID, out simDescriptionId, 0UL);
				// Looks up the full description first and falls back to the mini one; MissedSim
				// stays null if neither lookup finds the id.
				this.MissedSim = SimDescription.Find(simDescriptionId);
				if (this.MissedSim == null)
				{
					this.MissedSim = MiniSimDescription.Find(simDescriptionId);
				}
				// Any flag that is missing reads as false.
				reader.ReadBool(kHashHasBeenConsoled, out this.HasBeenConsoled, false);
				reader.ReadBool(kHashHasMourned, out this.HasMourned, false);
			}
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// Scheduled on every addition, including re-addition after travel; unlike Heart
			// Broken, the origin is not checked.
			bm.Actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bi.Dispose(bm);
		}

		public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
		{
			// Fixed priority, independent of the remaining timeout.
			return IdleAnimationPriority.DistressMedium;
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Checks age first, then the trait; the base check runs only if both pass.
			if (bm.Actor.SimDescription.ToddlerOrBelow)
			{
				return false;
			}
			if (bm.Actor.HasTrait(TraitNames.StoneHearted))
			{
				return false;
			}
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}
	}
}
