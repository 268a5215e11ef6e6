/*
 * Carries the settings a Button reads when it is built and on each input and draw pass. These say
 * whether the button sticks down, whether it shows an image or text and which resources they use,
 * and which messages it sends on press and on release. Each message carries two data values.
 */
using System.Drawing;

using SdlDotNet.Core;
using SdlDotNet.Input;
using SdlDotNet.Graphics;


namespace Jalromex.UI
{
    //=============================================================================
    // ButtonInitData
    //-----------------------------------------------------------------------------
    public class ButtonInitData : WidgetInitData
    {
        //============================================================================
        // Members
        //-----------------------------------------------------------------------------
        int mOnReleasedMessageData1 = -1;
        /// <summary>
        /// When true, Button stays pressed after a click and releases on the next one.
        /// </summary>
        bool mSticky;
        /// <summary>
        /// All four message data values start at -1 and reach SendMessage unchanged unless they are
        /// set.
        /// </summary>
        int mOnReleasedMessageData2 = -1;
        /// <summary>
        /// Button loads ImageResource only when this is set at construction, and draws the sprite
        /// only when it is set.
        /// </summary>
        bool mImage;
        int mOnPressedMessageData1 = -1;
        /// <summary>
        /// Appended directly to the data path when Button loads it.
        /// </summary>
        string mImageResource;
        int mOnPressedMessageData2 = -1;
        /// <summary>
        /// Enables drawing TextResource centred on the button.
        /// </summary>
        bool mText;
        /// <summary>
        /// None sends nothing on release.
        /// </summary>
        MessageType mOnReleasedMessage;
        /// <summary>
        /// Measured and printed with the UI manager's font.
        /// </summary>
        string mTextResource;
        /// <summary>
        /// None sends nothing on press.
        /// </summary>
        MessageType mOnPressedMessage;

        //=============================================================================
        // Property Accessors
        //-----------------------------------------------------------------------------
        public bool Sticky
        {
            // Button reads this through its own Sticky property and on every input pass.
            get
            {
                return mSticky;
            }
            set
            {
                mSticky = value;
            }
        }

        public bool Image
        {
            set
            {
                mImage = value;
            }
            get
            {
                return mImage;
            }
        }

        public string ImageResource
        {
            set
            {
                mImageResource = value;
            }
            get
            {
                return mImageResource;
            }
        }

        public bool Text
        {
            set
            {
                mText = value;
            }
            get
            {
                return mText;
            }
        }

        public string TextResource
        {
            set
            {
                mTextResource = value;
            }
            get
            {
                return mTextResource;
            }
        }

        /// <summary>
        /// Sent alongside OnReleasedMessage; the pressed pair goes with OnPressedMessage.
        /// </summary>
        public int OnReleasedMessageData1
        {
            set
            {
                mOnReleasedMessageData1 = value;
            }
            get
            {
                return mOnReleasedMessageData1;
            }
        }

        public int OnReleasedMessageData2
        {
            set
            {
                mOnReleasedMessageData2 = value;
            }
            get
            {
                return mOnReleasedMessageData2;
            }
        }

        public int OnPressedMessageData1
        {
            set
            {
                mOnPressedMessageData1 = value;
            }
            get
            {
                return mOnPressedMessageData1;
            }
        }

        public int OnPressedMessageData2
        {
            set
            {
                mOnPressedMessageData2 = value;
            }
            get
            {
                return mOnPressedMessageData2;
            }
        }

        public MessageType OnReleasedMessage
        {
            set
            {
                mOnReleasedMessage = value;
            }
            get
            {
                return mOnReleasedMessage;
            }
        }

        public MessageType OnPressedMessage
        {
            set
            {
                mOnPressedMessage = value;
            }
            get
            {
                return mOnPressedMessage;
            }
        }
    }
}
