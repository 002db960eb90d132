/*
 * Runs an NPC-hosted tailgating party. StartNpcTailgatingParty draws hosts from the generic NPC
 * party candidate list, picks a host and guests, and stores the party in the shared sNpcParty slot
 * with a random outfit category. It spawns no objects. When the party ends, OnOver applies
 * tailgating social influence to each guest.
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
  public class NpcTailgatingParty : NpcParty
  {
    private NpcTailgatingParty()
    { }

    private NpcTailgatingParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
      : base( lot, host, guests, clothingStyle, startTime, PartyType.NPCTailgatingParty )
    { }

    public static bool StartNpcTailgatingParty( DateAndTime startTime, bool forceInviteHosts )
    {
      // Stored in shared static state before the host search so the readying step sees it. It is
      // not reset afterwards.
      NpcParty.sForceInviteHosts = forceInviteHosts;
      Sim host;
      List<SimDescription> guests;
      // The candidates come from the local GetCandidateHosts, not from a tailgating-specific list.
      if( !ReadyNpcPartyHostAndGuests( PartyType.NPCTailgatingParty, GetCandidateHosts(), out host, out guests ) )
      {
        // No party is created, and sNpcParty is left unchanged.
        return false;
      }

      // The party is held at the chosen host's home lot.
      sNpcParty = new NpcTailgatingParty( host.LotHome, host, guests, ChooseRandomOutfit(), startTime );

      return true;
    }

    private static List<SimDescription> GetCandidateHosts()
    {
      // The generic party type's candidates are returned unchanged, with no extra filter.
      List<SimDescription> validHosts = NpcParty.GetCandidateHosts( PartyType.NpcParty );

      return validHosts;
    }

    public override Party.PartyType TypeOfParty
    {
      get { return PartyType.NPCTailgatingParty; }
    }

    public override TNSNames InvitationTNSName
    {
      get { return TNSNames.NpcPartyInvitationTailgatingParty; }
    }

    public override CommodityKind BeAtHostedSituationMotive( Sim sim )
    {
      return CommodityKind.BeAtTailgatingParty;
    }

    public override string InvitationDialogTitleHeading
    {
      get { return "TitleHeadingTailgatingParty"; }
    }

    public override string InvitationDialogFlavorText
    {
      get { return "FlavorTextTailgatingParty"; }
    }

    public override void OnHappening()
    {
      // Nothing beyond the base behaviour.
      base.OnHappening();
    }

    public override void OnOver()
    {
      base.OnOver();

      foreach( Sim guest in Guests )
      {
        // Guest entries that are null are skipped.
        if( guest != null )
        {
          TailgatingParty.AddSocialInfluence( guest, false );
        }
      }
    }
  }
}
