/*
 * A dug hole that, once made visible, destroys itself after a timeout counted in game minutes.
 * SetHoleVisiable shows the full geometry, records the timeout and schedules a persisted alarm
 * that calls Destroy. Export writes the visibility flag and, while an alarm exists, the minutes
 * left on it. Import reads them back, and FixupAlarms reschedules the alarm from the saved time.
 * RouteToSlot sends a sim to one of two slots on the hole, picked by whether it is a little dog.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.PetObjects
{
	public class DogDigHole : GameObject
	{
		/// <summary>
		/// Property-stream key for the visibility flag; ExportContent and ImportContent use the
		/// same value as a literal.
		/// </summary>
		private const uint kVisible = 210166575u;

		/// <summary>
		/// Property-stream key for the minutes left before the hole is destroyed.
		/// </summary>
		private const uint kTimeTillFade = 210166583u;

		private bool mIsVisiable;

		/// <summary>
		/// Drops the first six characters of the namespace and turns dots into slashes, e.g.
		/// "Sims3.Gameplay.PetObjects" gives "Gameplay/PetObjects/DogDigHole".
		/// </summary>
		private static readonly string sLocalizationKey = typeof(DogDigHole).Namespace.Substring(6).Replace('.', '/') + "/" + "DogDigHole";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Minutes until the hole is destroyed; set by SetHoleVisiable, or on import to the saved
		/// time left, defaulting to 5.
		/// </summary>
		private float mHoleTimeout = 5f;

		private AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

		public override void OnCreation()
		{
			base.OnCreation();
		}

		public override void OnStartup()
		{
			FixupAlarms();
		}

		private void FixupAlarms()
		{
			// Adds an alarm only for a visible hole with no alarm yet, so calling this from both
			// ImportContent and OnStartup schedules it once.
			if (mIsVisiable && mAlarmHandle == AlarmHandle.kInvalidHandle)
			{
				mAlarmHandle = AlarmManager.Global.AddAlarm(mHoleTimeout, TimeUnit.Minutes, Destroy, "DogDigHoleDisappear", AlarmType.AlwaysPersisted, this);
			}
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteBool(210166575u, mIsVisiable);
			// The time left is saved only while an alarm exists; with none, import falls back to 5
			// minutes.
			if (mAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				float timeLeft = AlarmManager.Global.GetTimeLeft(mAlarmHandle, TimeUnit.Minutes);
				writer.WriteFloat(210166583u, timeLeft);
			}
			return result;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			reader.ReadBool(210166575u, out mIsVisiable, false);
			// A hole saved with 2.5 minutes left is given a new 2.5-minute alarm by FixupAlarms
			// below.
			reader.ReadFloat(210166583u, out mHoleTimeout, 5f);
			FixupAlarms();
			return result;
		}

		public bool RouteToSlot(Sim actorA)
		{
			if (actorA == null)
			{
				return false;
			}
			Route route = actorA.CreateRoute();
			// The sim walks from where it stands, and the hole is locked and ignored as an
			// obstacle so the route can end on it.
			route.SetOption(Route.RouteOption.PlaceRoutingSimAtStartSlot, false);
			route.SetLockKeys(new ulong[] { ObjectId.mValue });
			route.AddObjectToIgnoreForRoute(ObjectId);
			// Little dogs use a different slot on the hole than other sims.
			if (actorA.SimDescription.IsLittleDog)
			{
				route.PlanToSlot(this, (Slot)824351309u);
			}
			else
			{
				route.PlanToSlot(this, (Slot)824351308u);
			}
			return actorA.DoRoute(route);
		}

		public void SetHoleVisiable(float fadetime)
		{
			SetGeometryState("full");
			mIsVisiable = true;
			mHoleTimeout = fadetime;
			mAlarmHandle = AlarmManager.Global.AddAlarm(fadetime, TimeUnit.Minutes, Destroy, "DogDigHoleDisappear", AlarmType.AlwaysPersisted, this);
		}

		public bool IsHoleVisiable()
		{
			return mIsVisiable;
		}
	}
}
