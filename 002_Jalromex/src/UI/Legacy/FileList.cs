using System ;
using System.Collections.Generic ;
using System.IO ;
using System.Drawing ;

using SdlDotNet.Core ;
using SdlDotNet.Input ;

using SdlDotNet.Graphics ;
using SdlDotNet.Graphics.Primitives ;

using Jalromex.Drawing ;

namespace Jalromex.UI.Legacy
{
    /// <summary>
    /// Scrollable list of the folders and files under a path inside the data folder. Folders come
    /// first, then files. A folder entry opens that folder; a file entry sets Result.
    /// </summary>
    public class FileList
    {
        // Filled by Populate()
        protected string[]      mFileList ;
        protected string[]      mDirectoryList ;
        protected string        mTitle ;

        // Filled by BuildDisplayList()
        protected string[]      mDisplayList ;
        protected Color[]       mDisplayListColors ;

        protected string        mResult ;

        // Typesetting
        protected int           mListSpacing { get { return mFont.LineHeight + 2 ; } }
        protected int           mHeaderSize  { get { return mListSpacing + 4 ; } }
        protected int           mFooterSize  = 4 ;

        // Drawing extents
        protected GraphicBox    mBackgroundBox ;
        protected BitmapFont    mFont ;
        protected Rectangle     mDimensions ;

        protected string        mPath ;
        protected string        mMask ;

        protected ScrollBarY    mScrollBarY ;

        protected int           mHighlight = -1 ;
        protected int           mSelected  = -1 ;

        protected bool          mDebounce ;

        /// <summary>
        /// True once a file entry has been clicked. Populate resets it to false, so moving to
        /// another folder clears any earlier choice.
        /// </summary>
        public bool             Finished { get { return ( mResult != null ) ; } }
        /// <summary>
        /// The chosen file is given relative to the data folder, joined with a slash. For
        /// example, a path of "maps" and a pick of "a.txt" give "maps/a.txt".
        /// </summary>
        public string           Result { get { return String.Format( "{0}/{1}", mPath, mResult ) ;} }

        public FileList( string path, string mask, GraphicBox box, BitmapFont font, Rectangle dimensions, string scrollBarFileName )
        {

            mPath              = path ;
            mMask              = mask ;
            mBackgroundBox     = box ;
            mFont              = font ;
            mDimensions        = dimensions ;

            // Runs before the scroll bar is built, because the bar's position and height come from
            // the clamped size.
            CheckDimensions() ;
            
            mScrollBarY = new ScrollBarY(
                scrollBarFileName,
                mDimensions.X + mDimensions.Width - 16,
                mDimensions.Y + mHeaderSize,
                mDimensions.Height - mHeaderSize - mFooterSize,
                0 ) ;

            // If Populate throws, for example on a missing folder, the list shows one red error
            // entry instead of the exception escaping the constructor.
            try
            {
                Populate( mPath, mMask ) ;
            }
            catch ( Exception e )
            {
                mFileList = new string[1] ;
                mFileList[0] = "ERROR: " + e.Message ;

                mDirectoryList = new string[1] ;
                mDirectoryList[0] = "ERROR" ;

                // Display and file arrays are the same object here. The entry is red, so a click
                // on it neither opens a folder nor chooses a file.
                mDisplayList = mFileList ;

                mDisplayListColors = new Color[1] ;
                mDisplayListColors[0] = Color.Red ;
            }
        }

        public virtual void Update()
        {
            // A held button only counts as one click. The debounce clears only after the button
            // has been released.
            if ( !Mouse.IsButtonPressed( MouseButton.PrimaryButton ) )
            {
                mDebounce = false ;
            }

            // Both are reset every frame, so mSelected is -1 on any frame without a fresh click on
            // an entry.
            mHighlight = -1 ;
            mSelected  = -1 ;

            int mouse_x = Mouse.MousePosition.X ; 
            int mouse_y = Mouse.MousePosition.Y ;

            if ( RectContains( mDimensions, mouse_x, mouse_y ) )
            {
                Rectangle checkRect = new Rectangle() ;

                for( int i = 0 ; i < mDisplayList.Length ; i++ )
                {
                    if ( mDisplayList[i] != null )
                    {
                        checkRect = RowRect( mFont, mDisplayList[i], mDimensions.X + 4, mDimensions.Y + mHeaderSize, mListSpacing, i ) ;

                        if ( RectContains( checkRect, mouse_x, mouse_y ) )
                        {
                            mHighlight = i ;

                            if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) && !mDebounce )
                            {
                                mSelected = i ;
                                mDebounce = true ;

                                // Row i shows this entry of the folders and files, counted from
                                // the scroll offset as BuildDisplayList counts it; its text may be
                                // shortened.
                                int entry = mScrollBarY.ScrollY / mListSpacing + i ;

                                // Entries drawn in YellowGreen are folders. The colour is the only
                                // thing that marks an entry as a folder or a file.
                                if ( mDisplayListColors[i] == Color.YellowGreen )
                                {
                                    // A folder that cannot be read leaves the list where it was,
                                    // with the error as its title.
                                    string shownPath = mPath ;
                                    try
                                    {
                                        if ( mDisplayList[i] == ("..\\") )
                                        {
                                            // Going up from a single-level path leads to the data
                                            // folder root, shown as ".", since an empty path names
                                            // no folder.
                                            if ( !mPath.Contains("/") )
                                            {
                                                mPath = "." ;
                                            }
                                            else
                                            {
                                                mPath = mPath.Substring( 0, mPath.LastIndexOf('/') ) ;
                                            }

                                            Populate( mPath, mMask ) ;
                                        }
                                        else
                                        {
                                            // Folder names keep their leading slash from Populate,
                                            // so appending one gives "a" + "/b" = "a/b".
                                            mPath += mDirectoryList[ entry ] ;
                                            Populate( mPath, mMask ) ;
                                        }
                                    }
                                    catch ( Exception e )
                                    {
                                        mPath  = shownPath ;
                                        mTitle = "ERROR: " + e.Message ;
                                    }

                                    // Populate may have just rebuilt mDisplayList, so the loop stops
                                    // instead of testing the new rows against this click.
                                    break ;
                                }
                                else if ( mDisplayListColors[i] == Color.White )
                                {
                                    mResult = mFileList[ entry - mDirectoryList.Length ] ;
                                }
                            }
                        }
                    }
                }
            }

            mScrollBarY.Update() ;

            // Only a scroll needs the visible window rebuilt. Folder changes rebuild it inside
            // Populate.
            if ( mScrollBarY.Scrolled )
            {
                BuildDisplayList() ;
            }
        }

        public void     SetPosition( int x, int y )
        {
            mDimensions.X = x ;
            mDimensions.Y = y ;
        }

        public void     SetSize( int w, int h )
        {
            mDimensions.Width  = w ;
            mDimensions.Height = h ;

            CheckDimensions() ;
        }

        /// <summary>
        /// Keeps both sides at 100 pixels or more. A smaller box could leave no room for a row
        /// below the header.
        /// </summary>
        protected void CheckDimensions()
        {
            if ( mDimensions.Width  < 100 ) { mDimensions.Width  = 100 ; }
            if ( mDimensions.Height < 100 ) { mDimensions.Height = 100 ; }
        }

        /// <summary>
        /// Reads the files matching mask and all subfolders of path, inside the data folder. It
        /// also resets the selection and the scroll range. Throws if the folder cannot be read.
        /// </summary>
        protected void Populate( string path, string mask )
        {
            mResult = null ;

            string realPath = System.IO.Path.Combine( Jalromex.Program.DataPath, path ) ;

            // Let's get the filenames and directory names
            string[] results = Directory.GetFiles(
                realPath,
                mask ) ;

            // Clean up the filenames
            List<string> fileList = new List<string>(results) ;
            for (int i=0;i<fileList.Count;i++)
            {
                // Removes the absolute prefix so that only the name is shown. A leading separator
                // is then dropped from file names, but not from folder names.
                fileList[i] = fileList[i].Remove(0, realPath.Length) ;
                if(fileList[i].StartsWith("/")) fileList[i]=fileList[i].Substring(1);
            }
            mFileList = fileList.ToArray() ;


            // Now go for the directories
            results = Directory.GetDirectories(
                realPath ) ;

            fileList.Clear();
            fileList.AddRange(results) ;
            // Only the first folder returned is checked for ".svn". A ".svn" folder that does not
            // come first is still listed.
            if ((fileList.Count > 0) && (fileList[0].Contains("\\.svn")))
                fileList.Remove(fileList[0]);
            results = fileList.ToArray();

            // Clean up the directory names
            for ( int i = 0 ; i < results.Length ; i++ )
            {
                results[i] = results[i].Remove( 0, realPath.Length ) ;
            }
            
            // Be able to go up a level
            if ( path != "" && path != "." )
            {
                mDirectoryList    = new string[results.Length + 1] ;
  
                for ( int i = 0 ; i < results.Length ; i++ )
                {
                    mDirectoryList[i+1] = results[i] ;
                }

                mDirectoryList[0] = "..\\" ;
            }
            else
            {
                mDirectoryList = results ;
            }

            // Title
            mTitle = String.Format( "Index of {0}:", path ) ;


            // The scrollable height covers every entry, folders and files, at one row spacing
            // each. It is set first, so that the display list starts at the scroll offset that
            // the bar keeps for the new entries.
            mScrollBarY.SetDataHeight( ( mFileList.Length + mDirectoryList.Length ) * mListSpacing ) ;

            // Build the display list
            BuildDisplayList() ;
        }

        /// <summary>
        /// Fills the visible rows, starting at the row given by the scroll offset. Rows beyond the
        /// last entry stay null, and Update and Draw skip them.
        /// </summary>
        protected void BuildDisplayList()
        {
            // Set up the display list
            int begin  = mDimensions.Y + mHeaderSize ;
            int iB     = begin ;
            int end    = mDimensions.Y + mDimensions.Height - mFooterSize - mFont.LineHeight ;

            // Counts the rows whose top fits between header and footer. For example, a span of 40
            // with spacing 18 gives 40/18+1 = 3 rows.
            int nItem  = ( ( end - begin ) / mListSpacing ) + 1 ;
            int maxNItem = mFileList.Length + mDirectoryList.Length ;

            // Scrolling moves in whole rows. A ScrollY of 40 with spacing 18 starts at entry 2.
            int offset = mScrollBarY.ScrollY / mListSpacing ;
            int iD     = offset ;
            int iA     = 0 ;

            mDisplayList = new string[nItem] ;
            mDisplayListColors = new Color[nItem] ;

            // Build it!
            for ( ; iB <= end && iD < maxNItem ; iB += mListSpacing, iD++ )
            {
                string toDisplay ;
                
                // Indices below the folder count are folders. Higher indices map into the file
                // array.
                if ( iD >= mDirectoryList.Length )
                {
                    toDisplay = mFileList[ iD - mDirectoryList.Length ] ;
                    mDisplayListColors[iA] = Color.White ;
                }
                else
                {
                    toDisplay = mDirectoryList[iD] ;
                    mDisplayListColors[iA] = Color.YellowGreen ;
                }

                int stringWidth = mFont.GetStringWidth( toDisplay ) ;

                if ( stringWidth > mDimensions.Width - 8 )
                {
                    toDisplay = ShortenString( mDimensions.Width - 8, toDisplay ) ;
                }

                mDisplayList[iA] = toDisplay ;
                iA++ ;
            }
        }

        public static bool RectContains( Rectangle rect, int x, int y )
        {
            // Edges are exclusive, so a point exactly on the border is outside.
            return ( x > rect.Left && x < rect.Right && y > rect.Top && y < rect.Bottom ) ;
        }

        /// <summary>
        /// Row i of a list whose first row is at (x, top) sits spacing pixels below row i-1; it is
        /// one line tall and as wide as its text. Hits and drawing both use it, so they line up.
        /// </summary>
        public static Rectangle RowRect( BitmapFont font, string text, int x, int top, int spacing, int i )
        {
            return new Rectangle( x, top + spacing * i, font.GetStringWidthNoFormatting( text ), font.LineHeight ) ;
        }

        /// <summary>
        /// A highlighted row gets the box behind it and a drop shadow.
        /// </summary>
        public static void DrawRow( GraphicBox box, BitmapFont font, string text, Rectangle row, Color color, bool highlight )
        {
            if ( highlight )
            {
                box.Draw( row, Color.LightGray ) ;
            }
            font.PrintString( text, row.X, row.Y, color, highlight ) ;
        }

        /// <summary>
        /// Cuts characters out of the middle and puts "..." in their place until the text fits the
        /// width. If it never fits, the last attempt is returned.
        /// </summary>
        protected string ShortenString( int desiredPixelWidth, string toShorten )
        {
            string shortened = toShorten ;
            int stringLength = mFont.GetStringWidth( shortened ) ;

            int sublength = 0 ;
            int orglength = toShorten.Length ;
            int level     = 0 ;

            int subA      = orglength / 2 ;
            int subB      = subA + 1 ;

            do
            {
                ++level ;

                // Removes one character from each side in turn, so the ends stay roughly balanced.
                if ( ( level % 2 ) == 0 ) 
                {
                    --subA ;
                }
                else
                {
                    ++subB ;
                }

                if ( subA < 0 || subB >= orglength ) { break ; }

                shortened = String.Format( "{0}...{1}", toShorten.Substring( 0, subA ), toShorten.Substring( subB ) ) ;
                sublength = mFont.GetStringWidth( shortened ) ;
            }
            while ( sublength > desiredPixelWidth ) ;

            return shortened ;
        }

        public virtual void Draw()
        {
            mBackgroundBox.Draw( mDimensions, Color.Gray ) ;

            if ( mTitle != null )
            {
                string title = mTitle ;

                if ( mFont.GetStringWidth( title ) > mDimensions.Width - 8 )
                {
                    title = ShortenString( mDimensions.Width - 8, title ) ;
                }

                // The title is centred on the box, two pixels below its top.
                mFont.PrintString( title, mDimensions.X + mDimensions.Width / 2 - mFont.GetStringWidth( title ) / 2, mDimensions.Y + 2, Color.White, true ) ;
            }
            
            int begin   = mDimensions.Y + mHeaderSize ;
            int counter = 0 ;

            for ( counter = 0 ; counter < mDisplayList.Length; counter++ )
            {
                if ( mDisplayList[counter] != null )
                {
                    DrawRow( mBackgroundBox, mFont, mDisplayList[counter], RowRect( mFont, mDisplayList[counter], mDimensions.X + 4, begin, mListSpacing, counter ), mDisplayListColors[counter], mHighlight == counter ) ;
                }
            }

            mScrollBarY.Draw(Color.White) ;
        }
    }
}
