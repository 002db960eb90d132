/*
 * Sets up an NPC-hosted feast party. ScheduleParty turns the tunable start hour into a start time.
 * StartNpcFeastParty picks a host and guests, then stores the party in the shared sNpcParty.
 */
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Situations
{
	public class NpcFeastParty : NpcParty
	{
		private NpcFeastParty()
		{
		}

		private NpcFeastParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime)
			: base(lot, host, guests, clothingStyle, startTime, PartyType.NpcFeastParty)
		{
		}

		[Tunable, TunableComment("The time at which we decide to schedule the Npc Feast Party due to the player not scheduling a party yet. 0 - 23")]
		public static int kHourToScheduleNpcFeastParty = 11;

		/// <summary>
		/// Only the hour is subtracted, so minutes carry over: at 8:30 the offset is 11 - 8 = 3
		/// hours, and the party starts at 11:30. After hour 11 the offset is negative, so the start
		/// time falls before now.
		/// </summary>
		public static void ScheduleParty()
		{
			float hoursUntilStart = kHourToScheduleNpcFeastParty - SimClock.CurrentTime().Hour;

			long startTicks = SimClock.CurrentTicks + SimClock.ConvertToTicks(hoursUntilStart, TimeUnit.Hours);
			DateAndTime startTime = new DateAndTime(startTicks);

			StartNpcFeastParty(startTime);
		}

		/// <summary>
		/// Returns false and leaves sNpcParty unchanged when no host and guests can be readied.
		/// Otherwise the party is held at the host's home lot, in a randomly chosen outfit style.
		/// </summary>
		public static bool StartNpcFeastParty(DateAndTime startTime)
		{
			Sim host;
			List<SimDescription> guests;
			if (!ReadyNpcPartyHostAndGuests(PartyType.NpcFeastParty, GetCandidateHosts(PartyType.NpcFeastParty), out host, out guests))
			{
				return false;
			}

			sNpcParty = new NpcFeastParty(host.LotHome, host, guests, ChooseRandomOutfit(), startTime);
			return true;
		}

		public override PartyType TypeOfParty
		{
			get { return PartyType.NpcFeastParty; }
		}

		public override TNSNames InvitationTNSName
		{
			get { return TNSNames.NpcFeastPartyInvitation; }
		}

		public override string InvitationDialogTitleHeading
		{
			get
			{
				return "TitleHeadingFeastParty";
			}
		}

		public override string InvitationDialogFlavorText
		{
			get
			{
				return "FlavorTextFeastParty";
			}
		}
	}
}
