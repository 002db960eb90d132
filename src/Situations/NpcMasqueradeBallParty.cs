/*
 * Runs an NPC-hosted masquerade ball. StartNpcMasqueradeBallParty draws hosts from the generic NPC
 * party candidate list, picks a host and guests, and stores the party in the shared sNpcParty slot
 * with a random outfit category. The ball spawns no objects. Its only extra step is applying
 * masquerade social influence to each guest when the party ends.
 */
using Sims3.Gameplay.Autonomy;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Vector3=Sims3.SimIFace.Vector3;

namespace Sims3.Gameplay.Situations
{
  public class NpcMasqueradeBallParty : NpcParty
  {
    private NpcMasqueradeBallParty()
    { }

    private NpcMasqueradeBallParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
      : base( lot, host, guests, clothingStyle, startTime, PartyType.NPCMasqueradeBall )
    { }

    public static bool StartNpcMasqueradeBallParty( DateAndTime startTime, bool forceInviteHosts )
    {
      // Written to shared static state before the host search so the readying step sees it. It is
      // not reset here.
      NpcParty.sForceInviteHosts = forceInviteHosts;
      Sim host;
      List<SimDescription> guests;
      // The candidates come from the local GetCandidateHosts, which uses the generic party type
      // rather than the masquerade type.
      if( !ReadyNpcPartyHostAndGuests( PartyType.NPCMasqueradeBall, GetCandidateHosts(), out host, out guests ) )
      {
        // Returns without creating a party, leaving sNpcParty as it was.
        return false;
      }

      // The host's home lot is the venue.
      sNpcParty = new NpcMasqueradeBallParty( host.LotHome, host, guests, ChooseRandomOutfit(), startTime );

      return true;
    }

    private static List<SimDescription> GetCandidateHosts()
    {
      // Every candidate that qualifies for a generic NPC party qualifies here, with no further
      // filtering.
      List<SimDescription> validHosts = NpcParty.GetCandidateHosts( PartyType.NpcParty );

      return validHosts;
    }

    public override Party.PartyType TypeOfParty
    {
      get { return PartyType.NPCMasqueradeBall; }
    }

    public override TNSNames InvitationTNSName
    {
      get { return TNSNames.NpcPartyInvitationMasqueradeBall; }
    }

    public override CommodityKind BeAtHostedSituationMotive( Sim sim )
    {
      return CommodityKind.BeAtMasqueradeBall;
    }

    public override string InvitationDialogTitleHeading
    {
      get { return "TitleHeadingMasqueradeBall"; }
    }

    public override string InvitationDialogFlavorText
    {
      get { return "FlavorTextMasqueradeBall"; }
    }

    public override void OnHappening()
    {
      // Adds nothing to the base behaviour.
      base.OnHappening();
    }

    public override void OnOver()
    {
      base.OnOver();

      foreach( Sim guest in Guests )
      {
        // Null guest entries are skipped.
        if( guest != null )
        {
          MasqueradeBall.AddSocialInfluence( guest, false );
        }
      }
    }
  }
}
