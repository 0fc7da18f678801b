/*
 * Builds a day of sessions from an Event XML element: it reads day_desc, parses event_date as
 * dd.MM.yyyy and turns each Seance child into a Seance set on that date.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Utilities.ExtensionHelpers;
using log4net;
using System.Globalization;

namespace Dispatcher.Xaml.BratavexTickets
{
    /** <summary>
     ** MovieEvent - a set of seances on a certain day. 
     ** </summary>
     **/
    public class MovieEvent
    {
        private static readonly ILog Logger = LogManager.GetLogger("MovieEvent");

        public MovieEvent(XElement xel)
        {
            try
            {
                DayDescription = xel.Attribute("day_desc").SafeString();
                Date = DateTime.ParseExact(xel.Attribute("event_date").SafeString(), 
                    "dd.MM.yyyy", CultureInfo.InvariantCulture);
                var seances = xel.Elements("Seance");
                // An exception before this line, such as a date in another format, is logged and
                // leaves Seances null.
                Seances = seances.Select(xElement => new Seance(xElement, Date)).ToArray();
            }
            catch (Exception ex) { Logger.Error(ex.Message, ex); }
        }
        public Seance[] Seances { get; set; }
        public string DayDescription { get; set; }
        public DateTime Date { get; set; }
    }

} // END
