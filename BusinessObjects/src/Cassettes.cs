/*
 * A bill cassette of the validator with the bills counted in it, the bills a kiosk may accept,
 * and one denomination's count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects
{
    [DataContract(Name = "Cassette", Namespace = "")]
    public class Cassette
    {
        public Cassette()
        {
            BillsInfos = new List<BillsInfo>();
        }

        [DataMember] public long CassetteID { get; set; }
        [DataMember] public DateTime TimeInstalled { get; set; }
        [DataMember] public DateTime? TimeRemoved { get; set; }
        [DataMember] public int Capacity { get; set; }
        [DataMember] public int? RemovedBy { get; set; }
        [DataMember] public List<BillsInfo> BillsInfos { get; set; }

        /// <summary>
        /// Номер кассеты, он же номер инкассационного мешка.
        /// </summary>
        public override string ToString()
        {
            return CassetteID.ToString();
        }
    }

    [DataContract(Name = "BillsInfo", Namespace = "")]
    public class BillsInfo
    {
        [DataMember] public decimal Denomination { get; set; }
        [DataMember] public int BillsCount { get; set; }
        [DataMember] public Currency Currency { get; set; }
        [DataMember] public int? UnsuccessfulTries { get; set; }
        [DataMember] public bool Fake { get; set; }
    }

    [DataContract(Name = "BillAcceptInfo", Namespace = "")]
    public class BillAcceptInfo
    {
        [DataMember] public int Denomination { get; set; }
        [DataMember] public bool Allowed { get; set; }
    }
}
