// The bank lookup asks the stand-in terminal server for a bank's name by its code (MFO).
using Tests.PaymentsSender;
using Xunit;
using Controller = BNCController.BNCController;

namespace Tests.BNCController
{
    public class BNCControllerTests : TerminalTest
    {
        [Fact]
        public void BankNameIsFoundByMfoAndAnUnknownCodeFails()
        {
            Server.State.Banks["300001"] = "First bank";
            var controller = new Controller();
            string name;

            Assert.True(controller.GetBankNameByMFO("300001", out name));
            Assert.Equal("First bank", name);
            Assert.False(controller.GetBankNameByMFO("399999", out name));
            Assert.Equal("Ошибка при получении названия банка", name);
        }
    }
}
