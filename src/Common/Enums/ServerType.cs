/*
 * Enumerates the two server types, with values 0 and 1.
 */
namespace Logistik.Common.Enums
{
    public enum ServerType
    {
        Galbemex,
        Figurator
    }
}
