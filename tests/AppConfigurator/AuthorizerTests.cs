// The service-menu login lock the program registers as IAuthorizer, over the database's records
// of failed logins, locks and unlocks.
using System;
using AuthorizeLocker;
using Tests.Database;
using Xunit;

namespace Tests.AppConfigurator
{
    public class AuthorizerTests : DatabaseTest
    {
        [Fact]
        public void FailedLoginsLockTheLoginUntilAnUnlockIsRecorded()
        {
            var authorizer = new Authorizer(Db);
            var events = "";
            authorizer.LockStarted += (s, e) => events += "started ";
            authorizer.LockReleased += (s, e) => events += "released ";
            Assert.True(authorizer.Login(() => true));
            for (var i = 1; i < Authorizer.MaxFailedAttempts; i++)
                Assert.False(authorizer.Login(() => false));
            Assert.False(authorizer.IsLoginLocked());
            Assert.Equal(Authorizer.MaxFailedAttempts - 1, authorizer.GetFailedAttempts());

            Assert.False(authorizer.Login(() => false));
            Assert.True(authorizer.IsLoginLocked());
            Assert.False(authorizer.IsUnlocked);
            Assert.Equal("started ", events);
            Assert.InRange(authorizer.BlockedTo, DateTime.Now.AddMinutes(118), DateTime.Now.AddMinutes(121));
            Assert.False(authorizer.Login(() => { throw new InvalidOperationException("no check while locked"); }));
            Assert.Equal(0, authorizer.GetFailedAttempts());

            // The server's unlock command: the login opens, and failures while it lasts do not count.
            Db.CreateUnlock(15);
            Assert.True(authorizer.IsUnlocked);
            Assert.Equal("started released ", events);
            Assert.Equal(DateTime.MinValue, authorizer.BlockedTo);
            for (var i = 0; i < Authorizer.MaxFailedAttempts; i++)
                Assert.False(authorizer.Login(() => false));
            Assert.False(authorizer.IsLoginLocked());
            Assert.True(authorizer.Login(() => true));
        }
    }
}
