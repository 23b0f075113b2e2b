/*
 * Pools TsmConnection objects for reuse in a FIFO queue. GetConnection hands out the oldest idle
 * connection or creates and opens a new one. ReturnConnection queues it again with a timestamp,
 * unless it is dirty (disposed) or the pool has been disposed (closed). A low-priority background
 * thread wakes every 30 seconds and closes connections that have been idle for more than a minute.
 * A null connections field marks the pool as disposed, and every lock is taken on the queue object
 * itself.
 */
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace HybridStore.TSM
{
    public class TsmConnectionPool : IDisposable
    {
        private Thread worker;
        private ManualResetEvent workerWait;
        private object connectionsLock = new object();
        private Queue<PoolItem> connections;
        private Func<TsmConnection> createConnection;

        public TsmConnectionPool(Func<TsmConnection> createConnectionFunc)
        {
            if (createConnectionFunc == null)
            {
                throw new ArgumentNullException(nameof(createConnectionFunc));
            }

            connections = new Queue<PoolItem>();
            createConnection = createConnectionFunc;
            workerWait = new ManualResetEvent(false);

            worker = new Thread(WorkerThreadFunction);
            worker.IsBackground = true;
            worker.Priority = ThreadPriority.Lowest;

            worker.Start();
        }

        /// <summary>
        /// WaitOne returns true only when Dispose sets the event, which ends the loop; a 30-second
        /// timeout leads to a sweep instead. Items are enqueued only on return, stamped with
        /// UtcNow, so the oldest sit at the front and the sweep stops at the first recent one. For
        /// example, an item returned 90 s ago is removed, while one returned 20 s ago stops the
        /// scan. Connections are closed outside the lock, and exceptions are logged without ending
        /// the loop.
        /// </summary>
        private void WorkerThreadFunction()
        {
            while (connections != null)
            {
                if (workerWait.WaitOne(30000))
                {
                    break;
                }

                try
                {
                    DateTime minLastUsed = DateTime.UtcNow.AddMinutes(-1);
                    List<PoolItem> removeList = null;

                    lock (connections)
                    {
                        while (connections.Count > 0)
                        {
                            if (connections.Peek().lastUsed >= minLastUsed)
                            {
                                break;
                            }

                            if (removeList == null)
                            {
                                removeList = new List<PoolItem>(connections.Count);
                            }

                            removeList.Add(connections.Dequeue());
                        }
                    }

                    if (removeList != null)
                    {
                        foreach (PoolItem i in removeList)
                        {
                            i.tsmConn?.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.ForContext(Constants.SourceContextPropertyName, "HybridStore.Server.HsLocation.TsmLocation")
                        .Warning(ex, $"Exception in {nameof(TsmConnectionPool)}");
                }
            }

            // Disposed here, once the thread no longer waits on it; Dispose has set it by now.
            workerWait.Dispose();
        }

        public TsmPooledConnection GetAutoConnection()
        {
            return new TsmPooledConnection(this);
        }

        /// <summary>
        /// Copies the field locally because Dispose may set it to null at any moment, then checks
        /// it again inside the lock. A pooled connection is returned as it is, while a new one is
        /// created outside the lock and opened only if it is not open yet.
        /// </summary>
        public TsmConnection GetConnection()
        {
            Queue<PoolItem> internalConnections = connections;

            if (internalConnections != null)
            {
                lock (internalConnections)
                {
                    if (connections != null && internalConnections.Count > 0)
                    {
                        return internalConnections.Dequeue().tsmConn;
                    }
                }
            }

            TsmConnection conn = createConnection();

            if (!conn.IsOpen)
            {
                conn.Open();
            }

            return conn;
        }

        /// <summary>
        /// Null is ignored. A dirty connection is disposed rather than pooled. The timestamp set
        /// here is what the sweeper later measures idle time from.
        /// </summary>
        public void ReturnConnection(TsmConnection tsmConn)
        {
            if (tsmConn == null)
            {
                return;
            }

            if (tsmConn.IsDirty)
            {
                tsmConn.Dispose();
                return;
            }

            PoolItem item = new PoolItem(tsmConn);
            Queue<PoolItem> internalConnections = connections;

            if (internalConnections != null)
            {
                lock (internalConnections)
                {
                    // Dispose sets the field to null under this lock and then drains the queue, so
                    // a connection returned after that is closed here instead.
                    if (connections != null)
                    {
                        internalConnections.Enqueue(item);
                        return;
                    }
                }
            }

            tsmConn.Close();
        }

        ~TsmConnectionPool()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Also runs from the finalizer, with the same effect, since disposing is not used. Only
        /// the first call acts, because it sets connections to null. The event is set first so the
        /// worker can exit, and the detached queue is drained outside the lock.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (connections != null)
            {
                // stop worker thread
                workerWait.Set();

                Queue<PoolItem> localConnections = null;

                lock (connections)
                {
                    localConnections = connections;
                    connections = null;
                }

                // close all pooled connection
                while (localConnections.Count > 0)
                {
                    PoolItem poolItem = localConnections.Dequeue();
                    if (poolItem.tsmConn != null)
                    {
                        poolItem.tsmConn.Close();
                    }
                }
            }
        }

        private class PoolItem
        {
            /// <summary>
            /// UTC time at which the connection was returned; the sweeper compares it with now
            /// minus one minute.
            /// </summary>
            public DateTime lastUsed;
            public TsmConnection tsmConn;

            public PoolItem(TsmConnection conn)
            {
                this.lastUsed = DateTime.UtcNow;
                this.tsmConn = conn;
            }
        }
    }
}
