/*
 * Code-behind of the service menu's performance graphs: it loads its markup and feeds it from a
 * PerformanceCountersVM, whose timer stops when the control unloads.
 */
using System.Windows.Controls;

namespace Dispatcher.ServiceMenu
{
    public partial class PerformanceCounters
    {
        public PerformanceCounters()
        {
            InitializeComponent();
            var viewModel = new PerformanceCountersVM();
            DataContext = viewModel;
            Unloaded += (sender, e) => viewModel.Unload();
        }
    }
    
}
