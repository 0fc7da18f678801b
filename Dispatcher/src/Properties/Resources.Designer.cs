/*
 * Strongly typed access to Properties/Resources.resx (the text of the printer's test page).
 */
namespace Dispatcher.Properties
{
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Dispatcher.Properties.Resources", typeof(Resources).Assembly));
			}
		}

		/// <summary>
		///   Текст тестовой страницы принтера.
		/// </summary>
		internal static string TestPrint
		{
			get { return ResourceManager.GetString("TestPrint"); }
		}
	}
}
