using System;

namespace HybridStore.TSM
{
    /// <summary>
    /// Takes a connection from the pool and hands it back on Dispose (a dirty one is dropped there).
    /// </summary>
    public class TsmPooledConnection : IDisposable
    {
        private readonly TsmConnectionPool pool;

        public TsmPooledConnection(TsmConnectionPool pool)
        {
            this.pool = pool;
            Connection = pool.GetConnection();
        }

        public TsmConnection Connection { get; private set; }

        public void Dispose()
        {
            pool.ReturnConnection(Connection);
            Connection = null;
        }
    }
}
