// Stand-in for the SQLite.Net library (see SQLite.Net.csproj): the low-level API that src/ uses for backups.
namespace SQLite.Net.Interop
{
    using System;

    /// <summary>
    /// Result codes of SQLite; the values are SQLite's own.
    /// </summary>
    public enum Result
    {
        OK = 0,
        Busy = 5,
        Locked = 6
    }

    /// <summary>
    /// Flags for opening a database; the values are SQLite's own.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadWrite = 2,
        Create = 4
    }

    /// <summary>
    /// An open database.
    /// </summary>
    public interface IDbHandle
    {
    }

    /// <summary>
    /// A running backup from one database to another.
    /// </summary>
    public interface IDbBackupHandle
    {
    }

    /// <summary>
    /// The SQLite engine of a platform.
    /// </summary>
    public interface ISQLitePlatform
    {
        ISQLiteApi SQLiteApi { get; }
    }

    /// <summary>
    /// Opens and closes databases.
    /// </summary>
    public interface ISQLiteApi
    {
        /// <param name="filename">The path as UTF-8 ending in a zero byte.</param>
        Result Open(byte[] filename, out IDbHandle db, int flags, IntPtr zvfs);

        Result Close(IDbHandle db);

        void Sleep(int millis);
    }

    /// <summary>
    /// Adds SQLite's online backup API.
    /// </summary>
    public interface ISQLiteApiExt : ISQLiteApi
    {
        /// <returns>The backup, or <c>null</c> if it could not be started.</returns>
        IDbBackupHandle BackupInit(IDbHandle destHandle, string destName, IDbHandle srcHandle, string srcName);

        Result BackupStep(IDbBackupHandle handle, int pageCount);

        Result BackupFinish(IDbBackupHandle handle);
    }
}
