// Stand-in for the engine's main-thread synchronisation context: work posted from any thread runs on the main thread once a frame, after the scripts' Update and coroutines.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        static readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) { queue.Enqueue((d, state)); }
        public override SynchronizationContext CreateCopy() { return this; }

        /// <summary>Installs the context on the thread that runs the frames.</summary>
        internal static void Install()
        {
            if (!(Current is UnitySynchronizationContext)) SetSynchronizationContext(new UnitySynchronizationContext());
        }

        /// <summary>Runs what was posted.</summary>
        internal static void Run()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--)
            {
                try { work.Item1(work.Item2); }
                catch (System.Exception ex) { Debug.LogException(ex); }
            }
        }
    }
}
