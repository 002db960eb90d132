/*
 * Lists metric kinds as implicit ints from zero, so Undefined is 0, the default, and
 * CompetitionsPromoted is 21.
 */
namespace Sims3.Gameplay.Careers
{
    public enum MetricNames
    {
        /// <summary>
        /// Inserting a member mid-list shifts every later value and changes what any stored number
        /// maps to.
        /// </summary>
        Undefined,
        Mood,
        RelCoworkers,
        RelBoss,
        SkillX,
        MedicalJournals,
        CampaignMoney,
        RelPartner,
        ConcertsPerformed,
        HoldMeetings,
        Homework,
        WinLossRecord,
        StoriesAndReviews,
        PoliceReports,
        GiveLectures,
        CelebrityLevel,
        ReadingsPerformed,
        GameHoursPlayed,
        SocialNetworkingSkill,
        ArtWorkScanned,
        SuperTuneUps,
        CompetitionsPromoted
    }
}
