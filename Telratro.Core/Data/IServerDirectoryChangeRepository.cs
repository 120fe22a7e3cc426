/*
 * Declares storage for server directory changes addressed by Int64 id, each with an action count
 * that can be raised or lowered, plus full or completed-only clearing.
 */
using System;
using System.Collections.Generic;

using Telratro.Core.Business;

namespace Telratro.Core.Data
{
    public interface IServerDirectoryChangeRepository : IEnumerable<ServerDirectoryChange>
    {
        void Add(ServerDirectoryChange change);
        void Delete(Int64 id);

        void IncrementActionCount(Int64 id);
        void DecrementActionCount(Int64 id);

        void Clear();
        void ClearComplete();
        void TryAddAll( IEnumerable<ServerDirectoryChange> changes, bool clear );
    }
}
