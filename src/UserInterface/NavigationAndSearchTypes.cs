using System;
using System.Windows.Forms;
using ObjectBrowser.Environment;

namespace ObjectBrowser.UserInterface
{
    /// <summary>
    /// Mode of the navigation panel
    /// </summary>
    public enum ObjectBrowserNavigationMode {
        /// <summary>
        /// The user can navigate to the next item
        /// </summary>
        SimpleArrows,
        /// <summary>
        /// The user can navigate to any item given its index
        /// </summary>
        Pager
    }

    /// <summary>
    /// A collection of common tasks browser can perform
    /// </summary>
    public interface ISearchBarSearcher {
        /// <summary>
        /// Called by the search bar with the user's pattern and whether to search models or
        /// collections.
        /// </summary>
        void SearchAmongItems(string pattern, SearchType type);
    }

    /// <summary>
    /// Type of search target
    /// </summary>
    public enum SearchType {
        /// <summary>
        /// Search item models.
        /// </summary>
        Models,
        /// <summary>
        /// Search collection names rather than models.
        /// </summary>
        Collections
    }

    /// <summary>
    /// Aid for enabling/disabling buttons
    /// </summary>
    public delegate void ButtonEnabler(bool enable);
}
