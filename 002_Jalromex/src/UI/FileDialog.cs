/*
 * A window that browses a folder under Program.DataPath, listing directories first and then the
 * files that match the mask, and returns a chosen relative path. Populate rebuilds the lists
 * whenever BasePath changes. Update turns a clicked directory entry into navigation and a clicked
 * file into the typed name. Return calls Completed, which sends Result with the message and data
 * values from the init data and removes the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Input;
using SdlDotNet.Input;
using System.IO;
namespace Jalromex.UI
{
    /// <summary>
    /// Caller options: the starting folder relative to the data path, the file mask, and the
    /// message type and two data values that Completed sends back.
    /// </summary>
    public class FileDialogInitData : WindowInitData
    {
        public string BasePath
        {
            get { return mBasePath; }
            set { mBasePath = value; }
        }

        public string FileMask
        {
            get { return mFileMask; }
            set { mFileMask = value; }
        }

        public string Filename
        {
            get { return mFilename; }
            set { mFilename = value; }
        }

        public int MessageData1
        {
            get { return mMessageData1; }
            set { mMessageData1 = value; }
        }

        public int MessageData2
        {
            get { return mMessageData2; }
            set { mMessageData2 = value; }
        }

        public MessageType Message
        {
            get { return mMessage; }
            set { mMessage = value; }
        }
        private MessageType mMessage = MessageType.User;
        private int mMessageData1 = -1;
        private int mMessageData2 = -1;
        private string mBasePath = "";
        private string mFileMask = "*.*";
        private string mFilename = "";
    }

    public class FileDialog : Window
    {
        public string Result
        {
            // The path joins the current folder and the typed name with a slash, relative to
            // the data path.
            get { return mData.BasePath + '/' + mTextEntryWidget.Text; }
        }
        private FileDialogInitData mData;

        private ScrollBarY mScrollBarY;
        private TextListWidget mTextWidget;
        private TextEntryWidget mTextEntryWidget;
        /// <summary>
        /// The window is split into a title bar one text line plus 4 pixels high and a bottom entry
        /// bar one line plus the pressed-button border on both sides. The file list fills the rest.
        /// </summary>
        private int mTitleBarHeight;
        private int mTextBarHeight;
        private int mFileAreaHeight;

        private List<string> mFileList = new List<string>();
        private List<string> mDirectoryList = new List<string>();

        public FileDialog(UI ui, Rectangle rect, FileDialogInitData initData) : base(ui, rect, initData)
        {
            initData.Resizeable = false;
            mData = initData;

            int padding = Manager.BaseWindowImage.Border;
            int border = padding * 2;

            mTitleBarHeight = ui.Font.LineHeight + 4;
            mTextBarHeight = ui.Font.LineHeight + (ui.BaseButtonPressedImage.Border * 2);
            mFileAreaHeight = rect.Height - mTextBarHeight - mTitleBarHeight;

            ScrollBarYInitData scrollbardata = new ScrollBarYInitData();
            scrollbardata.DataHeight = 0;
            scrollbardata.Name = mData.Name + "ScrollBarY";
            scrollbardata.Size = 12;
            // The scroll bar sits 3 pixels from the right edge beside the list. It starts with no
            // data height until Populate sets one.
            Rectangle scrollbarbounds = new Rectangle(rect.Width - scrollbardata.Size - 3, mTitleBarHeight, scrollbardata.Size, mFileAreaHeight);
            mScrollBarY = new ScrollBarY(ui, scrollbarbounds, scrollbardata);
            AddWidget(mScrollBarY);

            TextWidgetInitData textdata = new TextWidgetInitData();
            textdata.Name = mData.Name + "Text";
            Rectangle textbounds = new Rectangle(4, mTitleBarHeight, rect.Width - scrollbardata.Size - 6, mFileAreaHeight);
            mTextWidget = new TextListWidget(ui, textbounds, textdata);
            AddWidget(mTextWidget);

            // Populate needs the scroll bar and the list widget, so it runs after both exist.
            Populate();

            WidgetInitData filenamedata = new WidgetInitData();
            filenamedata.Name = mData.Name + "TextEntry";
            Rectangle filenamebounds = new Rectangle(padding - 1, rect.Height - mTextBarHeight, rect.Width - border + 2, mTextBarHeight - 2);
            mTextEntryWidget = new TextEntryWidget(ui, filenamebounds, filenamedata, true, true, true);
            AddWidget(mTextEntryWidget);

        }

        public override void Update()
        {
            base.Update();
            mData.Title = string.Format("Contents of {0}:", mData.BasePath);

            mTextWidget.OffsetY = -mScrollBarY.StartY; 

            if (mTextWidget.Result != null)
            {
                // Directory entries are recognised by the format markup Populate wraps them in,
                // and Deformat strips that markup to give the bare name.
                if (mTextWidget.Result.StartsWith("{"))
                {
                    string f = Manager.Font.Deformat(mTextWidget.Result);
                    mTextWidget.Deselect();

                    // Going up trims the last slash part of the base path; with no slash
                    // left it returns to the data root.
                    if (f == "../")
                    {
                        if (!mData.BasePath.Contains("/"))
                        {
                            mData.BasePath = ".";
                        }
                        else
                        {
                            mData.BasePath = mData.BasePath.Substring(0, mData.BasePath.LastIndexOf('/'));
                        }
                        
                        Populate();
                    }
                    else
                    {
                        mData.BasePath += f;
                        Populate();
                    }
                }
                else
                {
                    // A clicked file is copied into the name box, not accepted; Return still
                    // completes.
                    mTextEntryWidget.Text = mTextWidget.Result;
                    mTextWidget.Deselect();
                }
            }

        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // Returns true on every call, marking all input as consumed. Return completes with
            // whatever the entry box holds, even an empty name.
            base.HandleInput(keys, mouse);
            if (keys.KeyJustPressed(Key.Return))
            {
                Completed();
            }
            return true;
        }

        private void Populate()
        {
            // The path is the data path followed directly by BasePath. Full paths from Directory
            // are made relative by cutting that many leading characters.
            string path = Program.DataPath + mData.BasePath;

            mFileList.Clear();

            string[] func = Directory.GetFiles(path, mData.FileMask);

            for (int i = 0; i < func.Length; i++)
            {
                // A slash left at the front after the cut is removed from file names, not from
                // directory names.
                func[i] = func[i].Remove(0, path.Length);
                if (func[i].StartsWith("/"))
                    func[i] = func[i].Substring(1);
            }
            mFileList.AddRange(func);

            mDirectoryList.Clear();
            func = Directory.GetDirectories(path);
            mDirectoryList.AddRange(func);

            if (mDirectoryList.Count > 0)
            {
                if (mDirectoryList[0].Contains("/.svn")) { mDirectoryList.Remove(mDirectoryList[0]); }
            }

            for (int i = 0; i < mDirectoryList.Count; i++)
            {
                mDirectoryList[i] = mDirectoryList[i].Remove(0, path.Length);
            }

            // A parent entry is added whenever the combined path is longer than one character.
            if (path.Length > 1)
            {
                mDirectoryList.Insert(0, "../");
            }
            for (int i = 0; i < mDirectoryList.Count; i++)
            {
                mDirectoryList[i] = "{c33ff33}" + mDirectoryList[i] + "{cffffff}";
            }



            // The scroll range gives one font line to each entry, directories and files together,
            // and Recalibrate applies the new height.
            int z = mFileList.Count + mDirectoryList.Count;
            mScrollBarY.DataHeight = (z * Manager.Font.LineHeight);
            mScrollBarY.Recalibrate();


            mTextWidget.Clear();
            mTextWidget.AddStrings(mDirectoryList);
            mTextWidget.AddStrings(mFileList);
        }

        /// <summary>
        /// Shortens text by cutting a widening middle section and joining the ends with an ellipsis
        /// until the text fits. Steps alternately extend the cut to the right and to the left. The
        /// loop stops on a fit or when the cut reaches either end, and it always makes at least one
        /// cut. Example: with length 10, start is 5 and end 6; the first step makes end 7, giving
        /// characters 0 to 4, '...', then 7 onward.
        /// </summary>
        private string ShortenString(int desiredPixelWidth, string toShorten)
        {

            string result = toShorten;
            int len = Manager.Font.GetStringWidth(result);
            
            int atTokenLen = toShorten.Length;
            int atToken = 0;
            int start = atTokenLen / 2;
            int end = start+1;

            do
            {
                atToken++;
                if (atToken % 2 == 0)
                { 
                    start--;
                }
                else
                {
                    end++;
                }
                if (start < 0 || end >= atTokenLen)
                {
                    break;
                }
                result = string.Format("{0}...{1}", toShorten.Substring(0,start),toShorten.Substring(end));
                len = Manager.Font.GetStringWidth(result);
            } while ( len > desiredPixelWidth);
            return result;
        }

        /// <summary>
        /// The message is sent before the window is removed, so Result is read while the entry
        /// widget still holds the name.
        /// </summary>
        public void Completed()
        {
            Manager.SendMessage(this,null, mData.Message, mData.MessageData1, mData.MessageData2, this.Result);
            Manager.RemoveWindow(this);
        }

    }
}
