/*
 * Builds an HTML tag as a string from a name, CSS classes, attributes and inner HTML. Callers set
 * these first and then call ToString. ToString emits either a self-closing tag, or an opening tag,
 * the inner HTML on its own line and a closing tag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PaymentModules.Encashment
{
    internal class HtmlTagBuilder
    {
        private readonly string tagName;
        private readonly HashSet<string> cssClasses = new HashSet<string>();
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public HtmlTagBuilder(string tagName)
        {
            this.tagName = tagName;
        }
        
        public string InnerHtml { get; set; }
        public bool IsAutoClose { get; set; }

        public void AddCssClass(string cssClass)
        {
            cssClasses.Add(cssClass);
        }
        
        public void AddHtmlAttribute(string key, string value)
        {
            // A repeated key is appended with a semicolon rather than replaced, so style values
            // accumulate: adding style "a" and then "b" gives "a;b".
            if (attributes.ContainsKey(key))
            {
                string currVal = attributes[key];
                attributes[key] = string.Format("{0};{1}", currVal, value);
            }
            else
            {
                attributes[key] = value;
            }
        }

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendFormat("<{0}", tagName);

            if (cssClasses.Any())
            {
                // Each class is followed by a space, so a single class x gives class="x ".
                strBuilder.AppendFormat(" class=\"{0}\"",
                                        cssClasses.Aggregate(string.Empty, (s, e) => s + e + " "));
            }

            if (attributes.Any())
            {
                foreach (var keyValuePair in attributes)
                {
                    strBuilder.AppendFormat(" {0}=\"{1}\"", keyValuePair.Key, keyValuePair.Value);
                }
            }
                                    
            // When this is set, InnerHtml is never emitted.
            if (IsAutoClose)
            {
                strBuilder.Append(@"/>");
            }
            else
            {
                strBuilder.Append(@">");
                // AppendLine puts a newline after the inner HTML, before the closing tag.
                strBuilder.AppendLine(InnerHtml);
                strBuilder.AppendFormat(@"</{0}>", tagName);
            }

            return strBuilder.ToString();
        }
    }
}
