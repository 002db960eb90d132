// Stand-in for the engine UI's services menu of the phone: it lists the services the model offers and, as the player
// clicks one, turns its request on or off through the model. The player's clicks are the answers queued for the
// dialogs (the host's "answer" lines): an answer that names an offered service (the end of its caption) clicks it; a
// cancel (or no) closes the window.
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public static class ServicesController
    {
        public static ObjectGuid LastSim { get; private set; } = ObjectGuid.InvalidObjectGuid;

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
                // A cancel closes the window; an answer that names no offered service is left for the dialog it is meant for.
                string answer = ModalDialog.Answers.Peek();
                if (string.Equals(answer, "cancel", StringComparison.OrdinalIgnoreCase) || string.Equals(answer, "no", StringComparison.OrdinalIgnoreCase))
                {
                    ModalDialog.Answers.Dequeue();
                    break;
                }
                ServiceInfo clicked = null;
                foreach (ServiceInfo info in model.GetServices())
                {
                    if (info.mName != null && info.mName.EndsWith(ModalDialog.Answers.Peek(), StringComparison.OrdinalIgnoreCase))
                    {
                        clicked = info;
                    }
                }
                if (clicked == null)
                {
                    break;
                }
                ModalDialog.Answers.Dequeue();
                clicked.mActive = !clicked.mActive;
                model.MakeServiceRequest(clicked);
            }
            return true;
        }
    }
}
