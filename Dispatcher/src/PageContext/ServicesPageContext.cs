/*
 * Holds the state behind the service page: the current view (a group or a menu button), the page
 * number and the services on that page. Services are loaded once per group or button into a cache,
 * either on the first read under locker or through asyncDataLoader, whose callback stores the list
 * and raises the change notifications. The getters slice the cache by CurrentPageNumber and
 * PageSize, so paging never queries again. Each load also sets the page count for the active view,
 * which drives LastPage and the forward and backward commands. Update clears all caches and
 * reloads groups and services in one step.
 */
using Dispatcher.Controls.Commands;
using System.ComponentModel;
using System;
using Dispatcher.Context;
using Garvifen.Common.BusinessObjects;
using Dispatcher.Annotations;
using System.Windows.Input;
using Utilities;
using System.Collections.Generic;
using System.Linq;

namespace Dispatcher.PageContext
{
    public partial class ServicesPageContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Messages are written under the logger name given here, not under the class name.
        /// </summary>
        private readonly log4net.ILog logger = log4net.LogManager.GetLogger("ServicePageDataContext");
        /// <summary>
        /// One lock guards the first synchronous load of both the group and the button service
        /// caches.
        /// </summary>
        private readonly object locker = new object();
        private readonly AsyncDataLoader asyncDataLoader = new AsyncDataLoader();
        private int currentPageNumber;
        private int pageSize;

        public ServicesPageContext()
        {
            // The commands call the guarded Forward and Backward, so a press at either end does
            // nothing.
            GoBackwardCommand = new RelayCommand(o => Backward());
            GoForwardCommand = new RelayCommand(o => Forward());
        }

        /// <param name="displayGroups">Максимальное количество отображаемых групп</param>
        public ServicesPageContext(int pageSize, int displayGroups)
            : this()
        {
            // PageSize is set first; its setter drops any cached group services.
            PageSize = pageSize;
            DisplayGroupCount = displayGroups;
        }

        #region Служебный код

        private enum Direction { Forward, Backward }
        #endregion

        public ServicesGroup CurrentGroup
        {
            get
            {
                // Null until groups are loaded, and also when no loaded group has the current id.
                return cachedGroups?.FirstOrDefault(o => o.GroupID == GroupId);
            }

            set
            {
                // Null is ignored, so clearing the selection in the view doesn't change the group.
                if (value != null)
                {
                    GroupId = value.GroupID;
                    // Logs GroupId after the setter has run, so if the setter rejected the id, the
                    // previous id is logged.
                    logger.InfoFormat("Выбрана группа #{0}", GroupId);
                }
            }
        }

        public int DisplayGroupCount
        {
            get
            {
                return displayGroupCount;
            }

            set
            {
                // No check on the value; the Groups getter uses it to choose between the full list
                // and a window ending in Others.
                displayGroupCount = value;
                NotifyPropertyChanged("DisplayGroupCount");
                NotifyPropertyChanged("Groups");
            }
        }

        public IEnumerable<ServiceInfo> Services
        {
            // The view flag decides which cache answers; both return only the current page.
            get { return IsButtonView ? ButtonServices : GroupServices; }
        }


        #region Асинхронная выборка

        /// <summary>
        /// Full, unpaged lists for the current group and button; null means they are reloaded on
        /// the next read.
        /// </summary>
        private volatile IEnumerable<ServiceInfo> cachedGroupServices;
        private volatile IEnumerable<ServiceInfo> cachedButtonServices;

        /// <summary>
        /// Возвращает записи о сервисах текущей страницы для текущей группы.
        /// А так-же уведомляет о смене списка сервисов для текущего контекста страницы.
        /// Запрашивается из базы только один раз.
        /// </summary>
        private IEnumerable<ServiceInfo> GroupServices
        {
            get
            {
                // If the asynchronous load has not filled the cache yet, the first reader loads it
                // synchronously under the lock.
                if (cachedGroupServices == null)
                {
                    lock (locker)
                    {
                        if (cachedGroupServices == null)
                        {
                            cachedGroupServices = LoadGroupServices();
                        }
                    }
                }
                // Page 2 with PageSize 8 skips 16 items and takes up to 8; a page past the end
                // gives an empty sequence.
                return cachedGroupServices.Skip(CurrentPageNumber * PageSize).Take(PageSize);
            }
            set
            {
                // Called from the async loader's callback; replacing the cache and notifying makes
                // the bound list read Services again.
                cachedGroupServices = value;
                NotifyServicesChanged();
            }
        }

        private IEnumerable<ServiceInfo> ButtonServices
        {
            get
            {
                if (cachedButtonServices == null)
                {
                    lock (locker)
                    {
                        if (cachedButtonServices == null)
                        {
                            cachedButtonServices = LoadButtonServices();
                        }
                    }
                }

                // Same paging as for groups, applied to the button list.
                return cachedButtonServices.Skip(CurrentPageNumber * PageSize).Take(PageSize);
            }
            set
            {
                cachedButtonServices = value;
                NotifyServicesChanged();
            }
        }

        #endregion

        public bool IsTopServicesShown
        {
            // Top services appear only in group view with the top group selected.
            get { return !IsButtonView && GroupId == TopGroupId; }
        }

        public bool IsTopServicesHidden
        {
            get { return !IsTopServicesShown; }
        }

        public bool IsButtonView
        {
            get { return isButtonView; }
            set
            {
                // Only a real change resets the page and raises notifications.
                if (isButtonView != value)
                {
                    isButtonView = value;
                    // Goes through the property setter, so Services is notified only when the page
                    // was not already 0.
                    CurrentPageNumber = 0;
                    NotifyPropertyChanged("IsTopServicesShown");
                    NotifyPropertyChanged("IsTopServicesHidden");
                    NotifyPropertyChanged("IsButtonView");

                    // Leaving button view must refresh the list, since the group cache was kept
                    // while the buttons were shown.
                    if (!isButtonView)
                    {
                        NotifyServicesChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Текущий индекс страницы
        /// </summary>
        public int CurrentPageNumber
        {
            get { return currentPageNumber; }
            private set
            {
                // Assigning the current value raises nothing.
                if (currentPageNumber != value)
                {
                    currentPageNumber = value;
                    NotifyServicesChanged();
                }
            }
        }

        /// <summary>
        /// Количество страниц с записями о сервисах
        /// </summary>
        public int PageCount
        {
            get
            {
                return IsButtonView ? buttonPageCount : groupPageCount;
            }
            private set
            {
                var pageCountChanged = false;
                // The count is stored for whichever view the flag names at the moment of writing.
                if (isButtonView)
                {
                    if (buttonPageCount != value)
                    {
                        buttonPageCount = value;
                        pageCountChanged = true;
                    }
                }
                else
                {
                    if (groupPageCount != value)
                    {
                        groupPageCount = value;
                        pageCountChanged = true;
                    }
                }

                // These properties read LastPage, which follows the page count, so they are raised
                // whenever the count changes.
                if (pageCountChanged)
                {
                    NotifyPropertyChanged("CanGoBackward");
                    NotifyPropertyChanged("CanGoForward");
                    NotifyPropertyChanged("IsDefaultPage");
                }
            }
        }

        public int PageSize
        {
            get { return pageSize; }
            set
            {
                // Only the group cache is dropped, and nothing is notified.
                cachedGroupServices = null;
                pageSize = value;
            }
        }

        #region Бинды для кнопок

        public int LastPage
        {
            // With 0 pages LastPage is 0, as with 1 page, so forward stays disabled; 3 pages give
            // LastPage 2.
            get { return Math.Max(PageCount - 1, 0); }
        }

        public bool IsDefaultPage
        {
            get { return CurrentPageNumber == DefaultPageNumber; }
        }

        public bool CanGoBackward
        {
            get { return CanMove(Direction.Backward); }
        }

        public bool CanGoForward
        {
            get { return CanMove(Direction.Forward); }
        }

        public void Forward()
        {
            if (CanMove(Direction.Forward))
            {
                Move(Direction.Forward);
            }
        }

        public void Backward()
        {
            if (CanMove(Direction.Backward))
            {
                Move(Direction.Backward);
            }
        }

        private bool CanMove(Direction direction)
        {
            switch (direction)
            {
                case Direction.Forward:
                    // With LastPage 2, moving forward is allowed only from pages 0 and 1.
                    return CurrentPageNumber < LastPage;
                case Direction.Backward:
                    return CurrentPageNumber > 0;
                default:
                    return false;
            }
        }

        private void Move(Direction direction)
        {
            switch (direction)
            {

                case Direction.Forward:
                    // The page setter raises the Services and navigation notifications; no data is
                    // reloaded.
                    CurrentPageNumber++;
                    break;
                case Direction.Backward:
                    CurrentPageNumber--;
                    break;
            }
        }

        public ICommand GoBackwardCommand { get; private set; }

        public ICommand GoForwardCommand { get; private set; }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected void NotifyPropertyChanged(string name)
        {
            // The null-conditional call reads the handler once, so with no subscribers nothing
            // happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        public void Update()
        {            
            // Caches are cleared before the notifications, so bound reads of Groups and
            // CurrentGroup get fresh data.
            InvalidateGroups();
            InvalidateServices();
            NotifyPropertyChanged("Groups");            
            NotifyPropertyChanged("CurrentGroup");
            // A load for the active view is scheduled; its callback raises the Services
            // notifications when the new list is stored.
            UpdateServices();
            NotifyPropertyChanged("IsTopServicesShown");
            NotifyPropertyChanged("IsTopServicesHidden");
            NotifyPropertyChanged("IsTopGroupSelected");
            NotifyPropertyChanged("IsCategoryGroupSelected");
        }

        private void InvalidateServices()
        {
            cachedGroupServices = null;
            cachedButtonServices = null;
        }

        private void NotifyServicesChanged()
        {
            NotifyPropertyChanged("Services");
            NotifyPropertyChanged("CanGoBackward");
            NotifyPropertyChanged("CanGoForward");
            NotifyPropertyChanged("IsDefaultPage");
        }

        private List<ServiceInfo> LoadButtonServices()
        {
            // Also sets PageCount as a side effect, so every load keeps the page count in step
            // with the list.
            var services = DBContext.ServiceManager.GetServicesForButton(ButtonId);
            PageCount = CalcPageCount(services.Count);
            return services;
        }

        private List<ServiceInfo> LoadGroupServices()
        {

            // The id is copied so the whole load uses one value even if GroupId changes in the
            // meantime.
            var currentGroupId = GroupId;
            // The top group is filled by a dedicated query that receives the page size, the column
            // count and the status filter; any other group is fetched by its id.
            var services = currentGroupId == TopGroupId
                ? DBContext.ServiceManager.GetServiceInfoTop(PageSize,
                                                                           ColumnCount, GetServiceStatusWrapper)
                : DBContext.ServiceManager.GetServicesForGroup(currentGroupId);

            PageCount = CalcPageCount(services?.Count ?? 0);            //Возможно возникновение ошибки NullReference,
            return services;                                            //если сервисы будут null
        }

        private void UpdateServices()
        {
            // The callback goes through the property setter, so storing the list also raises the
            // change notifications.
            if (isButtonView)
            {
                asyncDataLoader.SheduleWork(LoadButtonServices, o => ButtonServices = o);
            }
            else
            {
                asyncDataLoader.SheduleWork(LoadGroupServices, o => GroupServices = o);
            }
        }

        public bool ReturnFromButtonView()
        {
            if (IsButtonView)
            {
                // Button pages nest: going back opens the parent button, and at the root the page
                // leaves button view for the group view.
                var parent = DBContext.ServiceManager.ParentButtonId(ButtonId);
                if (parent != null)
                {
                    ButtonId = parent.Value;
                }
                else
                {
                    IsButtonView = false;
                }
                // True means the back step was handled here; false means nothing changed because
                // no button view was open.
                return true;
            }
            return false;
        }
    }
}
