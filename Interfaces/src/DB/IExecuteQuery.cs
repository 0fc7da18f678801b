/*
 * Runs raw query text against the database: a select returns one string, any other statement an
 * int.
 */
namespace Interfaces.DB
{
    public interface IExecuteQuery
    {
        string ExecuteSelectQuery(string text);
        int ExecuteOtherQuery(string text);
    }
}
