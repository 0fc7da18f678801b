/*
 * Renders a receipt template to text with its parameters filled in, without using a printer.
 * PrintCheck ignores the printer arguments, stores the parameters and runs ReplaceParameters.
 * ReplaceParameters expands for blocks by repeating their bodies and replaces every %name%
 * placeholder in one pass, so inserted values are not scanned again. Last, it signs the text and
 * inserts the signature where an empty signature tag stood. The result is kept in Text, the
 * signed text in UnsignedPart and the Base64 signature in DigitalSignature.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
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
        /// Match from an opening for tag to its balancing closing tag, across line breaks.
        /// </summary>
        private const string ForPattern = "<for (?:(?!<for |</for>)[\\s\\S]|<for (?<open>)|</for>(?<-open>))*(?(open)(?!))</for>";
        /// <summary>
        /// Shortest run between two percent signs on one line that does not reach into a for tag.
        /// </summary>
        private const string ParameterPattern = "%(?:(?!<for ).)+?%";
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
        /// Заменить параметры в строке
        /// </summary>
        /// <param name="input">строка для обработки</param>
        private string ReplaceParameters(string input)
        {
            // Loops and placeholders are replaced in one pass, so inserted values are not scanned
            // again; names with no parameter become empty strings.
            input = Regex.Replace(input, ForPattern + "|" + ParameterPattern,
                match => match.Value.StartsWith("<for ", StringComparison.Ordinal) ? ForMatchEvaluator(match) : ValueMatchEvaluator(match));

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
        /// Expands one loop body for counter index. Nested loops, placeholders and the remaining
        /// [i] are replaced in one pass, so inserted values are not scanned again; [i] inside a
        /// placeholder is replaced first, e.g. %price[i]% at index 2 reads parameter price2.
        /// </summary>
        private string ReplaceParameters(string input, int index)
        {
            return Regex.Replace(input, ForPattern + "|" + ParameterPattern + "|\\[i\\]", match =>
                match.Value.StartsWith("<for ", StringComparison.Ordinal) ? ForMatchEvaluator(match)
                : match.Value == "[i]" ? index.ToString()
                : GetParameterValue(match.Value.Replace("[i]", index.ToString())));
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
