/*
 * View model for the start screen, exposing map data and a fixed text block.
 */
using System.Windows.Controls;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Map;
using Utilities;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml
{
	internal class UIStartVM
	{
		public KioskMap MapData { get; set; }

		public string TextText
		{
			get
			{
				return "000 000-00-01;\n000 000-00-02;\n000 000-00-03;\n000 000-00-04;\n";
			}
		}

		/// <summary>
		/// True only when MapData and its Image are both set and the image reports that it exists;
		/// a null anywhere gives false.
		/// </summary>
		public bool HasMap
		{
			get { return MapData != null && this.MapData.Image != null && this.MapData.Image.Exists; }
		}
	}
}
