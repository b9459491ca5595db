/*
 * Opens files in external tools and waits for them to close: a TortoiseSVN merge tool to compare
 * two files, and Visual Studio to view or edit one. The XElement overload saves XML to a temp
 * file, lets the user edit it in Visual Studio and reads the result back. WaitForExitAsync turns
 * the process Exited event into a task that these methods await.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Evvanor.VR.ViewModel.Helpers.Utility
{
    public static class FilesComparer
    {
        public static async Task Compare(string filePathOne, string filePathTwo)
        {
            string tortoiseSvnPath = "";

            try
            {
                // Registry failures, including a missing value whose ToString throws, are
                // swallowed so that the empty-path check below reports them.
                tortoiseSvnPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\TortoiseSVN", "TMergePath", null).ToString();
            }
            catch
            {

            }

            if (string.IsNullOrEmpty(tortoiseSvnPath))
            {
                throw new Exception("TortoiseSVN not found");
            }

            // The tool receives the second file first, then the first file.
            Process pr = Process.Start(tortoiseSvnPath, string.Format("{1} {0}", filePathOne, filePathTwo));

            await pr.WaitForExitAsync();
        }

        public static async Task OpenInVisualStudio(string filePathOne)
        {
            string visualStudioPath = (string)Registry.CurrentUser.GetValue("VisualStudioPath");

            if (string.IsNullOrEmpty(visualStudioPath))
            {
                MessageBox.Show(@"Please add VisualStudioPath string value to HKEY_CURRENT_USER. E.g. C:\Program Files (x86)\Microsoft Visual Studio 14.0\Common7\IDE");
                return;
            }

            Process pr = Process.Start(Path.Combine(visualStudioPath, "devenv.exe"), string.Format("{0}", filePathOne));

            await pr.WaitForExitAsync();
        }

        public static async Task<string> OpenInVisualStudio(XElement xData)
        {
            string tempFile = Path.GetTempFileName();
            xData.Save(tempFile);

            await OpenInVisualStudio(tempFile);

            // The file is reloaded after Visual Studio exits, so any edits saved there are
            // returned.
            return XElement.Load(tempFile).ToString();
        }

        public static Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default(CancellationToken))
        {
            var tcs = new TaskCompletionSource<object>();
            // Exited is only raised when EnableRaisingEvents is true.
            process.EnableRaisingEvents = true;
            process.Exited += (sender, args) => tcs.TrySetResult(null);
            if (cancellationToken != default(CancellationToken)) cancellationToken.Register(tcs.SetCanceled);

            return tcs.Task;
        }
    }
}
