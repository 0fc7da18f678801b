/*
 * The service dictionary: the parameters of every service, read through XmlDictionary, plus the
 * mobile top-up services found by phone number. A mobile service lists its operator prefixes in
 * the "Codes" parameter of its "Phone" group, separated by '|', and these services are the
 * additional services offered besides a payment.
 */
namespace Repositories.Dictionary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Interfaces;
    using Garvifen.Common.BusinessObjects;

    /// <summary>
    /// Словарь параметров услуг.
    /// </summary>
    public class XmlServiceDictionary : XmlDictionary, IServiceDictionary
    {
        public XmlServiceDictionary()
            : base(DictionaryName.ServiceDictionary)
        {
        }

        /// <summary>
        /// Active mobile services in service id order.
        /// </summary>
        public IEnumerable<ServiceInfo> AdditionalServices
        {
            get
            {
                return this.MobileServiceCodes
                    .Select(o => this.ServiceDataProvider.GetServiceInfo(o.Key))
                    .Where(o => o != null && o.Service.Activated);
            }
        }

        /// <summary>
        /// The first active mobile service whose prefix starts the number (or is the number, with
        /// isExactCode) and whose limits take needAddAmount when it is given; null if none.
        /// </summary>
        public ServiceInfo FindMobileAdditionalService(string phoneNumber, bool isExactCode = false, decimal? needAddAmount = null)
        {
            var candidates = this.MobileServiceCodes
                .Where(o => o.Value.Any(code => isExactCode ? phoneNumber == code : phoneNumber.StartsWith(code, StringComparison.Ordinal)));
            foreach (var candidate in candidates)
            {
                var info = this.ServiceDataProvider.GetServiceInfo(candidate.Key);
                if (info == null || !info.Service.Activated)
                {
                    continue;
                }

                if (needAddAmount.HasValue && (info.Service.PayMin > needAddAmount || info.Service.PayMax < needAddAmount))
                {
                    continue;
                }

                return info;
            }

            return null;
        }

        /// <summary>
        /// Service id and prefixes of every service that has phone codes.
        /// </summary>
        private IEnumerable<KeyValuePair<int, string[]>> MobileServiceCodes
        {
            get
            {
                var data = this.Data;
                if (data == null)
                {
                    return Enumerable.Empty<KeyValuePair<int, string[]>>();
                }

                return data.Keys.OrderBy(id => id)
                    .Select(id => new KeyValuePair<int, string[]>(id, (this.GetValue<string>(id, "Phone", "Codes") ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)))
                    .Where(o => o.Value.Length > 0)
                    .ToArray();
            }
        }
    }
}
