/*
 * Plain parameter holders. LTRType carries a relationship name with the actor's and target's
 * genders. The four time classes each hold a single float, and the class chosen is what sets them
 * apart. UiLocalizationModel picks RelativeTime or RelativeTimeShort this way when it builds token
 * parameters.
 */
using Sims3.UI;

namespace Sims3.Gameplay.Utilities
{
	public class LTRType
	{
		public string LTRName;
		public bool ActorIsFemale;
		public bool TargetIsFemale;

		public LTRType()
		{
		}

		public LTRType(string ltrName, bool actorIsFemale, bool targetIsFemale)
		{
			LTRName = ltrName;
			ActorIsFemale = actorIsFemale;
			TargetIsFemale = targetIsFemale;
		}
	}
	
	public class AbsoluteTime
	{
		public float TimeValue;
		
		public AbsoluteTime()
		{
			
		}

		public AbsoluteTime(float timeValue)
		{
			this.TimeValue = timeValue;
		}
	}
	
	public class AbsoluteTimeEnd
	{
		public float TimeValue;
		
		public AbsoluteTimeEnd()
		{
			
		}

		public AbsoluteTimeEnd(float timeValue)
		{
			this.TimeValue = timeValue;
		}
	}
	
	public class RelativeTime
	{
		public float TimeValue;
		
		public RelativeTime()
		{
			
		}

		public RelativeTime(float timeValue)
		{
			this.TimeValue = timeValue;
		}
	}
	
	public class RelativeTimeShort
	{
		public float TimeValue;
		
		public RelativeTimeShort()
		{
			
		}

		public RelativeTimeShort(float timeValue)
		{
			this.TimeValue = timeValue;
		}
	}
}
