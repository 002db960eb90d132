/*
 * Defines an underwater kelp plant with one interaction that lets a sim harvest kelp ingredients.
 * On startup each plant attaches the shared HarvestKelp definition, whose test always passes.
 * Running it routes the sim close to the plant, using a wider radius for mature mermaids, then
 * plays the CollectUnderwater animation. Script event 100 during that animation calls GiveKelp,
 * which creates a random number of kelp ingredients, adds them to the sim's inventory and shows a
 * notification.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Island
{
    public class KelpPlant : GameObject, IScubaLotObject
    {
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(KelpPlant.sLocalizationKey + name, parameters);
        }

        public KelpPlant()
        {
        }

        public override void OnStartup()
        {
            // Without this the plant offers no harvest interaction; every kelp plant shares the
            // single static definition.
            AddInteraction(KelpPlant.HarvestKelp.Singleton);
        }

        private static readonly string sLocalizationKey = "Gameplay/Objects/Island/KelpPlant:";

        [Tunable, TunableComment("Range: Positive float.  Description:  Route radius used when approaching kelp to harvest it if you are a normal sim.")]
        private static float kRouteDistanceForScubaKelpHarvest = 1f;

        [Tunable, TunableComment("Range: Positive float.  Description:  Route radius used when approaching kelp to harvest it if you are a mermaid")]
        private static float kRouteDistanceForMermaidKelpHarvest = 2f;

        [Tunable, TunableComment("Range: [int > 0, int > 0]. Description: min max number of individual kelp ingredient objects to give sim when they harvest a kelp plant")]
        public static int[] kMinMaxKelpToGive = new int[] { 2, 4 };

        private sealed class HarvestKelp : Interaction<Sim, KelpPlant>
        {
            private sealed class Definition : InteractionDefinition<Sim, KelpPlant, HarvestKelp>
            {
                protected override bool Test(Sim a, KelpPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Chooses both the route radius and the animation's isMermaid parameter; sims that
                // are not mature mermaids use the scuba radius.
                bool parameter = Actor.SimDescription.IsMatureMermaid;
                // Ends the interaction without animating if the sim can't reach the plant or the
                // plant is in use.
                if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, parameter ? KelpPlant.kRouteDistanceForMermaidKelpHarvest : KelpPlant.kRouteDistanceForScubaKelpHarvest))
                {
                    return false;
                }
                base.StandardEntry();
                base.EnterStateMachine("CollectUnderwater", "Enter", "x");
                // Registered before animating so that the event raised during the Collect state
                // finds its handler; it fires only once.
                base.AddOneShotScriptEventHandler(100u, new SacsEventHandler(GiveKelp));
                base.SetParameter("isMermaid", parameter);
                base.BeginCommodityUpdates();
                base.AnimateSim("Collect");
                base.AnimateSim("Exit");
                base.EndCommodityUpdates(true);
                base.StandardExit();
                return true;
            }

            public void GiveKelp(StateMachineClient smc, IEvent evt)
            {
                IngredientData dataForKelp = null;
                // If no Kelp ingredient data is registered, the sim gets nothing and no
                // notification appears.
                if (IngredientData.NameToDataMap.TryGetValue("Kelp", out dataForKelp) && dataForKelp != null)
                {
                    int randKelp = RandomUtil.GetInt(kMinMaxKelpToGive[0], kMinMaxKelpToGive[1]);

                    for (int x = 0; x < randKelp; ++x)
                    {
                        Ingredient kelp = null;
                        kelp = Ingredient.Create(dataForKelp);
                        if (kelp != null)
                        {
                            // An object the inventory refuses would otherwise be left unowned, so
                            // it is destroyed.
                            if (!Actor.TryAddObjectToInventory(kelp as IGameObject))
                            {
                                kelp.Destroy();
                            }
                        }
                        else
                        {
                            // A failed create stops the loop and skips the notification; items
                            // already added stay in the inventory.
                            return;
                        }
                    }
                    // The notification shows the rolled count.
                    Actor.ShowTNSIfSelectable(TNSNames.CollectedKelp, Actor, null, new object[] { Actor, randKelp });
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }
    }
}
