/*
 * The group dictionary: the display settings of the service groups, read through XmlDictionary
 * with the group id in place of the service id. A group's "Image" is its picture, "Uid" the
 * language UID of its caption and "SortOrder" its place on the groups page; a group without
 * settings gets no image, UID 0 and sort order 0. Initialize loads the parameters once the
 * database is up, and Uninitialize drops them.
 */
namespace Repositories.Group
{
    using System;
    using Interfaces.ServiceGroup;
    using Garvifen.Common.BusinessObjects.Enums;
    using Repositories.Dictionary;

    /// <summary>
    /// Словарь групп услуг.
    /// </summary>
    public class XmlGroupDictionary : XmlDictionary, IGroupDictionary
    {
        public XmlGroupDictionary()
            : base(DictionaryName.GroupDictionary)
        {
        }

        public InitializePriority InitPriority
        {
            get { return InitializePriority.Normal; }
        }

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            this.Reload();
            this.IsInitialized = true;
        }

        public void Uninitialize()
        {
            this.Data = null;
            this.IsInitialized = false;
        }

        public Uri GetImage(int groupId)
        {
            return this.GetValue<Uri>(groupId, "Image");
        }

        public int GetSortOrder(int groupId)
        {
            return this.GetValue<int>(groupId, "SortOrder");
        }

        public int GetUid(int groupId)
        {
            return this.GetValue<int>(groupId, "Uid");
        }
    }
}
