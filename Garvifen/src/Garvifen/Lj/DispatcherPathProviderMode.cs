namespace Garvifen.Lj
{
	/// <summary>
	/// Режим работы провайдера путей диспетчера
	/// </summary>
	public enum DispatcherPathProviderMode
	{
		/// <summary>
		/// стандартный режим - пути, которые не существуют генерируются, но не создаются на диске
		/// </summary>
		None = 0,

		/// <summary>
		/// создавать пути, которые не существуют
		/// </summary>
		CreateNotExisting = 1
	}
}
