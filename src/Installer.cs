/*
 * Runs the install as a fixed sequence of steps, setting Stage to each step's name and reporting
 * progress through the form's Step before doing the work. An empty folder name, or a failure while
 * creating the folder or writing the embedded files, escapes Run; closing old copies and the
 * optional steps after the files each catch their own exception and add a one-line entry to Notes
 * instead. Whether the icon and the exe were produced decides the shortcut target, the window
 * style and the uninstall icon. Run returns a summary whose first line names the kind of program
 * and whose further lines are the notes.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;

namespace UniversalTranslatorSetup
{
    // Writes the app files into the chosen folder, builds Quick Translate.exe via the
    // C# compiler in .NET Framework (no external tools), then points Desktop and
    // Startup shortcuts at it. The app files are embedded resources of this exe.
    class Installer
    {
        /// <summary>
        /// Receives Step calls for the progress text and bar; Run calls it from the install thread
        /// that SetupForm starts.
        /// </summary>
        readonly SetupForm ui;
        /// <summary>
        /// Left at the last step reached, so when Run throws, the form can say which step failed.
        /// </summary>
        public string Stage = "starting";
        /// <summary>
        /// One entry per non-fatal failure; each is reduced to a single line so the summary can be
        /// split on line breaks.
        /// </summary>
        public System.Collections.Generic.List<string> Notes = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Returns the text of an embedded file, read as UTF-8, and throws when neither lookup
        /// finds it.
        /// </summary>
        static string Res(string name)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            Stream s = asm.GetManifestResourceStream(name);
            if (s == null)
            {
                // Falls back to a suffix match for resources stored with a prefix, so a name like
                // Prefix.UT.ps1 matches UT.ps1; the first match in the listed order wins.
                foreach (string n in asm.GetManifestResourceNames())
                    if (n.EndsWith(name, StringComparison.OrdinalIgnoreCase)) { s = asm.GetManifestResourceStream(n); break; }
            }
            if (s == null)
                throw new FileNotFoundException("Embedded file not found: " + name + " (have: " + string.Join(", ", asm.GetManifestResourceNames()) + ")");
            using (s)
            using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                return r.ReadToEnd();
        }

        static void WriteText(string path, string text)
        {
            // CRLF is first collapsed to LF so it is not doubled: "a\r\nb\nc" becomes "a\nb\nc"
            // and then "a\r\nb\r\nc".
            text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            // Written without a byte order mark.
            File.WriteAllText(path, text, new UTF8Encoding(false));
        }

        static void StopOldCopies()
        {
            // Process names are given without .exe; each kill waits up to 3 seconds and any error
            // is ignored.
            foreach (string name in new string[] { "Quick Translate", "Universal Translator" })
                foreach (Process p in Process.GetProcessesByName(name))
                    try { p.Kill(); p.WaitForExit(3000); } catch { }
            try
            {
                // Script copies run inside powershell.exe, so they are found by command line
                // through WMI; if the query fails, the whole block is skipped.
                using (System.Management.ManagementObjectSearcher s = new System.Management.ManagementObjectSearcher(
                    "SELECT ProcessId, CommandLine FROM Win32_Process WHERE Name = 'powershell.exe'"))
                    foreach (System.Management.ManagementObject o in s.Get())
                    {
                        object cl = o["CommandLine"];
                        // Either script name in the command line marks the process;
                        // "Translate.ps1" also matches "Quick Translate.ps1".
                        if (cl != null && (cl.ToString().IndexOf("Translator.ps1", StringComparison.OrdinalIgnoreCase) >= 0
                                        || cl.ToString().IndexOf("Translate.ps1", StringComparison.OrdinalIgnoreCase) >= 0))
                            try { Process.GetProcessById(Convert.ToInt32(o["ProcessId"])).Kill(); } catch { }
                    }
            }
            catch { }
            // Short pause after the kills before the files are overwritten.
            Thread.Sleep(600);
        }

        static void MakeShortcut(string lnkPath, string target, string workDir, string iconPath, int windowStyle)
        {
            // Builds the shortcut through the shell link COM object and saves it through
            // IPersistFile.
            IShellLinkW link = (IShellLinkW)new ShellLinkObject();
            link.SetPath(target);
            link.SetWorkingDirectory(workDir);
            link.SetDescription("Quick Translate");
            if (iconPath != null) link.SetIconLocation(iconPath, 0);
            // Run passes 1 for a normal window (exe) and 7 for a minimized one (batch launcher).
            link.SetShowCmd(windowStyle);
            ((System.Runtime.InteropServices.ComTypes.IPersistFile)link).Save(lnkPath, true);
        }

        public Installer(SetupForm form) { ui = form; }

        void Note(string what, Exception ex)
        {
            // For argument errors the parameter name is kept, e.g. "Icon: ArgumentException (path)
            // - message".
            string paramName = (ex is System.ArgumentException) ? ((System.ArgumentException)ex).ParamName : null;
            Notes.Add(what + ": " + ex.GetType().Name + (paramName != null ? " (" + paramName + ")" : "") + " - " + FirstLine(ex.Message));
        }

        /// <summary>
        /// Cuts a message at its first CR or LF; null gives an empty string.
        /// </summary>
        public static string FirstLine(string m) { if (m == null) return ""; int i = m.IndexOfAny(new char[] { '\r', '\n' }); return i > 0 ? m.Substring(0, i) : m; }

        // Adds the program and an Uninstaller entry to Windows Settings > Apps, so
        // removing it works like any other app (not only from the menu folder). Current
        // user only, so no administrator rights are needed. If this fails, the app
        // still works; the caller only notes the problem.
        static void RegisterUninstall(string dest, string exe, string ico, bool haveExe, bool haveIco)
        {
            string un = Path.Combine(dest, "Uninstall Quick Translate.bat");
            long bytes = 0;
            // Adds up only the files directly in the folder; if listing fails the size stays 0.
            try { foreach (FileInfo fi in new DirectoryInfo(dest).GetFiles()) bytes += fi.Length; } catch { }

            // CreateSubKey also opens an existing key, so a reinstall overwrites the same entry.
            using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Uninstall\QuickTranslate"))
            {
                k.SetValue("DisplayName", "Quick Translate");
                k.SetValue("DisplayVersion", "1.0");
                k.SetValue("Publisher", "Quick Translate");
                k.SetValue("InstallLocation", dest);
                k.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                // The .ico is preferred; the exe is used only when it was built, since it carries
                // the icon.
                if (haveIco) k.SetValue("DisplayIcon", ico);
                else if (haveExe) k.SetValue("DisplayIcon", exe);
                // Quoted because the path contains spaces.
                k.SetValue("UninstallString", "\"" + un + "\"");
                k.SetValue("NoModify", 1, Microsoft.Win32.RegistryValueKind.DWord);
                k.SetValue("NoRepair", 1, Microsoft.Win32.RegistryValueKind.DWord);
                // Size in kilobytes, at least 1: 2,500,000 bytes / 1024 gives 2441.
                k.SetValue("EstimatedSize", (int)Math.Max(1, bytes / 1024), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        public string Run(string dest, bool startWithWindows)
        {
            Stage = "closing old copies";
            ui.Step("Closing any running copy...", 8);
            try { StopOldCopies(); } catch (Exception ex) { Note("Closing old copies", ex); }

            Stage = "creating the folder";
            ui.Step("Creating the folder...", 18);
            // Thrown rather than noted, so the form shows it as a failed setup.
            if (string.IsNullOrEmpty(dest)) throw new InvalidOperationException("The folder name is empty.");
            Directory.CreateDirectory(dest);

            Stage = "writing the program files";
            ui.Step("Writing the program files...", 32);
            string ps1 = Path.Combine(dest, "Quick Translate.ps1");
            string hostCs = Path.Combine(dest, "Quick Translate Host.cs");
            string launcher = Path.Combine(dest, "Start Quick Translate.bat");
            // Write failures are not caught here and end the install.
            WriteText(ps1, Res("UT.ps1"));
            WriteText(hostCs, Res("HostSource.txt"));
            WriteText(launcher, Res("Start.bat"));
            WriteText(Path.Combine(dest, "Uninstall Quick Translate.bat"), Res("Uninstall.bat"));

            Stage = "drawing the icon";
            ui.Step("Drawing the icon...", 46);
            string icon = Path.Combine(dest, "Quick Translate.ico");
            string exe = Path.Combine(dest, "Quick Translate.exe");
            bool haveIco = false;
            // Without an icon the exe is compiled without one and the shortcuts get no icon.
            try { IconMaker.WriteIco(icon); haveIco = true; } catch (Exception ex) { Note("Icon", ex); }

            Stage = "building the exe";
            ui.Step("Building Quick Translate.exe...", 62);
            bool haveExe = false;
            try
            {
                // Removing the old exe first means the File.Exists check after compiling only sees
                // this build.
                if (File.Exists(exe)) File.Delete(exe);
                string windir = Environment.GetEnvironmentVariable("windir");
                if (string.IsNullOrEmpty(windir)) windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                // The host source references PowerShell's assembly from the .NET 4 GAC; without it
                // no exe is built and the batch launcher is used.
                string psDll = Path.Combine(windir, @"Microsoft.NET\assembly\GAC_MSIL\System.Management.Automation\v4.0_3.0.0.0__31bf3856ad364e35\System.Management.Automation.dll");
                if (File.Exists(psDll))
                {
                    System.Collections.Generic.Dictionary<string, string> opts = new System.Collections.Generic.Dictionary<string, string>();
                    // Selects the .NET 4 C# compiler.
                    opts["CompilerVersion"] = "v4.0";
                    using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider(opts))
                    {
                        System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters();
                        cp.GenerateExecutable = true;
                        cp.OutputAssembly = exe;
                        cp.ReferencedAssemblies.Add("System.dll");
                        cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
                        cp.ReferencedAssemblies.Add("System.Core.dll");
                        cp.ReferencedAssemblies.Add(psDll);
                        // winexe gives a program with no console window; the icon path is quoted
                        // because it contains spaces.
                        cp.CompilerOptions = "/target:winexe" + (haveIco ? " /win32icon:\"" + icon + "\"" : "");
                        System.CodeDom.Compiler.CompilerResults res = provider.CompileAssemblyFromFile(cp, new string[] { hostCs });
                        // Counts as built only with no errors and the output file present.
                        haveExe = !res.Errors.HasErrors && File.Exists(exe);
                        // Only the first compiler error is kept, cut to one line.
                        if (!haveExe && res.Errors.HasErrors) Notes.Add("Exe build: " + FirstLine(res.Errors[0].ToString()));
                    }
                }
                else Notes.Add("Exe build: PowerShell assembly not found");
            }
            catch (Exception ex) { haveExe = false; Note("Exe build", ex); }

            Stage = "shortcuts";
            ui.Step("Updating shortcuts...", 80);
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string startup = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            try
            {
                // Shortcuts under earlier names are removed so only one remains; each delete
                // ignores its own error.
                string[] oldNames = new string[] {
                    Path.Combine(desktop, "English Translator.lnk"), Path.Combine(startup, "English Translator.lnk"),
                    Path.Combine(desktop, "Universal Translator.lnk"), Path.Combine(startup, "Universal Translator.lnk")
                };
                foreach (string o in oldNames) { try { if (File.Exists(o)) File.Delete(o); } catch { } }
            }
            catch (Exception ex) { Note("Old shortcuts", ex); }
            string lnkTarget = haveExe ? exe : launcher;
            string lnkIcon = haveIco ? icon : null;
            int style = haveExe ? 1 : 7;
            try { MakeShortcut(Path.Combine(desktop, "Quick Translate.lnk"), lnkTarget, dest, lnkIcon, style); } catch (Exception ex) { Note("Desktop shortcut", ex); }
            try
            {
                string startupShortcut = Path.Combine(startup, "Quick Translate.lnk");
                // With the option off, a startup shortcut from an earlier install is deleted.
                if (startWithWindows) MakeShortcut(startupShortcut, lnkTarget, dest, lnkIcon, style);
                else if (File.Exists(startupShortcut)) File.Delete(startupShortcut);
            }
            catch (Exception ex) { Note("Start with Windows", ex); }

            Stage = "registering in Windows";
            ui.Step("Adding to Installed apps...", 88);
            try { RegisterUninstall(dest, exe, icon, haveExe, haveIco); } catch (Exception ex) { Note("Installed apps entry", ex); }

            Stage = "starting the app";
            ui.Step("Starting Quick Translate...", 94);
            try
            {
                // Shell execute lets the same path start either the exe or the .bat launcher.
                ProcessStartInfo psi = new ProcessStartInfo(lnkTarget);
                psi.WorkingDirectory = dest;
                psi.UseShellExecute = true;
                if (!haveExe) psi.WindowStyle = ProcessWindowStyle.Minimized;
                Process.Start(psi);
            }
            catch (Exception ex) { Note("Starting the app", ex); }

            Stage = "finishing";
            ui.Step("Done", 100);
            // Leaves the bar at 100% for a moment before the form switches pages.
            Thread.Sleep(700);
            string summary = haveExe ? "Program: Quick Translate.exe" : "Program: plain launcher (no .exe could be built)";
            // The form shows the first line as the program line and any further lines as notes.
            if (Notes.Count > 0) summary += "\n" + string.Join("\n", Notes.ToArray());
            return summary;
        }
    }
}
