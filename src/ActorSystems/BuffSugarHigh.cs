/*
 * Candy buff that stays in a pre-sugar-high state until enough pieces are eaten. Each further
 * piece re-adds the buff, and OnReAddition counts it on the existing instance and refreshes its
 * timeout. Once the count reaches kNumPiecesForSugarHigh, OnReAddition sets the sugar-high effect
 * value, adds weight and requests a running walk style, which OnRemoval releases. The instance's
 * name, description and effect value getters switch on the same count. The buff is refused while
 * the Sim has Tooth Ache.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using System;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSugarHigh : Buff
    {
        public class BuffInstanceSugarHigh : BuffInstance
        {
            public int PiecesConsumed;

            public BuffInstanceSugarHigh()
            {
            }
            public BuffInstanceSugarHigh(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }
            public override BuffInstance Clone()
            {
                return new BuffSugarHigh.BuffInstanceSugarHigh(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
            public override string BuffName
            {
                get
                {
                    if (PiecesConsumed < BuffSugarHigh.kNumPiecesForSugarHigh)
                    {
                        return kPreSugarHighName;
                    }
                    return base.BuffName;
                }
            }
            public override string Description
            {
                get
                {
                    if (PiecesConsumed < BuffSugarHigh.kNumPiecesForSugarHigh)
                    {
                        return kPreSugarHighDescription;
                    }
                    return base.Description;
                }
            }
            /// <summary>
            /// With the defaults, pieces 1 to 4 give an effect value of 5 and piece 5 onward gives
            /// 0.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if (PiecesConsumed < BuffSugarHigh.kNumPiecesForSugarHigh)
                {
                    return BuffSugarHigh.kPreSugarHighEffectValue;
                }
                return BuffSugarHigh.kSugarHighEffectValue;
            }
        }

        /// <summary>
        /// String table keys for the pre-sugar-high name and description, read both by the instance
        /// getters and by OnAddition.
        /// </summary>
        private const string kPreSugarHighName = "Gameplay/Excel/buffs/BuffList:PreSugarHigh";
        private const string kPreSugarHighDescription = "Gameplay/Excel/buffs/BuffList:PreSugarHighDescription";

        [Tunable, TunableComment("This buff will be hidden on the Sim after they eat the first piece of candy and will be revealed after they eat this many pieces.")]
        public static int kNumPiecesForSugarHigh = 5;

        [Tunable, TunableComment("Once a Sim eats this many pieces of candy, Sugar High will be removed and Tooth Ache added.")]
        public static int kNumPiecesForToothAche = 10;

        [Tunable, TunableComment("This buff doesn't turn into 'Sugar High' until a Sim eats kNumPiecesForSugarHigh of candy.  The buff will have this effect value until then.  Then it will use the value defined in kSugarHighEffectValue")]
        private static int kPreSugarHighEffectValue = 5;

        [Tunable, TunableComment("The effect value after the Sim eats kNumPiecesForSugarHigh pieces of candy.")]
        private static int kSugarHighEffectValue = 0;

        [Tunable, TunableComment("Range: Fat percentage.  Description:  Fat percentage gain from eating candy while the Sim has the Sugar High buff..")]
        private static float kFatPercentageGainDuringSugarHigh = 0.15f;

		public BuffSugarHigh(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffSugarHigh.BuffInstanceSugarHigh(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}
		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			return !bm.HasElement(BuffNames.ToothAche) && base.ShouldAdd(bm, axisEffected, moodValue);
		}
		/// <summary>
		/// No base call here. The new instance starts at zero pieces, so this records piece 1 and,
		/// with the threshold above 1, stores the pre-sugar-high text.
		/// </summary>
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffSugarHigh.BuffInstanceSugarHigh buffInstanceSugarHigh = bi as BuffSugarHigh.BuffInstanceSugarHigh;
			buffInstanceSugarHigh.PiecesConsumed++;
			if (buffInstanceSugarHigh.PiecesConsumed < BuffSugarHigh.kNumPiecesForSugarHigh)
			{
				bi.mBuffName = BuffSugarHigh.kPreSugarHighName;
				bi.mDescription = BuffSugarHigh.kPreSugarHighDescription;
			}
		}
		public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
		{
			BuffSugarHigh.BuffInstanceSugarHigh buffInstanceSugarHigh = existingBuff as BuffSugarHigh.BuffInstanceSugarHigh;
			buffInstanceSugarHigh.PiecesConsumed++;
			// Takes the new instance's timeout, so each piece restarts the countdown instead of
			// stacking time.
			buffInstanceSugarHigh.mTimeoutCount = newBuff.mTimeoutCount;
			// Copies the getter results into the stored fields so they follow the updated count.
			buffInstanceSugarHigh.mBuffName = buffInstanceSugarHigh.BuffName;
			buffInstanceSugarHigh.mDescription = buffInstanceSugarHigh.Description;
			// This is true for the threshold piece and every piece after it. Each further piece
			// therefore adds kFatPercentageGainDuringSugarHigh to weight again and requests Run
			// again; with the defaults, pieces 5, 6 and 7 add 0.45 in total.
			if (buffInstanceSugarHigh.PiecesConsumed >= BuffSugarHigh.kNumPiecesForSugarHigh)
			{
				buffInstanceSugarHigh.mEffectValue = BuffSugarHigh.kSugarHighEffectValue;
				SimDescription simDescription = bm.Actor.SimDescription;
				simDescription.SetBodyShape(simDescription.Weight + BuffSugarHigh.kFatPercentageGainDuringSugarHigh, simDescription.Fitness);
				bm.Actor.RequestWalkStyle(Sim.WalkStyle.Run);
			}
			return true;
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// Releases the Run request made during re-addition before the base removal runs.
			bm.Actor.UnrequestWalkStyle(Sim.WalkStyle.Run);
			base.OnRemoval(bm, bi);
		}
	}
}
