using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Situations
{
    // A house party held in memory of a Sim who died. It runs like a house party with its own
    // invitation texts, and remembers who it is for: wishes about the party take that Sim as
    // their subject.
    public class Funeral : HouseParty
    {
        private static readonly PartyInvitationKeys kFuneralInvitationKeys = new PartyInvitationKeys("Gameplay/Situations/Funeral:InvitedToFuneral", "Gameplay/Situations/Funeral:InvitationAccept", "Gameplay/Situations/Funeral:InvitationReject");

        private IMiniSimDescription mWhoDied;

        public Funeral()
        {
        }

        // With bDeliverInvitations false the guests get no phone call and the party goes
        // straight to waiting for its preparations.
        public Funeral(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime, IMiniSimDescription whoDied, bool bDeliverInvitations)
            : base(lot, host, guests, clothingStyle, startTime, bDeliverInvitations ? kFuneralInvitationKeys : null)
        {
            mWhoDied = whoDied;
        }

        public override PartyType TypeOfParty
        {
            get { return PartyType.Funeral; }
        }

        // Nobody cheers at a funeral.
        public override bool AllowPartyAnimalCheer
        {
            get { return false; }
        }

        // The Sim the funeral is held for. It can be a full or a mini description.
        public IMiniSimDescription WhoDied
        {
            get { return mWhoDied; }
        }
    }
}
