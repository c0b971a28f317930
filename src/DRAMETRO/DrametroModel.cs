/*
 * Wraps one DRAMETRO catalogue row as a browsable model: the constructor stores its fields and
 * adds three display properties, the data sheet and preview folder come from the provider and the
 * object id, and LoadToARCHLine exports the scene held by the preview panel's viewer to 3DS and
 * places it in ARCHLine.
 */
using System;
using CommonUtils;
using ObjectBrowser.AccutransDll;
using ObjectBrowser.UserInterface;


namespace ObjectBrowser.DRAMETRO
{
    using Model = Model<DrametroManufacturer>;

    /// <summary>
    /// Catalogue entry of the DRAMETRO database, identified by its object id.
    /// </summary>
    internal class DrametroModel : Model
    {
        #region attributes
        private int _object_id;
        private string _artikelnummer;
        private string _bezeichung;
        private double _einbauhoehe;

        public int ObjectID { get { return _object_id; } }
        public string Name { get { return _bezeichung; } }
        public string ID { get { return _artikelnummer; } }
        public double Height { get { return _einbauhoehe; } }
        #endregion
        #region methods
        public DrametroModel(DrametroManufacturer manufacturer, int object_id, string bezeichung, string artikelnummer, double einbauhoehe) :
            base(manufacturer)
        {
            _object_id = object_id;
            _bezeichung = bezeichung;
            _artikelnummer = artikelnummer;
            _einbauhoehe = einbauhoehe;

            // Display order is root name, name, article number; Item.AddToListView turns them into
            // tooltip lines in this order.
            this.Properties.Add(new MajorPropertyData(DataProvider.GetRootName()));
            this.Properties.Add(new MinorPropertyData(_bezeichung));
            this.Properties.Add(new RemarkPropertyData(_artikelnummer));
        }

        protected override string PreviewPath
        {
            get
            {
                // ARGEPREVIEWDIR + database version + "\" + object id, e.g. id 123 ends in "\123";
                // Model appends .jpg or .3ds to it.
                var path = Globals.ARGEPREVIEWDIR + DataProvider.DatabaseVersion + "\\" + this._object_id.ToString();
                System.IO.PathExt.CreatePathIfNeed(path);
                return path;
            }
        }

        protected override ItemDataSheet CreateDataSheet()
        {
            return DataProvider.CreateDataSheet(this._object_id);
        }

        public override string GetModelNameForArchline()
        {
            return this._bezeichung;
        }

        public override void LoadToARCHLine(string extraData)
        {
            // A missing data sheet or model data, a failed export or missing values each end the
            // call without placing anything.
            if (DataSheet == null || DataSheet.AccutransModelData == null)
                return;

            string[] filesForExport = DataSheet.AccutransModelData.ExternalFiles;

            string path3ds =
                ModelPreviewPanel._model3dViewer.ExportTo3ds(Convert.ToString(this._object_id), filesForExport);

            if (path3ds == null)
                return;

            string[] data = DataSheet.GetArrayOfValues();

            if (data == null)
                return;

            // A non-empty extraData replaces the fourth value, which is parsed as the double
            // argument, so the values array needs at least four entries.
            if (extraData.Length > 0)
            {
                data[3] = extraData;
            }

            ArchlineXP.PositObject(path3ds,
                    this.GetModelNameForArchline(),
                    data[2],
                    data[1],
                    data[0],
                    data[3].ToDouble());
        }

        #endregion
    }
}
