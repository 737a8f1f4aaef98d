/*
 * Response of a stored-view deletion, stamped with its UTC creation time.
 */
using System;

namespace VelreBex.Request
{
    public class DeleteStoredViewResponse : IResponse
    {
        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }
}
