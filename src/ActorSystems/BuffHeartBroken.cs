/*
 * Heart Broken buff for a Sim grieving over another Sim. Its instance remembers the missed Sim and
 * whether the griever has been consoled or has mourned, and saves these with the buff. When the
 * buff is re-added after travel and the saved data says a broadcaster existed, OnAddition builds a
 * reaction broadcaster around the Sim with HeartBrokenReaction as its callback. That callback
 * shows a thought balloon of the missed Sim and, in the death case, plays a reaction. OnRemoval
 * disposes the instance, which releases the broadcaster.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffHeartBroken : Buff
	{
		[TunableComment("Range: Relationship liking value.  Description:  Liking value between girlfriend/boyfriend for the surviving one to get the Heart Broken buff over the dead one."), Tunable]
		private static float kLikingValueForPartner = 45f;
		/// <summary>
		/// None of the three multipliers is applied in this class; they are only exposed through
		/// the getters below.
		/// </summary>
		[TunableComment("Range:  Multiplier under 1.0f.  Description:  Multiplier for the percentage of the negative mood hit of Heart Broken after having been consoled by someone (one-time only)."), Tunable]
		private static float kConsoleSocialEffectMultiplier = 0.5f;
		[TunableComment("Range:  Multiplier under 1.0f.  Description:  Multiplier for the percentage of the negative mood hit of Heart Broken after having mourned on the tombstone (one-time only)."), Tunable]
		private static float kMournEffectMultiplier = 0.5f;
		[TunableComment("Range:  Multiplier under 1.0f.  Description:  Multiplier for the percentage of the negative mood hit of Mourning after the urnstone of the missed Sim is placed in graveyard."), Tunable]
		private static float kBuriedInGraveyardEffectMultiplier = 0.5f;
		/// <summary>
		/// Shared by every broadcaster that OnAddition creates.
		/// </summary>
		[TunableComment("Broadcaster for the 'cry' reaction when a Sim sees an ex-spouse who he/she is still Heart Broken over."), Tunable]
		private static ReactionBroadcasterParams kHeartBrokenParams = new ReactionBroadcasterParams();

		public BuffHeartBroken(BuffData info) : base(info)
		{
		}

		public static float LikingValueForPartner
		{
			get { return BuffHeartBroken.kLikingValueForPartner; }
		}

		public static float ConsoleSocialEffectMultiplier
		{
			get { return BuffHeartBroken.kConsoleSocialEffectMultiplier; }
		}

		public static float MournEffectMultiplier
		{
			get { return BuffHeartBroken.kMournEffectMultiplier; }
		}

		public static float BuriedInGraveyardEffectMultiplier
		{
			get { return BuffHeartBroken.kBuriedInGraveyardEffectMultiplier; }
		}

		public static ReactionBroadcasterParams HeartBrokenParams
		{
			get { return BuffHeartBroken.kHeartBrokenParams; }
		}

		/// <summary>
		/// Does anything only if the given Sim has its own Heart Broken buff; it then picks one of
		/// two cases by comparing its missed Sim with the broadcasting Sim.
		/// </summary>
		public static void HeartBrokenReaction(Sim sim, ReactionBroadcaster broadcaster)
		{
			if (sim.BuffManager.HasElement(BuffNames.HeartBroken))
			{
				// CreateBuffInstance below makes every Heart Broken instance this subclass, so the
				// cast is expected to succeed.
				BuffHeartBroken.BuffInstanceHeartBroken heartBrokenInstance = sim.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;
				// The first case needs both conditions: the broadcasting Sim is the missed Sim,
				// and the buff came from witnessing a death.
				if (heartBrokenInstance.MissedSim == (broadcaster.BroadcastingObject as Sim).SimDescription && heartBrokenInstance.BuffOrigin == Origin.FromWitnessingDeath)
				{
					ThumbnailKey key = heartBrokenInstance.MissedSim.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0);
					// An invalid thumbnail skips only the balloon; the reaction below still plays.
					if (key != ThumbnailKey.kInvalidThumbnailKey)
					{
						ThoughtBalloonManager.DoubleBalloonData balloonData = new ThoughtBalloonManager.DoubleBalloonData(key, heartBrokenInstance.ThumbString);
						balloonData.mPriority = ThoughtBalloonPriority.High;
						sim.ThoughtBalloonManager.ShowBalloon(balloonData);
					}
					sim.PlayReaction(ReactionTypes.HeartBroken, ReactionSpeed.AfterInteraction);
				}
				else if (heartBrokenInstance.MissedSim != null)
				{
					// Every other case with a known missed Sim shows that Sim's balloon on the
					// dislike axis, and plays no reaction.
					ThumbnailKey key2 = heartBrokenInstance.MissedSim.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0);
					if (key2 != ThumbnailKey.kInvalidThumbnailKey)
					{
						ThoughtBalloonManager.DoubleBalloonData balloonData2 = new ThoughtBalloonManager.DoubleBalloonData(key2, heartBrokenInstance.ThumbString);
						balloonData2.mPriority = ThoughtBalloonPriority.High;
						balloonData2.LowAxis = ThoughtBalloonAxis.kDislike;
						sim.ThoughtBalloonManager.ShowBalloon(balloonData2);
					}
				}
			}
		}

		/// <summary>
		/// Every instance is this subclass, which HeartBrokenReaction and OnAddition rely on when
		/// they cast.
		/// </summary>
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceHeartBroken(this, base.BuffGuid, this.EffectValue, base.TimeoutSimMinutes);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Stone Hearted Sims are refused before the base check runs; every other Sim gets the
			// base check.
			if (bm.Actor.HasTrait(TraitNames.StoneHearted))
			{
				return false;
			}
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// A broadcaster is built only on re-addition after travel, and only when
			// AddBroadcaster is set, which ImportContentSpecial does from the saved flag.
			if (travelReaddition)
			{
				BuffHeartBroken.BuffInstanceHeartBroken buff = bi as BuffHeartBroken.BuffInstanceHeartBroken;
				if (buff != null && buff.AddBroadcaster)
				{
					buff.HeartBrokenBroadcaster = new ReactionBroadcaster(bm.Actor, BuffHeartBroken.HeartBrokenParams, new ReactionBroadcaster.BroadcastCallback(BuffHeartBroken.HeartBrokenReaction));
					// Cleared so that a later re-addition of the same instance does not build a
					// second broadcaster.
					buff.AddBroadcaster = false;
				}
			}
			// This runs on every addition, after travel or not, but only for the death-witnessing
			// origin.
			if (bi.BuffOrigin == Origin.FromWitnessingDeath)
			{
				bm.Actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
			}
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// The instance's Dispose releases the broadcaster before the base disposal.
			bi.Dispose(bm);
		}

		public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
		{
			// The priority is fixed; the remaining timeout is ignored.
			return IdleAnimationPriority.DistressMedium;
		}

		public class BuffInstanceHeartBroken : BuffInstance
		{
			/// <summary>
			/// Holds either a full or a mini description; ImportContentSpecial tries the full one
			/// first.
			/// </summary>
			public IMiniSimDescription MissedSim;
			public ReactionBroadcaster HeartBrokenBroadcaster;
			public bool HasBeenConsoled;
			public bool HasMourned;
			/// <summary>
			/// Set from save data to ask OnAddition to rebuild the broadcaster; the broadcaster
			/// object itself is never saved.
			/// </summary>
			public bool AddBroadcaster;

			/// <summary>
			/// Property keys for save data; export and import must use the same key for each value.
			/// </summary>
			private const uint kHashSimDescriptionID = 0x88FCEB2;
			private const uint kHashHasReactionBroadcaster = 0x88FCED8;
			private const uint kHashHasBeenConsoled = 0x88FCEEA;
			private const uint kHashHasMourned = 0x88FCEFA;

			public BuffInstanceHeartBroken()
			{
			}

			public BuffInstanceHeartBroken(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				// Copies only the base fields; in the clone MissedSim and the flags start at their
				// defaults and the broadcaster is null.
				return new BuffInstanceHeartBroken(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
			}

			public override void Dispose(BuffManager bm)
			{
				if (HeartBrokenBroadcaster != null)
				{
					HeartBrokenBroadcaster.Dispose();
					HeartBrokenBroadcaster = null;
				}
				base.Dispose(bm);
			}

			public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				base.ExportContent(resKeyTable, objIdTable, writer);
				// With no missed Sim the id is not written, and import then reads the default id
				// 0.
				if (this.MissedSim != null)
				{
					writer.WriteUint64(kHashSimDescriptionID, this.MissedSim.SimDescriptionId);
				}
				// Only whether a broadcaster exists is saved; import reads this flag into
				// AddBroadcaster.
				writer.WriteBool(kHashHasReactionBroadcaster, this.HeartBrokenBroadcaster != null);
				writer.WriteBool(kHashHasBeenConsoled, this.HasBeenConsoled);
				writer.WriteBool(kHashHasMourned, this.HasMourned);
				return true;
			}

			public override void ImportContentSpecial(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				base.ImportContentSpecial(resKeyTable, objIdTable, reader);
				ulong simDescriptionId;
				reader.ReadUint64(kHashSimDescriptionID, out simDescriptionId, 0UL);
				// Looks up the full description first and falls back to the mini one; if both
				// lookups fail, MissedSim stays null.
				this.MissedSim = SimDescription.Find(simDescriptionId);
				if (this.MissedSim == null)
				{
					this.MissedSim = MiniSimDescription.Find(simDescriptionId);
				}
				// Any key that is missing reads as false.
				reader.ReadBool(kHashHasReactionBroadcaster, out this.AddBroadcaster, false);
				reader.ReadBool(kHashHasBeenConsoled, out this.HasBeenConsoled, false);
				reader.ReadBool(kHashHasMourned, out this.HasMourned, false);
			}
		}
	}
}
