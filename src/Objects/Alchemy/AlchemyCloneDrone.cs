/*
 * A potion whose drink behavior spawns a clone of the target sim beside it. A hidden two-person
 * social jig finds a free nearby spot, and the clone is placed at the jig's SimB slot. The clone's
 * description is copied from the target, including ghost info and one occult type, and it is added
 * to the NPC household. A tunable chance reverses its traits, and a ghost target's clone gets an
 * urnstone. The clone then appears with an effect, the jig is destroyed, and the target cheers.
 * Finally the relationship between target and clone is fetched or set up.
 */
using System;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Moving;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.Objects;


namespace Sims3.Gameplay.Objects.Alchemy
{
    public class AlchemyCloneDrone : AlchemyPotion
    {
        /// <summary>
        /// Passed to RandomUtil.RandomChance and read as a 0-100 chance, so the default 50 reverses
        /// the clone's traits about half the time.
        /// </summary>
        [Tunable, TunableComment("Range: 0-100;  Description: Chance that clone drone will be evil")]
        public static float kChanceOfEvilClone = 50;

        public AlchemyCloneDrone()
        {

        }

        public override bool DoDrinkBehavior(Sim Actor, Sim Target, InteractionInstance interaction)
        {
            base.DoDrinkBehavior(Actor, Target, interaction);

            // Create a position out in the world where the clone drone will be spawned.
            SocialJigTwoPerson socialJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;

            Vector3 location = Target.Position;
            Vector3 forward = Target.ForwardVector;
            // Updates location and forward in place to a nearby spot that the jig can occupy,
            // starting from the target's position and facing.
            GlobalFunctions.FindGoodLocationNearby(socialJig, ref location, ref forward);
            socialJig.RegisterParticipants(Target, null);
            socialJig.SetPosition(location);
            socialJig.SetForward(forward);
            // Zero opacity keeps the helper jig invisible; it is in the world only to supply the
            // SimB slot position.
            socialJig.SetOpacity(0f, 0f);
            socialJig.AddToWorld();

            // Create the sim description for the clone drone.
            SimDescription cloneDroneDescription = new SimDescription(Target.SimDescription);
            cloneDroneDescription.CopyGhostInfo(Target.SimDescription);

            // Copy the occult type from the sim
            if ((Target.OccultManager != null) && (Target.OccultManager.HasAnyOccultType()))
            {
                SimInfo.SimOccultInfo occultInfo = Target.OccultManager.GetSimOccultInfo();
                if (occultInfo != null)
                {
                    OccultTypes occultType = occultInfo.OccultType;
                    if (occultType != OccultTypes.None)
                    {
                        cloneDroneDescription.OccultManager.AddOccultType(occultType, false, false, false);
                    }
                }
            }

            Household.NpcHousehold.Add(cloneDroneDescription);

            // Find the location of the clone drone.
            location = socialJig.GetSlotPosition(SocialJigTwoPerson.RoutingSlots.SimB);
            forward = socialJig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB);

            if (RandomUtil.RandomChance(kChanceOfEvilClone))
            {
                // This is what makes an evil clone: the clone's traits are swapped for their
                // opposites.
                cloneDroneDescription.TraitManager.MakeOpposite();
            }

            // The clone is created out of world and moved to the slot position. It is added to the
            // world only after the effect is set up.
            Sim cloneDrone = cloneDroneDescription.Instantiate(Vector3.OutOfWorld, cloneDroneDescription.DefaultOutfitKey, true, false);
            cloneDrone.GreetSimOnLot(Target.LotCurrent);
            cloneDrone.SetPosition(location);
            cloneDrone.SetForward(forward);

            //For ghost drinker
            Urnstone CD_Urn;
            // A grave is created only for a ghost target whose clone has no Urnstone in its
            // inventory. It is set up for the clone and added to the clone's inventory.
            if (Target.SimDescription.IsGhost && !cloneDrone.Inventory.ContainsType(typeof(Urnstone), 1))
            {
                CD_Urn = Urnstone.CreateGrave(cloneDrone.SimDescription, false, true);
                CD_Urn.GhostSetup(cloneDrone, false, false);
                cloneDrone.Inventory.TryToAdd(CD_Urn);
            }

            // Create the vfx at the location of the clone drone.
            VisualEffect vfx = VisualEffect.Create("ep7PotionClone_main");
            vfx.SetPosAndOrient(cloneDrone.Position, Vector3.UnitX, Vector3.UnitZ);
            vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);

            cloneDrone.AddToWorld();

            // The jig was needed only for the slot position, so it is destroyed once the clone is
            // placed.
            socialJig.Destroy();

            // Turn the actor to face the clone drone.
            Actor.RouteTurnToFace(cloneDrone.Position);
            // The target cheers toward the clone while the actor turns to face it.
            Target.OverlayComponent.PlayReaction(ReactionTypes.Cheer, cloneDrone, true);

            Relationship.Get(Target, cloneDrone, true);

            return true;
        }
    }
}
