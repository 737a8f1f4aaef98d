/*
 * Response with no payload that only records its UTC creation time.
 */
using System;
using VelreBex.Request;

namespace VelreBex.Model
{
    public class EmptyResponse : IResponse
    {
        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }
}
