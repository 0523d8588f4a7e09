/*
 * Two delegate signatures, for getting and setting a value, both taking PropertyEventArgs.
 */
namespace Rentador.Types
{
    public delegate void GetValueEventHandler(object sender, PropertyEventArgs e);

    public delegate void SetValueEventHandler(object sender, PropertyEventArgs e);
}
