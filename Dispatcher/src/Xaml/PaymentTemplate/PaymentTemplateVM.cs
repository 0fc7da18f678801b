/*
 * View model that supplies the parameter list for the template parameter screen. ParameterSource
 * is resolved on its first read. It comes from the template held in the "selected_template"
 * variable when that template has parameters. Otherwise it comes from a JSON array in the
 * service's "Template" setting. The result is kept in the field until the setter replaces it.
 */
using System.Linq;
using Newtonsoft.Json;
using Garvifen.Common.BusinessObjects;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.Common.BusinessObjects.Templates;

namespace Dispatcher.Xaml.PaymentTemplate
{
    class PaymentTemplateVM : PageVM
    {
        private PaymentTemplateParams[] parameterSource;

        public PaymentTemplateParams[] ParameterSource
        {
            // In design mode nothing is loaded and the field is returned as it stands.
            get
            {
                // проверка на дизайнере
                if (parameterSource == null && !UIDispatcher.IsInDesignMode)
                {
                    // TemplateSelect.LoadSelectedTemplate stores this variable only for predefined
                    // templates, just before it opens UserEnter.
                    var template = ClientServiceContext.AllVariables.ValueFor<Garvifen.Common.BusinessObjects.Templates.PaymentTemplate>("selected_template");
                    if (template != null && template.TemplateParams != null)
                        parameterSource = template.TemplateParams.ToArray();
                    else
                    {
                        // предопределенный шаблон из конфигурации
                        var templateConfigParams = ((Interfaces.IServiceParametersProvider)ServiceDictionary).GetValue<string>("Template");
                        // Used both when no template is stored and when the stored template has
                        // null TemplateParams.
                        parameterSource = JsonConvert.DeserializeObject<PaymentTemplateParams[]>(templateConfigParams);
                    }
                }
                return parameterSource;
            }
            set { parameterSource = value; }
        }
    }
}
