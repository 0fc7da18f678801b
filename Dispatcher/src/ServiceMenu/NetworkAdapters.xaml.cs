/*
 * Service-menu panel that shows whether the terminal is connected. It reads the connection
 * manager's current state when the panel is initialized and runs a fresh check when the button is
 * clicked.
 */
using System.Threading;
using System.Windows.Controls;
using Interfaces.Network;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Utilities;

namespace Dispatcher.ServiceMenu
{
    public partial class NetworkAdapters
    {
        public NetworkAdapters()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            // A missing connection manager is shown as no connection.
            var isConnected = false;
            var connectionManager = ModuleContext.ConnectionManager;
            
            if (connectionManager != null) {
                isConnected = connectionManager.IsConnected;
            }

            UpdateConnectionStatus(isConnected);
        }
        
        private void ButtonBase_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ConnectionStatus.Text = "Перевірка з'єднання ...";
            // The check runs on a thread pool thread, so the click handler returns at once and the
            // text shows the checking message until the result arrives.
            ThreadPool.QueueUserWorkItem(w => {
				var connectionManager = ModuleContext.ConnectionManager;
				var result = connectionManager != null && connectionManager.CheckConnectionExists(false);
				// The text changes on the UI thread, the effect the [Dispatcher] aspect names.
				Dispatcher.BeginInvoke(new System.Action(() => UpdateConnectionStatus(result)));
				return;
		    });
        }

		[Dispatcher(null)]
		private void UpdateConnectionStatus(bool status) 
		{
			ConnectionStatus.Text = string.Format("З'єднання {0}", status ? "наявне" : "відсутнє"); 
		}
    }
}
