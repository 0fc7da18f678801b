/*
 * Gives name-based access to a list of Variable records, with typed reads, existence checks, and
 * removal by name or by predicate.
 */
using System;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.ClientService.Data
{
    public interface IServiceVariableProxy
    {
        IList<Variable> Variables { get; }

        object this[string name] { get; set; }
        object this[string name, VariableType type] { set; }

        /// <summary>
        /// The class constraint limits T to reference types, so value types must be read through
        /// the indexer.
        /// </summary>
        T ValueFor<T>(string name) where T : class;

        bool HasVariable(string name);

        bool HasNotNullVariable(string name);

        bool Remove(string name);
        void RemoveWhere(Func<Variable, bool> expr);
    }
}
