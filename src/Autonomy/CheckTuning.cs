/*
 * Pairs a check string with an optional float; mHasValue records whether mValue was supplied.
 */
namespace Sims3.Gameplay.Autonomy
{
	public class CheckTuning
	{
		public string mString;

		public bool mHasValue;

		public float mValue;

		public CheckTuning(string check)
		{
			this.mString = check;
			this.mHasValue = false;
		}

		public CheckTuning(string check, float value)
		{
			this.mString = check;
			this.mHasValue = true;
			this.mValue = value;
		}
	}
}
