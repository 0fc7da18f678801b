/*
 * Gives filtered, notifying access to the Variables of one payment: either a service passed in or,
 * on every access, the one currently registered with DependencyManager. An optional VariableType
 * filter limits reads and removals by name to variables of that type, and writes with the filter
 * type. Writes through the indexers raise an "Item[]" change so that bound indexer paths refresh.
 * Name lookups in the indexers and Remove are case-sensitive, while HasVariable and
 * HasNotNullVariable ignore case.
 */
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Garvifen.Common.BusinessObjects;
using Utilities;

namespace ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    internal class ServiceVariableProxy : IServiceVariableProxy, INotifyPropertyChanged
    {
        private readonly VariableType? variableFilter;

        private readonly IClientService exactService;

        public ServiceVariableProxy()
        {
        }

        public ServiceVariableProxy(VariableType filterType)
            : this()
        {
            this.variableFilter = filterType;
        }

        public ServiceVariableProxy(IClientService service)
            : this()
        {
            this.exactService = service;
        }

        public ServiceVariableProxy(IClientService service, VariableType filterType)
            : this(filterType)
        {
            this.exactService = service;
        }

        /// <summary>
        /// Resolved again on every access when no service was given, so this proxy follows
        /// whichever service is registered at that moment.
        /// </summary>
        private IClientService ClientService => this.exactService ?? DependencyManager.Resolve<IClientService>();

        public IList<Variable> Variables => ClientService.Variables;

        public object this[string name]
        {
            get
            {
                // With a filter, a variable of the same name but another type is skipped; without
                // one, the first variable of that name is returned.
                var obj = this.Variables.FirstOrDefault(x =>
                {
                    if (x.Name == name)
                    {
                        if (this.variableFilter != null)
                        {
                            if (x.VarType != this.variableFilter.Value)
                            {
                                return false;
                            }

                            return this.variableFilter.HasValue;
                        }

                        return true;
                    }
                    return false;
                });

                if (obj != null)
                {
                    return obj.Value;
                }

                return null;
            }

            set
            {
                // Writes carry the filter type, or None when there is no filter, and overwrite the
                // type of any variable already using that name, even one the filter would hide.
                this[name, this.variableFilter ?? VariableType.None] = value;
            }
        }

        public object this[string name, VariableType type]
        {
            set
            {
                var obj = this.Variables.FirstOrDefault(x => x.Name == name);
                if (obj != null)
                {
                    obj.Value = value;
                    obj.VarType = type;
                }
                else
                {
                    this.Variables.Add(new Variable(name, value, type));
                }

                // "Item[]" is the property name that data binding listens for when indexer values
                // change.
                this.NotifyPropertyChanged("Item[]");
            }
        }

        public T ValueFor<T>(string name)
            where T : class
        {
            // Null both when the variable is missing and when its value is not a T.
            return this[name] as T;
        }

        public bool HasVariable(string name)
        {
            return this.Variables.Any(o => string.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool HasNotNullVariable(string name)
        {
            return this.Variables.Any(o => string.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase) && o.Value != null);
        }

        /// <summary>
        /// Uses the same name and filter match as the getter and removes only the first match. No
        /// change notification is raised here or in RemoveWhere.
        /// </summary>
        public bool Remove(string name)
        {
            var variable = Variables.FirstOrDefault(x =>
            {
                if (x.Name == name)
                {
                    if (this.variableFilter != null)
                    {
                        if (x.VarType != this.variableFilter.Value)
                        {
                            return false;
                        }

                        return this.variableFilter.HasValue;
                    }

                    return true;
                }
                return false;
            });
            if (variable == null)
            {
                return false;
            }

            this.Variables.Remove(variable);
            return true;
        }

        public void RemoveWhere(Func<Variable, bool> expr)
        {
            // The matches are copied to an array first, so the list is not changed while it is
            // still being enumerated.
            foreach (var variable in Variables.Where(expr).ToArray())
            {
                this.Variables.Remove(variable);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            var propertyChangedEventHandler = this.PropertyChanged;
            if (propertyChangedEventHandler == null)
            {
                return;
            }

            propertyChangedEventHandler(this, new PropertyChangedEventArgs(name));
        }
    }
}
