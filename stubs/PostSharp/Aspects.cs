/*
 * Stand-in for PostSharp's pattern libraries: the two aspects the kiosk names from them. PostSharp
 * weaves an aspect into the marked method after compilation; there is no weaver here, so these
 * attributes only mark, and a marked method runs on its caller's thread without added logging.
 * [Dispatched] names a method meant for the UI thread, [Log] one whose calls are logged.
 */
using System;

namespace PostSharp.Patterns.Threading
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class DispatchedAttribute : Attribute
	{
	}
}

namespace PostSharp.Patterns.Diagnostics
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class LogAttribute : Attribute
	{
	}
}
