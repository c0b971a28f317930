/*
 * These tests check which registered catalogues Query loads and when it reports that they have
 * changed. They also check how an ExcelCatalog reads sheet rows against its configured columns,
 * how a DrametroManufacturer writes a model's VRML into its preview cache, and how
 * RecentModelHandler bounds its list. The constructor runs before every test: it clears all
 * registrations, installs a fresh sample folder and points the fixture's Browser at a "work/"
 * folder inside it. The helpers then register, copy or configure one catalogue at a time, so that
 * each test varies a single condition and reads back what Query or the catalogue object exposes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using ObjectBrowser.DRAMETRO;
using ObjectBrowser.EXCEL;
using ObjectBrowser.UserInterface;
using Xunit;

namespace ObjectBrowser.Tests
{
    /// <summary>
    /// The catalogue rules: which registered catalogues load, when they are
    /// reloaded, the Excel column settings, the VRML built from a DRAMETRO database, and the
    /// recent-model list.
    /// </summary>
    [Collection("host")]
    public class CatalogueTests
    {
        /// <summary>
        /// The registry path under HKEY_LOCAL_MACHINE where each catalogue gets a subkey named
        /// after it. The trailing backslash lets a key name be appended directly.
        /// </summary>
        private const string VersionKey = @"SOFTWARE\DRAMETRO NEUE MEDIEN\Version 2.0\";
        private readonly string _folder;

        /// <summary>
        /// Clear has to run before Install, because Install registers the sample catalogues and
        /// clearing afterwards would remove them again.
        /// </summary>
        public CatalogueTests(FirstRun host)
        {
            Registration.Clear();
            _folder = Samples.Install();
            host.Browser.SetWorkingDir(_folder + "work/");
        }

        /// <summary>
        /// CreateSubKey opens an existing key as well as creating a new one. Calling this again
        /// with the same key therefore overwrites the three values, which lets a test change only
        /// the version.
        /// </summary>
        private static void Register(string key, string path, string version = "1")
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(VersionKey + key))
            {
                k.SetValue("Herstellername", key);
                k.SetValue("Pfad", path);
                k.SetValue("Bestandsnummer", version);
            }
        }

        /// <summary>A copy of the sample DRAMETRO catalogue under another name, less one part.</summary>
        private string CopyWithout(string name, string part)
        {
            // The copy starts from the installed NORDHOLZ sample. Each file is renamed after the
            // new name, so the copy looks like a catalogue of its own, and MAT is created empty.
            string from = _folder + "DRAMETRO/NORDHOLZ/", to = _folder + "DRAMETRO/" + name + "/";
            Directory.CreateDirectory(to + "MAT");
            Directory.CreateDirectory(to + "MM");
            File.Copy(from + "NORDHOLZ_Geo.mdb", to + name + "_Geo.mdb");
            File.Copy(from + "NORDHOLZ_Var.mdb", to + name + "_Var.mdb");
            File.Copy(from + "MM/NORDHOLZ.jpg", to + "MM/" + name + ".jpg");
            // A part that ends in "/" names a folder, which is deleted with its contents. Any
            // other non-empty part names a single file. An empty part deletes nothing, which
            // leaves a complete copy.
            if (part.EndsWith("/")) Directory.Delete(to + part, true);
            else if (part != "") File.Delete(to + part);
            // This returns the backslash form of the copy's path, the form under which Query lists
            // a provider.
            return Samples.Drametro(_folder, name);
        }

        [Fact]
        public void OnlyCompleteDrametroFoldersLoad()
        {
            Register("WITHSLASH", CopyWithout("WITHSLASH", "") + "\\");
            Register("NOLOGO", CopyWithout("NOLOGO", "MM/NOLOGO.jpg"));
            Register("NOVAR", CopyWithout("NOVAR", "NOVAR_Var.mdb"));
            Register("NOMAT", CopyWithout("NOMAT", "MAT/"));
            // The bare name "NORDHOLZ" has no folder part.
            Register("NOSEPARATOR", "NORDHOLZ");

            Query query = new Query();

            // The three loaded catalogues are the installed NORDHOLZ, the installed Excel workbook
            // and the complete WITHSLASH copy. The copies missing their logo, their Var database
            // or their MAT folder are dropped, and so is the bare name.
            Assert.Equal(3, query.GetProviderCount());
            Assert.NotNull(query.FindProvider(Samples.Drametro(_folder)));
            // WITHSLASH is found under its path exactly as registered, including the trailing
            // backslash.
            Assert.NotNull(query.FindProvider(Samples.Drametro(_folder, "WITHSLASH") + "\\"));
            Assert.NotNull(query.FindProvider(Samples.Excel(_folder)));
        }

        [Fact]
        public void NewChangedOrRemovedDrametroCataloguesAreNoticed()
        {
            Query query = new Query();
            // With registrations untouched since the Query was built, the check reports nothing
            // new.
            Assert.False(query.CheckingForNewDatabases());

            Register("NORDHOLZ", Samples.Drametro(_folder), "2");
            Assert.True(query.CheckingForNewDatabases());
            // Setting the version back to "1" is reported as no change. A true result therefore
            // does not move the state that later checks compare against.
            Register("NORDHOLZ", Samples.Drametro(_folder), "1");
            Assert.False(query.CheckingForNewDatabases());

            // The "drametro2" install adds the SUEDSTERN catalogue, and a newly added catalogue is
            // noticed.
            Samples.Install(_folder, "drametro2");
            Assert.True(query.CheckingForNewDatabases());
            // Removing both registrations is noticed as well.
            Registry.LocalMachine.DeleteSubKeyTree(VersionKey + "NORDHOLZ");
            Registry.LocalMachine.DeleteSubKeyTree(VersionKey + "SUEDSTERN");
            Assert.True(query.CheckingForNewDatabases());
        }

        /// <summary>
        /// Builds a catalogue over the sample workbook with the name in column 0, the code in
        /// codeColumn and the file in column 2. The defaults are five columns and dataformat 0, and
        /// each test changes just one of these.
        /// </summary>
        private ExcelCatalog Excel(int columnCount = 5, int codeColumn = 1, int dataformat = 0)
        {
            return new ExcelCatalog(Samples.Excel(_folder), new ExcelDbData
            {
                dbName = "Holzform", logoImagePath = _folder + "XLS/Holzform/logo.jpg", dataformat = dataformat,
                columnCount = columnCount, modelNameColumnNum = 0, modelCodeColumnNum = codeColumn, modelFileColumnNum = 2,
            });
        }

        [Fact]
        public void ExcelModelsNeedTheColumnsTheConfigurationNames()
        {
            ExcelCatalog catalog = Excel();
            catalog.ExtractSheet("Sofas$");
            // With the default settings, the "Sofas$" sheet yields three models in the order of
            // its rows.
            Assert.Equal(new[] { "Sofa Bergen", "Sofa Malmö", "Sessel Oslo" }, catalog.Items.Cast<ExcelModel>().Select(m => m.Name));

            // A column count one below the default leaves the sheet with no models at all.
            ExcelCatalog fewerColumns = Excel(columnCount: 4);
            fewerColumns.ExtractSheet("Sofas$");
            Assert.Empty(fewerColumns.Items);

            // With five columns the indices run from 0 to 4, so a code column of 5 points outside
            // the row, and again no model is made.
            ExcelCatalog codeOutside = Excel(codeColumn: 5);
            codeOutside.ExtractSheet("Sofas$");
            Assert.Empty(codeOutside.Items);
        }

        [Fact]
        public void FoundExcelModelsKeepTheirRowOfTheSheet()
        {
            ExcelCatalog catalog = Excel();
            // The search for "Umeå" must match exactly one row, otherwise Single throws.
            catalog.Find("Umeå", false);
            ExcelModel found = catalog.Items.Cast<ExcelModel>().Single();
            Assert.Equal(1, found.Line);
            Assert.Equal("Regal Umeå", found.DataSheet.GetArrayOfValues()[0]);

            // each value under its own column's name, though Jet lists the columns by name
            ListView sheet = new ListView();
            // FillListView adds one item per column, with the column's name as its text and the
            // value in subitem 1. The first three items are compared as "name|value".
            found.DataSheet.FillListView(sheet, new Label());
            Assert.Equal(new[] { "Name|Regal Umeå", "Code|HF-R02", "File|regal_umea.3ds" },
                sheet.Items.Cast<ListViewItem>().Take(3).Select(i => i.Text + "|" + i.SubItems[1].Text));
        }

        [Fact]
        public void ARowThatFailsEndsItsListingButNotTheCatalogue()
        {
            Samples.Install(_folder, "drametro2");
            // The provider registered at the SUEDSTERN path is a DrametroManufacturer, which is
            // why the cast holds.
            DrametroManufacturer suedstern = (DrametroManufacturer)new Query().FindProvider(Samples.Drametro(_folder, "SUEDSTERN"));
            // no Info row: no version, yet the collections are counted
            Assert.Equal("", suedstern.DatabaseVersion);
            // a model without article number ends its collection, a nameless collection the brand
            suedstern.ExtractCollection(3);
            // After these three calls, Items hold the collection names followed by the models of
            // collection 1. Properties[1] carries each item's displayed name.
            suedstern.ExtractManufacturer();
            suedstern.ExtractCollection(1);
            Assert.Equal(new[] { "Bürostühle", "Schreibtische", "Hocker", "Drehstuhl Merkur", "Drehstuhl Venus", "Drehstuhl Mars" },
                suedstern.Items.Select(i => i.Properties[1].Text));
        }

        [Fact]
        public void SketchUpCataloguesGetTheirModelsFromTheHost()
        {
            // Load is guarded by a flag, so repeated calls load the library only once. Printed
            // captures what native code writes to standard output during the call.
            HostExports.Load();
            // With dataformat 1, building the data sheet for row 1 of "Regale$" passes that row's
            // file, regal_umea.3ds, to the AdxConvertSkpTo3DS export.
            string printed = HostExports.Printed(() => Excel(dataformat: 1).CreateDataSheet("Regale$", 1));
            Assert.Contains("AdxConvertSkpTo3DS", printed);
            Assert.Contains("regal_umea.3ds", printed);
        }

        /// <summary>The VRML that a model's data sheet builds, from the cache it is kept in.</summary>
        private string Vrml(DrametroManufacturer catalogue, int objectId)
        {
            // The data sheet has to be built first, because building it writes the VRML. The text
            // is read back from the preview directory, under a folder named after DatabaseVersion,
            // as "<objectId>.txt".
            Assert.NotNull(catalogue.CreateDataSheet(objectId));
            return Zip.GetFileAsString(Globals.ARGEPREVIEWDIR + catalogue.DatabaseVersion + "\\" + objectId + ".txt");
        }

        private static int Count(string text, string part)
        {
            // This counts non-overlapping occurrences: the characters removed, divided by the
            // length of part. For example, "USE Bein" (8 characters) occurring 3 times removes 24
            // characters, and 24 / 8 = 3. The part must not be empty, or the division fails.
            return (text.Length - text.Replace(part, "").Length) / part.Length;
        }

        [Fact]
        public void DrametroModelsBecomeVrmlWithSharedGeometryMaterialsAndTheObjectsTransform()
        {
            DrametroManufacturer nordholz = (DrametroManufacturer)new Query().FindProvider(Samples.Drametro(_folder));
            string chair = Vrml(nordholz, 1), wide = Vrml(nordholz, 16), turned = Vrml(nordholz, 17);

            Assert.StartsWith("#VRML V2.0 utf8\n", chair);
            // the leg geometry sits four times in the nested leg group: written once, then used
            Assert.Equal(1, Count(chair, "DEF Bein Shape"));
            // One DEF and three USE give the four legs.
            Assert.Equal(3, Count(chair, "USE Bein"));
            // The texture's url is the catalogue's MAT folder joined with the texture file,
            // followed by both repeat flags.
            Assert.Contains("url [ \"" + Path.Combine(Samples.Drametro(_folder), "MAT") + "\\eiche.jpg\" ]\n\nrepeatS TRUE\nrepeatT TRUE", chair);
            Assert.Contains("diffuseColor 0.8 0.6 0.4", chair);
            // Balanced bracket and brace counts serve as a coarse check of the VRML's structure.
            Assert.Equal(Count(chair, "["), Count(chair, "]"));
            Assert.Equal(Count(chair, "{"), Count(chair, "}"));

            // Object 16 wraps its groups in a Transform scaled 1.5 along x, and the matching
            // closers end the text.
            Assert.Contains("\nTransform { scale 1.5 1 1 children [\nGroup { children [\n", wide);
            Assert.EndsWith("\n] }\n]}\n", wide);
            // Object 17 is rotated 0.785398 radians about the y axis.
            Assert.Contains("\nTransform { rotation 0 1 0 0.785398 children [", turned);
            // no groups: no model
            Assert.Equal("", Vrml(nordholz, 18));
        }

        [Fact]
        public void RecentModelsKeepTheLastTen()
        {
            Query query = new Query();
            DrametroManufacturer nordholz = (DrametroManufacturer)query.FindProvider(Samples.Drametro(_folder));
            RecentModelHandler handler = new RecentModelHandler(query);
            // Models 1 to 11 are saved once each, and then model 11 is saved a second time.
            for (int id = 1; id <= 11; id++)
                handler.SaveRecentModel(new DrametroModel(nordholz, id, "Modell " + id, "NH-" + (1000 + id), 0.5));
            handler.SaveRecentModel(new DrametroModel(nordholz, 11, "Modell 11", "NH-1011", 0.5));

            string[] names = null;
            // The browser control is a window, so it is built on the shared UI thread.
            Ui.Run(() =>
            {
                ctrlObjectBrowser recent = new ctrlObjectBrowser(20, null, "");
                // A second handler reads the list back, so what the first handler saved has to
                // outlast that handler.
                new RecentModelHandler(query).LoadRecentModels(recent);
                recent.FinishAdding();
                names = Ui.Tiles(recent).Select(t => t.Split('|')[1]).ToArray();
            });
            // Only ten remain, models 2 to 11 in saving order. The oldest model is dropped, and
            // saving model 11 again does not list it twice.
            Assert.Equal(Enumerable.Range(2, 10).Select(i => "Modell " + i), names);
        }
    }
}
