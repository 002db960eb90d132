/*
 * Models newspaper shreds as a trash pile that sets its visual state when created. On startup it
 * registers an item component that lists Trashcan and Sim, and adds the standard dispose trash
 * interaction. Unlike the harvestable shreds, it schedules no decay alarm.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Passport;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    public class NewspaperShreds : TrashPile
    {
        public override void OnCreation()
        {
            // Only the visual state is set here, and the base OnCreation is not called.
            UpdateVisualState();
        }

        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new List<Type>
            {
                typeof(Trashcan),
                typeof(Sim)
            });
            AddInteraction(DisposeTrash.Singleton);
        }
    }
}
