/*
 * Renames the buff instance after the holo adventure the Sim is watching. On addition, if the
 * Sim's current interaction implements IHoloAdventureInteraction, the instance name becomes the
 * "SawATerrible" key followed by that adventure's name. Without such an interaction, the default
 * buff name stays.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using buffNHA = Sims3.Gameplay.ActorSystems.BuffNames;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSawATerribleHoloAdventure : Buff
    {
        private const String kLocalizationKey = "Gameplay/Objects/RabbitHoles/FutureTheatre/AttendHoloAdventure:SawATerrible";

        public BuffSawATerribleHoloAdventure(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, Boolean travelReaddition)
        {
            if (bm.Actor.CurrentInteraction != null)
            {
                IHoloAdventureInteraction holoAdventureInteraction = bm.Actor.CurrentInteraction as IHoloAdventureInteraction;

                if (holoAdventureInteraction != null)
                {
                    // The adventure name is appended with no separator. For example, an adventure
                    // named "X" gives the key ending in "SawATerribleX".
                    bi.mBuffName = kLocalizationKey + holoAdventureInteraction.GetAdventureName();
                }
            }
        }
    }
}
