/*
 * Looks up a service group's image Uri, sort order and uid by group id, and inherits
 * IInitializable.
 */
using System;

namespace Interfaces.ServiceGroup
{
    public interface IGroupDictionary: IInitializable
    {
        Uri GetImage(int groupId);
        int GetSortOrder(int groupId);
        int GetUid(int groupId);
    }
}
