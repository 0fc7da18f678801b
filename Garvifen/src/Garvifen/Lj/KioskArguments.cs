/*
 * Parses a command's argument string of the form name=value;name=value into a case-insensitive
 * lookup, and defines the exceptions that parsing throws. Setting RawArgs, which the constructor
 * does, reparses immediately. Each pair is passed to the OnValidatingArgs event, whose handlers
 * can abort parsing by setting Exception or drop the pair by setting Skip. The exceptions form a
 * chain from general to token to argument level, each adding the raw string, the bad token, or the
 * name and value.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Garvifen.Lj
{
    public delegate void KioskArgumentsValidatorHandler(object sender, KioskArgumentsValidatorArgs kioskArgumentsValidatorArgs);

    /// <summary>
    /// One instance per parsed pair. A handler reports rejection through Exception or exclusion
    /// through Skip, and the parser reads both after the event returns.
    /// </summary>
    public class KioskArgumentsValidatorArgs : EventArgs
    {
        public string ArgumentName { get; private set; }
        public string ArgumentValue { get; private set; }
        public Exception Exception { set; get; }
        public bool Skip { set; get; }

        public KioskArgumentsValidatorArgs(string argumentName, string argumentValue)
        {
            ArgumentName = argumentName;
            ArgumentValue = argumentValue;
        }

    }

    /// <summary>
    /// RawArgs holds the full argument string when a constructor is given it; otherwise it is null.
    /// </summary>
    public class KioskArgumentsGeneralException : Exception
    {
        public KioskArgumentsGeneralException()
            : base("Общее исключение аргументов возникло")
        {

        }

        public KioskArgumentsGeneralException(string message)
            : base(message)
        {
        }

        public KioskArgumentsGeneralException(string message, string rawargs) : base(message)
        {
            RawArgs = rawargs;
        }

        public KioskArgumentsGeneralException(Exception innerException) : base("Общее исключение аргументов возникло", innerException)
        {
        }

        public KioskArgumentsGeneralException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public KioskArgumentsGeneralException(string message, string rawargs, Exception innerException): base(message, innerException)
        {
            RawArgs = rawargs;
        }

        public string RawArgs { get; private set; }
    }

    /// <summary>
    /// Token is the single name=value fragment that failed.
    /// </summary>
    public class KioskArgumentsTokenException : KioskArgumentsGeneralException
    {
        public KioskArgumentsTokenException(string message, string rawArgs, string token) : base(message, rawArgs)
        {
            Token = token;
        }

        public KioskArgumentsTokenException(string rawArgs, string token) : this("Неверный токен среди аргументов", rawArgs, token)
        {
        }

        public KioskArgumentsTokenException(string message, string rawArgs, string token, Exception innerException) : base(message, rawArgs, innerException)
        {
            Token = token;
        }

        public KioskArgumentsTokenException(string rawArgs, string token, Exception innerException) : this("Неверный токен среди аргументов", rawArgs, token, innerException)
        {
        }
        
        public string Token { get; private set; }
    }

    /// <summary>
    /// Adds the lowercased name and trimmed value of the pair that failed.
    /// </summary>
    public class KioskArgumentsArgsException : KioskArgumentsTokenException
    {
        public KioskArgumentsArgsException(string mesasge, string rawArgs, string token, string argumentName, string argumentValue) : base(mesasge, rawArgs, token)
        {
            ArgumentName = argumentName;
            ArgumentValue = argumentValue;
        }

        public KioskArgumentsArgsException(string rawArgs, string token, string argumentName, string argumentValue) : this("Неверный токен среди аргументов", rawArgs, token, argumentName, argumentValue)
        {
        }

        public KioskArgumentsArgsException(string mesasge, string rawArgs, string token, string argumentName, string argumentValue, Exception innerException) : base(mesasge, rawArgs, token, innerException)
        {
            ArgumentName = argumentName;
            ArgumentValue = argumentValue;
        }

        /// <summary>
        /// Used when no raw string or token is available; both stay null.
        /// </summary>
        public KioskArgumentsArgsException(string message, string argumentName, string argumentValue, Exception innerException) : this(message, null, null, argumentName, argumentValue, innerException)
        {
        }

        public KioskArgumentsArgsException(string rawArgs, string token, string argumentName, string argumentValue, Exception innerException) : this("Неверный токен среди аргументов", rawArgs, token, argumentName, argumentValue, innerException)
        {
        }

        public string ArgumentName { get; private set; }
        public string ArgumentValue { get; private set; }
    }

    public class KioskArguments
    {
        public KioskArguments(string _rawArgs)
        {
            RawArgs = _rawArgs;
        }

        string _rawArg;
        /// <summary>
        /// The setter reparses on every assignment, so a handler subscribed after construction only
        /// sees pairs parsed by a later assignment.
        /// </summary>
        public string RawArgs {
            get
            {
                return _rawArg;
            }
            set
            {
                _rawArg = value;
                ParseRawArgs();
            }
        }

        Dictionary<string, string> parsedArgs;

        /// <summary>
        /// Example: " Mode = a ;; Comment=x" gives keys mode and comment with values a and x, and
        /// the empty segment is dropped. A null string throws from Split.
        /// </summary>
        protected virtual void ParseRawArgs()
        {
            var tokens = _rawArg.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            // A fresh dictionary is made before parsing, so a failure partway leaves only the
            // pairs parsed so far.
            parsedArgs = new Dictionary<string, string>();
            foreach (var token in tokens)
            {
                // Empty pieces are removed, so "a=" and "=b" each give one part and "a=b=c" gives
                // three; all of these are rejected.
                var argPair = token.Split(new char[] {'='}, StringSplitOptions.RemoveEmptyEntries);
                if (argPair.Length != 2)
                {
                    throw new KioskArgumentsTokenException("Формат пары аргументов должен быть <Имя>=<Значение>",_rawArg, token);
                }
                // Names are trimmed and lowercased, which makes lookups case-insensitive; values
                // keep their case.
                var argName = argPair[0].Trim().ToLower();
                var argValue = argPair[1].Trim();
                var validateArguments = new KioskArgumentsValidatorArgs(argName,argValue);
                OnValidateArgument(validateArguments);
                if (validateArguments.Exception != null)
                {
                    throw validateArguments.Exception;
                }

                if (!validateArguments.Skip)
                {
                    try
                    {
                        // A repeated name, even one differing only in case, makes Add throw, and
                        // that exception is wrapped with the raw string, token, name and value.
                        parsedArgs.Add(argName, argValue);
                    }
                    catch (Exception ex)
                    {
                        throw new KioskArgumentsArgsException("Исключение при добавлении пары аргументов во внутреннюю коллекцию",RawArgs,token,argName, argValue, ex);
                    }
                }
            }
        }
        public virtual string this[String name]
        {
            get
            {
                try
                {
                    // The lookup name is lowercased to match the stored keys. A missing name, or a
                    // null one, returns null instead of throwing.
                    return parsedArgs[name.ToLower()];
                }
                catch(Exception)
                {
                    return null;
                }
            }
        }

        public virtual string this[int index]
        {
            get
            {
                try
                {
                    // An index past the end makes First throw and returns null. A negative index
                    // behaves like zero because Skip ignores it.
                    var pair = parsedArgs.Skip(index).First();
                    return pair.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public event KioskArgumentsValidatorHandler OnValidatingArgs;
        /// <summary>
        /// Raises the event only when a handler is attached; with none, every pair is kept.
        /// </summary>
        private void OnValidateArgument(KioskArgumentsValidatorArgs kioskArgumentsValidatorArgs)
        {
            if (OnValidatingArgs != null)
            {
                OnValidatingArgs(this, kioskArgumentsValidatorArgs);
            }
        }

    }
}
