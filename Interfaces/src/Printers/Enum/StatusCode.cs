/*
 * Result codes for commands sent to a printer, numbered from 0 for success up to 9.
 */
namespace Interfaces.Printers.Enum
{
    /// <summary>
    /// Состояния обработки команд
    /// </summary>
    public enum StatusCode
    {
        // Все хорошо
        StatusOK         = 0x0,
        StatusError = 0x9,
       
        // Ошибка открытия COM-порта
        StatusOpenError  = 0x1,
        
        // Ошибка чтения
        StatusReadError  = 0x2,
        
        // Ошибка записи
        StatusWriteError =0x3,

        // Ответ не получен
        StatusNotFound   = 0x4,
        StatusTimeout = 0x4,

        // Ответ получен, но не соответствует требованиям (пустой, слишком короткий и т.п.)
        StatusSyntaxError= 0x5,

        // Ошибка CRC
        StatusCrcError   = 0x6,

        // Недопустимое значение или примитив принтера
        StatusInvalidParam = 0x7,
        // Ошибка закрытия порта
        ClosePortError = 0x8
    }
}
