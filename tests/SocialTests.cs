using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Socializing;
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

        // Chat picked by the player runs to its end: the two sims talk and Adam's liking of Beth moves.
        [Fact]
        public void PickedChatChangesLiking()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            Sim adam = null;
            Sim beth = null;
            foreach (Sim sim in Queries.GetObjects<Sim>())
            {
                adam = sim.SimDescription.FirstName == "Adam" ? sim : adam;
                beth = sim.SimDescription.FirstName == "Beth" ? sim : beth;
            }
            Relationship before = Relationship.Get(adam, beth, false);
            float liking = before != null ? before.LTR.Liking : 0f;
            Host.Start.Play(new string[] { "pick Adam Chat Beth", "run 1" });
            Relationship after = Relationship.Get(adam, beth, false);
            Assert.True(after != null && after.LTR.Liking != liking, "liking " + liking + " -> " + (after != null ? after.LTR.Liking.ToString() : "none") + "\n" + output);
        }

        [Fact]
        public void AutonomyPicksATunedInteraction()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            Host.Start.Play(new string[] { "buy HackySackObject" });
            // Someone whose fun is low enough takes it up within a few hours.
            for (int hour = 0; hour < 8 && !output.ToString().Contains("doing: Gameplay/Abstracts/ScriptObject/PlayHacky"); hour++)
            {
                Host.Start.Play(new string[] { "run 1" });
            }
            // The ball goes, so the tests after this one share a world without it.
            foreach (HackySack ball in Queries.GetObjects<HackySack>())
            {
                ball.Destroy();
            }
            Assert.Contains("doing: Gameplay/Abstracts/ScriptObject/PlayHacky", output.ToString());
        }
    }
}
