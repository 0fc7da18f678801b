/*
 * Lists utility meters read from the utilities_input_xml variable and totals the ones selected for
 * payment. Checkbox toggles re-raise TotalAmount and NextButtonActive. Reading those re-runs the
 * PayMin/PayMax check, which also updates ErrorText. Next stores the meters' readings as util_
 * variables plus output XML, fixes the price and moves on to payment. A meter's edit button opens
 * CounterParameterEdit for that meter.
 */
namespace Dispatcher.Xaml.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Dispatcher.Context;
    using Dispatcher.Controls;
    using Dispatcher.Helpers;
    using Dispatcher.Xaml.Utilities.Converter;
    using Interfaces.ClientService.Data;
    using Garvifen.Common.BusinessObjects;
    using Garvifen.Common.BusinessObjects.Archiver;
    using Garvifen.Common.BusinessObjects.Utilities;
    using Garvifen.Common.Language;
    using Utilities;

  public partial class CounterList
    {

      private List<Utility> utilityList;

      public CounterList()
      {
        InitializeComponent();
        // Bindings in the page's XAML resolve against this instance.
        DataContext = this;

        // Checked and Unchecked bubble up from every row checkbox and are handled here once for
        // all rows.
        AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(UtilitySelectedChanged));
        AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(UtilitySelectedChanged));

        // Clicks whose source is not a Button bound to a Utility stay unhandled and reach their
        // own handlers. A row button's own Click="CounterEdit" runs first and marks the event
        // handled, so this page-level handler is not called again for it.
        AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(CounterEdit));

        // ExtractUtilityList is the source of the list; BackButtonClick invalidates the
        // List<Utility> entry before leaving.
        UtilityList = VariableCachedData.ModelFor(ExtractUtilityList);
      }

      private void UtilitySelectedChanged(object sender, RoutedEventArgs e)
      {
        e.Handled = true;
        NotifyPropertyChanged("TotalAmount");
        NotifyPropertyChanged("NextButtonActive");
      }

      private void CounterEdit(object sender, RoutedEventArgs e)
      {

        var button = e.OriginalSource as Button;
        if (button != null)
        {
          var selectUtility = button.DataContext as Utility;
          if (selectUtility != null)
          {
            e.Handled = true;

            UIDispatcher.LoadPage(new CounterParameterEdit(selectUtility));
          }
        }
      }

      private List<Utility> ExtractUtilityList()
      {
        try
        {
          // On any exception only the message is logged and null is returned.
          var input = Variables.ValueFor<string>("utilities_input_xml");
          return Serializer.ExtractObject<List<Utility>>(input);
        }
        catch (Exception ex)
        {

          Logger.Error(ex.Message);
          return null;
        }
      }

      public List<Utility> UtilityList
      {
        get { return utilityList; }

        // TotalAmount and NextButtonActive are derived from the list, so all three are re-raised
        // together.
        private set
        {
          if (utilityList != value)
          {
            utilityList = value;
            NotifyPropertyChanged("UtilityList");
            NotifyPropertyChanged("TotalAmount");
            NotifyPropertyChanged("NextButtonActive");
          }
        }
      }

      public IEnumerable<Utility> UtilitiesToPay
      {
        // A null NeedToPay counts as paying; meters with null, true and false give the first two.
        get { return UtilityList.Where(o => (!o.NeedToPay.HasValue || o.NeedToPay.Value)); }
      }

      public decimal TotalAmount
      {
        get
        {
          // Passing null as the parameter gives each meter's whole amount, the same call
          // UtilityAmountConverter makes for each row.
          return UtilitiesToPay.Sum(o=>UtilityConverterHelper.CalculateFormula(o,null));
        }
      }

      private string errorText;

      public string ErrorText
      {
        get { return errorText; }
        set
        {
          if (errorText != value)
          {
            errorText = value;
            NotifyPropertyChanged("ErrorText");
          }
        }
      }

      /// <summary>
      /// Reading this also sets ErrorText, so every read of NextButtonActive refreshes the shown
      /// error. With PayMin 10 and PayMax 5000, a total of 6000 gives the max message and 5 gives
      /// the min message. A total of 0 gives the min message even without PayMin, formatted with 0.
      /// </summary>
      public bool ErrorOccured
      {
        get
        {
          var errorText = string.Empty;


          var currentService = ModuleContext.ClientServiceManager.CurrentItem.Service;
          var language = ModuleContext.LanguageContext;


          if (currentService.Service.PayMax.HasValue && TotalAmount > currentService.Service.PayMax.Value)
          {
            errorText = string.Format(language.Translate((int)LanguageUid.ErrorPayMaxMessage),
                  currentService.Service.PayMax.Value);
          }
          else if ((currentService.Service.PayMin.HasValue && TotalAmount < currentService.Service.PayMin.Value) || TotalAmount == 0)
          {
             errorText = string.Format(language.Translate((int)LanguageUid.ErrorPayMinMessage),
                currentService.Service.PayMin.GetValueOrDefault());
          }
          ErrorText = errorText;

          // An empty translated message counts as no error.
          return errorText != string.Empty;
        }
      }

      public bool NextButtonActive
      {
        get
        {
          // Every parameter of every meter must be complete, including meters not selected for
          // payment.
          return !ErrorOccured && UtilityList.All(o=>o.Parameters == null || o.Parameters.All(p=>p.IsComplete));
        }
      }


      private void NextClick(object sender, RoutedEventArgs e)
      {
        var variables = (IServiceVariableProxy) Variables;

        // удалим все лишние переменные если вдруг они попали с предыдущего круга
        variables.RemoveWhere(o => o.Name.StartsWith("util_"));
        // The total is read before SetAmountFromFormula runs on each selected meter below.
        var totalAmount = TotalAmount;

      Utility[] utilityArray= UtilitiesToPay.ToArray();
        // The index counts only paying meters, so parameter "prev" on the second selected meter is
        // stored as "util_prev_1".
        for(int number= 0; number<utilityArray.Length; number ++)
        {
          var utility = utilityArray[number];
          UtilityConverterHelper.SetAmountFromFormula(utility);

          if (utility.Parameters != null)
            foreach (var parameter in utility.Parameters)
            {
              variables[string.Format("{0}{1}_{2}", "util_", parameter.Name, number)] = parameter.Value;
            }
        }

        variables["util_count"] = utilityArray.Length;
        variables["util_total_amount"] = totalAmount;
        // The selected meters are stored as a Memory-type variable.
        variables["utilities_output_xml", VariableType.Memory] = Serializer.WriteToString(utilityArray.ToArray());

        ClientServiceManager.CurrentItem.SetFixedPrice(totalAmount);

        UIDispatcher.LoadSummaryOrReceivePaymentPage();


      }

      private void BackButtonClick(object sender, RoutedEventArgs e)
      {
        // The List<Utility> entry is invalidated before the entry page loads.
        VariableCachedData.InvalidateCache<List<Utility>>();
        UIDispatcher.LoadEntryPage();
      }
    }
}
