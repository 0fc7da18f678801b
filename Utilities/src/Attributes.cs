/*
 * Marks for methods that are meant to run on the UI thread or on a worker thread. They are aspects
 * of a post-compile weaver; this build has none, so they only mark and the method runs on the
 * caller's thread.
 */
using System;

namespace Utilities
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OnUIThreadAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OnBackgroundThreadAttribute : Attribute
    {
    }
}
