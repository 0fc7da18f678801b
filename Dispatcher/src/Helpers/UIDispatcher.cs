/*
 * Drives every screen change of the kiosk UI through one static class that owns the main window's
 * screen content, popup content, active on-screen keyboard and page history stack. LoadPage is the
 * central step: it stops the idle timeout, blocks taps until PressWaitTimer fires, hides the
 * keyboard, closes any dialog, records history, may reset the client context, and then swaps in
 * the XAML page. The routing methods (return from service, validation, payment, summary) read the
 * client service manager and context to choose the next page name and then call LoadPage. The
 * message box methods close the current popup, set a new one, start MessageBoxTimer so it closes
 * itself, and show the dialog layer. The keyboard methods hide the keyboard shown before and store
 * the shown one in ActiveKeyBoard so that the next keyboard or page change can hide it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.Keyboards;
using Dispatcher.Handlers.Barcode;
using Dispatcher.MessageBoxes;
using Dispatcher.PageContext;
using Dispatcher.ServiceMenu;
using Dispatcher.Validation;
using Dispatcher.Xaml;
using Dispatcher.Xaml.Generic;
using Dispatcher.Xaml.MultiplyServices;
using Interfaces.ClientService;
using Interfaces.Event.Dialog;
using Interfaces.Language;
using Interfaces.UI;
using Garvifen.Common.BusinessObjects;
using log4net;
using Dispatcher.Controls.Base;
using Dispatcher.AnimationKeyboards.AutoComplete;

namespace Dispatcher.Helpers
{
    /// <summary>
    ///     Обрабатывает события и операции с UI
    /// </summary>
    public static class UIDispatcher
    {
        #region Constants

        /// <summary>
        ///     Страница со списком сервисов
        /// </summary>
        public const string ServicesPage = "Services";

        /// <summary>
        ///     Стартовая страница
        /// </summary>
        public const string DefaultPage = "UIStart";

        /// <summary>
        ///     Страница при множественной оплате
        /// </summary>
        public const string FinalPaymentPage = "MultiplyServices/PaymentSummary";

        /// <summary>
        ///     Страница обозревателя мультисервисов
        /// </summary>
        public const string MultipleServicesPage = "MultiplyServices/MultiplyServices";

        /// <summary>
        ///     Страница добавления для шаблонов
        /// </summary>
        public const string AddTemplatePage = "VelroTia/AddTemplate";

        /// <summary>
        ///     Страница изменения для шаблонов
        /// </summary>
        public const string EditTemplatePage = "VelroTia/EditTemplate";

        /// <summary>
        ///     Страница с шаблонами
        /// </summary>
        public const string MyTemplatesPage = "VelroTia/MyTemplates";

        /// <summary>
        ///     Страница мой банк
        /// </summary>
        public const string VelroTiaDefaultPage = "VelroTia/Default";

        /// <summary>
        /// Cash entry page used when exactly one non-fixed-price service is being paid outside
        /// multi-service mode; see LoadCashPaymentPage.
        /// </summary>
        public const string OneServiceCashReceivePage = "MultiplyServices/OneServiceReceive";
        /// <summary>
        /// Cash entry page used when several services are paid, the last one has a fixed price, or
        /// multi-service mode is on.
        /// </summary>
        public const string MultipleServicesCashReceivePage = "MultiplyServices/MultiplyServicesReceive";

        /// <summary>
        /// Страницы, на которых по умолчанию должен происходить сброс контекста клиента
        /// </summary>
        public static readonly string[] ClearPages =
        {
            DefaultPage,
            ServicesPage
        };

        /// <summary>
        ///     Страницы, которые считаются финальными (т.е. никаких действий пользователя на них не осталось)
        /// </summary>
        private static readonly string[] FinalPages =
        {
            FinalPaymentPage
        };

        #endregion

        #region Fields

        /// <summary>
        ///     Главное окно
        /// </summary>
        private static UIWindow mainWindow;

        /// <summary>
        ///     Таймер для запрета нажатия на кнопки в приложении во время смен страниц
        /// </summary>
        private static readonly Timer PressWaitTimer = new Timer
        {
            Interval = TimeSpan.FromSeconds(0.6).TotalMilliseconds,
            AutoReset = false,
            Enabled = false
        };

        /// <summary>
        /// One-shot timer that closes the current message box after the timeout passed to
        /// StartMessageBoxTimer; its interval is set anew before every start.
        /// </summary>
        private static readonly Timer MessageBoxTimer = new Timer
        {
            Enabled = false, 
            AutoReset = false
        };

        /// <summary>
        ///     Текущая клавиатура
        /// </summary>
        public static Interfaces.UI.Interfaces.IAnimatableKeyboard ActiveKeyBoard;

        /// <summary>
        /// Shared logger for all navigation, dialog and keyboard failures in this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger("UIDispatcher");
        /// <summary>
        /// Backing field for ScreenContent; ScreenPage casts this same object to IPage.
        /// </summary>
        private static FrameworkElement screenContent;
        /// <summary>
        /// Backing field for PopupContent; the close and timeout handlers cast it to
        /// ICloseNotifiable, ITimeoutNotifiable or BasePopupBox.
        /// </summary>
        private static UIElement popupContent;
        /// <summary>
        /// Created once with the class; StartPage reads the active skin from it, so which page
        /// counts as the start page depends on that skin.
        /// </summary>
        private static readonly SkinManager skinManager = new SkinManager();

        /// <summary>
        /// Single scanner handler instance shared by every page through the BarcodeScannerHandler
        /// property.
        /// </summary>
        private static readonly BarcodeScannerHandler barcodeScannerHandler = new BarcodeScannerHandler();

        /// <summary>
        /// Pages left behind by forward navigation, newest on top; the 10 is only an initial
        /// capacity, so the stack grows as needed and is emptied whenever the client context is
        /// cleared.
        /// </summary>
        public static Stack<string> PageLoadingHistory = new Stack<string>(10);

        /// <summary>
        /// Starts as true and is overwritten in the static constructor, so IsInDesignMode reflects
        /// DesignerHelper once the class is first used.
        /// </summary>
        private static readonly bool isInDesignMode = true;

        #endregion

        #region Static members

        /// <summary>
        /// Runs once before the first use of the class and wires both timers to their handlers, so
        /// PressWaitTimer and MessageBoxTimer need no further setup than a Start call.
        /// </summary>
        static UIDispatcher()
        {
            isInDesignMode = DesignerHelper.IsDesignMode;
            // The timers tick on a pool thread; their handlers touch the window, so they run on
            // the UI thread.
            PressWaitTimer.Elapsed += (sender, e) => Application.Current.Dispatcher.BeginInvoke(new EventHandler(PressWaitTimerTick), sender, e);
            MessageBoxTimer.Elapsed += (sender, e) => Application.Current.Dispatcher.BeginInvoke(new EventHandler(MessageBoxTimerOnTick), sender, e);
        }

        #endregion

        /// <summary>
        ///     Открывает окошко выбора сервисов для мультиоплаты
        /// </summary>
        public static void ShowAdditionalService(object sender, EventArgs e)
        {
            // Executes the shared command with no parameter; what window opens is decided by that
            // command.
            ServiceCommands.LoadChangeSelectorWindowCommand.Execute(null);
        }

        #region Properties

        /// <summary>
        /// Shortcut to the module-wide client service manager, whose ClientServices count and
        /// CurrentItem drive most of the routing below.
        /// </summary>
        private static IClientServiceManager ClientServiceManager
        {
            get { return ModuleContext.ClientServiceManager;}
        }

        /// <summary>
        ///     Главный контрол таймеров
        /// </summary>
        private static TimerTimeout TimerControl
        {
            // Read through MainWindow on every access, so it needs the main window to be a
            // UIWindow.
            get { return MainWindow.TimerTimeout; }
        }

        /// <summary>
        ///     Закончился таймаут
        /// </summary>
        private static void PressWaitTimerTick(object sender, EventArgs e)
        {
            // Runs about 0.6 s after a page load started the timer; it restores hit testing that
            // LoadPage switched off, so taps made while the new page appears are dropped rather
            // than sent to the old or half-built page.
            PressWaitTimer.Stop();
            MainWindow.IsHitTestVisible = true;
        }
        
        /// <summary>
        /// Fires when a message box reaches its timeout: the popup, if it implements
        /// ITimeoutNotifiable, is told first, then the main idle timer is restarted and the dialog
        /// closed.
        /// </summary>
        private static void MessageBoxTimerOnTick(object sender, EventArgs eventArgs)
        {
            // The sender is only stopped when it is a DispatcherTimer; MessageBoxTimer does not
            // repeat anyway because AutoReset is false.
            var t = sender as System.Windows.Threading.DispatcherTimer;
            if (t != null)
                t.Stop();
            var page = PopupContent as ITimeoutNotifiable;
            if (page != null)
                page.TimerTimeout();
            // StartMessageBoxTimer stopped the idle timer while the box was up, so it is started
            // again here before the popup goes away.
            TimerControl.StartTimer();
            CloseDialogWindow();
        }


        /// <summary>
        ///     Обработчик таймаута
        /// </summary>
        public static void OnTimerTimeout()
        {
            // Stops the idle timer and lets the current page decide what a timeout means, if that
            // page implements ITimeoutNotifiable; pages without it get no reaction here.
            TimerControl.StopTimer();
            var page = ScreenPage as ITimeoutNotifiable;
            if (page != null) page.TimerTimeout();
        }
        #endregion

        #region UI propertiues
        /// <summary>
        ///     Находимся ли мы в дизайнере UI
        /// </summary>
        public static bool IsInDesignMode
        {
            get
            {
                // Value fixed in the static constructor from DesignerHelper.IsDesignMode.
                return isInDesignMode;
            }
        }

        /// <summary>
        ///     Менеджер обработки нажатий сканера
        /// </summary>
        public static BarcodeScannerHandler BarcodeScannerHandler
        {
            get
            {
                return barcodeScannerHandler;
            }
        }

        /// <summary>
        ///     Предыдущая страница, открытая ДО текущей
        /// </summary>
        public static string PreviousPage
        {
            get
            {
                // Peeks without removing, so the top of PageLoadingHistory is the page the next
                // GoToPreviousPage will load; null when the history is empty, for example right
                // after a clear page was loaded.
                return PageLoadingHistory.Any() ? PageLoadingHistory.Peek() : null;
            }
        }

        /// <summary>
        ///     Текущая страница
        /// </summary>
        public static string CurrentPage { get; set; }

        /// <summary>
        ///     Это стартовая страница?
        /// </summary>
        public static bool IsStartPage
        {
            get
            {
                // Compares with the active skin's start page, not with the DefaultPage constant,
                // so the two can differ.
                return string.Equals(CurrentPage, StartPage);
            }
        }

        /// <summary>
        ///     Это не стартовая страница?
        /// </summary>
        public static bool IsNotStartPage
        {
            get
            {
                return !IsStartPage;
            }
        }

        /// <summary>
        ///     Контент на окне
        /// </summary>
        public static FrameworkElement ScreenContent
        {
            get { return screenContent; }
            // Setting stores the element, places it in the main window's screen area and tells the
            // UI manager, when one exists, that the screen changed; a null value empties the
            // screen area.
            set
            {
                screenContent = value;
                MainWindow.ScreenContent.Content = value;
                var uiManager = ModuleContext.UIManager;
                if (uiManager != null)
                    uiManager.NotifyScreenContentChanged();
            }
        }

        /// <summary>
        ///     Текущее окно приложения
        /// </summary>
        public static UIWindow MainWindow
        {
            // Resolved lazily from Application.Current.MainWindow and cached; if the main window
            // is not a UIWindow the cast yields null and is tried again on the next access.
            get
            {
                return mainWindow ?? (mainWindow = Application.Current.MainWindow as UIWindow);
            }
        }

        /// <summary>
        ///     Стартовая страница
        /// </summary>
        public static string StartPage
        {
            get
            {
                // Delegates to the skin manager, so LoadStartPage, IsStartPage and IsClearPage all
                // follow the active skin.
                return SkinManager.ActiveSkin.StartPage;
            }
        }

        /// <summary>
        ///     Текущая страница
        /// </summary>
        public static Interfaces.UI.Interfaces.IPage ScreenPage
        {
            get
            {
                // Null when the screen shows something that does not implement IPage, such as the
                // service menu.
                return screenContent as Interfaces.UI.Interfaces.IPage;
            }
        }

        /// <summary>
        ///     Всплывающий контент на окне
        /// </summary>
        public static UIElement PopupContent
        {
            get { return popupContent; }
            // Setting also decides the background blur: it stays on for every popup except a
            // MessagePreloadServiceInfo whose BlurBackground is false.
            set
            {
                popupContent = value;

                MainWindow.PopupContent.Content = value;
                var messagePreloadServiceInfo = value as Dispatcher.MessageBoxes.MessagePreloadServiceInfo;
                // Example: a WaitBox always blurs; a MessagePreloadServiceInfo with BlurBackground
                // set to false leaves the page behind it sharp.
                MainWindow.PopupContent.BlurBackground = messagePreloadServiceInfo == null || messagePreloadServiceInfo.BlurBackground;
            }
        }

        /// <summary>
        /// Exposes the single SkinManager created with the class.
        /// </summary>
        public static SkinManager SkinManager
        {
            get
            {
                return skinManager;
            }
        }

        #endregion


        /// <summary>
        /// Hides the keyboard that the last Show*Keyboard call stored and forgets it, so the next
        /// page starts without one and a keyboard shown goes when another is shown; calling it
        /// with no keyboard shown does nothing.
        /// </summary>
        private static void HideKeyboard()
        {
            if (ActiveKeyBoard != null)
            {
                ActiveKeyBoard.HideControl();
                ActiveKeyBoard = null;
            }
        }

        /// <summary>
        ///     Получить иконку сервиса
        /// </summary>
        /// <param name="serviceId">ID сервиса</param>
        public static Uri GetServiceLogoImage(int? serviceId)
        {
            // With no argument the current client service supplies the ID, which needs a current
            // item to exist; the lookup reads the "LogoImage" entry of that service in the service
            // dictionary.
            int id = serviceId ?? ModuleContext.ClientServiceManager.CurrentItem.ServiceId;

            return
                ModuleContext.ServiceDictionary.GetValue<Uri>(id, "LogoImage");
        }

        #region Open/close methods



        /// <summary>
        ///     Закрывает диалоговое окно
        /// </summary>
        public static void CloseDialogWindow()
        {
            // Any exception from stopping the timer, notifying the popup or hiding the dialog is
            // logged as a warning, so callers can close the dialog before showing a new one
            // without guarding the call.
            try
            {
                // The close timer is stopped first so a box that is closed by hand cannot be
                // closed again later by its timeout.
                MessageBoxTimer.Stop();
                // Popups implementing ICloseNotifiable learn of the close before the dialog layer
                // is hidden; PopupContent itself is left as it was.
                var x = PopupContent as ICloseNotifiable;
                if (x != null)
                    x.WindowClosing();
                MainWindow.HideDialogMessage();
            }
            catch (Exception e)
            {
                Logger.Warn("Неопознанная ошибка при вызове CloseDialogWindow", e);
            }
        }

        #region Методы навигации по страницам

        /// <summary>
        ///     Загрузка страницы со списком сервисов
        /// </summary>
        public static void LoadServicesPage()
        {
            // Goes through the string overload of LoadPage, so the services page is recorded in
            // history and, being a clear page, resets the client context.
            LoadPage(ServicesPage);
        }

        /// <summary>
        ///     Загрузка стартовой страницы
        /// </summary>
        public static void LoadStartPage()
        {
            // Uses the skin's start page, which always resets the client context because
            // IsClearPage treats it as a clear page.
            LoadPage(StartPage);
        }

        /// <summary>
        ///     Сбрасывается ли контекст клиента на данной странице
        /// </summary>
        /// <param name="pageName">Имя страницы</param>
        /// <returns>Да либо нет</returns>
        public static bool IsClearPage(string pageName)
        {
            // Example: with a skin whose start page is "UIStart", "Services" and "UIStart" both
            // return true, while "VelroTia/Default" returns false.
            return string.Equals(pageName, StartPage) || ClearPages.Contains(pageName);

        }
        
        /// <summary>
        ///     Открывает страницу по ее имени
        /// </summary>
        /// <param name="pageName">имя страницы, путь филируется относительно Component/Xaml</param>
        /// <param name="isBackProcess">Возвращаемся назад</param>
        public static void LoadPage(string pageName, bool isBackProcess = false, bool reloadPage = false)
        {
            // Kept so the page can be put back if the XAML resource cannot be loaded.
            var oldPage = CurrentPage;
            try
            {
                // Null or empty names and a repeat of the current page are ignored unless
                // reloadPage is set, so timers, history and context are left untouched in those
                // cases.
                if (string.IsNullOrEmpty(pageName))
                    return;
                if (!reloadPage && pageName == CurrentPage)
                    return;
                // The idle timer is stopped before the switch; the loaded page is left to start it
                // again as it needs.
                TimerControl.StopTimer();
                PressWaitTimer.Start();

                // Taps stay blocked until PressWaitTimerTick switches hit testing back on, about
                // 0.6 s after PressWaitTimer.Start above.
                MainWindow.IsHitTestVisible = false;
                HideKeyboard();
                CloseDialogWindow();

                // Back navigation does not push, so walking back never puts the page being left
                // onto the history again.
                if (CurrentPage != null && !isBackProcess)
                    PageLoadingHistory.Push(CurrentPage);

                // Runs after the push, so loading the start or services page empties the history
                // including the page just pushed; the client's service context is cleared in the
                // same call.
                if (IsClearPage(pageName))
                    ClearClientContext();
                
                CurrentPage = pageName;

                // Resolves the name as a XAML resource under Dispatcher;Component/Xaml, e.g.
                // "MultiplyServices/PaymentSummary" becomes
                // Dispatcher;Component/Xaml/MultiplyServices/PaymentSummary.xaml; anything that is
                // not a FrameworkElement becomes null in ScreenContent.
                ScreenContent = Application.LoadComponent(new Uri(string.Format(@"Dispatcher;Component/Xaml/{0}.xaml", pageName), UriKind.Relative)) as FrameworkElement;
                Logger.InfoFormat("Загрузка страницы {0} => {1}", oldPage, CurrentPage);
            }
            catch (IOException e)
            {
                // A missing resource surfaces as IOException: the entry pushed for this call, if one is
                // left, is removed and CurrentPage is restored, while the screen keeps the old content.
                Logger.Fatal("Страница не найдена", e);
                if (!isBackProcess && PageLoadingHistory.Any())
                    PageLoadingHistory.Pop();
                CurrentPage = oldPage;
            }
            catch (Exception e)
            {
                // Any other failure while changing pages shuts the application down with exit code
                // 1.
                Logger.Error("Критическая ошибка, будет произведена перезагрузка", e);
                RestartSoftware();
            }
        }

        /// <summary>
        ///     Очистка контекста клиента (и его истории переходов) и Сервисов (меню-блока)
        /// </summary>
        public static void ClearClientContext()
        {
            // Resets the services screen from button view, clears the client service context and
            // then forgets all navigation history, so after this GoToPreviousPage does nothing.
            ServiceContext.ServicesContext.IsButtonView = false;
            ModuleContext.ClientServiceContext.ClearContext();
            PageLoadingHistory.Clear();
        }

        /// <summary>
        ///     Загрузка страницы
        /// </summary>
        /// <param name="page">Страница</param>
        public static void LoadPage(Dispatcher.Controls.Page page)
        {
            // Shows an already built page object; unlike the string overload it never ignores
            // repeats, never pushes to history and never clears the client context.
            try
            {
                TimerControl.StopTimer();
                PressWaitTimer.Start();

                MainWindow.IsHitTestVisible = false;
                HideKeyboard();
                CloseDialogWindow();

                // CurrentPage takes the element's Name, so that name is what later comparisons
                // with page constants see.
                CurrentPage = page.Name;
                ScreenContent = page;
                // PreviousPage here is only the top of history, which this overload does not
                // change.
                Logger.InfoFormat("Загрузка страницы {0} => {1}", PreviousPage, CurrentPage);
            }
            catch (IOException e)
            {
                Logger.Fatal("Страница не найдена", e);
                // Rolls CurrentPage back to the top of history, which may be null when the history
                // is empty.
                CurrentPage = PreviousPage;
            }
            catch (Exception e)
            {
                Logger.Error("Критическая ошибка, будет произведена перезагрузка", e);
                RestartSoftware();
            }
        }


        /// <summary>
        ///     Загрузка страницы
        /// </summary>
        public static void LoadDefaultPageWithService()
        {
            // Tries to select the group of the current service so the start page opens on it; a
            // missing current item or service group is logged as a warning and the start page
            // still loads.
            try
            {
                if (ModuleContext.ClientServiceManager.CurrentItem.Service.Service != null)
                {
                    ServiceContext.ServicesContext.GroupId = ModuleContext.ClientServiceManager.CurrentItem.Service.Service.ServicesGroup.GroupID;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e);
            }

            LoadPage(StartPage);
        }

        /// <summary>
        ///     Загрузка стартовой страницы
        /// </summary>
        public static void LoadDefaultPage()
        {
            // The dialog is closed before the start page loads and the services group is reset
            // only after it has loaded.
            CloseDialogWindow();
            LoadStartPage();
            ServiceContext.ServicesContext.ResetGroup();
        }

        /// <summary>
        ///     Возвращение со страницы сервиса
        /// </summary>
        public static void ReturnFromService()
        {
            // With several services in the basket the customer goes to the multi-service overview
            // only if RemoveInvalidServices returns true; otherwise the method returns and the
            // screen stays as it is.
            if (ModuleContext.ClientServiceManager.ClientServices.Count > 1)
            {
                if (ModuleContext.ClientServiceContext.RemoveInvalidServices())
                {
                    LoadMultipleServicesPage();
                }
                return;
            }
            
            // Template flow: the basket is cleared and the customer walks one step back in
            // history.
            if (ModuleContext.ClientServiceContext.IsTemplate)
            {
                ClientServiceManager.Clear();
                GoToPreviousPage();
            }
            else
            {
                // The button is looked up before navigating, while the context still holds the
                // current service ID.
                var btn = DBContext.ServiceManager.ButtonInfoToShow(ModuleContext.ClientServiceContext.CurrentServiceID);
                // Returns to the services page only when that is where the customer came from; any
                // other origin leads to the start page.
                if (PreviousPage == ServicesPage)
                    LoadServicesPage();
                else
                    LoadStartPage();
                // Reopens the button view only when the services page actually became current, for
                // every button type except EMetik and ClientBank buttons.
                if (btn != null && CurrentPage == ServicesPage && btn.TypeID != (int)ButtonType.EMetik && btn.TypeID != (int)ButtonType.ClientBank)
                    OpenButtonView(btn);
            }

        }

        /// <summary>
        /// Переход на страницу входа для сервиса
        /// </summary>
        public static void LoadEntryPage()
        {
            // With an empty basket there is no current item to ask for an entry page, so the start
            // page is loaded instead.
            if (ModuleContext.ClientServiceManager.ClientServices.Count > 0)
            {
                LoadEntryPage(ClientServiceManager.CurrentItem);
            }
            else
            {
                LoadPage(StartPage);    
            }
        }


        /// <summary>
        /// Переход на страницу входа для сервиса
        /// </summary>
        /// <param name="variable">Сервис</param>
        public static void LoadEntryPage(IClientService variable)
        {
            // Loads whatever page the client service names as its entry page; a null or empty
            // EntryPage makes LoadPage do nothing.
            LoadPage(variable.EntryPage);
        }

        /// <summary>
        /// Возвращение со страницы оплаты
        /// </summary>
        public static void ReturnFromPaymentPage()
        {
            // Cash entry reached from the multi-service overview returns there through history
            // rather than by loading it again.
            if (CurrentPage == MultipleServicesCashReceivePage && PreviousPage == MultipleServicesPage)
            {
                GoToPreviousPage();
                return;
            }

            // Checks run in order: the multi-service case above, then a basket of several
            // services, then the single service's validation page, and only then its entry page.
            if (ClientServiceManager.ClientServices.Count > 1)
            {
                LoadMultipleServicesPage();
                return;
            }
            
            // если ли у сервиса валидация, то переходим на страницу валидации, иначе - страницу входа
            string page = ModuleContext.ClientServiceContext.GetValidationPage(ClientServiceManager.CurrentItem);

            if (string.IsNullOrEmpty(page))
            {
                LoadEntryPage(ClientServiceManager.CurrentItem);
            }
            else
            {
                LoadPage(page);    
            }
        }

        /// <summary>
        ///     Загрузка страницы после валидации
        /// </summary>
        public static void LoadSummaryOrReceivePaymentPage()
        {
            // Order of checks: several services or multi-service mode, then a free fixed-price
            // service, then a choice of payment methods, and last the payment page of the only
            // method.
            if (ClientServiceManager.ClientServices.Count > 1 || ModuleContext.ClientServiceContext.IsMultiService)
            {
                LoadMultipleServicesPage();
                return;
            }

            // Example: a fixed-price service with MinRequiredCash 0 is paid right away without
            // taking money and the customer lands on the payment summary page.
            if (ClientServiceManager.CurrentItem.IsFixedPrice && ClientServiceManager.CurrentItem.MinRequiredCash == 0)
            {
                // бесплатные сервисы грузим в текущей транзакции и без приема ДС
                ModuleContext.PaymentsReceiver.PayAndCloseCurrentItem(false);
                LoadFinalPage(FinalPaymentPage);
                return;
            }

            // More than one available method leads to the method choice page through a command;
            // exactly one method goes straight to LoadPaymentReceivePage.
            if (ClientServiceManager.CurrentItem.AvailablePaymentMethods.Count() > 1)
            {
                WindowCommands.LoadPaymentMethodPage.Execute(null);
                return;
            }

            // однузловый режим оплаты
            LoadPaymentReceivePage();
        }

        /// <summary>
        /// Проверить, является страница финальной
        /// </summary>
        /// <param name="page">Страница</param>
        public static bool IsFinalPage(string page)
        {
            // Only PaymentSummary is listed as final.
            return FinalPages.Contains(page);
        }

        /// <summary>
        /// Выполнить финализацию действий клиента с переходом на финальную страницу
        /// </summary>
        /// <param name="defaultPage">Страница, которую нужно открыть</param>
        public static void LoadFinalPage(string defaultPage)
        {
            // Currently only loads the given page through LoadPage, with the usual history and
            // timer handling.
            LoadPage(defaultPage);
        }

        /// <summary>
        /// Переход на страницу после выбора сервисов в мультиоплате
        /// </summary>
        public static void LoadMultipleServicesValidationPage()
        {
            // Multi-service validation applies when the context is already in multi-service mode
            // or the service dictionary sets the "MultiServiceValidationPage" flag; templates are
            // checked only when it does not apply.
            bool multiServiceValidatePage = ModuleContext.ClientServiceContext.IsMultiService ||
                                            ModuleContext.ServiceDictionary.GetValue<bool>("MultiServiceValidationPage");

            var isTemplate = ModuleContext.ClientServiceContext.IsTemplate;

            if (multiServiceValidatePage)
            {
                // The parameterless GetValidationPage is used here, so the page is chosen by the
                // context for the whole basket rather than for one item.
                var page = ModuleContext.ClientServiceContext.GetValidationPage();
                if (!string.IsNullOrEmpty(page))
                {
                    LoadPage(page);
                }
                else
                {
                    LoadMultipleServicesPage();
                }
            }
            else if (isTemplate)
            {
                LoadAddTempletePage();
            }            
            else
            {
                LoadValidationPage();
            }
        }

        /// <summary>
        /// Загрузка страницй мультисервисов
        /// </summary>
        public static void LoadMultipleServicesPage()
        {
            // The flag is set before navigating so the page being loaded and later routing
            // (LoadSummaryOrReceivePaymentPage, LoadCashPaymentPage) already see multi-service
            // mode.
            ModuleContext.ClientServiceContext.IsMultiService = true;
            LoadPage(MultipleServicesPage);
        }

        /// <summary>
        /// Загрузка страницй добавления  шаблона
        /// </summary>
        public static void LoadAddTempletePage()
        {
            LoadPage(AddTemplatePage);
        }

        /// <summary>
        /// Переходим на страницу после выбора услуги
        /// </summary>
        public static void LoadValidationPage()
        {
            LoadValidationPage(ClientServiceManager.CurrentItem);
        }
        
        /// <summary>
        /// Переходим на страницу после выбора услуги
        /// </summary>
        /// <param name="variable">Сервис</param>
        public static void LoadValidationPage(IClientService variable)
        {
            IClientServiceContext ctx = ModuleContext.ClientServiceContext;            
            // Invalid services are removed before the validation page is chosen, so the choice is
            // made on the cleaned basket.
            ctx.RemoveInvalidServices();
            // если ли у сервиса валидация, то переходим на страницу валидации, иначе - страницу оплаты
            string page = ctx.GetValidationPage(variable);            
            // No validation page means the step is skipped and the customer goes straight on to
            // summary or payment.
            if (string.IsNullOrEmpty(page))
            {
                LoadSummaryOrReceivePaymentPage();
            }
            else
            {
                LoadPage(page);
            }
        }

        /// <summary>
        ///     Загрузить окно оплаты
        /// </summary>
        public static void LoadPaymentReceivePage()
        {
            // The context corrects its payment method first, so the switch below reads the method
            // after EnsureCorrectPaymentMethod.
            ModuleContext.ClientServiceContext.EnsureCorrectPaymentMethod();
            switch (ModuleContext.ClientServiceContext.PayMethod)    
            {
                case PaymentMethod.Cash:
                    // страница ввода ДС
                    LoadCashPaymentPage();
                    break;
                case PaymentMethod.BankCard:
                    LoadPage("NCP/CardNumberEnter");
                    break;
                // Any method other than cash or bank card is logged at debug level and handled as
                // cash.
                default:
                    Logger.DebugFormat("Не найдено действие для способа оплаты {0}", ModuleContext.ClientServiceContext.PayMethod);
                    LoadCashPaymentPage();
                    break;
            }
        }

        private static void LoadCashPaymentPage()
        {
            // Uses the last item's fixed price, not the current item's, to pick between the two
            // cash pages.
            if (ClientServiceManager.ClientServices.Count > 1 || ClientServiceManager.LastItem.IsFixedPrice || ModuleContext.ClientServiceContext.IsMultiService)
            {
                LoadPage(MultipleServicesCashReceivePage);
            }
            else
            {
                LoadPage(OneServiceCashReceivePage);
            }
        }

        /// <summary>
        ///     Возвращение со страницы
        /// </summary>
        public static void GoToPreviousPage()
        {
            // Pops the top page and loads it as back navigation, so it is not pushed again;
            // example: history [UIStart, A], current B, going back loads A and leaves [UIStart].
            if (PageLoadingHistory.Any())
            {
                var page = PageLoadingHistory.Pop();
                // Going back to the start or services page also clears the client context and the
                // whole history, because both are clear pages.
                if (page != null)
                    LoadPage(page, true);
            }
           
        }
        #endregion


        #endregion

        /// <summary>
        /// При перезагрузке по ошибке
        /// </summary>
        private static void RestartSoftware()
        {
            // Ends the application with exit code 1; pending work on other pages is not saved
            // here.
            Application.Current.Shutdown(1);
        }

        /// <summary>
        /// Нажатие на кнопку
        /// </summary>
        public static void OpenButtonView(ButtonInfo buttonInfo)
        {
            // On the multi-service overview the button changes the multi-service context;
            // elsewhere it changes the services context, and each branch reacts to its own button
            // types.
            if (ScreenContent is MultiplyServicesPage)
            {
                ServiceContext.MultipleServicesContext.ButtonId = buttonInfo.ID;
                switch (buttonInfo.TypeID)
                {
                    case (int)ButtonType.List:
                    case (int)ButtonType.FilteredList:
                    case (int)ButtonType.Group:
                        // List, filtered list and group buttons only switch the context to button
                        // view; loading a page is left to whatever observes that context.
                        ServiceContext.MultipleServicesContext.IsButtonView = true;
                        break;
                    case (int) ButtonType.EMetik:
                        LoadPage("Emitet/EmitetSearch");
                        break;
                } 
            }
            else
            {
                ServiceContext.ServicesContext.ButtonId = buttonInfo.ID;
                switch (buttonInfo.TypeID)
                {
                    case (int)ButtonType.ClientBank:
                        // The client bank login page is loaded first, then the current client
                        // service is pointed at that page as its entry page, which needs a current
                        // item to exist.
                        LoadPage("ClientBank/Login");
                        // HACK: Выполняем процедуру входа в клиент-банк
                        ClientServiceManager.CurrentItem.EntryPage = "ClientBank/Login";

                        // Используем перый попавший сервис из группы
                        ServiceInfo srv = DBContext.ServiceManager.GetServicesForButton(buttonInfo.ID).FirstOrDefault();
                        // The first service linked to the button, if any, becomes the current
                        // item's service so the login runs in that service's context.
                        if (srv != null)
                            ClientServiceManager.CurrentItem.Service = DBContext.ServiceManager.GetServiceInfo(srv.Service.ServiceID);
                        break;
                    case (int)ButtonType.EMetik:
                        LoadPage("Emitet/EmitetSearch");
                        break;
                }

            }
        }

        /// <summary>
        ///     Показать меню сервиса (сокрытый функционал расширенной диагностики и т.п.)
        /// </summary>
        public static void ShowServiceMenu()
        {
            // Opens only from the services page, the DefaultPage constant or the skin's start
            // page; on any other page the call does nothing.
            if (CurrentPage == ServicesPage || CurrentPage == DefaultPage || CurrentPage == StartPage)
            {
                try
                {
                    var sma = new ServiceMenuAuthorization();
                    // A locked login shows the "UnavaibleMessage" box for 10 seconds and leaves
                    // the current page as it is.
                    if (sma.Authorizer.IsLoginLocked())
                    {
                        // Выводим сообщение что заблокировано и прерываем операцию
                        ShowMessage("UnavaibleMessage", sma.BlockedText, 10);
                        Logger.Info("Попытка входа в заблокированое меню авторизации");
                        return;
                    }

                    // The menu is set as screen content directly, bypassing LoadPage, so history,
                    // timers and tap blocking are not touched and CurrentPage becomes
                    // "ServiceMenu".
                    ScreenContent = sma;
                    CurrentPage = "ServiceMenu";
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                }

            }
        }

        #region ShowMessage

        /// <summary>
        ///     Показать окно ожидания
        /// </summary>
        /// <param name="uid">
        ///     UID локализации текста сообщения
        /// </param>
        public static void ShowWaitWindow(int uid)
        {
            // Translates the UID in the current language and passes the text on.
            ShowWaitWindow(ModuleContext.LanguageContext.Translate(uid));
        }

        /// <summary>
        ///     Показать окно ожидания
        /// </summary>
        /// <param name="text">
        ///     Текст сообщения
        /// </param>
        public static void ShowWaitWindow(string text)
        {
            // A wait box gets no close timer, so it stays up until another dialog replaces it or
            // CloseDialogWindow is called.
            PopupContent = new Validation.WaitBox {Message = {Text = text}};

            ShowDialogWindow();
        }

        /// <summary>
        ///     Показать окно валидации
        /// </summary>
        public static void ShowValidationWindow()
        {
            // Like the wait box, the validation screen is shown without a close timeout.
            PopupContent = new ValidationScreen();
            ShowDialogWindow();
        }

        /// <summary>
        ///     Показывает определенную страницу в диалаговом окне
        /// </summary>
        /// <param name="page">Страница</param>
        public static void ShowDialogWindow(string page)
        {
            try
            {
                // With a null or empty name the current popup content is shown again as it is; a
                // non-FrameworkElement resource leaves the popup empty.
                if (!string.IsNullOrEmpty(page))
                {
                    PopupContent = Application.LoadComponent(new Uri(string.Format(@"Dispatcher;Component/Xaml/{0}.xaml", page), UriKind.RelativeOrAbsolute)) as FrameworkElement;
                }

                ShowDialogWindow();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }


        /// <summary>
        ///     Показывает диалоговое окно
        /// </summary>
        private static void ShowDialogWindow()
        {
            // Only shows the dialog layer; filling PopupContent and starting any timer are the
            // caller's job.
            MainWindow.ShowDialogMessage();
        }
        /// <summary>
        /// Loads a local image file into a frozen BitmapImage; freezing makes the image read-only
        /// and usable from other threads, and the cache option controls when the file is read.
        /// </summary>
        public static BitmapImage GetBitmapImage(string path, BitmapCacheOption cacheOption = BitmapCacheOption.Default)
        {  
            // An empty path or a file that does not exist throws ArgumentException before any
            // loading starts.
            if (String.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new ArgumentException("Путь к изображению пустой или файл не существует");
            }
           
           BitmapImage myBitmapImage = new BitmapImage();
           myBitmapImage.BeginInit();
           myBitmapImage.UriSource = new Uri(path);
           myBitmapImage.CacheOption = cacheOption;
           myBitmapImage.EndInit();
           myBitmapImage.Freeze();
           return myBitmapImage;
        } 


        /// <summary>
        /// The timeout is in seconds; a missing path or image file is logged and no box is shown,
        /// although the previous dialog has already been closed.
        /// </summary>
        public static void ShowMessageBoxWithImage(string imagePath, int timeout)
        {
            try
            {
                CloseDialogWindow();

                if (!String.IsNullOrEmpty(imagePath))
                {
                    var popupBox = new MessageBoxes.MessageBoxImageClass()
                        {
                            Picture = {Source = GetBitmapImage(imagePath)}
                        };

                    PopupContent = popupBox;
                }
                else
                {
                    Logger.Error("Путь для картинки MessageBox не задан");
                    return;
                }

                StartMessageBoxTimer(timeout);

                ShowDialogWindow();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }           
        }

        /// <summary>
        ///     Показывает страницу MessageBox
        /// </summary>
        public static void ShowMessage(string page, string message, int timeout)
        {
            try
            {
                CloseDialogWindow();

                if (!string.IsNullOrEmpty(page))
                {
                    // Message boxes are loaded from Dispatcher;Component/MessageBoxes rather than
                    // the Xaml folder used for pages.
                    var element = Application.LoadComponent(new Uri(string.Format(@"Dispatcher;Component/MessageBoxes/{0}.xaml", page), UriKind.RelativeOrAbsolute)) as FrameworkElement;
                    if (element != null)
                    {
                        // The text goes into an element named "Message" if the box has one; boxes
                        // without it are shown with their own text.
                        var messageText = element.FindName("Message") as TextBlock;
                        if (messageText != null)
                            messageText.SetFormattedText(message);
                    }

                    // When the page name is empty nothing is loaded and the previous popup content
                    // is shown again with the new timeout.
                    PopupContent = element;
                }

                StartMessageBoxTimer(timeout);

                ShowDialogWindow();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }           
        }


        /// <summary>
        /// Stops the idle timer, then restarts the close timer with the given seconds; e.g. 30
        /// gives an interval of 30000 ms. Timer intervals must be above zero, so a timeout of zero
        /// or less throws and the caller's catch logs it before the dialog is shown.
        /// </summary>
        private static void StartMessageBoxTimer(int timeout)
        {
            TimerControl.StopTimer();
            MessageBoxTimer.Stop();

            MessageBoxTimer.Interval = TimeSpan.FromSeconds(timeout).TotalMilliseconds;
            MessageBoxTimer.Start();

        }

        /// <summary>
        ///     Показывает произвольный Box без таймаута закрытия
        /// </summary>
        /// <param name="box"></param>
        public static void ShowPopupWithoutTimeout(BasePopupBox box)
        {
           // No close timer is started and the idle timer is left as it is, so the box stays until
           // the customer or code closes it.
           try
           {
                CloseDialogWindow();

                PopupContent = box;

                ShowDialogWindow();

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }
        

        /// <summary>
        ///     Показывает определенное окно
        /// </summary>
        public static void ShowMessageBox(UIElement messagebox, int timeout = 60)
        {
            // Default timeout is 60 seconds; the previous dialog is always closed first so its
            // close timer cannot fire on the new box.
            try
            {
                CloseDialogWindow();

                PopupContent = messagebox;
                StartMessageBoxTimer(timeout);

                ShowDialogWindow();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Shows the translated UID text in a note box that closes after 20 seconds.
        /// </summary>
        public static void ShowNote(string uid)
        {
            ShowMessageBox(new MessageBoxNote{Message = {FormattedText = ModuleContext.LanguageContext.Translate(uid)}} ,20 );
        }

        /// <summary>
        ///     Показывает частный случай MessageBox
        /// </summary>
        public static void ShowMessageBox(string page, int uid, string arg, int timeout, bool showButtons = true)
        {
            // UID 0 gives an empty text; otherwise the translation is used as a format string with
            // arg as its {0} placeholder, e.g. "Sum {0}" with "150" shows "Sum 150".
            try
            {
                CloseDialogWindow();
                string text = string.Empty;

                if (uid != 0)
                {
                    text = ModuleContext.LanguageContext.Translate(uid);
                    if (!string.IsNullOrEmpty(text))
                    {
                        text = string.Format(text, arg);
                    }
                }

                if (!string.IsNullOrEmpty(page))
                {
                    // The buttons switch is applied only when the loaded box is a PopupBox; other
                    // BasePopupBox types keep their own button layout.
                    var popupBox = Application.LoadComponent(new Uri(string.Format(@"Dispatcher;Component/MessageBoxes/{0}.xaml", page), UriKind.RelativeOrAbsolute)) as BasePopupBox;

                    if (popupBox != null)
                    {
                        var messageBox = popupBox as PopupBox;
                        if (messageBox != null)
                            messageBox.ButtonsVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed;

                        var messageText = popupBox.FindName(@"Message") as TextBlock;
                        if (messageText != null)
                            messageText.SetFormattedText(text);
                    }

                    PopupContent = popupBox;
                }

                StartMessageBoxTimer(timeout);

                ShowDialogWindow();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }           
        }

		// Значение будет установлено в true при выводе информационного сообщения
    	public static bool ShowInformationalMessage(int uid)
    	{
			// Shows the text only when the UID exists with a non-empty translation and the
			// "information_message_already_shown" variable is still unset; it then sets that
			// variable, so later calls return false while it stays set.
			ILanguageContext lngContext = ModuleContext.LanguageContext;
			if (lngContext.HasUid(uid) && !String.IsNullOrEmpty(lngContext.Translate(uid)) && 
															ModuleContext.AllVariables["information_message_already_shown"] == null)
			{
				ModuleContext.AllVariables["information_message_already_shown"] = true;
				// The informational box closes itself after 60 seconds.
				ShowTextMessageBox(uid, 60);
				return true;
			}

			return false;

		}
        
        /// <summary>
        ///     Показывает определенный MessageBox
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="uid"></param>
        public static void ShowTextMessageBox(int uid, int timeout = 30)
        {
			// UID 0 skips translation and shows an empty message box.
			ILanguageContext lngContext = ModuleContext.LanguageContext;

            string text = string.Empty;
            if (uid != 0)
            {
                text = lngContext.Translate(uid);
            }
            ShowTextMessageBox(text, timeout);
        }

        /// <summary>
        ///     Показывает определенный MessageBox
        /// </summary>
        public static void ShowTextMessageBox(string text, int timeout, bool showButtons = true, bool returnToDefaultPage = false)
        {
            // ReturnToDefaultPage is passed to the box itself; this method only shows it with the
            // given timeout.
            try
            {
                CloseDialogWindow();
                PopupContent = new MessageBoxText
                {
                    Message = { FormattedText = text},
                    ButtonsVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed,
                    ReturnToDefaultPage = returnToDefaultPage
                };

                StartMessageBoxTimer(timeout);
                ShowDialogWindow();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
           
        }

		/// <summary>
		/// Uses the same "information_message_already_shown" variable as ShowInformationalMessage,
		/// so whichever runs first blocks the other; cancelling the choice box runs
		/// ReturnFromService, and it closes after the default 60 seconds.
		/// </summary>
		public static void ShowInformationalChoiseMessage(int uid)
		{
			ILanguageContext lngContext = ModuleContext.LanguageContext;
			if (lngContext.HasUid(uid) && !String.IsNullOrEmpty(lngContext.Translate(uid)) &&
															ModuleContext.AllVariables["information_message_already_shown"] == null)
			{
				ModuleContext.AllVariables["information_message_already_shown"] = true;
				ShowMessageBox(new MbChoiseInfo
								{
									CancelAction = ReturnFromService,
									MessageUid = uid
								}
				);
			}

		}


        /// <summary>
        ///     Показывает определенный MessageBox
        /// </summary>
        public static void ShowValidationErrorMessage()
        {
            // Closes after the default 60-second timeout of ShowMessageBox.
            ShowMessageBox(new ValidationErrorBox());
        }

        /// <summary>
        ///     Показывает определенный MessageBox
        /// </summary>
        public static void ShowValidationFailedMessage()
        {
            // A non-null "validate_message" variable on the current item selects the error box;
            // otherwise the generic failure box is shown.
            ShowMessageBox(ModuleContext.ClientServiceManager.CurrentItem.HasNotNullVariable("validate_message") ? 
                                        (UIElement)new ValidationErrorBox() : (UIElement)new ValidationFailedBox());
        }




        /// <summary>
        ///     Вызвать диалоговое закрытие окна
        /// </summary>
        /// <param name="result">Результат закрытия</param>
        public static void RaiseDialogResult(DialogResult result)
        {
            // Only BasePopupBox popups can complete a dialog; for any other popup the result is
            // dropped.
            var popupBasePopupBox = PopupContent as BasePopupBox;
            if (popupBasePopupBox != null)
            {
                popupBasePopupBox.RaiseDialogCompletedEvent(result);
            }
        }
        #endregion


        #region Keyboards

        /// <summary>
        ///     Показать текстовую клавиатуру
        /// </summary>
        /// <param name="clickedControl">
        ///     Контрол, на котором была произведена команда показа клавиатуры
        /// </param>
        /// <param name="isPassword">Пароль?</param>
        /// <param name="substitution">Подстановка в кнопку ENTER</param>
        public static void ShowTextKeyboard(Interfaces.UI.Interfaces.ITextInput clickedControl, bool isPassword = false, string substitution = null)
        {
            // The text keyboard becomes the active one even when no control is given, but it is
            // shown only for a non-null control, with the password flag and the ENTER substitution
            // passed as parameters.
            HideKeyboard();
            ActiveKeyBoard = MainWindow.TextKeyboard;
            if (clickedControl != null)
            {
                var parameters = new Dictionary<string, object>(2)
                    {
                        {@"IsPassword",isPassword},
                        {"Substitution", substitution}
                    };
                ActiveKeyBoard.ShowKeyboard(clickedControl, parameters);
            }
        }

        /// <summary>
        ///     Отображает клавиатуру по типу
        /// </summary>
        public static void ShowKeyboard(Interfaces.UI.Interfaces.ITextInput clickedControl, string defaultKeyboardType = @"NumberKeyboard")
        {
            //NumberKeyboard по умолчанию
            string type = ModuleContext.ServiceDictionary.GetValue<string>(clickedControl.Name, "KeyboardType", defaultKeyboardType);
            
            // The keyboard type comes from the service dictionary entry "KeyboardType" for the
            // control's name; unknown values and a missing entry both lead to the number keyboard
            // unless another default is passed.
            switch (type)
	        {
		        case @"TextKeyboard":
		            ShowTextKeyboard(clickedControl, false);
		            break;
                case @"DatePicker":
		            ShowDatePicker(clickedControl);
		            break;
                default:
		            ShowNumberKeyboard(clickedControl);
		            break;
	        }
        }


        /// <summary>
        ///     Показать цифровую клавиатуру
        /// </summary>
        /// <param name="clickedControl">
        ///     Контрол, на котором была произведена команда показа клавиатуры
        /// </param>
        public static void ShowNumberKeyboard(Interfaces.UI.Interfaces.ITextInput clickedControl)
        {
            // With a null control the number keyboard is stored as active but not shown.
            HideKeyboard();
            ActiveKeyBoard = MainWindow.NumberKeyboard;
            if (clickedControl != null)
            {
                ActiveKeyBoard.ShowKeyboard(clickedControl, null);
            }
        }

        public static void ShowMoneyInputKeyboard(bool totalFirst = false)
        {
            // Shown with no target control; the "ShowTotal" parameter carries totalFirst to the
            // keyboard.
            HideKeyboard();
            ActiveKeyBoard = MainWindow.AnimMoneyInput;
            if (ActiveKeyBoard != null)
            {
                ActiveKeyBoard.ShowKeyboard(null, new Dictionary<string, object>
                    {
                        {"ShowTotal", totalFirst}
                    });
            }
        }

        public static void ShowAutoCompleteKeyboard(Interfaces.UI.Interfaces.ITextInput targetInput, IEnumerable<AutoCompleteEntry> entriesUA, IEnumerable<AutoCompleteEntry> entriesRU, IEnumerable<AutoCompleteEntry> entriesEN)
        {
            // Entries are passed per language under "EntriesUA", "EntriesRU" and "EntriesEN".
            HideKeyboard();
            ActiveKeyBoard = MainWindow.AutoCompleteKeyboard;
            if (targetInput != null)
            {
                ActiveKeyBoard.ShowKeyboard(targetInput, new Dictionary<string, object>
                    {
                        {"EntriesUA", entriesUA},
                        {"EntriesRU", entriesRU},
                        {"EntriesEN", entriesEN},
                    });
            }
        }

        public static void ShowAutoCompleteKeyboard(Interfaces.UI.Interfaces.ITextInput targetInput, IEnumerable<AutoCompleteValues> entries)
        {
            // A null sequence is treated as empty, and each value yields one entry per language
            // built from its ID and that language's name, which also serves as the entry's only
            // search text.
            var vals = entries == null ? new AutoCompleteValues[] {} : entries.ToArray();
            ShowAutoCompleteKeyboard(targetInput,
                    vals.Select(o => new AutoCompleteEntry(o.Id, o.NameUa, new[] { o.NameUa })).ToArray(),
                    vals.Select(o => new AutoCompleteEntry(o.Id, o.NameRu, new[] { o.NameRu })).ToArray(),
                    vals.Select(o => new AutoCompleteEntry(o.Id, o.NameEn, new[] { o.NameEn })).ToArray());
        }

        /// <summary>
        ///     Отображает календарь для ввода даты
        /// </summary>
        /// <param name="sender">Родительский контрол, который использует календарь</param>
        /// <param name="blackOutDates">Список дат, которые следует выделить по своему стилю</param>
        /// <param name="calendarMode">Вид календаря</param>
        public static void ShowDatePicker(Interfaces.UI.Interfaces.ITextInput sender, ReadOnlyCollection<System.Windows.Controls.CalendarDateRange> blackOutDates = null, System.Windows.Controls.CalendarMode calendarMode = System.Windows.Controls.CalendarMode.Month)
        {
            // Blackout dates and calendar mode travel to the picker as named parameters; with a
            // null sender the picker only becomes the active keyboard.
            HideKeyboard();
            ActiveKeyBoard = MainWindow.DatePicker;
            if (sender != null)
            {
                var parameters = new Dictionary<string, object>(2)
                    {
                        {"BlackOutDates",blackOutDates},
                        {"CalendarMode",calendarMode}
                    };
                ActiveKeyBoard.ShowKeyboard(sender, parameters);
            }
        }

        public static void ShowPhoneNumberKeyboard(Interfaces.UI.Interfaces.IPhoneInput sender)
        {
            // Unlike the other keyboards, ActiveKeyBoard is changed only when a sender is given.
            if (sender != null)
            {
                HideKeyboard();
                ActiveKeyBoard = MainWindow.PhoneNumberKeyboard;
                ActiveKeyBoard.ShowKeyboard(sender, null);
            }
        }

        /// <summary>
        ///     Загружает страницу ввода телефона
        /// </summary>
        /// <param name="nextCommand">Кнопка "Далее / ОК"</param>
        public static void LoadPhoneEnterPage(System.Windows.Input.ICommand nextCommand = null)
        {
            // LoadPage sets ScreenContent synchronously, so the page can be read right after; if
            // the phone page is already current, LoadPage does nothing and the existing page
            // receives the command.
            LoadPage(@"Generic/PhoneEnter");
            
            var page = ScreenContent as PhoneEnterPage;
            if (page != null && nextCommand != null)
            {
                page.NextCommand = nextCommand;
            }
        }
        #endregion

        /// <summary>
        ///     Загрузка группы сервисов
        /// </summary>
        /// <param name="groupID"></param>
        public static void LoadGroup(int groupID)
        {
            // The group is stored before loading so the services page opens on it; if the services
            // page is already current, LoadPage ignores the call and the screen is not reloaded.
            ServiceContext.ServicesContext.GroupId = groupID;
            LoadServicesPage();
        }

        /// <summary>
        ///     Запуск таймера
        /// </summary>
        /// <param name="timeout">Таймаут контроля</param>
        public static void StartTimer(int? timeout = null)
        {
            // A null timeout is passed through as is; what it means is left to TimerTimeout.
            TimerControl.StartTimer(timeout);
        }

        /// <summary>
        ///     Остановка  таймера
        /// </summary>
        public static void StopTimer()
        {
            TimerControl.StopTimer();
        }

        /// <summary>
        /// Показать сообщение для выключенного сервиса
        /// </summary>
        public static void ShowServiceDisabledMessage()
        {
            // Uses ShowMessageBox, so the popup closes after its default 60 seconds.
            ShowMessageBox(new ServiceDisabledPopup());
        }

        /// <summary>
        ///     Загрузка сервиса выбранной кнопки
        /// </summary>
        /// <param name="button">Кнопка</param>
        /// <param name="multiContext">В многооплатном режиме?</param>
        public static void ShowService(ServiceButton button, bool multiContext = false)
        {
            // A button with no service but with button info is a grouping button: disabled ones
            // show the disabled-service message and enabled ones open their button view.
            var item = button.ServiceInfo;
            if (item.Service == null && item.ButtonInfo != null)
            {
                Logger.DebugFormat("Обработка нажатия на групирующую кнопку #{0}", item.ButtonInfo.ID);

                if (!button.IsEnabled)
                {
                    ShowServiceDisabledMessage();
                }
                else
                {
                    OpenButtonView(DBContext.ServiceManager.GetButtonInfo(item.ButtonInfo.ID));
                }
            }
            else if (item.Service != null)
            {
                Logger.DebugFormat("Обработка нажатия на кнопку сервиса #{0}", item.Service.ServiceID);
                // The service page is always loaded as non-multi-service here, even when
                // multiContext is true.
                LoadServicePage(item.Service.ServiceID, false);
            }
            else
            {
                // Reached when the button carries neither a service nor button info.
                Logger.WarnFormat("Не удалось найти загрузить сервис {0} (кнопка {1})", item, button);
            }
        }

        /// <summary>
        ///     Загрузка страницы сервиса
        /// </summary>
        /// <param name="serviceId">ID сервиса</param>
        /// <param name="multiContext">Загружается из мультиоплатного обозревателя</param>
        public static void LoadServicePage(int serviceId, bool multiContext = false)
        {
            ServiceInfo service = DBContext.ServiceManager.GetServiceInfo(serviceId);

            // A service is added to the basket only when a current service already exists, so the
            // first service chosen becomes the current item through LoadService alone.
            if (ModuleContext.ClientServiceContext.CurrentServiceID != 0)
            {
                ClientServiceManager.AddService(service);
            }

            // Payment source flags are set only when the context accepts the service; when
            // LoadService returns false nothing else happens.
            if (ModuleContext.ClientServiceContext.LoadService(service))
            {
                if (service.IsNewService)
                    ModuleContext.StatisticAccounter.Add(StatisticTypes.NewService, serviceId);

                IClientService item = ModuleContext.ClientServiceManager.CurrentItem;

                // The flags start from BasicSource and grow by OR; e.g. a new service picked from
                // a group list on the multi-service overview in button view ends as BasicSource,
                // NewService, ListSearch, MultiService and GroupButton.
                item.PaymentSource = PaymentSource.BasicSource;

                ServicesPageContext pageContext = multiContext
                                                      ? ServiceContext.MultipleServicesContext
                                                      : ServiceContext.ServicesContext;

				if (service.IsNewService)
				{
					item.PaymentSource |= PaymentSource.NewService;
				}

                // A group ID of -1 marks the choice as made through full search; any other group
                // marks it as list search.
                if (pageContext.GroupId == ServicesPageContext.TopGroupId)
                {
                    item.PaymentSource |= PaymentSource.FullSearch;
                }
                else
                {
                    item.PaymentSource |= PaymentSource.ListSearch;
                }

                if (multiContext)
                {
                    item.PaymentSource |= PaymentSource.MultiService;
                }

                if (pageContext.IsButtonView)
                {
                    item.PaymentSource |= PaymentSource.GroupButton;
                }
            }
        }
    }
}
