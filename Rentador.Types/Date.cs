using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace Rentador.Types
{
    /// <summary>
    /// Kezelt dátumok típusa a kód egésze számára.
    /// </summary>
    [TypeConverter(typeof(DateConverter))]
    public struct Date : IComparable<Date>, IEquatable<Date>, IFormattable
    {
        /// <summary>
        /// A felvehető legkisebb érték.
        /// </summary>
        public static readonly Date MinValue;

        /// <summary>
        /// A felvehető legnagyobb érték.
        /// </summary>
        public static readonly Date MaxValue;

        #region Cheats

        /// <summary>
        /// Both bounds keep only the date part, so MaxValue is the last day DateTime supports, at
        /// midnight. default(Date) equals MinValue.
        /// </summary>
        static Date()
        {
            MinValue = Date.FromDateTime(DateTime.MinValue.Date);
            MaxValue = Date.FromDateTime(DateTime.MaxValue.Date);
        }

        #endregion // Cheats

        /// <summary>
        /// Invariant: the time of day is always midnight. The constructor strips it, AddDays strips
        /// it again, and AddYears and AddMonths keep midnight.
        /// </summary>
        private DateTime date;

        /// <summary>
        /// A mai dátum.
        /// </summary>
        /// <value>A mai dátum.</value>
        public static Date Today
        {
            get { return new Date(DateTime.Today); }
        }

        /// <summary>
        /// Vizsgálat, szökőév-e a paraméterben kapott esztendő.
        /// </summary>
        /// <param name="year">Vizsgált esztendő.</param>
        public static bool IsLeapYear(int year)
        {
            return DateTime.IsLeapYear(year);
        }

        /// <summary>
        /// ÉÉÉÉHHNN formátum alapján létrehozott új dátum.
        /// </summary>
        /// <param name="integer">Kódolt dátum.</param>
        public static Date FromInteger(int integer)
        {
            // The range test guarantees exactly eight digits. An impossible month or day still
            // passes here and fails later in Parse with FormatException.
            if (integer < 10000000 || 99999999 < integer) // integer COERCE 8 length
            {
                throw new ArgumentOutOfRangeException("integer", "Az értéknek 8 jegyűnek kell lennie!");
            }
            return Date.Parse(integer.ToString());
        }

        /// <summary>
        /// Típuskonverzió kettő szerkezet között: DateTime -> Date.
        /// </summary>
        /// <param name="dateTime">Átalakítandó DateTime.</param>
        public static Date FromDateTime(DateTime dateTime)
        {
            return new Date(dateTime);
        }

        /// <summary>
        /// Any eight-character string is cut 4+2+2 and joined with the current culture's separator,
        /// so "12345678" becomes "1234", "56" and "78" joined. Other lengths, including null and
        /// empty, pass through unchanged.
        /// </summary>
        private static string CompleteSeparator(string source)
        {
            if (!string.IsNullOrEmpty(source) && source.Length == 8)
            {
                return string.Join(
                    CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, new string[]
                    {
                        source.Substring(0, 4),
                        source.Substring(4, 2),
                        source.Substring(6, 2)
                    });
            }
            else
            {
                return source;
            }
        }

        /// <summary>
        /// UUUU.HH.NN string alapján értelmező metódus.
        /// </summary>
        /// <param name="source">Dátumot leíró string.</param>
        /// <returns>A felparsolt dátum.</returns>
        public static Date Parse(string source)
        {
            // Parsing uses the current culture, so that culture must accept the year-first string.
            // Null throws ArgumentNullException, and any time in the input is discarded.
            return Date.FromDateTime(DateTime.Parse(CompleteSeparator(source)));
        }

        /// <summary>
        /// Értelmező metódus.
        /// </summary>
        public static bool TryParse(string s, out Date date)
        {
            bool retVal = false;
            // On failure the out value stays MinValue.
            date = Date.MinValue;
            DateTime dt;

            retVal = DateTime.TryParse(CompleteSeparator(s), out dt);

            if (retVal) date = FromDateTime(dt);

            return retVal;
        }

        #region IComparable members

        /// <summary>
        /// Összehasonlítás megvalósítása.
        /// </summary>
        public int CompareTo(Date other)
        {
            // Both times are midnight, so this orders by calendar day alone.
            return date.CompareTo(other.date);
        }
        #endregion // IComparable members

        #region Comparers

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator <(Date left, Date right)
        {
            return left != null && right != null && left.CompareTo(right) < 0;
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator <=(Date left, Date right)
        {
            return left != null && right != null && left.CompareTo(right) <= 0;
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator >=(Date left, Date right)
        {
            return left != null && right != null && left.CompareTo(right) >= 0;
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator >(Date left, Date right)
        {
            return left != null && right != null && left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator ==(Date left, Date right)
        {
            if (left == null && right == null) return true;
            return left != null && right != null && left.CompareTo(right) == 0;
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator !=(Date left, Date right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Egyenlőség vizsgálat.
        /// </summary>
        public bool Equals(Date other)
        {
            return CompareTo(other) == 0;
        }

        /// <summary>
        /// Egyenlőség vizsgálat.
        /// </summary>
        public override bool Equals(object other)
        {
            return other is Date && Equals((Date)other);
        }

        /// <summary>
        /// Hasító funkció.
        /// </summary>
        public override int GetHashCode()
        {
            return date.GetHashCode();
        }

        #endregion // Comparers

        #region Constructors

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public Date(DateTime dateTime)
        {
            date = dateTime.Date;
        }

        #endregion

        #region Dátumok elemzése, transzformálása

        /// <summary>
        /// A dátum éve.
        /// </summary>
        public int Year
        {
            get { return this.date.Year; }
        }

        /// <summary>
        /// A dátum hónapja.
        /// </summary>
        public int Month
        {
            get { return this.date.Month; }
        }

        /// <summary>
        /// A dátum napja.
        /// </summary>
        public int Day
        {
            get { return this.date.Day; }
        }

        /// <summary>
        /// A dátum évének módosítása.
        /// </summary>
        public void AddYears(int years)
        {
            // Date is a mutable struct: these methods change this instance only, so calling them
            // on a copy, such as a property result or a readonly field, has no visible effect.
            // February 29 plus one year gives February 28.
            this.date = this.date.AddYears(years);
        }

        /// <summary>
        /// A dátum hónapjának módosítása.
        /// </summary>
        public void AddMonths(int months)
        {
            // The day is clamped to the month's end: the 31st plus one month into a 30-day month
            // gives the 30th.
            this.date = this.date.AddMonths(months);
        }

        /// <summary>
        /// A dátum napjának módosítása.
        /// </summary>
        public void AddDays(double days)
        {
            // Fractional days are truncated after adding: 1.5 moves one day forward, 0.6 stays on
            // the same day, and -0.5 moves one day back.
            this.date = this.date.AddDays(days).Date;
        }

        #endregion // Dátumok elemzése, transzformálása

        #region ToString methods

        /// <summary>
        /// String.
        /// </summary>
        public override string ToString()
        {
            // The result depends on the current culture's short date pattern.
            return date.ToShortDateString();
        }

        /// <summary>
        /// String.
        /// </summary>
        public string ToString(string format)
        {
            if (format == "s")
            {
                // The sortable format is yyyy-MM-ddTHH:mm:ss, so the first 11 characters keep the
                // date and the 'T'.
                return date.ToString("s").Substring(0, 11);
            }
            else if (format == "vpms")
            {
                // Only the separator is removed; digit order and padding follow the current
                // culture's short pattern, so the result matches FromInteger input only for a
                // year-first, zero-padded pattern.
                return date.ToShortDateString().Replace(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, string.Empty);
            }
            else
                return date.ToString(format);
        }

        /// <summary>
        /// String.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Here "s" and "vpms" get no special handling and go straight to DateTime.
            return date.ToString(format, formatProvider);
        }

        #endregion
    }
}
