using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace UniversalTranslatorSetup
{
    /// <summary>
    /// Drives the setup as Program.Main starts it: its controls are clicked and what its visible
    /// controls say is read back. Windows Forms needs a display (DISPLAY set to an Xvfb display
    /// under Mono).
    /// </summary>
    public class SetupTests
    {
        [Fact]
        public void WelcomeLeadsToTheOptionsAndBack()
        {
            using (SetupForm f = Open())
            {
                Assert.Contains("Free. No account. No keys.", Seen(f));
                Assert.True(All(f).OfType<IconBox>().First().Visible);
                // No Windows 11 corner preference here, so the window gets its rounded region.
                Assert.NotNull(f.Region);

                Click(f, "Continue");
                Assert.Contains("Where should it go?", Seen(f));
                string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                Assert.Equal(Path.Combine(documents, "Quick Translate"), All(f).OfType<PathField>().First().Text);
                Switch auto = All(f).OfType<Switch>().First();
                Click(auto);
                Assert.False(auto.On);

                Click(f, "Back");
                Assert.Contains("Free. No account. No keys.", Seen(f));
            }
        }

        [Fact]
        public void InstallWritesTheAppRegistersItAndShowsTheSummary()
        {
            string root = Path.Combine(Path.GetTempPath(), "qt-test-" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(root, "Quick Translate");
            try
            {
                using (SetupForm f = Open())
                {
                    Click(f, "Continue");
                    All(f).OfType<PathField>().First().Text = dir;
                    Click(All(f).OfType<Switch>().First());
                    Click(f, "Install");

                    // Closing is refused while installing: the close dot, and Close (Alt+F4).
                    Click(All(f).First(c => c.GetType().Name == "CloseDot"));
                    f.Close();
                    Assert.True(f.Visible);

                    HashSet<string> percents = new HashSet<string>();
                    Until(f, "All set", delegate { foreach (string l in Seen(f).Split('\n')) if (l.EndsWith("%")) percents.Add(l); });
                    Assert.True(percents.Count > 5, "the percent label followed the bar: " + string.Join(" ", percents));
                    string seen = Seen(f);
                    // This machine can't build the exe, make shortcuts or start a .bat: those are notes.
                    Assert.Contains("Installed, but some steps need a look", seen);
                    Assert.Contains("Program: plain launcher (no .exe could be built)   |   Start with Windows: off", seen);

                    foreach (string name in new string[] { "Quick Translate.ps1", "Quick Translate Host.cs", "Start Quick Translate.bat", "Uninstall Quick Translate.bat" })
                    {
                        byte[] bytes = File.ReadAllBytes(Path.Combine(dir, name));
                        string text = Encoding.UTF8.GetString(bytes);
                        Assert.NotEqual(0xEF, bytes[0]);
                        Assert.Equal(text.Split('\n').Length, text.Split(new string[] { "\r\n" }, StringSplitOptions.None).Length);
                        Assert.DoesNotContain("\r\r", text);
                    }
                    string ico = Path.Combine(dir, "Quick Translate.ico");
                    using (Icon icon = new Icon(ico, 32, 32))
                        Assert.Equal(32, icon.Width);
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\QuickTranslate"))
                    {
                        Assert.Equal("\"" + Path.Combine(dir, "Uninstall Quick Translate.bat") + "\"", k.GetValue("UninstallString"));
                        Assert.Equal(ico, k.GetValue("DisplayIcon"));
                    }

                    Click(f, "Finish");
                    Assert.True(f.IsDisposed);
                }
            }
            finally
            {
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AnEmptyFolderNameEndsTheSetupWithTheStepAndTheError()
        {
            using (SetupForm f = Open())
            {
                Click(f, "Continue");
                All(f).OfType<PathField>().First().Text = "";
                Click(f, "Install");
                Until(f, "Setup could not finish", delegate { });
                string seen = Seen(f);
                Assert.Contains("Step: creating the folder\nInvalidOperationException: The folder name is empty.\n", seen);
                Assert.DoesNotContain("Open folder", seen);
            }
        }

        [Fact]
        public void NotesKeepOnlyTheFirstLineOfAMessage()
        {
            Assert.Equal("Access denied", Installer.FirstLine("Access denied\r\nat somewhere"));
            Assert.Equal("Access denied", Installer.FirstLine("Access denied\nat somewhere"));
            Assert.Equal("", Installer.FirstLine(null));
        }

        static SetupForm Open()
        {
            SetupForm f = new SetupForm();
            f.Show();
            Application.DoEvents();
            return f;
        }

        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control k in All(c))
                    yield return k;
            }
        }

        /// <summary>
        /// The texts of the visible controls, one a line.
        /// </summary>
        static string Seen(Form f)
        {
            return string.Join("\n", All(f).Where(c => c.Visible && c.Text != "").Select(c => c.Text));
        }

        /// <summary>
        /// A click as the control gets it from the mouse: OnClick, which raises Click.
        /// </summary>
        static void Click(Control c)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        static void Click(Form f, string text)
        {
            Click(All(f).First(c => c.Visible && c.Text == text));
        }

        /// <summary>
        /// Runs the form's messages until a visible control says text, calling each on the way.
        /// </summary>
        static void Until(Form f, string text, Action each)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!Seen(f).Contains(text))
            {
                Assert.True(DateTime.Now < end, "timed out waiting for \"" + text + "\"");
                Application.DoEvents();
                each();
                Thread.Sleep(10);
            }
        }
    }
}
