/*
 * Holds one route from the Windows routing table and builds it from a regex match. It tells the
 * active-route and persistent-route forms apart by how many groups the pattern defines.
 */
using System;
using System.Text.RegularExpressions;

namespace Network.Data
{
    public class WindowsRoute
    {
        public string Destination { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public bool IsOnLinkGateway { get; set; }
        public string Interface { get; set; }
        public int Metric { get; set; }
        public bool IsPersistent { get; set; }
        public bool IsAutoMetric { get; set; }

        public static WindowsRoute Parse(Match data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            // Groups.Count counts every group the pattern defines plus group 0, whether or not
            // each one matched, so it tells the two patterns apart.
            if (data.Groups.Count == 7)
            {
                var groups = data.Groups;
                var route = new WindowsRoute
                                {
                                    Destination = groups[1].Value,
                                    Mask = groups[2].Value
                                };
                // An unmatched gateway group marks an on-link route; group 3 is not read.
                if (!groups[4].Success)
                    route.IsOnLinkGateway = true;
                else
                    route.Gateway = groups[4].Value;
                route.Interface = groups[5].Value;
                // Convert.ToInt32 throws on a non-numeric metric here, unlike the TryParse used
                // for persistent routes.
                route.Metric = Convert.ToInt32(groups[6].Value);
                return route;
            }
            if (data.Groups.Count == 5)
            {
                var groups = data.Groups;
                var route = new WindowsRoute
                {
                    IsPersistent = true,
                    Destination = groups[1].Value,
                    Mask = groups[2].Value,
                    Gateway = groups[3].Value,
                };
                int metric;
                // A metric that is not a number sets IsAutoMetric and leaves Metric at 0.
                if (int.TryParse(groups[4].Value, out metric))
                    route.Metric = metric;
                else
                    route.IsAutoMetric = true;

                return route;
            }
            // Any other group count gives null.
            return null;
        }

        public override string ToString()
        {
            return string.Format(
                "Destination:{0}, Gateway: {1}, Interface:{2}, Metric: {3}, IsPersistent:{4}",
                Destination,
                IsOnLinkGateway ? "On-link" : Gateway.ToString(),
                Interface,
                Metric,
                IsPersistent);
        }
    }
}
