/*
 * Keeps the service groups for the page and tracks which one is selected. Groups are loaded once
 * under groupLocker, sorted by the order from the group dictionary and cached. When there are more
 * groups than fit, they are shown in windows of DisplayGroupCount - 1 groups plus a trailing
 * Others entry, and choosing Others moves the window on. Choosing a real group or the top group
 * drops the cached group services, returns to the first page and reloads the services, so Groups
 * must have been read before GroupId is set to a group. Menu buttons are chosen through ButtonId,
 * which switches the page into button view.
 */
using System.Collections.Generic;
using System.Linq;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Garvifen.Common.BusinessObjects;
using Utilities;
using System.Threading;
using Interfaces.ServiceGroup;

namespace Dispatcher.PageContext
{
    public partial class ServicesPageContext
    {
        /// <summary>
        /// Sorted group list shared between threads; null means not loaded yet, and
        /// InvalidateGroups sets it back to null to force a reload on the next read of Groups.
        /// </summary>
        private volatile List<ServicesGroup> cachedGroups;
        /// <summary>
        /// Extra entry placed last when the groups don't fit; its id, OthersGroupId, is treated by
        /// the GroupId setter as "show the next window" rather than as a real group.
        /// </summary>
        private static readonly ServicesGroup OthersGroup = new ServicesGroup(OthersGroupId, "Другое", "Группа для отображения других групп");
        private readonly object groupLocker = new object();
        private IGroupDictionary groupDictionary;
        protected IGroupDictionary GroupDictionary
        {

            get { return groupDictionary ?? (groupDictionary = DependencyManager.Resolve<IGroupDictionary>()); }
        }

        /// <summary>
        /// Count of all loaded groups, taken before windowing, so it can exceed the number shown.
        /// </summary>
        public int GroupsCount { get; set; }
        //Отображаемое количество групп
        private int displayGroupCount;
        private int groupOffset;
        public List<ServicesGroup> Groups
        {
            get
            {
                // Double-checked locking: the volatile field is tested outside the lock for speed
                // and again inside, so only one caller loads.
                if (cachedGroups == null)
                {
                    // нужно сделать лок на объект, который создается в контесктной области
                    // создается поток другой (dispatcher слушает)
                    lock (groupLocker)
                    {
                        if (cachedGroups == null)
                        {
                            cachedGroups =
                                DBContext.ServiceManager.Groups;

                            GroupsCount = cachedGroups.Count;


                            cachedGroups =
                                cachedGroups.OrderBy(o => GroupDictionary.GetSortOrder(o.GroupID)).ToList();
                        }
                    }
                }

                if (GroupsCount <= DisplayGroupCount)
                    return cachedGroups;

                // Example with 9 groups and DisplayGroupCount 4: offset 0 shows groups 0-2, offset
                // 3 shows 3-5 and offset 6 shows 6-8, each followed by Others.
                var displayGroups = cachedGroups.Skip(GroupOffset).Take(DisplayGroupCount - 1).ToList();
                displayGroups.Add(OthersGroup);

                return displayGroups;
            }
        }


        public const int TopGroupId = -1;
        public const int OthersGroupId = 0;

        private int groupId = TopGroupId;
        [Loggable]
        public void ResetGroup()
        {
            // Gives up after one second if another thread holds the lock, for instance while
            // groups are loading; the reset is then skipped without notice.
            if (!Monitor.TryEnter(groupLocker, 1000))
            {
                return;
            }
            try
            {
                GroupId = ServicesGroup.TopGroup.GroupID;
                GroupOffset = 0;
            }
            finally
            {
                Monitor.Exit(groupLocker);
            }
        }

        public int GroupOffset
        {
            get
            {
                return groupOffset;
            }

            set
            {
                groupOffset = value;
                NotifyPropertyChanged("GroupOffset");
                NotifyPropertyChanged("CurrentGroup");
                NotifyPropertyChanged("Groups");
            }
        }

        private bool NeedGroupOffset
        {
            get
            {
                // True while the window can still advance; with 9 groups and DisplayGroupCount 4,
                // offset 3 gives 3 + 3 = 6 < 9, so one more step is taken.
                return GroupOffset + DisplayGroupCount - 1 < GroupsCount;
            }
        }

        private void MoveGroupOffset()
        {
            if (NeedGroupOffset)
            {
                // Steps by one less than the window size because the last slot holds Others,
                // giving offsets 0, 3, 6 and then back to 0 through the else branch.
                GroupOffset += DisplayGroupCount - 1;
            }
            else
            {
                GroupOffset = 0;
            }
        }

        public int GroupId
        {
            get
            {
                return groupId;
            }

            set
            {
                // Others is not a selectable group: it only moves the group window and leaves
                // groupId as it was.
                if (value == OthersGroupId)
                {
                    MoveGroupOffset();
                    NotifyPropertyChanged("Groups");
                    return;
                }

                //Нужно что бы группы были предварительно загружены
                var hasGropup = cachedGroups != null && cachedGroups.Any(servicesGroup => servicesGroup.GroupID == value);

                // Ids missing from the loaded list are logged and ignored, except TopGroupId,
                // which stands for the top services and has no entry.
                if (value != TopGroupId && !hasGropup)
                {
                    logger.ErrorFormat("Не удалось найти группу №{0}", value);
                    return; 
                }

                IsButtonView = false;

                if (groupId != value)
                {
                    cachedGroupServices = null;
                    groupId = value;
                    // On a later page, resetting the page raises the Services notification, and a
                    // read of Services then loads the new group synchronously; on the first page
                    // nothing would be signalled, so a load is scheduled instead.
                    if (CurrentPageNumber != DefaultPageNumber)
                    {
                        CurrentPageNumber = DefaultPageNumber;
                    }
                    else
                    {
                        UpdateServices();
                    }
                    NotifyPropertyChanged("GroupId");
                    NotifyPropertyChanged("IsTopServicesShown");
                    NotifyPropertyChanged("IsTopServicesHidden");
                    NotifyPropertyChanged("IsTopGroupSelected");
                    NotifyPropertyChanged("IsCategoryGroupSelected");
                    NotifyPropertyChanged("CurrentGroup");
                }
            }
        }

        private int buttonId;

        public int ButtonId
        {
            get
            {
                return buttonId;
            }

            set
            {
                // Unlike GroupId, there is no change check: setting the same id again still clears
                // the cache and reloads.
                cachedButtonServices = null;
                buttonId = value;
                IsButtonView = true;
                CurrentPageNumber = DefaultPageNumber;
                NotifyPropertyChanged("ButtonId");
                UpdateServices();
            }
        }

        private int buttonPageCount;
        private int groupPageCount;

        private bool isButtonView;


        private int CalcPageCount(int itemsCount)
        {
            // Ceiling division: 25 items with PageSize 10 give 2 + 1 = 3 pages, 20 items give 2 +
            // 0 = 2, and 0 items give 0.
            return itemsCount / PageSize + (itemsCount % PageSize).Clamp(0, 1);
        }

        public bool IsTopGroupSelected
        {
            get
            {
                return GroupId == TopGroupId;
            }
        }

        public bool IsCategoryGroupSelected
        {
            get
            {
                return !IsTopGroupSelected;
            }
        }


        public const int DefaultPageNumber = 0;


        public int ColumnCount
        {
            get;
            set;
        }


        /// <summary>
        /// Инвалидация кэшированных даннох
        /// </summary>
        public void InvalidateGroups()
        {
            // Only drops the cache; no notification is raised, and GroupsCount keeps its old value
            // until the next read of Groups reloads it.
            cachedGroups = null;
        }

        /// <summary>
        /// Filter handed to the top-services query: a service counts only when its status is
        /// Standard.
        /// </summary>
        private bool GetServiceStatusWrapper(int id, bool activated)
        {
            var serviceInfo = new ServiceInfo { Service = new Service { Activated = activated, ServiceID = id } };
            return ModuleContext.ClientServiceContext.GetServiceStatus(serviceInfo) == ServiceStatus.Standard;
        }
    }
}
