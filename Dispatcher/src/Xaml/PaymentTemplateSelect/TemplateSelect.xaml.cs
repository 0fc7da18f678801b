/*
 * Template selection screen. On load it reads the template list from the "templatelist" variable.
 * If any predefined templates exist, only those are listed; otherwise all templates are shown. An
 * empty or missing list goes straight to manual entry, and a single listed template is opened at
 * once. Clicking an element bound to a template selects it and stores its id in a user variable.
 * Opening a predefined template stores it and goes to the parameter screen. Any other template has
 * its payment details copied into user variables before the universal payment service loads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Utilities.ExtensionHelpers;
using Dispatcher.Controls.Buttons;
using Newtonsoft.Json;
using Garvifen.Common.BusinessObjects;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Templates;

namespace Dispatcher.Xaml.PaymentTemplateSelect
{
    /// <summary>
    /// Логика взаимодействия для TemplateSelect.xaml
    /// </summary>
    public partial class TemplateSelect
    {
        public TemplateSelect()
        {
            InitializeComponent();
        }

        List<Garvifen.Common.BusinessObjects.Templates.PaymentTemplate> source;
        public List<Garvifen.Common.BusinessObjects.Templates.PaymentTemplate> Source
        { 
            get { return source; }
            set
            {
                // Notifies only on a real change, so the bound ItemsControl is not refreshed for
                // the same list.
                if (source != value)
                {
                    source = value;
                    NotifyPropertyChanged("Source");
                }
            }
        }

        Garvifen.Common.BusinessObjects.Templates.PaymentTemplate selectedTemplate;
        /// <summary>
        /// Backing field for IsPredefined, which tells bindings whether only predefined templates
        /// are listed.
        /// </summary>
        bool isPredefined;

        protected override void OnPageLoaded()
        {
            string templates = Variables.ValueFor<string>("templatelist");

            // A null or empty variable skips deserialization and opens manual entry.
            if(!string.IsNullOrEmpty(templates))
            {
                var paymentTemplates = JsonConvert.DeserializeObject<List<Garvifen.Common.BusinessObjects.Templates.PaymentTemplate>>(templates);

                // An empty JSON array also opens manual entry. Source is not assigned in this
                // branch.
                if(paymentTemplates.IsEmpty())
                {
                    LoadManualEnter();
                }
                else
                {
                    // Predefined templates take precedence. For example, three user templates and
                    // one predefined template list only the predefined one, and the check below
                    // then opens it directly.
                    IsPredefined = paymentTemplates.Any(o => o.IsPredefined);
                    Source = IsPredefined ? paymentTemplates.Where(o => o.IsPredefined).ToList() : paymentTemplates;
                }
       
                // With exactly one template the customer is not asked to choose.
                if (Source != null && Source.Count == 1) 
                {
                    SelectedTemplate = Source.FirstOrDefault();
                    LoadSelectedTemplate();
                }
            }
            else
            {
                LoadManualEnter();
            }

            // PreviewMouseDown tunnels from the page down to the clicked element before children
            // handle it, so a press anywhere in a template row selects that template.
            AddHandler(PreviewMouseDownEvent, new System.Windows.RoutedEventHandler(HandleRowClick));
            base.OnPageLoaded();
        }

        /// <summary>
        /// Only selects the template. The Right button opens it through TemplateSelectClick. A
        /// click whose source has no template DataContext leaves the selection unchanged.
        /// </summary>
        void HandleRowClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var row = routedEventArgs.OriginalSource as FrameworkElement;
            if (row != null)
            {
                if (row.DataContext is Garvifen.Common.BusinessObjects.Templates.PaymentTemplate)
                {
                    var item = row.DataContext as Garvifen.Common.BusinessObjects.Templates.PaymentTemplate;
                    SelectedTemplate = item;
                }
            }
        }

        public bool IsPredefined
        {
            get { return isPredefined; }
            set
            {
                if (isPredefined != value)
                {
                    isPredefined = value;
                    NotifyPropertyChanged("IsPredefined");
                }
            }
        }

        public Garvifen.Common.BusinessObjects.Templates.PaymentTemplate SelectedTemplate
        {
            get { return selectedTemplate; }
            set
            {
                // Assigning the same template does nothing. Assigning null removes the id variable
                // instead of storing null.
                if (selectedTemplate != value)
                {
                    selectedTemplate = value;
                    if (selectedTemplate != null)
                    {
                        UserVariables["selected_template_id"] = selectedTemplate.Id;
                    }
                    else
                    {
                        UserVariables.Remove("selected_template_id");
                    }
                    NotifyPropertyChanged("SelectedTemplate");
                }
            }
        }

        /// <summary>
        /// Does nothing when no template is selected, so pressing the select button before choosing
        /// has no effect.
        /// </summary>
        void LoadSelectedTemplate()
        {
            Garvifen.Common.BusinessObjects.Templates.PaymentTemplate template = SelectedTemplate;
            // A predefined template is stored whole as "selected_template", which
            // PaymentTemplateVM reads for its parameters. The page switches to the template's own
            // service, when one is set, before opening UserEnter.
            if (template != null)
            {
                Logger.InfoFormat("Загрузка шаблона ({0}){1}", template.Id, template);
                // Загрузка предопределенных параметров шаблона
                if (template.IsPredefined)
                {
                    // выбранный шаблон
                    Variables["selected_template"] = template;
                    // нагружаем услугу из которой используется шаблон 
                    if (template.ServiceId != null)
                        ClientServiceContext.ChangeUpService(template.ServiceId.Value);

                    // переходим на страницу параметров
                    UIDispatcher.LoadPage("PaymentTemplate/UserEnter");
                }
                else
                {
                    // передаем данные в глобальные переменные
                    UserVariables["payer_name"] = template.PayerName;
                    UserVariables["dest_name"] = template.RecipientName;
                    UserVariables["dest_okpo"] = template.RecipientOkpo;
                    UserVariables["credit_account_number"] = template.AccountNumber;
                    UserVariables["credit_mfo"] = template.BankMfo;
                    UserVariables["tran_dest"] = template.TranDest;
                    // The service loads after all the template's details are set as user
                    // variables.
                    ClientServiceContext.LoadServiceByIdentity("UniversalPayment");
                }
            }
        }

        void LoadManualEnter()
        {
            // Manual entry prefills only the credit account number, from the acc_number variable.
            // The universal service is then loaded without any template details.
            UserVariables["credit_account_number"] = Variables.ValueFor<string>("acc_number");
            ClientServiceContext.LoadServiceByIdentity("UniversalPayment");
        }

        private void TemplateSelectClick(object sender, RoutedEventArgs e)
        {
            LoadSelectedTemplate();
        }

        private void ManualEnterClick(object sender, RoutedEventArgs e)
        {
            LoadManualEnter();
        }
    }
}
