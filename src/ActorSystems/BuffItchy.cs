/*
 * Makes a sim scratch when the Itchy buff is applied. OnAddition picks one of three animation
 * names at random, wraps it in a buff-application animation interaction, queues it next on the
 * sim, and then runs the base addition.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffItchy : Buff
    {
        public BuffItchy(BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            string[] itchyAnims = new string[]
            {
                "a_buff_itchy1_x",
                "a_buff_itchy2_x",
                "a_buff_itchy3_x"
            };

            string randAnim = RandomUtil.GetRandomStringFromList(itchyAnims);

            PlayBuffApplicationAnimation itchyInteraction = CreateAnimationInteraction(bm, bi, randAnim, true, ProductVersion.BaseGame);
            bm.Actor.InteractionQueue.AddNext(itchyInteraction);

            base.OnAddition(bm, bi, travelReaddition);
        }
    }
}
