/*
 * An immediate interaction that builds one message from the target's tomb-object status text and
 * its treasure component's status text, then shows it as a system notification. The Definition's
 * test always passes, so the interaction is offered wherever it is attached. The interaction name
 * is localized under this class's key.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ObjectComponents
{
    public class ShowTombObjectStatus : ImmediateInteraction<Actors.Sim, GameObject>
    {
        private const string sLocalizationKey = "Gameplay/ObjectComponents/ShowTombObjectStatus";

        /// <summary>
        /// Joins the key with ":" and the entry name, so "InteractionName" becomes
        /// "Gameplay/ObjectComponents/ShowTombObjectStatus:InteractionName".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/ObjectComponents/ShowTombObjectStatus:" + name, parameters);
        }

        protected override bool Run()
        {
            // Starts empty, so a target with neither status source still shows a notification,
            // with empty text.
            string str = "";

            // A cast with as lets any GameObject be the target; targets without the interface just
            // skip this part.
            IGivesTombObjectStatus tombObject = Target as IGivesTombObjectStatus;
            if (tombObject != null)
            {
                str = tombObject.GetStatusText();
            }

            if (Target.TreasureComponent != null)
            {
                // Adds a blank line only when tomb status text is already present, so treasure
                // text alone has no leading gap.
                if (!string.IsNullOrEmpty(str))
                {
                    str += "\n\n";
                }
                str += Target.TreasureComponent.GetStatusText();
            }

            StyledNotification.Format format = new StyledNotification.Format(str, StyledNotification.NotificationStyle.kSystemMessage);
            StyledNotification.Show(format);

            return true;
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Actors.Sim, GameObject, ShowTombObjectStatus>
        {
            protected override string GetInteractionName(Actors.Sim a, GameObject target, InteractionObjectPair interaction)
            {
                return ShowTombObjectStatus.LocalizeString("InteractionName");
            }

            /// <summary>
            /// Returns true for every sim and target, autonomous or not, so nothing is ever greyed
            /// out.
            /// </summary>
            protected override bool Test(Actors.Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
    }
}
