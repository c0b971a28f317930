/*
 * A browsable, previewable model with a data sheet and a host-facing name, which can be loaded
 * into ARCHline.
 */
using System.Windows.Forms;
using ObjectBrowser.AccutransDll;
using ObjectBrowser.UserInterface;


namespace ObjectBrowser
{
    public interface IModel : IBrowsable, IHasPreview
    {
        ItemDataSheet DataSheet { get; }
        string GetModelNameForArchline();
        void LoadToARCHLine(string extraData);
    }
}
