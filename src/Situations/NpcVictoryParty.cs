/*
 * Runs an NPC-hosted victory party. StartNpcVictoryParty takes the generic NPC party candidates as
 * possible hosts, picks a host and guests, and stores the party in the shared sNpcParty slot with
 * a random outfit category. It spawns no objects. When the party ends, OnOver applies
 * victory-party social influence to each guest.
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
  public class NpcVictoryParty : NpcParty
  {
    private NpcVictoryParty()
    { }

    private NpcVictoryParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
      : base( lot, host, guests, clothingStyle, startTime, PartyType.NPCVictoryParty )
    { }

    public static bool StartNpcVictoryParty( DateAndTime startTime, bool forceInviteHosts )
    {
      // Written to the shared static flag before the host search, and left set afterwards.
      NpcParty.sForceInviteHosts = forceInviteHosts;
      Sim host;
      List<SimDescription> guests;
      // The candidates come from the local GetCandidateHosts, which filters no further than the
      // generic list.
      if( !ReadyNpcPartyHostAndGuests( PartyType.NPCVictoryParty, GetCandidateHosts(), out host, out guests ) )
      {
        // No party is created, and sNpcParty keeps its previous value.
        return false;
      }

      // The venue is the host's home lot, with a random dress code.
      sNpcParty = new NpcVictoryParty( host.LotHome, host, guests, ChooseRandomOutfit(), startTime );

      return true;
    }

    private static List<SimDescription> GetCandidateHosts()
    {
      // Queried with the generic party type, not the victory type.
      List<SimDescription> validHosts = NpcParty.GetCandidateHosts( PartyType.NpcParty );

      // No special requirements for victory parties

      return validHosts;
    }

    public override Party.PartyType TypeOfParty
    {
      get { return PartyType.NPCVictoryParty; }
    }

    public override TNSNames InvitationTNSName
    {
      get { return TNSNames.NpcPartyInvitationVictoryParty; }
    }

    public override CommodityKind BeAtHostedSituationMotive( Sim sim )
    {
      return CommodityKind.BeAtVictoryParty;
    }

    public override string InvitationDialogTitleHeading
    {
      get { return "TitleHeadingVictoryParty"; }
    }

    public override string InvitationDialogFlavorText
    {
      get { return "FlavorTextVictoryParty"; }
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
        // Null entries in Guests are skipped.
        if( guest != null )
        {
          VictoryParty.AddSocialInfluence( guest, false );
        }
      }
    }
  }
}
