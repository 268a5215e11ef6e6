using SdlDotNet.Core ;
using SdlDotNet.Input ;

using SdlDotNet.Graphics ;
using SdlDotNet.Graphics.Primitives ;

namespace Jalromex.UI.Legacy
{
    /// <summary>
    /// File list paired with a text entry box. Clicking a file copies its name into the box.
    /// </summary>
    public class FileDialog : FileList
    {
        private TextEntryDialog mTextEntryDialog = new TextEntryDialog( "file:", true, true, true ) ;

        public FileDialog( string path, string mask, GraphicBox box, Jalromex.Drawing.BitmapFont font, System.Drawing.Rectangle dimensions, string scrollBarFileName ) : base( path, mask, box, font, dimensions, scrollBarFileName )
        {
        }

        public override void Update()
        {
            base.Update() ;

            if ( mSelected != -1 )
            {
                // The text is the chosen file's whole name; opening a folder empties the box.
                mTextEntryDialog.Result = mResult ;
            }
        }

        public override void Draw()
        {
            base.Draw() ;

            // The entry box sits below the list with a two-border gap, is two text lines tall, and
            // matches the list width.
            mTextEntryDialog.Draw( mBackgroundBox, mFont, new System.Drawing.Rectangle( mDimensions.Left, mDimensions.Bottom + mBackgroundBox.Border * 2, mDimensions.Width, mFont.LineHeight * 2 + mBackgroundBox.Border ) ) ;
        }
    }    
}
