// The HUD's travel part: abroad, the go-home button sends the sims the player picks (all of the household when none is
// named) back to the home world.
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;

namespace Host
{
    public static partial class Start
    {
        private static void GoHome(string[] words)
        {
            List<object> picked = new List<object>();
            for (int i = 1; i < words.Length; i++)
            {
                picked.Add(FindSim(words[i]));
            }
            // When no names are given, every actor of the active household is picked, so the whole
            // household is asked to go home.
            if (picked.Count == 0 && Household.ActiveHousehold != null)
            {
                picked.AddRange(Household.ActiveHousehold.AllActors.ToArray());
            }
            // The first picked sim stands for the group in both the check and the trigger. With
            // nobody picked it is null.
            Sim actor = picked.Count > 0 ? (Sim)picked[0] : null;
            GreyedOutTooltipCallback tooltip = null;
            bool everyone;
            List<Sim> departing;
            // The gather step only runs when the check passes. It fills everyone and departing,
            // which the trigger then uses.
            if (!TravelUtil.CanSimTriggerTravelToHomeWorld(actor, ref tooltip) || !TravelUtil.GatherReturnHomeAttributes(picked, out everyone, out departing))
            {
                // If the check set a tooltip callback, calling it gives the reason for the
                // refusal.
                Say("  go home refused" + (tooltip != null ? ": " + tooltip() : ""));
                return;
            }
            TravelUtil.TriggerTravelToHomeWorld(actor, everyone, departing);
            Say("  going home: " + (everyone ? "the household" : departing.Count + " sims") + " on day " + Sims3.Gameplay.UI.Responder.Instance.HudModel.CurrentTripDay);
        }
    }
}
