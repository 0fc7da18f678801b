/*
 * A marker attribute for members, parameters and fields whose value may be null; it contains no
 * logic.
 */
using System;

namespace SettingsConfig.Annotations
{
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
