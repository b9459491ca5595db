/*
 * Scores how alike two images are by running an external compare executable through PowerShell,
 * and writes a difference image to diffPath. Compare quotes each path and passes the command line
 * to RunPowershellCommand, which runs it with Invoke-Expression. The score is read as text from
 * the first record on the error stream and parsed with the invariant culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Management.Automation;
using System.Text.RegularExpressions;

namespace Evvanor.Common.DataComparer
{
    public class ImageComparer
    {
        /// <summary>
        /// The path is resolved against the process working directory once, when the type is first
        /// used.
        /// </summary>
        static private string appPath = Path.GetFullPath(@"..\..\..\Dlls\compare.exe");

        /// <summary>
        /// Computes metric NCC with ImageMagic
        /// </summary>
        /// <param name="imgPath1">Path to first image</param>
        /// <param name="imgPath2">Path to second image</param>
        /// <param name="diffPath">Destination path for similiarity image</param>
        public static double Compare(string imgPath1, string imgPath2, string diffPath)
        {
            var arguments = $"-metric ncc -fuzz 5% {QuoteArgument(imgPath1)} {QuoteArgument(imgPath2)} {QuoteArgument(diffPath)}";

            var result = RunPowershellCommand(appPath, arguments);

            return Convert.ToDouble(result, CultureInfo.InvariantCulture);
        }

        private static string QuoteArgument(string value)
        {
            // PowerShell treats the plain and typographic single quotes all as quote marks, so
            // each one is doubled to stay literal inside the quotes; for example O'Neil.png
            // becomes 'O''Neil.png', and null becomes ''.
            var escaped = Regex.Replace(value ?? string.Empty, "['\u2018\u2019\u201A\u201B]", "$0$0");
            return $"'{escaped}'";
        }

        private static string RunPowershellCommand(string app, string arguments)
        {
            var script = PowerShell.Create()
                .AddCommand("Invoke-Expression")
                .AddArgument($"& {QuoteArgument(app)} {arguments}");

            script.Invoke();

            return script.Streams.Error[0].ToString();
        }
    }
}
