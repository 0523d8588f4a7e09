/*
 * Parses a number with an optional unit symbol and converts it to the base unit of its dimension's
 * table by dividing by that unit's Factor. Both public overloads return the caller's default for
 * null or empty text; otherwise they pass the text to Convert with the shared ConversionContext,
 * and the int form rounds the result. Convert splits the leading run of digits, signs and
 * separators from the symbol after it. It maps both "." and "," to the context's separator, picks
 * the unit table, then picks the unit: the named symbol, else "mm" for MM, the table's first entry
 * for PT, or the context default.
 */
using System;
using System.Globalization;

namespace Rentador.Tools.Conversion
{
	/// <summary>
	/// Reads a number with an optional unit symbol ("10", "10mm", "2,5 cm", "90°") and gives it in
	/// the base unit of the dimension's table (pt, pt, s or degrees).
	/// </summary>
	public static class NumberConversion
	{
		public static float ConvertFromString(string text, NumberDimension dimension, float defaultValue)
		{
			if (string.IsNullOrEmpty(text))
			{
				return defaultValue;
			}
			return (float)Convert(text, dimension, ConversionContext.Instance);
		}

		public static int ConvertFromString(string text, NumberDimension dimension, int defaultValue)
		{
			if (string.IsNullOrEmpty(text))
			{
				return defaultValue;
			}
			return (int)Math.Round(Convert(text, dimension, ConversionContext.Instance));
		}

		private static double Convert(string text, NumberDimension dimension, IContext context)
		{
			string trimmed = text.Trim();
			int length = 0;
			while (length < trimmed.Length && "0123456789+-.,".IndexOf(trimmed[length]) >= 0)
			{
				length++;
			}
			// Both separators become the context separator, so "2.5" and "2,5" read alike, but
			// "1.234,5" ends up with two separators and fails TryParse below.
			string number = trimmed.Substring(0, length).Replace(".", context.DecimalSeparator).Replace(",", context.DecimalSeparator);
			// Whatever follows the numeric prefix, with spaces trimmed, is the unit symbol; "2,5
			// cm" gives "cm".
			string symbol = trimmed.Substring(length).Trim();

			NumberFormatInfo format = (NumberFormatInfo)NumberFormatInfo.InvariantInfo.Clone();
			format.NumberDecimalSeparator = context.DecimalSeparator;
			double value;
			if (!double.TryParse(number, NumberStyles.Float, format, out value))
			{
				throw new FormatException(string.Format("Not a number: \"{0}\"", text));
			}

			NumberDimension table;
			NumberUnit unit;
			switch (dimension)
			{
				case NumberDimension.MM:
				case NumberDimension.PT:
				case NumberDimension.Scale:
				case NumberDimension.Length:
					table = NumberDimension.Length;
					break;
				case NumberDimension.DEGREE:
					table = NumberDimension.Angle;
					break;
				default:
					table = dimension;
					break;
			}

			if (symbol.Length > 0)
			{
				// The match is exact and case-sensitive, and only this dimension's table is
				// searched, so "5°" with MM fails here.
				unit = Array.Find(context.GetNumberUnits(table), u => u.Symbol == symbol);
				if (unit == null)
				{
					throw new FormatException(string.Format("Unknown unit in \"{0}\"", text));
				}
			}
			else if (dimension == NumberDimension.MM)
			{
				unit = Array.Find(context.GetNumberUnits(table), u => u.Symbol == "mm");
			}
			else if (dimension == NumberDimension.PT)
			{
				unit = context.GetNumberUnits(table)[0];
			}
			else
			{
				unit = context.GetDefaultNumberUnit(table);
			}

			// Worked example: "10" with MM uses the mm unit and gives 10 / 0.3528, about 28.346
			// pt, which is the value the tests expect.
			return value / unit.Factor;
		}
	}
}
