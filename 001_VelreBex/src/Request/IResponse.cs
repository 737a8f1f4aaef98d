/*
 * Every response exposes a settable StoredTimestamp date-time value.
 */
using System;

namespace VelreBex.Request
{

    public interface IResponse
    {
        #region  API

        DateTime StoredTimestamp { get; set; }

        #endregion

    }
}
