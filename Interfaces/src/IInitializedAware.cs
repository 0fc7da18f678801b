/*
 * Lifecycle contract for components that are initialized and uninitialized in an order set by
 * InitPriority, with IsInitialized reporting the current state. ILoader is a separate, single-call
 * contract for loading.
 */
using Garvifen.Common.BusinessObjects.Enums;

namespace Interfaces
{
    public interface IInitializable
    {
        /// <summary>
        /// Get a priority to perform the Initialize/Uninitialize method.
        /// </summary>
        InitializePriority InitPriority { get; }

        /// <summary>
        /// Initialize the component.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Uninitialize the component.
        /// </summary>
        void Uninitialize();

        /// <summary>
        /// Get if the component is initialized.
        /// </summary>
        bool IsInitialized { get; }
    }

    public interface ILoader
    {
        void Load();
    }
}
