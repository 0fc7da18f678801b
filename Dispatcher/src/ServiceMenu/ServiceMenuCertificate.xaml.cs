/*
 * Fills the service-menu page, when it loads, with the terminal ID, address, software version,
 * signed-in user and the installed certificate's fields and chain-trust result. OnPageLoaded reads
 * the terminal certificate once and hands that same object to both the ID lookup and
 * ViewCertificate. Its only state is the named text blocks from the markup. The three button
 * handlers leave the page by replacing UIDispatcher.ScreenContent or by calling TimerTimeout.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Interfaces.DB.Enums;

using Garvifen.Terminal.Modules;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dispatcher
{
    namespace ServiceMenu
    {
        public partial class ServiceMenuCertificate : ServiceMenuPage
        {
            public ServiceMenuCertificate() : base()
            {
                InitializeComponent();
            }

            #region Methods

            protected override void OnPageLoaded()
            {
                base.OnPageLoaded();

                // The user name is shown only for a system user; otherwise the label keeps its
                // empty markup text.
                if (ServiceMenuContext.Instance.IsSystemUser)
                {
                    this.userNameLabel.Text = string.Format("{0}", ServiceMenuContext.Instance.UserName);
                }

                // A ClickOnce-deployed build reports its deployment version; any other run reports
                // the entry assembly's version.
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    var current = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
                    this.SoftwareVersion.Text = current.CurrentVersion.ToString();
                }
                else
                {
                    this.SoftwareVersion.Text = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                }

                var cert = Certificates.GetTerminalCertificate();
                var terminalID = Certificates.GetTerminalID(cert);

                // Only a positive ID is written out; zero or a negative value leaves the text
                // unset and turns its foreground red.
                if (terminalID > 0)
                {
                    this.TerminalID.Text = terminalID.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    this.TerminalID.Foreground = Brushes.IndianRed;
                }

                // A failed address lookup is only logged, so the certificate details below still
                // load; an empty or null address leaves the field blank.
                try
                {
                    string terminalAddress = global::Dispatcher.Context.DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.CheckKioskAddress);

                    if (!string.IsNullOrEmpty(terminalAddress))
                    {
                        this.TerminalAddress.Text = terminalAddress;
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message);
                }

                ViewCertificate(cert);

                Logger.Info("Loaded page => ServiceMenuCertificate");
            }

            /// <summary>
            /// With a null certificate nothing is written, so every certificate label keeps its
            /// markup default.
            /// </summary>
            private void ViewCertificate(X509Certificate2 cert)
            {
                if (cert != null)
                {
                    // Revocation checking is turned off, so the chain is built from local stores
                    // only and needs no network access.
                    var chain = new X509Chain { ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck } };
                    chain.Build(cert);

                    // Any status entry at all marks the certificate as failed. The texts of its
                    // non-NoError entries are joined with no separator, so two problems show as
                    // one run of text.
                    if (chain.ChainStatus.Length > 0)
                    {
                        #region error

                        var error = chain.ChainStatus
                            .Where(status => status.Status != X509ChainStatusFlags.NoError)
                            .Aggregate(string.Empty, (current, status) => current + status.StatusInformation);
                        this.labelStatus.Text = error;
                        this.labelStatus.Background = Brushes.IndianRed;

                        #endregion
                    }
                    else
                    {
                        #region valid

                        this.labelStatus.Text = "Сертифікат дійсний";

                        #endregion
                    }

                    // The certificate fields are filled whether or not the chain check passed, so
                    // an untrusted certificate can still be inspected.
                    this.labelVersion.Text = cert.Version.ToString(CultureInfo.InvariantCulture);
                    this.labelSerial.Text = cert.SerialNumber;
                    this.labelSignatureAlgorithm.Text = cert.SignatureAlgorithm.FriendlyName;
                    this.labelIssuer.Text = cert.Issuer;
                    this.labelNotBefore.Text = cert.NotBefore.ToString(CultureInfo.InvariantCulture);
                    this.labelNotAfter.Text = cert.NotAfter.ToString(CultureInfo.InvariantCulture);
                    this.labelSubject.Text = cert.Subject;
                    // Shows the key algorithm's friendly name followed by the key size in bits.
                    this.labelPublicKey.Text = string.Format("{0} ({1} бита)", cert.PublicKey.Oid.FriendlyName, cert.PublicKey.Key.KeySize);
                    this.labelThumbprint.Text = cert.Thumbprint;
                    this.labelHasPrivateKey.Text = cert.HasPrivateKey ? "Присутній" : "Відсутній";
                }
            }

            #endregion

            #region Events

            private void ButtonReturnClick(object sender, RoutedEventArgs e)
            {
                // Each navigation builds a fresh page instance instead of reusing an earlier one.
                UIDispatcher.ScreenContent = new ServiceMenuBase();
            }

            private void ButtonNewClick(object sender, RoutedEventArgs e)
            {
                UIDispatcher.ScreenContent = new ServiceMenuNewCertificate();
            }

            private void ButtonExitClick(object sender, RoutedEventArgs e)
            {
                // Exit goes through the page's TimerTimeout method rather than setting
                // ScreenContent directly.
                this.TimerTimeout();
            }

            #endregion
        }
    }
}
