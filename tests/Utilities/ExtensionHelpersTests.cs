// The helpers the modules rest on for values that may be missing: collections, conversions of
// variable and server text, XML nodes, printer template attributes and the shared payment state.
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using Garvifen.Common.BusinessObjects;
using Interfaces.Printers.Enum;
using Utilities;
using Utilities.ExtensionHelpers;
using Xunit;

namespace Tests.Utilities
{
    public class ExtensionHelpersTests
    {
        [Fact]
        public void NullCollectionsCountAsEmpty()
        {
            List<int> none = null;
            Assert.True(none.IsEmpty());
            Assert.True(new int[0].IsEmpty());
            Assert.False(new[] { 1 }.IsEmpty());
            Assert.Equal(0, none.SafeCount());
            Assert.Equal(2, new Dictionary<int, string> { { 1, "a" }, { 2, "b" } }.SafeCount());
        }

        [Fact]
        public void SafeValueGivesDefaultForMissingKeyOrDictionary()
        {
            var parameters = new Dictionary<string, object> { { "EntriesEN", "x" } };
            Dictionary<string, object> none = null;
            Assert.Equal("x", parameters.SafeValue("EntriesEN"));
            Assert.Null(parameters.SafeValue("EntriesUA"));
            Assert.Null(none.SafeValue("EntriesEN"));
        }

        [Fact]
        public void RemoveWhereRemovesOnlyMatchingItems()
        {
            ICollection<string> ignore = new List<string> { "AT+CSQ", "at+csq", "AT+COPS" };
            ignore.RemoveWhere(o => o.Equals("AT+CSQ", System.StringComparison.InvariantCultureIgnoreCase));
            Assert.Equal(new[] { "AT+COPS" }, ignore);
        }

        [Fact]
        public void AggregatedStringIsInvariantWhateverTheCurrentCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("uk-UA");
            try
            {
                Assert.Equal("1,2,3", new[] { 1, 2, 3 }.AggregatedStringWithSeparator(","));
                Assert.Equal("1.5|2", new[] { 1.5m, 2m }.AggregatedStringWithSeparator("|"));
                Assert.Equal(string.Empty, new int[0].AggregatedStringWithSeparator(","));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ConversionsOfMissingOrUnreadableValuesNeverThrow()
        {
            Assert.Equal(12.5m, "12,5".ToNullableDecimal());
            Assert.Equal(12.5m, " 12.5 ".ToNullableDecimal());
            Assert.Null(string.Empty.ToNullableDecimal());
            Assert.Null("abc".ToNullableDecimal());
            Assert.Equal(0m, ((object)null).SafeDecimal());
            Assert.Equal(7m, "7".ParseDecimal());
            Assert.Equal(0, ConverterHelper.ToInt(null));
            Assert.Equal(42, ConverterHelper.ToInt("42"));
            Assert.Null("x".ToNullableInt());
            Assert.Equal(8, ((object)8).ToNullableInt());
            Assert.Equal(5L, "5".ToNullableLong());
            Assert.Equal(string.Empty, ((object)null).SafeString());
            Assert.Equal("3", ((object)3).SafeString());
        }

        [Fact]
        public void MissingXmlNodesGiveEmptyTextNullOrZero()
        {
            var seance = XElement.Parse("<Seance event_id=\"17\" BannerId=\"4\"><Time>18:30</Time><Price>12.50</Price></Seance>");
            Assert.Equal("17", seance.Attribute("event_id").ToStringValue());
            Assert.Equal("17", seance.Attribute("event_id").SafeString());
            Assert.Equal(string.Empty, seance.Attribute("day_desc").SafeString());
            Assert.Equal(string.Empty, seance.Element("Desc").ToStringValue());
            Assert.Equal(4, seance.Attribute("BannerId").ToIntValue());
            Assert.Equal(0, seance.Attribute("Type").ToIntValue());
            Assert.Equal(12.5m, seance.Element("Price").ToDecimalValue());
            Assert.Null(seance.Element("TicketsAvail").ToNullableDecimalValue());
            Assert.Equal(18, seance.Element("Time").ToNullableDateTimeValue("HH:mm").Value.Hour);
            Assert.Null(seance.Element("Price").ToNullableDateTimeValue("HH:mm"));
            Assert.Null(seance.Element("Date").ToNullableDateTimeValue("HH:mm"));
        }

        [Fact]
        public void VariableTextIsTrimmedAndEmptyWithoutValue()
        {
            Assert.Equal("0123", ValueFormatter.Trim(new Variable("account", " 0123 ", VariableType.Requisite)));
            Assert.Equal(string.Empty, ValueFormatter.Trim(new Variable("account", null, VariableType.Requisite)));
            Assert.Equal("1.50", ValueFormatter.FormatAmount(1.5m, "N2"));
        }

        [Fact]
        public void TemplateAttributesGivePrinterAlignmentAndFont()
        {
            Assert.Equal(AlignType.AlignTypeCenter, "Center".ToAlignType());
            Assert.Equal(AlignType.AlignTypeRight, "right".ToAlignType());
            Assert.Equal(AlignType.AlignTypeLeft, ((string)null).ToAlignType());
            Assert.Equal(2, "2".ToFont());
            Assert.Equal(1, "b".ToFont());
            Assert.Equal(0, string.Empty.ToFont());
            Assert.Equal(1, 7.Clamp(0, 1));
            Assert.Equal(0, 0.Clamp(0, 1));
        }

        [Fact]
        public void PaymentIsBusyFromFirstBillUntilClosed()
        {
            var state = PaymentProcessing.PaymentReceiverState;
            try
            {
                foreach (var busy in new[] { PrState.Receiving, PrState.Validating, PrState.Closing })
                {
                    PaymentProcessing.PaymentReceiverState = busy;
                    Assert.True(PaymentProcessing.IsBusy);
                }
                foreach (var free in new[] { PrState.Idle, PrState.NotInitialized, PrState.Error, PrState.ReadyToWork })
                {
                    PaymentProcessing.PaymentReceiverState = free;
                    Assert.False(PaymentProcessing.IsBusy);
                }
            }
            finally
            {
                PaymentProcessing.PaymentReceiverState = state;
            }
        }
    }
}
