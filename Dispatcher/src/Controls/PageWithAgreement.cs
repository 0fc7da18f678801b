/*
 * A base page that holds an optional information message and a command to show it. The message is
 * loaded once during initialization, only on the current service's entry page. The command can run
 * only when the text is not blank. Any mouse press on the page closes an open dialog window.
 */
using System.Windows;

namespace Dispatcher.Controls
{
    using System;
    using System.Windows.Input;
    using Dispatcher.Controls.Commands;
    using Dispatcher.Helpers;
    using Interfaces.ClientService;
    using Garvifen.Common.Language;

    public class PageWithAgreement : Page
    {
        /// <summary>
        /// Set only in OnInitialized, from the command's CanExecute at that moment; it is not
        /// recalculated when PreloadInfoText changes later.
        /// </summary>
        public static readonly DependencyProperty AgreementPanelRequiredProperty =
            DependencyProperty.Register("AgreementPanelRequired", typeof(bool), typeof(PageWithAgreement),
            new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty ShowAgreementCommandProperty =
            DependencyProperty.Register("ShowAgreementCommand", typeof(ICommand), typeof(PageWithAgreement),
            new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty PreloadInfoTextProperty =
                DependencyProperty.Register("PreloadInfoText", typeof(string), typeof(Page),
                new PropertyMetadata(null, PropertyChangedCallback));

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // load the info message only after initializing of the page, but before it's really displayed
            IClientService clientService = ClientService;
            // The message is loaded only while a service is active (ServiceId other than 0) and
            // this page is that service's entry page.
            if (clientService != null && clientService.ServiceId != 0 && UIDispatcher.CurrentPage == clientService.EntryPage)
            {
                LoadInfoMessages();
            }

            ShowAgreementCommand = new RelayCommand(o =>
                {
                    // Shows PreloadInfoText in a service-info message box, with false and 15
                    // passed as they stand.
                    UIDispatcher.ShowMessageBox(
                        new MessageBoxes.MessagePreloadServiceInfo(PreloadInfoText, false), 15);
                },
                o => !string.IsNullOrEmpty(PreloadInfoText?.Trim())
                );

            AgreementPanelRequired = ShowAgreementCommand.CanExecute(null);

            // PreviewMouseDown tunnels from the root down, so this runs before any child element
            // handles the press.
            PreviewMouseDown += OnMouseLeave;
        }

        private void OnMouseLeave(object sender, MouseButtonEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }

        public bool AgreementPanelRequired
        {
            get { return (bool)GetValue(AgreementPanelRequiredProperty); }
            set { SetValue(AgreementPanelRequiredProperty, value); }
        }

        public ICommand ShowAgreementCommand
        {
            get { return (ICommand)GetValue(ShowAgreementCommandProperty); }
            set { SetValue(ShowAgreementCommandProperty, value); }
        }

        public string PreloadInfoText
        {
            get { return (string)GetValue(PreloadInfoTextProperty); }
            set { SetValue(PreloadInfoTextProperty, value); }
        }

        /// <summary>
        /// When GetText returns null or empty, PreloadInfoText keeps its current value.
        /// </summary>
        private void LoadInfoMessages()
        {
            string infMessage = GetText((int)LanguageUid.InformationMessage);
            if (!string.IsNullOrEmpty(infMessage))
            {
                PreloadInfoText = infMessage;
            }
        }

        /// <summary>
        /// Returns the translation only the first time a non-empty text is found in this module
        /// context. It then sets the information_message_already_shown variable, so later calls
        /// return null. A missing uid or an empty translation returns null and leaves the flag
        /// unset.
        /// </summary>
        private string GetText(int uid)
        {
            var languageContext = Context.ModuleContext.LanguageContext;
            if (languageContext.HasUid(uid))
            {
                var newText = languageContext.Translate(uid);
                // show text only once
                if (!string.IsNullOrEmpty(newText) && Context.ModuleContext.AllVariables["information_message_already_shown"] == null)
                {
                    Context.ModuleContext.AllVariables["information_message_already_shown"] = true;
                    return newText;
                }
            }
            return null;
        }
    }
}
