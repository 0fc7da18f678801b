/*
 * Shows the receipts of the latest payment group as images, one at a time. On construction it
 * loads the receipt markup for the last payment's group, converts the first receipt to HTML and
 * renders it into a bitmap. The next and previous commands move an index over that list. Each move
 * converts the chosen receipt and renders it again. A change to any of the three dependency
 * properties also redraws the current receipt. ImageSource is the value the view binds to, and
 * every render replaces it with a new bitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using log4net;
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using TheArtOfDev.HtmlRenderer.WPF;
using Interfaces.DB;

namespace Dispatcher.Controls
{
	public class CheckDisplayer : BaseControl
	{
		public CheckDisplayer()
		{
			// The list is filled first because the next two steps read from it.
			LoadPaymentChecks();
			if (_paymentChecks.Count > 0)
			{
				DisplayedRawCheck = _paymentChecks[0];
				// This first render uses ImageWidth and ImageHeigth at their registered default of 0,
				// because bound or styled values have not been applied yet inside the constructor.
				ReloadImage();
			}

			// Next is enabled only below the last index and Previous only above 0. With 3 receipts
			// this keeps the index within 0..2, which the index setter relies on when it reads the
			// list.
			NextCheckCommand = new RelayCommand(o => CurrentDisplayedCheckIndex++, o => CurrentDisplayedCheckIndex < _paymentChecks.Count - 1);
			PreviousCheckCommand = new RelayCommand(o => CurrentDisplayedCheckIndex--, o => CurrentDisplayedCheckIndex > 0);
		}

		public static readonly DependencyProperty IsMultipleProperty
			= DependencyProperty.Register("IsMultiple", typeof(bool), typeof(CheckDisplayer),
			                              new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty ImageWidthProperty
			= DependencyProperty.Register("ImageWidth", typeof(int), typeof(CheckDisplayer),
			                              new PropertyMetadata(0, PropertyChangedCallback));

		public static readonly DependencyProperty ImageHeigthProperty
			= DependencyProperty.Register("ImageHeigth", typeof(int), typeof(CheckDisplayer),
			                              new PropertyMetadata(0, PropertyChangedCallback));

		static CheckDisplayer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof (CheckDisplayer),
			                                         new FrameworkPropertyMetadata(typeof (CheckDisplayer)));
		}

		public bool IsMultiple
		{
			get
			{
				return (bool)GetValue(IsMultipleProperty);
			}
			set
			{
				SetValue(IsMultipleProperty, value);
			}
		}

		public int ImageWidth
		{
			get
			{
				return (int)GetValue(ImageWidthProperty);
			}
			set
			{
				SetValue(ImageWidthProperty, value);
			}
		}

		public int ImageHeigth
		{
			get
			{
				return (int)GetValue(ImageHeigthProperty);
			}
			set
			{
				SetValue(ImageHeigthProperty, value);
			}
		}

		public RelayCommand NextCheckCommand { get; }

		public RelayCommand PreviousCheckCommand { get; }

		public IList<XmlDocument> Checks { get; private set; }

		private BitmapImage _imageSource;
		public BitmapImage ImageSource
		{
			get
			{
				return _imageSource;
			}
			set
			{
				if (Equals(_imageSource, value))
				{
					return;
				}

				_imageSource = value;
				NotifyPropertyChanged("ImageSource");
			}
		}

		private string _displayedRawCheck;

		public string DisplayedRawCheck
		{
			get
			{
				return _displayedRawCheck;
			}
			set
			{
				if (_displayedRawCheck == value)
				{
					return;
				}

				// Stores the HTML made from the given XML, not the XML itself, so the property
				// always holds input ready for the renderer.
				_displayedRawCheck = ConvertXmlToHtml(value);
				NotifyPropertyChanged("DisplayedRawCheck");
			}
		}

		private int _currentDisplayedCheckIndex;

		public int CurrentDisplayedCheckIndex
		{
			get
			{
				return _currentDisplayedCheckIndex;
			}
			set
			{
				if (value == _currentDisplayedCheckIndex)
				{
					return;
				}

				_currentDisplayedCheckIndex = value;
				NotifyPropertyChanged("CurrentDisplayedCheckIndex");

				// The value is used directly as a list index, so callers must keep it within
				// 0..Count-1. Changing it reconverts that receipt's markup and redraws the image.
				DisplayedRawCheck = _paymentChecks[value];
				ReloadImage();
			}
		}

		/// <summary>
		/// Any dependency property change routed here, such as a new width or height, redraws the
		/// current receipt at the current size.
		/// </summary>
		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			ReloadImage();
		}

		private List<string> _paymentChecks;

		/// <summary>
		/// Renders DisplayedRawCheck at ImageWidth by ImageHeigth, encodes the result as PNG into
		/// memory and decodes it back into a BitmapImage for binding.
		/// </summary>
		private void ReloadImage()
		{
			// Render the html using HtmlRenderer
			var render = HtmlRender.RenderToImage(DisplayedRawCheck, ImageWidth, ImageHeigth);

			var renderEncoder = new PngBitmapEncoder();
			renderEncoder.Frames.Add(render);

			using (var memoryStream = new MemoryStream())
			{
				renderEncoder.Save(memoryStream);
				memoryStream.Seek(0, SeekOrigin.Begin);
				var bi = new BitmapImage();
				bi.BeginInit();
				// OnLoad makes the image read the whole stream during EndInit, so the bitmap stays
				// usable after the using block disposes the stream.
				bi.CacheOption = BitmapCacheOption.OnLoad;
				bi.StreamSource = memoryStream;
				bi.EndInit();

				ImageSource = bi;
			}
		}

		/// <summary>
		/// Turns receipt XML into simple HTML. Elements named font... become plain paragraphs, the
		/// first element named check... becomes an html/body pair with a 13px font, and line breaks
		/// become br tags.
		/// </summary>
		private string ConvertXmlToHtml(string xml)
		{
			var doc = new System.Xml.XmlDocument();
			// With no resolver, external references in the markup are not fetched while the
			// document loads.
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			var fonts = doc.SelectNodes("//*[starts-with(name(), 'font')]");
			foreach (System.Xml.XmlNode font in fonts)
			{
				var paragraph = doc.CreateElement("p");
				// Only the text is kept; the font element's child elements and attributes are
				// dropped.
				paragraph.InnerText = font.InnerText;
				font.ParentNode.ReplaceChild(paragraph, font);
			}
			var documentNode = doc.SelectSingleNode("//*[starts-with(name(), 'check')]");
			var bodyNode = doc.CreateElement("body");
			// Only the contents move into body; the check element's own attributes are discarded.
			bodyNode.InnerXml = documentNode.InnerXml;

			var styleAttribute = doc.CreateAttribute("style");
			styleAttribute.Value = "font-size: 13px";
			bodyNode.Attributes.Append(styleAttribute);

			var htmlNode = doc.CreateElement("html");
			htmlNode.AppendChild(bodyNode);

			documentNode.ParentNode.ReplaceChild(htmlNode, documentNode);
			xml = doc.InnerXml;
			// Only this exact declaration string is removed; a declaration written any other way
			// stays in the output.
			xml = xml.Replace("<?xml version=\"1.0\" encoding=\"windows-1251\"?>", string.Empty);
			xml = xml.Replace(Environment.NewLine, "<br>");
			// This is a single pass over non-overlapping pairs, so three breaks in a row become
			// two, not one.
			xml = xml.Replace("<br><br>", "<br>");

			return xml;
		}

		private void LoadPaymentChecks()
		{
			var pay = DBContext.PaymentContext.GetLastPayment();
			_paymentChecks = new List<string>();

			if (pay != null)
			{
				// A child payment resolves to its parent, so the whole group is shown. For
				// example, if the last payment is 42 with parent 40, receipts load for 40 first
				// and then for each child of 40.
				long id = pay.ParentPayID ?? pay.PayID;
				_paymentChecks.Add(DBContext.PaymentContext.GetPaymentCheck(id));
				foreach (var payment in DBContext.PaymentContext.GetChildPayments(id))
				{
					_paymentChecks.Add(DBContext.PaymentContext.GetPaymentCheck(payment.PayID));
				}
			}
		}
	}
}
