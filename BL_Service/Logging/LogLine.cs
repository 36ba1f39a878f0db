/*
 * Defines an immutable log entry holding UTC time, level, category and message.
 */
using System;
using System.Collections.Concurrent;

namespace BL_Service.Logging
{
    /// <summary>
    /// Being a record, two entries with identical fields compare equal.
    /// </summary>
    public sealed record LogLine(DateTime TimestampUtc, string Level, string Category, string Message);
}
