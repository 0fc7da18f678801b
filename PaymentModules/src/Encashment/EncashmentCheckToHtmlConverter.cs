/*
 * Turns receipt markup into HTML by parsing it as XML and walking the root's direct children.
 * ToHtml(string) wraps the markup in a converter, and each child then goes through GetNodeHtml.
 * GetNodeHtml escapes text nodes; for elements it picks a tag through GetTagBuilder and renders
 * the element's children recursively as the inner HTML. Font elements become paragraphs,
 * barcode elements become images, and any other element keeps its own name.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace PaymentModules.Encashment
{
    internal class EncashmentCheckToHtmlConverter
    {
        private EncashmentCheckToHtmlConverter(string checkData)
        {
            SourceData = checkData;
        }

        public string SourceData { get; protected set; }

        public string ToHtml()
        {
            // Throws XmlException when the markup is not well-formed XML.
            XDocument xDocument = XDocument.Parse(SourceData);
            StringBuilder strBuilder = new StringBuilder();
            if (xDocument.Root != null)
            {
                for (XNode node = xDocument.Root.FirstNode; node != null; node = node.NextNode)
                {
                    strBuilder.AppendLine(GetNodeHtml(node));
                    // Bare text at the top level gets its own line break, since no enclosing tag
                    // separates it from the next node.
                    if (node.NodeType == XmlNodeType.Text)
                    {
                        strBuilder.AppendLine(@"<br/>");
                    }
                }
            }

            return strBuilder.ToString();
        }

        public static string ToHtml(string checkData)
        {
            EncashmentCheckToHtmlConverter converter = new EncashmentCheckToHtmlConverter(checkData);
            return converter.ToHtml();
        }

        public HtmlTagBuilder GetTagBuilder(XNode node)
        {
            // Expects an element node, because GetNodeHtml handles text nodes before calling this.
            XElement element = (XElement)node;
            switch (element.Name.LocalName)
            {
                case "font":
                    {
                        return new HtmlTagBuilder("p");
                    }
                case "barcode":
                    {
                        // Auto-closed so it renders as a self-closing img tag, and any inner HTML
                        // is left out.
                        HtmlTagBuilder barcodeTagBuilder = new HtmlTagBuilder("img") { IsAutoClose = true};
                        barcodeTagBuilder.AddHtmlAttribute("src",
                                                           string.Format("http://barcode.tec-it.com/barcode.ashx?code=" + "Code128&data={0}",
                                                                         element.Value));
                        return barcodeTagBuilder;
                    }
                default:
                    return new HtmlTagBuilder(element.Name.LocalName);
            }
        }

        private string GetAlignClass(XAttribute alignAttribute)
        {
            if (alignAttribute == null)
            {
                return string.Empty;
            }

            switch (alignAttribute.Value)
            {
                case "left":
                    return "text-align: left";
                case "center":
                    return "text-align: center";
                case "right":
                    return "text-align: right";
                default:
                    return string.Empty;
            }
        }

        public string GetNodeHtml(XNode node)
        {
            if (node == null)
            {
                return string.Empty;
            }

            if (node.NodeType == XmlNodeType.Text)
            {
                // ToString on a text node yields XML-escaped text. Spaces become non-breaking so
                // the column padding of the bill rows survives HTML whitespace collapsing.
                return node.ToString().Replace(" ", "&nbsp;");
            }

            HtmlTagBuilder tagBuilder = GetTagBuilder(node);
            XElement element = (XElement)node;
            // Newlines in the children's text become line breaks, so multi-line receipt values keep
            // their rows.
            StringBuilder innerHtml = new StringBuilder();
            for (XNode child = element.FirstNode; child != null; child = child.NextNode)
            {
                innerHtml.Append(GetNodeHtml(child));
            }
            tagBuilder.InnerHtml = innerHtml.ToString().Replace("\n", "<br/>");

            return tagBuilder.ToString();
        }
    }
}
