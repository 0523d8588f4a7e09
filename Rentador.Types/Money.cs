using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Rentador.Types
{
    /// <summary>
    /// Pénzösszeg leírása, alapértelmezettként HUF valutára.
    /// </summary>
    [TypeConverter(typeof(MoneyConverter))]
    public struct Money : ISerializable, IConvertible, IComparable<Money>, IEquatable<Money>, IFormattable
    {
        /// <summary>
        /// A default struct has a null currency and null format fields, because only the
        /// constructors fill them from MoneyResource.
        /// </summary>
        private static readonly Money empty = new Money();
        readonly string defaultCurrency;
        readonly string defaultFormat;
        readonly string defaultFormatWithCurrency;
        decimal amount;
        string currency;

        /// <summary>
        /// Pénzösszeg.
        /// </summary>
        [XmlAttribute]
        public decimal Amount
        {
            get { return amount; }
            set { amount = value; }
        }

        /// <summary>
        /// Currency.
        /// </summary>
        [XmlText]
        public string Currency
        {
            get { return currency; }
            set
            {
                // A null value throws here; unlike the two-argument constructor, the setter does
                // not fall back to the default currency. Lowercase input such as "eur" is accepted
                // once upper-cased.
                value = value.ToUpper();
                if (!ValidateCurrency(value))
                    throw new CurrencyException(string.Format(MoneyResource.CurrencyException, value));
                currency = value;
            }
        }

        /// <summary>
        /// Alap konstruktor.
        /// </summary>
        /// <param name="amount">Pénzösszeg.</param>
        public Money(decimal amount)
        {
            // The format strings are copied into each instance; without a constructor, as in
            // Empty, the ToString overloads and ToLongString fall back to MoneyResource.
            defaultCurrency = MoneyResource.DefaultCurrency;
            defaultFormat = MoneyResource.DefaultFormat;
            defaultFormatWithCurrency = MoneyResource.DefaultFormatWithCurrency;
            currency = defaultCurrency;
            this.amount = amount;
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="amount">Pénzösszeg.</param>
        /// <param name="curr">Pénzösszeg valutaneme.</param>
        public Money(decimal amount, string curr) : this(amount)
        {
            // Null or empty means the default currency; anything else must be HUF or EUR after
            // upper-casing, or CurrencyException is thrown.
            if (string.IsNullOrEmpty(curr))
            {
                this.currency = MoneyResource.DefaultCurrency;
            }
            else
            {
                curr = curr.ToUpper();
                if (!ValidateCurrency(curr))
                    throw new CurrencyException(string.Format(MoneyResource.CurrencyException, curr));
                this.currency = curr;
            }
        }

        /// <summary>
        /// Ellenőrzi a paraméterben kapott stringet valutanév voltára.
        /// </summary>
        /// <param name="currency">Ellenőrizendő valutanév.</param>
        /// <returns>Ha a paraméterben jött valutanév jó, akkor true-t ad vissza, egyébként false-t.</returns>
        public static bool ValidateCurrency(string currency)
        {
            // Case-sensitive: only exactly "HUF" or "EUR" pass, so callers upper-case first. A
            // null argument throws.
            if (currency.Length != 3 || (currency != "HUF" && currency != "EUR"))
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Üres pénzösszeget ad vissza.
        /// </summary>
        public static Money Empty
        {
            get { return empty; }
        }

        #region ISerializable members

        /// <summary>
        /// Belső objektum adatok kiíratása.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion //ISerializable members

        #region Comparers

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public int CompareTo(Money other)
        {
            // There is no exchange between currencies. Amounts in different currencies, or any
            // Money with a null currency such as Empty, cannot be ordered and throw
            // CurrencyException.
            if (string.IsNullOrEmpty(Currency) ||
                string.IsNullOrEmpty(other.Currency) ||
                Currency.CompareTo(other.Currency) != 0)
            {
                string leftFormat = string.Format(
                    MoneyResource.DefaultFormatWithCurrency,
                    Amount, Currency);
                string rightFormat = string.Format(
                    MoneyResource.DefaultFormatWithCurrency,
                    other.Amount, other.Currency);
                throw new CurrencyException(
                    string.Format(
                    MoneyResource.CannotCompareDifferentCurrencies, leftFormat, rightFormat));
            }
            // Decimal comparison ignores scale, so 1.0 and 1.00 in the same currency compare
            // equal.
            return Amount.CompareTo(other.Amount);
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator <(Money left, Money right)
        {
            // The ordering operators go through CompareTo, so a currency mismatch throws rather
            // than yielding false; == and != go through Equals.
            return left != null && right != null && left.CompareTo(right) < 0;
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator <=(Money left, Money right)
        {
            return left != null && right != null && left.CompareTo(right) <= 0;
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator >=(Money left, Money right)
        {
            return left != null && right != null && left.CompareTo(right) >= 0;
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator >(Money left, Money right)
        {
            return left != null && right != null && left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator ==(Money left, Money right)
        {
            if (left == null && right == null) return true;
            return left != null && right != null && left.Equals(right);
        }

        /// <summary>
        /// Összehasonlítás.
        /// </summary>
        public static bool operator !=(Money left, Money right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Egyenlőségvizsgálat.
        /// </summary>
        public bool Equals(Money other)
        {
            // A different currency gives false; no exchange is made.
            return currency == other.currency && amount == other.amount;
        }

        /// <summary>
        /// Egyenlőségvizsgálat.
        /// </summary>
        public override bool Equals(object other)
        {
            // Objects that are not Money give false without throwing.
            return other is Money && Equals((Money)other);
        }

        /// <summary>
        /// Hasító függvény.
        /// </summary>
        public override int GetHashCode()
        {
            // Values equal under CompareTo share the currency and the decimal value, and decimal
            // hashes agree across scales, so this stays consistent with Equals.
            int hash = amount.GetHashCode();
            if (currency != null) hash = hash ^ currency.GetHashCode();
            return hash;
        }

        #endregion

        #region IConvertible methods

        /// <summary>
        /// Konvertálás másik típusra.
        /// </summary>
        public TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        /// <summary>
        /// Konvertálás Money -> bool.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider)
        {
            // The currency is ignored; any nonzero amount is true.
            return amount != decimal.Zero;
        }

        /// <summary>
        /// Konvertálás Money -> byte.
        /// </summary>
        public byte ToByte(IFormatProvider provider)
        {
            // The integer conversions round half to even and throw OverflowException when the
            // amount does not fit: 2.5 gives 2, 3.5 gives 4, and -1 fails for byte.
            return Convert.ToByte(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> char.
        /// </summary>
        public char ToChar(IFormatProvider provider)
        {
            return Convert.ToChar(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> DateTime.
        /// </summary>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            return Convert.ToDateTime(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> decimal.
        /// </summary>
        public decimal ToDecimal(IFormatProvider provider)
        {
            return Amount;
        }

        /// <summary>
        /// Konvertálás Money -> double.
        /// </summary>
        public double ToDouble(IFormatProvider provider)
        {
            return Convert.ToDouble(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> Int16.
        /// </summary>
        public short ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> Int32.
        /// </summary>
        public int ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> Int64.
        /// </summary>
        public long ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> sbyte.
        /// </summary>
        public sbyte ToSByte(IFormatProvider provider)
        {
            return Convert.ToSByte(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> float.
        /// </summary>
        public float ToSingle(IFormatProvider provider)
        {
            return Convert.ToSingle(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> string.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return ToString();
        }

        /// <summary>
        /// Konvertálás Money -> megadott típus.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            // Only string and int? are handled specially. int? yields a boxed int, and every other
            // target type receives the formatted string.
            if (conversionType == typeof(string))
                return ToString(provider);
            if (conversionType == typeof(int?))
                return ToInt32(provider);
            return ToString(provider);
        }

        /// <summary>
        /// Konvertálás Money -> UInt16.
        /// </summary>
        public ushort ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> UInt32.
        /// </summary>
        public uint ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(Amount);
        }

        /// <summary>
        /// Konvertálás Money -> UInt64.
        /// </summary>
        public ulong ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(Amount);
        }

        #endregion //IConvertible methods

        #region ToString methods

        /// <summary>
        /// Amount kiiratása.
        /// </summary>
        public override string ToString()
        {
            // Uses the instance's default format with no currency; ToLongString adds the currency.
            return string.Format(defaultFormat ?? MoneyResource.DefaultFormat, amount).Trim();
        }

        /// <summary>
        /// Amount kiiratása megadott formátummal.
        /// </summary>
        /// <param name="customFormat">Kiiratási formátum.</param>
        public string ToString(string customFormat)
        {
            // customFormat is a composite format with {0} for the amount, such as "{0:N2}"; a bare
            // "N2" would come back as literal text.
            return string.Format(customFormat, amount).Trim();
        }

        /// <summary>
        /// Amount kiiratása megjelenítés formátummal + Currency kiiratása.
        /// </summary>
        public string ToLongString()
        {
            return string.Format(defaultFormatWithCurrency ?? MoneyResource.DefaultFormatWithCurrency, amount, currency).Trim();
        }

        /// <summary>
        /// Amount kiiratása.
        /// </summary>
        /// <param name="expOffset">A szorzó 10-es hatvány kitevője.</param>
        /// <param name="showCurrency">Valuta kiformázása.</param>
        public string ToString(int expOffset, bool showCurrency)
        {
            // Scales by a power of ten before formatting: 1500000 with expOffset -3 prints as
            // 1500. Math.Pow works in double, so the multiplier is converted to decimal, and very
            // large offsets overflow.
            return
                string.Format(
                    showCurrency ? defaultFormatWithCurrency ?? MoneyResource.DefaultFormatWithCurrency : defaultFormat ?? MoneyResource.DefaultFormat,
                    amount * Convert.ToDecimal(Math.Pow(10, expOffset)), currency
                ).Trim();
        }

        /// <summary>
        /// Amount kiiratása.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Plain decimal formatting with no currency, no default format and no trimming, unlike
            // the other overloads.
            return amount.ToString(format, formatProvider);
        }

        #endregion // ToString methods
    }
}
