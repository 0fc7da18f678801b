/*
 * Renders a receipt template to text with its parameters filled in, without using a printer.
 * PrintCheck ignores the printer arguments, stores the parameters and runs ReplaceParameters.
 * ReplaceParameters first expands for blocks by repeating their bodies, then replaces every %name%
 * placeholder. Last, it signs the text and inserts the signature where an empty signature tag
 * stood. The result is kept in Text, the signed text in UnsignedPart and the Base64 signature in
 * DigitalSignature.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DigitalSignatureProvider.Interfaces;
using Interfaces.Printers;
using Utilities;

namespace PrintersManager
{
    public class XmlCheckPrint : CheckPrint, IXmlCheckPrint
    {
        /// <summary>
        /// Lazy match from an opening for tag to the nearest closing tag, across line breaks.
        /// </summary>
        private const string ForPattern = "<for [\\s\\S]+?</for>";
        /// <summary>
        /// Shortest run between two percent signs.
        /// </summary>
        private const string ParameterPattern = "%.+?%";
        /// <summary>
        /// A double-quoted attribute value, used to read loop bounds.
        /// </summary>
        private const string BracesPattern = "\"(.+?)?\"";
        private const string SignaturePattern = "<signature/>";
        private const string SignatureTag = "<signature>*</signature>";

        private StringDictionary _checkParameters;

        public string Text { get; set; }

        public string UnsignedPart { get; set; }

        public override string DigitalSignature { get; protected set; }

        public override void PrintCheck(List<IPrinter> localPrinters, string printData, StringDictionary parameters,
                                        bool fullCutt, bool useSecondPrinter = false, bool checkPrinterState = true,
                                        bool isEncashment = false)
        {
            _checkParameters = parameters;
            var text = ReplaceParameters(printData);
            Text = text;
        }

        /// <summary>
        /// Обработать FOR
        /// </summary>
        /// <param name="input">входная строка</param>
        /// <returns>обработанная строка</returns>
        private string ReplaceForMatches(string input)
        {
            return Regex.Replace(input, ForPattern, ForMatchEvaluator);
        }

        /// <summary>
        /// Заменить параметры в строке
        /// </summary>
        /// <param name="input">строка для обработки</param>
        private string ReplaceParameters(string input)
        {
            if (Regex.IsMatch(input, ForPattern))
            {
                input = ReplaceForMatches(input);
            }
            // Placeholders left after loop expansion are replaced; names with no parameter become
            // empty strings.
            input = Regex.Replace(input, ParameterPattern, ValueMatchEvaluator);

            if (input.Contains(SignaturePattern))
            {
                // The position is taken after substitution, so the signature tag lands where the
                // empty tag was in the final text, and the signed text excludes the tag.
                var signatureIndex = input.IndexOf(SignaturePattern, StringComparison.Ordinal);
                input = input.Remove(signatureIndex, SignaturePattern.Length);
                UnsignedPart = input;
                input = ReplaceSignatureMatch(input, signatureIndex);
            }

            return input;
        }

        private string ReplaceSignatureMatch(string input, int insertPosition)
        {
            var signature = Convert.ToBase64String(DependencyManager.Resolve<IDigitalSignatureProvider>().Sign(input));
            DigitalSignature = signature;
            var tag = SignatureTag.Replace("*", signature);
            input = input.Insert(insertPosition, tag);
            return input;
        }

        /// <summary>
        /// Expands one loop body for counter index. First, [i] inside placeholders is replaced,
        /// e.g. %price[i]% at index 2 reads parameter price2. Then the remaining [i] in the body
        /// become the number, and each distinct placeholder is replaced once.
        /// </summary>
        private string ReplaceParameters(string input, int index)
        {
            if (Regex.IsMatch(input, ForPattern))
            {
                input = ReplaceForMatches(input);
            }
            var matches = Regex.Matches(input, ParameterPattern);
            var dict = new Dictionary<string, string>();
            foreach (Match match in matches)
            {
                var parameter = match.Value;
                parameter = parameter.Replace("[i]", index.ToString());
                if (!dict.ContainsKey(parameter))
                {
                    dict.Add(parameter, GetParameterValue(parameter));
                }
            }
            input = input.Replace("[i]", index.ToString());
            input = dict.Aggregate(input, (current, pair) => current.Replace(pair.Key, pair.Value));

            return input;
        }

        /// <summary>
        /// Получить заменяющую строку
        /// </summary>
        private string ValueMatchEvaluator(Match match)
        {
            var key = match.Value.Replace("%", string.Empty);
            return GetParameterValue(key);
        }

        private string GetParameterValue(string key)
        {
            key = key.Replace("%", string.Empty);
            if (_checkParameters.ContainsKey(key))
            {
                return _checkParameters[key];
            }
            return string.Empty;
        }

        /// <summary>
        /// Дублирование строк в цикле
        /// </summary>
        private string ForMatchEvaluator(Match match)
        {
            // The opening tag is cut out up to its first '>' and its placeholders are filled. The
            // first two quoted values are taken as start and end, so start_value must come before
            // end_value; non-numeric values give 0.
            var forOpenTagValue = match.Value.Substring(0, match.Value.IndexOf(">", StringComparison.InvariantCulture) + 1);
            var startEndTuple = Regex.Matches(ReplaceParameters(forOpenTagValue), BracesPattern);

            var firstItem = startEndTuple[0].Value;
            var secondItem = startEndTuple[1].Value;
            
            int start;
            int.TryParse(firstItem.Substring(1, firstItem.Length - 2), out start);
            
            int end;
            int.TryParse(secondItem.Substring(1, secondItem.Length - 2), out end);
            
            // The body lies between the opening tag and the six characters of the closing tag;
            // e.g. bounds 0 and 2 append it twice, with [i] as 0 and then 1, each followed by a
            // line break.
            var bodyContent = match.Value.Substring(forOpenTagValue.Length, match.Value.Length - 6 - forOpenTagValue.Length);

            var result = new StringBuilder();
            for (var i = start; i < end; i++)
            {
                result.AppendLine(ReplaceParameters(bodyContent, i));
            }
            return result.ToString();
        }
    }
}
