using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Schema;

namespace Rentador.Types
{
    /// <summary>
    /// Enthält eine Sammlung von Elementen mit zwei Schlüsseln
    /// </summary>
    public class Dictionary2D<T> : IDisposable
        where T : class
    {
        /// <summary>
        /// Bezug zu den Werten
        /// </summary>
        protected Dictionary<string, Dictionary<string, T>> values;

        /// <summary>
        /// Initialisiert den Standardwert
        /// </summary>
        public Dictionary2D()
        {
            this.values = new Dictionary<string, Dictionary<string, T>>();
        }

        /// <summary>
        /// Löscht diesen Datensatz und befreit Ressourcen
        /// </summary>
        public void Dispose()
        {
            this.Clear();
            // After this every member dereferences null, so Dispose must be the last call.
            this.values = null;
        }
        /// <summary>
        /// Ruft eine Auflistung ab, die die Schlüssel enthält
        /// </summary>
        public Dictionary<string, Dictionary<string, T>>.KeyCollection Keys
        {
            get
            {
                // Live view of the first keys; changing the dictionary while enumerating it throws
                // InvalidOperationException.
                return this.values.Keys;
            }
        }
        /// <summary>
        /// Löscht den Inhalt
        /// </summary>
        public void Clear()
        {
            foreach (Dictionary<string, T> v in this.values.Values)
                v.Clear();
            this.values.Clear();
        }
        /// <summary>
        /// Fügt ein Element hinzu
        /// </summary>
        public void Add(string key1, string key2, T value)
        {
            Dictionary<string, T> dictionary2;
            if (!this.values.TryGetValue(key1, out dictionary2))
            {
                dictionary2 = new Dictionary<string, T>();
                this.values.Add(key1, dictionary2);
            }
            // The indexer replaces an existing value for the same key pair instead of throwing.
            dictionary2[key2] = value;
        }
        /// <summary>
        /// Entfernt ein Element aus dem Datenbestand
        /// </summary>
        public void Remove(string key1, string key2)
        {
            Dictionary<string, T> dictionary2;
            // A missing first key is not an error.
            if (!this.values.TryGetValue(key1, out dictionary2))
                return;
            dictionary2.Remove(key2);
            // An emptied inner dictionary is dropped, so Keys lists only first keys that still
            // hold a value.
            if (dictionary2.Count == 0)
                this.values.Remove(key1);
        }
        /// <summary>
        /// Liest einen Wert aus.
        /// </summary>
        public object GetValue(string key1, string key2)
        {
            T value;
            this.TryGetValue(key1, key2, out value);
            // A missing pair gives null, since T is a reference type.
            return value;
        }
        /// <summary>
        /// Versucht, einen Wert auszulesen.
        /// </summary>
        public bool TryGetValue(string key1, string key2, out T value)
        {
            value = default(T);

            Dictionary<string, T> dictionary2;
            if (!this.values.TryGetValue(key1, out dictionary2))
                return false;

            return dictionary2.TryGetValue(key2, out value);
        }
    }
}

namespace Rentador.Types
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Globalization;

    internal class MoneyConverter : TypeConverter
    {
        private ArrayList standardValues;

        public MoneyConverter()
        {
            // The default Money is the only suggested value. GetStandardValuesExclusive is not
            // overridden, so other text is still accepted.
            this.standardValues = new ArrayList(new Money[] { default(Money) });
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(this.standardValues);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value throws NullReferenceException here, before the try.
            if (value.GetType() == typeof(string))
            {
                try
                {
                    string text = (string)value;
                    string currency = null;
                    decimal d;
                    // Shortens the text from the end until the remaining prefix parses as a
                    // decimal; the rest is the currency. Example: "100 USD" fails at lengths 7 to
                    // 5. "100 " parses because trailing white space is allowed, so the amount is
                    // 100 and the currency "USD". If the whole text parses, currency stays null.
                    int length = text.Length;
                    while ((length > 0) && (!decimal.TryParse(text.Substring(0, length), out d)))
                        length--;

                    // When no prefix parses, length is 0 and parsing the empty string throws, which
                    // the catch wraps. Parsing uses the current culture, not the culture argument.
                    decimal amount = decimal.Parse(text.Substring(0, length));
                    if (length != text.Length)
                        currency = text.Substring(length);

                    return new Money(amount, currency);
                }
                catch (Exception ex)
                {
                    throw new Exception((string)value + " is not a valid value for Money.", ex);
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}

namespace Rentador.Types
{
    using System;
    using System.Text;

    /// <summary>
    /// Ermöglicht das Weitergeben von Daten aus den Ereignishandlern
    /// </summary>
    public class PropertyEventArgs : EventArgs
    {
        public string PropertyName;
        /// <summary>
        /// Stays null until a handler sets it.
        /// </summary>
        public object PropertyValue;

        /// <summary>
        /// Initialisiert einen neuen Datensatz
        /// </summary>
        public PropertyEventArgs(string propertyName)
        {
            this.PropertyName = propertyName;
        }
    }
}

namespace Rentador.Types
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Globalization;

    internal class DateConverter : TypeConverter
    {
        private ArrayList standardValues;

        public DateConverter()
        {
            this.standardValues = new ArrayList(new Date[] { default(Date) });
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(this.standardValues);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value.GetType() == typeof(string))
            {
                try
                {
                    // Failures from Date.Parse are wrapped with the input text in the message.
                    return Date.Parse((string)value);
                }
                catch (Exception ex)
                {
                    throw new Exception((string)value + " is not a valid value for Date.", ex);
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}

namespace Rentador.Types
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wird ausgelöst, wenn keiner der möglichen Werte stimmt
    /// </summary>
    [Serializable()]
    public class InvalidMonthException : MonthDayException
    {
        /// <summary>
        /// Bezug zu dem ungültigen Datum
        /// </summary>
        public int InvalidMonth;

        /// <summary>
        /// Initialisiert zu einem ungültigen Datum einen neuen Datensatz
        /// </summary>
        public InvalidMonthException(int invalidMonth)
            : base()
        {
            this.InvalidMonth = invalidMonth;
        }
    }
}

namespace Rentador.Types
{
    using System;

    /// <summary>
    /// Wird ausgelöst, wenn keiner der möglichen Werte stimmt
    /// </summary>
    [Serializable()]
    public class InvalidDayException : MonthDayException
    {
        /// <summary>
        /// Bezug zu dem ungültigen Datum
        /// </summary>
        public int InvalidDay;

        /// <summary>
        /// Initialisiert zu einem ungültigen Datum einen neuen Datensatz
        /// </summary>
        public InvalidDayException(int invalidDay)
            : base()
        {
            this.InvalidDay = invalidDay;
        }
    }
}

namespace Rentador.Types
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Datentyp, der einen Tag ohne Jahr des GREGORIGANISCHEN Kalender representieren kann.<br />
    /// (z.B. Geburtstag)
    /// </summary>
    public class MonthDay
    {
        #region private fields

        /// <summary>
        /// Bezug zu dem Monat
        /// </summary>
        private byte month;

        /// <summary>
        /// Bezug zu dem Tag
        /// </summary>
        private byte day;

        /// <summary>
        /// Stellt fest, ob der Eigenschaft Tag von einem Benutzer ein Wert zugewiesen worden ist
        /// </summary>
        private bool isDayUndefined = true;
        #endregion

        #region constructors and destructors
        /// <summary>
        /// Initialisiert den Standardwert
        /// </summary>
        public MonthDay()
            : this(DateTime.Today)
        {
        }

        /// <summary>
        /// Initialisiert den Standardwert
        /// </summary>
        public MonthDay(DateTime initValue)
        {
            // Month must be set before Day. While no day has been assigned, the Month setter skips
            // the day check, so Month passes even though day is still 0. Setting Day first would
            // test the day against month 0 and throw InvalidMonthException.
            this.Month = initValue.Month; this.Day = initValue.Day;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Bezug zu dem Monat
        /// </summary>
        public int Month
        {
            get
            {
                return this.month;
            }
            set
            {
                this.Test(value, null);

                this.month = (byte)value;
            }
        }

        /// <summary>
        /// Bezug zu dem Tag
        /// </summary>
        public int Day
        {
            get
            {
                return this.day;
            }
            set
            {
                this.Test(null, value);

                this.day = (byte)value; this.isDayUndefined = false;
            }
        }

        #endregion

        #region static

        /// <summary>
        /// Retourniert das heutige Datum mit Monat-Tag-Auflösung
        /// </summary>
        public static MonthDay Today()
        {
            return new MonthDay();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Testet, ob die angegebenen Werte plausibel sind. Wenn nicht, wird wahlweise eine Ausnahme ausgelöst, oder diese Funktion retourniert false.
        /// </summary>
        public bool Test(Nullable<int> month, Nullable<int> day, bool throwException)
        {
            // A null argument means the stored value is tested, so one component is checked
            // against the other as it currently stands.
            int testedMonth = month ?? this.Month; int testedDay = day ?? this.Day;

            // The month is checked first because DateTime.DaysInMonth throws
            // ArgumentOutOfRangeException for a month outside 1 to 12.
            if ((testedMonth < 1) || (12 < testedMonth))
            {
                if (throwException)
                {
                    throw new InvalidMonthException(testedMonth);
                }

                return false;
            }

            // The day check runs only after Day has been assigned once. Both constructors assign
            // it, so after construction every Month change is checked against the current day.
            // Example: with 31 January, setting Month to 2 throws InvalidDayException because 31
            // exceeds 29. Set Day to 28 first, then Month.
            if (!this.isDayUndefined)
                if ((testedDay < 1) || (testedDay > DateTime.DaysInMonth(2004, testedMonth)))
                {
                    if (throwException)
                    {
                        throw new InvalidDayException(testedDay);
                    }

                    return false;
                }

            return true;
        }

        public bool Test(Nullable<int> month, Nullable<int> day)
        {
            return this.Test(month, day, true);
        }

        public static String Parse(String s)
        {
            // Splits on the current culture's date separator and on spaces, dropping empty pieces.
            // Exactly two pieces are required, and the second must be an integer. Example: "12/05"
            // with separator "/" gives "12" and "05" and returns "12".
            var parts = s.Trim().Split(new String[] { CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, " " }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new MonthDayException();

            int day = 0;
            if (!Int32.TryParse(parts[1], out day))
                throw new MonthDayException("The second ");

            return parts[0];
        }

        /// <summary>
        /// Retourniert den Namen den Monats aus <see cref="System.Globalization.DateTimeFormatInfo.MonthNames">MonthNames</see> mit Index des im Wert aus <see cref="Month"/>.<br />
        /// </summary>
        public String GetMonthName()
        {
            // Month 1 to 12 matches the 1-based index of GetMonthName in the current culture.
            return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(this.Month);
        }

        public String ToLongString()
        {
            // 2004 is a leap year, so 29 February can become a DateTime. The same year sets the
            // day limit in Test.
            DateTime date = new DateTime(2004, this.Month, this.Day);

            // Strips the year from the culture pattern: first "yy" followed by the separator, then
            // any remaining 'y'. Example: "dddd, d. MMMM yyyy" becomes "dddd, d. MMMM", and the
            // weekday shown is that of the day in 2004.
            return date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern.Replace(String.Format("yy{0}", CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator), String.Empty).Replace("y", String.Empty).Trim());
        }

        public String ToShortString()
        {
            DateTime date = new DateTime(2004, this.Month, this.Day);

            // Example: "yyyy-MM-dd" with separator "-" loses "yy-", which leaves "yyMM-dd", and
            // then the remaining 'y' for "MM-dd".
            return date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace(String.Format("yy{0}", CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator), String.Empty).Replace("y", String.Empty).Trim());
        }

        /// <summary>
        /// Retourniert den Text mit dem CurrentCulture-Dialekt.
        /// </summary>
        public override String ToString()
        {
            DateTime date = new DateTime(2004, this.Month, this.Day);

            // MonthDayPattern holds no year, so nothing is stripped.
            return date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern);
        }

        #endregion
    }
}

namespace Rentador.Types
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// Stellt eine 2D-Matrix bereit, mit denen sich schlüsselabhängige Berechnungen durchführen lassen.
    /// </summary>
    public class Matrix
    {
        #region private fields
        /// <summary>
        /// Namen der Input-Spalten
        /// </summary>
        protected List<string> inputPropertyNames;
        /// <summary>
        /// Namen der Output-Spalten
        /// </summary>
        protected List<string> outputPropertyNames;
        /// <summary>
        /// Mögliche Parameterwerte für Eingabe-Spalten
        /// </summary>
        protected Dictionary<string, string[]> inputValues;

        /// <summary>
        /// Backup für Eingabewerten - wird benötigt für eine sincere Wiederherstellung der Anfangswerten
        /// </summary>
        private Dictionary<string, object> backupOldInputValues;

        private GetValueEventHandler getValue;
        private SetValueEventHandler setValue;
        private Dictionary2D<object> calculatedValues;
        #endregion
        #region constructors
        /// <summary>
        /// Initialisiert einen neuen Datensatz
        /// </summary>
        public Matrix()
            : this(new List<string>(4))
        {
            // Created here because the chained constructor leaves both null.
            this.inputValues = new Dictionary<string, string[]>(4);
            this.outputPropertyNames = new List<string>(2);
        }

        /// <summary>
        /// Initialisiert einen neuen Datensatz
        /// </summary>
        protected Matrix(List<string> inputPropertyNames)
        {
            this.backupOldInputValues = new Dictionary<string, object>(4);
            this.calculatedValues = new Dictionary2D<object>();

            // Callers of this constructor must assign inputValues and outputPropertyNames
            // themselves, as Clone does.
            this.inputPropertyNames = new List<string>(inputPropertyNames);
        }
        #endregion
        #region public methods
        /// <summary>
        /// Löscht den Inhalt
        /// </summary>
        public void Dispose()
        {
            this.backupOldInputValues.Clear();
            this.calculatedValues.Dispose();

            this.inputValues.Clear();
            this.inputPropertyNames.Clear();
            this.outputPropertyNames.Clear();
        }

        public virtual Object Clone()
        {
            // The copy has its own lists but shares the value arrays. Calculated values, backups
            // and event handlers are not copied, so the copy needs handlers and a Recalculate of
            // its own.
            return new Matrix(new List<string>(this.inputPropertyNames))
            {
                outputPropertyNames = new List<string>(this.outputPropertyNames),
                inputValues = new Dictionary<string, string[]>(this.inputValues)
            };
        }

        /// <summary>
        /// Diese Funktion fügt neue Spalten für Eingabe-, bzw. Ausgabe-Parameter hinzu.
        /// </summary>
        public void AddProperty(string propertyName, DataOrientation orientation)
        {
            switch (orientation)
            {
                case DataOrientation.Input:
                    // Duplicates are ignored. The position in inputPropertyNames is the position
                    // in the coordinates, so the order of adding sets the coordinate layout.
                    if (!inputPropertyNames.Contains(propertyName))
                        inputPropertyNames.Add(propertyName);
                    break;
                // Any orientation other than Input counts as output.
                default:
                    if (!outputPropertyNames.Contains(propertyName))
                        outputPropertyNames.Add(propertyName);
                    break;
            }
        }

        /// <summary>
        /// Diese Funktion entfernt eine Spalte.
        /// </summary>
        public void RemoveProperty(string propertyName, DataOrientation orientation)
        {
            switch (orientation)
            {
                case DataOrientation.Input:
                    // Only the name is removed; its entry in inputValues stays.
                    this.inputPropertyNames.Remove(propertyName);
                    break;
                default:
                    this.outputPropertyNames.Remove(propertyName);
                    break;
            }
        }

        /// <summary>
        /// Diese Funktion fügt neue mögliche Werte für eine Eingabe-Spalte hinzu
        /// </summary>
        public void SetInputValues(String inputPropertyName, String values)
        {
            // Split always yields at least one entry, so every input level loops at least once. An
            // empty string gives one empty value, and "a;;b" gives three; nothing is trimmed. A
            // new call replaces the earlier list.
            this.inputValues[inputPropertyName] = values.Split(';');
        }
        #endregion

        #region public events
        /// <summary>
        /// Wird ausgelöst, wenn ein Eingabewert erforderlich ist.
        /// </summary>
        public event GetValueEventHandler GetValue
        {
            add
            {
                this.getValue += value;
            }
            remove
            {
                this.getValue -= value;
            }
        }

        /// <summary>
        /// Wird ausgelöst, wenn ein Eingabewert neu berechnet werden muss.
        /// </summary>
        public event SetValueEventHandler SetValue
        {
            add
            {
                this.setValue += value;
            }
            remove
            {
                this.setValue -= value;
            }
        }
        #endregion
        #region protected event methods
        /// <summary>
        /// Wird ausgelöst, wenn ein Eingabewert erforderlich ist.
        /// </summary>
        protected virtual void OnGetValue(PropertyEventArgs e)
        {
            if (this.getValue != null)
                getValue(this, e);
        }

        /// <summary>
        /// Wird ausgelöst, wenn ein Eingabewert neu berechnet werden muss.
        /// </summary>
        protected virtual void OnSetValue(PropertyEventArgs e)
        {
            if (this.setValue != null)
                setValue(this, e);
        }
        #endregion
        #region private method
        /// <summary>
        /// Diese Funktion berechnet den mit inputPropertyName bezogenen Wert neu.
        /// </summary>
        private void SetInputValue(string inputPropertyName, object value)
        {
            PropertyEventArgs e = new PropertyEventArgs(inputPropertyName);

            // The first call for a name in a run reads its current value through GetValue and
            // keeps it, so the value from before the run can be restored. Later calls for that
            // name skip the read.
            if (!this.backupOldInputValues.ContainsKey(inputPropertyName))
            {
                this.OnGetValue(e);

                this.backupOldInputValues.Add(inputPropertyName, e.PropertyValue);
            }
            e.PropertyValue = value;

            this.OnSetValue(e);
        }

        /// <summary>
        /// Durch die Funktion wird ein Ausgabewert mit geänderten Matrixwerten kalkuliert
        /// </summary>
        private object CalculateOutputValue(string outputPropertyName)
        {
            PropertyEventArgs e = new PropertyEventArgs(outputPropertyName);

            String strRecalculationError = null;
            Object calculatedValue = null;

            try
            {
                // GetValue serves both inputs and outputs, and handlers tell them apart by
                // PropertyName. If no handler sets PropertyValue, the result is null.
                this.OnGetValue(e); calculatedValue = e.PropertyValue;
            }
            catch (Exception ex)
            {
                strRecalculationError = ex.Message;
            }
            // A handler exception becomes a null cell instead of ending the run. calculatedValue
            // was never assigned in that case, so the result is null whatever the message.
            if (!String.IsNullOrEmpty(strRecalculationError))
            {
                calculatedValue = null;
            }

            return calculatedValue;
        }

        /// <summary>
        /// Durch die Funktion wird der kalkulierte Wert im Ausgabe-Bestand gespeichert.
        /// </summary>
        private void SetOutputValue(byte[] coords, string outputPropertyName, object value)
        {
            // The coordinate array is shared and overwritten by the next iteration, so it becomes
            // its string key at once. Example: {0, 1, 10} becomes "00-01-0A".
            String strCoords = ConvertCoordsToString(coords);

            calculatedValues.Add(strCoords, outputPropertyName, value);
        }

        /// <summary>
        /// Durch die Funktion werden die einzelnen Koordinatenwerte Zeichenketten-Weise zusammenkonkateniert.
        /// </summary>
        private static String ConvertCoordsToString(byte[] coords)
        {
            return BitConverter.ToString(coords);
        }

        /// <summary>
        /// Durch die Funktion werden die zu einer Zeichenkette zusammenkonkatenierten Koordinatenwerte in einem byte[] wiederhergestellt.
        /// </summary>
        private static byte[] ParseCoords(string coords)
        {
            // An empty string would make byte.Parse throw. Empty coordinates are never stored
            // because Recalculate returns early when there are no inputs.
            List<byte> result = new List<byte>();

            Array.ForEach<string>(coords.Split("-".ToCharArray()), delegate(string coord)
            {
                result.Add(byte.Parse(coord, NumberStyles.HexNumber));
            });

            return result.ToArray();
        }

        /// <summary>
        /// Walks every combination of input values like an odometer, with the last input changing
        /// fastest. parentCoords is one shared array overwritten in place. Example: input A with 2
        /// values and B with 3 gives 6 leaf calls: (0,0), (0,1), (0,2), (1,0), (1,1), (1,2). Every
        /// name in inputPropertyNames needs an entry in inputValues, otherwise KeyNotFoundException
        /// is thrown.
        /// </summary>
        private void Recalculate(byte[] parentCoords, byte level)
        {
            String inputPropertyName = this.inputPropertyNames[level];

            int inputValuesCount = this.inputValues[inputPropertyName].Length;
            if (level < inputPropertyNames.Count - 1)
            {
                // Coordinates are bytes, so an input may hold at most 255 values for this loop to
                // end; i would wrap from 255 to 0.
                for (byte i = 0; i < inputValuesCount; i++)
                {
                    parentCoords[level] = i;

                    Recalculate(parentCoords, (byte)(level + 1));
                }
            }
            else
            {
                for (byte i = 0; i < inputValuesCount; i++)
                {
                    parentCoords[level] = i;

                    Recalculate(parentCoords);
                }
            }
        }

        /// <summary>
        /// Kalkuliert Ausgabewerte-Bestand Zeilenweise und sammelt Werten im Ausgabe-Bestand ein.
        /// </summary>
        private void Recalculate(byte[] coords)
        {
            // Every input is pushed through SetValue at each leaf, not only the one that changed,
            // so handlers see a complete combination before outputs are read.
            for (int j = 0; j < coords.Length; j++)
            {
                string inputPropertyName = this.inputPropertyNames[j];

                string currInputValue = this.inputValues[inputPropertyName][coords[j]];

                this.SetInputValue(inputPropertyName, currInputValue);
            }
            this.outputPropertyNames.ForEach(delegate(string outputPropertyName)
            {
                Object calculatedValue = CalculateOutputValue(outputPropertyName);

                SetOutputValue(coords, outputPropertyName, calculatedValue);
            });
        }
        #endregion
        #region public method
        /// <summary>
        /// Rekalkulation nach Änderung von einer Parameterzahl
        /// </summary>
        public void Recalculate()
        {
            // Values of an earlier run are dropped first, so no stale coordinates remain. With no
            // outputs or no inputs nothing runs and no events fire.
            this.calculatedValues.Clear();
            if ((this.outputPropertyNames.Count == 0) ||
                (this.inputPropertyNames.Count == 0))
                return;

            byte[] parentCoords = new byte[inputPropertyNames.Count];

            Recalculate(parentCoords, 0);
            // Restores each input to its value from before the run. The keys are already present,
            // so SetInputValue only fires SetValue and adds nothing to the dictionary being
            // enumerated. Clearing must wait until after this loop.
            foreach (string inputPropertyName in this.backupOldInputValues.Keys)
                this.SetInputValue(inputPropertyName, this.backupOldInputValues[inputPropertyName]);

            this.backupOldInputValues.Clear();
        }

        /// <summary>
        /// Die Funktion schreibt den Datensatz in einen XmlWriter-Datensatz.
        /// </summary>
        public void WriteXml(XmlWriter writer, string matrixNodeName)
        {
            // Recalculate runs on every write, after the outer element is opened. Each output
            // becomes an element, and each combination becomes a Value element with its coords and
            // one attribute per input. Property names serve as XML names, and an input named
            // coords would repeat that attribute. Example: <M><Total><Value coords="00-01" A="x"
            // B="y">42</Value></Total></M>.
            writer.WriteStartElement(matrixNodeName);

            this.Recalculate();

            this.outputPropertyNames.ForEach(delegate(string outputPropertyName)
            {
                writer.WriteStartElement(outputPropertyName);

                foreach (string strCoords in this.calculatedValues.Keys)
                {
                    writer.WriteStartElement("Value");

                    writer.WriteAttributeString("coords", strCoords);

                    byte[] coords = ParseCoords(strCoords);
                    for (int j = 0; j < coords.Length; j++)
                    {
                        string inputPropertyName = this.inputPropertyNames[j];

                        string currInputValue = this.inputValues[inputPropertyName][coords[j]];

                        writer.WriteAttributeString(inputPropertyName, currInputValue);
                    }

                    Object calculatedValue = calculatedValues.GetValue(strCoords, outputPropertyName);
                    // A null result, including one from a failed handler, is written as an empty
                    // Value element.
                    if (calculatedValue != null)
                        writer.WriteString(calculatedValue.ToString());

                    // Element
                    writer.WriteEndElement();
                }
                // Element
                writer.WriteEndElement();
            });

            // Element
            writer.WriteEndElement();
        }
        #endregion
    }
}

namespace Rentador.Types
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Summary description for Resources.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class MoneyResource
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MoneyResource()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Created on first use without a lock. Two threads may each create one, and the
                // last assigned is kept.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager tmp = new global::System.Resources.ResourceManager("Rentador.Types.MoneyResource", typeof(MoneyResource).Assembly);
                    resourceMan = tmp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string AmountException
        {
            get
            {
                // The resource key is the literal string, not the property name, so renaming the
                // property does not rename the key. With resourceCulture null, the lookup uses the
                // current UI culture.
                return ResourceManager.GetString("AmountException", resourceCulture);
            }
        }

        internal static string CannotCompareDifferentCurrencies
        {
            get
            {
                return ResourceManager.GetString("CannotCompareDifferentCurrencies", resourceCulture);
            }
        }

        internal static string CurrencyException
        {
            get
            {
                return ResourceManager.GetString("CurrencyException", resourceCulture);
            }
        }

        internal static string DefaultCurrency
        {
            get
            {
                return ResourceManager.GetString("DefaultCurrency", resourceCulture);
            }
        }

        internal static string DefaultFormat
        {
            get
            {
                return ResourceManager.GetString("DefaultFormat", resourceCulture);
            }
        }

        internal static string DefaultFormatWithCurrency
        {
            get
            {
                return ResourceManager.GetString("DefaultFormatWithCurrency", resourceCulture);
            }
        }

        internal static string NegativExponentException
        {
            get
            {
                return ResourceManager.GetString("NegativExponentException", resourceCulture);
            }
        }
    }

}
