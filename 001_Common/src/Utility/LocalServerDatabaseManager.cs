/*
 * Manages the local server's encrypted SQLite database and the license data that fills it. License
 * XML kept through SettingsDbManager is checked against an RSA signature and decrypted with a key
 * built from its admin id and this machine's hardware id. The result is XML with Admin, Therapists
 * and Subscription sections. CreateDatabase builds the schema in a temp file, imports the admin,
 * runs migrations, sets the password, copies the result to the configured path and then merges the
 * license data; UpdateDataFile merges again when new license data arrives. Backups zip a live copy
 * of the database with its Resources folder, and a restore unpacks such an archive over the
 * database folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.VR.Entities;

namespace Evvanor.Common.Utility
{
	/// <summary>
	/// Each instance owns its own SettingsDbManager, while the creation lock and the backup flag
	/// are static and shared by every instance in the process.
	/// </summary>
	public class LocalServerDatabaseManager
	{
		/// <summary>
		/// Chosen by callers of UpdateDataFile: Full merges admin, therapists and subscription,
		/// while Subscription merges only the subscription section.
		/// </summary>
		public enum UpdateMode
		{
			Full,
			Subscription
		}


		public SettingsDbManager SettingsDbManager { get { return _settingsDbManager; } }
		private SettingsDbManager _settingsDbManager;                
		/// <summary>
		/// File name used for the existence check in CreateDatabase and for the database file
		/// inside a backup's temp folder and archive.
		/// </summary>
		private string _databaseName = "VRDatabase.db";
		/// <summary>
		/// Static, so CreateDatabase calls from all instances are serialised; both overloads take
		/// it, and C# locks are reentrant, so the public overload can call the internal one while
		/// holding it.
		/// </summary>
		private static object locker = new object();

		/// <summary>
		/// Selects what MergeData writes: Full does both groups, OnlyCrucial only the subscription,
		/// OnlySecondary only admin and therapists.
		/// </summary>
		private enum MergeMode
		{
			Full,
			OnlyCrucial,
			OnlySecondary
		}

		public LocalServerDatabaseManager()
		{
			// Uses the server client type; every database path and license lookup below goes
			// through this instance.
			_settingsDbManager = new SettingsDbManager(SettingsDbManager.ClientTypes.Server);
		}

		/// <summary>
		/// Sets the text of the databaseFolder element in the settings XML; the database file
		/// itself is not moved. A missing element makes Element return null, and the resulting
		/// exception is reported and gives false.
		/// </summary>
		public bool SetNewDatabaseFolder(string newPath)
		{
			try
			{
				var settings = SettingsDbManager.Get(SettingsDbManager.HandyDataTypes.Settings);
				settings.Element("databaseFolder").SetValue(newPath);
				SettingsDbManager.Save(SettingsDbManager.HandyDataTypes.Settings, settings);
				return true;
			}
			catch(Exception ex)
			{
				ExceptionHandler.Handle(ex, "SNDbFld", newPath);
				return false;
			}
		}

		/// <summary>
		/// Stores the path in the folder attribute of the backups element; SetAttributeValue adds
		/// the attribute if absent, but a missing backups element throws and gives false.
		/// </summary>
		public bool SetNewBackupsFolder(string newPath)
		{
			try
			{
				var settings = SettingsDbManager.Get(SettingsDbManager.HandyDataTypes.Settings);
				settings.Element("backups").SetAttributeValue("folder", newPath);
				SettingsDbManager.Save(SettingsDbManager.HandyDataTypes.Settings, settings);
				return true;
			}
			catch(Exception ex)
			{
				ExceptionHandler.Handle(ex, "SNBupFld", newPath);
				return false;
			}
		}

		/// <summary>
		/// Same pattern as SetNewBackupsFolder, storing the flag in the automaticBackups attribute.
		/// </summary>
		public bool SetAutomaticBackupsStatus(bool newStatus)
		{
			try
			{
				var settings = SettingsDbManager.Get(SettingsDbManager.HandyDataTypes.Settings);
				settings.Element("backups").SetAttributeValue("automaticBackups", newStatus);
				SettingsDbManager.Save(SettingsDbManager.HandyDataTypes.Settings, settings);
				return true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.Handle(ex, "SAutoBkpSt", newStatus);
				return false;
			}
		}

		/// <summary>
		/// Decrypts the Sentinel data and gathers every Product under each PatientPanelInstance's
		/// AwaitingDeletedModules into one ModulesToReturn element; instances without that child
		/// are skipped. Any failure, including a null from decryption or a missing Subscription or
		/// PatientPanelInstances element, returns null instead of throwing.
		/// </summary>
		public static XElement GetModulesToReturnFromSentinelData(string sentinelData)
		{
			try
			{
				var sentinelXmlData = DecryptLocalServerData(XElement.Parse(sentinelData));

				var deletedModules = new List<XElement>();
				foreach (var patientApplication in sentinelXmlData.Element("Subscription").Element("PatientPanelInstances")
				                                                  .Elements("PatientPanelInstance"))
				{
					var xAwaitingDeletedModules = patientApplication.Element("AwaitingDeletedModules");
					if (xAwaitingDeletedModules != null)
						foreach (var product in xAwaitingDeletedModules.Elements("Product"))
							deletedModules.Add(product);
				}
				return new XElement("ModulesToReturn", deletedModules);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Only opens the database if the file exists; otherwise the caller's flag is the answer.
		/// Compatible means both the hardware id and the admin id stored in Admins match those from
		/// the Sentinel.
		/// </summary>
		public bool IsDatabaseCompatibleWithCurrentSentinel(bool lackOfDatabaseMeansCompatibility = false)
		{
			var pathToDatabase = SettingsDbManager.DatabasePath;
			if (!File.Exists(pathToDatabase))
				return lackOfDatabaseMeansCompatibility;
			using (var dbConnection = new SQLiteConnection(GetConnectionString(pathToDatabase)))
			{
				dbConnection.Open();
				return IsDatabaseCreatedUsingCurrentSentinel(dbConnection) &&
				       IsSentinelOwnerTheSameAsDatabaseOwner(dbConnection);
			}
		}

		/// <summary>
		/// Unlike GetModulesToReturnFromSentinelData, this lets parse errors propagate, and a null
		/// from decryption surfaces as a NullReferenceException.
		/// </summary>
		public static XElement GetSentinelSubscription(string sentinelData)
		{
			return DecryptLocalServerData(XElement.Parse(sentinelData)).Element("Subscription");
		}

		/// <summary>
		/// Clears every SQLite connection pool and forces finalisation so pooled handles on the
		/// database file are released before RestoreDatabase deletes it; it then polls every 100 ms
		/// and throws after five seconds.
		/// </summary>
		private async Task CloseDatabaseConnection()
		{
			var startedWaiting = DateTime.Now;
			var DbConnection = new SQLiteConnection(GetConnectionString());
			DbConnection.Close();
			SQLiteConnection.ClearAllPools();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			while (DbConnection.State != System.Data.ConnectionState.Closed)
			{
				await Task.Delay(100);
				if (DateTime.Now.Subtract(startedWaiting).TotalSeconds > 5)
				{
					throw new Exception("Could not close database connection");
				}
			}
		}

		/// <summary>
		/// Any failure reading either id, such as no Sentinel or no Admins row, counts as
		/// incompatible instead of throwing.
		/// </summary>
		private bool IsDatabaseCreatedUsingCurrentSentinel(SQLiteConnection dbConnection)
		{
			long hardwareId, databaseOwnerHardwareId;
			try
			{
				hardwareId = SentinelUtility.GetHardwareId();
				databaseOwnerHardwareId = GetDatabaseHardwareId(dbConnection);
			}
			catch
			{
				return false;
			}
			return hardwareId == databaseOwnerHardwareId;
		}

		/// <summary>
		/// ExecuteScalar returns the first row's column, so with several admin rows the smallest
		/// hardware id is compared; with no row the cast throws, which the caller catches.
		/// </summary>
		private long GetDatabaseHardwareId(SQLiteConnection dbConnection)
		{
			using (var selectCmd = new SQLiteCommand($@"SELECT OfflineServerHardwareId FROM Admins ORDER BY OfflineServerHardwareId", dbConnection))
			{
				return (long)selectCmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// As with the hardware check, any exception while reading either id means a mismatch.
		/// </summary>
		private bool IsSentinelOwnerTheSameAsDatabaseOwner(SQLiteConnection dbConnection)
		{
			string databaseOwnerId;
			string sentinelOwnerId;
			try
			{
				databaseOwnerId = GetDatabaseOwnerId(dbConnection);
				sentinelOwnerId = SentinelUtility.Read().AdminId;
			}
			catch (Exception)
			{
				return false;
			}
			return databaseOwnerId == sentinelOwnerId;
		}

		/// <summary>
		/// Takes whichever row the query yields first, with no ordering; an empty table gives null.
		/// </summary>
		private string GetDatabaseOwnerId(SQLiteConnection dbConnection)
		{
			using (var selectCmd = new SQLiteCommand($@"SELECT AdminStringID FROM Admins", dbConnection))
			{
				return (string)selectCmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// Returns false at once while isDoingBackup is set. The database is copied through
		/// SQLite's online backup into a uniquely named temp folder next to the destination, a
		/// sibling Resources folder is copied beside it, and the folder is zipped without
		/// compression into destinationFile. Errors are reported and give false; the flag is reset
		/// in both cases because the catch does not rethrow.
		/// </summary>
		public async Task<bool> BackupDatabase(string destinationFile, string sourceFile = null)
		{
			if (isDoingBackup)
				return false;
			bool backupSuccessfull = false;
			isDoingBackup = true;
			try
			{
				if (sourceFile == null)
				{
					// Combining the database path with the file name and taking the directory
					// gives back the database path itself, e.g. C:\Data\VRDatabase.db becomes
					// C:\Data\VRDatabase.db\VRDatabase.db and then C:\Data\VRDatabase.db again.
					sourceFile = Path.GetDirectoryName(Path.Combine(SettingsDbManager.DatabasePath, $@"{_databaseName}"));
				}
				var sourceFolder = Path.GetDirectoryName(sourceFile);
				var destinationFolder = Path.GetDirectoryName(destinationFile);
				// The N format gives 32 hex digits without dashes, so each backup gets its own
				// temp folder.
				var tempFolder = Path.Combine(destinationFolder, "Temp_" + Guid.NewGuid().ToString("N"));
				var targetFileName = destinationFile;

				await Task.Run(async () =>
				{
					await Task.Delay(1);
					// An existing archive is removed first because ZipFile.CreateFromDirectory
					// throws when the destination file exists.
					if (File.Exists(targetFileName))
					{
						File.Delete(targetFileName);
					}

					if (Directory.Exists(tempFolder))
					{
						Directory.Delete(tempFolder, true);
					}

					if (!Directory.Exists(destinationFolder))
					{
						Directory.CreateDirectory(destinationFolder);
					}
					Directory.CreateDirectory(tempFolder);

					using (var sourceConnection = new SQLiteConnection(GetConnectionString(sourceFile)))
					{
						using (var tempConnection = new SQLiteConnection(GetConnectionString(Path.Combine(tempFolder, _databaseName))))
						{
							sourceConnection.Open();
							tempConnection.Open();
							// Page count -1 copies all pages in one step, and 500 is the retry
							// interval in milliseconds if the source is busy, so the copy stays
							// consistent while the database is in use.
							sourceConnection
								.BackupDatabase(tempConnection, "main", "main", -1, null, 500);
						}
					}

					if (Directory.Exists(Path.Combine(sourceFolder, "Resources")))
					{
						StaticHelpers.CopyFolder(Path.Combine(sourceFolder, "Resources"), Path.Combine(tempFolder, "Resources"));
					}

					// With includeBaseDirectory false, the database file and Resources sit at the
					// archive root, which is the layout RestoreDatabase extracts straight into the
					// database folder.
					ZipFile.CreateFromDirectory(tempFolder, destinationFile, CompressionLevel.NoCompression, false);
					Directory.Delete(tempFolder, true);
					backupSuccessfull = true;
				});
			}
			catch (Exception ex)
			{
				ExceptionHandler.Handle(ex, "DbMH_BackupDatabase(s df)", destinationFile);
			}
			isDoingBackup = false;
			return backupSuccessfull;
		}

		/// <summary>
		/// Releases pooled connections, empties the database folder except settings.db, extracts
		/// the archive there and grants access to the restored database. Any failure is reported
		/// and gives false, which can happen after the folder was already cleared.
		/// </summary>
		public async Task<bool> RestoreDatabase(string backupFilePath)
		{
			string targetFolder;
			bool restoreSuccessfull = false;
			try
			{
				targetFolder = Path.GetDirectoryName(SettingsDbManager.DatabasePath);
				await Task.Run(async () =>
				{
					// Must run before the folder is cleared, or open handles could stop the files
					// from being deleted.
					await CloseDatabaseConnection();
					ClearDatabaseFolder(targetFolder);
					// ExtractToDirectory throws on any file that already exists, so the archive
					// must not contain settings.db, the one file ClearDatabaseFolder keeps.
					ZipFile.ExtractToDirectory(backupFilePath, targetFolder);
					StaticHelpers.GrantAccessToFile(SettingsDbManager.DatabasePath);
					restoreSuccessfull = true;
				});
			}
			catch (Exception ex)
			{
				ExceptionHandler.Handle(ex, "DbMH_RestoreDatabase(s bfp)", backupFilePath);
			}
			return restoreSuccessfull;
		}

		/// <summary>
		/// Saves new encrypted license XML and, if a database exists, merges its decrypted content
		/// in the chosen mode. The data is saved before it is decrypted, so it stays stored even
		/// when decryption then fails and this method throws. It also throws on empty input and on
		/// an unknown mode.
		/// </summary>
		public void UpdateDataFile(string encryptedData, UpdateMode mode)
		{
			if (string.IsNullOrEmpty(encryptedData))
				throw new Exception("Should never be null");

			var currentData = (string)SettingsDbManager.Get(SettingsDbManager.HandyDataTypes.License);
			if (currentData == encryptedData)
				return;

			SettingsDbManager.Save(SettingsDbManager.HandyDataTypes.License, XElement.Parse(encryptedData));
			if (HasDatabase)
			{
				var decryptedData = GetDecryptedLicenseData();
				if (decryptedData == null)
					throw new Exception("Should never be null");
				
				switch (mode)
				{
					case UpdateMode.Full:
						MergeData(decryptedData, MergeMode.Full);
						break;
					case UpdateMode.Subscription:
						MergeData(decryptedData, MergeMode.OnlyCrucial);
						break;
					default: throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Creates the database from the decrypted license data, unless it already exists.
		/// </summary>
		public void CreateDatabase()
		{
			lock (locker)
			{
				string currentPath = System.IO.Path.GetDirectoryName(SettingsDbManager.DatabasePath);
				if (File.Exists(Path.Combine(currentPath, _databaseName)))
				{
					return;
				}

				// Throws if the hardware id cannot be read; a null license result makes the
				// internal overload throw ArgumentNullException.
				var hardwareId = SentinelUtility.GetHardwareId();
				XElement decryptedData = GetDecryptedLicenseData();
				CreateDatabase(decryptedData, hardwareId);
			}
		}

		/// <summary>
		/// Creates the database from the decrypted license data of the Sentinel key with the given hardware id.
		/// </summary>
		internal void CreateDatabase(XElement decryptedData, long hardwareId)
		{
			lock (locker)
			{
				string xSubscription;
				XElement xAdmin;
				if (decryptedData == null)
					throw new ArgumentNullException();

				// A missing Subscription makes ToString throw and is reported as corruption; a
				// missing Admin only gives null here and fails later inside ImportAdmin.
				try
				{
					xSubscription = decryptedData.Element("Subscription").ToString();
					xAdmin = decryptedData.Element("Admin");
				}
				catch
				{
					throw new EvvanorException(EvvanorExceptionType.Corruption);
				}

				// The schema is built in a temp file so that nothing appears at the real path
				// until it is complete; CreateFile overwrites the empty file GetTempFileName has
				// already made.
				var tempFileName = System.IO.Path.GetTempFileName();

				SQLiteConnection.CreateFile(tempFileName);
				using (var tempConnection = new SQLiteConnection(GetConnectionString(tempFileName)))
				{
					using (var DBConnection = new SQLiteConnection(GetConnectionString()))
					{
						try
						{
							// One transaction creates every table; Admins.OfflineServerHardwareId
							// and AdminStringID are the values the compatibility checks read back,
							// and Workouts is keyed by its planned time.
							string sql = $@"BEGIN TRANSACTION;
								CREATE TABLE `DBValues`(
									`ID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
									`Value`	TEXT NOT NULL,
									`Key` 	TEXT,
									`Date`	DateTime
								);
                                CREATE TABLE `UserType` (
									`UserTypeID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
									`UserRole`	TEXT NOT NULL
								);
								CREATE TABLE `Errors`(
									`ErrorID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
									`DateTime`	TEXT NOT NULL,
									`ErrorMessage`	TEXT,
									`Method`	TEXT,
									`Param1`	TEXT,
									`Param2`	TEXT,
									`Param3`	TEXT,
									`Param4`	TEXT,
									`Param5`	TEXT,
									`Param6`	TEXT,
									`Param7`	TEXT,
									`Param8`	TEXT
								);
                                CREATE TABLE `Admins`(
									`AdminID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                                    `AdminStringID` TEXT NOT NULL UNIQUE,
									`PasswordHash`	TEXT NOT NULL,
									`PasswordSalt`	TEXT NOT NULL,
									`FirstName`	TEXT NOT NULL,
									`LastName`	TEXT NOT NULL,
									`InstitutionName`	TEXT NOT NULL,
									`Language`	TEXT NOT NULL,
									`Mobile`	TEXT,
									`Phone`	TEXT,
									`Email`	TEXT,
									`xSubscription`	TEXT,
                                    `OfflineServerHardwareId` INTEGER NOT NULL,
                                    `SessionToken`  TEXT,
                                    `Country`   TEXT,
                                    `SessionValidTo`    DateTime
								);
                                CREATE TABLE `Therapists` (
									`TherapistID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                                    `TherapistStringID` TEXT NOT NULL UNIQUE,
									`PasswordHash`	TEXT NOT NULL,
									`PasswordSalt`	TEXT NOT NULL,
									`FirstName`	TEXT NOT NULL,
									`LastName`	TEXT NOT NULL,
									`Language`	TEXT NOT NULL,
									`Mobile`	TEXT,
									`Phone`	TEXT,
									`Email`	TEXT,
                                    `SessionToken`  TEXT,
                                    `SessionValidTo`    DateTime
								);
								CREATE TABLE `Patients`(
									`PatientID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                                    `PatientStringID` TEXT NOT NULL UNIQUE,
                                    `CreationTime` DateTime NOT NULL,
									`LoginToken`	TEXT,
									`PasswordHash`	TEXT NOT NULL,
									`PasswordSalt`	TEXT NOT NULL,
									`FirstName`	TEXT NOT NULL,
									`LastName`	TEXT NOT NULL,
									`Language`	TEXT NOT NULL,
									`Sex`	TEXT NOT NULL,
									`BirthDate`	DateTime NOT NULL,
									`BodyHeight`	INTEGER NOT NULL,
									`Mobile`	TEXT,
									`Phone`	TEXT,
									`Email`	TEXT,
									`IsFlagged`	INTEGER,
									`IsSuspended`	INTEGER,
									`LastWorkoutTime`	DateTime,
									`FlagDismissedTime`	DateTime,
									`AssignedTherapistStringID`	TEXT,
									`LastMessageRecivedTime`	DateTime,
									`LastMessageRecivedTimeByPatient` DateTime,
									`LastTimeMessageReadByPatient` DateTime,
                                    `SessionToken`  TEXT,
                                    `SessionValidTo`    DateTime
								);
								CREATE TABLE `Workouts` (
									`TimePlanned`	INTEGER NOT NULL UNIQUE,
									`TherapistStringID`	TEXT NOT NULL,
									`PatientStringID`   TEXT NOT NULL,
									`TimeFinished`	INTEGER,
									`PatientPanelInstanceId`	TEXT NOT NULL,
									`xWorkoutTemplate`	TEXT NOT NULL,
									`xResultsSummary`	TEXT,
									`xResults`		TEXT,
                                    `xResultsPoints` TEXT,
									PRIMARY KEY(TimePlanned)
								);
								CREATE TABLE `TrainingPlans` (
									`TrainingPlanID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
									`TherapistStringID`	TEXT,
									`OwnerTypeID`	INTEGER NOT NULL,
									`xSummary`	TEXT NOT NULL,
									`xBody`	TEXT
								);
								CREATE TABLE `WorkoutTemplates` (
									`WorkoutTemplateID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
									`OwnerTypeID`	INTEGER NOT NULL,
									`TherapistStringID`	TEXT,
									`xBody`	TEXT NOT NULL
								);
								CREATE TABLE `Notes` (
									`NoteID`	INTEGER NOT NULL UNIQUE,
									`PatientStringID`	TEXT NOT NULL,
									`xNote`	TEXT NOT NULL,
									PRIMARY KEY(NoteID)
								);
								CREATE TABLE `Messages` (
									`MessageID`	INTEGER NOT NULL UNIQUE,
									`xMessage`	TEXT,
									`PatientStringID`	TEXT,
									PRIMARY KEY(MessageID)
								);
								COMMIT;";
							// Seeds the DBVer row with value 1 and the three user roles with fixed
							// ids 1 to 3.
							string sql2 = $@"
							INSERT INTO `DBValues` Values (1,'1', 'DBVer', '2016-02-23');
							INSERT INTO `UserType` VALUES(1, 'Therapist');
							INSERT INTO `UserType` VALUES(2, 'Admin');
							INSERT INTO `UserType` VALUES(3, 'Producer');";

							tempConnection.Open();

							//Prepare database
							using (SQLiteCommand createCmd = new SQLiteCommand(sql, tempConnection))
							{
								createCmd.ExecuteNonQuery();
							}
							//Add version data
							using (SQLiteCommand versionCmd = new SQLiteCommand(sql2, tempConnection))
							{
								versionCmd.ExecuteNonQuery();
							}

							// ImportAdmin logs errors instead of throwing them, so a failed admin
							// insert does not reach the catch below.
							ImportAdmin(xAdmin, xSubscription, hardwareId, tempConnection);

							// Migrations are applied to the fresh schema before it gets its
							// password; the check below reopens the connection if UpdateDB closed
							// it.
							DbMigrationHelper.UpdateDB(tempConnection);
							if (tempConnection.State != ConnectionState.Open)
							{
								tempConnection.Open();
							}
							// Sets the same password that GetConnectionString supplies, so the
							// connections opened later in this class can read the copy.
							tempConnection.ChangePassword($@"DATABASE_PASSWORD_PLACEHOLDER");
						}
						catch (Exception ex)
						{
							// On any failure the temp file is removed and the error is wrapped as
							// corruption; nothing has been written to the real database path yet.
							File.Delete(tempFileName);
							throw new EvvanorException(EvvanorExceptionType.Corruption, ex);
						}

						// Opening the default connection creates the database file at DatabasePath
						// if it does not exist.
						DBConnection.Open();

						// Copies every page of the prepared temp database into the real one, with
						// the same page and retry arguments as BackupDatabase.
						tempConnection.BackupDatabase(
							DBConnection, "main", "main", -1, null, 500);
						
						// set file rights
						StaticHelpers.GrantAccessToFile(SettingsDbManager.DatabasePath);
					}
				}

				// Runs after both connections are disposed and opens its own, filling the admin,
				// therapists and subscription from the license data.
				MergeData(decryptedData, MergeMode.Full);
			}
		}

		/// <summary>
		/// Shared by all instances; BackupDatabase returns false while it is set and clears it
		/// after each attempt.
		/// </summary>
		private static bool isDoingBackup = false;
		#region internals

		


		/// <summary>
		/// Checks sentinel data. If cheking was successful, returns true.
		/// </summary>
		public bool CheckSecurity()
		{
			// GetDecryptedLicenseData turns every read, signature or decryption failure into null,
			// so any of them gives false here.
			return (GetDecryptedLicenseData() != null);
		}

		/// <summary>
		/// Expects an element whose text is Base64 ciphertext, with an AdminId attribute and an l
		/// attribute holding a Base64 RSA signature of that text. Returns null when the hardware id
		/// cannot be read or either text is empty, and throws when the signature does not verify.
		/// The symmetric key is derived from the admin id joined with the hardware id, and the
		/// decrypted text is unzipped into XML.
		/// </summary>
		private static XElement DecryptLocalServerData(XElement localServerData)
		{
			long hardwareId;
			try
			{
				hardwareId = SentinelUtility.GetHardwareId();
			}
			catch
			{
				return null;
			}
			XElement xLocalServerData = localServerData;
			string encryptedAdminId = (string)xLocalServerData.Attribute("AdminId");
			string encryptedData = xLocalServerData.Value;
			string hashedData = (string)xLocalServerData.Attribute("l");

			if (string.IsNullOrEmpty(encryptedData) || string.IsNullOrEmpty(hashedData))
				return null;


			RSAParameters publicKey = new RSAParameters();
			publicKey.Exponent = Convert.FromBase64String("AQAB");
			publicKey.Modulus = Convert.FromBase64String("0a7gYgAiBKMTdVkZUBUvMtbb2XEz+iDPe4fYzDQNmGzi435g51y4fz2LWIgxEEqxqc7XObsUGxqtvn9SFzgAA4Zw4UDskWi1Y0DmuwFH9Y/F8qBPxx/QBBGR1Rg1JJkuc27llNMk8AOuRRgSo4nP0DieZZqtEL1h9yuVpplzn2k=");
			// The signature covers the Base64 text as stored, so it is checked before any
			// decryption.
			if (!VerifyData(encryptedData, hashedData, publicKey))
				throw new Exception(@"l");
			// The key input is the admin id string followed by the decimal hardware id, e.g. admin
			// id A7 and hardware id 1234 give A71234.
			string decryptedData = SymmetricEncryptor.FastDecrypt(
				Convert.FromBase64String(encryptedData), SymmetricEncryptor.FastEncrypt(encryptedAdminId + hardwareId, @"LICENSE_KEY_PLACEHOLDER")); ;
			XElement dataToSave = CompressionUtility.Unzip(decryptedData);

			return dataToSave;
		}

		/// <summary>
		/// Verifies a PKCS#1 signature over the UTF-8 bytes of the message using SHA-1. A
		/// CryptographicException from a bad key or signature is printed and counts as failure, but
		/// invalid Base64 in the signature throws FormatException before the try.
		/// </summary>
		private static bool VerifyData
			(string originalMessage, string signForMessage, RSAParameters publicKey)
		{
			bool success = false;
			using (var rsaCsp = new RSACryptoServiceProvider())
			{
				byte[] bytesToVerify = (new UTF8Encoding()).GetBytes(originalMessage);
				byte[] signedBytes = Convert.FromBase64String(signForMessage);
				try
				{
					rsaCsp.ImportParameters(publicKey);

					success = rsaCsp.VerifyData(bytesToVerify, CryptoConfig.MapNameToOID("SHA1"), signedBytes);

				}
				catch (CryptographicException e)
				{
					Console.WriteLine(e.Message);
				}
				finally
				{
					// Keeps the imported public key from being persisted in the machine's key
					// container.
					rsaCsp.PersistKeyInCsp = false;
				}
			}

			return success;
		}

		/// <summary>
		/// Runs the chosen merges in one transaction on a new connection, so a failure in any
		/// section rolls all of them back; the error is logged and rethrown to the caller.
		/// </summary>
		private void MergeData(XElement sentinelData, MergeMode mergeMode)
		{
			using (var DbConnection = new SQLiteConnection(GetConnectionString()))
			{
				DbConnection.Open();
				using (var transaction = DbConnection.BeginTransaction())
				{
					try
					{
						if (mergeMode == MergeMode.Full || mergeMode == MergeMode.OnlySecondary)
						{
							MergeAdmin(sentinelData.Element("Admin"), DbConnection);
							MergeTherapists(sentinelData.Element("Therapists"), DbConnection);
							RemoveUnusedTherapists(sentinelData.Element("Therapists"), DbConnection);
						}
						if (mergeMode == MergeMode.Full || mergeMode == MergeMode.OnlyCrucial)
						{
							MergeSubscription(sentinelData.Element("Subscription"), DbConnection);
						}
						transaction.Commit();
					}
					catch (Exception e)
					{
						transaction.Rollback();
						CommitErrorMessage(e, "merge");
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Every connection in this class, including the temp databases, is built here, so they all
		/// share one password; null selects the configured database path.
		/// </summary>
		public string GetConnectionString(string pathToDatabase = null)
		{
			if (pathToDatabase == null)
				pathToDatabase = SettingsDbManager.DatabasePath;
			// Enlist=False: the connections take no part in an ambient transaction (Mono's WCF leaves one on its threads).
			return $@"Data Source = {pathToDatabase};Version=3;Password=DATABASE_PASSWORD_PLACEHOLDER;Enlist=False;";
		}

		/// <summary>
		/// Upserts each child of the license Therapists element by TherapistStringID, updating a
		/// found row and inserting otherwise. Value on a missing child such as Mobile or Email
		/// throws and rolls back the whole merge.
		/// </summary>
		private void MergeTherapists(XElement xTherapists, SQLiteConnection dbConnection)
		{
			SQLiteCommand cmd;
			SQLiteDataReader rdr;
			foreach (var x in xTherapists.Elements())
			{
				// Stays 0 when no row matches; AUTOINCREMENT ids start at 1, so 0 means the
				// therapist is not in the table.
				long therapistId = 0;
				cmd = new SQLiteCommand(
					@"SELECT TherapistID FROM Therapists WHERE TherapistStringID = @TherapistStringID", dbConnection);
				cmd.Parameters.Add(
					new SQLiteParameter(@"@TherapistStringID", x.Element("TherapistStringID").Value));

				rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					therapistId = rdr.GetInt64(0);
				}

				if (therapistId != 0)
				{
					cmd = new SQLiteCommand(
						@"UPDATE Therapists SET TherapistStringID = @TherapistStringID, PasswordHash = @PasswordHash, PasswordSalt = @PasswordSalt, FirstName = @FirstName, LastName = @LastName, Language = @Language, Mobile = @Mobile, Phone = @Phone, Email = @Email WHERE TherapistStringID = @TherapistStringID", dbConnection);
					cmd.Parameters.Add(
						new SQLiteParameter("@TherapistStringID", x.Element("TherapistStringID").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@PasswordHash", x.Element("PasswordHash").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@PasswordSalt", x.Element("PasswordSalt").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@FirstName", x.Element("FirstName").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@LastName", x.Element("LastName").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@Language", x.Element("Language").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@Mobile", x.Element("Mobile").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@Phone", x.Element("Phone").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@Email", x.Element("Email").Value));
				}
				else
				{
					cmd = new SQLiteCommand(
						@"INSERT INTO Therapists (TherapistStringID, PasswordHash, PasswordSalt, FirstName, LastName, Language, Mobile, Phone, Email) VALUES (@TherapistStringID, @PasswordHash, @PasswordSalt, @FirstName, @LastName, @Language, @Mobile, @Phone, @Email) ", dbConnection);
					cmd.Parameters.Add(
						new SQLiteParameter("@TherapistStringID", x.Element("TherapistStringID").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@PasswordHash", x.Element("PasswordHash").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@PasswordSalt", x.Element("PasswordSalt").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@FirstName", x.Element("FirstName").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@LastName", x.Element("LastName").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@Language", x.Element("Language").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@Mobile", x.Element("Mobile").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@Phone", x.Element("Phone").Value));
					cmd.Parameters.Add(
						new SQLiteParameter("@Email", x.Element("Email").Value));
				}
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Replaces the subscription stored for AdminID 1 with the license one, first copying
		/// MachineName, ActiveHardwareId and, when non-empty, EndPoint from the stored
		/// PatientPanelInstance with the same GlobalId, so those locally held values survive the
		/// replace. If no admin row exists, the empty string fails to parse and the merge rolls
		/// back.
		/// </summary>
		private void MergeSubscription(XElement xSubscription, SQLiteConnection dbConnection)
		{
			SQLiteCommand cmd;
			SQLiteDataReader rdr = new SQLiteCommand(
				$@"SELECT `xSubscription` FROM `Admins` WHERE AdminID = '1'; ", dbConnection)
				.ExecuteReader();
			string tXsub = String.Empty;
			while (rdr.Read())
			{
				tXsub = rdr.GetString(0);
			}

			var dbSubscription = XElement.Parse(tXsub);

			foreach (var ppi in xSubscription.Element("PatientPanelInstances")
				.Elements())
			{
				var ppiFromDb = dbSubscription
					.Element("PatientPanelInstances")
					.Elements()
					.FirstOrDefault(x =>
						(string) x.Attribute("GlobalId") == (string) ppi.Attribute("GlobalId"));
				if (ppiFromDb != null)
				{
					var machineName = (string)ppiFromDb.Attribute("MachineName");
					var hwId = (string) ppiFromDb.Attribute("ActiveHardwareId");
					var endpoint = (string) ppiFromDb.Attribute("EndPoint");
					// SetAttributeValue with null removes the attribute, so a stored instance
					// without MachineName or ActiveHardwareId clears it in the license copy too.
					ppi.SetAttributeValue("MachineName", machineName);
					ppi.SetAttributeValue("ActiveHardwareId", hwId);
					// An empty stored EndPoint leaves whatever EndPoint the license carries.
					if (!String.IsNullOrEmpty(endpoint))
						ppi.SetAttributeValue("EndPoint", endpoint);
				}
			}

			cmd = new SQLiteCommand(
				$@"UPDATE `Admins` SET `xSubscription`= @Sub WHERE AdminID = '1'; ", dbConnection);
			cmd.Parameters.Add(
				new SQLiteParameter("@Sub", xSubscription.ToString()));
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates the admin row whose AdminStringID matches the license, setting the id to itself,
		/// so a license with a different admin id updates no rows. As in the therapist merge, any
		/// missing child element throws.
		/// </summary>
		private void MergeAdmin(XElement xAdmin, SQLiteConnection dbConnection)
		{
			SQLiteCommand cmd;
			cmd = new SQLiteCommand(
				$@"UPDATE Admins SET AdminStringID = @AdminStringID, PasswordHash = @PasswordHash, PasswordSalt = @PasswordSalt, FirstName = @FirstName, LastName = @LastName, Language = @Language, Mobile = @Mobile, Phone = @Phone, Email = @Email, InstitutionName = @InstitutionName, Country = @Country WHERE AdminStringID = @AdminStringID", dbConnection);
			cmd.Parameters.Add(
				new SQLiteParameter("@AdminStringID", xAdmin.Element("AdminStringID").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@PasswordHash", xAdmin.Element("PasswordHash").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@PasswordSalt", xAdmin.Element("PasswordSalt").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@FirstName", xAdmin.Element("FirstName").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@LastName", xAdmin.Element("LastName").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@Language", xAdmin.Element("Language").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@Mobile", xAdmin.Element("Mobile").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@Phone", xAdmin.Element("Phone").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@Email", xAdmin.Element("Email").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@InstitutionName", xAdmin.Element("InstitutionName").Value));
			cmd.Parameters.Add(
				new SQLiteParameter("@Country", xAdmin.Element("Country").Value));
			cmd.ExecuteNonQuery();
		}

		private void RemoveUnusedTherapists(XElement xTherapists, SQLiteConnection dbConnection)
		{
			SQLiteCommand cmd;
			SQLiteDataReader rdr;
			List<string> therapistLogins = new List<string>();
			rdr = new SQLiteCommand($@"SELECT TherapistStringID FROM THERAPISTS", dbConnection).ExecuteReader();
			while (rdr.Read())
			{
				therapistLogins.Add(rdr.GetString(0));
			}

			foreach (var therapistLogin in therapistLogins)
			{
				if (therapistLogin.StartsWith("@"))
					continue;
				if (!xTherapists.Elements().Any(x => x.Element("TherapistStringID").Value == therapistLogin))
				{
					cmd = new SQLiteCommand($@"DELETE FROM THERAPISTS WHERE TherapistStringID = @TherapistStringID", dbConnection);
					cmd.Parameters.Add(
						new SQLiteParameter("@TherapistStringID", therapistLogin));
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Turns every failure, including a signature mismatch, into null; callers treat null as
		/// having no valid license.
		/// </summary>
		private XElement GetDecryptedLicenseData()
		{
			try
			{
				XElement localServerData = SettingsDbManager.Get(SettingsDbManager.HandyDataTypes.License);
				return DecryptLocalServerData(localServerData);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Inserts the admin row with the hardware id that the compatibility checks later compare,
		/// opening the connection if needed. Errors are only logged, so CreateDatabase carries on
		/// without an admin row.
		/// </summary>
		private void ImportAdmin(XElement xAdmin, string xSubscription, long OfflineServerHardwareId, SQLiteConnection DbConnect)
		{
			try
			{
				if (DbConnect.State != ConnectionState.Open)
				{
					DbConnect.Open();
				}
				SQLiteCommand insertSQL = new SQLiteCommand(
					@"INSERT INTO Admins (AdminStringID, PasswordHash, PasswordSalt, FirstName, LastName, Language, Mobile, Phone, Email, InstitutionName, xSubscription, OfflineServerHardwareId, Country) VALUES (@AdminStringID, @PasswordHash, @PasswordSalt, @FirstName, @LastName, @Language, @Mobile, @Phone, @Email, @InstitutionName, @xSubscription, @OfflineServerHardwareId, @Country) ", DbConnect);

				insertSQL.Parameters.Add(
					new SQLiteParameter("@AdminStringID", xAdmin.Element("AdminStringID").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@PasswordHash", xAdmin.Element("PasswordHash").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@PasswordSalt", xAdmin.Element("PasswordSalt").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@FirstName", xAdmin.Element("FirstName").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@LastName", xAdmin.Element("LastName").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@Language", xAdmin.Element("Language").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@Mobile", xAdmin.Element("Mobile").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@Phone", xAdmin.Element("Phone").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@Email", xAdmin.Element("Email").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@InstitutionName", xAdmin.Element("InstitutionName").Value));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@xSubscription", xSubscription));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@OfflineServerHardwareId", OfflineServerHardwareId));
				insertSQL.Parameters.Add(
					new SQLiteParameter("@Country", xAdmin.Element("Country").Value));

				insertSQL.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				CommitErrorMessage(e, "impAdm");
			}
		}

		private void CommitErrorMessage(Exception ex, string message)
		{
			// Reports the exception with a short context tag and every further argument null.
			ExceptionHandler.Handle(ex, message, null, null, null, null, null, null, null, null);
		}

		/// <summary>
		/// Deletes each file directly in the folder except settings.db and removes each subfolder
		/// recursively; a folder that does not exist makes GetFiles throw
		/// DirectoryNotFoundException.
		/// </summary>
		internal static void ClearDatabaseFolder(string targetFolder)
		{
			var directory = new DirectoryInfo(targetFolder);
			foreach (var file in directory.GetFiles())
			{
				if (file.Name != "settings.db")
					file.Delete();
			}
			foreach (var subDirectory in directory.GetDirectories())
			{
				subDirectory.Delete(true);
			}
		}

		#endregion

		/// <summary>
		/// True when a license element is stored; any exception from the settings store counts as
		/// false. Unlike CheckSecurity, the data is not verified or decrypted here.
		/// </summary>
		public bool HasDataFile { get {
				try
				{
					var xEncryptedData = SettingsDbManager.Get(SettingsDbManager.HandyDataTypes.License);
					return (xEncryptedData != null);
				}
				catch
				{
					return false;
				}
			} }

		/// <summary>
		/// Checks only that the configured file exists; its content and password are not examined.
		/// </summary>
		public bool HasDatabase { get {
				try
				{
					var path = SettingsDbManager.DatabasePath;
					return File.Exists(path);
				}
				catch
				{
					return false;
				}
			} }

		/// <summary>
		/// Opens the configured database, which SQLite creates empty if it is missing, and lets
		/// DbMigrationHelper apply whatever schema changes it decides on.
		/// </summary>
		public void UpdateDatabaseStructureIfNeeded()
		{
			using (var DBConnection = new SQLiteConnection(GetConnectionString()))
			{
				DBConnection.Open();
				// any needed updates will be done inside this method
				DbMigrationHelper.UpdateDB(DBConnection);
			}
		}
	}
}
