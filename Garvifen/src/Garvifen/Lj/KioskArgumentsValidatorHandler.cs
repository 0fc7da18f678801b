namespace Garvifen.Lj
{
	/// <summary>
	/// Представляет делегат для события <see cref="KioskArgumentsValidator.OnExecutingArgumentValidation"/>.
	/// </summary>
	public delegate void KioskArgumentsValidatorHandler(object sender, KioskArgumentsValidatorArgs e);
}
