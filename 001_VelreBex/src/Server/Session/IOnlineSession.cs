/*
 * An online session adds an instance token, a token, report groups, a root id and a Version.
 */
using VelreBex.Model;
using System.Collections.Generic;

namespace VelreBex.Server.Session
{
    public interface IOnlineSession : ISession
    {
        #region API

        string InstanceToken { get; }

        string Token { get; }

        IList<ReportGroup> ReportGroups { get; }

        string RootId { get; }

        Version Version { get; }

        #endregion
    }
}
