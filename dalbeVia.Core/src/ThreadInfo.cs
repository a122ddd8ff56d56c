/*
 * Start data for a thread: captured sync context, entry delegate, name.
 */
using System;
using System.Threading;

namespace dalbeVia.Core
{
    public class ThreadInfo
    {
        public SynchronizationContext Sync;
        public Action Entry;
        public string Name;
    }
}
