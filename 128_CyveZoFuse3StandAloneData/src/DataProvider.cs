/*
 * Decides whether the standalone patient data needs migrating, and can run an external tool that
 * moves the SQL CE file into an encrypted SQLite file. DataProvider reads key material, cipher
 * settings and license values from the steganography service. It decrypts what the tool needs into
 * an options object and turns those options into command-line arguments. The tool's stdout and
 * stderr are then streamed into the logger line by line. Pooled SQLite connections are released
 * before the tool starts. The Extensions class holds small helpers for moving values between .NET
 * objects and database fields.
 */
#region NS_FUSE3

namespace CyveZo.Fuse3.StandAloneData
{
	#region USINGS

	//System
	using System.Data;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using System.Threading.Tasks;
	using System;

	//CyveZo
	using Configuration.Interfaces;
	using Fuse2.IStandAloneDataProvider;
	using Logging.Interfaces;
	using XPlatform.CommandLineParser;
	using XPlatform.Encryption.Extensions;
	using XPlatform.SQLite.Encryption.OpenSQLCipher.Common;

	using global::DRANOZA.Patients.StandAlone.SQL;
	using global::DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;
	using global::DRANOZA.SqlCeToSQLiteMigration.Core.Common;
	using global::DRANOZA.Steganography.Common;
	using global::DRANOZA.Steganography.Extensions;
	using global::DRANOZA.Steganography.Interfaces;
	using XPlatform.Logging.Interfaces;
	using Microsoft.Data.Sqlite;
	using SQLitePCL;

	#endregion USINGS

    public class DataProvider : ISADataProvider
	{
		#region DECLARATIONS

		/// <summary>
		/// Source tag passed with every message this class writes to the logger.
		/// </summary>
		private const string TAG = "StandAloneMigration";
		/// <summary>
		/// Both file names are joined to the StandaloneDatabasePath preference; the SQLite file is
		/// the migration target and the SQL CE file is its source.
		/// </summary>
		private const string SQLITE_FILENAME = "SADataDB.db";
		private const string SQLCE_FILENAME = "SAData.sdf";

		private IConfigMan _ConfigMan;
		private ISteganographyService _SteganographyService;
		private ICyveZoLogger _Logger;

		#endregion DECLARATIONS

		#region PROPERTIES

        public IPatientRepository PatientRepository { get; }

        public ISessionRepository SessionRepository { get; }

        public IAudiogramRepository AudiogramRepository { get; }

        public IStandaloneSQLDataContext StandaloneSQLDataContext { get; }

		#endregion PROPERTIES

		#region CONSTRUCTORS

        public DataProvider(IPatientRepository patientRepository, ISessionRepository sessionRepository, IAudiogramRepository audiogramRepository, IStandaloneSQLDataContext standaloneSQLDataContext, IConfigMan configMan, ISteganographyService steganographyService, ICyveZoLogger logger)
		{
			// Sets up the SQLitePCL native provider in the constructor, so it is ready before any
			// SqliteConnection call, including the pool clearing done before migration.
			Batteries_V2.Init();

			this.PatientRepository = patientRepository;
			this.SessionRepository = sessionRepository;
			this.AudiogramRepository = audiogramRepository;
			this.StandaloneSQLDataContext = standaloneSQLDataContext;
			_ConfigMan = configMan;
			_SteganographyService = steganographyService;
			_Logger = logger;
		}

		// Constructs options for migration.
		private async Task<SqlCeToSQLiteMigrationOptions> ConstructOptions()
		{
			// The secret buffers are declared outside the try so the finally block can clear them
			// whether building the options succeeds or throws.
			SqlCeToSQLiteMigrationOptions result = null;
			byte[] saValue = null;
			byte[] saKey = null;
			byte[] saSalt = null;
			byte[] seeId = null;
			byte[] seeEntity = null;
			byte[] seeKey = null;
			byte[] seeSalt = null;
			try
			{
				var steganographyDatabaseService = _SteganographyService.SteganographyDatabaseService;
				// saKeySuffix builds names through the ToDatabaseKey extension, while saKey2
				// simply joins with an underscore, e.g. "KdfIterations" becomes
				// "StandaloneDatabase_KdfIterations".
				Func<DatabaseSuffix, string> saKeySuffix = (suffix) => suffix.ToDatabaseKey("StandaloneDatabase");
				Func<string, string> saKey2 = (name) => "StandaloneDatabase" + "_" + name;
				Func<DatabaseSuffix, string> seeKeySuffix = (suffix) => suffix.ToDatabaseKey("SQLiteSEE");
				// All eleven lookups are started before any await so they run concurrently; after
				// Task.WhenAll, reading Result on each task does not block.
				var saValueTask = steganographyDatabaseService.GetValueBase64Async(saKeySuffix.Invoke(DatabaseSuffix.Value));
				var saKeyTask = steganographyDatabaseService.GetValueAsync(saKeySuffix.Invoke(DatabaseSuffix.Password));
				var saSaltTask = steganographyDatabaseService.GetValueAsync(saKeySuffix.Invoke(DatabaseSuffix.Salt));

				// Cipher settings are looked up by plain name rather than by suffix, and their
				// Value is copied unchanged into the options below.
				var hmacTask = steganographyDatabaseService.GetEnumValueAsync<CipherHmacAlgorithm>(saKey2.Invoke("CipherHmacAlgorithm"));
				var kdfTask = steganographyDatabaseService.GetEnumValueAsync<CipherKdfAlgorithm>(saKey2.Invoke("CipherKdfAlgorithm"));
				var pageSizeTask = steganographyDatabaseService.GetEnumValueAsync<CipherPageSize>(saKey2.Invoke("CipherPageSize"));
				var kdfIterationsTask = steganographyDatabaseService.GetValueTypeAsync<uint>(saKey2.Invoke("KdfIterations"));

				// The SEE id and entity are decrypted below with the SEE password and salt, then
				// read as UTF-8 text to form the license values.
				var seeidTask = steganographyDatabaseService.GetValueBase64Async(DatabaseSuffix.Value.ToDatabaseKey("SQLiteSEEId"));
				var seeEntityTask = steganographyDatabaseService.GetValueBase64Async(DatabaseSuffix.Value.ToDatabaseKey("SQLiteSEEEntity"));
				var seeKeyTask = steganographyDatabaseService.GetValueAsync(seeKeySuffix.Invoke(DatabaseSuffix.Password));
				var seeSaltTask = steganographyDatabaseService.GetValueAsync(seeKeySuffix.Invoke(DatabaseSuffix.Salt));

				await Task.WhenAll(saValueTask, saKeyTask, saSaltTask, hmacTask,
					kdfTask, pageSizeTask, kdfIterationsTask, seeidTask, seeEntityTask, seeKeyTask, seeSaltTask);

				saValue = saValueTask.Result;
				saKey = saKeyTask.Result;
				saSalt = saSaltTask.Result;

				seeId = seeidTask.Result;
				seeEntity = seeEntityTask.Result;
				seeKey = seeKeyTask.Result;
				seeSalt = seeSaltTask.Result;

				var dbPath = Path.Combine(_ConfigMan.GetApplicationPreference("StandaloneDatabasePath"));

				// Tool paths are left null. The standalone value is decrypted with the standalone
				// key and salt and Base64-encoded as the SEE password, while the key and salt
				// themselves are Base64-encoded as password and salt.
				result = new SqlCeToSQLiteMigrationOptions
				{
					SQLCEToolsPath = null,
					OpenSQLCipherToolsPath = null,
					SEEToolsPath = null,
					SqlCeDatabasePath = Path.Combine(dbPath, SQLCE_FILENAME),
					SQLiteDatabasePath = Path.Combine(dbPath, SQLITE_FILENAME),
					LicenseId = Encoding.UTF8.GetString(await _SteganographyService.CyveZoAesEncryption.DecryptAsync(seeId, seeKey, seeSalt)),
					LicenseEntity = Encoding.UTF8.GetString(await _SteganographyService.CyveZoAesEncryption.DecryptAsync(seeEntity, seeKey, seeSalt)),
					NewSeePassword = Convert.ToBase64String(await _SteganographyService.CyveZoAesEncryption.DecryptAsync(saValue, saKey, saSalt)),
					NewPassword = Convert.ToBase64String(saKey),
					NewSalt = Convert.ToBase64String(saSalt),
					NewCipherHmacAlgorithm = hmacTask.Result.Value,
					NewCipherKdfAlgorithm = kdfTask.Result.Value,
					NewCipherPageSize = pageSizeTask.Result.Value,
					NewKdfIterations = kdfIterationsTask.Result.Value,
					OldSeePassword = Convert.ToBase64String(await _SteganographyService.CyveZoAesEncryption.DecryptAsync(saValue, saKey, saSalt)),
					OldPassword = Convert.ToBase64String(saKey),
					OldSalt = Convert.ToBase64String(saSalt),
					OldCipherHmacAlgorithm = hmacTask.Result.Value,
					OldCipherKdfAlgorithm = kdfTask.Result.Value,
					OldCipherPageSize = pageSizeTask.Result.Value,
					OldKdfIterations = kdfIterationsTask.Result.Value,
				};
				// The options hold new strings built from the buffers, so clearing the buffers in
				// finally does not alter what is returned.
				return result;
			}
			catch
			{
				throw;
			}
			finally
			{
				// The null-conditional calls skip buffers that were never assigned because a
				// lookup or the wait failed.
				saValue?.Clear();
				saKey?.Clear();
				saSalt?.Clear();
				seeId?.Clear();
				seeEntity?.Clear();
				seeKey?.Clear();
				seeSalt?.Clear();
			}
		}

		// Gets log category from line (Hardcoded in Migration tool)
		private Category GetCategory(string logLine, bool isError)
		{
			// The starting category depends on the stream: stderr gives Error, stdout gives Info.
			// A space-prefixed marker overrides it, tested in the order shown with the first match
			// winning. For example, a stdout line containing " warn: disk slow" becomes Warning.
			var logCategory = isError ? Category.Error : Category.Info;
			if (!string.IsNullOrWhiteSpace(logLine))
			{
				if (logLine.Contains(" trace:", StringComparison.OrdinalIgnoreCase)) logCategory = Category.Trace;
				else if (logLine.Contains(" debug:", StringComparison.OrdinalIgnoreCase)) logCategory = Category.Debug;
				else if (logLine.Contains(" info:", StringComparison.OrdinalIgnoreCase)) logCategory = Category.Info;
				else if (logLine.Contains(" warn:", StringComparison.OrdinalIgnoreCase) || logLine.Contains(" warning:", StringComparison.OrdinalIgnoreCase)) logCategory = Category.Warning;
				else if (logLine.Contains(" error:", StringComparison.OrdinalIgnoreCase) || logLine.Contains(" fail:", StringComparison.OrdinalIgnoreCase)) logCategory = Category.Warning;
			}
			return logCategory;
		}

		// Gets message from line (Hardcoded in Migration tool)
		private string GetMessage(string line)
		{
			// Markers are tried in list order, not by position in the line, and a line with no
			// marker is returned whole after trimming.
			var message = line?.Trim() ?? string.Empty;
			var markers = new[] { "trace:", "debug:", "info:", "warn:", "warning:", "error:", "fail:" };
			if (!string.IsNullOrWhiteSpace(message))
			{
				foreach (var marker in markers)
				{
					int idx = message.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
					if (idx >= 0)
					{
						// Keeps only the text after the marker. If a ']' follows with at least two
						// more characters, the bracket and the next character are dropped too. For
						// example, "info: [Migrator] Copying rows" gives "[Migrator] Copying rows"
						// and then "Copying rows".
						message = message[(idx + marker.Length)..].Trim();
						var closeBracket = message.IndexOf(']');
						// The length check stops the slice from running past the end when the
						// bracket is among the last characters.
						if (closeBracket >= 0 && closeBracket + 2 < message.Length)
							message = message[(closeBracket + 2)..].Trim();
						break;
					}
				}
			}
			return message;
		}

		// Receives log line and log as appropriate giving in tool category.
		private void ParseLogLine(string line, bool isError)
		{
			var logLine = line?.Trim() ?? string.Empty;
			Category logCategory = GetCategory(logLine, isError);
			var message = GetMessage(logLine);
			// Null data, which the process reports at the end of a stream, becomes an empty
			// message and is not logged.
			if (!string.IsNullOrEmpty(message)) _Logger.Log(TAG, message, logCategory);
		}

		private async Task<bool> ShouldMigrateCoreAsync()
		{
			//check if SQLite Database exists
			var shouldMigrate = false;
			// Migration is wanted when the SQLite file is missing, when reading it throws, or when
			// it holds no patients and the SQL CE file exists.
			var dbPath = _ConfigMan.GetApplicationPreference("StandaloneDatabasePath");
			var sqliteFile = Path.Combine(dbPath, SQLITE_FILENAME);
			if (File.Exists(sqliteFile))
			{
				//check if database is readable
				try
				{
					Query q = Query.GetPatientCount();
					int num = await this.StandaloneSQLDataContext.ExecuteSQLCommandAndReturnId(q.Text, q.Parameters, CommandType.Text);

					//check if patient data exists
					if (num <= 0)
					{
						//at this point, SQLite database is readable, but may still not have patient data
						//the same could be true of SQLCE database, which also already exists at this point
						//check if SQLCE database exist
						var sqlceFile = Path.Combine(dbPath, SQLCE_FILENAME);
						// An empty SQLite database with no SQL CE file leaves nothing to import,
						// so the result stays false.
						if (File.Exists(sqlceFile))
							shouldMigrate = true;
					}
				}
				catch
				{
					//database is not readable - this happens when db password does not match
					//the reason for this would be new database not already imported
					_Logger.Log(TAG, "Need to migrate to new database encryption", Category.Info);
					shouldMigrate = true;
				}
			}
			else
			{
				//SQLite SEE Database does not exist - proceed directly to import
				shouldMigrate = true;
			}

			return shouldMigrate;
		}

		private async Task<bool> MigrateDataCoreAsync()
		{
			var result = Result.UnknownError;
			// The tool is resolved relative to the application base directory.
			var exePath = Path.Combine(AppContext.BaseDirectory, "Tools", "GN.Tools.SqlCeToSQLiteMigration", "GN.Tools.SqlCeToSQLiteMigration.exe");
			// Options are built outside the try below, so a failure reading or decrypting secrets
			// propagates to the caller instead of returning false. The using disposes the options
			// when the method ends.
			using var options = await ConstructOptions();

			// Redirecting output requires UseShellExecute to be false; both streams are decoded as
			// UTF-8 to match the tool's log lines.
			var processInfo = new ProcessStartInfo
			{
				FileName = exePath,
				Arguments = string.Join(' ', CommandLineArgsBuilder.BuildArgs(options, true)),
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true,
				StandardOutputEncoding = Encoding.UTF8,
				StandardErrorEncoding = Encoding.UTF8
			};

			try
			{
				// Releases this process's pooled handles on the target file before the tool opens
				// it; passing false leaves any -wal and -shm files in place.
				CloseSqlitePools(options.SQLiteDatabasePath, false);
				using var process = Process.Start(processInfo);
				// When Process.Start returns null, result stays UnknownError and the method
				// returns false.
				if (process == null)
				{
					_Logger.Log(TAG, "Failed to start process.", Category.Error);
				}
				else
				{
					// Lambdas with unused parameter
					DataReceivedEventHandler outputHandler = (_, e) => ParseLogLine(e.Data, false);
					DataReceivedEventHandler errorHandler = (_, e) => ParseLogLine(e.Data, true);

					// Handlers are attached before the Begin...ReadLine calls, so no early lines
					// are missed.
					process.OutputDataReceived += outputHandler;
					process.ErrorDataReceived += errorHandler;

					try
					{
						process.BeginOutputReadLine();
						process.BeginErrorReadLine();

						await process.WaitForExitAsync();
						// The exit code is cast to Result, and only Result.Ok counts as success;
						// an unnamed code is still logged with its number.
						result = (Result)process.ExitCode;
					}
					finally
					{
						// Detaching in finally keeps the handlers from outliving this call even
						// when waiting throws.
						process.OutputDataReceived -= outputHandler;
						process.ErrorDataReceived -= errorHandler;
					}
				}
			}
			catch (Exception ex)
			{
				// Failures while starting or waiting are logged and turned into a false return
				// rather than rethrown.
				_Logger.LogException(ex);
				result = Result.UnknownError;
			}

			_Logger.Log(TAG, $"Result: {result} (Code: {(int)result})", result == Result.Ok ? Category.Info : Category.Error);
			return result == Result.Ok;
		}

		private void CloseSqlitePools(string filename, bool shouldClearWal = true)
		{
		    // Clearing pools closes idle pooled connections, and the forced collection with
		    // finalizers lets undisposed connections release their file handles too.
		    SqliteConnection.ClearAllPools();
			GC.Collect();
			GC.WaitForPendingFinalizers();

			if (shouldClearWal)
			{
				// The write-ahead log and shared-memory side files are deleted only when
				// shouldClearWal is true; the call in this class passes false.
				var walFilename = filename + "-wal";
				if (File.Exists(walFilename))
					File.Delete(walFilename);
				var shmFilename = filename + "-shm";
				if (File.Exists(shmFilename))
					File.Delete(shmFilename);
			}
		}
		#endregion CONSTRUCTORS

		#region PUBLIC METHODS

		public Task<bool> ShouldMigrateAsync()
		{
			return ShouldMigrateCoreAsync();
		}
		
		public Task<bool> MigrateDataAsync()
		{
			return MigrateDataCoreAsync();
		}

		#endregion PUBLIC METHODS
	} //class

	//Extension methods
	public static class Extensions
	{
		/// <summary>
		/// Maps null to DBNull.Value so the value can be used as a database parameter.
		/// </summary>
		public static object DBValue(this object value)
		{
			if (value == null)
			{
				return DBNull.Value;
			}
			return value;
		}

		/// <summary>
		/// Treats both null and DBNull.Value as a database null.
		/// </summary>
		public static bool IsDBNull(this object value)
		{
			if (value == null)
			{
				return true;
			}
			return value.Equals(DBNull.Value);
		}

		/// <summary>
		/// Works on a null receiver because extension methods are static calls; null gives false.
		/// </summary>
		public static bool IsNotDBNull(this object value)
		{
			return !value.IsDBNull();
		}

		public static object ValueOf(this IDataReader reader, string columnName)
		{
			// A database null comes back as null rather than DBNull.
			if (reader.IsDBNull(reader.GetOrdinal(columnName))) { return null; }
			var type = reader.GetFieldType(reader.GetOrdinal(columnName));
			// String and numeric columns go through text, with a Unicode minus replaced by a
			// hyphen, and are converted with invariant culture. For example, "−5" in an int column
			// returns -5. Other types are returned as read.
			if (type == typeof(string) || type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(float) || type == typeof(decimal) || type == typeof(short))
			{
				string value = reader[columnName]?.ToString()?.Replace("−", "-");
				return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
			}
			return reader[columnName];
		}

		public static DateTime ToUniversalDateTime(this object value)
		{
			// If parsing fails the result is default, which is DateTime.MinValue. Input without an
			// offset is taken as UTC, while input with an offset keeps its own clock time because
			// .DateTime drops the offset.
			DateTimeOffset.TryParse(value?.ToString() ?? DateTime.MinValue.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var dt);
			return dt.DateTime;
		}
	}
} //namespace
#endregion NS_FUSE3
