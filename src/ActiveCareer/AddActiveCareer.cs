/*
 * Offers a debug interaction in the localized Career submenu that lets the actor pick one active
 * career from a fixed list and join it. The definition's picker builds a single "All" tab with one
 * row per entry of kActiveCareers. Each row stores the career enum value as its item, and the
 * selected rows come back to Run as SelectedObjects. Run unboxes the single pick and joins it only
 * if ActiveCareer.CanAddActiveCareer agrees.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.ActiveCareer
{
    public sealed class AddActiveCareer : ImmediateInteraction<Sim, Sim>
    {
        [DoesntRequireTuning]
        private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, AddActiveCareer>
        {
           protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
           {
                return Localization.LocalizeString("Gameplay/ActiveCareer/DebugInteractions:AddActiveCareer", new object[0]);
           }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { Localization.LocalizeString(isFemale, "SimDebugInteractions:Career", new object[]{}) };
             }

             /// <summary>
             /// Always available, autonomous or not. Whether the sim may take a given career is
             /// checked only later, in Run.
             /// </summary>
             protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
             {
                return true;
             }

             public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
             {
                // Only one row can be chosen, and Run likewise rejects any selection count other
                // than one.
                NumSelectableRows = 1;
                headers = new List<ObjectPicker.HeaderInfo>();
                headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:LastName", 230));
                listObjs = new List<ObjectPicker.TabInfo>();
                // Every row reuses the actor's own thumbnail rather than a per-career image.
                ThumbnailKey thumbnail = ((IGameObject)parameters.Actor).GetThumbnailKey();

                ObjectPicker.TabInfo careers = new ObjectPicker.TabInfo("all", Localization.LocalizeString("Ui/Caption/ObjectPicker:All"), new List<ObjectPicker.RowInfo>());

                // Rows follow the array's order, so reordering kActiveCareers reorders the menu.
                foreach (OccupationNames career in AddActiveCareer.kActiveCareers)
                {
                   ObjectPicker.RowInfo personRow = new ObjectPicker.RowInfo(career, new List<ObjectPicker.ColumnInfo>());
                   // The label key is built from the enum name, e.g. Firefighter looks up
                   // "Gameplay/Occupation/XpBasedCareer:Firefighter", so each listed career needs
                   // a matching string under that prefix.
                   personRow.ColumnInfo.Add(new ObjectPicker.ThumbAndTextColumn(thumbnail, Localization.LocalizeString("Gameplay/Occupation/XpBasedCareer:" + career.ToString(), new object[0])));
                   careers.RowInfo.Add(personRow);
                }
                listObjs.Add(careers);
             }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Public and not readonly, so it can be edited or replaced from elsewhere. The picker
        /// reads it each time it is populated.
        /// </summary>
        public static OccupationNames[] kActiveCareers = new OccupationNames[] { 
                OccupationNames.Firefighter, 
                OccupationNames.PrivateEye, 
                OccupationNames.InteriorDesigner, 
                OccupationNames.Stylist, 
                OccupationNames.GhostHunter, 
                OccupationNames.Daycare, 
                OccupationNames.MagicianCareer,
                OccupationNames.SingerCareer,
                OccupationNames.PerformanceArtistCareer,
                OccupationNames.AcademicCareer
            };

        protected override bool Run()
        {
            // A null selection, or any count other than exactly one, ends the interaction with
            // false before any career change.
            if (SelectedObjects == null)
            {
                return false;
            }
            if(SelectedObjects.Count!=1)
            {
                return false;
            }

            // The row item was stored as an OccupationNames value, so the selected object unboxes
            // straight back to it.
            OccupationNames career = (OccupationNames)SelectedObjects[0];
            if (ActiveCareer.CanAddActiveCareer(Actor.SimDescription,career))
            {
              // Both flags are passed through as given. Run's result is whatever AcquireOccupation
              // reports, and it is false when CanAddActiveCareer refuses.
              AcquireOccupationParameters parameters = new AcquireOccupationParameters(career, true, true);
              return Actor.AcquireOccupation(parameters);
            }
            return false;
        }
    }
}
