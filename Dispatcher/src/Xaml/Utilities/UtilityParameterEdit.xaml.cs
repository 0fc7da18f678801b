/*
 * Edits one meter's readings. Visible parameters are laid out as a header and an editor list per
 * Category. Each editor's IsComplete is copied to its parameter, which CounterList checks before
 * enabling Next. Changes to the bound list recompute every read-only formula parameter.
 */
namespace Dispatcher.Xaml.Utilities
{
  using System;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using Dispatcher.Context;
  using Dispatcher.Controls;
  using Dispatcher.Controls.Base;
  using Dispatcher.Controls.Buttons;
  using Dispatcher.Controls.Inputs;
  using Dispatcher.Helpers;
  using Dispatcher.Xaml.Utilities.Converter;
  using Garvifen.Common.BusinessObjects.Utilities;
  using Garvifen.Common.Language;
  using global::Utilities;
  using UtilityParameter = Garvifen.Common.BusinessObjects.Utilities.UtilityParameter;

  public partial class CounterParameterEdit
    {
      public CounterParameterEdit(Utility utility)
      {
        InitializeComponent();

        Utility = utility;

        // Utility must be assigned first, because the tree is built from it.
        CreateDomTree();

      }

      public Utility Utility { get; private set; }

      private void CreateDomTree()
      {
        var utility = Utility;
        if (utility != null)
        {
          ParametersContainer.Children.Clear();

          // If UtilityParameter raises PropertyChanged, the BindingList reports item edits as
          // ListChanged, which drives the recomputation below.
          var parameterList = new BindingList<UtilityParameter>( utility.Parameters.Where(o=>o.IsVisible).ToList()) { RaiseListChangedEvents = true };
          parameterList.ListChanged += ParameterList_ListChanged;
          
            // GroupBy keeps categories in order of their first parameter.
            var parameterGroups= parameterList.GroupBy(o => o.Category);
          
          ItemsControl itemsControl = null;
            foreach (var parameterGroup in parameterGroups)
            {
                var groupTextBlock = new TextBlock
                {
                    Text = parameterGroup.Key
                };
                // Items render through the DataTemplate for UtilityParameter in
                // ParametersContainer's resources.
                itemsControl = new ItemsControl
                {
                    ItemsSource = parameterGroup

                };
                
                ParametersContainer.Children.Add(groupTextBlock);
                ParametersContainer.Children.Add(itemsControl);
              

            }

           if (itemsControl != null)
           {
             // After the loop this holds the last group's control, so only that one gets a zero
             // margin.
             itemsControl.Margin = new Thickness(0);
           }
          
        }
      }

      void ParameterList_ListChanged(object sender, ListChangedEventArgs e)
      {
        var list = sender as BindingList<UtilityParameter>;
        if (list != null)
        {

          // Events are off while formula values are written, so those writes do not re-enter this
          // handler; finally turns them back on even after an error.
          list.RaiseListChangedEvents = false;
          try
          {
            // Runs over all of the meter's parameters, hidden ones too, writing each result
            // formatted as "N2".
            foreach (var parameter in Utility.Parameters.Where(o=>o.IsReadOnly && !string.IsNullOrEmpty(o.Formula)))
            {
              var sum = UtilityConverterHelper.CalculateFormula(Utility, parameter);
              parameter.Value = ValueFormatter.FormatAmount(sum, "N2");
            }
          }
          catch (Exception ex)
          {
            BaseContentControl.Logger.Error(ex.Message, ex);
          }
          finally
          {
            list.RaiseListChangedEvents = true;
          }
        }
      }

      private void ExtTextBox_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        var exttextbox = sender as ExtTextBox;
        if (exttextbox != null)
        {
          var parameter = exttextbox.DataContext as UtilityParameter;
          if (parameter != null)
          {
            // IsComplete is read from the editor every time it raises PropertyChanged.
            parameter.IsComplete = exttextbox.IsComplete;
          }
        }
      }

    }
}
