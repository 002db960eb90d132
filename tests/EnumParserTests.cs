/*
 * Tests the enum parser on a small flags enum: a name padded with spaces, a comma list that joins
 * into one value, and strings that fail to parse.
 */
using System;
using Sims3.Gameplay.Utilities;
using Xunit;

namespace Sims3.Gameplay.Tests
{
    [Collection("One game: Sims3.Gameplay.Tests.EnumParserTests")]
    public class EnumParserTests
    {
        [Flags]
        enum Small : byte { None = 0, A = 1, B = 2, C = 4 }

        [Fact]
        public void ParsesNamesAndBitfieldsIgnoringCase()
        {
            var parser = new EnumParser(typeof(Small), true);
            Assert.True(parser.TryParse(" b ", out object one));
            Assert.Equal(Small.B, one);
            // A and C are 1 and 4, so the list parses to 5; case and spaces are ignored.
            Assert.True(parser.TryParse("a, C", out object both));
            Assert.Equal(Small.A | Small.C, both);
            Assert.False(parser.TryParse("a,d", out object bad));
            Assert.Null(bad);
            Assert.False(parser.TryParse("", out _));
        }
    }
}
