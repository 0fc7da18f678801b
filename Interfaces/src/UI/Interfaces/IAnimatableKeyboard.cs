/*
 * Shows an on-screen keyboard attached to an input, with optional named parameters, and hides it.
 */
using System.Collections.Generic;

namespace Interfaces.UI.Interfaces
{
    public interface IAnimatableKeyboard
    {
        void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null);
        void HideControl();
    }
}
