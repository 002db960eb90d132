using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // Socials, and the jobs of the socials issue (ages, occults), from the start.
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
            string output = Game.Play(0, "buy MermadicKelp 18 12", "pick Beth Eat MermadicKelp", "run 1");
            Assert.Contains("event kBecameOccult (Beth)", output);
            Assert.DoesNotMatch(@"== Monday 09:00[^=]*Beth Hale[^\n]*EatMermadicKelp", output);
        }

        // With a bed, a couch, a bookshelf and food on the lot, the sims are left alone: a sim idling between two hours
        // is in no endless conversation, and its social falls.
        [Fact]
        public void AnIdleSimsSocialFalls()
        {
            string output = Game.Play(0, "buy Bed", "buy Couch 14 14", "buy BookshelfBasic 16 12", "buy CandyBar", "buy Soda 12 16", "buy Honey 11 15", "run 12");
            bool falls = false;
            foreach (string sim in new string[] { "Adam", "Beth", "Cleo" })
            {
                MatchCollection hours = Regex.Matches(output, sim + @" Hale +hunger[^\n]*social +(-?[0-9.]+)[^\n]*doing: ([^\n]*)");
                for (int i = 1; i < hours.Count; i++)
                {
                    if (hours[i - 1].Groups[2].Value == "nothing" && hours[i].Groups[2].Value == "nothing" && float.Parse(hours[i].Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) < float.Parse(hours[i - 1].Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) - 5f)
                    {
                        falls = true;
                    }
                }
            }
            Assert.True(falls);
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
    }
}
