/*
 * Contract for items that can export themselves to 3ds.
 */
using ObjectBrowser.AccutransDll;

namespace ObjectBrowser
{
    public interface CanBePositionedInArchline
    {
        void ExportTo3ds();
    }
}
