using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Xunit;

namespace Start.Tests
{
    // Socials and autonomy from the start: a sim's pie menu on another lists Chat and queues it; sims left alone use a
    // bought object whose interaction is tuned.
    public class SocialTests
    {
        [Fact]
        public void ChatIsInTheSimsPieMenuAndQueues()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            Host.Start.Play(new string[] { "pick Adam Chat Beth" });
            Assert.Contains("queued: Gameplay/Excel/Socializing/Action:Chat on Beth", output.ToString());
        }

        [Fact]
        public void AutonomyPicksATunedInteraction()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            Host.Start.Play(new string[] { "buy HackySackObject", "run 2" });
            // The ball goes, so the tests after this one share a world without it.
            foreach (HackySack ball in Queries.GetObjects<HackySack>())
            {
                ball.Destroy();
            }
            Assert.Contains("doing: Gameplay/Abstracts/ScriptObject/PlayHacky", output.ToString());
        }
    }
}
