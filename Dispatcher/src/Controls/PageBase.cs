/*
 * Base class that gives pages access to the terminal's shared services. The statistic accounter,
 * requisites validator, parameters provider and client service are resolved from DependencyManager
 * on first access and then cached per page. The UI manager, client service context and manager,
 * and language context are read from Context.ModuleContext on every access.
 */
using Interfaces.UI;
using Interfaces.RequisitesValidation;
using Interfaces.ClientService;
using Utilities;
using Interfaces.Statistic;
using Interfaces;
using Interfaces.ClientService.Data;
using Dispatcher.Controls.Base;
using Interfaces.Language;

namespace Dispatcher.Controls
{
	public abstract class PageBase : BaseContentControl
	{
		private IStatisticAccounter statisticAccounter;
		private IRequisitesValidator requisitesValidator;
		private IServiceParametersProvider serviceParametersProvider;
		private IClientService clientService;
		private IServiceVariableProxy variables;
		private IServiceVariableProxy userVariables;

		public IStatisticAccounter StatisticAccounter
		{
			get
			{
				return statisticAccounter ?? (statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>());
			}
		}

		public IUIManager UIManager
		{
			get { return Context.ModuleContext.UIManager; }
		}

		public IRequisitesValidator RequisitesValidator
		{
			get
			{
				return requisitesValidator ?? (requisitesValidator = DependencyManager.Resolve<IRequisitesValidator>());
			}
		}

		public IServiceParametersProvider ServiceParametersProvider
		{
			get
			{
				return serviceParametersProvider ?? (serviceParametersProvider = DependencyManager.Resolve<IServiceParametersProvider>());
			}
		}

		public IClientServiceContext ClientServiceContext
		{
			get { return Context.ModuleContext.ClientServiceContext; }
		}

		public IClientServiceManager ClientServiceManager
		{
			get { return Context.ModuleContext.ClientServiceManager; }
		}

		public IClientService ClientService
		{
			get
			{
				return clientService ?? (clientService = DependencyManager.Resolve<IClientService>());
			}
		}

		public IServiceVariableProxy Variables
		{
			get
			{
				// Cached only once it is non-null: while ClientServiceContext is null this returns
				// null and tries again on the next call.
				return variables != null ? variables : variables = ClientServiceContext != null ? ClientServiceContext.AllVariables : null;
			}
		}

		public IServiceVariableProxy UserVariables
		{
			get
			{
				// Unlike Variables, this requires ClientServiceContext to be set on first access;
				// the result is cached after that.
				return userVariables ?? (userVariables = ClientServiceContext.UserVariables);
			}
		}

		public ILanguageContext LanguageContext
		{
			get { return Context.ModuleContext.LanguageContext; }
		}
		
		public INCPContext NCPContext
		{
			// Read through ClientServiceContext on every call, so it also needs the context to be
			// set.
			get { return ClientServiceContext.NCPContext; }
		}
	}
}
