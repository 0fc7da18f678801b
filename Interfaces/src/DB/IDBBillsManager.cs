/*
 * Stores bill acceptance records and answers whether a given denomination may be accepted.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBBillsManager
    {
        int UpdateBillAcceptInfos(List<BillAcceptInfo> infos);

        bool CanAcceptBill(int denomination);
    }
}
