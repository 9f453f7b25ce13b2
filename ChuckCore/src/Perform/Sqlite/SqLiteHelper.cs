using System;
using System.Data.SQLite;
using System.Threading;

namespace ChuckCore.Perform.Sqlite
{
    public class SqLiteHelper : IDisposable
    {
        /// <summary>
        /// Milliseconds; also set on the connection passed to Open.
        /// </summary>
        public const int CONNECTION_DEFAULT_TIMEOUT = 2000;
        private readonly object _synclock = new object();

        public SQLiteConnection Open(SQLiteConnection con)
        {
            lock (_synclock)
            {
                try
                {
                    _connection = con;
                    con.DefaultTimeout = CONNECTION_DEFAULT_TIMEOUT;
                    _connectionOpened = false;
                    _openException = null;
                    // Opens on a separate thread so a hung Open cannot block the caller past the
                    // poll below.
                    new Thread(OpenConnectionThread).Start();

                    // Polls 50 times every 100 ms, giving up after about 5 seconds; the open
                    // thread keeps running after the timeout.
                    for (int i = 0; i < 50; i++)
                    {
                        Thread.Sleep(100);
                        if (_connectionOpened || _openException != null)
                            break;
                    }

                    // The open thread's own error reaches the caller instead of a timeout.
                    if (_openException != null)
                        throw _openException;

                    if (!_connectionOpened)
                    {
                        var msg = "SQLite timeout error: Opening Connection.\r\n" +
                                  "connection: " + _connection + "\r\n";

                        if (_connection != null)
                            msg += "data source: " + _connection.DataSource + "\r\n";

                        throw new TimeoutException(msg);
                    }
                }
                catch
                {
                    throw;
                }
            }

            return con;
        }

        private bool _connectionOpened;
        private Exception _openException;
        private SQLiteConnection _connection;


        public void ExecuteNonQuery(SQLiteCommand command)
        {
            for (var i = 0; i < 5; i++)
            {
                try
                {
                    command.ExecuteNonQuery();
                    break;
                }
                catch (SQLiteException e)
                {
                    // Busy is retried with 300 ms pauses, up to 5 tries; other errors, and busy on
                    // the last try, are logged and thrown, so the caller sees the change failed.
                    if (i > 3 || e.ResultCode != SQLiteErrorCode.Busy)
                    {
                        ActionPerformer.Log.LogException("Error executing sqlite command", e);
                        throw;
                    }
                    Thread.Sleep(300);
                }

            }
        }

        /// <summary>
        /// Returns null when all 5 tries fail, so callers must check.
        /// </summary>
        public SQLiteDataReader ExecuteReader(SQLiteCommand command)
        {
            SQLiteDataReader reader = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    reader = command.ExecuteReader();
                    break;
                }
                catch (SQLiteException e)
                {
                    // Sleeps even after the last failure, before logging.
                    Thread.Sleep(300);

                    if (i > 3)
                    {
                        ActionPerformer.Log.LogException("Error executing sqlite command", e);
                        break;
                    }
                }
            }

            return reader;
        }

        private void OpenConnectionThread()
        {
            try
            {
                if (_connection == null)
                {
                    ActionPerformer.Log.LogException(new Exception("OpenConnectionThread() : staticConnection == null"));
                    return;
                }
                _connection.Open();
                // Stays false if Open throws; the error is then kept for Open to throw.
                _connectionOpened = true;
            }
            catch (Exception ex)
            {
                ActionPerformer.Log.LogException( ex);
                _openException = ex;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Closes only the last connection passed to Open; close errors are ignored.
        /// </summary>
        public void Dispose()
        {
            if (_connection == null)
                return;

            try
            {
                _connection.Close();
            }
            catch
            {
                // ignore
            }
        }

        #endregion

        /// <summary>
        /// Opens the connection to any sqlite file.
        /// </summary>
        public SQLiteConnection OpenConnectionToFile(System.IO.FileInfo sqliteFile)
        {
            string conStr = @"Data Source=" + sqliteFile.FullName;
            var con = new SQLiteConnection(conStr) {DefaultTimeout = CONNECTION_DEFAULT_TIMEOUT};
            return Open(con);
        }

    }
}
