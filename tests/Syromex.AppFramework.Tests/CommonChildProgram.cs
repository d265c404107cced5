/*
 * Builds and runs a throwaway program in a fresh temporary folder. The library assembly is copied
 * beside the compiled child.exe, and the child is started with its standard output redirected. The
 * trimmed output is returned for the caller to assert on, and the folder is deleted afterwards
 * whatever happens.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using Microsoft.CSharp;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// Compiles a small program against the library and runs it in its own process, for code that
    /// reads the entry assembly or the process command line.
    /// </summary>
    static class CommonChildProgram
    {
        public static string Run(string source, params string[] args)
        {
            return Run(source, null, args);
        }

        /// <summary>Calls whileRunning with the started process before reading the rest of its output.</summary>
        public static string Run(string source, Action<Process> whileRunning, params string[] args)
        {
            // A new GUID per call keeps concurrent runs from sharing a folder.
            string dir = Path.Combine(Path.GetTempPath(), "CommonChild_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string library = new Uri(typeof(Syromex.AppFramework.Common.Loger).Assembly.EscapedCodeBase).LocalPath;
                // Copied so the child finds the library in its own folder when it loads.
                File.Copy(library, Path.Combine(dir, Path.GetFileName(library)));
                string exe = Path.Combine(dir, "child.exe");
                CompilerParameters options = new CompilerParameters(new[] { "System.dll", "System.Runtime.Remoting.dll", library }, exe) { GenerateExecutable = true };
                using (CSharpCodeProvider provider = new CSharpCodeProvider())
                {
                    CompilerResults results = provider.CompileAssemblyFromSource(options, source);
                    Assert.False(results.Errors.HasErrors, results.Errors.Count > 0 ? results.Errors[0].ToString() : null);
                }

                // Under Mono the exe is not started directly but passed to the mono host as its
                // first argument. It is quoted there, since the temporary path may hold spaces.
                bool mono = Type.GetType("Mono.Runtime") != null;
                // Arguments are joined with single spaces and not quoted, so one holding a space
                // reaches the child split in two.
                string arguments = string.Join(" ", args);
                ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WorkingDirectory = dir,
                };
                using (Process process = Process.Start(start))
                {
                    whileRunning?.Invoke(process);
                    // Output is read to the end before waiting for exit, so a child that fills the
                    // pipe cannot block while the test waits on it.
                    string output = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(60000));
                    return output.Trim();
                }
            }
            finally
            {
                // Deletion errors are swallowed so cleanup never replaces the test's own result.
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
