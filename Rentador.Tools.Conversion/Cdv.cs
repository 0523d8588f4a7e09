namespace Rentador.Tools.Conversion
{
	/// <summary>
	/// Check digits.
	/// </summary>
	public static class Cdv
	{
		/// <summary>
		/// The text, then random, then a check digit: the digits weighted 9, 7, 3, 1 from the left
		/// (other characters skipped), and the check digit makes the weighted sum a multiple of 10.
		/// </summary>
		public static string StickerNumber(string text, int random)
		{
			string number = text + random;
			int[] weights = { 9, 7, 3, 1 };
			int sum = 0;
			int position = 0;
			foreach (char c in number)
			{
				if (char.IsDigit(c))
				{
					sum += (c - '0') * weights[position++ % weights.Length];
				}
			}
			return number + (10 - sum % 10) % 10;
		}
	}
}
