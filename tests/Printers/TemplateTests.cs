// Receipt templates: CheckPrint walking a template onto a printer (each tag, placeholders, loops,
// conditions, the printer chosen) and XmlCheckPrint rendering one to text.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Moq;
using PrintersManager;
using Xunit;

namespace Tests.Printers
{
    public class TemplateTests
    {
        /// <summary>
        /// What a printer was asked to do, one entry a call; text carries the styles it was
        /// printed with, e.g. "[b center 24]Sum".
        /// </summary>
        private readonly List<string> printed = new List<string>();

        private Mock<IPrinter> Printer(string name, PrinterState state = PrinterState.PrinterStateOnline)
        {
            var printer = new Mock<IPrinter>();
            printer.SetupProperty(p => p.FontSettings, new FontSettings());
            printer.SetupProperty(p => p.PrinterTextAsImage);
            printer.Setup(p => p.PrinterState).Returns(state);
            printer.Setup(p => p.PrintText(It.IsAny<string>(), It.IsAny<bool>())).Callback<string, bool>((text, lf) => printed.Add(name + Style(printer.Object.FontSettings) + text));
            printer.Setup(p => p.PrintBarcode(It.IsAny<string>())).Callback<string>(text => printed.Add(name + "barcode:" + text));
            printer.Setup(p => p.PrintQrCode(It.IsAny<string>())).Callback<string>(text => printed.Add(name + "qr:" + text));
            printer.Setup(p => p.FullCuttingPaper()).Callback(() => printed.Add(name + "cut"));
            return printer;
        }

        private static string Style(FontSettings font)
        {
            var styles = new List<string>();
            if (font.Bold) styles.Add("b");
            if (font.Italic) styles.Add("i");
            if (font.Underline) styles.Add("u");
            if (font.AlignType != AlignType.AlignTypeLeft) styles.Add(font.AlignType == AlignType.AlignTypeCenter ? "center" : "right");
            if (font.CharSize != 12) styles.Add(font.CharSize.ToString());
            if (font.Font != 0) styles.Add("font" + font.Font);
            if (font.CharSpacing != 0) styles.Add("space" + font.CharSpacing);
            return styles.Count == 0 ? "" : "[" + string.Join(" ", styles) + "]";
        }

        private static StringDictionary Parameters(params string[] pairs)
        {
            var result = new StringDictionary();
            for (var i = 0; i < pairs.Length; i += 2)
                result[pairs[i]] = pairs[i + 1];
            return result;
        }

        private void Print(string template, StringDictionary parameters, params Mock<IPrinter>[] printers)
        {
            new CheckPrint().PrintCheck(printers.Select(p => p.Object).ToList(), template, parameters, false);
        }

        [Fact]
        public void TagsStyleTheirOwnTextAndPlaceholdersAreFilled()
        {
            Print("<check><font name=\"B\" align=\"center\" size=\"24\"><b>Sum %sum% UAH</b> %missing%</font><br/>" +
                  "<i>i</i><u>u</u><charspace value=\"3\">s</charspace><font align=\"right\">r</font>" +
                  "<barcode>%code%</barcode><qrcode>q%sum%</qrcode>after<cut_paper/></check>",
                Parameters("sum", "100", "code", "0305"), Printer(""));

            Assert.Equal(new[]
            {
                "[b center 24 font1]Sum 100 UAH", "[center 24 font1] %missing%", "[24]" + Environment.NewLine, "[i]i", "[u]u", "[space3]s",
                "[right]r", "barcode:0305", "qr:q100", "after", "cut"
            }, printed);
        }

        [Fact]
        public void LoopsRepeatTheirBodyAndConditionsChooseWithTheCounter()
        {
            Print("<check><for start_value=\"0\" end_value=\"%count%\">" +
                  "<is_equal value1=\"%paid[i]%\" value2=\"yes\">paid %name[i]%;</is_equal>" +
                  "<is_not_equal value1=\"%paid[i]%\" value2=\"yes\">due %name[i]%;</is_not_equal></for>" +
                  "<is_equal value1=\"%absent%\" value2=\"\">no value</is_equal></check>",
                Parameters("count", "3", "paid0", "yes", "name0", "gas", "name1", "water", "paid2", "yes", "name2", "rent"), Printer(""));

            Assert.Equal(new[] { "paid gas;", "due water;", "paid rent;", "no value" }, printed);

            // The line break after a condition that failed on one pass still prints on the next.
            printed.Clear();
            Print("<check><for start_value=\"0\" end_value=\"3\"><is_equal value1=\"%paid[i]%\" value2=\"yes\">paid %name[i]%;</is_equal>\n" +
                  "<is_not_equal value1=\"%paid[i]%\" value2=\"yes\">due %name[i]%;</is_not_equal></for></check>",
                Parameters("paid0", "yes", "name0", "gas", "name1", "water", "paid2", "yes", "name2", "rent"), Printer(""));
            var n = Environment.NewLine;
            Assert.Equal(new[] { "paid gas;", n, "due water;", "paid rent;", n }, printed);
        }

        [Fact]
        public void TemplateChoosesThePrinterAndOnlyAReadyOneIsUsed()
        {
            var first = Printer("1:");
            var second = Printer("2:");
            Print("<check printer=\"1\">a</check>", Parameters(), first, second);
            Print("<check printer=\"5\">b</check>", Parameters(), first, second);
            new CheckPrint().PrintCheck(new List<IPrinter> { first.Object, second.Object }, "<check>c</check>", Parameters(), true, true);
            Assert.Equal(new[] { "2:a", "1:b", "2:c", "2:cut" }, printed);

            Assert.Throws<InvalidOperationException>(() => Print("<check>d</check>", Parameters(), Printer("3:", PrinterState.PrinterStateOffline)));
            Assert.Throws<InvalidOperationException>(() => Print("<check>e</check>", Parameters()));
            new CheckPrint().PrintCheck(new List<IPrinter> { Printer("4:", PrinterState.PrinterStateOffline).Object }, "<check>f</check>", Parameters(), false, false, false);
            Assert.Equal("4:f", printed.Last());
        }

        [Fact]
        public void TypeImagePrintsThisReceiptAsImageOnly()
        {
            var printer = Printer("");
            var asImage = new List<bool>();
            printer.Setup(p => p.PrintText(It.IsAny<string>(), It.IsAny<bool>())).Callback(() => asImage.Add(printer.Object.PrinterTextAsImage));

            Print("<check type=\"image\">x</check>", Parameters(), printer);

            Assert.Equal(new[] { true }, asImage);
            Assert.False(printer.Object.PrinterTextAsImage);
        }

        [Fact]
        public void XmlCheckPrintRendersLoopsAndParametersToText()
        {
            var check = new XmlCheckPrint();
            check.PrintCheck(null, "<check>%title%<for start_value=\"1\" end_value=\"%count%\">[%item[i]%:%price[i]%]</for>%missing%.</check>",
                Parameters("title", "Bill", "count", "3", "item1", "gas", "price1", "5", "item2", "rent", "price2", "7"), false);

            var n = Environment.NewLine;
            Assert.Equal("<check>Bill[gas:5]" + n + "[rent:7]" + n + ".</check>", check.Text);
            Assert.Null(check.DigitalSignature);
        }

        [Fact]
        public void XmlCheckPrintInsertsValuesAsTheyAreAndExpandsNestedLoops()
        {
            var check = new XmlCheckPrint();
            check.PrintCheck(null, "<check>Tax 1% <for start_value=\"1\" end_value=\"2\">[%item[i]%:%price[i]%]</for></check>",
                Parameters("item1", "20%", "price1", "5%"), false);
            var n = Environment.NewLine;
            Assert.Equal("<check>Tax 1% [20%:5%]" + n + "</check>", check.Text);

            check.PrintCheck(null, "<check><for start_value=\"0\" end_value=\"2\">%row[i]%:<for start_value=\"0\" end_value=\"2\">[i]</for></for></check>",
                Parameters("row0", "A", "row1", "B"), false);
            Assert.Equal("<check>A:0" + n + "1" + n + n + "B:0" + n + "1" + n + n + "</check>", check.Text);
        }
    }
}
