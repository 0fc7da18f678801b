/*
 * Code-behind of a service-menu user control that only loads its markup.
 */
using System.Windows.Controls;

namespace Dispatcher.ServiceMenu
{
    public partial class PerformanceCounters
    {
        public PerformanceCounters()
        {
            InitializeComponent();
        }
    }
    
}
