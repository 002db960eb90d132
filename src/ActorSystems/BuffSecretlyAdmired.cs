/*
 * Adding this buff removes the Secretly Stalked buff from the same Sim before the base addition
 * logic runs.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSecretlyAdmired : Buff
    {
        public BuffSecretlyAdmired(Buff.BuffData info)
            : base(info)
        {
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.SecretlyStalked);
            base.OnAddition(bm, bi, travelReaddition);
        }
    }
}
