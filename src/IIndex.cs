namespace ObjectBrowser
{
    /// <summary>
    /// Key that identifies one model within its data provider.
    /// </summary>
    interface IIndex
    {
    }
}
