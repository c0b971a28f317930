using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using ObjectBrowser.UserInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObjectBrowser.Tests
{
    /// <summary>
    /// Drives modal windows the way a user would: each step runs on the UI thread from a timer
    /// inside the modal loop, and is retried until it returns true.
    /// </summary>
    internal static class Ui
    {
        private static readonly System.Collections.Concurrent.BlockingCollection<Action> _work =
            new System.Collections.Concurrent.BlockingCollection<Action>();

        static Ui()
        {
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                foreach (Action a in _work.GetConsumingEnumerable()) a();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs the action on the one thread that owns every window of the tests, as the host's
        /// windows all live on its own thread.
        /// </summary>
        public static void Run(Action action)
        {
            Exception error = null;
            using (var done = new System.Threading.ManualResetEventSlim())
            {
                _work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void Script(params Func<bool>[] steps)
        {
            Timer timer = new Timer { Interval = 100 };
            int step = 0, tries = 0;
            timer.Tick += (s, e) =>
            {
                // a step may open a modal window whose loop runs the next steps, so each step is
                // claimed before it runs and given back if it did not come true
                int current = step;
                if (current < steps.Length)
                {
                    step = current + 1;
                    if (steps[current]())
                        tries = 0;
                    else if (step == current + 1)
                        step = current;
                }
                if (++tries > 200)
                {
                    // a step that never came true, or a window that stayed open after the last
                    timer.Stop();
                    Failed = step < steps.Length ? "step " + step + " never came true" : "the window stayed open";
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        f.Close();
                }
                if (step == steps.Length && Application.OpenForms.Count == 0)
                    timer.Stop();
            };
            Failed = null;
            timer.Start();
        }

        /// <summary>Set when a script gave up; checked by the test after the window closed.</summary>
        public static string Failed;

        public static Func<bool> Do(Action a)
        {
            return () => { a(); return true; };
        }

        public static IEnumerable<T> All<T>(Control c) where T : Control
        {
            foreach (Control child in c.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (T t in All<T>(child)) yield return t;
            }
        }

        public static Form Window(string typeName)
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName);
        }

        /// <summary>The text of an open message box, or null; Mono keeps it in a private field.</summary>
        public static string Alert()
        {
            Form box = Window("MessageBoxForm");
            if (box == null) return null;
            return box.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box))
                .FirstOrDefault(t => !string.IsNullOrEmpty(t) && t != box.Text) ?? "";
        }

        public static void CloseAlert()
        {
            Window("MessageBoxForm").Close();
        }

        public static BrowserForm Browser()
        {
            return (BrowserForm)Window("BrowserForm");
        }

        /// <summary>The tiles a browser view shows, each by the lines of its text joined with '|'.</summary>
        public static string[] Tiles(ctrlObjectBrowser ob)
        {
            return All<ListView>(ob).Single().Items.Cast<ListViewItem>()
                .Select(i => string.Join("|", ((IItem)i.Tag).Properties.Select(p => p.Text))).ToArray();
        }

        public static string Header(ctrlObjectBrowser ob)
        {
            return All<Label>(ob).First().Text;
        }

        /// <summary>A click on the index-th tile of the view, as the list view reports it.</summary>
        public static void Click(ctrlObjectBrowser ob, int index)
        {
            ListView lv = All<ListView>(ob).Single();
            lv.SelectedItems.Clear();
            lv.Items[index].Selected = true;
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(lv, new object[] { EventArgs.Empty });
        }

        /// <summary>True once the form shows a browser view at that index that meets the condition.</summary>
        public static Func<bool> Shows(int browser, Func<ctrlObjectBrowser, bool> condition)
        {
            return () =>
            {
                BrowserForm f = Browser();
                if (f == null) return false;
                try { return condition(f.LayoutManager.BrowserAt(browser)); }
                catch (ArgumentOutOfRangeException) { return false; }
            };
        }
    }

    /// <summary>
    /// The host's exports (stubs/host/libadxhost.so) joined to this process's global scope, as the
    /// host program holds them, and what they print.
    /// </summary>
    internal static class HostExports
    {
        [DllImport("libdl.so.2")] private static extern IntPtr dlopen(string file, int mode);
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int open(string path, int flags, int mode);

        private static bool _loaded;

        public static void Load()
        {
            if (_loaded) return;
            string lib = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libadxhost.so");
            Assert.NotEqual(IntPtr.Zero, dlopen(lib, 2 | 0x100)); // RTLD_NOW | RTLD_GLOBAL
            _loaded = true;
        }

        /// <summary>Runs the action with the process's standard output sent to a file, and returns it.</summary>
        public static string Printed(Action action)
        {
            string file = Path.GetTempFileName();
            int saved = dup(1);
            int fd = open(file, 1 | 0x200, 420); // O_WRONLY | O_TRUNC
            dup2(fd, 1);
            close(fd);
            try { action(); }
            finally
            {
                dup2(saved, 1);
                close(saved);
            }
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }
    }

    /// <summary>
    /// The catalogue registrations that Query reads; the tests own them and start from none.
    /// </summary>
    internal static class Registration
    {
        public static void Clear()
        {
            using (RegistryKey software = Registry.LocalMachine.CreateSubKey("SOFTWARE"))
                software.DeleteSubKeyTree("DRAMETRO NEUE MEDIEN", false);
            using (RegistryKey software = Registry.CurrentUser.CreateSubKey("SOFTWARE"))
                software.DeleteSubKeyTree("GalvaRix", false);
        }
    }
}

namespace ObjectBrowser.Tests
{
    /// <summary>Working folders and the sample catalogues of the installer stand-in.</summary>
    internal static class Samples
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obtest-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir + "/";
        }

        /// <summary>Runs stubs/Catalogs' installer stand-in: writes and registers the catalogues.</summary>
        public static string Install(string folder = null, string extra = "")
        {
            folder = folder ?? NewFolder();
            string output = Mono("SampleCatalogs.exe", "\"" + folder + "\" " + extra);
            Assert.Contains("HKLM", output);
            return folder;
        }

        /// <summary>The DRAMETRO catalogue's registered path, as Query and ALDCSupport know it.</summary>
        public static string Drametro(string folder, string name = "NORDHOLZ")
        {
            return (folder + "DRAMETRO/" + name).Replace('/', '\\');
        }

        public static string Excel(string folder)
        {
            return folder + "XLS/Holzform/Holzform.xls";
        }

        /// <summary>Starts an exe of the test's output folder under mono, its input and output redirected.</summary>
        public static System.Diagnostics.Process Start(string exe, string args)
        {
            return System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
        }

        /// <summary>Runs an exe of the test's output folder under mono and returns what it printed.</summary>
        public static string Mono(string exe, string args)
        {
            using (var p = Start(exe, args))
            {
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(120000), exe + " did not end");
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }
    }
}
