namespace Rentador.Tools.Conversion
{
	/// <summary>
	/// Length, FontSize, Time and Angle have unit tables of their own. Scale, MM and PT read the
	/// length table, DEGREE the angle table; they differ only in the unit of a bare number.
	/// </summary>
	public enum NumberDimension
	{
		Length,
		FontSize,
		Time,
		Angle,
		Scale,
		MM,
		PT,
		DEGREE
	}
}
