/*
 * Base view model for the ticket pages: it raises PropertyChanged for bindings and exposes the
 * module's client-service context, whose variable stores carry data between pages. AccountNumber,
 * PhoneNumber and AdditionalParameter keep no fields. They read and write the user variables
 * directly, so every page sharing that context sees the same values, and derived models write
 * their own choices there the same way.
 */
#region Using Directives

using System.ComponentModel;
using Dispatcher.Context;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Interfaces.RequisitesValidation;
using log4net;
using Utilities;

#endregion

namespace Dispatcher.Controls
{

	public class PageVM : INotifyPropertyChanged
	{
		protected readonly ILog Logger = LogManager.GetLogger("PageVMLogger");

		private IRequisitesValidator requisitesValidator;

		#region PROPERTIES

		protected  IRequisitesValidator RequisitesValidator
		{
			// Resolved on first use and then kept, so later reads skip DependencyManager.
			get { return requisitesValidator ?? (requisitesValidator = DependencyManager.Resolve<IRequisitesValidator>()); }
		}

		protected IClientServiceManager ClientServiceManager
		{
			// Not cached: each read goes back to ModuleContext, and the context-based properties
			// below do the same.
			get { return ModuleContext.ClientServiceManager; }
		}

		protected IClientServiceContext ClientServiceContext
		{
			get { return ModuleContext.ClientServiceContext; }
		}

		protected Interfaces.IServiceDictionary ServiceDictionary
		{
			get { return ModuleContext.ServiceDictionary; }
		}

		protected IServiceVariableProxy Variables
		{
			get { return ClientServiceContext.AllVariables; }
		}

		protected IServiceVariableProxy UserVariables
		{
			get { return ClientServiceContext.UserVariables; }
		}

		public string DisplayData
		{
			get { return ClientServiceManager.CurrentItem.DisplayData; }
			set
			{
				ClientServiceManager.CurrentItem.DisplayData = value;
				NotifyPropertyChanged("DisplayData");
			}
		}

		public string AccountNumber
		{
			get { return ClientServiceContext.UserVariables.ValueFor<string>("acc_number"); }
			set
			{
				ClientServiceContext.UserVariables["acc_number"] = value;
				NotifyPropertyChanged("AccountNumber");
			}
		}

		public string PhoneNumber
		{
			get { return ClientServiceContext.UserVariables.ValueFor<string>("tel_number"); }
			set
			{
				ClientServiceContext.UserVariables["tel_number"] = value;
				NotifyPropertyChanged("PhoneNumber");
			}
		}

		public string AdditionalParameter
		{
			get { return ClientServiceContext.UserVariables.ValueFor<string>("additional_parameter1"); }
			set
			{
				ClientServiceContext.UserVariables["additional_parameter1"] = value;
				NotifyPropertyChanged("AdditionalParameter");
			}
		}

		private bool nextButtonEnabled;
		public bool NextButtonEnabled
		{
			get { return nextButtonEnabled; }
			set
			{
				// Only a real change raises the notification.
				if (nextButtonEnabled != value)
				{
					nextButtonEnabled = value;
					NotifyPropertyChanged("NextButtonEnabled");
				}
			}
		}

		#endregion

		#region EVENTS

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		[Annotations.NotifyPropertyChangedInvocator]
		protected virtual void NotifyPropertyChanged(string propertyName)
		{
			// The handler is copied first so that a subscriber removed between the null check and
			// the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
