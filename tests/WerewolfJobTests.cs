using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // The werewolf story progression makes, in a fresh game of its own (Game.Play, from seed 1).
    public class WerewolfJobTests
    {
        // In the first night story progression makes a neighbour a werewolf and the full moon changes him: his wolf
        // outfit is built from the one he wears and the wolf uniform, and keeps his age, so Adam is still offered the
        // greeting for a grown-up neighbour afterwards, here the celebrities' (with the uniform's blank age, he was
        // offered nothing). Re-seeded with seed 8 after the boot, where both neighbours are celebrities when Adam
        // greets them at 02:30 and Dan has changed (under seed 7, since the social commodity changes are interpolated
        // and story progression's demographic weights differ, both are celebrities but neither has changed by 02:30).
        [Fact]
        public void TheWerewolfKeepsHisAgeInTheFullMoonsChange()
        {
            string output = Game.Play(0, "seed 8", "run 18.5", "pick Adam GreetCelebrity Dan", "pick Adam GreetCelebrity Eve");
            Assert.Matches(@"event kTransformation \((?:Dan|Eve)\)", output);
            Assert.Contains("GreetCelebrity on Dan", output);
            Assert.Contains("GreetCelebrity on Eve", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Changed by the full moon, the werewolf stays a wolf through the night: the change's clip turns him and the
        // clip back is never played, so he changes once (with the event back fired by every clip, he was human again at
        // once and the full moon changed him three or four times an hour). Re-seeded with seed 8 after the boot, where
        // Dan, made a werewolf after 01:00, changes before 02:00 and is the one change by 05:00 (under seed 11, since
        // the social commodity changes are interpolated and story progression's demographic weights differ, Eve is the
        // one change).
        [Fact]
        public void TheFullMoonsWerewolfChangesOnceAndStaysAWolf()
        {
            string output = Game.Play(0, "seed 8", "run 21");
            MatchCollection changes = Regex.Matches(output, @"event kTransformation \(.*");
            Assert.Single(changes);
            Assert.Equal("event kTransformation (Dan)", changes[0].Value.TrimEnd());
            Assert.DoesNotContain("Script error", output);
        }

        // Adam greets Dan (no celebrity in this course), changed at the full moon, and asks him for the werewolf's
        // curse; bitten, Adam becomes a werewolf when Once Bitten ends, at once in a feral change. The feral change
        // ends after four hours and the player turns him back with Transform to Human from his own menu: the change
        // back's clip takes his Werewolf moodlet (What Just Happened instead), and he stays a werewolf. Re-seeded with
        // seed 18 after the boot, where Dan is a werewolf (Eve too) and no celebrity, and Adam greets him at 03:00; the
        // family is fed in the morning and the evening (under seed 17, since the social commodity changes are
        // interpolated and story progression's demographic weights differ, Dan changes but is a celebrity, so Adam is
        // not offered the friendly greeting).
        [Fact]
        public void TheBittenWerewolfIsTurnedBackByThePlayer()
        {
            string[] feed = { "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Pemmican Beth", "pick Beth EatMorsel Pemmican",
                "buy Pemmican Cleo", "pick Cleo EatMorsel Pemmican" };
            List<string> actions = new List<string> { "seed 18" };
            actions.AddRange(feed);
            actions.Add("run 10");
            actions.AddRange(feed);
            actions.AddRange(new string[] { "run 9", "pick Adam GreetFriendly Dan", "run 0.5", "pick Adam AskForWerewolfCurse Dan",
                "run 10", "pick Adam TransformationToHuman", "run 1" });
            string output = Game.Play(0, actions.ToArray());
            Assert.Contains("event kTransformation (Adam)", output);
            Assert.Matches(@"> pick Adam TransformationToHuman\s+queued: \S*OccultWerewolf:TransformToHuman", output);
            MatchCollection adam = Regex.Matches(output, @"Adam likes: .*moodlets:([^;\n]*); occult: Werewolf");
            string moodlets = adam[adam.Count - 1].Groups[1].Value;
            Assert.Contains("WhatJustHappened", moodlets);
            Assert.DoesNotMatch(@"\bWerewolf\b", moodlets);
            Assert.DoesNotContain("Script error", output);
        }

        // A werewolf made in the daytime changes at the next full moon: bitten by Dan (changed by Monday's full moon),
        // Adam becomes a werewolf on Tuesday morning and the player turns him back at 13:30; Tuesday's night, a new
        // moon, leaves him be, and at Wednesday's moonrise, full again, he changes. The family is fed every six hours;
        // at 18:30 the player turns Adam back once more should hunger have changed him. Re-seeded with seed 18 after
        // the boot, where Dan is a werewolf (Eve too) and Adam greets him at 03:00 (under seed 17, since the social
        // commodity changes are interpolated and story progression's demographic weights differ, Dan changes but is a
        // celebrity, so Adam is not offered the friendly greeting).
        [Fact]
        public void AWerewolfMadeInTheDaytimeChangesAtTheNextFullMoon()
        {
            string[] feed = { "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Pemmican Beth", "pick Beth EatMorsel Pemmican",
                "buy Pemmican Cleo", "pick Cleo EatMorsel Pemmican" };
            List<string> actions = new List<string> { "seed 18" };
            actions.AddRange(feed);
            actions.Add("run 10");
            actions.AddRange(feed);
            actions.AddRange(new string[] { "run 9", "pick Adam GreetFriendly Dan", "run 0.5", "pick Adam AskForWerewolfCurse Dan",
                "run 10", "pick Adam TransformationToHuman" });
            foreach (int hours in new int[] { 6, 6, 6, 6, 5 })
            {
                actions.AddRange(feed);
                actions.Add("run " + hours);
            }
            actions.Add("pick Adam TransformationToHuman");
            actions.AddRange(feed);
            actions.Add("run 3");
            string output = Game.Play(0, actions.ToArray());
            Assert.Matches(@"event kBecameOccult \(Adam\)[\s\S]*== Tuesday 09", output);
            Assert.Single(Regex.Matches(output, @"event kFullMoonTransformation \(Adam\)"));
            Assert.Matches(@"== Wednesday 20:[\s\S]*event kMoonRise[\s\S]*event kFullMoonTransformation \(Adam\)", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
