/*
 * Represents one catalog row as a browser model. It keeps the row's sheet, position, code, name
 * and model file, and shows the name, "Bralara" and the code as properties. Its data sheet is
 * built only when requested, by having the catalog reread the row at its stored position.
 */
using System;
using System.Windows.Forms;

namespace ObjectBrowser.BRALARA
{
    class BralaraModel : Model<BralaraCatalog>
    {
        BralaraIndex _Index;
        public BralaraIndex Index { get { return _Index; } }
        int _line;
        string _parentSheetname;
        string _name;
        string _codice;
        string _modelfile;

        public BralaraModel(BralaraCatalog catalog, int line, string sheetname, string name, string codice, string modelFile)
            : base(catalog)
        {
            _Index = new BralaraIndex();
            _Index.SheetName = sheetname;
            _Index.ID = codice;

            // The zero-based data-row position that CreateDataSheet uses to reach this row again.
            _line = line;
            _parentSheetname = sheetname;
            _name = name;
            _codice = codice;
            _modelfile = modelFile;

            Properties.Add(new MajorPropertyData(name));
            Properties.Add(new MinorPropertyData("Bralara"));
            Properties.Add(new MinorPropertyData(codice));
        }
        protected override string PreviewPath
        {
            // Sheet "Chairs$" and code "C12" give BRALARAPREVIEWDIR + "Chairs$\C12\", always
            // ending in a separator.
            get { return Globals.BRALARAPREVIEWDIR + _parentSheetname + "\\" + _codice + "\\"; }

        }
        public int Line
        {
            get { return _line; }
        }
        public string SheetName
        {
            get { return _parentSheetname; }
        }
        public string ID
        {
            get { return _codice; }
        }
        public string Name
        {
            get { return _name; }
        }
        public string ModelFile
        {
            get { return _modelfile; }
        }


        protected override ItemDataSheet CreateDataSheet()
        {
            // Rereads the workbook row on every call; no values are cached in this model.
            ItemDataSheet props = DataProvider.CreateDataSheet(_parentSheetname, _line);
            return props;
        }
        public override string GetModelNameForArchline()
        {
            return _name;
        }

        public override void LoadToARCHLine(string extraData)
        {
        }

    }
}
