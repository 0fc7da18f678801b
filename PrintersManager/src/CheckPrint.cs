/*
 * Walks a receipt template parsed as XML and sends it, node by node, to one of the given printers.
 * PrintCheck chooses the printer, sets the text-as-image mode and calls PrintElement on the root
 * element. PrintElement recurses through the tree. Tags change the printer's FontSettings, print
 * line breaks, barcodes or QR codes, cut paper, repeat their children in a loop, or print them
 * only when a condition holds. Text nodes get %name% placeholders filled from the parameter
 * dictionary. The fields _printer, _parameters, _printData and the loop counter _iteratorValue are
 * shared by the whole recursion, so PrintCheck sets them before the first element is printed; a
 * signature tag is filled by rendering the same template to text through XmlCheckPrint and signing
 * that text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Xml;
using DigitalSignatureProvider.Interfaces;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Printers.Other;
using SettingsConfig;
using Utilities;

namespace PrintersManager
{
    /// <summary>
    /// Этот класс отвечает за печать данных на печатающие устройства
    /// </summary>
    public class CheckPrint : ICheckPrint
    {
        /// <summary>
        /// Printer chosen by PrintCheck for the current receipt; every PrintElement call writes to
        /// it and changes its FontSettings.
        /// </summary>
        private IPrinter _printer;

        /// <summary>
        /// Placeholder values for the current receipt, keyed by name without the percent signs;
        /// read by text nodes, loop bounds and comparisons.
        /// </summary>
        private StringDictionary _parameters;

        /// <summary>
        /// Read only for the encashment text-as-image setting in PrintCheck.
        /// </summary>
        private readonly SettingsManager _settingsManager = DependencyManager.Resolve<SettingsManager>();

        /// <summary>
        /// Строка с печатаемыми данными
        /// </summary>
        private string _printData;

        /// <summary>
        /// Отступ до барьера
        /// </summary>
        private int _iteratorValue;

        public CheckPrint()
        {
            _printer = null;
            _parameters = null;
        }

        /// <summary>
        /// Set while printing an empty signature element, to the Base64 signature printed in it.
        /// </summary>
        public virtual string DigitalSignature { get; protected set; }

        public virtual void PrintCheck(List<IPrinter> localPrinters, string printData,
                                       StringDictionary parameters, bool fullCutt,
                                       bool useSecondPrinter = false, bool checkPrinterState = true,
                                       bool isEncashment = false)
        {
            // Whitespace is preserved because whitespace nodes between elements are printed as
            // line breaks; with a null XmlResolver no external resources are fetched while
            // loading, and LoadXml throws XmlException on malformed templates.
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            _printData = printData;
            doc.LoadXml(printData);
            if (doc.DocumentElement == null)
            {
                throw new InvalidOperationException("Чек не содержит корневого элемента!");
            }

            var printerNumber = 0;
            // A missing or non-numeric printer attribute leaves printerNumber at 0.
            int.TryParse(GetAttrValue(doc.DocumentElement, "printer"), out printerNumber);
            // useSecondPrinter replaces the template's index with 1; an index past the end falls
            // back to the first printer, e.g. printer="2" with two printers gives the first one,
            // and an empty list gives null.
            _printer = localPrinters.ElementAtOrDefault(useSecondPrinter ? 1 : printerNumber) ??
                       localPrinters.FirstOrDefault();

            _parameters = parameters;

            if (_printer == null)
            {
                throw new InvalidOperationException("Принтер для печати не найден!");
            }

            // With checkPrinterState false the receipt is sent whatever state the printer reports.
            if (checkPrinterState)
            {
                // Если состояние принтера не позволяет распечатать чек
                if (_printer.PrinterState != PrinterState.PrinterStateOnline)
                {
                    throw new InvalidOperationException(
                        String.Format("Печать чека. Статус принтера {0} не позволяет распечатать чек",
                                      Enum.GetName(_printer.PrinterState.GetType(), _printer.PrinterState)));
                }
            }
            
            // Запоминаем состояние свойства "Печать текста как образ"
            var precTextAsImage = _printer.PrinterTextAsImage;

            // Устанавливаем печать текста в виде образа
            if (GetAttrValue(doc.DocumentElement, "type") == "image")
            {
                _printer.PrinterTextAsImage = true;
            }

            if (isEncashment)
            {
                // For encashment receipts the configured setting replaces both the printer's own
                // mode and any type="image" from the template.
                _printer.PrinterTextAsImage = _settingsManager.Settings.PrintersSettings.EncashmentCheckPrintAsImage;
            }
                
            // The whole tree is printed before the print parameters are reset and the optional
            // full cut is made.
            PrintElement(doc.DocumentElement);
            _printer.ResetPrintParams();

            if (fullCutt)
            {
                _printer.FullCuttingPaper();
            }
            // Restores the mode saved before the template changed it, so the setting applies only
            // to this receipt.
            _printer.PrinterTextAsImage = precTextAsImage;
        }

        /// <summary>
        /// Prints one node and then its children, restoring afterwards the font settings captured
        /// here, so a tag affects only its own subtree; e.g. &lt;b&gt;Total&lt;/b&gt; prints Total
        /// in bold and later text returns to the earlier Bold value. Loop, condition and cut
        /// elements handle their children themselves, which is why the final child loop skips them.
        /// </summary>
        private void PrintElement(XmlNode element)
        {
            // Получаем текущие шрифты
            var precFont = _printer.FontSettings.Font;
            var precAlign = _printer.FontSettings.AlignType;

            var precIntervalBetweenChar = _printer.FontSettings.CharSpacing;

            var precUnderline = _printer.FontSettings.Underline;
            var precBold = _printer.FontSettings.Bold;
            var precItalic = _printer.FontSettings.Italic;
            var precBarcode = _printer.FontSettings.Barcode;

            var precCharSize = _printer.FontSettings.CharSize;
            // Устанавливаем параметры печати и печатаем в зависмости от тега
            switch (element.NodeType)
            {
                case XmlNodeType.Element:
                {
                    // Действия в зависимости от названия тега
                    switch (element.Name.ToLower())
                    {
                        case "font":
                        {
                            // Attribute names are matched case-insensitively; unknown attributes
                            // are ignored and a non-numeric size keeps the current size.
                            foreach (XmlAttribute attr in element.Attributes)
                            {
                                switch (attr.Name.ToLower())
                                {
                                    case "name":
                                    {
                                        _printer.FontSettings.Font = attr.Value.ToFont();
                                        break;
                                    }
                                    case "align":
                                    {
                                        _printer.FontSettings.AlignType = attr.Value.ToAlignType();
                                        break;
                                    }
                                    case "size":
                                    {
                                        int size;
                                        if (int.TryParse(attr.Value, out size))
                                        {
                                            _printer.FontSettings.CharSize = size;
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                        case "charspace":
                        {
                            // Here the attribute name is case-sensitive, and a value that is not
                            // an integer makes Convert.ToInt32 throw.
                            foreach (XmlAttribute attr in element.Attributes)
                            {
                                switch (attr.Name)
                                {
                                    case "value":
                                        {
                                            _printer.FontSettings.CharSpacing = Convert.ToInt32(attr.Value);
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                        case "br":
                        {
                            // The new line takes the size of the nearest preceding font element so
                            // its height matches the line before it.
                            SetFontSize(element);

                            _printer.PrintText(Environment.NewLine);
                            break;
                        }
                        case "b":
                        {
                            _printer.FontSettings.Bold = true;
                            break;
                        }
                        case "i":
                        {
                            _printer.FontSettings.Italic = true;
                            break;
                        }
                        case "u":
                        {
                            _printer.FontSettings.Underline = true;
                            break;
                        }
                        case "barcode":
                        {
                            // Only sets a flag: the next text node is printed as a barcode and the
                            // flag is then cleared, so one text is encoded.
                            _printer.FontSettings.Barcode = true;
                            break;
                        }
                        case "qrcode":
                            {
                                // Works like barcode: the next text node becomes a QR code and
                                // clears the flag.
                                _printer.FontSettings.QrCode = true;
                                break;
                            }
                        case "cut_paper":
                        {
                            // Cuts immediately and then blocks the calling thread for one second;
                            // children of cut_paper are never printed.
                            _printer.FullCuttingPaper();
                            Thread.Sleep(1000);
                            break;
                        }
                        // Цикл с барьером
                        case "for":
                        {
                            // Задаем начало и конец цикла
                            var st = element.Attributes["start_value"].Value;
                            var en = element.Attributes["end_value"].Value;
                            // A bound containing a percent sign is a parameter name, e.g.
                            // end_value="%count%" reads the count parameter; a missing or
                            // non-numeric value leaves the bound at 0, so end 0 skips the loop.
                            var start = 0;
                            var end = 0;

                            if (st.Contains("%"))
                            {
                                int.TryParse(_parameters[st.Replace("%", string.Empty)], out start);
                            }
                            else
                            {
                                int.TryParse(st, out start);
                            }
                            if (en.Contains("%"))
                            {
                                int.TryParse(_parameters[en.Replace("%", string.Empty)], out end);
                            }
                            else
                            {
                                int.TryParse(en, out end);
                            }
                            // The whitespace node right after the for element is removed before
                            // looping so no extra blank line follows the block.
                            DeleteExtraWhitespace(element);
                            
                            // Цикл с отступом и значением
                            for (_iteratorValue = start; _iteratorValue < end; _iteratorValue++)
                            {
                                // Runs the children once per counter value, e.g. start 0 and end 3
                                // prints them for 0, 1 and 2; the counter is a shared field, so
                                // [i] in nested text and conditions sees the current value and a
                                // nested for changes it. Each pass walks a fresh copy, so a line
                                // break a failed condition drops is back for the next pass.
                                foreach (XmlNode xmlNode in element.CloneNode(true).ChildNodes)
                                {
                                    PrintElement(xmlNode);
                                }
                            }
                            break;
                        }
                        // Сравнение на равенство
                        case "is_equal":
                        {
                            // Each value first gets [i] replaced by the loop counter; a value
                            // containing a percent sign is then looked up as a parameter after all
                            // percent signs are removed, giving an empty string when absent, e.g.
                            // value1="%paid[i]%" at counter 2 reads parameter paid2. String.Equals
                            // compares ordinally and case-sensitively.
                            var first = element.Attributes["value1"].Value;
                            var second = element.Attributes["value2"].Value;
                            if (first.Contains("[i]"))
                            {
                                first = first.Replace("[i]", _iteratorValue.ToString());
                            }
                            if (second.Contains("[i]"))
                            {
                                second = second.Replace("[i]", _iteratorValue.ToString());
                            }
                            var firstValue = first.Contains("%") ? (_parameters.ContainsKey(first.Replace("%", string.Empty)) ? _parameters[first.Replace("%", string.Empty)] : string.Empty) : first;
                            var secondValue = second.Contains("%") ? (_parameters.ContainsKey(second.Replace("%", string.Empty)) ? _parameters[second.Replace("%", string.Empty)] : string.Empty) : second;
                            if (firstValue.Equals(secondValue))
                            {
                                //если равенство верно, то выполняем условие
                                foreach (XmlNode xmlNode in element.ChildNodes)
                                {
                                    PrintElement(xmlNode);
                                }
                            }
                            else
                            {
                                // When the condition fails, the line break after the element is
                                // dropped so the skipped block leaves no blank line.
                                DeleteExtraWhitespace(element);
                            }

                            break;
                        }
                        // Сравнение на неравенство
                        case "is_not_equal":
                        {
                            // Values are resolved exactly as for is_equal, with the test inverted.
                            var first = element.Attributes["value1"].Value;
                            var second = element.Attributes["value2"].Value;
                            if (first.Contains("[i]"))
                            {
                                first = first.Replace("[i]", _iteratorValue.ToString());
                            }
                            if (second.Contains("[i]"))
                            {
                                second = second.Replace("[i]", _iteratorValue.ToString());
                            }
                            var firstValue = first.Contains("%") ? (_parameters.ContainsKey(first.Replace("%", string.Empty)) ? _parameters[first.Replace("%", string.Empty)] : string.Empty) : first;
                            var secondValue = second.Contains("%") ? (_parameters.ContainsKey(second.Replace("%", string.Empty)) ? _parameters[second.Replace("%", string.Empty)] : string.Empty) : second;
                            if (!firstValue.Equals(secondValue))
                            {
                                //если неравенство верно, то выполняем условие
                                foreach (XmlNode xmlNode in element.ChildNodes)
                                {
                                    PrintElement(xmlNode);
                                }
                            }
                            else
                            {
                                DeleteExtraWhitespace(element);
                            }
                            break;
                        }

                        case ("signature"):
                        {
                            // Only an empty signature element is filled; its new text is printed
                            // with the children below.
                            if (string.IsNullOrEmpty(element.InnerText))
                            {
                                element.InnerText = GetSignature();
                                DigitalSignature = element.InnerText;
                            }
                            
                            break;
                        }
                    }
                    break;
                }

                case ((XmlNodeType.Text)):
                {
                    // Подстановка параметров
                    var output = element.InnerText;
                    // Every piece between percent signs is tried as a parameter name, with [i]
                    // replaced by the counter; e.g. "Sum %total% rub" splits into "Sum ", "total",
                    // " rub" and %total% is replaced by the total value, while %name[i]% at
                    // counter 1 takes the value of name1. Unknown names stay in the text with
                    // their percent signs.
                    var splitArray = output.Split('%');
                    for (var i = 0; i < splitArray.Length; i++)
                    {
                        // Если найдены итераторы воводим из значения
                        var test = splitArray[i].Contains("[i]") ? splitArray[i].Replace("[i]", _iteratorValue.ToString()) : splitArray[i];
                        if (_parameters.ContainsKey(test))
                        {
                            output = output.Replace("%" + splitArray[i] + "%", _parameters[test]);
                        }
                    }

                    // Удаление пустой строки, если строчка изменилась
                    if (element.PreviousSibling != null)
                    {
                        if (element.PreviousSibling.Name == "is_not_equal" || element.PreviousSibling.Name == "is_equal" || element.PreviousSibling.Name == "for")
                        {
                            // After a for or condition element, lines holding only whitespace are
                            // removed so skipped blocks leave no empty lines.
                            output = System.Text.RegularExpressions.Regex.Replace(output, "^\\s+$[\\r\\n]*", "", System.Text.RegularExpressions.RegexOptions.Multiline);
                        }
                    }
                    // Печать
                    if (_printer.FontSettings.Barcode)
                    {
                        // A barcode or QR flag set by the enclosing tag applies to this one text
                        // and is then cleared.
                        _printer.PrintBarcode(output);
                        _printer.FontSettings.Barcode = false;
                    }
                    else if (_printer.FontSettings.QrCode)
                    {
                        _printer.PrintQrCode(output);
                        _printer.FontSettings.QrCode = false;
                    }
                    else
                    {
                        _printer.PrintText(output);
                    }
                    break;
                }
                case ((XmlNodeType.Whitespace)) : 
                {
                    // Whitespace between elements prints as a single line break, sized like the
                    // preceding font element.
                    SetFontSize(element);
                    _printer.PrintText(Environment.NewLine);
                    break;
                }
            }

            // Печатаем дочерние элементы
            foreach (XmlNode xmlNode in element.ChildNodes)
            {
                // Чтобы данные из цикла не выводились лишний раз, особо нужно для for, is_not_equal, is_equal
                if (element.Name != "for" && element.Name != "is_equal" && element.Name != "is_not_equal" &&
                    element.Name != "cut_paper")
                {
                    PrintElement(xmlNode);
                }
            }

            // Restores the values captured on entry, undoing changes made by this element and its
            // children.
            _printer.FontSettings.Font = precFont;
            _printer.FontSettings.AlignType = precAlign;

            _printer.FontSettings.CharSize = precCharSize;
            _printer.FontSettings.CharSpacing = precIntervalBetweenChar;

            _printer.FontSettings.Underline = precUnderline;
            _printer.FontSettings.Bold = precBold;
            _printer.FontSettings.Italic = precItalic;
            _printer.FontSettings.Barcode = precBarcode;
        }

        /// <summary>
        /// Removes the whitespace node right after element, which would otherwise print as a line
        /// break; nothing happens when the next sibling is text or an element.
        /// </summary>
        private void DeleteExtraWhitespace(XmlNode element)
        {
            if (element.NextSibling != null && element.NextSibling.NodeType == XmlNodeType.Whitespace)
            {
                // Удаляем лишний перенос строки, если нет данных для печати
                element.ParentNode?.RemoveChild(element.NextSibling);
            }
        }

        // Функция установки размера шрифта для переноса строки
        private void SetFontSize(XmlNode element)
        {
            // Only the previous sibling is examined: it is used if it is a font element, otherwise
            // the first font element inside it; without a size attribute, or with a non-numeric
            // one, the current size stays.
            XmlNode fontNode=null;
            var sibling = element.PreviousSibling;
            if (sibling != null)
            {
                fontNode = sibling.Name == "font" ? sibling : GetFontNode(sibling);
            }

            if(fontNode?.Attributes == null) return;
            var fontSize = fontNode.Attributes["size"];
            int size;
            if (fontSize != null && int.TryParse(fontSize.Value, out size))
            {
                _printer.FontSettings.CharSize = size;
            }

        }

        /// <summary>
        /// Depth-first search returning element itself when it is a font element, otherwise the
        /// first font element among its descendants in document order, or null.
        /// </summary>
        private XmlNode GetFontNode(XmlNode element)
        {
            if (element == null) return null;
            if (element.Name == "font")
            {
                return element;
            }
            return element.HasChildNodes ? element.ChildNodes.Cast<XmlNode>().Select(GetFontNode).FirstOrDefault(o => o != null) : null;
        }

        /// <summary>
        /// Returns null when the element has no attribute of that name.
        /// </summary>
        private string GetAttrValue(XmlElement element, string name)
        {
            return element.HasAttributes && element.Attributes[name] != null ? element.Attributes[name].Value : null;
        }

        private string GetSignature()
        {
            // Renders the same template with the same parameters to text through XmlCheckPrint;
            // its UnsignedPart, the text without the signature tag, is signed and Base64-encoded.
            var unsingedCheckPrint = new XmlCheckPrint();
            unsingedCheckPrint.PrintCheck(null, _printData, _parameters, false, false, true, false);
            return Convert.ToBase64String(DependencyManager.Resolve<IDigitalSignatureProvider>().Sign(unsingedCheckPrint.UnsignedPart));
        }
    }
}
