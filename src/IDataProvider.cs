/*
 * A source of catalog items that offers its items and worklist, search, path, version, logo,
 * manufacturer extraction and a preview forwarder.
 */
using System.Collections.Generic;

namespace ObjectBrowser
{
    public interface IDataProvider
    {
        IBrowsable GetBrowsable(int index);
        List<IItem> Items { get; }
        void Find(string pattern, bool searchCollections);
        string GetPath();
        string GetVersion();
        void ResetWorklist();
        void ExtractManufacturer();
        string GetLogoPath();
        int GetWorkListCount();
        PreviewRequestForwarder PreviewRequestForwarder { get; }
        System.Drawing.Image Logo { get; }
    }
}
