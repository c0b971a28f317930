/*
 * Something the browser can click; Clicked receives the form it acts on.
 */
using ObjectBrowser.UserInterface;

namespace ObjectBrowser
{
    public interface IBrowsable
    {
        void Clicked(BrowserForm f);
    }
}
