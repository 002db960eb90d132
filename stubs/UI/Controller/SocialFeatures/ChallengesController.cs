// Stand-in for the engine UI's challenges panel: the names of its fixed challenge categories, in panel order.
namespace Sims3.UI.Controller.SocialFeatures
{
    public static class ChallengesController
    {
        public static readonly string[] kFixedChallengeCategoryNames = new string[]
        {
            "AllChallenges",
            "Featured",
            "Active",
            "Available",
            "Expired",
            "MyChallenges",
            "CuratedCompleted"
        };
    }
}
