/*
 * A single operation for restoring the database password, taking no arguments and returning
 * nothing.
 */
namespace Interfaces.DB
{
    public interface IRestoreDatabasePassword
    {
        void RestoreDatabasePassword();        
    }
}
