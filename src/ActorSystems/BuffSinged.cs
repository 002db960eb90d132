/*
 * Gives a sim the singed buff and, if it holds neither singed buff yet, dresses it in a freshly
 * built singed outfit first. SingeViaInteraction finds the sim from the interaction, calls
 * SetupSingedOutfit to rebuild the Singed category, then runs a switch-outfit helper and leaves it
 * on the interaction.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSinged : Buff
    {
        public BuffSinged(Buff.BuffData info)
            : base(info)
        {
        }

        public static void SetupSingedOutfit(Sim sim)
        {
            string outfitName = OutfitUtils.GetSingedOutfit(sim);
            // A null name means no new outfit is built and the sim's existing Singed outfits are
            // left as they are.
            if (outfitName == null)
            {
                return;
            }
            SimDescription description = sim.SimDescription;
            // Earlier singed outfits are dropped before the new one is created from the generated
            // key.
            description.RemoveOutfits(OutfitCategories.Singed, true);
            ResourceKey key = OutfitUtils.GenerateSimOutfitKey(outfitName, ProductVersion.BaseGame);
            OutfitUtils.CreateOutfitForSim(description, key, OutfitCategories.Singed, sim.CurrentOutfitCategory, true);
        }

        public static void SingeViaInteraction(IOutfitChangeInteraction interaction, Origin origin)
        {
            SingeViaInteraction(interaction, origin, null);
        }

        public static void SingeViaInteraction(IOutfitChangeInteraction interaction, Origin origin, GameObject source)
        {
            InteractionInstance instance = interaction as InteractionInstance;
            Sim sim = instance != null ? instance.InstanceActor : null;
            if (sim == null)
            {
                return;
            }
            // The outfit change runs only when neither singed buff is held, so an already singed
            // sim keeps its current look; the Singed buff is added in both cases.
            if (!sim.BuffManager.HasAnyElement(BuffNames.Singed, BuffNames.SingedElectricity))
            {
                SetupSingedOutfit(sim);
                if (interaction.SwitchOutfitHelper != null)
                {
                    // The interaction's old helper is disposed before it is replaced by the new
                    // one below.
                    interaction.SwitchOutfitHelper.Dispose();
                }
                Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(sim, OutfitCategories.Singed, 0);
                helper.Start();
                // The helper is started and waited on before ChangeOutfit applies the Singed
                // outfit.
                helper.Wait(true);
                helper.ChangeOutfit();
                interaction.SwitchOutfitHelper = helper;
            }
            sim.BuffManager.AddElement(BuffNames.Singed, origin);
        }
    }
}
