/*
 * These xUnit tests check NumberConversion against the shared ConversionContext. They cover
 * conversion to points, seconds and degrees, the int overload's rounding and default, how
 * UnitOfMeasurement changes bare numbers, and FormatException for unreadable text. The one test
 * that changes UnitOfMeasurement puts it back to 1 in finally, because the context is a single
 * instance that every test reads.
 */
using System;
using System.Globalization;
using System.Threading;
using Rentador.Tools.Conversion;
using Xunit;

namespace Rentador.Tests
{
    public class ConversionTests
    {
        public ConversionTests()
        {
            // xUnit runs this constructor for each test, so every test starts in hu-HU, the
            // culture the example program sets.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
        }

        [Fact]
        public void ConvertsUnitsToTheBaseUnit()
        {
            // A bare number with MM is read as millimetres: 10 mm is about 28.346 pt, compared to
            // 3 decimal places.
            Assert.Equal(28.34646f, NumberConversion.ConvertFromString("10", NumberDimension.MM, 0f), 3);
            Assert.Equal(70.86614f, NumberConversion.ConvertFromString("2,5 cm", NumberDimension.MM, 0f), 3);
            Assert.Equal(70.86614f, NumberConversion.ConvertFromString("2.5cm", NumberDimension.PT, 0f), 3);
            // A bare PT number takes the first entry of the length table and comes back unchanged,
            // so that entry has Factor 1.
            Assert.Equal(12f, NumberConversion.ConvertFromString("12", NumberDimension.PT, 0f));
            Assert.Equal(72f, NumberConversion.ConvertFromString("1inch", NumberDimension.Length, 0f), 3);
            // FontSize has a table of its own that still accepts mm; "2p" giving 24 means one p is
            // 12 base units.
            Assert.Equal(8.503937f, NumberConversion.ConvertFromString("3mm", NumberDimension.FontSize, 0f), 3);
            Assert.Equal(24f, NumberConversion.ConvertFromString("2p", NumberDimension.FontSize, 0f), 3);
            Assert.Equal(90f, NumberConversion.ConvertFromString("90°", NumberDimension.DEGREE, 0f));
            Assert.Equal(180f, NumberConversion.ConvertFromString("3.14159265 rad", NumberDimension.Angle, 0f), 3);
            Assert.Equal(1.5f, NumberConversion.ConvertFromString("1500ms", NumberDimension.Time, 0f), 3);
            // Scale with a bare number follows the default unit, which is mm while
            // UnitOfMeasurement is 1. The sign is kept, so "-1" gives -2.834646.
            Assert.Equal(-2.834646f, NumberConversion.ConvertFromString("-1", NumberDimension.Scale, 0f), 3);
        }

        [Fact]
        public void IntFormRoundsAndEmptyTextGivesTheDefault()
        {
            Assert.Equal(28, NumberConversion.ConvertFromString("10", NumberDimension.MM, 0));
            Assert.Equal(-1, NumberConversion.ConvertFromString(null, NumberDimension.Scale, -1));
            Assert.Equal(3.5f, NumberConversion.ConvertFromString("", NumberDimension.MM, 3.5f));
        }

        [Fact]
        public void BareLengthFollowsUnitOfMeasurement()
        {
            var context = ConversionContext.Instance;
            try
            {
                // UnitOfMeasurement 2 makes a bare Scale number read as cm (1 cm is 28.346 pt). MM
                // still asks for "mm" by symbol, so it is unaffected.
                context.UnitOfMeasurement = 2;
                Assert.Equal(28.34646f, NumberConversion.ConvertFromString("1", NumberDimension.Scale, 0f), 3);
                Assert.Equal(2.834646f, NumberConversion.ConvertFromString("1", NumberDimension.MM, 0f), 3);
                context.UnitOfMeasurement = 9;
                // An unknown UnitOfMeasurement makes the default-unit lookup throw exactly
                // System.Exception, which is the only type Assert.Throws accepts.
                Assert.Throws<Exception>(() => NumberConversion.ConvertFromString("1", NumberDimension.Length, 0f));
            }
            finally
            {
                context.UnitOfMeasurement = 1;
            }
        }

        [Fact]
        public void UnreadableTextThrowsFormatException()
        {
            // Both failure messages quote the whole input text, including the unknown unit.
            Assert.Contains("abc", Assert.Throws<FormatException>(() => NumberConversion.ConvertFromString("abc", NumberDimension.MM, 0f)).Message);
            Assert.Contains("10 km", Assert.Throws<FormatException>(() => NumberConversion.ConvertFromString("10 km", NumberDimension.MM, 0)).Message);
            Assert.Throws<FormatException>(() => NumberConversion.ConvertFromString("5°", NumberDimension.MM, 0f));
        }
    }
}
