/*
 * Describes one session, filled either property by property, as GetItem does, or from a Seance XML
 * element plus its day's date. Only the parameterless constructor creates Atributes; the XML
 * constructor leaves it null and keeps the price as raw text in PriceValues rather than in Price.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Utilities.ExtensionHelpers;
using log4net;

namespace Dispatcher.Xaml.BratavexTickets
{
    /** <summary>
     ** Seance - a single session of an event. 
     ** </summary>
     **/
    public class Seance
    {
        private readonly ILog logger = LogManager.GetLogger("Seance");        
        public Seance()
        {
            Atributes = new Dictionary<string, string>();
        }

        public Seance(XElement xel, DateTime date)
        {
            try
            {
                EventID = xel.Attribute("event_id").ToStringValue();

                var smtime = xel.Element("Time").ToStringValue();
                // Time is read by position, characters 0–1 as hours and 3–4 as minutes, so 18:30
                // adds 18 hours and 30 minutes to the date; a shorter or non-numeric value throws
                // and is logged, leaving Time null.
                date = date.AddHours(Convert.ToDouble(smtime.Substring(0, 2)));
                date = date.AddMinutes(Convert.ToDouble(smtime.Substring(3, 2)));

                Time = date;
                Desc = xel.Element("Desc").ToStringValue();
                HallName = xel.Element("HallName").ToStringValue();
                PriceValues = xel.Element("Price").ToStringValue();
            }
            catch (Exception ex) { logger.Error(ex.Message, ex); }
        }
        public override string ToString()
        {
            return string.Format("{0} - {1}", HallName, Time);
        }
        public string EventID { get; set; }
        public DateTime? Time { get; set; }
        public decimal Price { get; set; }
        public decimal? TicketsAvail { get; set; }
        public string Desc { get; set; }
        public string HallName { get; set; }
        public Dictionary<string, string> Atributes { get; set; }
        public string PriceValues { get; set; }
        public bool IsSelected { get; set; }
    }

}
