/*
 * A marker attribute for the method that raises PropertyChanged; it contains no logic.
 */
using System;

namespace ClientServices.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
