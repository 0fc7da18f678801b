/*
 * Deletes stored log entries, with one DateTime as the bound.
 */
using System;

namespace Interfaces.DB
{
    public interface IDBLogsManager
    {
        void DeleteLogsEntry(DateTime from);
    }
}
