/*
 * Reads tariff strings from the service dictionary and turns them into SydaRenTariff objects, one
 * property per tariff kind. Each property reads and parses again on every access; nothing is
 * cached. Any exception, from the dictionary lookup or from parsing a malformed string, is logged
 * and turns into a null result. Every caller must therefore treat null as "tariff unavailable".
 */
using Dispatcher.Context;
using Dispatcher.Xaml.SydaRen.Models;
using log4net;
using System;

namespace Dispatcher.Xaml.SydaRen
{
    static class SydaRenHelper
    {
        static readonly ILog Logger = LogManager.GetLogger("SydaRenHelper");

        public static SydaRenTariff ElectroTariff
        {
            get
            {
                // A wrong number of '|' parts makes the SydaRenTariff constructor throw
                // ArgumentException. A null string makes its Split call throw. Both end in this
                // catch.
                try
                {
                    var data = ModuleContext.ServiceDictionary.GetValue<string>("ElectroTariff");
                    return new SydaRenTariff(data);
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message, exc);
                    return null;
                }
            }
        }

        public static SydaRenTariff GasTariff
        {
            get
            {
                try
                {
                    var data = ModuleContext.ServiceDictionary.GetValue<string>("GasTariff");
                    return new SydaRenTariff(data);
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message, exc);
                    return null;
                }
            }
        }

        public static SydaRenTariff GeneralTariff
        {
            get
            {
                try
                {
                    var data = ModuleContext.ServiceDictionary.GetValue<string>("GeneralTariff");
                    return new SydaRenTariff(data);
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message, exc);
                    return null;
                }
            }
        }

        public static SydaRenTariff CountrysideTariff
        {
            get
            {
                try
                {
                    var data = ModuleContext.ServiceDictionary.GetValue<string>("CountrysideTariff");
                    return new SydaRenTariff(data);
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message, exc);
                    return null;
                }
            }
        }
    }
}
