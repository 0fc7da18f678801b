/*
 * Returns the MD5 hash of a string, as a string.
 */
using System;

namespace Interfaces.Statistic
{
    public interface ICryptoSystem
    {
        String GetMD5Hash(String str);
    }
}
