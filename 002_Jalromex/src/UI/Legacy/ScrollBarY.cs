/*
 * Vertical scroll bar that polls the live mouse state and draws from one texture with OpenGL. Up
 * and down buttons, each 8 pixels tall, bound a track. A thumb sits mYPos pixels below the up
 * button, and its length reflects how much of the data fits in view. Update moves the thumb by
 * clicks or by dragging and sets Scrolled for that frame. ScrollY converts the thumb offset into a
 * data offset.
 */
using System.Drawing;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Tao.OpenGl;
using Jalromex.Drawing;
namespace Jalromex.UI.Legacy
{
  public class ScrollBarY
  {
    GLSprite mDrawingSprite;
    public const int BUTTON_WIDTH = 13;
    public const int BUTTON_HEIGHT = 8;

    Rectangle mUpButtonRect { get { return new Rectangle(mX, mY, BUTTON_WIDTH, BUTTON_HEIGHT); } }
    Rectangle mDownButtonRect { get { return new Rectangle(mX, mY + mHeight - BUTTON_HEIGHT, BUTTON_WIDTH, BUTTON_HEIGHT); } }
    Rectangle mScrollerButtonRect { get { return new Rectangle(mX, mY + BUTTON_HEIGHT + mYPos, BUTTON_WIDTH, mScrollButtonSize); } }
    int mX, mY;
    int mHeight;
    /// <summary>
    /// Set on the first frame of a press, so a click acts once per press rather than every frame
    /// the button is held.
    /// </summary>
    bool mDebounce = false;
    int mScrollBarRegionHeight;
    int mVisibleHeight;
    int mTotalHeight;
    int mScrollButtonSize;
    int mYPos = 0;
    int mPrevMouseY = 0;
    bool mUpPressed = false, mDownPressed = false, mScrollerPressed = false;
    bool mScrolled = false;
    public ScrollBarY(string textureFilename, int x, int y, int heightInPixels, int dataHeightInPixels)
    {
      mDrawingSprite = new GLSprite(new Surface(System.IO.Path.Combine(Program.DataPath, textureFilename)));
      SetDimensions(x, y, heightInPixels);
      // The track is the height minus both 8-pixel buttons, e.g. 100 gives 84. The track and
      // visible heights are fixed here and must be set before SetDataHeight, which recalibrates
      // from them. A later SetDimensions moves only the buttons.
      mScrollBarRegionHeight = mHeight - 16;
      mVisibleHeight = mHeight;
      SetDataHeight(dataHeightInPixels);
    }
    public void SetDimensions(int x, int y, int totalHeightInPixels)
    {
      mX = x;
      mY = y;
      mHeight = totalHeightInPixels;
    }
    public void SetDataHeight(int totalDataHeightInPixels)
    {
      mTotalHeight = totalDataHeightInPixels;
      Recalibrate();
    }
    /// <summary>
    /// Strict comparisons, so a click on a button's outermost pixel row or column is ignored.
    /// </summary>
    bool RectContains(Rectangle rect, int x, int y)
    {
      return x > rect.Left && x < rect.Right && y > rect.Top && y < rect.Bottom;
    }
    public void Recalibrate()
    {
      if (mTotalHeight > mVisibleHeight)
      {
        // Thumb length is the visible share of the track, e.g. 100 visible of 400 on an 84-pixel
        // track gives 21, with a floor of 4 pixels.
        mScrollButtonSize = (int)(((float)mVisibleHeight / mTotalHeight) * (float)mScrollBarRegionHeight);
        if (mScrollButtonSize < 4) mScrollButtonSize = 4;
        // Keeps the resized thumb inside the track.
        if (mYPos + mScrollButtonSize > mScrollBarRegionHeight)
        {
          mYPos = mScrollBarRegionHeight - mScrollButtonSize;
        }
      }
      else
      {
        // When all the data fits, the thumb fills the track and cannot move.
        mYPos = 0;
        mScrollButtonSize = mScrollBarRegionHeight;
      }
    }
    public void Update()
    {
      mScrolled = false;
      if (!Mouse.IsButtonPressed(MouseButton.PrimaryButton))
      {
        mUpPressed = false; mDownPressed = false; mScrollerPressed = false;
        mDebounce = false;
      }
      int mouseX, mouseY;
      if (Mouse.IsButtonPressed(MouseButton.PrimaryButton) && !mDebounce)
      {
        mDebounce = true;
        mPrevMouseY = Mouse.MousePosition.Y;
        mouseX = Mouse.MousePosition.X;
        mouseY = Mouse.MousePosition.Y;
        // Each press of an end button moves the thumb 10 pixels, within the track.
        if (RectContains(mUpButtonRect, mouseX, mouseY))
        {
          mUpPressed = true;
          mScrolled = mYPos > 0;
          mYPos = System.Math.Max(mYPos - 10, 0);
        }
        if (RectContains(mDownButtonRect, mouseX, mouseY))
        {
          mDownPressed = true;
          mScrolled = mYPos < mScrollBarRegionHeight - mScrollButtonSize;
          mYPos = System.Math.Min(mYPos + 10, mScrollBarRegionHeight - mScrollButtonSize);
        }
        if (RectContains(mScrollerButtonRect, mouseX, mouseY))
        {
          mScrollerPressed = true;
        }
      }
      if (mScrollerPressed)
      {
        int yDelta;
        // Drag distance is measured from the mouse Y of the previous frame, which is refreshed at
        // the end of every frame the button is held.
        yDelta = Mouse.MousePosition.Y - mPrevMouseY;
        if (yDelta != 0)
        {
          int prevY = mYPos;
          mYPos += yDelta;
          if (mYPos < 0) mYPos = 0;
          if (mYPos + mScrollButtonSize > mScrollBarRegionHeight)
          {
            mYPos = mScrollBarRegionHeight - mScrollButtonSize;
          }
          if (prevY != mYPos)
          {
            mScrolled = true;
          }
        }
      }
      if (Mouse.IsButtonPressed(MouseButton.PrimaryButton))
      {
        mPrevMouseY = Mouse.MousePosition.Y;
      }
    }
    public void Draw(System.Drawing.Color color)
    {
      Gl.glBindTexture(Gl.GL_TEXTURE_2D, mDrawingSprite.TextureId);
      Gl.glColor4f((float)color.R / 255.0f, (float)color.G / 255.0f, (float)color.B / 255.0f, (float)color.A / 255.0f);
      Gl.glBegin(Gl.GL_QUADS);
      int texY = 0;
      // Texture rows: the up button is at y 0 and the down button at y 8, each taken 16 pixels
      // lower when pressed; the thumb parts come from x 16.
      texY = 0; if (mUpPressed) texY += 16;
      mDrawingSprite.DrawPrepare(new Rectangle(0, texY, mUpButtonRect.Width, mUpButtonRect.Height));
      mDrawingSprite.DrawQuad(mUpButtonRect);

      texY = 8; if (mDownPressed) texY += 16;
      mDrawingSprite.DrawPrepare(new Rectangle(0, texY, mDownButtonRect.Width, mDownButtonRect.Height));
      mDrawingSprite.DrawQuad(mDownButtonRect);

      texY = 2; if (mScrollerPressed) texY += 16;
      Rectangle scrollerRect = mScrollerButtonRect;
      // The thumb body is drawn one pixel lower, with 2-pixel caps drawn at mY+7+mYPos and just
      // past its end.
      scrollerRect.Y += 1;

      mDrawingSprite.DrawPrepare(new Rectangle(16, texY, mScrollerButtonRect.Width, 12));
      mDrawingSprite.DrawQuad(scrollerRect);

      mDrawingSprite.DrawPrepare(new Rectangle(16, 0, 13, 2));
      mDrawingSprite.DrawQuad(new Rectangle(mX, mY + 7 + mYPos, BUTTON_WIDTH, 2));

      mDrawingSprite.DrawPrepare(new Rectangle(16, 14, 13, 2));
      mDrawingSprite.DrawQuad(new Rectangle(mX, mY + 7 + mYPos + mScrollerButtonRect.Height, BUTTON_WIDTH, 2));

      Gl.glEnd();
    }
    /// <summary>
    /// Gets the scroll-y of this window
    /// </summary>
    public int ScrollY
    {
      get
      {
        // Maps the thumb offset onto the data height plus one, e.g. offset 42 on an 84-pixel track
        // with 400 of data gives (int)(0.5*401) = 200.
        float normalizedYPos = (float)mYPos / (float)mScrollBarRegionHeight;
        float totalRange = (float)mTotalHeight + 1;
        int scrollY = (int)(totalRange * normalizedYPos);
        return scrollY;
      }
    }
    public bool Scrolled { get { return mScrolled; } }
  }
}
