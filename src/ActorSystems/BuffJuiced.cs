/*
 * Three juiced buff types with the same behaviour. With EP9 installed, each adds the "Juiced
 * Party" active topic to the Sim on addition and removes it on removal. All three refuse teen or
 * younger Sims and otherwise defer to the base ShouldAdd. They use the same topic string, so any
 * change to the topic or the age rule has to be made in all three classes.
 */
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffJuiced : Buff
    {
        public BuffJuiced(Buff.BuffData info)
            : base(info)
        {
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                // The topic is only added with EP9, while the base addition runs either way.
                ActiveTopic.AddToSim(bm.Actor, "Juiced Party");
            }

            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Removal of the topic is unconditional, including when EP9 was absent at addition and
            // no topic was added.
            ActiveTopic.RemoveTopicFromSim(bm.Actor, "Juiced Party");
        }

        /// <summary>
        /// Teens and younger are rejected before the base check, and older Sims get the base
        /// mood-based decision.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.TeenOrBelow)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }

    /// <summary>
    /// Same topic, age and EP9 handling as BuffJuiced under a separate buff type.
    /// </summary>
    public class BuffSuperJuiced : Buff
    {
        public BuffSuperJuiced(Buff.BuffData info)
            : base(info)
        {
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                ActiveTopic.AddToSim(bm.Actor, "Juiced Party");
            }

            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            ActiveTopic.RemoveTopicFromSim(bm.Actor, "Juiced Party");
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.TeenOrBelow)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }

    /// <summary>
    /// Same topic, age and EP9 handling as BuffJuiced under a separate buff type.
    /// </summary>
    public class BuffABitJuiced : Buff
    {
        public BuffABitJuiced(Buff.BuffData info)
            : base(info)
        {
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                ActiveTopic.AddToSim(bm.Actor, "Juiced Party");
            }

            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            ActiveTopic.RemoveTopicFromSim(bm.Actor, "Juiced Party");
        }

        /// <summary>
        /// Identical age gate to the other two juiced types: TeenOrBelow is refused, then base
        /// ShouldAdd decides.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.TeenOrBelow)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
}
