using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Input;
using SdlDotNet.Input;

namespace Jalromex.UI
{
    /// <summary>
    /// Single-line text entry that collects keys until Return is pressed.
    /// </summary>
    public class TextEntryWidget : Widget
    {
        #region instance variables

        bool mFinished = false;
        /// <summary>
        /// Stays null until the first character is typed or Text is set.
        /// </summary>
        string mText = null;

        bool mAllowNumbers;
        bool mAllowLetters;
        bool mAllowOther;

        /// <summary>
        /// Holds character codes that HandleInput compares directly with key codes. A character
        /// only takes effect where its code equals a key's code.
        /// </summary>
        List<int> mValidChars = new List<int>();
        #endregion

        #region public functions

        /// <summary>
        /// Each flag appends a fixed character set. With all three false, only backspace, delete
        /// and return have any effect.
        /// </summary>
        public TextEntryWidget(UI ui, Rectangle localRect, WidgetInitData data, bool allowChars, bool allowNumbers, bool allowOther)
            : base(ui, localRect, data)
        {
            mText = null;
            mAllowOther = allowOther;
            mAllowLetters = allowChars;
            mAllowNumbers = allowNumbers;

            if (allowChars)
            {
                char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
                int[] intchars = new int[chars.Length];
                for (int i = 0; i < chars.Length; i++)
                {
                    intchars[i] = (int)chars[i];
                }
                mValidChars.AddRange(intchars);
            }
            if (allowNumbers)
            {
                char[] chars = "1234567890".ToCharArray();
                int[] intchars = new int[chars.Length];
                for (int i = 0; i < chars.Length; i++)
                {
                    intchars[i] = (int)chars[i];
                }
                mValidChars.AddRange(intchars);
            }
            if (allowOther)
            {
                char[] chars = "_-[]{}.,()".ToCharArray();
                int[] intchars = new int[chars.Length];
                for (int i = 0; i < chars.Length; i++)
                {
                    intchars[i] = (int)chars[i];
                }
                mValidChars.AddRange(intchars);
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            if (!mFinished) // if this has been finished, don't read any more input.
            {
                // backspace
                if (keys.KeyJustPressed(Key.Delete) || keys.KeyJustPressed(Key.Backspace))
                {
                    // Delete behaves like backspace and removes the last character. On null or
                    // empty text it does nothing.
                    if (mText != null && mText.Length > 0)
                    {
                        mText = mText.Remove(mText.Length - 1);
                    }
                }

                /// for each key on the keyboard, if its just been pressed
                /// and it is deemed valid, add it to the mText string.

                for (int keyI = 0x0020; keyI < 0x143; keyI++)
                {
                    if (keys.KeyJustPressed((Key)keyI) && mValidChars.Contains(keyI))
                    {
                        string newChar;
                        newChar = SdlDotNet.Input.Keyboard.KeyboardCharacter((Key)keyI);
                        if (keys.KeyHeld(Key.RightShift) || keys.KeyHeld(Key.LeftShift))
                        {
                            // ToUpper leaves digits and symbols unchanged, so shift only affects
                            // letters.
                            newChar = newChar.ToUpper();
                        }

                        if (mText == null)
                        {
                            mText = newChar;
                        }
                        else
                        {
                            mText += newChar;
                        }
                    }
                }
            }

            // return completes the entry
            if (keys.KeyJustPressed(Key.Return))
            {
                mFinished = true;
            }

            // The base widget still receives input after the entry has finished.
            return base.HandleInput(keys, mouse);
        }
        #endregion


        #region properties

        /// <summary>
        /// True once the entry has been completed with return; grab the text and/or reset the widget then.
        /// </summary>
        public bool Finished
        {
            get { return mFinished; }
        }

        /// <summary>
        /// Read this to get the current text, or set the text to init the string... 
        /// for instance you may want to set this to the users name who is editing, incase they don't want
        /// to change it.
        /// </summary>
        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }

        /// <summary>
        /// If you want to call a dialog again you will need to call this function to reset the text widget
        /// before re-entering it into your dialog window, wherever it is located.
        /// </summary>
        public void Reset()
        {
            mText = null;
            mFinished = false;
        }
        #endregion

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            Manager.BaseButtonPressedImage.DrawInside(GetRelativeRect(location), Color.White);

            Point drawPos = GetRelativePos(location);

            // Text is inset by the pressed-button image border, so it sits inside the box drawn
            // above.
            Manager.Font.PrintString(Text, drawPos.X + Manager.BaseButtonPressedImage.Border,
                drawPos.Y +  Manager.BaseButtonPressedImage.Border, Color.White);
        }
    }
}
