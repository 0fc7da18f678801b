/*
 * Railway tickets: a train offer, the train with its cars, one car with its class, price and free
 * seats, and the per-class summary the car choice shows.
 */
using System;

namespace Garvifen.Common.BusinessObjects.Tickets.UZ
{
    public class Train
    {
        public string Name { get; set; }
        public string DepartureStation { get; set; }
        public string ArrivalStation { get; set; }
        public DateTime DepartureDate { get; set; }
        public DateTime ArrivalDate { get; set; }
        public TimeSpan TravelTimeTS { get; set; }
    }

    public class TrainInfo
    {
        public Car[] Cars { get; set; }
    }

    public class Car
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public CarType CarType { get; set; }
        public decimal TicketCost { get; set; }
        public int[] FreeSeatsIds { get; set; }
    }

    public class GroupedType
    {
        public CarType Type { get; set; }
        public decimal Amount { get; set; }
        public int FreeSeats { get; set; }
    }
}
