// Stand-in for the Excel catalogue installer (not product code): writes <root>/<Brand>/ with exactly
// one BIFF8 workbook (two sheets: header row, then one model per row), config.xml (read by
// Query.ProcessConfigFile into ExcelDbData), logo.jpg and the .3ds files the sheets name.
using System.Drawing;
using System.IO;
using System.Xml;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace SampleCatalogs
{
    static class ExcelSampleCatalog
    {
        public const string Brand = "Holzform";
        static readonly string[] Header = { "Name", "Code", "File", "Price", "Description" };

        // Name, Code, File, Price, Description (columns 0, 1, 2 are named in config.xml)
        static readonly object[][] Sofas =
        {
            new object[] { "Sofa Bergen", "HF-S01", "sofa_bergen.3ds", 899.0, "Dreisitzer, Stoff grau" },
            new object[] { "Sofa Malmö", "HF-S02", "sofa_malmoe.3ds", 1199.0, "Ecksofa mit Récamiere" },
            new object[] { "Sessel Oslo", "HF-S03", "sessel_oslo.3ds", 449.5, "Ohrensessel, Leder braun" },
        };

        static readonly object[][] Regale =
        {
            new object[] { "Regal Kiruna", "HF-R01", "regal_kiruna.3ds", 299.0, "Bücherregal, 5 Böden" },
            new object[] { "Regal Umeå", "HF-R02", "regal_umea.3ds", 349.0, "Wandregal Eiche" },
            new object[] { "Kommode Lund", "HF-R03", "kommode_lund.3ds", 399.0, "Kommode mit 4 Schubladen" },
        };

        /// <summary>Writes the brand folder under root and returns its path.</summary>
        public static string Write(string root)
        {
            string dir = Path.Combine(root, Brand);
            Directory.CreateDirectory(dir);

            var workbook = new HSSFWorkbook();
            AddSheet(workbook, "Sofas", Sofas);
            AddSheet(workbook, "Regale", Regale);
            using (var file = File.Create(Path.Combine(dir, Brand + ".xls")))
                workbook.Write(file);

            // Distinct box sizes, so every model file has different bytes.
            int n = 0;
            foreach (object[][] sheet in new[] { Sofas, Regale })
                foreach (object[] row in sheet)
                {
                    n++;
                    SampleFiles.Box3ds(Path.Combine(dir, (string)row[2]), (string)row[1], 1.0f + 0.1f * n, 0.8f + 0.05f * n, 0.5f + 0.02f * n);
                }

            string logo = Path.Combine(dir, "logo.jpg");
            SampleFiles.Jpeg(logo, 160, 80, Color.Beige, Color.Peru);
            WriteConfig(Path.Combine(dir, "config.xml"), Path.GetFullPath(logo));
            return dir;
        }

        static void AddSheet(HSSFWorkbook workbook, string name, object[][] rows)
        {
            ISheet sheet = workbook.CreateSheet(name);
            IRow header = sheet.CreateRow(0);
            for (int c = 0; c < Header.Length; c++)
                header.CreateCell(c).SetCellValue(Header[c]);
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    object v = rows[r][c];
                    if (v is double) row.CreateCell(c).SetCellValue((double)v);
                    else row.CreateCell(c).SetCellValue((string)v);
                }
            }
        }

        /// <summary>Element names are the public fields of ObjectBrowser.ExcelDbData.</summary>
        static void WriteConfig(string path, string logoPath)
        {
            var settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter w = XmlWriter.Create(path, settings))
            {
                w.WriteStartElement("ExcelDbData");
                w.WriteElementString("dbName", Brand);
                w.WriteElementString("logoImagePath", logoPath);
                w.WriteElementString("dataformat", "0");
                w.WriteElementString("columnCount", Header.Length.ToString());
                w.WriteElementString("modelNameColumnNum", "0");
                w.WriteElementString("modelCodeColumnNum", "1");
                w.WriteElementString("modelFileColumnNum", "2");
                w.WriteEndElement();
            }
        }
    }
}
