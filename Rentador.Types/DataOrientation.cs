/*
 * Marks whether data flows in as input or out as output.
 */
namespace Rentador.Types
{
    public enum DataOrientation
    {
        Input,
        Output
    }
}
