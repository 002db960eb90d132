/*
 * Runs an NPC-hosted video game LAN party. Its GetCandidateHosts does its own search, offering as
 * hosts only members of households whose lots have enough game systems and televisions.
 * StartNpcVideoGameLANParty feeds that list to the readying step and stores the party in the
 * shared sNpcParty slot. When the party ends, OnOver applies LAN-party social influence to each
 * guest.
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
  public class NpcVideoGameLANParty : NpcParty
  {
    private NpcVideoGameLANParty()
    { }

    private NpcVideoGameLANParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
      : base( lot, host, guests, clothingStyle, startTime, PartyType.NPCVideoGameLan )
    { }

    public static bool StartNpcVideoGameLANParty( DateAndTime startTime, bool forceInviteHosts )
    {
      // Set on shared static state before the host search, and not reset here.
      NpcParty.sForceInviteHosts = forceInviteHosts;
      Sim host;
      List<SimDescription> guests;
      // If no lot qualifies, the candidate list is empty and the readying step decides the
      // outcome.
      if( !ReadyNpcPartyHostAndGuests( PartyType.NPCVideoGameLan, GetCandidateHosts(), out host, out guests ) )
      {
        // No party is created, and sNpcParty is left as it was.
        return false;
      }

      // The party is held at the host's home lot, which comes from the household members gathered
      // in GetCandidateHosts.
      sNpcParty = new NpcVideoGameLANParty( host.LotHome, host, guests, ChooseRandomOutfit(), startTime );

      return true;
    }

    private static List<SimDescription> GetCandidateHosts()
    {
      List<SimDescription> sims = new List<SimDescription>();
      // The same minimum applies to both game systems and televisions.
      int minStations = VideoGameLANParty.NumberOfStationsNeededForParty();
      foreach( Lot lot in LotManager.AllLots )
      {
        // Video game LAN parties require a television for every station as well
        uint numStations = Queries.CountObjects<IVideoGameSystem>( lot );
        uint numTvs = Queries.CountObjects<ITelevision>( lot );
        // Both counts must reach the minimum, and the lot must have a household. For example, with
        // a minimum of 3, a lot with 4 systems and 2 TVs is skipped.
        if( numStations >= minStations && numTvs >= minStations && lot.Household != null )
        {
          // Every member of a qualifying household becomes a candidate, not just one Sim.
          sims.AddRange( lot.Household.AllSimDescriptions );
        }
      }

      return sims;
    }

    public override Party.PartyType TypeOfParty
    {
      get { return PartyType.NPCVideoGameLan; }
    }

    public override TNSNames InvitationTNSName
    {
      get { return TNSNames.NpcPartyInvitationVideoGameLANParty; }
    }

    public override CommodityKind BeAtHostedSituationMotive( Sim sim )
    {
      return CommodityKind.BeAtVideoGameLANParty;
    }

    public override string InvitationDialogTitleHeading
    {
      get { return "TitleHeadingVideoGameLan"; }
    }

    public override string InvitationDialogFlavorText
    {
      get { return "FlavorTextVideoGameLan"; }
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
          VideoGameLANParty.AddSocialInfluence( guest, false );
        }
      }
    }
  }
}
