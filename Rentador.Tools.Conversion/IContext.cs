namespace Rentador.Tools.Conversion
{
	/// <summary>
	/// The unit tables and the decimal separator that NumberConversion reads.
	/// </summary>
	public interface IContext
	{
		string DecimalSeparator { get; }

		NumberUnit [] GetNumberUnits(NumberDimension dimension);

		NumberUnit GetDefaultNumberUnit(NumberDimension dimension);
	}
}
