/*
 * Checks the three value validators against fixed constraints. Each test builds a strategy and a
 * constraints object, then asserts both IsValid's result and the message it puts out. Bounds are
 * inclusive, and each failing input is chosen to break exactly one rule.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Validators;
using Xunit;

namespace ObservationApi.Tests.Core
{
    public class ValidatorStrategyTests
    {
        [Fact]
        public void IntegerInputMustParseAndStayWithinBounds()
        {
            // Max 5 is inclusive, so "5" passes. "6" fails the upper bound and "0" fails the lower
            // bound. "1.5" is not a whole number, so it gets the generic message rather than a
            // bounds one.
            var strategy = new IntegerValidatorStrategy();
            var constraints = new IntegerConstraints { MinValue = 1, MaxValue = 5 };

            Assert.True(strategy.IsValid("5", constraints, out _));
            Assert.False(strategy.IsValid("6", constraints, out var message));
            Assert.Equal("Cannot be larger than 5", message);
            Assert.False(strategy.IsValid("0", constraints, out message));
            Assert.Equal("Cannot be smaller than 1", message);
            Assert.False(strategy.IsValid("1.5", constraints, out message));
            Assert.Equal("Invalid value", message);
        }

        [Fact]
        public void DecimalInputIsLimitedToItsScaleAndBounds()
        {
            var strategy = new DecimalValidatorStrategy();
            var constraints = new DecimalConstraints { MinValue = 0, MaxValue = 100, Scale = 1 };

            // With Scale 1, "12.5" has one decimal place and passes. "12.25" has two and fails on
            // scale. "100.5" has a valid scale and fails only on MaxValue 100.
            Assert.True(strategy.IsValid("12.5", constraints, out _));
            Assert.False(strategy.IsValid("12.25", constraints, out var message));
            Assert.Equal("Max. 1 decimal places", message);
            Assert.False(strategy.IsValid("100.5", constraints, out message));
            Assert.Equal("Cannot be larger than 100", message);
        }

        [Fact]
        public void StringInputMustMatchTheRegexAndFitTheMaxLength()
        {
            var strategy = new StringValidatorStrategy();
            var constraints = new StringConstraints { MaxLength = 4, RegEx = "^[a-z]+$" };

            // The asserted message starts with MaxLength minus the input length: 4 - 4 = 0 for
            // "tall", 4 - 6 = -2 for "taller", and 4 - 2 = 2 for "T1". For "T1", the uppercase
            // letter and digit add a second line naming the unmatched pattern.
            Assert.True(strategy.IsValid("tall", constraints, out var message));
            Assert.Equal("0", message);
            Assert.False(strategy.IsValid("taller", constraints, out message));
            Assert.Equal("-2", message);
            Assert.False(strategy.IsValid("T1", constraints, out message));
            Assert.Equal("2\nRegEx does not match ^[a-z]+$", message);
        }
    }
}
