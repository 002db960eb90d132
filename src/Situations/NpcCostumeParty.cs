/*
 * Runs an NPC-hosted costume party, with every guest dressed in the Costume outfit category.
 * ScheduleParty turns the tunable hour of day into a start time on the current day and hands it to
 * StartNpcCostumeParty. StartNpcCostumeParty picks a host and guests and stores the party in the
 * shared sNpcParty slot.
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
  public class NpcCostumeParty : NpcParty
  {
    [Tunable, TunableComment( "The time at which we decide to schedule the Npc Costume Party due to the player not scheduling a party yet. 0 - 23" )]
    public static int kHourToScheduleNpcCostumeParty = 11;

    private NpcCostumeParty()
    { }

    private NpcCostumeParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
        : base( lot, host, guests, clothingStyle, startTime, PartyType.NpcCostumeParty )
    { }

    public static void ScheduleParty()
    {
      // Offset from the current hour to the tunable hour. For example, at hour 9 with the default
      // 11 the offset is 2 hours.
      float hoursPassedToScheduleTimeOfDay = (float)NpcCostumeParty.kHourToScheduleNpcCostumeParty - SimClock.CurrentTime().Hour;
      // The offset is converted to ticks and added to the current tick count, giving an absolute
      // start time.
      long ticks = SimClock.CurrentTicks + SimClock.ConvertToTicks( hoursPassedToScheduleTimeOfDay, TimeUnit.Hours );
      DateAndTime era = new DateAndTime( ticks );
      // The bool result is discarded, so a failed host search is silent here.
      StartNpcCostumeParty( era );
    }

    public static bool StartNpcCostumeParty( DateAndTime startTime )
    {
      Sim host;
      List<SimDescription> guests;
      if( !ReadyNpcPartyHostAndGuests( PartyType.NpcCostumeParty, NpcParty.GetCandidateHosts( PartyType.NpcCostumeParty ), out host, out guests ) )
      {
        return false;
      }

      // Unlike the random outfit used by other NPC parties, this one fixes the dress code to
      // costumes.
      sNpcParty = new NpcCostumeParty( host.LotHome, host, guests, OutfitCategories.Costume, startTime );

      return true;
    }

    public override Party.PartyType TypeOfParty
    {
      get { return PartyType.NpcCostumeParty; }
    }

    public override TNSNames InvitationTNSName
    {
      get { return TNSNames.NpcCostumePartyInvitation; }
    }

    public override CommodityKind BeAtHostedSituationMotive( Sim sim )
    {
      return CommodityKind.BeAtCostumeParty;
    }

    public override string InvitationDialogTitleHeading
    {
      get { return "TitleHeadingCostumeParty"; }
    }

    public override string InvitationDialogFlavorText
    {
      get { return "FlavorTextCostumeParty"; }
    }
  }
}
