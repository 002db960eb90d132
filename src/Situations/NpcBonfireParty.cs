/*
 * Runs an NPC-hosted bonfire party. StartNpcBonfireParty picks a host and guests and stores the
 * new party in the shared sNpcParty slot. OnHappening spawns a bonfire object outdoors near the
 * host, and OnOver applies social influence to the guests and removes that object. The mBonfire
 * field carries the object from OnHappening to OnOver. It stays null when no spot was found, so
 * the cleanup is skipped.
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
  public class NpcBonfireParty : NpcParty
  {
    /// <summary>
    /// Bonfire spawned when the party begins. It is null before OnHappening, after a failed
    /// placement and after OnOver.
    /// </summary>
    IGameObject mBonfire;

    private NpcBonfireParty()
    { }

    public NpcBonfireParty( Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime )
      : base( lot, host, guests, clothingStyle, startTime, PartyType.NPCBonfire )
    { }

    public static bool StartNpcBonfireParty( DateAndTime startTime, bool forceInviteHosts )
    {
      // The flag is written to shared static state before the host search runs, so
      // ReadyNpcPartyHostAndGuests sees it. Nothing here resets it afterwards.
      NpcParty.sForceInviteHosts = forceInviteHosts;
      Sim host;
      List<SimDescription> guests;
      // On failure no party is built and sNpcParty is left untouched.
      if( !ReadyNpcPartyHostAndGuests( PartyType.NPCBonfire, NpcParty.GetCandidateHosts( PartyType.Bonfire ), out host, out guests ) )
      {
        return false;
      }

      // The party is always held on the chosen host's home lot.
      sNpcParty = new NpcBonfireParty( host.LotHome, host, guests, ChooseRandomOutfit(), startTime );

      return true;
    }

    public override Party.PartyType TypeOfParty
    {
      get { return PartyType.NPCBonfire; }
    }

    public override TNSNames InvitationTNSName
    {
      get { return TNSNames.NpcPartyInvitationBonfire; }
    }

    public override CommodityKind BeAtHostedSituationMotive( Sim sim )
    {
      return CommodityKind.BeAtBonfire;
    }

    public override string InvitationDialogTitleHeading
    {
      get { return "TitleHeadingBonfireParty"; }
    }

    public override string InvitationDialogFlavorText
    {
      get { return "FlavorTextBonfire"; }
    }

    public override void OnHappening()
    {
      base.OnHappening();

      // The search starts from the host's spot and facing. FindGoodLocationNearby writes the
      // chosen position and facing back through the ref arguments.
      Vector3 position = Host.Position;
      Vector3 forwardVector = Host.ForwardVector;
      float nearRadius = 0f;
      mBonfire = GlobalFunctions.CreateObjectOutOfWorld( "bonFire", ProductVersion.EP9 );

      if( mBonfire != null )
      {
        // Only spots on the same lot and outdoors are considered, with a near radius of zero.
        GlobalFunctions.FindGoodLocationStrategies strategies = GlobalFunctions.FindGoodLocationStrategies.SameLot | GlobalFunctions.FindGoodLocationStrategies.Outdoors;
        const FindGoodLocationBooleans booleans = FindGoodLocationBooleans.AddFacingOppositeForwardVector;

        if( GlobalFunctions.FindGoodLocationNearby( mBonfire, ref position, ref forwardVector, nearRadius, strategies, booleans ) )
        {
          mBonfire.SetPosition( position );
          mBonfire.SetForward( forwardVector );
          mBonfire.AddToWorld();
          // Opacity is zeroed after the object enters the world, so FadeIn starts from fully
          // transparent.
          mBonfire.SetOpacity( 0f, 0f );
          mBonfire.FadeIn();
        }
        else
        {
          // An object that could not be placed is destroyed and the field cleared, so OnOver has
          // nothing to remove.
          mBonfire.Destroy();
          mBonfire = null;
        }
      }
    }

    public override void OnOver()
    {
      base.OnOver();

      foreach( Sim guest in Guests )
      {
        // Null entries in Guests are skipped.
        if( guest != null )
        {
          BonfireParty.AddSocialInfluence( guest, false );
        }
      }

      if( mBonfire != null )
      {
        // The fade is started before Destroy, and the field is cleared so a second OnOver call
        // does nothing.
        mBonfire.FadeOut();
        mBonfire.Destroy();
        mBonfire = null;
      }
    }
  }
}
