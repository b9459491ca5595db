using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Services;
using Evvanor.VR.Shared;
using System.Threading.Tasks;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Small helpers shared by all parts: units and their imperial twins, value formatting, files.
    /// </summary>
    public static class StaticHelpers
    {
        /// <summary>
        /// Metric units and their imperial complements with the factor from the first to the second.
        /// </summary>
        private static readonly Dictionary<string, Tuple<string, double>> imperialUnits = new Dictionary<string, Tuple<string, double>>
        {
            { "cm", Tuple.Create("in", 1 / 2.54) },
            { "cm/s", Tuple.Create("in/s", 1 / 2.54) },
            { "cm/s²", Tuple.Create("in/s²", 1 / 2.54) },
            { "cm²", Tuple.Create("in²", 1 / (2.54 * 2.54)) },
            { "m/s", Tuple.Create("ft/s", 1 / 0.3048) },
            { "m/s²", Tuple.Create("ft/s²", 1 / 0.3048) },
            { "km/h", Tuple.Create("mph", 1 / 1.609344) },
            { "kg", Tuple.Create("lb", 1 / 0.45359237) },
        };

        public static bool CanUnitBeConverted(this string unit)
        {
            return unit != null && imperialUnits.ContainsKey(unit);
        }

        public static string GetComplementaryUnit(this string unit)
        {
            if (unit == null)
            {
                return null;
            }

            var metric = imperialUnits.FirstOrDefault(u => u.Value.Item1 == unit);
            if (metric.Key != null)
            {
                return metric.Key;
            }

            return CanUnitBeConverted(unit) ? imperialUnits[unit].Item1 : unit;
        }

        /// <summary>
        /// Converts the value from the unit into its complementary unit (metric to imperial or back).
        /// </summary>
        public static double ConvertValue(this double value, string unit)
        {
            return ConvertValue(value, unit, GetComplementaryUnit(unit));
        }

        public static double ConvertValue(this double value, string fromUnit, string toUnit)
        {
            if (fromUnit == toUnit)
            {
                return value;
            }

            if (CanUnitBeConverted(fromUnit) && imperialUnits[fromUnit].Item1 == toUnit)
            {
                return value * imperialUnits[fromUnit].Item2;
            }

            if (CanUnitBeConverted(toUnit) && imperialUnits[toUnit].Item1 == fromUnit)
            {
                return value / imperialUnits[toUnit].Item2;
            }

            throw new ArgumentException($"Cannot convert {fromUnit} to {toUnit}");
        }

        /// <summary>
        /// Converts a value in a metric unit into the unit system.
        /// </summary>
        public static double ConvertValue(this double value, string metricalUnit, UnitSystems unitSystem)
        {
            return ConvertUnit(metricalUnit, unitSystem) == metricalUnit ? value : ConvertValue(value, metricalUnit);
        }

        public static string ConvertUnit(this string metricalUnit, UnitSystems unitSystem)
        {
            return unitSystem == UnitSystems.Imperial && CanUnitBeConverted(metricalUnit) ? GetComplementaryUnit(metricalUnit) : metricalUnit;
        }

        public static string GetSpaceForUnit(string unit)
        {
            return string.IsNullOrEmpty(unit) || unit == "%" || unit == "°" ? "" : " ";
        }

        /// <summary>
        /// Formats a value with at most two decimals, fewer for larger values.
        /// </summary>
        public static string FormatValue(this double value, string format = null)
        {
            if (format == null)
            {
                var absolute = Math.Abs(value);
                format = absolute >= 100 ? "0" : absolute >= 10 ? "0.#" : "0.##";
            }

            return value.ToString(format, CultureInfo.CurrentCulture);
        }

        public static string ConvertToYesNo(double value)
        {
            var dialogService = InstanceFactory.GetInstance<IDialogService>();
            var id = value != 0 ? "yes" : "no";
            return dialogService == null ? id : dialogService.GetText(id);
        }

        /// <summary>
        /// Builds a name from the text ids held by a Name element of the XML databases: each child element
        /// (or the element itself when it has none) holds one id, translated by the dialog service.
        /// </summary>
        public static string ConvertTagsToName(XElement xName, IDialogService dialogService, string separator)
        {
            if (xName == null)
            {
                return string.Empty;
            }

            var ids = xName.HasElements ? xName.Elements().Select(e => e.Value) : new[] { xName.Value };
            return string.Join(separator, ids.Select(id => dialogService == null ? id : dialogService.GetText(id)));
        }

        public static IEnumerable<int> CumulativeSum(IEnumerable<int> values)
        {
            var sum = 0;
            foreach (var value in values)
            {
                sum += value;
                yield return sum;
            }
        }

        public static void CopyFolder(string sourceFolder, string destinationFolder)
        {
            Directory.CreateDirectory(destinationFolder);
            foreach (var file in Directory.GetFiles(sourceFolder))
            {
                File.Copy(file, Path.Combine(destinationFolder, Path.GetFileName(file)), true);
            }

            foreach (var folder in Directory.GetDirectories(sourceFolder))
            {
                CopyFolder(folder, Path.Combine(destinationFolder, Path.GetFileName(folder)));
            }
        }

        /// <summary>
        /// Lets every user of the machine read and write the file (the service and the panels run as different users).
        /// </summary>
        public static void GrantAccessToFile(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var security = File.GetAccessControl(path);
                security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                    new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                    System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                File.SetAccessControl(path, security);
            }
        }

        /// <summary>
        /// A date before any date the system keeps: stands for "never" in the database.
        /// </summary>
        public static readonly DateTime VeryOldDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// Reads an enum value from its name; the default value for a missing or unknown name.
        /// </summary>
        public static T ParseEnum<T>(this string value, T defaultValue = default(T)) where T : struct
        {
            T result;
            return !string.IsNullOrEmpty(value) && Enum.TryParse(value.Trim(), true, out result) ? result : defaultValue;
        }

        /// <summary>
        /// True in a build for the company's own use (a Debug build), which shows what is marked debug-only.
        /// </summary>
        public static bool IsInternalBuild
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        /// <summary>
        /// Copies the value of every public readable and writable property of source to target.
        /// </summary>
        public static void CopyProperties(object source, object target)
        {
            foreach (var property in source.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var targetProperty = target.GetType().GetProperty(property.Name);
                if (targetProperty != null && targetProperty.CanWrite)
                {
                    targetProperty.SetValue(target, property.GetValue(source));
                }
            }
        }

        /// <summary>
        /// Where a value lies in the range min..max, in percent.
        /// </summary>
        public static double ConvertValueInRangeToPercent(double value, double minRange, double maxRange)
        {
            return maxRange == minRange ? 0 : (value - minRange) * 100.0 / (maxRange - minRange);
        }

        /// <summary>
        /// The value at the given percentage of the range min..max.
        /// </summary>
        public static double ConvertPercentToValueInRange(double percent, double minRange, double maxRange)
        {
            return minRange + percent * (maxRange - minRange) / 100.0;
        }

        public static string ToLowerFirstChar(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Number of the week (Monday to Sunday) that holds the moment: the whole weeks since 1 January 0001, a Monday.
        /// </summary>
        public static int GetWeekNumber(long ticks)
        {
            return (int)(ticks / TimeSpan.TicksPerDay / 7);
        }

        /// <summary>
        /// The Monday that starts the week of the given number (see GetWeekNumber).
        /// </summary>
        public static DateTime GetWeekStartDate(int weekNumber)
        {
            return new DateTime(weekNumber * 7L * TimeSpan.TicksPerDay);
        }

        /// <summary>
        /// The number of a version tag year.version[.revision] (2025.1 gives 20250100), as the clients send it with the tag.
        /// </summary>
        public static int ConvertTagToVersion(string tag)
        {
            var parts = tag.Split('.').Select(int.Parse).Concat(new[] { 0, 0 }).ToArray();
            return parts[0] * 10000 + parts[1] * 100 + parts[2];
        }

        /// <summary>
        /// The last moment (the last tick) of the day of the date.
        /// </summary>
        public static DateTime GetLastMomentOfDay(DateTime date)
        {
            return date.Date.AddDays(1).AddTicks(-1);
        }

        /// <summary>
        /// True for an address a mail can be sent to.
        /// </summary>
        public static bool IsEmailAddressValid(string email)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(email) && new System.Net.Mail.MailAddress(email).Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// The date alone, in the current culture's short date format.
        /// </summary>
        public static string DateToShortFormat(DateTime date)
        {
            return date.ToShortDateString();
        }

        /// <summary>
        /// The day and the short month name of the date in the language of the dialog service (12 Mar).
        /// </summary>
        public static string DateToShortDayMonthFormat(DateTime date, IDialogService dialogService)
        {
            return date.ToString("d MMM", CultureInfo.GetCultureInfo(dialogService.LanguageId));
        }

        /// <summary>
        /// Lets the task run on its own; its failure is handled (logged) instead of being lost.
        /// </summary>
        public static void FireAndForget(Task task)
        {
            task.ContinueWith(t => ExceptionHandler.Handle(t.Exception, "FireAndForget"), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Whether a therapeutic task of the player mode can be played in a workout of the other mode: Both takes any task,
        /// Solo (a workout not for more players) the tasks one player can play, Multi the tasks for more players.
        /// </summary>
        public static bool AreTTPlayerModesCompatible(TherapeuticTaskPlayerModes taskPlayerMode, TherapeuticTaskPlayerModes workoutPlayerMode)
        {
            var forMorePlayersOnly = new[] { TherapeuticTaskPlayerModes.MultiPlayer, TherapeuticTaskPlayerModes.Multi, TherapeuticTaskPlayerModes.TwoPlayers, TherapeuticTaskPlayerModes.COMPETITIVE };
            var forMorePlayers = forMorePlayersOnly.Concat(new[] { TherapeuticTaskPlayerModes.Both, TherapeuticTaskPlayerModes.OnePlayerOrMoreEqualLocked });
            switch (workoutPlayerMode)
            {
                case TherapeuticTaskPlayerModes.Solo:
                    return !forMorePlayersOnly.Contains(taskPlayerMode);
                case TherapeuticTaskPlayerModes.Multi:
                    return forMorePlayers.Contains(taskPlayerMode);
                default:
                    return true;
            }
        }

        /// <summary>
        /// A login for a new user: the letters of the first and last name in lower case and four random digits (johndoe5285).
        /// </summary>
        public static string GenerateUserLogin(string firstName, string lastName)
        {
            var letters = new string(((firstName ?? "") + (lastName ?? "")).Where(char.IsLetter).ToArray()).ToLowerInvariant();
            return letters + new Random().Next(1000, 10000);
        }

        /// <summary>
        /// The first day (midnight) of the week the date lies in, the week starting on the day given.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime date, DayOfWeek startOfWeek)
        {
            int difference = (7 + (date.DayOfWeek - startOfWeek)) % 7;
            return date.AddDays(-difference).Date;
        }

        /// <summary>
        /// The date and the time in the current culture's short formats, or null without a date.
        /// </summary>
        public static string DateToLongFormat(this DateTime? date)
        {
            return date?.ToString("g");
        }

        public static string DateToShortFormat(DateTime? date)
        {
            return date.HasValue ? DateToShortFormat(date.Value) : null;
        }

        /// <summary>
        /// The value formatted as FormatValue does, followed by its unit (12.5 cm, 80%).
        /// </summary>
        public static string FormatValueWithUnit(double value, string unit)
        {
            return FormatValue(value) + GetSpaceForUnit(unit) + unit;
        }

        /// <summary>
        /// Cuts the list into consecutive pieces of at most pieceSize items (the pages of a print-out).
        /// </summary>
        public static List<List<T>> CutListToPieces<T>(this List<T> list, int pieceSize)
        {
            var pieces = new List<List<T>>();
            for (int i = 0; i < list.Count; i += pieceSize)
            {
                pieces.Add(list.GetRange(i, Math.Min(pieceSize, list.Count - i)));
            }
            return pieces;
        }

        /// <summary>
        /// Cuts the list into consecutive pieces of the given sizes, one piece per size (the pages of a text).
        /// </summary>
        public static List<List<T>> CutListToPieces<T>(this List<T> list, int[] pieceSizes)
        {
            var pieces = new List<List<T>>();
            int start = 0;
            foreach (int size in pieceSizes)
            {
                pieces.Add(list.GetRange(start, size));
                start += size;
            }
            return pieces;
        }

        /// <summary>
        /// The Monday (midnight) that starts the week of the date (see GetWeekNumber).
        /// </summary>
        public static DateTime GetWeekStartDate(this DateTime date)
        {
            return GetWeekStartDate(GetWeekNumber(date.Ticks));
        }

        /// <summary>
        /// Turns a list of columns into the list of its rows (the i-th row holds the i-th item of every column).
        /// </summary>
        public static List<List<T>> RearrangeColListToRowList<T>(List<List<T>> columns)
        {
            var rows = new List<List<T>>();
            for (int i = 0; i < columns.Max(c => c.Count); i++)
            {
                rows.Add(columns.Where(c => i < c.Count).Select(c => c[i]).ToList());
            }

            return rows;
        }

        public static T CastTo<T>(this string value)
        {
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whether another process still holds the file open (a recording being written).
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            try
            {
                using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// The text with its first character in upper case (a heading made of a dictionary text).
        /// </summary>
        public static string ConvertToUppercaseFirstCharacter(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Whether the unit is the imperial twin of a metric one (in, lb, ...).
        /// </summary>
        public static bool IsUnitImperial(string unit)
        {
            return imperialUnits.Values.Any(u => u.Item1 == unit);
        }

        /// <summary>
        /// Creates (if missing) the folder of that name on the desktop and returns its full path.
        /// </summary>
        public static string CreateDirectory(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), name)).FullName;
        }
    }
}
