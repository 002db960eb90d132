/*
 * Runs an NPC-hosted house party. ScheduleParty converts the tunable hour of day into a start time
 * on the current day and calls StartNpcHouseParty. StartNpcHouseParty picks a host and guests and
 * stores the party in the shared sNpcParty slot, with a randomly chosen outfit category. Unlike
 * the other party types here, it does not override BeAtHostedSituationMotive.
 */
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
  public class NpcHouseParty : NpcParty
  {
    [Tunable, TunableComment( "The time at which we decide to schedule the Npc House Party due to the player not scheduling a party yet. 0 - 23" )]
    public static int kHourToScheduleNpcHouseParty = 11;

    private NpcHouseParty()
    { }

    private NpcHouseParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
      : base( lot, host, guests, clothingStyle, startTime, PartyType.NpcHouseParty )
    { }

    public static void ScheduleParty()
    {
      // Offset from the current hour to the tunable hour. For example, at hour 8 with the default
      // 11 this gives 3 hours, so the party starts three hours from now.
      float hoursPassedToScheduleTimeOfDay = (float)kHourToScheduleNpcHouseParty - SimClock.CurrentTime().Hour;
      long ticks = SimClock.CurrentTicks + SimClock.ConvertToTicks( hoursPassedToScheduleTimeOfDay, TimeUnit.Hours );
      DateAndTime era = new DateAndTime( ticks );
      // The bool result is discarded, so a failed host search is silent.
      StartNpcHouseParty( era );
    }

    public static bool StartNpcHouseParty( DateAndTime startTime )
    {
      Sim host;
      List<SimDescription> guests;
      // The readying step is passed PartyType.NpcHouseParty, and candidates are gathered for
      // NpcHouseParty.
      if( !ReadyNpcPartyHostAndGuests( PartyType.NpcHouseParty, NpcParty.GetCandidateHosts( PartyType.NpcHouseParty ), out host, out guests ) )
      {
        // No party is created, and sNpcParty keeps its previous value.
        return false;
      }

      // The party is held at the host's home lot, with a random dress code.
      sNpcParty = new NpcHouseParty( host.LotHome, host, guests, ChooseRandomOutfit(), startTime );

      return true;
    }

    public override Party.PartyType TypeOfParty
    {
      get { return PartyType.NpcHouseParty; }
    }

    public override TNSNames InvitationTNSName
    {
      get { return TNSNames.NpcHousePartyInvitation; }
    }

    public override string InvitationDialogTitleHeading
    {
      get { return "TitleHeadingHouseParty"; }
    }

    public override string InvitationDialogFlavorText
    {
      get { return "FlavorTextHouseParty"; }
    }
  }
}
