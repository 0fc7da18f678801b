/*
 * Entry screen of template selection, where an agreement ID is typed on a number pad. When the
 * "GetTemplatesByAccount" validation completes, the page moves to TemplateSelect. Every other
 * result goes to the base page handling.
 */
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Inputs;
using Garvifen.Common.BusinessObjects.Validation;

namespace Dispatcher.Xaml.PaymentTemplateSelect
{
    /// <summary>
    /// Логика взаимодействия для Start.xaml
    /// </summary>
    public partial class Start : Page
    {
        public Start()
        {
            InitializeComponent();
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            switch (parameters?.RequestType)
            {
                // Only this request type navigates. A null parameters object reaches the default
                // branch.
                case "GetTemplatesByAccount":
                    Helpers.UIDispatcher.LoadPage("PaymentTemplateSelect/TemplateSelect");
                    break;
                default:
                    base.ValidationComplete(parameters);
                    break;
            }
        }
    }
}
