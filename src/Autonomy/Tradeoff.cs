/*
 * Scores an action described by input and output commodity changes, a tuned time estimate and a
 * set of bit flags. Every flag property reads and writes the single mFlags field through HasFlags
 * and SetFlags. GetScore divides the scored outputs, plus a meta ad score, by a time made of the
 * estimate, the scored inputs and, if flagged, the route time, with that time floored at
 * kMinimumTimeEstimate. SatisfiesCommodity and GetMostPositiveMotive look only at the outputs'
 * constant changes.
 */
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Autonomy
{
    public class Tradeoff
    {
        /// <summary>
        /// Each member is a separate bit, so values combine with | and are tested together by
        /// HasFlags.
        /// </summary>
        [System.Flags]
        public enum FlagField : uint
        {
            None = 0x0,
            UseLocalization = 0x1,
            AddRouteToTime = 0x2,
            AllowRouteLeadIn = 0x4,
            Interruptible = 0x8,
            FunExit = 0x10,
            StressExit = 0x20,
            JoinableInteraction = 0x40,
            AllowPraiseAutonomousReinforcement = 0x80,
            AllowScoldAutonomousReinforcement = 0x100
        }

        /// <summary>
        /// GetScore raises any smaller time to this value before dividing, so the divisor is never
        /// zero or negative.
        /// </summary>
        public static float kMinimumTimeEstimate = 0.01f;

        private string mName;
        private int mNumParameters;
        private ArrayList mVariableRestrictions;
        /// <summary>
        /// New tradeoffs start with route time counted and route lead-in allowed, and every other
        /// flag cleared.
        /// </summary>
        private FlagField mFlags = FlagField.AddRouteToTime | FlagField.AllowRouteLeadIn;
        private float mTimeEstimate = 1f;
        public List<CommodityChange> mInputs;
        public List<CommodityChange> mOutputs;

        public Tradeoff(string name, int numParameters, List<CommodityChange> inputs, List<CommodityChange> outputs, ArrayList variableRestrictions)
        {
            mName = name;
            mNumParameters = numParameters;
            // Null lists become empty ones, so the output loops and ScoreList calls below never
            // receive null.
            mInputs = inputs ?? new List<CommodityChange>();
            mOutputs = outputs ?? new List<CommodityChange>();
            mVariableRestrictions = variableRestrictions;
        }

        public bool HasFlags(FlagField flags)
        {
            // True only when every requested bit is set. Example: with the default flags, asking
            // for AddRouteToTime|Interruptible gives false. Asking for None always gives true.
            return (mFlags & flags) == flags;
        }

        private void SetFlags(FlagField flags, bool value)
        {
            // Only the given bits are set or cleared; all other bits keep their values.
            mFlags = value ? (mFlags | flags) : (mFlags & ~flags);
        }

        public bool UseLocalization
        {
            get { return HasFlags(FlagField.UseLocalization); }
            set { SetFlags(FlagField.UseLocalization, value); }
        }

        public bool AddRouteToTime
        {
            get { return HasFlags(FlagField.AddRouteToTime); }
            set { SetFlags(FlagField.AddRouteToTime, value); }
        }

        public bool AllowRouteLeadIn
        {
            get { return HasFlags(FlagField.AllowRouteLeadIn); }
            set { SetFlags(FlagField.AllowRouteLeadIn, value); }
        }

        public bool Interruptible
        {
            get { return HasFlags(FlagField.Interruptible); }
            set { SetFlags(FlagField.Interruptible, value); }
        }

        public bool FunExit
        {
            get { return HasFlags(FlagField.FunExit); }
            set { SetFlags(FlagField.FunExit, value); }
        }

        public bool StressExit
        {
            get { return HasFlags(FlagField.StressExit); }
            set { SetFlags(FlagField.StressExit, value); }
        }

        public bool JoinableInteraction
        {
            get { return HasFlags(FlagField.JoinableInteraction); }
            set { SetFlags(FlagField.JoinableInteraction, value); }
        }

        public bool AllowPraiseAutonomousReinforcement
        {
            get { return HasFlags(FlagField.AllowPraiseAutonomousReinforcement); }
            set { SetFlags(FlagField.AllowPraiseAutonomousReinforcement, value); }
        }

        public bool AllowScoldAutonomousReinforcement
        {
            get { return HasFlags(FlagField.AllowScoldAutonomousReinforcement); }
            set { SetFlags(FlagField.AllowScoldAutonomousReinforcement, value); }
        }

        public float TimeEstimate
        {
            get { return mTimeEstimate; }
            set { mTimeEstimate = value; }
        }

        public bool SatisfiesCommodity(CommodityKind commodity)
        {
            foreach (CommodityChange change in mOutputs)
            {
                // Only a strictly positive constant change counts, and the first match ends the
                // search.
                if (change.Commodity == commodity && change.ConstantChange > 0f)
                {
                    return true;
                }
            }
            return false;
        }

        public CommodityKind GetMostPositiveMotive()
        {
            CommodityKind best = CommodityKind.None;
            // Starting at 0 means only positive changes can win. On a tie the earlier output is
            // kept, and with no positive output the result is None.
            float bestChange = 0f;
            foreach (CommodityChange change in mOutputs)
            {
                if (change.Commodity != CommodityKind.Time && change.ConstantChange > bestChange)
                {
                    bestChange = change.ConstantChange;
                    best = change.Commodity;
                }
            }
            return best;
        }

        // Output value (plus any meta ad score) per hour spent: the tuned time, the time inputs and the route there.
        public float GetScore(Sim sim, InteractionScorer scorer, IGameObject target, InteractionObjectPair iop, float metaAdScore, out ScoreDebugInfo debugInfo, float scoringFunctionMultiplier, CommodityKind specificCommodity)
        {
            string outputs;
            string inputs;
            float outputScore = scorer.ScoreList(mOutputs, TradeoffSide.kOutput, out outputs, scoringFunctionMultiplier, specificCommodity);
            // The multiplier goes to ScoreList in every case, but it is applied again to the
            // result only when no specific commodity is requested.
            if (specificCommodity == CommodityKind.None)
            {
                outputScore *= scoringFunctionMultiplier;
            }
            // Inputs are scored with a multiplier of 1 and no specific commodity. Their score is
            // added to the time rather than taken from the value.
            float inputScore = scorer.ScoreList(mInputs, TradeoffSide.kInput, out inputs, 1f, CommodityKind.None);
            float time = mTimeEstimate + inputScore;
            if (AddRouteToTime)
            {
                time += scorer.TimeToRoute(sim, target);
            }
            // Example: an estimate of 1 and inputs scoring -1.5 with no route give -0.5, which is
            // raised to 0.01. An output score of 2 then gives a score of 200.
            if (time < kMinimumTimeEstimate)
            {
                time = kMinimumTimeEstimate;
            }
            float score = (outputScore + metaAdScore) / time;
            // The target text is null when there is no target.
            debugInfo = new ScoreDebugInfo(score, mName, (target != null) ? target.ToString() : null, outputScore, outputs, inputScore, inputs, metaAdScore, false);
            return score;
        }
    }
}
