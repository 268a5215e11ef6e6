/*
 * Legacy one-line text prompt driven by keyboard polling each frame. Update appends the character
 * of each newly pressed key whose code is in the allowed list. It removes the last character on
 * Delete or Backspace and marks the entry finished on Return. Callers read Finished and then
 * Result, and Reset clears both for reuse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex;
using Jalromex.Input;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Jalromex.Drawing;
namespace Jalromex.UI.Legacy
{
  public class TextEntryDialog
  {
    bool mFinished;
    string mTitle;
    string mText;
    bool mAllowNumbers, mAllowLetters, mAllowOther;
    /// <summary>
    /// Character codes of every permitted character; a key is accepted when its numeric Key value
    /// appears here.
    /// </summary>
    List<int> mValidChars = new List<int>();
    public TextEntryDialog(string title, bool allowChars, bool allowNumbers, bool allowOther)
    {
      mTitle = title;
      // Stays null until the first accepted key, so Result can be null, or empty after every
      // character is deleted.
      mText = null;
      mAllowOther = allowOther;
      mAllowLetters = allowChars;
      mAllowNumbers = allowNumbers;
      if (allowChars)
      {
        char[] data = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
        int[] data2 = new int[data.Length];
        for (int i = 0; i < data.Length; i++) { data2[i] = (int)data[i]; }
        mValidChars.AddRange(data2);
      }
      if (allowNumbers)
      {
        char[] data = "1234567890".ToCharArray();
        int[] data2 = new int[data.Length];
        for (int i = 0; i < data.Length; i++) { data2[i] = (int)data[i]; }
        mValidChars.AddRange(data2);
      }
      if (allowOther)
      {
        char[] data = "_-[]{}.,()".ToCharArray();
        int[] data2 = new int[data.Length];
        for (int i = 0; i < data.Length; i++) { data2[i] = (int)data[i]; }
        mValidChars.AddRange(data2);
      }
    }
    public void Update(KeyboardStateRecorder controllers)
    {
      if (!mFinished)
      {
        // Deletion is handled before new keys, so Backspace and a letter pressed in the same frame
        // remove an old character and then append the new one.
        if (controllers.KeyJustPressed(Key.Delete) || controllers.KeyJustPressed(Key.Backspace))
        {
          if (mText != null && mText.Length > 0)
          {
            mText = mText.Remove(mText.Length - 1);
          }
        }
        for (int i = 0; i < (int)Key.Last; i++)
        {
          if (controllers.KeyJustPressed((Key)i) && mValidChars.Contains(i))
          {
            string letter;
            letter = Keyboard.KeyboardCharacter((Key)i);
            // Either Shift key upper-cases the character text returned for the key.
            if (controllers.KeyHeld(Key.LeftShift) || controllers.KeyHeld(Key.RightShift))
            {
              letter = letter.ToUpper();
            }
            if (mText == null)
            {
              mText = letter;
            }
            else
            {
              mText += letter;
            }
          }
        }
      }
      if (controllers.KeyJustPressed(Key.Return))
      {
        mFinished = true;
      }
    }
    public void Draw(GraphicBox box, BitmapFont font, Rectangle centreRect)
    {
      Draw(box, font, centreRect, System.Drawing.Color.White);
    }
    public void Draw(GraphicBox box, BitmapFont font, Rectangle centreRect, System.Drawing.Color color)
    {
      box.Draw(centreRect, color);
      // The title is centred horizontally at the top with a 1-pixel offset, e.g. a box at x 100
      // with width 200 and a 50-pixel title prints at x 176.
      font.PrintString(mTitle, centreRect.X + centreRect.Width / 2 - font.GetStringWidth(mTitle) / 2 + 1, centreRect.Y + 1,
        System.Drawing.Color.White, true);
      if (mText != null)
      {
        // The entered text is centred on the box's horizontal middle line.
        font.PrintString(mText,
                                     centreRect.X + centreRect.Width / 2 - font.GetStringWidth(mText) / 2 + 1,
                                     centreRect.Y + centreRect.Height / 2 + 1,
         System.Drawing.Color.White, true);
      }
    }
    public bool Finished { get { return mFinished; } }
    public string Result { get { return mText; } set { mText = value; } }
    public string Title { get { return mTitle; } set { mTitle = value; } }
    public void Reset()
    {
      mText = null;
      mFinished = false;
    }
  }
}
