/*
 * Keeps named launch arguments in a dictionary and renders them as one text string to pass to a
 * started process. The constructor stores the first pair and Add stores each further pair, so the
 * string only ever holds pairs given through these two calls.
 */
namespace EventsSender
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Формирует данные о параметрах запуска процесса
    /// </summary>
    public class EventArguments
    {
        #region Свойства
        //Параметры запуска
        private Dictionary<string, string> _arguments;

        private Dictionary<string, string> ParsedArgs
        {
            // Created on first access, so ParsedArgs is never null, even inside the constructor.
            get { return _arguments ?? (_arguments = new Dictionary<string, string>()); }
        }
        #endregion

        #region Методы

        /// <summary>
        /// Формирует данные о параметрах запуска процесса
        /// </summary>
        /// <param name="key">Название аргумента</param>
        /// <param name="value">Значение аргумента</param>
        public EventArguments(string key, string value)
        {
            // Dictionary.Add throws ArgumentNullException for a null key and ArgumentException for
            // a key already present.
            ParsedArgs.Add(key, value);
        }

        /// <summary>
        /// Формирует строку с параметрами для дальнейшей передачи в процес
        /// </summary>
        public string ArgumentString
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                foreach (var pair in ParsedArgs)
                {
                    // Each pair renders as key, '=', value and ';', so the pair
                    // a=1 renders as "a=1;".
                    builder.Append(pair.Key);
                    builder.Append('=');
                    builder.Append(pair.Value);
                    builder.Append(';');
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Добавляет новый параметр в  параметры  запуска
        /// </summary>
        /// <param name="key">Название аргумента</param>
        /// <param name="value">Значение аргумента</param>
        public void Add(string key, string value)
        {
            // A key that was already added, including the one from the constructor, throws
            // ArgumentException.
            ParsedArgs.Add(key, value);
        }

        #endregion
    }
}
