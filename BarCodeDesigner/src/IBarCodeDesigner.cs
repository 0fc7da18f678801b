/*
 * Contract for turning a cassette into a barcode string.
 */
using Garvifen.Common.BusinessObjects;

namespace BarCodeDesigner
{
    public interface IBarCodeDesigner
    {
        /// <summary>
        /// Создает штрих-код из переданного объекта.
        /// </summary>
        /// <param name="moneyBag">Касеты для постановки штрих-кода</param>
        string MakeBarCode(Cassette moneyBag);
    }
}
