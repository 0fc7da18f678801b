/*
 * The result of validating a payment: a success flag, a message, a list of named variables, and
 * cache details made of an expiry date and a key. Callers read and write variables by name through
 * the indexers, and VarsStr flattens them into a single name=value; line. Data contract
 * serialization works on the private fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// Объект выходных параметров валидации.
    /// </summary>
    [DataContract(Name="OutValidateArgs", Namespace="")]
    public class OutValidateArgs
    {
        /// <summary>
        /// Written even when false, because EmitDefaultValue keeps its default.
        /// </summary>
        [DataMember]
        private bool validateResult;

        /// <summary>
        /// Message какой-то.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string validateMessage;

        /// <summary>
        /// Результаты валидации.
        /// </summary>
        [DataMember(EmitDefaultValue=false)] 
        private List<Variable> vars;

        [DataMember(EmitDefaultValue = false)]
        private DateTime? cacheExpirationDate;
        [DataMember(EmitDefaultValue = false)]
        private string cacheKeyVars;

        /// <summary>
        /// Результат валидации.
        /// </summary>
        public bool ValidateResult
        {
            get { return validateResult; }
            set { validateResult = value; }
        }

        /// <summary>
        /// Результаты валидации.
        /// </summary>
        public List<Variable> Vars
        {
            get
            {
                return vars;
            }
            set
            {
                vars = value;
            }
        }

        /// <summary>
        /// Message какой-то.
        /// </summary>
        public string ValidateMessage
        {
            get { return validateMessage; }
            set { validateMessage = value; }
        }

        public DateTime? СacheExpirationDate
        {
            get { return cacheExpirationDate; }
            set { cacheExpirationDate = value; }
        }

        public string СacheKeyVars
        {
            get { return cacheKeyVars; }
            set { cacheKeyVars = value; }
        }

        /// <summary>
        /// Конструктор, создающий список переменных.
        /// </summary>
        public OutValidateArgs()
        {
            // DataContractSerializer does not run this constructor, so after XML reading vars is
            // null when its element was absent; ContainsVariable allows for that, but the indexers
            // and VarsStr expect a list.
            validateResult = false;
            vars = new List<Variable>();
        }

        /// <summary>
        /// Возвращает признак наличия в списке переменной с именем varName.
        /// </summary>
        /// <param name="varName">Имя переменной</param>
        /// <returns></returns>
        public bool ContainsVariable(string varName)
        {
            // Uses an exact, case-sensitive name match.
            return ((vars != null) && (vars.Any(variable => variable.Name == varName)));
        }
        
        /// <summary>
        /// Индексатор.
        /// </summary>
        /// <param name="name">Имя переменной.</param>
        /// <returns></returns>
        public object this[string name]
        {
            get
            {
                // Takes the first variable with that name; null is returned both for a missing
                // name and for a stored null value.
                Variable aVariable = Vars.FirstOrDefault(o => o.Name == name);

                if (aVariable == null)
                {
                    return null;
                }

                return aVariable.Value;
            }
            set
            {
                // Updates the first match in place or appends a new variable, so setting never
                // adds a duplicate name.
                Variable aVariable = Vars.FirstOrDefault(o => o.Name == name);

                if (aVariable != null)
                {
                    aVariable.Value = value;
                }
                else
                {
                    Vars.Add(new Variable { Name = name, Value = value });
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as the one-argument indexer; varType is used only when a new
        /// variable is appended, and the getter ignores it.
        /// </summary>
        public object this[string name, VariableType varType]
        {
            get
            {
                Variable aVariable = Vars.FirstOrDefault(o => o.Name == name);

                if (aVariable == null)
                {
                    return null;
                }

                return aVariable.Value;
            }
            set
            {
                Variable aVariable = Vars.FirstOrDefault(o => o.Name == name);

                if (aVariable != null)
                {
                    // An existing variable keeps its VarType; only its value changes.
                    aVariable.Value = value;
                }
                else
                {
                    Vars.Add(new Variable { Name = name, Value = value, VarType = varType});
                }
            }
        }
        
        /// <summary>
        /// Получает строку с параметрами.
        /// </summary>
        public string VarsStr
        {
            get
            {
                var requestString = string.Empty;

                foreach (var variable in Vars)
                {
                    // Reading this property replaces null values in the list with empty strings.
                    if (variable.Value == null)
                    {
                        variable.Value = string.Empty;
                    }

                    // Line breaks are removed, and a value over 1000 characters is cut to its
                    // first 1000 plus "...". Values are not escaped, so a ; or = inside a value is
                    // written as is.
                    var value = variable.Value.ToString().Replace("\r", string.Empty).Replace("\n", string.Empty);
                    if (value.Length > 1000) value = value.Substring(0, 1000)+"...";

                    // Names containing dest_ or check_advertisement anywhere are left out, and
                    // every name must be non-null. For example, a=1, dest_x=2 and b holding x, CR,
                    // LF, y give "a=1;b=xy;".
                    if (!variable.Name.Contains("dest_") && !variable.Name.Contains("check_advertisement"))
                        requestString += string.Format("{0}={1};", variable.Name, value);
                }

                return requestString;
            }
        }
    }
}
