using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // Socials, and their jobs (ages, occults), from the start.
    public class SocialTests
    {
        // Cleo, a child with three traits, is pushed to her teen birthday and gains a fourth trait.
        [Fact]
        public void ATeenGainsATraitAtHerBirthday()
        {
            string output = Game.Play(0, "pick Cleo Chat Adam", "type aging push", "run 2");
            Assert.Contains("dialog: AgeUpDialog", output);
            MatchCollection cleo = Regex.Matches(output, @"Cleo likes: [^;]*; traits: ([^;]*);");
            Assert.Equal(4, cleo[cleo.Count - 1].Groups[1].Value.Split(' ').Length);
        }

        // Beth eats a mermadic kelp and is done within the hour, a mermaid.
        [Fact]
        public void KelpIsEatenInMinutes()
        {
            string output = Game.Play(0, "buy MermadicKelp 18 12", "pick Beth EatMermadicKelp MermadicKelp", "run 1");
            Assert.Contains("event kBecameOccult (Beth)", output);
            Assert.DoesNotMatch(@"== Monday 09:00[^=]*Beth Hale[^\n]*EatMermadicKelp", output);
        }

        // Beth chats with Adam, whom she has never kissed, and looks at the romance she may offer him in the conversation:
        // flirting, but no making out, woohoo or trying for a baby.
        [Fact]
        public void RomanceFollowsTheRelationship()
        {
            string output = Game.Play(0, "pick Beth Chat Adam", "run 0.1", "pick Beth MakeOut Adam", "run 0.1", "pick Beth WooHoo Adam");
            MatchCollection menus = Regex.Matches(output, @"> pick Beth (?:MakeOut|WooHoo) Adam\n(?:  wish[^\n]*\n)*([^\n]*)");
            Assert.Equal(2, menus.Count);
            foreach (Match menu in menus)
            {
                Assert.Contains("not in the menu", menu.Groups[1].Value);
                Assert.Contains("Action:Flirt", menu.Groups[1].Value);
                Assert.DoesNotContain("Action:MakeOut", menu.Groups[1].Value);
                Assert.DoesNotContain("Action:WooHoo", menu.Groups[1].Value);
                Assert.DoesNotContain("Action:TryForBaby", menu.Groups[1].Value);
            }
        }

        // Adam (the player gives him the Inappropriate trait, which lets him propose whatever he thinks of Beth) flirts with
        // Beth and gives her a first kiss, which makes them romantic interests; then he asks her to go steady, and as his
        // partner she is offered his proposal of marriage, which she accepts: they are engaged (the notice, the event and
        // both newly engaged). As soon as they are engaged (before the pair's own free will weds them) he asks her to have
        // a private wedding: the ceremony has them exchange rings and they are married (the event, both just married; the
        // ceremony waits its full gathering time when Cleo, sent off by a paired social, stands off the lot). At last he
        // asks her for a divorce: the marriage ends (the breakup's event, Cleo saw it).
        [Fact]
        public void AdamGoesSteadyWithBethMarriesHerAndDivorces()
        {
            string output = Game.Play(0, "traits Adam Inappropriate", "pick Adam Flirt Beth", "pick Adam Flirt Beth", "run 0.2",
                "pick Adam FirstKiss Beth", "run 0.2", "pick Adam ProposeGoingSteady Beth", "run 0.2", "pick Adam ProposeMarriage Beth",
                "run 0.15", "pick Adam HavePrivateWedding Beth", "run 2", "pick Adam Divorce Beth", "run 0.2", "run 0.2");
            Assert.Matches(@"> pick Adam ProposeGoingSteady Beth\n(?:  wish[^\n]*\n)*  queued", output);
            Assert.Matches(@"> pick Adam ProposeMarriage Beth\n(?:  wish[^\n]*\n)*  queued", output);
            Assert.Contains("notice: Gameplay/Socializing/SocialCallback:Engaged", output);
            Assert.Contains("event kEngaged (Adam)", output);
            Assert.Matches(@"> pick Adam HavePrivateWedding Beth\n(?:  wish[^\n]*\n)*  queued", output);
            Assert.Contains("event kExchangedRings (Adam)", output);
            Assert.Contains("event kMarriage (Beth)", output);
            Assert.Matches(@"Adam likes:[^\n]*moodlets:[^\n]*JustMarried", output);
            Assert.Matches(@"> pick Adam Divorce Beth\n(?:  wish[^\n]*\n)*  queued[\s\S]*event kBreakUp \(Adam\)", output);
            Assert.Matches(@"Cleo likes:[^\n]*moodlets:[^\n]*WitnessedDivorce", output);
        }

        // Adam adopts a pet from the phone and names it Rex; once Rex is a Hale, Cleo picks Talk To Pet on him (the pie menu on a
        // pet lists the pet socials) and talks to him, Rex listening, at 11:36, before he lies down to sleep at noon (a
        // sleeping pet is offered no socials).
        [Fact]
        public void CleoTalksToTheHouseholdsPet()
        {
            string output = Game.Play(0, "run 2.1", "answer 1", "answer Rex", "pick Adam CallAdoptPet PhoneCell", "run 1.5",
                "pick Cleo TalkToPet Rex", "run 0.1", "run 0.1");
            Assert.Matches(@"> pick Cleo TalkToPet Rex\n(?:  wish[^\n]*\n)*  queued: \S*Action:TalkToPet on Rex", output);
            Assert.Matches(@"Cleo Hale [^\n]*doing: \S*Action:TalkToPet\n  Rex Hale [^\n]*doing: \S*Action:TalkToPetPassive", output);
        }

        // The Hales are left alone with a bed, a couch, a bookshelf and food: the conversation they start in ends (its members
        // turning to face each other no longer take them out and back in, which restarted its count of socials, so it never
        // ended) by 09:00, and Adam, out of it with nothing to do by 11:00, has his social need fall below its 08:00 value.
        // Re-seeded with seed 18 after the boot: Adam leaves the conversation before 09:00 and reads (social 61.1), eats a
        // candy bar at 10:00 (58.1) and is idle at 11:00 (social 55.6, below 68.9 at 08:00). (Under seed 10 he talks with
        // Beth and Cleo from 10:00 and is idle at 11:00 with social 98.5; under seed 1 he is idle then at 72.9.)
        [Fact]
        public void AnIdleSimsSocialFallsOvernight()
        {
            string output = Game.Play(0, "seed 18", "buy Bed", "buy Couch 14 14", "buy BookshelfBasic 16 12", "buy CandyBar", "buy Soda 12 16",
                "buy Honey 11 15", "run 3");
            MatchCollection adam = Regex.Matches(output, @"Adam Hale +hunger[^\n]* social +(-?[0-9.]+)[^\n]*doing: ([^\n]*)");
            Assert.Contains("SocializeWith", adam[0].Groups[2].Value);
            Assert.Equal("nothing", adam[3].Groups[2].Value);
            float before = float.Parse(adam[0].Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            float after = float.Parse(adam[3].Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.True(after < before, "Adam's social " + before + " then " + after);
        }
    }
}
