/*
 * Customer account manager for saved payment templates: login, password restore, two-step
 * registration, and adding, editing, deleting and saving templates. CurrentIndex and
 * CurrentTemplate mark the position in the template list.
 */
using System.ComponentModel;
using Interfaces.ClientService;
using Interfaces.VelroTia.Enums;
using Garvifen.Common.BusinessObjects;
using System.Collections.Generic;

namespace Interfaces.VelroTia
{
    public interface IVelroTiaManager
    {
        List<BnkServiceTemplate> MyTemplates { get; set; }

        int CurrentIndex { get; set; }

        BnkServiceTemplate CurrentTemplate { get; set; }

        void Clear();

        bool Authorize(string login, string password);

        bool RestorePassword(string login);

        bool Register(string login, string email, string password);

        /// <summary>
        /// Second registration step after Register, taking the SMS password.
        /// </summary>
        bool RegisterConfirm(string smsPassword);

        void AddTemplate();

        bool DeleteTemplates(int[] selectedTemplateIds);

        bool EditTemplate(BnkServiceTemplate serviceTemplate);

        bool SaveTemplates(IClientService[] clientServices);

        bool SendChecksToEmail();

        bool IsReAuthorization { get; set; }

        int? ErrorUid { get; set; }

        /// <summary>
        /// Declared directly instead of inheriting INotifyPropertyChanged, so the interface cannot
        /// be passed where INotifyPropertyChanged is required.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        string LastErrorMessage { get; set; }

        BnkContextActionType ActionType { get; set; }

        bool IsActive { get; }

        void InvalidateTemplatesCache();
        void RemoveInvalidTemplates();

        bool SaveTamplate();

        bool IsReloadTemplates { get; set; }
    }
}
