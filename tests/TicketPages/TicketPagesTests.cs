// The view models of the ticket and lottery pages over a real client session (the pages are WPF
// and don't load under Mono): what the customer picks lands in the user variables the validation
// sends, and the server's answers (trips, trains, cars, sessions) are read as the pages show them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Xml;
using ClientServices;
using Dispatcher.AnimationKeyboards.AutoComplete;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Xaml.BratavexTickets;
using Dispatcher.Xaml.Drarelin;
using Dispatcher.Xaml.Lottery.Models;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Tickets.UZ;
using Interfaces.Language;
using Interfaces.PaymentReceiver;
using Moq;
using Tests.ClientServices;
using Xunit;

namespace Tests.TicketPages
{
    public class TicketPagesTests : KioskTest
    {
        private readonly ClientServiceManager manager = new ClientServiceManager();
        private readonly ClientServiceContext context = new ClientServiceContext();

        public TicketPagesTests()
        {
            Register<IPaymentsReceiver>(new Mock<IPaymentsReceiver>().Object);
            var dictionary = RegisterSession(manager, context);
            var language = new Mock<ILanguageContext>();
            language.Setup(o => o.Translate(It.IsAny<int>())).Returns<int>(uid => "T" + uid);
            language.Setup(o => o.Translate(1264, "uk-UA")).Returns("7|Київ;8|Львів;|Без коду;1|2|3");
            language.Setup(o => o.Translate(1264, "en-US")).Returns("7|Kyiv");
            language.Setup(o => o.Translate(1264, "ru-RU")).Returns("");
            Register(language.Object);
            SaveService(501, 1, 1000, new Commission[0], Param(1, "EntryPage", "Lottery/keno"));
            dictionary.Load();
            context.ChangeUpService(501);
            ForgetModules();
        }

        /// <summary>
        /// The pages reach the session through ModuleContext, which keeps what it resolved first.
        /// </summary>
        private static void ForgetModules()
        {
            foreach (var field in typeof(ModuleContext).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(o => o.FieldType.IsInterface))
                field.SetValue(null, null);
        }

        /// <summary>
        /// Most page models are internal to Dispatcher, and Mono can't check that Tests may see them:
        /// it would load the WPF assembly of Dispatcher's theme attribute. They are reached by name.
        /// </summary>
        private static object Model(string name)
        {
            var type = typeof(PageVM).Assembly.GetType("Dispatcher.Xaml." + name, true);
            return typeof(VariableCachedData).GetMethod("ModelFor", Type.EmptyTypes).MakeGenericMethod(type).Invoke(null, null);
        }

        private static object Get(object model, string property)
        {
            return model.GetType().GetProperty(property).GetValue(model);
        }

        private static void Set(object model, string property, object value)
        {
            model.GetType().GetProperty(property).SetValue(model, value);
        }

        public new void Dispose()
        {
            ForgetModules();
            base.Dispose();
        }

        [Fact]
        public void KenoBetHoldsUpToTenPickedNumbersForTheSession()
        {
            var keno = VariableCachedData.ModelFor<KenoVM>();
            Assert.Same(keno, VariableCachedData.ModelFor<KenoVM>());
            Assert.Equal(80, keno.Numbers.Length);
            Assert.False(keno.NextButtonEnabled);

            keno.Numbers[32].IsSelected = true;
            keno.Numbers[4].IsSelected = true;
            Assert.Equal("5,33", context.UserVariables["numbers"]);
            Assert.True(keno.NextButtonEnabled);

            foreach (var number in keno.Numbers.Skip(60))
                number.IsSelected = true;
            Assert.Equal(10, keno.PickedNumbers.Length);
            Assert.False(keno.Numbers[68].IsSelected);
            Assert.Equal("5,33,61,62,63,64,65,66,67,68", context.UserVariables["numbers"]);

            foreach (var number in keno.Numbers)
                number.IsSelected = false;
            Assert.Equal("", context.UserVariables["numbers"]);
            Assert.False(keno.NextButtonEnabled);
        }

        [Fact]
        public void RailTripIsChosenFromStationsCarsAndSeatsAndSummedUp()
        {
            var enter = Model("TicketsUA.TicketsUaEnterVm");
            Assert.Equal(new[] { "Київ", "Львів" }, ((AutoCompleteEntry[])Get(enter, "UaRoutes")).Select(o => o.DisplayName));
            Set(enter, "StationFromDisplay", "kyiv");
            Set(enter, "StationToDisplay", "Одеса");
            Set(enter, "DispatchDateDisplay", "01.06.2024");
            Assert.Equal("7", context.UserVariables["station_from"]);
            Assert.False((bool)Get(enter, "DataValid"));
            Set(enter, "StationToDisplay", "львів");
            Assert.True((bool)Get(enter, "DataValid"));
            Assert.Equal("8", context.UserVariables["station_to"]);

            context.AllVariables["trains_list_json"] = "[{\"Name\":\"091К\",\"DepartureStation\":\"Київ\",\"ArrivalStation\":\"Львів\",\"TravelTimeTS\":\"05:30:00\"}]";
            var trains = Model("TicketsUA.TrainSelectVM");
            Set(trains, "SelectedTrain", ((IEnumerable<Train>)Get(trains, "CurrentItems")).Single());
            Assert.Equal("091К", context.UserVariables["train_number"]);

            context.AllVariables["train_info_json"] = "{\"Cars\":[" +
                "{\"Id\":\"1\",\"Name\":\"01\",\"CarType\":\"Kype\",\"TicketCost\":300,\"FreeSeatsIds\":[1,2,3,4]}," +
                "{\"Id\":\"2\",\"Name\":\"02\",\"CarType\":\"Platzkart\",\"TicketCost\":150,\"FreeSeatsIds\":[9]}," +
                "{\"Id\":\"3\",\"Name\":\"03\",\"CarType\":\"Kype\",\"TicketCost\":350,\"FreeSeatsIds\":[5,6]}]}";
            var seats = Model("TicketsUA.TrainTypeSelectVM");
            var types = (GroupedType[])Get(seats, "Types");
            Assert.Equal(CarType.Kype, types[0].Type);
            Assert.Equal(350m, types[0].Amount);
            Assert.Equal(6, types[0].FreeSeats);
            Func<Car[]> cars = () => ((IEnumerable<Car>)Get(seats, "CurrentCars")).ToArray();
            Assert.Equal(new[] { "01", "03" }, cars().Select(o => o.Name));
            Set(seats, "SelectedType", types[1]);
            Set(seats, "SelectedCar", cars().Single());
            Set(seats, "SelectedSeats", 2);
            Assert.Equal("2", context.UserVariables["car_id"]);
            Assert.Equal(0, context.UserVariables["count_down"]);

            context.AllVariables["seats_numbers"] = "9";
            var summary = Activator.CreateInstance(typeof(PageVM).Assembly.GetType("Dispatcher.Xaml.TicketsUA.SummaryVm", true), true);
            Assert.Equal("T1285 091К (T1288- 5 T1289 30 T1290)", Get(summary, "Name"));
            Assert.Equal("T1334: 02 (T1291)", Get(summary, "Type"));
            Assert.Equal("T1363 2 (9)", Get(summary, "Seats"));
        }

        [Fact]
        public void BusTripGivesAPassengerATariffWithItsDiscountDetail()
        {
            var trip = new XmlDocument();
            trip.LoadXml("<TRIP><ID>55</ID><NUMBER>101</NUMBER><TOTAL_COST>12,50</TOTAL_COST><START_CITY_NAME>Київ</START_CITY_NAME>" +
                         "<STATION_BEGIN_NAME>Київ</STATION_BEGIN_NAME><STATION_BEGIN_ADDRESS>Центральна</STATION_BEGIN_ADDRESS>" +
                         "<TARIFF><SHORT_NAME>YSI1</SHORT_NAME><ISIC>S123</ISIC><STUDENT_TICKET>K9</STUDENT_TICKET></TARIFF>" +
                         "<TARIFF><SHORT_NAME>YS</SHORT_NAME><STUDENT_TICKET>K9</STUDENT_TICKET></TARIFF>" +
                         "<TARIFF><SHORT_NAME>YG</SHORT_NAME></TARIFF><TARIFF><SHORT_NAME>ADULT</SHORT_NAME></TARIFF></TRIP>");

            var item = new TripInfoItem(trip.DocumentElement);

            Assert.Equal(12.5m, item.TotalCost);
            Assert.Equal("Київ, (Центральна)", item.StationBeginFull);
            Assert.Equal(new[] { 1, 2, 3, 4 }, item.PassengerInfoList.Select(o => o.ItemNumber));
            Assert.Equal(new[] { "S123", "K9", "T1347", "" }, item.PassengerInfoList.Select(o => o.DiscountShortName));
        }

        [Fact]
        public void EventTicketsCostTheSessionPriceEachAndDaysShowSixAPage()
        {
            var vm = Activator.CreateInstance(typeof(PageVM).Assembly.GetType("Dispatcher.Xaml.BratavexTickets.TicketSelectVM", true), true);
            Set(vm, "Days", Enumerable.Range(1, 14).Select(o => new Day { DayDesc = o.ToString() }).ToList());
            Assert.False((bool)Get(vm, "CanGoNext"));
            Set(vm, "SelectedSeance", new Seance { Price = 250m });
            Set(vm, "TicketsCount", 3);
            Assert.Equal(750m, Get(vm, "TotalAmount"));
            Assert.True((bool)Get(vm, "CanGoNext"));

            var left = (ICommand)Get(vm, "ScrollLeftCommand");
            var right = (ICommand)Get(vm, "ScrollRightCommand");
            Assert.False(left.CanExecute(null));
            right.Execute(null);
            right.Execute(null);
            Assert.Equal(new[] { "13", "14" }, ((IEnumerable<Day>)Get(vm, "ShowDays")).Select(o => o.DayDesc));
            Assert.False(right.CanExecute(null));
        }
    }
}
