/*
 * Holds, per number dimension (length, font size, time, angle), the list of units it can be
 * expressed in, built once when the context is constructed. Callers either create their own
 * context or share the one created on first read of Instance. GetDefaultNumberUnit picks the
 * Length default by the UnitOfMeasurement setting and every other dimension's default by array
 * position. DecimalSeparator starts from the current culture and can be overridden.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Rentador.Tools.Conversion
{
	public class ConversionContext : IContext
	{
		/// <summary>
		/// Keyed by NumberDimension, each value a NumberUnit array; a dimension without an entry
		/// reads back as null.
		/// </summary>
		protected Hashtable units;
		protected static ConversionContext instance;
		protected int unitOfMeasurement = 1;
		protected string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

		public ConversionContext()
		{
			CreateContext();
		}


		public static ConversionContext Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ConversionContext();
				}

				return instance;
			}
		}

		public string DecimalSeparator
		{
			get
			{
				return decimalSeparator;
			}
			set
			{
				decimalSeparator = value;
			}
		}

		public NumberUnit [] GetNumberUnits(NumberDimension dimension)
		{
			// A missing dimension yields null from the Hashtable, so it is turned into an
			// exception here.
			NumberUnit [] u = (NumberUnit[])units[dimension];

			if (u == null)
			{
				throw new Exception("Invalid number dimension");
			}
			return u;
		}

		public NumberUnit GetDefaultNumberUnit(NumberDimension dimension)
		{

			NumberUnit[] u = GetNumberUnits(dimension);

			if (dimension == NumberDimension.Length)
			{
				for(int i=0; i<u.Length; i++)
				{
					if (u[i].Unit == unitOfMeasurement)
					{
						return u[i];
					}
				}

				// Reached when no Length unit carries the current number, e.g. after
				// UnitOfMeasurement is set to 9.
				throw new Exception("Invalid UnitOfMeasurement");
			}
			else
			{
				// Array order decides this default, so FontSize gets pt even though its unit
				// numbers run 0, 2, 1.
				return u[0];
			}
		}

		public int UnitOfMeasurement
		{
			get
			{
				return unitOfMeasurement;
			}
			set
			{
				unitOfMeasurement = value;
			}
		}

		protected void CreateContext()
		{
			units  = new Hashtable();
			
			// The factors are counts of each unit in one of the first: 72 pt per inch gives 1/72 ≈
			// 0.01389 inch, and 25.4/72 ≈ 0.3528 mm.
			units[NumberDimension.Length] = new NumberUnit[]
				{
					new NumberUnit(NumberDimension.Length,0,1.0, "pt"),
					new NumberUnit(NumberDimension.Length,1,0.35277777777777775, "mm"),
					new NumberUnit(NumberDimension.Length,2,0.035277777777777776, "cm"),
					new NumberUnit(NumberDimension.Length,3,0.00035277777777777776, "m"),
					new NumberUnit(NumberDimension.Length,4,0.013888888888888888, "inch"),
					new NumberUnit(NumberDimension.Length,5,0.013888888888888888, "\"")
				};

			units[NumberDimension.FontSize] = new NumberUnit[]
				{
					new NumberUnit(NumberDimension.FontSize,0,1.0, "pt"),
					new NumberUnit(NumberDimension.FontSize,2,0.35277777777777775, "mm"),
					new NumberUnit(NumberDimension.FontSize,1,0.08333333333333333, "p")
				};

			units[NumberDimension.Time] = new NumberUnit[]
				{
					new NumberUnit(NumberDimension.Time,0,1.0, "s"),
					new NumberUnit(NumberDimension.Time,1,1000.0, "ms"),
					new NumberUnit(NumberDimension.Time,2,0.01666666666666666666666666666667, "m")
				};

			// 0.017453… is π/180, the radians in one degree.
			units[NumberDimension.Angle] = new NumberUnit[]
				{
					new NumberUnit(NumberDimension.Angle, 0, 1.0, "°"),
					new NumberUnit(NumberDimension.Angle, 1, 0.017453292519943295, "rad")
				};
		}
	}
}
