// Receipt signatures: the terminal certificate signs, and a receipt that carries <signature/>
// prints the signature of its text, which verifies against the certificate.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DigitalSignatureProvider;
using DigitalSignatureProvider.Interfaces;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Moq;
using PrintersManager;
using Tests.Database;
using Utilities;
using Xunit;

namespace Tests.DigitalSignature
{
    public class SignatureTests : DatabaseTest, IDisposable
    {
        private readonly IDigitalSignatureProvider registered = DependencyManager.Resolve<IDigitalSignatureProvider>();

        public SignatureTests()
            : base(false)
        {
            DependencyManager.RegisterDependency<IBinarySerializer>(() => new BinarySerializer());
            var binarySerializer = DependencyManager.Resolve<IBinarySerializer>();
            DependencyManager.RegisterDependency<IDigitalSignatureProvider>(() => new GarvifenSignatureProvider(binarySerializer));
        }

        void IDisposable.Dispose()
        {
            DependencyManager.RegisterDependency(registered);
            Dispose();
        }

        private static bool Verifies(X509Certificate2 certificate, string text, string signature)
        {
            return certificate.GetRSAPublicKey().VerifyData(new BinarySerializer().Serialize(text), Convert.FromBase64String(signature),
                HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }

        [Fact]
        public void TheTerminalCertificateSignsAndNothingSignsWithoutIt()
        {
            var provider = DependencyManager.Resolve<IDigitalSignatureProvider>();
            Assert.Throws<InvalidOperationException>(() => provider.Sign("receipt"));

            var certificate = ImportCertificate(1234, true);
            var signature = Convert.ToBase64String(provider.Sign("receipt"));

            Assert.True(Verifies(certificate, "receipt", signature));
            Assert.False(Verifies(certificate, "receipt 2", signature));
        }

        [Fact]
        public void AReceiptWithASignatureTagCarriesTheSignatureOfItsText()
        {
            var certificate = ImportCertificate(1234, true);
            var parameters = new StringDictionary { { "sum", "5" } };
            const string template = "<check>Sum %sum%<signature/></check>";

            var rendered = new XmlCheckPrint();
            rendered.PrintCheck(null, template, parameters, false);
            Assert.Equal("<check>Sum 5</check>", rendered.UnsignedPart);
            Assert.Equal("<check>Sum 5<signature>" + rendered.DigitalSignature + "</signature></check>", rendered.Text);
            Assert.True(Verifies(certificate, rendered.UnsignedPart, rendered.DigitalSignature));

            var printed = new List<string>();
            var printer = new Mock<IPrinter>();
            printer.SetupProperty(p => p.FontSettings, new FontSettings());
            printer.Setup(p => p.PrinterState).Returns(PrinterState.PrinterStateOnline);
            printer.Setup(p => p.PrintText(It.IsAny<string>(), It.IsAny<bool>())).Callback<string, bool>((text, lf) => printed.Add(text));
            var check = new CheckPrint();
            check.PrintCheck(new List<IPrinter> { printer.Object }, template, parameters, false);

            Assert.Equal(new[] { "Sum 5", check.DigitalSignature }, printed);
            Assert.True(Verifies(certificate, "<check>Sum 5</check>", check.DigitalSignature));
        }
    }
}
