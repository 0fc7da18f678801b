namespace Repositories
{
    using System.Windows;
    using log4net;

    /// <summary>
    /// Repository abstraction that inherits from bindable object.
    /// </summary>
    public abstract class Repository : DependencyObject
    {
        #region Static

        /// <summary>
        /// Logger.
        /// </summary>
        protected static ILog Logger = LogManager.GetLogger("RepositoryLogger");

        #endregion//Static
    }
}
