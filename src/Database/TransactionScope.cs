/*
 * Contract that executes either an action or a value-returning function, on the implementer's
 * terms.
 */
using System;

namespace Infrastructure.Core.Database
{
    public interface TransactionScope
    {
        void Execute(Action action);
        T Execute<T>(Func<T> action);
    }
}
