/*
 * Fills %Name% placeholders in a template with the values of a utility's parameters, and works out
 * the payment amount from them. CalculateFormula uses the parameter it is given, or else the first
 * one flagged IsSumToPay. If that parameter has a formula, the formula is filled in through
 * Substitute and evaluated with NCalc; otherwise its Value is parsed with ConverterHelper.Culture.
 * SetAmountFromFormula writes the result back into that same parameter as N2 text.
 */
using NCalc;
using Garvifen.Common.BusinessObjects.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Utilities.Converter
{
    public static class UtilityConverterHelper
    {
        /// <summary>
        /// Parameters are applied one after another, each replacing every "%Name%" in the running
        /// string: "%a%+%b%" with a=2 and b=3 becomes "2+3". A value that itself holds a
        /// placeholder can still be replaced by a later parameter. A null template yields an empty
        /// string.
        /// </summary>
        public static string Substitute(string str, List<UtilityParameter> parameters)
        {
            string text = str ?? string.Empty;
            if (parameters != null && parameters.Any<UtilityParameter>())
                return parameters.Aggregate<UtilityParameter, string>(text, (c, up) => c.Replace(string.Format("%{0}%", up.Name), up.Value));
            else
                return text;
        }

        private static UtilityParameter GetPaymentAmountParameter(
          Utility utility)
        {
            // A null utility or parameter list gives null, which both callers turn into "no
            // amount".
            return utility == null || utility.Parameters == null ? null : utility.Parameters.FirstOrDefault<UtilityParameter>(o => o.IsSumToPay);
        }

        public static decimal CalculateFormula(
          Utility utility,
          UtilityParameter parameter = null)
        {
            UtilityParameter paymentAmountParameter = parameter ?? UtilityConverterHelper.GetPaymentAmountParameter(utility);
            if (paymentAmountParameter == null)
                return Decimal.Zero;
            decimal amount;
            if (!string.IsNullOrEmpty(paymentAmountParameter.Formula))
                // NCalc gives an int for whole-number formulas and a double otherwise.
                amount = Convert.ToDecimal(new Expression(UtilityConverterHelper.Substitute(paymentAmountParameter.Formula, utility.Parameters)).Evaluate(), CultureInfo.InvariantCulture);
            else
                Decimal.TryParse(paymentAmountParameter.Value, NumberStyles.Number, ConverterHelper.Culture, out amount);
            return amount;
        }

        public static void SetAmountFromFormula(Utility utility)
        {
            UtilityParameter paymentAmountParameter = UtilityConverterHelper.GetPaymentAmountParameter(utility);
            if (paymentAmountParameter == null)
                return;
            // The culture here is the same one CalculateFormula parses with, so the stored text
            // reads back to the same two-decimal amount.
            paymentAmountParameter.Value = UtilityConverterHelper.CalculateFormula(utility, paymentAmountParameter).ToString("N2", ConverterHelper.Culture);
        }
    }
}
