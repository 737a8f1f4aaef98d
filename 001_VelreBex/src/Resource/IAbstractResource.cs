using VelreBex.Server;
using System.Threading.Tasks;

namespace VelreBex.Resource
{
    public interface IAbstractResource
    {
        #region Interface

        /// <summary>
        /// If this Resource should refresh when AutoReload (see AutoReload class) is called, eg. after an user login.
        /// </summary>
        bool AutoReloadEnabled { get; set; }

        /// <summary>
        /// Servers this resource loads from.
        /// </summary>
        IServer[] Servers { get; set; }

        /// <summary>
        /// Reload the Resource without forcing a load against the net
        /// </summary>
        Task Reload(bool force);
        /// <summary>
        /// Reloads from the given servers instead of the Servers property.
        /// </summary>
        Task Reload(bool force, params IServer[] servers);

        /// <summary>
        /// Reload started by a user action.
        /// </summary>
        Task UserReload();

        #endregion
    }
}
