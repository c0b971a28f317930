/*
 * Represents a catalog model addressed by an OliIndex. It resolves its library file under
 * OliCatalog.BasePath and keeps a preview directory per index under Globals.OLIPREVIEWDIR. Its
 * data sheet is built from a 3DS file: a cached copy is used when present, otherwise the library
 * object is converted through ArchlineXP and the result copied into the cache when possible.
 */
using ObjectBrowser.AccutransDll;
using System;

namespace ObjectBrowser.OLI
{
    class OliModel : Model<OliCatalog>
    {
        public enum Type
        {
            Window = 0x4157494E,
            Door = 0x41444F52,
            Object = 0x414F424A,
            Profile = 0x41505246,
            Group = 0x41475250,
        }

        private OliIndex _Index;
        private string _strVisibleName;


        public OliIndex Index
        {
            get
            {
                return _Index;
            }
        }
        public OliModel(OliCatalog catalog, string strPath, int nTimeID)
            : base(catalog)
        {
            _Index = new OliIndex();
            _Index.Path = strPath;
            _Index.TimeID = nTimeID;
        }

        public string VisibleName
        {
            get
            {
                return _strVisibleName;
            }
            set
            {
                // The stored name is the translated text, not the assigned value, so reading it
                // back gives the ArchlineXP translation.
                _strVisibleName = ArchlineXP.TranslateStringFromEngToNat(value, 0);
            }
        }
        public string FullPath
        {
            get
            {
                // BasePath is read from the OliCatalog class, so every model of every catalog
                // shares the same base.
                return OliCatalog.BasePath + '\\' + _Index.Path;
            }
        }
        protected override string PreviewPath
        {
            get
            {
                // For Path lib\win and TimeID 3 this ends in lib\win\3. CreatePathIfNeed cuts off
                // the last segment, so only the lib\win part is created here, not the 3 folder
                // itself.
                string strPreviewDir = Globals.OLIPREVIEWDIR + Index.Path + '\\' + Index.TimeID.ToString();
                System.IO.PathExt.CreatePathIfNeed(strPreviewDir);
                return strPreviewDir;
            }
        }

        public string ExtractModel()
        {
            return ObjectBrowser.ArchlineXP.ConvertObjectTo3DS(FullPath, _Index.TimeID);
        }

        protected override ItemDataSheet CreateDataSheet()
        {
            ItemDataSheet thedatasheet = new ItemDataSheet();

            IHasPreview item = this;

            // get model path of the item. if the item has a model in library, get model path
            string strModelPath = null;
            // An existing, non-empty cached 3DS path is used as it is, and no conversion runs.
            if (item.Model3dsPath.Length > 0 && System.IO.File.Exists(Model3dsPath))
            {
                strModelPath = Model3dsPath;
            }
            else
            {
                strModelPath = ObjectBrowser.ArchlineXP.ConvertObjectTo3DS(FullPath, _Index.TimeID);
                try
                {
                    // The converted file is copied into the cache only when CreatePathIfNeed
                    // returns true, that is, when the cache directory did not exist and was just
                    // made. If the directory already exists, or the copy throws, the converted
                    // file is used from where the converter put it.
                    if (strModelPath.Length > 0 && System.IO.File.Exists(strModelPath) && System.IO.PathExt.CreatePathIfNeed(Model3dsPath))
                    {
                        System.IO.File.Copy(strModelPath, Model3dsPath);
                        strModelPath = Model3dsPath;
                    }
                }
                catch (Exception)
                {
                }
            }

            // load model
            thedatasheet.AccutransModelData = new FileModelData(strModelPath, InType._3DSTUDIO);

            // return datasheet
            return thedatasheet;
        }

        #region Useless stuff needed by Abstract Model class
        public override string GetModelNameForArchline()
        {
            return "";
        }

        public override void LoadToARCHLine(string extraData)
        {
        }
        #endregion
    }
}
