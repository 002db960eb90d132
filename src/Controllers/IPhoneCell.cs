/*
 * Cell phone contract that extends IPhone with persistence, a listing of a sim's self
 * interactions, a social-status check and ringtone handling by uint key. It also exposes the
 * object that owns the phone.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Objects;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay.Controllers
{
    [Persistable]
    public interface IPhoneCell : IPhone, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        /// <summary>
        /// Returns a list of interaction-object pairs for the given sim, where the IPhone getters
        /// return single definitions.
        /// </summary>
        List<InteractionObjectPair> GetAllInteractionsForSelfInteraction(Sim s);

        InteractionObjectPair GetCheckSocialStatusInteraction();

        /// <summary>
        /// Both ringtone setters take the same kind of uint key that GetRingtone returns.
        /// </summary>
        void SetRingtoneWithoutAudio(uint key);

        void SetRingtone(uint key);

        uint GetRingtone();

        // Properties
        IGameObject Owner { get; }
    }
}
