// Stand-in for the engine UI's services menu of the phone: it lists the services the model offers and, as the player
// clicks one, turns its request on or off through the model. The player's clicks are the answers queued for the
// dialogs (the host's "answer" lines): an answer that names an offered service (the end of its caption) clicks it, one that
// names none clicks nothing; a cancel (or no) closes the window. What each answer clicked is kept for the host to show.
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public static class ServicesController
    {
        public static ObjectGuid LastSim { get; private set; } = ObjectGuid.InvalidObjectGuid;

        public static readonly List<string> Picked = new List<string>();

        public static bool Show(ObjectGuid simGuid)
        {
            LastSim = simGuid;
            if (!ModalDialog.EnableModalDialogs)
            {
                return false;
            }
            IServicesModel model = Responder.Instance.ServicesModel;
            while (ModalDialog.Answers.Count > 0)
            {
                // A cancel closes the window; an answer that names no offered service clicks nothing.
                string answer = ModalDialog.Answers.Dequeue();
                if (string.Equals(answer, "cancel", StringComparison.OrdinalIgnoreCase) || string.Equals(answer, "no", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                ServiceInfo clicked = null;
                foreach (ServiceInfo info in model.GetServices())
                {
                    if (info.mName != null && info.mName.EndsWith(answer, StringComparison.OrdinalIgnoreCase))
                    {
                        clicked = info;
                    }
                }
                Picked.Add(clicked != null ? clicked.mName : "nothing");
                if (clicked != null)
                {
                    clicked.mActive = !clicked.mActive;
                    model.MakeServiceRequest(clicked);
                }
            }
            return true;
        }
    }
}
