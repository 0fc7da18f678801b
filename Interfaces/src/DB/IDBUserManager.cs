/*
 * User lookup by login and password hash, bulk user update, a user count and a per-group survey
 * flag.
 */
using System;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBUserManager
    {
        Garvifen.Common.BusinessObjects.User GetUser(String login, String passwordMD5);

        void UpdateUsers(List<Garvifen.Common.BusinessObjects.User> users);

        int ServiceUsersCount { get; }

        /// <summary>
        /// Returns bool?, so callers must handle null as well as true and false.
        /// </summary>
        bool? IsOnlySurvey(int? userGroupId);
    }
}
