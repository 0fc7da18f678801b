/*
 * Meter-reading page. It loads an XML list of charges, preferring the variable elbelioXML and
 * falling back to counters_input_xml, and turns each child element into a ElbelioItem in a
 * BindingList. Item changes that touch Sum raise TotalAmount. On Next, a non-zero total writes the
 * edited readings, tariffs and sums back into the same XML by position. The result is stored in
 * elbelioXML, and PayMin and PayMax are both set to the rounded total. ElbelioItem models one
 * charge: either a fixed amount or a meter difference times a tariff.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Interfaces;
using Garvifen.Common.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.AlviLio
{
    /// <summary>
    /// Interaction logic for DataEnter.xaml
    /// </summary>
    public partial class DataEnter
    {
        /// <summary>
        /// Set only in the constructor; SaveData parses it again, so the order of DataSource must
        /// match the order of its child nodes.
        /// </summary>
        private readonly string xmlValue;

        private bool dataSaved;

        public DataEnter()
        {
            InitializeComponent();
                      
                      
            // A BindingList of INotifyPropertyChanged items relays each item's PropertyChanged as
            // an ItemChanged event, which OnDataSourceChanged listens for.
            DataSource = new BindingList<ElbelioItem>
            {
                RaiseListChangedEvents = true,
            };
            DataSource.ListChanged += OnDataSourceChanged;
               
            
            // If both variables are empty, xmlValue stays null and FillData leaves the list empty.
            var value = Variables.ValueFor<string>("elbelioXML");
            if (string.IsNullOrEmpty(value))
            {
                var counterXML = Variables.ValueFor<string>("counters_input_xml");
                if(!string.IsNullOrEmpty(counterXML))
                    xmlValue = counterXML; 
            }
            else
            {
                xmlValue = value;    
            }

            FillData(xmlValue);            
        }   

        private void OnDataSourceChanged(object sender, ListChangedEventArgs e)
        {
            // The PreviousValue, CurrentValue and Rate setters all raise "Sum", so any edit of an
            // item ends up updating TotalAmount.
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                if (e.PropertyDescriptor != null)
                {
                    var prop = e.PropertyDescriptor.Name;
                    if (prop == "Sum")
                    {
                        NotifyPropertyChanged("TotalAmount");
                    }
                }
            }
        }

        public BindingList<ElbelioItem> DataSource { get; private set; }
        
        public decimal TotalAmount
        {
            // Only items flagged IncludeInSum count: sums of 12.50 (included) and 3.00 (excluded)
            // give 12.50. Each Sum is clamped at zero, so the total is never negative.
            get { return DataSource.Where(ix => ix.IncludeInSum).Sum(item => item.Sum); }
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            // A zero total leaves the user on this page; nothing is saved.
            if (TotalAmount != decimal.Zero)
            {
                SaveData();
                if (dataSaved)
                    UIDispatcher.LoadSummaryOrReceivePaymentPage();
            }
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // The result variable is dropped before going back to the entry page.
            Variables.Remove("elbelioXML");
            UIDispatcher.LoadEntryPage();
        }

        private void FillData(string data)
        {
            try
            {
                // Clearing first means a reload replaces the items instead of adding to them.
                DataSource.Clear();

                if (!string.IsNullOrEmpty(data))
                {
                    var xmlDoc = new XmlDocument { XmlResolver = null };
                    xmlDoc.LoadXml(data);
                    if (xmlDoc.DocumentElement != null)
                    {
                        var xmlNodeList = xmlDoc.DocumentElement.ChildNodes.Cast<XmlNode>();
                        // Every child node becomes an item. Any parse error is caught below and
                        // logged, not shown to the user, and leaves the list empty rather than
                        // holding only the nodes before the bad one.
                        DataSource.AddRange(xmlNodeList.Select(o => new ElbelioItem(o)));
                    }
                }
            }
            catch (Exception ex)
            {
                DataSource.Clear();
                Logger.Error(ex.Message);
            }
        }

        private void SaveData()
        {
            dataSaved = false;
            try
            {
                // en-US with no group separator makes N2 write "1234.50", which matches the
                // invariant-culture decimal.Parse in ElbelioItem.
                var format = new CultureInfo("en-US")
                {
                    NumberFormat = { NumberGroupSeparator = string.Empty }
                };
                var xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.LoadXml(xmlValue);
                // Node i is paired with DataSource[i]; the match holds only while both come from
                // the same xmlValue.
                for (int i = 0; i < xmlDoc.DocumentElement.ChildNodes.Count; i++)
                {
                    var node = xmlDoc.DocumentElement.ChildNodes[i];
                    var item = DataSource[i];
                    // Readings and tariff are written back only for type 2; every node gets its
                    // AMOUNT.
                    if (item.Type == 2)
                    {
                        node.SelectSingleNode("PREVIOUS_VALUE").InnerText = item.PreviousValue.ToString("N2", format);
                        node.SelectSingleNode("CURRENT_VALUE").InnerText = item.CurrentValue.ToString("N2", format);
                        node.SelectSingleNode("TARIFF").InnerText = item.Rate.ToString("N2", format);
                    }
                    node.SelectSingleNode("AMOUNTS").SelectSingleNode("AMOUNT").InnerText = item.Sum.ToString("N2", format);
                }
                var sw = new System.IO.StringWriter();
                var xmlWriter = new XmlTextWriter(sw);
                xmlDoc.WriteTo(xmlWriter);
                var result = sw.ToString();
                // The edited XML overwrites elbelioXML, so loading this page again shows the saved
                // values.
                Variables["elbelioXML", VariableType.String] = result;
               
                //rounded
                ClientServiceManager.CurrentItem.Service.Service.PayMin = Math.Round(TotalAmount, 2);
                // Both limits get the same value; Math.Round's default midpoint-to-even rule turns
                // 10.125 into 10.12.
                ClientServiceManager.CurrentItem.Service.Service.PayMax = Math.Round(TotalAmount, 2);
                dataSaved = true;
                
            }
            catch(Exception e)
            {
                // Errors are only logged, and NextClick stays on this page after a failed save.
                Logger.Error(e.Message);
            }
        }

        protected override void DialogAccept(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        protected override void DialogOK(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
    }

    /// <summary>
    /// One charge line, built from an XML node. Its Sum is (current - previous) * rate, clamped at
    /// zero.
    /// </summary>
    public class ElbelioItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The defaults of previous 0 and current 1 make the difference 1, so Sum equals rate for
        /// fixed-amount items.
        /// </summary>
        internal ElbelioItem()
        {
            previousValue = 0;
            currentValue = 1;
            IsSumOnly = Visibility.Hidden;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ElbelioItem(decimal prValue, decimal currValue, decimal rateValue)
            : this()
        {
            previousValue = prValue;
            currentValue = currValue;
            rate = rateValue;
            IsSumOnly = Visibility.Visible;
        }

        /// <summary>
        /// A fixed-amount item: with a rate of 250 the Sum is (1 - 0) * 250 = 250.
        /// </summary>
        public ElbelioItem(decimal rateValue)
            : this()
        {
            rate = rateValue;
        }

        /// <summary>
        /// TYPE must parse as an int, and the AMOUNT, READONLY and Type attributes must exist;
        /// otherwise this throws.
        /// </summary>
        public ElbelioItem(XmlNode node)
            : this()
        {
            ID = DispatcherCommon.GetNodeValue(node, "ID");
            Type = int.Parse(DispatcherCommon.GetNodeValue(node, "TYPE"));
            Description = DispatcherCommon.GetNodeValue(node, "DESC");
            DescriptionID = DispatcherCommon.GetNodeValue(node, "DESC_UID");

            var amountNode = node.SelectSingleNode("AMOUNTS");
            // A READONLY value of "0" means editable; a Type attribute of "0" means the item
            // counts toward the total.
            IsSumEditable = amountNode.SelectSingleNode("AMOUNT").Attributes["READONLY"].Value.Equals("0");
            IncludeInSum = amountNode.SelectSingleNode("AMOUNT").Attributes["Type"].Value.Equals("0");

            switch (Type)
            {
                // For types 0, 1 and 3, the amount is stored as the rate with readings of 0 and 1,
                // so Sum returns the amount.
                case 0:
                case 1:
                case 3:
                    rate = decimal.Parse(DispatcherCommon.GetNodeValue(amountNode, "AMOUNT"), NumberStyles.Float,
                                         CultureInfo.InvariantCulture);
                    break;
                // Type 2 and any unlisted type read meter values: previous 100, current 112.5 and
                // tariff 4 give a Sum of 50.
                case 2:
                default:
                    previousValue = decimal.Parse(DispatcherCommon.GetNodeValue(node, "PREVIOUS_VALUE"), NumberStyles.Float,
                                                  CultureInfo.InvariantCulture);
                    IsPreviousValueEditable = node.SelectSingleNode("PREVIOUS_VALUE").Attributes["READONLY"].Value.Equals("0");
                    currentValue = decimal.Parse(DispatcherCommon.GetNodeValue(node, "CURRENT_VALUE"), NumberStyles.Float,
                                                 CultureInfo.InvariantCulture);
                    rate = decimal.Parse(DispatcherCommon.GetNodeValue(node, "TARIFF"), NumberStyles.Float,
                                         CultureInfo.InvariantCulture);
                    IsRateEditable = node.SelectSingleNode("TARIFF").Attributes["READONLY"].Value.Equals("0");
                    IsSumOnly = Visibility.Visible;
                    break;
            }
        }

        public string ID { get; set; }

        public int Type { get; set; }

        public string Description { get; set; }

        public bool IncludeInSum { get; set; }

        private string DescriptionID { get; set; }

        private decimal previousValue;

        public decimal PreviousValue
        {
            get { return previousValue; }
            set
            {
                previousValue = value;
                NotifyPropertyChanged("Difference");
                NotifyPropertyChanged("Sum");
            }
        }

        private decimal currentValue = 1;

        public decimal CurrentValue
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                NotifyPropertyChanged("Difference");
                NotifyPropertyChanged("Sum");
            }
        }

        /// <summary>
        /// Clamped at zero, so a current reading below the previous one gives 0.
        /// </summary>
        public decimal Difference
        {
            get
            {
                var result = currentValue - previousValue;
                return Math.Max(decimal.Zero, result);
            }
        }

        private decimal rate;

        public decimal Rate
        {
            get { return rate; }
            set
            {
                rate = value;
                NotifyPropertyChanged("Sum");
            }
        }

        /// <summary>
        /// The BindingList forwards these notifications as ItemChanged events carrying the property
        /// name.
        /// </summary>
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public bool IsSumEditable { get; set; }

        public bool IsRateEditable { get; set; }

        public bool IsPreviousValueEditable { get; set; }

        public decimal Sum
        {
            get
            {
                var result = (currentValue - previousValue) * rate;
                return Math.Max(decimal.Zero, result);
            }
            // Setting Sum stores the value as Rate. It reads back unchanged only while the
            // difference is 1, as it is for fixed-amount items.
            set { Rate = value; }
        }

        /// <summary>
        /// Hidden for fixed-amount items and Visible for meter-reading items.
        /// </summary>
        public Visibility IsSumOnly { get; set; }
    }
}
