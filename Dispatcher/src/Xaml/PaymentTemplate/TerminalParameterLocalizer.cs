/*
 * Names a template's request parameter by a text of the language dictionary: the service gives
 * the text's uid as the "Uid" setting of the parameter, as it gives "IsVisible" for the fields of
 * a payment order.
 */
using Dispatcher.Context;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PaymentTemplate
{
    public static class TerminalParameterLocalizer
    {
        /// <summary>
        /// Null when the service sets no uid for the parameter, or one that is not a number.
        /// </summary>
        public static int? GetParameterUid(string parameterName)
        {
            return ModuleContext.ServiceDictionary.GetValue<string>(parameterName, "Uid", null).ToNullableInt();
        }
    }
}
