/*
 * Reads two identifiers from the start page, stores them as user variables "jek_number" and
 * "acc_number", and passes them to RequisitesValidator for checking. OnInitialized marks the
 * client service invalid and releases the kiosk lock before base initialization runs, so each
 * visit starts validation from a cleared state.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects.Validation;
using System;

namespace Dispatcher.Xaml.AlviLio {
    public partial class Start {
        #region Constructor

        public Start() {
            InitializeComponent();
        }

        #endregion

        #region Overrides

        protected override void OnInitialized(EventArgs e) {
            ClientService.IsValid = false;
            RequisitesValidator.CloseKioskLock(null);
            base.OnInitialized(e);
        }

        #endregion

        #region Event Handlers

        private void ShowRequisitesImage(object sender, RoutedEventArgs e) {
            string imageName = ServiceParametersProvider.GetValue<string>("RequisitesInfoImage");
            UIDispatcher.ShowMessageBoxWithImage(imageName, 20);
        }


        #endregion

        void NextClick(object sender, RoutedEventArgs e) {
            UserVariables["jek_number"] = AgreementID.Text;
            UserVariables["acc_number"] = AdditionalParameter1.Text;
            // DisplayData joins the two entries with a dot; for example "12" and "3456" give
            // "12.3456".
            ClientService.DisplayData = AgreementID.Text + "." + AdditionalParameter1.Text;           

            RequisitesValidator.BeginValidate(null);
        }
    }
}
