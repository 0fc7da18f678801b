/*
 * Picks a template for each item: RAS interfaces get ModemTemplate, every other INetworkInterface
 * gets LanTemplate, and any other item goes to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Interfaces.Network;
using Utilities;

namespace Dispatcher.ServiceMenu
{
    internal class NetworkAdaptersTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ModemTemplate { get; set;}
        public DataTemplate LanTemplate { get; set;}

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
			var interfaceInfo = item as INetworkInterface;
			if(interfaceInfo!= null)
			{
				if (interfaceInfo.IsRasInterface){
				    return ModemTemplate;
				}
			    return LanTemplate;
			}
            return base.SelectTemplate(item, container);
        }
    }
}
