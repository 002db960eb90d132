/*
 * Runs an NPC-hosted juice kegger party. StartNpcJuiceKeggerParty picks a host and guests and
 * stores the new party in the shared sNpcParty slot. OnHappening spawns a juice keg near the host,
 * and OnOver applies social influence to the guests and removes the keg. The mKeg field links
 * those two steps. It stays null when no spot could be found, so the cleanup is skipped.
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
  public class NpcJuiceKeggerParty : NpcParty
  {
    /// <summary>
    /// Keg spawned when the party begins. It is null before OnHappening, after a failed placement
    /// and after OnOver.
    /// </summary>
    IGameObject mKeg;

    private NpcJuiceKeggerParty()
    { }

    public NpcJuiceKeggerParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
      : base( lot, host, guests, clothingStyle, startTime, PartyType.NPCJuiceKeggerParty )
    { }

    public static bool StartNpcJuiceKeggerParty( DateAndTime startTime, bool forceInviteHosts )
    {
      // Set before the host search so ReadyNpcPartyHostAndGuests sees it. Nothing here resets it.
      NpcParty.sForceInviteHosts = forceInviteHosts;
      Sim host;
      List<SimDescription> guests;
      if( !ReadyNpcPartyHostAndGuests( PartyType.NPCJuiceKeggerParty, NpcParty.GetCandidateHosts( PartyType.NPCJuiceKeggerParty ), out host, out guests ) )
      {
        // No party is created, and sNpcParty is left unchanged.
        return false;
      }

      // The party takes place at the host's home lot.
      sNpcParty = new NpcJuiceKeggerParty( host.LotHome, host, guests, ChooseRandomOutfit(), startTime );

      return true;
    }

    public override Party.PartyType TypeOfParty
    {
      get { return PartyType.NPCJuiceKeggerParty; }
    }

    public override TNSNames InvitationTNSName
    {
      get { return TNSNames.NpcPartyInvitationJuiceKegger; }
    }

    public override CommodityKind BeAtHostedSituationMotive( Sim sim )
    {
      return CommodityKind.BeAtJuiceKeggerParty;
    }

    public override string InvitationDialogTitleHeading
    {
      get { return "TitleHeadingJuiceKeggerParty"; }
    }

    public override string InvitationDialogFlavorText
    {
      get { return "FlavorTextJuiceKeggerParty"; }
    }

    public override void OnHappening()
    {
      base.OnHappening();

      // The search begins at the host's position and facing, which FindGoodLocationNearby replaces
      // through ref with the spot it picks.
      Vector3 position = Host.Position;
      Vector3 forwardVector = Host.ForwardVector;
      mKeg = GlobalFunctions.CreateObjectOutOfWorld( "juiceKeg", ProductVersion.EP9 );
      if( mKeg != null )
      {
        // Unlike the bonfire, the keg may go indoors or outdoors, but it must stay on the same
        // lot.
        GlobalFunctions.FindGoodLocationStrategies strategies = GlobalFunctions.FindGoodLocationStrategies.Indoors | GlobalFunctions.FindGoodLocationStrategies.SameLot | GlobalFunctions.FindGoodLocationStrategies.Outdoors;
        // 2x2 placement is disallowed.
        const bool allow2x2Placement = false;
        if( GlobalFunctions.FindGoodLocationNearby( mKeg, ref position, ref forwardVector, strategies, allow2x2Placement ) )
        {
          mKeg.SetPosition( position );
          mKeg.SetForward( forwardVector );
          mKeg.AddToWorld();
          // Opacity is set to zero after entering the world, so FadeIn starts from invisible.
          mKeg.SetOpacity( 0f, 0f );
          mKeg.FadeIn();
        }
        else
        {
          // An unplaced keg is destroyed and the field cleared, so OnOver skips it.
          mKeg.Destroy();
          mKeg = null;
        }
      }
    }

    public override void OnOver()
    {
      base.OnOver();

      foreach( Sim guest in Guests )
      {
        // Null guest entries are skipped.
        if( guest != null )
        {
          JuiceKeggerParty.AddSocialInfluence( guest, false );
        }
      }

      if( mKeg != null )
      {
        // Fade-out starts before Destroy. Clearing the field makes a repeated OnOver a no-op.
        mKeg.FadeOut();
        mKeg.Destroy();
        mKeg = null;
      }
    }
  }
}
