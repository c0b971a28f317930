/*
 * A cursor-style contract for the host's design center: sessions, queries, listings of providers,
 * collections and find results, and placing an object. Callers fill a list first, then call
 * ResetItemCounter, then read each entry with the GetNext getters, calling IncItemCounter between
 * entries.
 */
namespace ObjectBrowser
{
    public interface IALDCSupport
    {
        void StartSession(); // to start session
        void StopSession(); // to stop the session

        void ExecuteQuery(string querystring, bool searchCollections); // to exec the query

        string GetNextDataProviderLogo();
        string GetNextDataProviderPath();

        int GetProviderCount();
        void IncItemCounter();
        void ResetItemCounter();

        void ExtractManufacturer(string path);
        int GetCollectionCountFromManufacturer();
        string GetNextCollectionNameFromManufacturer();
        string GetNextCollectionIDFromManufacturer();

        void Find(string pattern);
        int GetFindResultCount();
        string GetNextFindResultDataProvider();
        string[] GetNextFindResultDataSheet();
        string GetNextFindResultDefaultLogo();
        string GetNextFindResultName();
        string GetNextFindResultPreview();
        string GetNextFindResultID();
        void ExtractCollection(string manufacturer, string id);

        void DownloadObjectIntoArchLine(string manufacturer, string objectID);

    }
}
