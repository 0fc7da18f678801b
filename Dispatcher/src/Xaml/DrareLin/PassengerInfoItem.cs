/*
 * One passenger of a bus trip: the tariff the server offers for the seat (a TARIFF node of the
 * trip) and the details the passenger pages fill in. Its number is one-based; the variables of the
 * passenger use it less one as their suffix.
 */
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Xaml.Drarelin
{
    public class PassengerInfoItem
    {
        public PassengerInfoItem()
        {
        }

        /// <summary>
        /// Reads the tariff's short name and the discount details the server already knows.
        /// </summary>
        public PassengerInfoItem(System.Xml.XmlNode node)
        {
            ShortName = DispatcherCommon.GetNodeValue(node, @"SHORT_NAME") ?? string.Empty;
            DateBirthday = DispatcherCommon.GetNodeValue(node, @"BIRTHDAY");
            NumberStudentTicket = DispatcherCommon.GetNodeValue(node, @"STUDENT_TICKET");
            NumberISIC = DispatcherCommon.GetNodeValue(node, @"ISIC");
        }

        public int ItemNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DateBirthday { get; set; }
        public string NumberStudentTicket { get; set; }
        public string NumberISIC { get; set; }
        public string ShortName { get; set; }
        public string DiscountShortName { get; set; }
    }
}
