/*
 * Runs an NPC-hosted pool party, with the dress code fixed to swimwear. ScheduleParty converts the
 * tunable hour of day into a start time on the current day and calls StartNpcPoolParty.
 * StartNpcPoolParty picks a host and guests from the pool-party candidates and stores the party in
 * the shared sNpcParty slot.
 */
using Sims3.Gameplay.Autonomy;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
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
  public class NpcPoolParty : NpcParty
  {
    [Tunable, TunableComment( "The time at which we decide to schedule the Npc Pool Party due to the player not scheduling a party yet. 0 - 23" )]
    public static int kHourToScheduleNpcPoolParty = 11;

    private NpcPoolParty()
    { }

    private NpcPoolParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
      : base( lot, host, guests, clothingStyle, startTime, PartyType.NpcPoolParty )
    { }

    public static void ScheduleParty()
    {
      // Offset in hours from now to the tunable hour. For example, at hour 10 with the default 11
      // the party starts one hour from now.
      float hoursPassedToScheduleTimeOfDay = (float)NpcPoolParty.kHourToScheduleNpcPoolParty - SimClock.CurrentTime().Hour;
      // The offset is converted to ticks and added to the current tick count, giving an absolute
      // start time.
      long ticks = SimClock.CurrentTicks + SimClock.ConvertToTicks( hoursPassedToScheduleTimeOfDay, TimeUnit.Hours );
      DateAndTime era = new DateAndTime( ticks );
      // The bool result is ignored, so a failed host search is not reported.
      StartNpcPoolParty( era );
    }

    public static bool StartNpcPoolParty( DateAndTime startTime )
    {
      Sim host;
      List<SimDescription> guests;
      if( !ReadyNpcPartyHostAndGuests( PartyType.NpcPoolParty, NpcParty.GetCandidateHosts( PartyType.NpcPoolParty ), out host, out guests ) )
      {
        // No party is created, and sNpcParty keeps its previous value.
        return false;
      }

      // Swimwear replaces the random outfit used by most other NPC parties.
      sNpcParty = new NpcPoolParty( host.LotHome, host, guests, OutfitCategories.Swimwear, startTime );

      return true;
    }

    public override Party.PartyType TypeOfParty
    {
      get { return PartyType.NpcPoolParty; }
    }

    public override TNSNames InvitationTNSName
    {
      get { return TNSNames.NpcPoolPartyInvitation; }
    }

    public override CommodityKind BeAtHostedSituationMotive( Sim sim )
    {
      return CommodityKind.BeAtPoolParty;
    }

    public override string InvitationDialogTitleHeading
    {
      get { return "TitleHeadingPoolParty"; }
    }

    public override string InvitationDialogFlavorText
    {
      get { return "FlavorTextPoolParty"; }
    }

  }
}
