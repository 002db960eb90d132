/*
 * Runs a rabbit-hole interaction in which a publicly disgraced Sim pays off paparazzi to clear
 * their name. A shared static table holds one bribe cost per celebrity level. The interaction
 * name, Test and InRabbitHole all read the entry for the actor's current level. After each
 * successful payment, ResetInteractionCost rolls the whole table again. ConfigureInteraction sets
 * a single timed stage of random length, and InRabbitHole waits for it.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem
{
    public class PayOffPaparazzi : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
    {
        /// <summary>
        /// Minimum and maximum stay, in sim minutes; the stage length is drawn between them.
        /// </summary>
        [Tunable]
        [TunableComment("Time in sim minutes that the sim will be in the rabbit hole.")]
        private static float[] kSimMinutesInRabbitHole = new float[] { 30,60 };

        /// <summary>
        /// Entries 0 to 5 are lower bounds for celebrity levels 0 to 5, paired with
        /// kBribeAmountMaxRange by index.
        /// </summary>
        [TunableComment("Amount the sim has to pay to clear their name.")]
        [Tunable]
        public static int[] kBribeAmountMinRange = new[] { 25, 50, 100, 500, 2500, 10000 };

        /// <summary>
        /// Because the defaults equal the minimums, each roll gives a fixed cost; for example,
        /// level 3 always costs 500.
        /// </summary>
        [Tunable]
        [TunableComment("Amount the sim has to pay to clear their name.")]
        public static int[] kBribeAmountMaxRange = new[] { 25, 50, 100, 500, 2500, 10000 };

        /// <summary>
        /// Indexed by celebrity level, so a level must be below 6. The entries are zero until
        /// ResetInteractionCost fills them.
        /// </summary>
        private static int[] mBribeCost = new int[6]; 

        public override void ConfigureInteraction()
        {
            base.ConfigureInteraction();
            
            // With the defaults, the stay lasts between 30 and 60 sim minutes.
            TimedStage stage = new TimedStage(GetInteractionName(), RandomUtil.GetFloat(kSimMinutesInRabbitHole[0],kSimMinutesInRabbitHole[1]), false, true, true);
            this.Stages = new List<Stage>(new TimedStage[] { stage });
            this.ActiveStage = stage;
            
        }

        protected override bool InRabbitHole()
        {
            uint clevel = this.Actor.CelebrityManager.Level;
            // Read before the loop, so the amount charged matches the price shown in the name and
            // checked by Test.
            int cost = mBribeCost[clevel];
            
            this.StartStages();
            this.BeginCommodityUpdates();
            // Only when the loop completes is the name cleared, the cost deducted, the
            // notification shown with the cost and the table rolled again.
            bool succeeded = this.DoLoop(ExitReason.Default);
            if (succeeded)
            {
                this.Actor.CelebrityManager.ClearName();
                this.Actor.ModifyFunds(-cost);
                this.Actor.ShowTNSIfSelectable(TNSNames.PayOffPaparazziSuccess, this.Target, this.Actor, new object[] { this.Actor, cost });
                // Rolls again after payment, so the next offer may show a different price.
                ResetInteractionCost();
                
            }
            this.EndCommodityUpdates(succeeded);
            return succeeded;
        }

        public static void ResetInteractionCost()
        {
            for (int i = 0; i < 6; i++)
            {
                mBribeCost[i] = RandomUtil.GetInt(kBribeAmountMinRange[i], kBribeAmountMaxRange[i]);
            }
        }

        public sealed class Definition : InteractionDefinition<Sim, RabbitHole, PayOffPaparazzi>
        {

            protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
            {
                uint clevel = actor.CelebrityManager.Level;
                // The displayed name embeds the current cost for the actor's level.
                return CelebrityManager.LocalizeString(actor.IsFemale, "PayOffPaparazziInteractionName", mBribeCost[clevel]);
            }

            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Offered only while the Sim has the PubliclyDisgraced buff.
                if (!a.BuffManager.HasElement(BuffNames.PubliclyDisgraced))
                {
                    return false;
                }

                uint clevel = a.CelebrityManager.Level;
                // Greyed out with a not-enough-money tooltip when household funds fall below the
                // cost.
                if (a.FamilyFunds < mBribeCost[clevel])
                {
                    greyedOutTooltipCallback = CreateTooltipCallback(CelebrityManager.LocalizeString(a.IsFemale, "PayOffPaparazziNotEnoughMoney", a));
                    return false;
                }

                return true;
            }
        }

        public readonly static InteractionDefinition Singleton = new Definition();
    }
}
