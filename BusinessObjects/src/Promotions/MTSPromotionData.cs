/*
 * Plain promotion data with cash amounts, a banner style and an id; the debugger shows it as, for
 * example, "100 - 20|5 Style:(red)".
 */
using System.Diagnostics;

namespace Garvifen.Common.BusinessObjects.Promotions
{
    [DebuggerDisplay("{MinimalCashAmount} - {AdditionalAmount}|{GiftAmount} Style:({BannerStyle})")]
    public class MTSPromotionData
    {
        public decimal MinimalCashAmount { get; set; }
        public decimal AdditionalAmount { get; set; }
        public decimal GiftAmount { get; set; }
        public string BannerStyle { get; set; }
        public string Id { get; set; }
    }
}
