/*
 * Describes one model row of an Excel catalog sheet, keeping its line, sheet name, name, code and
 * model file. It builds its data sheet from the catalog by sheet and line. It places the model
 * file into ARCHline through ArchlineXP.PositObject.
 */
using System.IO;
using System.Xml.Serialization;

namespace ObjectBrowser.EXCEL
{
    class ExcelModel : Model<ExcelCatalog>
    {
        public ExcelModel(ExcelCatalog catalog, int line, string sheetname, string name, string codice, string modelFile) :
            base(catalog)
        {
            _line = line; _parentSheetname = sheetname; _name = name; _codice = codice;
            _modelfile = modelFile;

            this.Properties.Add(new MajorPropertyData(name));
            this.Properties.Add(new MinorPropertyData(this.DataProvider.GetShortName()));
            this.Properties.Add(new MinorPropertyData(codice));
        }

        protected override string PreviewPath
        {
            // For sheet "Chairs" and code "C01" this is the working directory plus
            // EPR\Chairs\C01\, with a trailing separator.
            get { return Globals.EXCELPREVIEWDIR + _parentSheetname + "\\" + _codice + "\\"; }
        }

        public int Line { get { return _line; } }
        public string SheetName { get { return _parentSheetname; } }
        public string ID { get { return _codice; } }
        public string Name { get { return _name; } }
        public string ModelFile { get { return _modelfile; } }

        protected override ItemDataSheet CreateDataSheet()
        {
            return this.DataProvider.CreateDataSheet(_parentSheetname, _line);
        }

        public override string GetModelNameForArchline()
        {
            return this._name;
        }

        public override void LoadToARCHLine(string extraData)
        {
            // Nothing is loaded when there is no data sheet or it carries no Accutrans model data.
            if (this.DataSheet == null || this.DataSheet.AccutransModelData == null) { return; }

            // The model file name is resolved against the catalog file's folder. For example, a
            // catalog in folder X with model file "a.3ds" gives X\a.3ds.
            string modelfile = Path.GetDirectoryName( (this.DataProvider.GetPath()) );
            modelfile += "\\" + _modelfile;
            // A model file that does not exist ends the call silently.
            if (File.Exists(modelfile) == false) { return; }

            // The name serves as both model name and description. The catalog short name is passed
            // as the value, and the relative height is 0.
            ArchlineXP.PositObject(
                modelfile,
                this._name,
                this._codice,
                this._name,
                this.DataProvider.GetShortName(),
                0
                );
        }

        private int _line = 0;
        private string _parentSheetname;
        private string _name;
        private string _codice;
        private string _modelfile;
    }
}
