/*
 * The project's aspect marks. They name work for a post-compile weaver: run the method on the UI
 * thread or on a worker thread, run it when the page has loaded, log or trace its calls. This
 * build has no weaver, so they only mark: a marked method runs on the caller's thread, when the
 * caller runs it, and a job that needs the named effect does that work itself.
 */
using System;

namespace Dispatcher.Aspects
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class UIThreadAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class BackgroundThreadAttribute : Attribute
	{
	}
}

namespace Dispatcher
{
	/// <summary>
	/// Runs the method through a WPF dispatcher (null: the application's).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class DispatcherAttribute : Attribute
	{
		public DispatcherAttribute(object dispatcher)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class LoadedAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class BackgroundAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class DiagnosticAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class OnMethodInvokeAspectAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class LoggableAttribute : Attribute
	{
	}
}

namespace PostSharpAttributes.Attributes
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class LogAspectAttribute : Attribute
	{
	}
}
