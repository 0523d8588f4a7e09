/*
 * Unit tests for the Rentador.Types value types and collections; each test builds objects and
 * asserts the exact values, texts and exceptions they produce. The constructor sets a Hungarian
 * culture on the current thread, so expected strings use comma decimal separators and Hungarian
 * month names. Test parallelization is turned off for the whole assembly, so tests run one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Rentador.Types;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rentador.Tests
{
    public class TypesTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this culture is set before every test;
        /// expectations such as "12,35" and "március" depend on it.
        /// </summary>
        public TypesTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
        }

        [Fact]
        public void MoneyUpperCasesAndChecksTheCurrency()
        {
            Assert.Equal("EUR", new Money(5m, "eur").Currency);
            // A null currency falls back to HUF, which is also the currency of the one-argument
            // constructor used below.
            Assert.Equal("HUF", new Money(5m, null).Currency);
            Assert.Throws<CurrencyException>(() => new Money(5m, "USD"));
            var money = new Money(5m);
            Assert.Throws<CurrencyException>(() => money.Currency = "usd");
            Assert.Equal("Invalid currency: USD", new CurrencyException("USD").ToString());
        }

        [Fact]
        public void MoneyComparesOnlyInOneCurrency()
        {
            Assert.True(new Money(1m) < new Money(2m, "huf"));
            // Equality ignores decimal scale, so 1.0 and 1.00 compare equal.
            Assert.True(new Money(1.0m) == new Money(1.00m));
            var error = Assert.Throws<CurrencyException>(() => new Money(1m, "EUR").CompareTo(new Money(1m)));
            Assert.Equal("Cannot compare amounts in different currencies: 1 EUR and 1 HUF.", error.Message);
            // Money.Empty cannot be compared with a HUF amount either.
            Assert.Throws<CurrencyException>(() => Money.Empty.CompareTo(new Money(1m)));
            // Unlike CompareTo, Equals across currencies returns false instead of throwing;
            // DoesNotContain relies on this.
            Assert.False(new Money(1m, "EUR").Equals(new Money(1m)));
            Assert.True(new Money(1m, "EUR") != new Money(1m));
            Assert.DoesNotContain(new Money(1m), new List<Money> { new Money(1m, "EUR") });
        }

        [Fact]
        public void MoneyFormats()
        {
            // The default text rounds to two decimals with the culture's comma, and 12.345 becomes
            // 12,35.
            Assert.Equal("12,35", new Money(12.345m).ToString());
            Assert.Equal("12,35 EUR", new Money(12.345m, "EUR").ToLongString());
            // The first argument is a power-of-ten scale: 1500000 with -3 gives 1500. The flag
            // appends the currency.
            Assert.Equal("1500 HUF", new Money(1500000m).ToString(-3, true));
            Assert.Equal("1500", new Money(1500000m).ToString(-3, false));
            Assert.Equal("12,3", new Money(12.345m).ToString("{0:0.0}"));
            // Empty and default amounts print "0" with no currency, even in the long form.
            Assert.Equal("0", Money.Empty.ToString());
            Assert.Equal("0", new Money().ToLongString());
        }

        [Fact]
        public void MoneyConvertsFromText()
        {
            var converter = TypeDescriptor.GetConverter(typeof(Money));
            // The converter reads "amount currency" using the culture's comma; with no currency
            // part, HUF is used.
            var money = (Money)converter.ConvertFrom("100,5 EUR");
            Assert.Equal(100.5m, money.Amount);
            Assert.Equal("EUR", money.Currency);
            Assert.Equal("HUF", ((Money)converter.ConvertFrom("42")).Currency);
            // Assert.Throws needs the exact Exception type, not a subclass.
            Assert.Throws<Exception>(() => converter.ConvertFrom("abc"));
        }

        [Fact]
        public void DateParsesFormatsAndAddsDays()
        {
            var date = Date.Parse("20240315");
            Assert.Equal(date, Date.FromInteger(20240315));
            Assert.Equal(new Date(new DateTime(2024, 3, 15)), Date.Parse("2024.03.15"));
            Assert.Equal("2024-03-15T", date.ToString("s"));
            Assert.Equal("20240315.", date.ToString("vpms"));
            // AddDays changes this Date in place and keeps only the calendar day. 17.9 days from
            // March 15 lands on April 1, and -0.5 days from there lands on March 31.
            date.AddDays(17.9);
            Assert.Equal(new Date(new DateTime(2024, 4, 1)), date);
            date.AddDays(-0.5);
            Assert.Equal(31, date.Day);
            // A seven-digit integer is rejected as out of range. Eight digits with month 13 fail
            // as a format error instead.
            Assert.Throws<ArgumentOutOfRangeException>(() => Date.FromInteger(2024031));
            Assert.Throws<FormatException>(() => Date.FromInteger(20241340));
            Date parsed;
            Assert.False(Date.TryParse("nonsense", out parsed));
            // A failed TryParse leaves the output at Date.MinValue.
            Assert.Equal(Date.MinValue, parsed);
        }

        [Fact]
        public void DateConvertsFromText()
        {
            var converter = TypeDescriptor.GetConverter(typeof(Date));
            Assert.Equal(Date.FromInteger(20240229), converter.ConvertFrom("20240229"));
            // The error message carries the text that could not be converted.
            var error = Assert.Throws<Exception>(() => converter.ConvertFrom("2023022x"));
            Assert.Contains("2023022x", error.Message);
        }

        [Fact]
        public void MonthDayChecksMonthAndDay()
        {
            // Only the month and day are kept from the DateTime; the year is dropped.
            var monthDay = new MonthDay(new DateTime(2023, 1, 31));
            Assert.Equal(1, monthDay.Month);
            Assert.Equal(31, monthDay.Day);
            // Month and day are checked against each other, so February is refused while the day
            // is 31.
            Assert.Throws<InvalidDayException>(() => monthDay.Month = 2);
            // Day 29 in February is accepted, since there is no year to rule out a leap day. Day
            // 30 then fails, and the exception reports 30.
            Assert.Equal(30, Assert.Throws<InvalidDayException>(() => { monthDay.Day = 29; monthDay.Month = 2; monthDay.Day = 30; }).InvalidDay);
            Assert.Equal(13, Assert.Throws<InvalidMonthException>(() => monthDay.Month = 13).InvalidMonth);
            Assert.False(monthDay.Test(2, 30, false));
            Assert.True(monthDay.Test(2, 29, false));
        }

        [Fact]
        public void MonthDayParsesAndFormats()
        {
            // Surrounding spaces are ignored. A missing or non-numeric day part throws
            // MonthDayException.
            Assert.Equal("03", MonthDay.Parse(" 03. 15 "));
            Assert.Throws<MonthDayException>(() => MonthDay.Parse("03"));
            Assert.Throws<MonthDayException>(() => MonthDay.Parse("03. xx"));
            var monthDay = new MonthDay(new DateTime(2021, 3, 15));
            // The long form uses the culture's month name followed by the day and a dot.
            Assert.Equal("március 15.", monthDay.ToString());
            Assert.Equal("03. 15.", monthDay.ToShortString());
            Assert.Equal("március", monthDay.GetMonthName());
        }

        [Fact]
        public void MatrixRecalculatesEveryCombinationAndRestoresInputs()
        {
            // This dictionary stands in for the target object: SetValue writes inputs into it and
            // GetValue reads them back.
            var values = new Dictionary<string, object> { { "A", "1" }, { "B", "10" } };
            var matrix = new Matrix();
            matrix.AddProperty("A", DataOrientation.Input);
            matrix.AddProperty("B", DataOrientation.Input);
            // Adding "A" a second time adds no new dimension; the grid below is still 2 × 3 = 6
            // cells.
            matrix.AddProperty("A", DataOrientation.Input);
            matrix.AddProperty("Sum", DataOrientation.Output);
            // Input values are separated by semicolons.
            matrix.SetInputValues("A", "1;2");
            matrix.SetInputValues("B", "10;20;30");
            matrix.SetValue += (sender, e) => values[e.PropertyName] = e.PropertyValue;
            matrix.GetValue += (sender, e) =>
            {
                if (e.PropertyName == "Sum")
                {
                    // The combination A=2, B=30 throws, to check that a failing cell is written
                    // with empty text.
                    if ((string)values["A"] == "2" && (string)values["B"] == "30")
                        throw new InvalidOperationException();
                    e.PropertyValue = int.Parse((string)values["A"]) + int.Parse((string)values["B"]);
                }
                else
                    e.PropertyValue = values[e.PropertyName];
            };

            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                matrix.WriteXml(writer, "M");
            }

            var xml = new XmlDocument();
            xml.LoadXml(text.ToString());
            var cells = xml.SelectNodes("/M/Sum/Value").Cast<XmlElement>().ToList();
            Assert.Equal(6, cells.Count);
            // Coordinates are zero-padded indexes, A first, and the last input varies fastest.
            // Cell 4 is "01-01": A=2, B=20, Sum 22. Cell 5 (A=2, B=30) throws and stays empty.
            Assert.Equal("00-00", cells[0].GetAttribute("coords"));
            Assert.Equal("11", cells[0].InnerText);
            Assert.Equal("01-01", cells[4].GetAttribute("coords"));
            Assert.Equal("2", cells[4].GetAttribute("A"));
            Assert.Equal("22", cells[4].InnerText);
            Assert.Equal("", cells[5].InnerText);
            // After writing, the inputs are set back to 1 and 10.
            Assert.Equal("1", values["A"]);
            Assert.Equal("10", values["B"]);

            var copy = (Matrix)matrix.Clone();
            text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                copy.WriteXml(writer, "M");
            }
            // The clone writes the same coordinates and input attributes, but its first cell comes
            // out with no value.
            Assert.Contains("<Sum><Value coords=\"00-00\" A=\"1\" B=\"10\" /><Value", text.ToString());

            // Rewrites the original matrix and returns its Sum cells as "coords=value" pairs.
            Func<string> writtenCells = () =>
            {
                text = new StringWriter();
                using (var writer = XmlWriter.Create(text))
                {
                    matrix.WriteXml(writer, "M");
                }
                xml.LoadXml(text.ToString());
                return string.Join(" ", xml.SelectNodes("/M/Sum/Value").Cast<XmlElement>().Select(c => c.GetAttribute("coords") + "=" + c.InnerText));
            };
            matrix.SetInputValues("B", "10");
            Assert.Equal("00-00=11 01-00=12", writtenCells());
            // Once B is removed, each coordinate has a single index.
            matrix.RemoveProperty("B", DataOrientation.Input);
            Assert.Equal("00=11 01=12", writtenCells());
        }

        [Fact]
        public void ChoiceItemListWritesReadsAndClones()
        {
            var list = new ChoiceItemList { new ChoiceItem("a", "x<y"), new ChoiceItem("b", "B") };
            list.DefaultKey = "b";
            // Markup is escaped. Sorrend is the 1-based position, negated for the default key, so
            // "b" at position 2 gives -2.
            Assert.Equal(
                "<Row><Kod>a</Kod><Azonosito>x&lt;y</Azonosito><Sorrend>1</Sorrend></Row>" +
                "<Row><Kod>b</Kod><Azonosito>B</Azonosito><Sorrend>-2</Sorrend></Row>",
                list.ToXmlString());

            var nav = new XPathDocument(new StringReader("<L><I Key='k1' Value='v1'/><I Key='k2' Value='v2'/></L>")).CreateNavigator();
            // Each selected node's Key and Value attributes become an item, in document order.
            var read = ChoiceItemList.DeserializeMe(nav.Select("/L/I"));
            Assert.Equal(new[] { "k1:v1", "k2:v2" }, read.Select(i => i.Key + ":" + i.Value));

            // The clone copies the items themselves, so changing it leaves the original alone, but
            // DefaultKey is not carried over.
            var clone = (ChoiceItemList)list.Clone();
            clone[0].Value = "changed";
            Assert.Equal("x<y", list[0].Value);
            Assert.Equal(2, clone.Count);
            Assert.Null(clone.DefaultKey);
            Assert.Equal("<Row><Kod>a&amp;b</Kod><Azonosito>B</Azonosito><Sorrend>1</Sorrend></Row>", new ChoiceItem("a&b", "B").ToXmlString(1, false));
        }

        [Fact]
        public void HashSetKeepsDistinctItems()
        {
            // The duplicate "a" is stored once.
            var set = new Rentador.Types.HashSet<string>(new[] { "a", "b", "a" });
            Assert.Equal(2, set.Count);
            var copy = new Rentador.Types.HashSet<string>(set);
            copy.UnionWith(new[] { "c", "d" });
            copy.RemoveWhere(s => s == "a" || s == "d");
            Assert.Equal(new[] { "b", "c" }, copy.OrderBy(s => s));
            // The copy is independent; removing "a" from it leaves the source set unchanged.
            Assert.True(set.Contains("a"));
            Assert.Equal("c", copy.Find(s => s.StartsWith("c")));
            Assert.Throws<ArgumentNullException>(() => set.Exists(null));
            // First on an empty set throws IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => new Rentador.Types.HashSet<int>().First);
        }

        [Fact]
        public void Dictionary2DStoresByKeyPair()
        {
            var dictionary = new Dictionary2D<string>();
            dictionary.Add("r", "c", "1");
            // Adding an existing key pair overwrites its value instead of throwing.
            dictionary.Add("r", "c", "2");
            dictionary.Add("r", "d", "3");
            Assert.Equal("2", dictionary.GetValue("r", "c"));
            // A missing pair gives null.
            Assert.Null(dictionary.GetValue("x", "c"));
            dictionary.Remove("r", "c");
            dictionary.Remove("r", "d");
            // Removing a missing pair does not throw.
            dictionary.Remove("x", "d");
            // Once its last column is removed, the row key is gone as well.
            Assert.Empty(dictionary.Keys);
        }
    }
}
