/*
 * An "at home" meta-object for autonomy that answers every query with a fixed or empty value. It
 * never reports a Sim as here or coming, wants no one to come, satisfies no commodity, keeps no
 * venue counts and has no topic or hot-spot status. Its only non-empty answers are the "AtHome"
 * string, the GoHomeToFillQuota venue type and the ad list.
 */
using System.Collections;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Autonomy;

public class HomeMetaObject : GameObject, IMetaObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
{
	/// <summary>
	/// The ad list is marked not persistable, so it is rebuilt as a new empty list rather than
	/// restored from a save.
	/// </summary>
	[Persistable(false)]
	private ArrayList mMetaAds = new ArrayList();

	public bool IsActorHereOrComingHere(Sim sim)
	{
		return false;
	}

	protected override bool UsableByCommonInteractions => false;

	public string MetaObjectString()
	{
		return "AtHome";
	}

	public virtual ActiveTopic GetActiveTopic()
	{
		return null;
	}

	public float HowMuchItWantsSimToCome(Sim sim, float hours24)
	{
		return 0f;
	}

	public void SetRandomChanceThatChangesOnceADay()
	{
	}

	public ArrayList MetaAds => mMetaAds;

	public bool SatisfiesCommodity(CommodityKind c)
	{
		return false;
	}

	public void UpdateVenueCount()
	{
	}

	public int NumRecentVenueCounts => 0;

	public Autonomy.VenueCount GetVenueCount(int i)
	{
		return null;
	}

	/// <summary>
	/// Virtual, so a subclass can report a different venue type; this class always reports going
	/// home to fill a quota.
	/// </summary>
	public virtual MetaAutonomyVenueType GetMetaAutonomyVenueType()
	{
		return MetaAutonomyVenueType.GoHomeToFillQuota;
	}

	public HotSpotStatus GetHotSpotStatus()
	{
		return HotSpotStatus.None;
	}
}
