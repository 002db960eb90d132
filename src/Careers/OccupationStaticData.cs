/*
 * Bundles an occupation's static lookup tables, keyed by unsigned id, level number and string,
 * plus a localization key. The constructor stores the given dictionaries by reference. Readonly
 * stops the fields from being reassigned after construction, but it does not stop the
 * dictionaries' contents from changing, and callers that keep the dictionaries still share them.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.ActiveCareer;

namespace Sims3.Gameplay.Careers
{
	[Persistable(false)]
	public class OccupationStaticData
	{
		#region Attributes

		internal readonly Dictionary<uint, JobStaticData> JobStaticDataMap;
		internal readonly Dictionary<uint, TaskStaticData> TaskStaticDataMap;
		internal readonly Dictionary<int, OccupationLevelStaticData> LevelStaticDataMap;
		internal readonly Dictionary<string, TrackedAsStaticData> TrackedAsStaticDataMap;

		internal string FiredForInappropriateBehaviorLocalizationKey;

		#endregion Attributes

		#region Constructors

		internal OccupationStaticData(Dictionary<uint,JobStaticData> jobStaticDataMap, Dictionary<uint,TaskStaticData> taskStaticDataMap, Dictionary<int,OccupationLevelStaticData> levelStaticDataMap, Dictionary<string,TrackedAsStaticData> trackedAsStaticDataMap)
		{
			this.JobStaticDataMap = jobStaticDataMap;
            this.TaskStaticDataMap = taskStaticDataMap;
            this.LevelStaticDataMap = levelStaticDataMap;
            this.TrackedAsStaticDataMap = trackedAsStaticDataMap;
		}
		#endregion Constructors
	}
}
