/*
 * Checks which counter TextNumberCounterFactory.ParseAndCreateCounter picks for a text (numeric,
 * alphabetic or uncountable) and how each one steps.
 */
using EVNETO.Common.Number;
using Xunit;

namespace EVNETO.Tests
{
    /// <summary>The text counters that wire and terminal numbering rest on.</summary>
    public class NumberCounterTests
    {
        [Fact]
        public void NumericCounterKeepsPaddingAndSuffix()
        {
            // The digits 007 are counted while "W", "-" and the three-digit width are kept; the
            // first NextAndGetValue returns the text itself.
            var counter = TextNumberCounterFactory.ParseAndCreateCounter("W007-");
            Assert.Equal("W007-", counter.NextAndGetValue());
            Assert.Equal("W008-", counter.NextAndGetValue());
            // From 8, a step of 995 reaches 1003, which is wider than the padding, so all four
            // digits are shown.
            Assert.True(counter.Countup(995));
            Assert.Equal("W1003-", counter.GetCurrentValue());
            // A step of zero returns false.
            Assert.False(counter.Countup(0));
        }

        [Fact]
        public void TextEndingInALetterCountsAlphabetically()
        {
            // A trailing letter selects the alphabetic counter; "K1" stays fixed while the letter
            // steps from a to b.
            var counter = TextNumberCounterFactory.ParseAndCreateCounter("K1a");
            Assert.IsType<AlphabetTextCounter>(counter);
            Assert.Equal("K1a", counter.NextAndGetValue());
            Assert.Equal("K1b", counter.NextAndGetValue());
        }

        [Fact]
        public void TextWithNoNumberDoesNotCount()
        {
            // No digit or letter to count, so the text is returned unchanged.
            var counter = TextNumberCounterFactory.ParseAndCreateCounter("+-");
            Assert.IsType<UncountableTextCounter>(counter);
            Assert.Equal("+-", counter.NextAndGetValue());
        }
    }
}
