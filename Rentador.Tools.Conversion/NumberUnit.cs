namespace Rentador.Tools.Conversion
{
	/// <summary>
	/// One entry of a unit table: Factor is how many of this unit equal one base unit.
	/// </summary>
	public class NumberUnit
	{
		protected NumberDimension dimension;
		protected int unit;
		protected double factor;
		protected string symbol;

		public NumberUnit(NumberDimension dimension, int unit, double factor, string symbol)
		{
			this.dimension = dimension;
			this.unit = unit;
			this.factor = factor;
			this.symbol = symbol;
		}

		public int Unit
		{
			get
			{
				return unit;
			}
		}

		public double Factor
		{
			get
			{
				return factor;
			}
		}

		public string Symbol
		{
			get
			{
				return symbol;
			}
		}
	}
}
