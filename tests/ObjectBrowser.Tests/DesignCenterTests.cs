/*
 * These tests run Host.exe under mono as a separate process, send it one text command per line on
 * standard input, and check the lines it prints for providers, collections, search results,
 * previews and placement. Output arrives on another thread and is appended to a buffer under a
 * lock. Give records the buffer length before sending, so that each answer holds only what was
 * printed after its command. Each test clears the registrations, installs the samples except in
 * the no-catalogue test, sends "start" first and "stop" before "quit", and expects exit code 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace ObjectBrowser.Tests
{
    /// <summary>
    /// The host stand-in makes the design center's calls on ALDCSupport, in its own process, and
    /// prints what comes back.
    /// </summary>
    [Collection("host")]
    public class DesignCenterTests
    {
        /// <summary>The host stand-in, given commands one at a time.</summary>
        private sealed class DesignCenter : IDisposable
        {
            /// <summary>
            /// The host process. Dispose kills it if it is still running.
            /// </summary>
            private readonly Process _host;
            /// <summary>
            /// The buffer is written from the output event and read by the test thread, which is
            /// why both sides take the lock.
            /// </summary>
            private readonly StringBuilder _printed = new StringBuilder();

            public DesignCenter(string workingDir)
            {
                // The working folder is quoted, so a path containing spaces arrives as one
                // argument.
                _host = Samples.Start("Host.exe", "\"" + workingDir + "\"");
                _host.OutputDataReceived += (s, e) => { lock (_printed) _printed.AppendLine(e.Data); };
                // Reading only starts here, after the handler is attached, so no line is missed by
                // the handler.
                _host.BeginOutputReadLine();
            }

            public string Printed { get { lock (_printed) return _printed.ToString(); } }

            /// <summary>Gives a command and waits until the host has printed the text.</summary>
            public string Give(string command, string until = "ok")
            {
                // Only text printed after this offset can satisfy the wait, so earlier output
                // cannot end it early.
                int from = Printed.Length;
                _host.StandardInput.WriteLine(command);
                // The loop polls every 100 ms for at most 600 tries, about a minute. After that,
                // the assert below fails and shows what was printed.
                for (int i = 0; i < 600 && !Printed.Substring(from).Contains(until); i++)
                    Thread.Sleep(100);
                // The answer runs to the end of the buffer, so anything printed after the expected
                // text is included too.
                string answer = Printed.Substring(from);
                Assert.Contains(until, answer);
                return answer;
            }

            /// <summary>Waits until the host has printed the text, whenever it did.</summary>
            public void WaitFor(string text)
            {
                // This searches the whole buffer, so text printed before the call also counts. It
                // suits callbacks that may arrive after a command's answer.
                for (int i = 0; i < 600 && !Printed.Contains(text); i++)
                    Thread.Sleep(100);
                Assert.Contains(text, Printed);
            }

            public int Quit()
            {
                _host.StandardInput.WriteLine("quit");
                // The host gets 60 seconds to exit after "quit".
                Assert.True(_host.WaitForExit(60000), "the host did not end");
                return _host.ExitCode;
            }

            public void Dispose()
            {
                // Calling Kill on a process that has already exited throws, hence the check.
                if (!_host.HasExited) _host.Kill();
                _host.Dispose();
            }
        }

        /// <summary>
        /// Registrations are cleared before the samples are installed, and the host then starts in
        /// the folder's "dc/" subfolder.
        /// </summary>
        private static string Session(out DesignCenter dc)
        {
            Registration.Clear();
            string folder = Samples.Install();
            dc = new DesignCenter(folder + "dc/");
            return folder;
        }

        [Fact]
        public void ProvidersAndTheirCollectionsAreListed()
        {
            DesignCenter dc;
            string folder = Session(out dc);
            using (dc)
            {
                string drametro = Samples.Drametro(folder), excel = Samples.Excel(folder);
                dc.Give("start");
                string providers = dc.Give("providers");
                string manufacturer = dc.Give("manufacturer " + drametro);
                string sheets = dc.Give("manufacturer " + excel);
                // A collection is addressed as "<provider path>|<collection id>".
                string tables = dc.Give("collection " + drametro + "|2");
                dc.Give("stop");
                Assert.Equal(0, dc.Quit());

                Assert.Contains("providers: 2", providers);
                // The Excel provider is listed at index 0, before the DRAMETRO one. Its logo path
                // comes from the catalogue's settings.
                Assert.Contains("provider 0: logo=" + folder + "XLS/Holzform/logo.jpg path=" + excel, providers);
                // The DRAMETRO logo is the catalogue path with \MM\<name>.jpg appended.
                Assert.Contains("provider 1: logo=" + drametro + "\\MM\\NORDHOLZ.jpg path=" + drametro, providers);
                Assert.Contains("collections: 3", manufacturer);
                // DRAMETRO collections have numeric ids, while an Excel collection's id is its
                // sheet name.
                Assert.Contains("collection 0: name=Stühle id=1", manufacturer);
                Assert.Contains("collection 2: name=Schränke id=3", manufacturer);
                Assert.Contains("collection 1: name=Sofas$ id=Sofas$", sheets);
                Assert.Contains("results: 3", tables);
                Assert.Contains("name=Couchtisch Luna", tables);
            }
        }

        [Fact]
        public void FoundModelsGetPreviewsForTheHostAndArePlaced()
        {
            DesignCenter dc;
            string folder = Session(out dc);
            using (dc)
            {
                string drametro = Samples.Drametro(folder);
                dc.Give("start");
                string found = dc.Give("find Orion");
                // The preview path is the text after " preview=" up to the next space, so it must
                // not contain a space itself.
                string preview = found.Split(new[] { " preview=" }, StringSplitOptions.None)[1].Split(' ')[0];
                // The callback that hands over the preview may come after the find answer, so
                // WaitFor searches all the output.
                dc.WaitFor("AdxRefreshPreviewInDC: \"" + preview + "\"");
                // handed to the host, the preview stays until the design center lets it go
                Assert.True(File.Exists(preview), preview);
                // Placing a model ends with AdxPositObject rather than "ok", so the wait looks for
                // that export's output instead.
                string placed = dc.Give("download " + drametro + "|21", "AdxPositObject");
                // "*" matches every model.
                string all = dc.Give("find *");
                dc.Give("stop");
                Assert.Equal(0, dc.Quit());

                Assert.Contains("results: 1", found);
                // every valid model once, whatever its collection
                Assert.Contains("results: 20", all);
                Assert.Contains("result 0: name=Wandregal Orion id=21 provider=" + drametro + " logo=" + drametro + "\\MM\\NORDHOLZ.jpg", found);
                Assert.Contains("datasheet=Nordholz | Schränke | NH-1021 | 0.75 m", found);
                Assert.Contains("name=\"Wandregal Orion\" code=\"NH-1021\" description=\"Schränke\" value=\"Nordholz\" relheight=0.75 exists=yes", placed);
            }
        }

        [Fact]
        public void WithoutCataloguesNothingIsFound()
        {
            // No samples are installed here, and the host starts in an empty folder.
            Registration.Clear();
            using (DesignCenter dc = new DesignCenter(Samples.NewFolder()))
            {
                dc.Give("start");
                Assert.Contains("providers: 0", dc.Give("providers"));
                Assert.Contains("results: 0", dc.Give("find Alpha"));
                // An unknown provider path yields a collection count of -1 rather than 0.
                Assert.Contains("collections: -1", dc.Give("manufacturer nowhere"));
                dc.Give("stop");
                Assert.Equal(0, dc.Quit());
            }
        }
    }
}
