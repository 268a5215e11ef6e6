/*
 * Adds to the window settings the layer index and the current tile width and height that
 * TileSizeDialog displays and reports. Each defaults to -1.
 */
namespace Jalromex.UI
{
    public class TileSizeDialogInitData : WindowInitData
    {
        int mLayerIndex = -1;
        int mCurrentWidth = -1;
        int mCurrentHeight = -1;

        public int LayerIndex { get { return mLayerIndex; } set { mLayerIndex = value; } }
        public int CurrentWidth { get { return mCurrentWidth; } set { mCurrentWidth = value; } }
        public int CurrentHeight { get { return mCurrentHeight; } set { mCurrentHeight = value; } }
    }
}
