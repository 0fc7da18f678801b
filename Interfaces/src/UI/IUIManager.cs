/*
 * Screen navigation service: loads a page by name, the start, disabled or services page, or a
 * group, opens dialogs and message boxes, and reports the current page and user activity.
 */
using System.ComponentModel;
using System.Windows;
using Garvifen.Common.BusinessObjects;
using Interfaces.UI.Interfaces;

namespace Interfaces.UI
{
    public interface IUIManager : INotifyPropertyChanged
    {
        void LoadPage(string page);
        void LoadStartPage();
        void LoadServiceDisabledPage();
        void LoadServicesPage();
        void LoadGroup(int groupId);
        void CloseDialog();
        void OpenButtonView(ButtonInfo button);
        void ShowValidationWindow();
        void ShowServiceDisabledMessage();

        void UpdateServiceView();

        bool IsUserActive { get; }
        
        IPage ScreenPage { get; }

        void ShowMessageBox(UIElement box);
        void ShowNote(string uid);
        /// <summary>
        /// The global:: prefix is needed because, inside Interfaces.UI, the name Interfaces would
        /// resolve to the child namespace Interfaces.UI.Interfaces.
        /// </summary>
        void ShowRequisitesBox(global::Interfaces.ClientService.IClientService clientService);
        
        [System.Obsolete]
        void NotifyScreenContentChanged();

        void ShowTextMessageBox(int tagUid);
    }
}
