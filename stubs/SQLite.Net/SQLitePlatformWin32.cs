// Stand-in for the SQLite.Net library (see SQLite.Net.csproj): the platform that src/ names, here
// SQLitePCLRaw's native SQLite on any operating system.
namespace SQLite.Net.Platform.Win32
{
    using System;
    using System.Text;
    using System.Threading;
    using SQLite.Net.Interop;
    using SQLitePCL;

    /// <summary>
    /// The SQLite engine bundled with SQLitePCLRaw.
    /// </summary>
    public class SQLitePlatformWin32 : ISQLitePlatform
    {
        static SQLitePlatformWin32()
        {
            Batteries_V2.Init();
        }

        public ISQLiteApi SQLiteApi { get; } = new NativeSQLiteApi();
    }

    internal sealed class DbHandle : IDbHandle
    {
        internal readonly sqlite3 Db;

        internal DbHandle(sqlite3 db)
        {
            Db = db;
        }
    }

    internal sealed class DbBackupHandle : IDbBackupHandle
    {
        internal readonly sqlite3_backup Backup;

        internal DbBackupHandle(sqlite3_backup backup)
        {
            Backup = backup;
        }
    }

    internal sealed class NativeSQLiteApi : ISQLiteApiExt
    {
        public Result Open(byte[] filename, out IDbHandle db, int flags, IntPtr zvfs)
        {
            string path = Encoding.UTF8.GetString(filename).TrimEnd('\0');
            sqlite3 handle;
            // The zvfs argument is ignored and null is passed, so SQLite's default VFS is always
            // used; the library hands zvfs on to sqlite3_open_v2.
            Result result = (Result)raw.sqlite3_open_v2(path, out handle, flags, null);
            db = new DbHandle(handle);
            return result;
        }

        public Result Close(IDbHandle db)
        {
            return (Result)raw.sqlite3_close_v2(((DbHandle)db).Db);
        }

        public void Sleep(int millis)
        {
            Thread.Sleep(millis);
        }

        public IDbBackupHandle BackupInit(IDbHandle destHandle, string destName, IDbHandle srcHandle, string srcName)
        {
            sqlite3_backup backup = raw.sqlite3_backup_init(((DbHandle)destHandle).Db, destName, ((DbHandle)srcHandle).Db, srcName);
            return backup == null || backup.IsInvalid ? null : new DbBackupHandle(backup);
        }

        public Result BackupStep(IDbBackupHandle handle, int pageCount)
        {
            return (Result)raw.sqlite3_backup_step(((DbBackupHandle)handle).Backup, pageCount);
        }

        public Result BackupFinish(IDbBackupHandle handle)
        {
            return (Result)raw.sqlite3_backup_finish(((DbBackupHandle)handle).Backup);
        }
    }
}
