/*
 * Bit flags for command options; each value is a distinct power of two, so they combine with
 * bitwise OR.
 */
using System;

namespace Infrastructure.Core.Database
{
    [Flags]
    public enum CommandFlags
    {
        None = 0,
        Buffered = 1,
        Pipelined = 2,
        NoCache = 4,
    }
}
