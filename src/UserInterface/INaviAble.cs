namespace ObjectBrowser.UserInterface
{
    /// <summary>
    /// A control of the page navigator: a page label or a previous/next button.
    /// </summary>
    interface INaviAble
    {
    }
}
