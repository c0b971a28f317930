/*
 * Represents one collection of a Drametro manufacturer. Its properties are, in order, the
 * provider's root name, the collection name and the translated model count. A click extracts the
 * collection and shows the paged view. Property index 1 is the name, so GetName depends on this
 * order. For example, 12 models show as "12 " plus the translated word.
 */
namespace ObjectBrowser.DRAMETRO
{
    class DrametroCollection : Collection<DrametroManufacturer>
    {
        public DrametroCollection(DrametroManufacturer manufacturer, int collection_id, int numOfModels, string name)
            : base(manufacturer)
        {
            _collection_id = collection_id; _numOfModels = numOfModels;
            this.Properties.Add(new MajorPropertyData(this.DataProvider.GetRootName()));
            this.Properties.Add(new MinorPropertyData(name));
            this.Properties.Add(new MinorPropertyData(_numOfModels.ToString() + " " + _modelStr));
        }

        public override void Clicked(UserInterface.BrowserForm f)
        {
            this.DataProvider.ExtractCollection(_collection_id);
            f.ShowWithPagerNavigation();
        }

        public int CollectionID { get { return _collection_id; } }

        public override string GetID() { return _collection_id.ToString(); }
        public override string GetName() { return this.Properties[1].Text; }
        public override int GetElementCount() { return _numOfModels; }

        private int _collection_id, _numOfModels;

        /// <summary>
        /// Field initializers run before the constructor body, so the translated word is ready when
        /// the count text is built.
        /// </summary>
        private readonly string _modelStr = ArchlineXP.TranslateStringFromEngToNat("model");
    }
}
