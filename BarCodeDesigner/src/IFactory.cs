/*
 * Creates an object of type T from a cassette.
 */
using Garvifen.Common.BusinessObjects;

namespace BarCodeDesigner
{
    public interface IFactory<out T>
    {
        T Create(Cassette cassette);
    }
}
