/*
 * Where the customer searched for a service: the sub-code of the ServiceSearch statistic.
 */
namespace Dispatcher.DataContexts.StatisticContext
{
    public enum ServiceSearchLocation
    {
        Common,
        Popup
    }
}
