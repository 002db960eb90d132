/*
 * Wraps posture precondition data in objects that test how well a posture meets them.
 * PreconditionOptions holds alternative PreconditionSets. Its Satisfies filters each set by the
 * required check, then accepts the first set whose conditions all score nonzero for the posture
 * and target. PreconditionSet also gives a graded score, which is its base value multiplied by
 * each condition's satisfaction.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    [Persistable]
    public class PreconditionSet
    {
        private PreconditionSet()
        { }

        public PreconditionSet(PosturePreconditionSetData data)
        {
            mData = data;
        }

        public CommodityKind Commodity
        {
            get { return mData.Commodity; }
        }

        public IEnumerable<CommodityKind> Conditions
        {
            get { return mData.Conditions; }
        }

        public float Value
        {
            get { return mData.Value; }
        }

        /// <summary>
        /// Starts from Value and multiplies in each condition's score. For example, Value 2 with
        /// conditions scoring 0.5 and 0.8 gives 2 × 0.5 × 0.8 = 0.8. A zero ends the loop early
        /// because the product can no longer change, and with no conditions the result is Value
        /// unchanged.
        /// </summary>
        public float Satisfaction(Posture posture, IGameObject target)
        {
            float value = mData.Value;
            foreach (CommodityKind mCondition in mData.Conditions)
            {
                value *= posture.Satisfaction(mCondition, target);
                if (value == 0f)
                    break;
            }

            return value;
        }

               

        /// <summary>
        /// Uses the same product but starts at 1, so Value plays no part. It is true when no
        /// condition scores zero, including when the condition list is empty.
        /// </summary>
        public bool Satisfies(Posture posture, IGameObject target)
        {
            float value = 1.0f;
            foreach (CommodityKind mCondition in mData.Conditions)
            {
                value *= posture.Satisfaction(mCondition, target);
                if (value == 0f)
                    break;
            }

            return (value > 0f);
        }

        public bool ContainsCheck(CommodityKind postureCheck)
        {
            return mData.ContainsCheck(postureCheck);
        }

        public override string ToString()
        {
            return Commodity.ToString();
        }

        private PosturePreconditionSetData mData;
    }

    [Persistable]
    public class PreconditionOptions
    {
        public PreconditionOptions()
        { }

        public PreconditionOptions(PosturePreconditionOptionsData data)
        {            
            foreach (PosturePreconditionSetData option in data.Options)
            {
                mOptions.Add(new PreconditionSet(option));
            }
        }

        public IEnumerable<PreconditionSet> Sets
        {
            get { return mOptions; }
        }

        /// <summary>
        /// A set is tried only if no check is required, if its posture commodity implies the check,
        /// or if it lists the check and the posture meets that check. The first tried set whose
        /// conditions hold wins, and an empty option list gives false.
        /// </summary>
        public bool Satisfies(Posture posture, IGameObject target, CommodityKind requiredCheck)
        {
            foreach (PreconditionSet precondition in mOptions)
            {
                if (requiredCheck == CommodityKind.None || 
                    Posture.PostureCommodityImpliesCheck(precondition.Commodity, requiredCheck) ||
                    (precondition.ContainsCheck(requiredCheck) && posture.Satisfies(requiredCheck, target))
                    )
                {
                    if (precondition.Satisfies(posture, target))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches only each set's own Commodity, not the commodities in its conditions.
        /// </summary>
        public bool ContainsPosture(CommodityKind posture)
        {
            foreach (PreconditionSet precondition in mOptions)
            {
                if (precondition.Commodity == posture)
                    return true;
            }
            return false;
        }

        public bool ContainsCheck(CommodityKind postureCheck)
        {
            foreach (PreconditionSet precondition in mOptions)
            {
                if (precondition.ContainsCheck(postureCheck))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Left empty by the parameterless constructor, in which case Satisfies, ContainsPosture
        /// and ContainsCheck all return false.
        /// </summary>
        List<PreconditionSet> mOptions = new List<PreconditionSet>(1);
    }
}
