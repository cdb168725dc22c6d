/*
 * Stores the signed-in user's profile and that user's downloaded-file records in a local SQLite
 * database under the app data directory, using Dapper over short-lived connections. The
 * constructor builds the connection string and creates both tables if they are missing, so later
 * calls can assume the schema exists. User info rows are upserted by id and read back as the first
 * row found. Saving a profile that carries a mobile number also puts that number in the small data
 * storage, and download records are then saved and listed under the number read back from there.
 * Every public method catches exceptions, logs them and returns a fallback value instead of
 * throwing.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LantaVia.Factory;
using LantaVia.Storage.OnlyDbModels;
using LantaVia.Storage.OnlyDbModels.SqLiteModels;
using static System.Console;

namespace LantaVia.Storage.Db
{
    public class SqLiteAccessLayer : IDataAccessLayer
    {
        /// <summary>
        /// Holds the phone number that scopes download records to a user.
        /// </summary>
        private readonly ISmallDataStorage _storage;
        private readonly SqLiteToModelsMapper _mapper;
        /// <summary>
        /// Pooling=true lets Microsoft.Data.Sqlite reuse the underlying file handle across the many
        /// connections this class opens and disposes, one per call.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// The log category is DatabaseFactory, so these warnings appear under that factory's name
        /// rather than this class's.
        /// </summary>
        private ILogger<DatabaseFactory> logger;
        public SqLiteAccessLayer(ISmallDataStorage storage, SqLiteToModelsMapper mapper,
               ILogger<DatabaseFactory> logger, string userCredentials = "", string ck = "")
        {
            _storage = storage;
            _mapper = mapper;
            this.logger = logger;
            string databasePath = Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix.db");
            _connectionString = $"Data Source={databasePath};Pooling=true;";
            // Columns such as username_type are read into properties such as UsernameType.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
            // Runs synchronously inside the constructor so the tables exist before any async
            // method runs. Failures are only logged, so construction still succeeds on a bad
            // database, and later queries fail and return their fallbacks instead.
            InitializeDatabase();
        }

        /// <summary>
        /// Returns a new, unopened connection on each call. Callers open it and dispose it with
        /// using, so no connection state is shared between methods.
        /// </summary>
        private IDbConnection CreateConnection()
            => new SqliteConnection(_connectionString);
        private void InitializeDatabase()
        {
            try
            {
                using (IDbConnection connection = CreateConnection())
                {
                    connection.Open();
                    // BOOLEAN columns get numeric affinity in SQLite and hold 0 or 1, which Dapper
                    // reads into the nullable bool properties of UserInfoTable.
                    string createUserInfoTableQuery = @"
                        CREATE TABLE IF NOT EXISTS UserInfoTable (
                            id TEXT PRIMARY KEY,
                            sid INTEGER,
                            username TEXT,
                            username_type TEXT,
                            name TEXT,
                            email TEXT,
                            mobile TEXT,
                            language TEXT,
                            is_email_verified BOOLEAN,
                            is_mobile_verified BOOLEAN,
                            has_subscribed_for_updates BOOLEAN,
                            is_mobile_otp_sent BOOLEAN,
                            is_manually_blocked BOOLEAN,
                            skip_email_verification BOOLEAN,
                            skip_mobile_verification BOOLEAN,
                            latest_daf_required BOOLEAN,
                            admission_daf_required BOOLEAN,
                            ck TEXT
                        );";
                  
                    // fileId alone is the primary key, so a file can be recorded under only one
                    // user at a time, even though lookups filter on both columns.
                    string createDownloadedFiles = @"
                        CREATE TABLE IF NOT EXISTS DownloadedFileTable (
                            fileId TEXT PRIMARY KEY,
                            userId TEXT NOT NULL
                        );";
                    // IF NOT EXISTS makes both statements no-ops on later launches. Existing
                    // tables are never altered, so a column added here does not reach databases
                    // that were already created.
                    connection.Execute(createUserInfoTableQuery);
                    connection.Execute(createDownloadedFiles);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "issue while creating db");
            }
        }

        public async Task<LantaVia.ApiService.NetworkModels.UserInfo?> GetUserInfoAsync()
        {
            try
            {
                using (IDbConnection connection = CreateConnection())
                {
                    connection.Open();
                    // LIMIT 1 with no ORDER BY takes whichever row SQLite returns first. When the
                    // table is empty, usrinfo is null and is passed to the mapper as null.
                    var usrinfo = await connection.QueryFirstOrDefaultAsync<UserInfoTable>("SELECT * FROM UserInfoTable LIMIT 1");
                    return _mapper.getUserInfoFromTable(usrinfo);
                }
            }
            catch (Exception ex)
            {
                WriteLine($"Error in GetUserInfoAsync: {ex.Message}");
                logger.LogWarning(ex, "issue while getting user db");
                return null;
            }
        }

        public async Task<bool> DeleteUserInfoAsync()
        {
            try
            {
                using (IDbConnection connection = CreateConnection())
                {
                    connection.Open();
                    // Returns false both when the table was already empty and when the delete
                    // threw, so callers cannot tell those cases apart.
                    int rowsAffected = await connection.ExecuteAsync("DELETE FROM UserInfoTable");
                    return rowsAffected > 0;
                }
            }
            catch (Exception ex)
            {
                WriteLine($"Error in DeleteUserInfoAsync: {ex.Message}");
                logger.LogWarning(ex, "issue while deleting user db");
                return false;
            }
        }

        public async Task<bool> SavePersonalInfoAsync(LantaVia.ApiService.NetworkModels.UserInfo userInfo)
        {
            try
            {
                using (IDbConnection connection = CreateConnection())
                {
                    // The mobile number is stored before the database write, so it stays in
                    // storage even if the REPLACE below fails. It becomes the user id later used
                    // for download records.
                    if(userInfo.personal_info != null && userInfo.personal_info.mobile != null)
                    {
                        _storage.storePhoneNumber(userInfo.personal_info.mobile);
                    }
                    connection.Open();
                    // REPLACE deletes any row with the same id and inserts the new one, so saving
                    // twice with one id leaves one row. The @ parameters bind to properties of the
                    // UserInfoTable object that the mapper builds.
                    int rowsAffected = await connection.ExecuteAsync(@"REPLACE INTO UserInfoTable (id,sid,username, username_type, name, email, mobile, language, is_email_verified, is_mobile_verified, has_subscribed_for_updates, is_mobile_otp_sent, is_manually_blocked, skip_email_verification, skip_mobile_verification, latest_daf_required, admission_daf_required, ck) VALUES (@Id,@sid ,@Username, @UsernameType, @Name, @Email, @Mobile, @Language, @IsEmailVerified, @IsMobileVerified, @HasSubscribedForUpdates, @IsMobileOtpSent, @IsManuallyBlocked, @SkipEmailVerification, @SkipMobileVerification, @LatestDafRequired, @AdmissionDafRequired, @Ck)", 
                    _mapper.getUserInfoTableFromInfo(userInfo));
                    // A REPLACE that overwrote a row still reports at least one affected row, so
                    // true means the row was written, whether it was new or updated.
                    return rowsAffected > 0;
                }
            }
            catch (Exception ex)
            {
                WriteLine($"Error in SavePersonalInfoAsync: {ex.Message}");
                logger.LogWarning(ex, "issue while info user db");
                return false;
            }
        }

        public async Task<bool> SaveDownloadedFileInfoAsync(DownloadedFileModel downloadedFile)
        {
            try
            {
                // Download records are keyed by the phone number saved through
                // SavePersonalInfoAsync. It is read before the connection is opened.
                string userId = await _storage.getPhoneNumber();
                using (IDbConnection connection = CreateConnection())
                {
                    connection.Open();
                    // Check if the record already exists
                    var existingRecord = await connection.QueryAsync<DownloadedFileTable>(
                        "SELECT * FROM DownloadedFileTable WHERE fileId = @FileId AND userId = @UserId", new { FileId = downloadedFile.Id, UserId = userId });

                    // A row is inserted only when none matches both file and user. If the fileId
                    // already exists under another user, REPLACE moves it to this user, because
                    // fileId is the primary key.
                    if (!existingRecord.Any())
                    {
                        // Save new record
                        await connection.ExecuteAsync(@"REPLACE INTO DownloadedFileTable (fileId, userId) VALUES (@FileId, @UserId)",
                            new { FileId = downloadedFile.Id, UserId = userId });
                    }
                    // Reports true whether a row was added or was already present.
                    return true;
                }
            }
            catch (Exception ex)
            {
                WriteLine($"Error in SaveDownloadedFileInfoAsync: {ex.Message}");
                logger.LogWarning(ex, "issue while download info user db");
                return false;
            }
        }

        /// <summary>
        /// Unlike the other download methods, this one takes the user id from the caller instead of
        /// reading it from storage. When no row matches, it returns false.
        /// </summary>
        public async Task<bool> DeleteDownloadedFileInfoAsync(string fileId, string userId)
        {
            try
            {
                using (IDbConnection connection = CreateConnection())
                {
                    connection.Open();
                    int rowsAffected = await connection.ExecuteAsync("DELETE FROM DownloadedFileTable WHERE fileId = @FileId AND userId = @UserId",
                        new { FileId = fileId, UserId = userId });
                    return rowsAffected > 0;
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "issue while deleting download info file db");
                WriteLine($"Error in DeleteDownloadedFileInfoAsync: {ex.Message}");
                return false;
            }
        }

        public async Task<List<DownloadedFileModel>> DownloadedFilesListAsync()
        {
            try
            {
                if (_storage == null)
                {
                    throw new Exception("storage can't be null");
                }
                string userId = await _storage.getPhoneNumber();
                using (IDbConnection connection = CreateConnection())
                {
                    connection.Open();
                    IEnumerable<DownloadedFileTable> downloadedFiles = await connection.QueryAsync<DownloadedFileTable>(
                        "SELECT * FROM DownloadedFileTable WHERE userId = @UserId", new { UserId = userId });
                    // Each row is converted by the mapper. A user id with no rows yields an empty
                    // list, the same result the catch block returns on error.
                    return downloadedFiles.ToList().Select(item => 
                    {
                        return _mapper.getDownloadInfoFromTable(item);
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                WriteLine($"Error in DownloadedFilesListAsync: {ex.Message}");
                logger.LogWarning(ex, "issue while getting download info file db");
                // Return an empty list in case of an error
                return new List<DownloadedFileModel>();
            }
        }

    }
}
