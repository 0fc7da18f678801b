// The payment path's logic below its pages (the pages are WPF: they are checked by building them):
// the window of service groups that Others moves, the command that hands a receipt by e-mail to the
// payments receiver, and an old payment's properties carried into the service paid again.
using System.Collections.Generic;
using System.Reflection;
using ClientServices;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.PageContext;
using Garvifen.Common.BusinessObjects;
using Interfaces.PaymentReceiver;
using Moq;
using Utilities;
using Xunit;

namespace Tests.Pages
{
    public class PaymentPathTests
    {
        [Fact]
        public void OthersMovesTheGroupWindowUntilEveryGroupWasShown()
        {
            // Four slots: three groups and Others.
            var context = new ServicesPageContext(10, 4) { GroupsCount = 7 };
            var offsets = new List<int>();
            for (var i = 0; i < 3; i++)
            {
                context.GroupId = ServicesPageContext.OthersGroupId;
                offsets.Add(context.GroupOffset);
            }
            Assert.Equal(new[] { 3, 6, 0 }, offsets);
        }

        [Fact]
        public void ReceiptByEmailGoesToTheReceiverOnlyWithAPaymentAndAnAddress()
        {
            var receiver = new Mock<IPaymentsReceiver>();
            receiver.Setup(o => o.SendPaymentNotification(It.IsAny<PaymentNotification>())).Returns(true);
            var old = DependencyManager.Resolve<IPaymentsReceiver>();
            // ModuleContext keeps the receiver it resolved first.
            var cached = typeof(ModuleContext).GetField("paymentsReceiver", BindingFlags.NonPublic | BindingFlags.Static);
            DependencyManager.RegisterDependency(receiver.Object);
            cached.SetValue(null, null);
            try
            {
                PaymentCommands.SendPaymentNotifictaion.Execute(new PaymentNotification { PayId = 0, NotifyBy = NotificationType.Email, Recipient = "a@b.ua" });
                Assert.False(PaymentCommands.Result);
                PaymentCommands.SendPaymentNotifictaion.Execute(new PaymentNotification { PayId = 42, NotifyBy = NotificationType.Email });
                Assert.False(PaymentCommands.Result);
                PaymentCommands.SendPaymentNotifictaion.Execute("a@b.ua");
                Assert.False(PaymentCommands.Result);
                receiver.Verify(o => o.SendPaymentNotification(It.IsAny<PaymentNotification>()), Times.Never());

                var notification = new PaymentNotification { PayId = 42, NotifyBy = NotificationType.Email, Recipient = "a@b.ua" };
                PaymentCommands.SendPaymentNotifictaion.Execute(notification);
                Assert.True(PaymentCommands.Result);
                // The page reads the result once; the next read has none.
                Assert.Null(PaymentCommands.Result);
                receiver.Verify(o => o.SendPaymentNotification(notification), Times.Once());
            }
            finally
            {
                DependencyManager.RegisterDependency(old);
                cached.SetValue(null, null);
            }
        }

        [Fact]
        public void PropertiesOfAnOldPaymentGoOutAgainWithTheServicePaidAgain()
        {
            var payment = new Payment { Properties = "acc_number=12%3B34;payer_name=Ivan%3DI;" };
            var service = new ClientServiceData(new ServiceInfo());
            service["acc_number", VariableType.UserEntered] = "1";

            service.FillServiceVariable(payment.Properties);

            Assert.Equal("12;34", service.Properties["acc_number"]);
            Assert.Equal("Ivan=I", service.Properties["payer_name"]);
            Assert.Equal(payment.GetParameterDictionary(), new Payment { Properties = service.PropsStr }.GetParameterDictionary());
        }
    }
}
