/*
 * A part of the database layer, the partial class that implements every terminal DB interface.
 * This part adds two lazily resolved dependencies that the other parts share.
 */
using System.Data.SQLite;

using Interfaces.DB;
using Interfaces;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;
using SettingsConfig;
using Utilities;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        protected INCPContext NcpContext
        {
            get
            {
                // Resolved from DependencyManager on first access and cached in _ncpContext. A
                // null result is not cached, so the next access resolves again.
                return _ncpContext ?? (_ncpContext = DependencyManager.Resolve<INCPContext>());
            }
        }

        protected Settings Settings
        {
            get
            {
                // Uses the same lazy pattern for Settings, cached in _settings.
                return _settings ?? (_settings = DependencyManager.Resolve<Settings>());
            }
        }
    }
}
