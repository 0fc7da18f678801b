// The service clients try the kiosk's address table in order, then the settings' address, and
// write each outcome back to the table.
using System;
using System.Linq;
using Garvifen.Common.BusinessObjects;
using Network.ServiceClients;
using Xunit;

namespace Tests.Network
{
    public class AddressFallbackTests : NetworkTest
    {
        private readonly Address closed = new Address(new Uri(ClosedAddress("UpdatesService")));
        private readonly Address served;

        public AddressFallbackTests()
        {
            served = new Address(new Uri(NetworkSettings.UpdatesServiceURL));
        }

        private UpdatesServiceClient Open(string reserve)
        {
            var client = new UpdatesServiceClient(reserve, null);
            client.Open();
            return client;
        }

        [Fact]
        public void TakesTheFirstAddressThatAnswersAndRecordsEachOutcome()
        {
            Addresses.AddRange(new[] { closed, served, new Address(new Uri(ClosedAddress("UpdatesService"))) });

            using (UpdatesServiceClient client = Open(ClosedAddress("UpdatesService")))
                client.UpdateSoftwareVersion("1.0");

            Assert.Equal(new[] { closed, served }, AddressStates);
            Assert.Equal(false, closed.Reachable);
            Assert.Equal(true, served.Reachable);
            Assert.Equal("1.0", Server.Received<string>("UpdateSoftwareVersion").Single());
        }

        [Fact]
        public void FallsBackToTheSettingsAddressLast()
        {
            Addresses.Add(closed);

            using (UpdatesServiceClient client = Open(NetworkSettings.UpdatesServiceURL))
                client.UpdateSoftwareVersion("1.1");

            Assert.Equal(new[] { closed }, AddressStates);
            Assert.Equal("1.1", Server.Received<string>("UpdateSoftwareVersion").Single());
        }

        [Fact]
        public void FailsWhenNoAddressAnswers()
        {
            Addresses.Add(closed);
            string reserve = ClosedAddress("UpdatesService");

            Assert.ThrowsAny<Exception>(() => Open(reserve));
            Assert.Equal(new[] { closed.Uri, new Uri(reserve) }, AddressStates.Select(o => o.Uri));
        }
    }
}
