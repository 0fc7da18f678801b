/*
 * Holds static commands for popups. They close a dialog, close it with an Ok result, discard a
 * change by having the cash validator return the bill before closing, and show an element built
 * from a Type as a message box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Interfaces.Event.Dialog;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Команды для попаппов.
    /// </summary>
    public class DialogCommands
    {
        #region

        public static readonly ICommand DiscardChangeCommand = new RelayCommand(o =>
        {
            ModuleContext.CashValidator.ReturnBill();
            UIDispatcher.CloseDialogWindow();
        });

        public static readonly ICommand CloseCommand = new RelayCommand((o) => UIDispatcher.CloseDialogWindow());

        public static readonly ICommand CloseOkCommand = new RelayCommand(o => UIDispatcher.RaiseDialogResult(DialogResult.OK));

        public static readonly ICommand ShowDialogCommand = new RelayCommand((o) =>
        {
            // Any parameter other than a Type is ignored; a Type is instantiated through its
            // public parameterless constructor.
            var uielement = o as Type;
            if (uielement != null)
                UIDispatcher.ShowMessageBox(Activator.CreateInstance(uielement) as UIElement, 60);
        });

        #endregion
    }
}
