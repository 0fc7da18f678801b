/*
 * Typed lookup of service parameters by property name, optionally narrowed by service id and
 * target name. The overloads with defaultValue supply a fallback, and the non-generic form takes
 * the result Type at run time.
 */
using System;

namespace Interfaces
{
    public interface IServiceParametersProvider
    {
        T GetValue<T>(string property);
        T GetValue<T>(string property, T defaultValue);
        T GetValue<T>(int serviceId, string property);
        T GetValue<T>(string targetName, string property);
        T GetValue<T>(int serviceId, string targetName, string property);
        T GetValue<T>(string targetName, string propertyName, T defaultValue);
        T GetValue<T>(int serviceId, string targetName, string propertyName, T defaultValue);
        object GetValue(int serviceId, string targetName, string propertyName, object defaultValue, Type type);
    }
}
