/*
 * An item with a bitmap preview that can prepare model data, request a preview normally or
 * immediately, and report its bitmap and 3ds paths.
 */
using ObjectBrowser.AccutransDll;

namespace ObjectBrowser
{
    public interface IHasPreview
    {
        void SignPreviewGenerated();
        bool PreviewExists { get; }
        ModelData ModelData { get; }
        bool PrepareModelData();
        void RequestPreview();
        void RequestPreviewImmediately();
        string BitmapPath { get; }
        string Model3dsPath { get; }
    }
}
