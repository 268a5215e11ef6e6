/*
 * Interactive sprite-animation editor for an 800x600 screen. Update reads keyboard and mouse
 * state. It sends toolbar clicks (the top 32-pixel row) to OnButtonPressed and runs the active
 * tool each frame through OnButtonUpdate. Draw renders the tool's view, a filmstrip of frames, the
 * toolbar and any open dialog. mEditMode ties these together: a press sets it, OnButtonUpdate runs
 * it until it reports finished, and OnButtonDepressed then applies one-shot frame edits. Drag
 * tools turn screen pixels into texels by subtracting a screen origin and dividing by mZoom, then
 * convert back so boxes snap to the texel grid. LoadResources must run before Update or Draw,
 * since both use the objects it creates.
 */
using System;
using System.Xml;
using System.Drawing;
using SdlDotNet.Core;
using SdlDotNet.Input;
using SdlDotNet.Graphics;
using Jalromex.Input;
using Jalromex.Drawing;
using Jalromex.Debugging;
using Jalromex.Animationery;
using Jalromex.UI.Legacy;
using Jalromex.UI;
namespace Jalromex.Editors
{
	public class AnimationEditor
	{
		/// <summary>
		/// Both recorders are refreshed at the start of Update; mKeys answers just-pressed and held
		/// queries, and mMouse supplies the previous cursor position (PrevX, PrevY) used for every
		/// panning delta.
		/// </summary>
		KeyboardStateRecorder mKeys = new KeyboardStateRecorder();
		MouseStateRecorder mMouse = new MouseStateRecorder();
		
		BitmapFont mFont;
		/// <summary>
		/// The open file picker or text prompt; while either is non-null the keyboard shortcuts in
		/// Update are ignored, and OnButtonUpdate polls them for a finished result.
		/// </summary>
		FileList mFileList;
		/// <summary>
		/// Path picked in the animation file list; printed on screen and used to prefill the save
		/// prompt with its final path segment.
		/// </summary>
		String mAnimFilenameString;
		TextEntryDialog mTextEntry;
		
		GraphicBox mTooltipBox;
		GLSprite mButtons;
		/// <summary>
		/// Pushed state per button, indexed by ButtonID value; its length comes from the tooltip
		/// XML, so the number of tooltip entries sets how many buttons exist.
		/// </summary>
		bool[] mButtonPressed;
		String[] mButtonTooltips;
		int mNumButtons;
		
		Animation mAnimation;
		Surface mSurface;
		GLSprite mTexture;
		
		/// <summary>
		/// Screen-space rectangle shown while dragging a UV or utility box; after each drag step it
		/// is rebuilt from the stored texel rectangle so it snaps to whole texels.
		/// </summary>
		Rectangle mDragRect;
		/// <summary>
		/// Screen position where the current drag began; holding space moves it along with the
		/// mouse.
		/// </summary>
		int mClickX, mClickY;
		GraphicBox mDragBox;
		
		/// <summary>
		/// Pan offset of the texture from the screen centre (400, 300), used only in UV box mode.
		/// </summary>
		int mTextureDrawCentreX;
		int mTextureDrawCentreY;
		
		/// <summary>
		/// Active tool; Select means none, and any other value gets OnButtonUpdate every frame.
		/// </summary>
		ButtonID mEditMode = ButtonID.Select;
		/// <summary>
		/// Index into the current frame's rects, chosen by clicking the palette drawn under the
		/// toolbar.
		/// </summary>
		int mCurrentUtilityBoxSelected;
		/// <summary>
		/// Screen pixels per texel, kept between 1 and 10 by the w and e keys.
		/// </summary>
		int mZoom = 1;
		
		/// <summary>
		/// Screen rectangle of the whole texture in UV box mode: scaled by mZoom, centred on (400,
		/// 300), then shifted by the pan offset. A 64x32 texture at zoom 2 gives 128x64 at (336 +
		/// cx, 268 + cy); with no texture it is empty.
		/// </summary>
		Rectangle mTextureRect
		{
			get
			{
				if ( mTexture != null )
				{
					int width		= mTexture.Surface.Width * mZoom;
					int height		= mTexture.Surface.Height * mZoom;
					return new Rectangle( 400 - width/2 + mTextureDrawCentreX, 300 - height/2 + mTextureDrawCentreY,
										  width, height );
				}
				return new Rectangle( 0, 0, 0, 0 );
			}
		}
		/// <summary>
		/// Screen position of the frame's handle point in every mode except UV box; CheckDragGrid
		/// pans it, keeping it on the 800x600 screen.
		/// </summary>
		int mHandleDrawCentreX = 400;
		int mHandleDrawCentreY = 300;
		
		bool mDrawInstructions = true;
		
		/// <summary>
		/// Set when a press lands on the utility-box palette so the same press does not also start
		/// drawing a box; Update clears it once the button is up.
		/// </summary>
		bool mDebounceMouseLButton = false;
		
		/// <summary>
		/// Primary button state from the previous Update; comparing against it turns a held button
		/// into a single press event.
		/// </summary>
		bool mlButtonPrev = false;
		bool mrButtonPrev = false;
		
		/// <summary>
		/// Loads the toolbar atlas and the tooltip entries. Each entry's button attribute is
		/// 1-based, so button="1" fills slot 0, which is LoadAnim. The animation starts with one
		/// blank frame because GetCurrentFrame is called unguarded throughout the editor.
		/// </summary>
		public void LoadResources()
		{
			mButtons = new GLSprite( new Surface( Program.DataPath + "resources/bitmaps/ui/animeditorbuttons.png" ));
			XmlDocument lDoc = new XmlDocument();
			lDoc.Load( Program.DataPath + "resources/xml/editors/animationeditorbuttontooltips.xml" );
			XmlNodeList lNodes = lDoc.GetElementsByTagName( "tooltip" );
			mButtonTooltips = new String[lNodes.Count];
			mButtonPressed = new bool[lNodes.Count];
			mNumButtons = lNodes.Count;
			for ( int i = 0; i < mButtonPressed.Length; i++ )
			{
				mButtonPressed[i] = false;
			}
			foreach ( XmlElement lElement in lNodes )
			{
				mButtonTooltips[int.Parse( lElement.GetAttribute( "button" ) ) - 1] = lElement.GetAttribute( "text" );
			}
			mAnimation = new Animation();
			mAnimation.AddFrame( new Frame() );
			mFont = new BitmapFont( "resources/fonts/debugfont.fnt" );
			mTooltipBox = new GraphicBox( "resources/bitmaps/ui/raisedbox.png", 3 );
			mDragBox = new GraphicBox( "resources/bitmaps/ui/lineborder.png", 2 );
		}
		/**************************************************************************************************************
		 *	Update()
		 **************************************************************************************************************/
		public void Update()
		{
			// Recorders refresh first so KeyJustPressed, KeyHeld and PrevX/PrevY describe this
			// frame.
			mKeys.Update();
			mMouse.Update();
			
			// The debounce flag is cleared once the button is up, so a palette click starts no
			// drag while it is held.
			if ( !Mouse.IsButtonPressed( MouseButton.PrimaryButton ) )
			{
				mDebounceMouseLButton = false;
			}
			
			mAnimation.DevUpdate();
			mAnimation.Update( 15 );
			
			// The active tool runs before toolbar clicks are handled, so a tool chosen this frame
			// first updates on the next one.
			if ( mEditMode != ButtonID.Select )
			{
				OnButtonUpdate( mEditMode );
			}
			
			// A toolbar click counts only on the frame the button goes down, judged against the
			// state saved at the end of the previous Update.
			if ( Mouse.MousePosition.Y < 32 && Mouse.IsButtonPressed( MouseButton.PrimaryButton ) && !mlButtonPrev )
			{
				int lIndex = GetMouseOverButtonIndex();
				OnButtonPressed( (ButtonID)lIndex );
			}
			
			// In Select mode space-drag pans the handle view; the drawing tools call CheckDragGrid
			// themselves when no drag is running.
			if ( mEditMode == ButtonID.Select )
			{
				CheckDragGrid();
			}
			// Shortcuts are off while a dialog is open, so typed characters such as w or 1 do not
			// also zoom or change frame.
			if ( mFileList == null && mTextEntry == null )
			{
				if ( mKeys.KeyJustPressed( Key.One ) )
				{
					mAnimation.PrevFrame( true );
				}
				// Key 4 acts like a click on Play, which also makes Play the mode and releases any
				// other active tool; it is skipped while the primary button is held.
				if ( !Mouse.IsButtonPressed( MouseButton.PrimaryButton ) && mKeys.KeyJustPressed( Key.Four ) )
				{
					OnButtonPressed( ButtonID.Play );
				}
				if ( mKeys.KeyJustPressed( Key.W ) && mZoom > 1 )
				{
					mZoom--;
				}
				if ( mKeys.KeyJustPressed( Key.E ) && mZoom < 10 )
				{
					mZoom++;
				}
				if ( mKeys.KeyJustPressed(Key.H) )
				{
					mDrawInstructions = !mDrawInstructions;
				}
				if ( mKeys.KeyJustPressed( Key.Two ) )
				{
					mAnimation.NextFrame( true );
				}
			}
			if ( mFileList != null )
			{
				mFileList.Update();
			}
			if ( mTextEntry != null )
			{
				mTextEntry.Update( mKeys );
			}

			// The Loop button always mirrors the animation's looping flag, overriding whatever
			// OnButtonPressed or OnButtonUpdate left in the array this frame.
			mButtonPressed[(int)ButtonID.Loop] = mAnimation.IsLooping();

			// Must stay last: these become the previous states for the next frame's edge tests.
			mlButtonPrev = Mouse.IsButtonPressed( MouseButton.PrimaryButton );
			mrButtonPrev = Mouse.IsButtonPressed( MouseButton.SecondaryButton );
		}
		/**************************************************************************************************************
		 *	Draw()
		 **************************************************************************************************************/
		public void Draw()
		{
			// UV box mode shows the whole texture for picking a source region; every other mode
			// shows the current frame placed around the handle point.
			switch( mEditMode )
			{
				case ButtonID.CreateUVBox:
				{
					if ( mTexture != null )
					{
						Rectangle textureRect = mTextureRect;
					
						int xx				= textureRect.X;
						int yy				= textureRect.Y;
						byte darkAmount		= 0;
						byte medDarkAmount	= 64;
						if ( mZoom == 1 )
						{
							medDarkAmount = 16;
						}
						if ( mZoom == 2 )
						{
							medDarkAmount = 32;
						}
						// One vertical line per texel column, mZoom pixels apart, starting at the
						// texture's left edge; the next loop does the same for rows.
						for ( int i = 0; i < mTexture.Surface.Width; i++ )
						{
							darkAmount = medDarkAmount;
							if ( i % 8 == 0 )
							{
								darkAmount += medDarkAmount;
							}
							if ( i % 16 == 0 )
							{
								darkAmount += medDarkAmount;
							}
							VectorRenderer.DrawLine( xx, yy, xx, yy + textureRect.Height,
															 Color.FromArgb( darkAmount, 128, 128, 0 ) );
							xx += mZoom;
						}
						xx = textureRect.X;
						for ( int i = 0; i < mTexture.Surface.Height; i++ )
						{
							darkAmount = medDarkAmount;
							if ( i % 8 == 0 )
							{
								darkAmount += medDarkAmount;
							}
							if ( i % 16 == 0 )
							{
								darkAmount += medDarkAmount;
							}
							VectorRenderer.DrawLine( xx, yy, xx + textureRect.Width, yy,
															 Color.FromArgb( darkAmount, 128, 128, 0 ) );
							yy += mZoom;
						}
					
						mTexture.Draw( new Rectangle( 0, 0,
													  mTexture.Surface.Width,
													  mTexture.Surface.Height ),
									   textureRect,
									   Color.White, false, false, 0 );
						VectorRenderer.DrawRect( textureRect, Color.Yellow );

						// The frame's source rectangle is in texels from the texture's top-left,
						// so every field is scaled by mZoom and then offset by the texture's
						// screen position.
						Rectangle frameRect	= mAnimation.GetCurrentFrame().frame;
						frameRect.Width		*= mZoom;
						frameRect.Height	*= mZoom;
						frameRect.X			*= mZoom;
						frameRect.Y			*= mZoom;
						frameRect.X			+= textureRect.X;
						frameRect.Y			+= textureRect.Y;
						VectorRenderer.DrawRect( frameRect, Color.Yellow );
					}
					mDragBox.Draw( mDragRect, Color.White );
				}
				break;
				default:
				{
					int xx = mHandleDrawCentreX;
					int yy = mHandleDrawCentreY;
					DrawGrid( xx, yy );
					DrawCurrentFrame( xx, yy );
					// Movement is stored relative to the handle in texels; both ends are scaled by
					// mZoom and offset from the handle point.
					DrawMovementArrow( xx + mAnimation.GetCurrentFrame().movement.X * mZoom,
									   yy + mAnimation.GetCurrentFrame().movement.Y * mZoom,
									   xx + mAnimation.GetCurrentFrame().movement.X * mZoom + mAnimation.GetCurrentFrame().movement.Width * mZoom,
									   yy + mAnimation.GetCurrentFrame().movement.Y * mZoom + mAnimation.GetCurrentFrame().movement.Height * mZoom );
					DrawCurrentFrameUtilityBoxes( xx, yy );
				}
				break;
			}

			// Palette of utility-box slots just under the toolbar, at x = 160 + i*32 and y = 32;
			// the selected slot draws pushed. Slots 0 to 3 use the same colours as
			// DrawCurrentFrameUtilityBoxes.
			if ( mEditMode == ButtonID.CreateUtilityBox )
			{
				for ( int i = 0; i < Frame.numUtilityRects; i++ )
				{
					Color buttonColor;
					switch( i )
					{
						case 0:
							buttonColor = Color.FromArgb( 255, 255, 0, 0 );
							break;
						case 1:
							buttonColor = Color.FromArgb( 255, 0, 255, 0 );
							break;
						case 2:
							buttonColor = Color.FromArgb( 255, 0, 0, 255 );
							break;
						case 3:
							buttonColor = Color.FromArgb( 255, 255, 0, 255 );
							break;
						default:
							buttonColor = Color.FromArgb( 255, 255, 255, 255 );
							break;
					}
					DrawBlankButton( 160 + i * 32, 32, mCurrentUtilityBoxSelected == i, buttonColor );
				}
				if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ))
				{
					mDragBox.Draw( mDragRect, Color.White );
				}
			}

			// Filmstrip along y = 500 with frames 48 pixels apart, shifted so the current frame
			// sits at x = 400: with current frame 2, ox starts at 304 and frame 2 lands on 400.
			if ( mTexture != null && mAnimation.GetNumFrames() > 0 )
			{
				int ox = 400 - mAnimation.CurrentFrame * 48;
				for ( int i = 0; i < mAnimation.GetNumFrames(); i++ )
				{
					mAnimation.Draw( ox, 500, i );
					mFont.PrintString( String.Format( "{0}", mAnimation.GetFrame( i ).duration ), ox, 580, Color.White, true );
					if ( i == mAnimation.CurrentFrame )
					{
						// Outline of the current frame's extent, with its left edge at the handle
						// X offset and its bottom at the handle Y offset, matching how
						// DrawCurrentFrame places the sprite.
						Rectangle rect = mAnimation.GetFrame( i ).frame;
						rect.X = ox + mAnimation.GetFrame( i ).handle.X;
						rect.Y = 500 + mAnimation.GetFrame( i ).handle.Y;
						rect.Y -= rect.Height;
						mDragBox.Draw( rect, Color.FromArgb( 128, 128, 128, 128 ) );
					}
					// Faint cross marking each frame's origin point.
					VectorRenderer.DrawLine( ox-16, 500, ox+16, 500, Color.FromArgb( 100, 255, 255, 255 ) );
					VectorRenderer.DrawLine( ox, 484, ox, 516, Color.FromArgb( 100, 255, 255, 255 ) );
					ox += 48;
				}
			}
			
			string framePositionString = string.Format("Frame {0}/{1}", mAnimation.CurrentFrame + 1, mAnimation.GetNumFrames());
			// The counter is shown 1-based and right-aligned to x = 400 by subtracting its width.
			mFont.PrintString( framePositionString, 400 - mFont.GetStringWidth( framePositionString ), 38, Color.White );

			for ( int i = 0; i < 31; i++ )
			{
				DrawButton( i, mButtonPressed[i] );
			}
			
			// Tooltip for the toolbar slot under the cursor, boxed 16 pixels below and right of it
			// with 2 pixels of text padding.
			if ( Mouse.MousePosition.Y < 32 )
			{
				int buttonIndex = GetMouseOverButtonIndex();
				Rectangle tooltipRect = new Rectangle(	Mouse.MousePosition.X + 16,
														Mouse.MousePosition.Y + 16,
														mFont.GetStringWidth( mButtonTooltips[buttonIndex] ) + 4,
														mFont.LineHeight + 4 );
				mTooltipBox.Draw( tooltipRect, Color.FromArgb( 152, 128, 128, 128 ) );
				mFont.PrintString( mButtonTooltips[buttonIndex], Mouse.MousePosition.X + 18, Mouse.MousePosition.Y + 18, Color.White );
			}
			
			if ( mFileList != null )
			{
				mFileList.Draw();
			}
			if ( mTextEntry != null )
			{
				mTextEntry.Draw( mTooltipBox, mFont, new Rectangle( 250, 250, 300, 64 ) );
			}

			if ( mAnimFilenameString != null )
			{
				mFont.PrintString( mAnimFilenameString, 4, 36, Color.Black, true );
			}
			
			// Instructions are drawn last so they sit on top of everything else.
			DrawInstructions();
		}
		/**************************************************************************************************************
		 *	DrawInstructions()
		 **************************************************************************************************************/
		void DrawInstructions()
		{
			// Collapsed to a single hint when toggled off with h; otherwise lists the controls,
			// plus a tool-specific section, which only CreateHandle has.
			int yy = 34;
			int indent = 4;
			if ( !mDrawInstructions )
			{
				mFont.PrintString( "[h] for help", indent, yy, Color.White );
				return;
			}
			
			mFont.PrintString( "[h] Help:", indent, yy, Color.White );
			yy += mFont.LineHeight;
			mFont.PrintString( "----", indent, yy, Color.White );
			yy += mFont.LineHeight;
			mFont.PrintString( "w / e: Zoom", indent, yy, Color.White );
			yy += mFont.LineHeight;
			mFont.PrintString( "Space: Scroll view", indent, yy, Color.White );
			yy += mFont.LineHeight;
			mFont.PrintString( "----", indent, yy, Color.White );
			yy += mFont.LineHeight;
			switch( mEditMode )
			{
				case ButtonID.CreateHandle:
				{
					mFont.PrintString( "Handle setting", indent, yy, Color.White );
					yy += mFont.LineHeight;
					mFont.PrintString( "----", indent, yy, Color.White );
					yy += mFont.LineHeight;
					mFont.PrintString( "Left click: drag frame", indent, yy, Color.White );
					yy += mFont.LineHeight;
				}
				break;
				default:
				break;
			}
		}
		/**************************************************************************************************************
		 *	OnButtonPressed()
		 **************************************************************************************************************/
		void OnButtonPressed( ButtonID button )
		{
			// set decides whether the pressed button becomes the active mode; cases that turn
			// something off clear it.
			bool set = true;
			// Switching from one tool to another first releases the old one through
			// OnButtonDepressed, clears its pushed state and drops any open file list, so the
			// previous tool stops showing as pushed.
			if ( mEditMode != ButtonID.Select && mEditMode != button )
			{
				OnButtonDepressed( mEditMode, true );
				mButtonPressed[(int)mEditMode] = false;
				if ( mFileList != null )
				{
					mFileList = null;
				}
			}
			switch( button )
			{
				// Toggles looping; set stays true, so Loop becomes the mode until the button is
				// released, when the default case in OnButtonUpdate returns to Select.
				case ButtonID.Loop:
				{
					if ( mButtonPressed[(int)button] )
					{							
						mButtonPressed[(int)button] = false;
						mAnimation.SetLooping( false );
					}
					else
					{
						mButtonPressed[(int)button] = true;
						mAnimation.SetLooping( true );
					}
				}
				break;
				case ButtonID.Play:
				{
					// Forwards toggles to Paused; any other playback state goes to Forwards.
					if ( mAnimation.Playback == Animation.PlaybackType.Forwards )
					{
						mAnimation.Playback = Animation.PlaybackType.Paused;
					}
					else
					{
						mAnimation.Playback = Animation.PlaybackType.Forwards;
					}
				}
				break;
				case ButtonID.LoadAnim:
				{
					// A second press on the same button closes the open list instead of opening
					// another.
					if ( mFileList == null )
					{
						mFileList = new FileList( "resources/animations/", "*.xml", mTooltipBox, mFont, new Rectangle( 220, 220, 220, 220 ), "resources/bitmaps/ui/raisedboxbar.png" );
					}
					else
					{
						mFileList = null;
						set = false;
					}
				}
				break;
				case ButtonID.LoadTexture:
				{
					if ( mFileList == null )
					{
						mFileList = new FileList( "resources/bitmaps/", "*", mTooltipBox, mFont, new Rectangle( 220, 220, 220, 220 ), "resources/bitmaps/ui/raisedboxbar.png" );
					}
					else
					{
						mFileList = null;
						set = false;
					}
				}
				break;
				case ButtonID.SaveAnim:
				{
					if ( mTextEntry == null )
					{
						mTextEntry = new TextEntryDialog( "Save animation. Please type a filename", true, true, true );
						// Prefills the prompt with the last path segment of the loaded file, so
						// "resources/animations/walk.xml" gives "walk.xml"; saving puts the folder
						// back in front.
						if ( mAnimFilenameString != null && ( mAnimFilenameString.Contains("\\") || mAnimFilenameString.Contains("/") ) )
						{
							char[] delim = new char[] { '\\', '/' };
							mTextEntry.Result = mAnimFilenameString.Substring( mAnimFilenameString.LastIndexOfAny( delim ) + 1 );
						}
					}
					else
					{
						mTextEntry = null;
						set = false;
					}
				}
				break;
				case ButtonID.CreateUVBox:
				{
					// Pressing an active drawing tool again turns it off and returns to Select; a
					// first press falls through to set and activates it. The next three cases work
					// the same way.
					if ( mButtonPressed[(int)button] )
					{							
						mButtonPressed[(int)button] = false;
						mEditMode = ButtonID.Select;
						set = false;
					}
				}
				break;
				case ButtonID.CreateUtilityBox:
				{
					if ( mButtonPressed[(int)button] )
					{							
						mButtonPressed[(int)button] = false;
						mEditMode = ButtonID.Select;
						set = false;
					}
				}
				break;
				case ButtonID.CreateMovement:
				{
					if ( mButtonPressed[(int)button] )
					{							
						mButtonPressed[(int)button] = false;
						mEditMode = ButtonID.Select;
						set = false;
					}
				}
				break;
				case ButtonID.CreateHandle:
				{
					if ( mButtonPressed[(int)button] )
					{							
						mButtonPressed[(int)button] = false;
						mEditMode = ButtonID.Select;
						set = false;
					}
				}
				break;
				case ButtonID.SetDuration:
				{
					// Opens the prompt only if no dialog is already open; the mode is set either
					// way, so OnButtonUpdate waits on whichever dialog exists.
					if ( mTextEntry == null )
					{
						mTextEntry = new TextEntryDialog( "Set duration of frame (in ms).", false, true, false );
					}
				}
				break;
				default:
				break;
			}
			// Buttons without their own case, such as AddFrame or MoveUp, also become the mode
			// here; their action runs on release through OnButtonUpdate and OnButtonDepressed.
			if ( set )
			{
				mButtonPressed[(int)button] = true;
				mEditMode = button;
			}
		}
		/**************************************************************************************************************
		 *	OnButtonUpdate()
		 **************************************************************************************************************/
		void OnButtonUpdate( ButtonID button )
		{
			// Runs the active tool once per frame and returns to Select when finished ends up
			// true; each tool case sets it false until its work is done.
			bool finished = true;
			switch( button )
			{
				default:
				{
					// Momentary buttons, Play, Loop and the blank slots all end as soon as the
					// primary button is released.
					if ( !Mouse.IsButtonPressed( MouseButton.PrimaryButton ) )
					{
						finished = true;
					}
					else
					{
						finished = false;
					}
				}
				break;
				case ButtonID.CreateHandle:
				{
					finished = false;
					// A fresh press below the toolbar sets the drag anchor. Each break in this
					// case leaves the switch and skips CheckDragGrid, so the view pans only when
					// no drag is in progress.
					if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) && !mlButtonPrev )
					{
						if ( Mouse.MousePosition.Y >= 32 )
						{
							mClickX = Mouse.MousePosition.X;						
							mClickY = Mouse.MousePosition.Y;						
							break;
						}
					}
					if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) )
					{
						if ( Mouse.MousePosition.Y >= 32 )
						{
							Frame frame = mAnimation.GetCurrentFrame();
							// Moves the handle one texel for every mZoom pixels of mouse travel
							// and advances the anchor by mZoom per step, keeping the remainder. At
							// zoom 3 a 7-pixel move right adds 2 to handle.X and leaves the anchor
							// 1 pixel behind the cursor.
							while( Math.Abs( Mouse.MousePosition.X - mClickX ) >= mZoom )
							{
								frame.handle.X += Math.Sign( Mouse.MousePosition.X - mClickX );
								mClickX += Math.Sign( Mouse.MousePosition.X - mClickX ) * mZoom;							
							}
							while( Math.Abs( Mouse.MousePosition.Y - mClickY ) >= mZoom )
							{
								frame.handle.Y += Math.Sign( Mouse.MousePosition.Y - mClickY );
								mClickY += Math.Sign( Mouse.MousePosition.Y - mClickY ) * mZoom;							
							}
							mAnimation.DevUpdate();
							break;
						}
					}
					CheckDragGrid();
				}
				break;
				case ButtonID.CreateMovement:
				{
					finished = false;
					if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) && !mlButtonPrev )
					{
						if ( Mouse.MousePosition.Y >= 32 )
						{
							mClickX = Mouse.MousePosition.X;						
							mClickY = Mouse.MousePosition.Y;						
						}
					}					
					// Movement is a signed vector, so a negative width or height is kept rather
					// than normalised.
					Rectangle rect = mAnimation.GetCurrentFrame().movement;
					if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) )
					{
						if ( Mouse.MousePosition.Y >= 32 )
						{
							rect.Width	= Mouse.MousePosition.X - mClickX;
							rect.Height	= Mouse.MousePosition.Y - mClickY;
							rect.X		= mClickX;
							rect.Y		= mClickY;
							
							if ( mKeys.KeyHeld( Key.Space ) )
							{
								// With space held the anchor follows the mouse, so the whole
								// vector slides instead of stretching.
								mClickX		+= Mouse.MousePosition.X - mMouse.PrevX;
								mClickY		+= Mouse.MousePosition.Y - mMouse.PrevY;					
							}
							// Converts to handle-relative texels, and integer division truncates
							// toward zero. At zoom 2 with the handle at (400, 300), a drag from
							// (410, 300) to (450, 280) stores X 5, Y 0, Width 20, Height -10.
							Rectangle rect2 = rect;
							rect2.Width		/= mZoom;
							rect2.Height	/= mZoom;
							rect2.X			-= mHandleDrawCentreX;
							rect2.Y			-= mHandleDrawCentreY;
							rect2.X			/= mZoom;
							rect2.Y			/= mZoom;
							mAnimation.GetCurrentFrame().movement = rect2;
							break;
						}
					}
					CheckDragGrid();
				}
				break;
				case ButtonID.CreateUtilityBox:
				{
					finished = false;
					if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) && !mlButtonPrev )
					{
						if ( Mouse.MousePosition.Y >= 32 )
						{
							// A press on the palette strip (x between 160 and 160 + 32 per slot, y
							// from 32 to 63) selects slot (x - 160) / 32, so x = 200 picks slot 1.
							// The anchor is still recorded, but the debounce flag blocks drawing
							// until release.
							if ( Mouse.MousePosition.X > 160 && Mouse.MousePosition.X < Frame.numUtilityRects * 32 + 160 &&
								Mouse.MousePosition.Y < 64 )
							{
								mDebounceMouseLButton = true;
								int buttonUtility = ( Mouse.MousePosition.X - 160 ) / 32;
								mCurrentUtilityBoxSelected = buttonUtility;
							}
							mClickX = Mouse.MousePosition.X;						
							mClickY = Mouse.MousePosition.Y;
						}
					}
					if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) )
					{
						if ( Mouse.MousePosition.Y >= 32 && !mDebounceMouseLButton  )
						{
							// Normalises the drag so X and Y are the top-left corner and Width and
							// Height are non-negative, whichever way the mouse moved.
							mDragRect.Width	= Mouse.MousePosition.X - mClickX;
							mDragRect.Height= Mouse.MousePosition.Y - mClickY;
							if ( mDragRect.Width < 0 )
							{
								mDragRect.X		= Mouse.MousePosition.X;
								mDragRect.Width	= -mDragRect.Width;
							}
							else
							{
								mDragRect.X		= mClickX;
							}
							if ( mDragRect.Height < 0 )
							{
								mDragRect.Y		= Mouse.MousePosition.Y;
								mDragRect.Height= -mDragRect.Height;
							}
							else
							{
								mDragRect.Y		= mClickY;
							}
							if ( mKeys.KeyHeld( Key.Space ) )
							{
								mClickX			+= Mouse.MousePosition.X - mMouse.PrevX;
								mClickY			+= Mouse.MousePosition.Y - mMouse.PrevY;					
							}
							// Stored in handle-relative texels, then converted back to screen
							// pixels so the drawn box snaps to the texel grid. At zoom 3 a left
							// edge 7 pixels left of the handle becomes -2 texels and redraws 6
							// pixels left.
							Rectangle rect		= mDragRect;
							rect.Width			/= mZoom;
							rect.Height			/= mZoom;
							rect.X				-= mHandleDrawCentreX;
							rect.Y				-= mHandleDrawCentreY;
							rect.X				/= mZoom;
							rect.Y				/= mZoom;
							mAnimation.GetCurrentFrame().rects[mCurrentUtilityBoxSelected] = rect;
							
							Rectangle rect2		= rect;
							rect2.Width			*= mZoom;
							rect2.Height		*= mZoom;
							rect2.X				*= mZoom;
							rect2.Y				*= mZoom;
							rect2.X				+= mHandleDrawCentreX;
							rect2.Y				+= mHandleDrawCentreY;
							mDragRect			= rect2;
							break;
						}
					}
					CheckDragGrid();
				}
				break;
				case ButtonID.CreateUVBox:
				{
					finished = false;
					Rectangle textureRect = mTextureRect;
					// Stops the texture from being panned fully off the 800x600 screen: a left
					// edge past x = 800 is pulled back to exactly 800, and the other three edges
					// are handled the same way. The rectangle is then recomputed from the
					// corrected offset.
					if ( textureRect.Left > 800 )
					{
						mTextureDrawCentreX -= textureRect.Left - 800;
					}
					if ( textureRect.Right < 0 )
					{
						mTextureDrawCentreX += -textureRect.Right;
					}
					if ( textureRect.Top > 600 )
					{
						mTextureDrawCentreY -= textureRect.Top - 600;
					}
					if ( textureRect.Bottom < 0 )
					{
						mTextureDrawCentreY += -textureRect.Bottom;
					}
					textureRect	= mTextureRect;
					if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) && !mlButtonPrev )
					{
						if ( Mouse.MousePosition.Y >= 32 )
						{
							mClickX = Mouse.MousePosition.X;						
							mClickY = Mouse.MousePosition.Y;						
						}
					}					
					if ( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) )
					{
						if ( Mouse.MousePosition.Y >= 32 )
						{
							mDragRect.Width	= Mouse.MousePosition.X - mClickX;
							mDragRect.Height= Mouse.MousePosition.Y - mClickY;
							if ( mDragRect.Width < 0 )
							{
								mDragRect.X		= Mouse.MousePosition.X;
								mDragRect.Width	= -mDragRect.Width;
							}
							else
							{
								mDragRect.X		= mClickX;
							}
							if ( mDragRect.Height < 0 )
							{
								mDragRect.Y		= Mouse.MousePosition.Y;
								mDragRect.Height= -mDragRect.Height;
							}
							else
							{
								mDragRect.Y		= mClickY;
							}
							if ( mKeys.KeyHeld( Key.Space ) )
							{
								mClickX			+= Mouse.MousePosition.X - mMouse.PrevX;
								mClickY			+= Mouse.MousePosition.Y - mMouse.PrevY;					
							}
							// Same conversion as for utility boxes, but relative to the texture's
							// top-left, giving the frame's source rectangle in texels.
							Rectangle rect		= mDragRect;
							rect.Width			/= mZoom;
							rect.Height			/= mZoom;
							rect.X				-= textureRect.X;
							rect.Y				-= textureRect.Y;
							rect.X				/= mZoom;
							rect.Y				/= mZoom;
							mAnimation.GetCurrentFrame().frame = rect;
							
							Rectangle rect2		= rect;
							rect2.Width			*= mZoom;
							rect2.Height		*= mZoom;
							rect2.X				*= mZoom;
							rect2.Y				*= mZoom;
							rect2.X				+= textureRect.X;
							rect2.Y				+= textureRect.Y;
							mDragRect			= rect2;
							break;
						}
					}
					// Space pans the texture only when no drag is running, because the drag branch
					// leaves the switch first.
					if ( mKeys.KeyHeld( Key.Space ) )
					{
						mTextureDrawCentreX		+= Mouse.MousePosition.X - mMouse.PrevX;
						mTextureDrawCentreY		+= Mouse.MousePosition.Y - mMouse.PrevY;
					}
				}
				break;
				case ButtonID.LoadTexture:
				{
					finished = false;
					if ( mFileList != null )
					{
						if ( mFileList.Finished )
						{
							// Keeps the text before the first dot, drops one leading slash from a
							// name starting with "//" and always loads a .png, so
							// "resources/bitmaps/hero.bmp" loads "resources/bitmaps/hero.png".
							string filename		= mFileList.Result;
							string[] parts			= filename.Split( '.' );
							filename				= parts[0];
							if ( filename.StartsWith( "//" ) )
							{
								filename			= filename.Substring( 1 );
							}
							filename				= filename + ".png";
							mSurface				= new Surface( Program.DataPath + filename );
							mTexture				= new GLSprite( mSurface );
							mAnimation.LoadTexture( filename );
							mFileList = null;
							finished = true;
						}
					}
				}
				break;
				case ButtonID.LoadAnim:
				{
					finished = false;
					if ( mFileList != null )
					{
						if ( mFileList.Finished )
						{
							// The texture named inside the animation file is loaded too, so the
							// sprite can be drawn right away.
							mAnimation.Load( mFileList.Result );
							if ( mAnimation.GetTextureName() != null )
							{
								mSurface				= new Surface( Program.DataPath + mAnimation.GetTextureName() );
								mTexture				= new GLSprite( mSurface );
								mAnimation.LoadTexture( mAnimation.GetTextureName() );
							}
							mAnimFilenameString = mFileList.Result;
							mFileList = null;
							finished = true;
						}
					}
				}
				break;
				case ButtonID.SaveAnim:
				{
					finished = false;
					if ( mTextEntry != null )
					{
						if ( mTextEntry.Finished )
						{
							// The entered name is saved under the animations folder, the same
							// folder the load list reads from.
							mAnimation.Save( "resources/animations/" + mTextEntry.Result );
							mTextEntry = null;
							finished = true;
						}
					}
				}
				break;
				case ButtonID.SetDuration:
				{
					finished = false;
					if ( mTextEntry != null )
					{
						if ( mTextEntry.Finished )
						{
							// int.Parse throws FormatException on text that is not a whole number,
							// before the dialog is cleared.
							mAnimation.GetCurrentFrame().duration = int.Parse( mTextEntry.Result );
							mTextEntry = null;
							finished = true;
						}
					}
				}
				break;
			}
			// Finishing releases the tool through OnButtonDepressed, which runs one-shot frame
			// edits if the cursor is still on that button, then clears the button and returns to
			// Select.
			if ( finished )
			{
				OnButtonDepressed( mEditMode, false );
				mButtonPressed[(int)button] = false;
				mEditMode = ButtonID.Select;
				if ( mFileList != null )
				{
					mFileList = null;
				}
			}
		}
		/**************************************************************************************************************
		 *	OnButtonDepressed()
		 **************************************************************************************************************/
		void OnButtonDepressed( ButtonID button, bool force )
		{
			// Actions fire only when the release happens over the same toolbar button, so dragging
			// off a button before letting go cancels it.
			bool confirmToggle = false;
			if ( Mouse.MousePosition.Y < 32 )
			{
				if ( IsMouseOverButton(button) )
				{
					confirmToggle = true;
				}
			}
			switch( button )
			{
				case ButtonID.AddFrame:
				{
					if ( confirmToggle )
					{
						Frame frame	= new Frame();
						mAnimation.AddFrame( frame );
						// The appended frame becomes current so the next edits apply to it.
						mAnimation.CurrentFrame	= mAnimation.GetNumFrames() - 1;
					}
				}
				break;
				case ButtonID.CopyToEnd:
				{
					if ( confirmToggle )
					{
						Frame frame	= new Frame();
						Frame f		= mAnimation.GetCurrentFrame();
						mAnimation.AddFrame( frame );
						mAnimation.CurrentFrame	= mAnimation.GetNumFrames() - 1;
						// CopyFrom runs after the new frame is made current, copying the captured
						// earlier frame into it.
						mAnimation.GetCurrentFrame().CopyFrom( f );
					}
				}
				break;
				case ButtonID.CopyToNext:
				{
					if ( confirmToggle )
					{
						Frame frame = new Frame();
						Frame f		= mAnimation.GetCurrentFrame();
						// The blank frame is inserted immediately after the current one.
						mAnimation.InsertFrameBefore( mAnimation.CurrentFrame + 1, frame );
						mAnimation.GetCurrentFrame().CopyFrom( f );
					}
				}
				break;
				case ButtonID.MoveUp:
				{
					if ( confirmToggle )
					{
						Frame frame = new Frame();
						int old		= mAnimation.CurrentFrame;
						Frame f		= mAnimation.GetCurrentFrame();
						// Inserting at old + 2 and then deleting old shifts the inserted frame to
						// old + 1, one slot later than where the frame started.
						mAnimation.InsertFrameBefore( mAnimation.CurrentFrame + 2, frame );
						mAnimation.GetCurrentFrame().CopyFrom( f );
						mAnimation.DeleteFrame( old );
					}
				}
				break;
				case ButtonID.MoveDown:
				{
					if ( confirmToggle )
					{
						Frame frame = new Frame();
						int old		= mAnimation.CurrentFrame;
						Frame f		= mAnimation.GetCurrentFrame();
						// Inserting at old - 1 pushes the original frame to old + 1, which is why
						// that index is deleted; the inserted frame stays at old - 1.
						mAnimation.InsertFrameBefore( mAnimation.CurrentFrame - 1, frame );
						mAnimation.GetCurrentFrame().CopyFrom( f );
						mAnimation.DeleteFrame( old + 1 );
					}
				}
				break;
				case ButtonID.DeleteThisFrame:
				{
					if ( confirmToggle )
					{
						// An emptied animation gets a blank frame back, since the editor reads the
						// current frame everywhere.
						mAnimation.DeleteFrame( mAnimation.CurrentFrame );
						if ( mAnimation.GetNumFrames() == 0 )
						{
							mAnimation.AddFrame( new Frame() );
						}
					}
				}
				break;
				default:
				break;
			}
		}
		/**************************************************************************************************************
		 *	DrawBlankButton()
		 **************************************************************************************************************/
		void DrawBlankButton( int x, int y, bool pushed, Color color )
		{
			// Uses only the background tile from the atlas (column 0; row 0 up, row 1 pushed),
			// tinted with the given colour.
			Rectangle rootRect	= new Rectangle( 0, pushed ? 32 : 0, 32, 32 );
			Rectangle destRect	= new Rectangle( x, y, 32, 32 );
			mButtons.Draw( rootRect, destRect, color, false, false, 0 );
		}
		/**************************************************************************************************************
		 *	DrawButton()
		 **************************************************************************************************************/
		void DrawButton( int index, bool pushed )
		{
			// Draws the background tile, then the icon for this index from column index + 1 of the
			// same row, both at toolbar slot index * 32.
			int add				= pushed ? 32 : 0;
			Rectangle rootRect	= new Rectangle( 0, add, 32, 32 );
			Rectangle destRect	= new Rectangle( index * 32, 0, 32, 32 );
			mButtons.Draw( rootRect, destRect, Color.White, false, false, 0 );
			
			rootRect.X			= ( index + 1 ) * 32;
			rootRect.Y			= add;
			mButtons.Draw( rootRect, destRect, Color.White, false, false, 0 );
		}
		/**************************************************************************************************************
		 *	GetMouseOverButtonIndex()
		 **************************************************************************************************************/
		int GetMouseOverButtonIndex()
		{
			// Maps cursor X to a 32-pixel toolbar slot, clamped to 0..31, so x = 100 gives slot 3.
			if ( Mouse.MousePosition.X < 0 )
			{
				return 0;
			}
			if ( Mouse.MousePosition.X >= 32 * 32 )
			{
				return 31;
			}
			return Mouse.MousePosition.X / 32;
		}
		/**************************************************************************************************************
		 *	IsMouseOverButton()
		 **************************************************************************************************************/
		bool IsMouseOverButton( ButtonID button )
		{
			return IsMouseOverButton( (int)button );
		}
		/**************************************************************************************************************
		 *	IsMouseOverButton()
		 **************************************************************************************************************/
		bool IsMouseOverButton( int buttonIndex )
		{
			// Throws for indexes outside the loaded button count or at 32 and above; otherwise
			// true when the cursor is in that slot's column within the top 32 rows.
			if ( buttonIndex < 0 || buttonIndex >= mNumButtons )
			{
				throw new Exception( "provide a valid button index" );
			}
			if ( buttonIndex >= 32 )
			{
				throw new Exception( "more than 32 buttons unsupported at this time" );
			}
			if ( Mouse.MousePosition.X / 32 == buttonIndex )
			{
				if ( Mouse.MousePosition.Y < 32 )
				{
					return true;
				}
			}
			return false;
		}
		/**************************************************************************************************************
		 *	DrawGrid()
		 **************************************************************************************************************/
		void DrawGrid( int x, int y )
		{
			// Draws 400 lines each way, one per texel, spanning 200 texels either side of (x, y),
			// with the same alpha scheme as the UV grid. The yellow axes through (x, y) cross the
			// whole screen.
			byte darkAmount		= 0;
			byte medDarkAmount	= 64;
			if ( mZoom == 1 )
			{
				medDarkAmount = 16;
			}
			if ( mZoom == 2 )
			{
				medDarkAmount = 32;
			}
			for ( int i = 0; i < 400; i++ )
			{
				darkAmount = medDarkAmount;
				if ( i % 8 == 0 )
				{
					darkAmount += medDarkAmount;
				}
				if ( i % 16 == 0 )
				{
					darkAmount += medDarkAmount;
				}
				VectorRenderer.DrawLine( x - 200 * mZoom + i * mZoom, y - 200 * mZoom, 
												 x - 200 * mZoom + i * mZoom, y + 200 * mZoom,
												 Color.FromArgb( darkAmount, 128, 128, 0 ) );
			}
			for ( int i = 0; i < 400; i++ )
			{
				darkAmount = medDarkAmount;
				if ( i % 8 == 0 )
				{
					darkAmount += medDarkAmount;
				}
				if ( i % 16 == 0 )
				{
					darkAmount += medDarkAmount;
				}
				VectorRenderer.DrawLine( x - 200 * mZoom, y - 200 * mZoom + i * mZoom, 
												 x + 200 * mZoom, y - 200 * mZoom + i * mZoom,
												 Color.FromArgb( darkAmount, 128, 128, 0 ) );
			}
			VectorRenderer.DrawLine( x, 0, x, 600, Color.Yellow );
			VectorRenderer.DrawLine( 0, y, 800, y, Color.Yellow );
		}
		/**************************************************************************************************************
		 *	DrawCurrentFrame()
		 **************************************************************************************************************/
		void DrawCurrentFrame( int x, int y )
		{
			if ( mTexture != null )
			{
				Frame frame = mAnimation.GetCurrentFrame();
				// The handle offset locates the frame's bottom-left corner relative to the handle
				// point, so the top edge is that point minus the scaled height. Handle (-8, 0)
				// with a 16x24 frame at zoom 2 draws 32x48 at (x - 16, y - 48).
				Rectangle destRect = new Rectangle( x + frame.handle.X * mZoom,
													y + frame.handle.Y * mZoom - frame.frame.Height * mZoom,
													frame.frame.Width * mZoom,
													frame.frame.Height * mZoom );
				mTexture.Draw( frame.frame, destRect, Color.White, false, false, 0 );
			}
		}
		/**************************************************************************************************************
		 *	DrawCurrentFrameUtilityBoxes()
		 **************************************************************************************************************/
		void DrawCurrentFrameUtilityBoxes( int x, int y )
		{
			if ( mTexture == null )
			{
				return;
			}
			int numBoxes = Frame.numUtilityRects;
			Frame frame = mAnimation.GetCurrentFrame();
			// Box alpha is 128 at zoom 1, 192 at zoom 2 and opaque above.
			byte a = 255;
			if ( mZoom == 1 )
			{
				a = 128;
			}
			if ( mZoom == 2 )
			{
				a = 192;
			}
			for ( int i = 0; i < numBoxes; i++ )
			{
				Color color;
				switch( i )
				{
					case 1: color = Color.FromArgb( a, 0, 255, 0 ); break;
					case 2: color = Color.FromArgb( a, 0, 0, 255 ); break;
					case 3: color = Color.FromArgb( a, 255, 0, 255 ); break;
					default: color = Color.FromArgb( a, 255, 0, 0 ); break;
				}
				Rectangle utilityRect = frame.rects[i];
				// Slots with neither a positive width nor a positive height are treated as unset
				// and skipped.
				if ( utilityRect.Width > 0 || utilityRect.Height > 0 )
				{
					Rectangle destRect = new Rectangle(	x + utilityRect.X * mZoom,
														y + utilityRect.Y * mZoom,
														utilityRect.Width * mZoom,
														utilityRect.Height * mZoom );
					mDragBox.Draw( destRect, color );
				}
			}
		}
		/**************************************************************************************************************
		 *	CheckDragGrid()
		 **************************************************************************************************************/
		bool CheckDragGrid()
		{
			// While space is held the handle point follows the mouse delta, clamped to 0..799 and
			// 0..599 so it stays on screen; returns whether it panned.
			if ( mKeys.KeyHeld( Key.Space ) )
			{
				mHandleDrawCentreX += Mouse.MousePosition.X - mMouse.PrevX;
				if ( mHandleDrawCentreX < 0 )
				{
					mHandleDrawCentreX = 0;
				}
				if ( mHandleDrawCentreX >= 800 )
				{
					mHandleDrawCentreX = 799;
				}
				mHandleDrawCentreY += Mouse.MousePosition.Y - mMouse.PrevY;
				if ( mHandleDrawCentreY < 0 )
				{
					mHandleDrawCentreY = 0;
				}
				if ( mHandleDrawCentreY >= 600 )
				{
					mHandleDrawCentreY = 599;
				}
				return true;
			}
			return false;
		}
		/**************************************************************************************************************
		 *	DrawMovementArrow()
		 **************************************************************************************************************/
		void DrawMovementArrow( int x, int y, int x2, int y2 )
		{
			VectorRenderer.DrawLine( x, y, x2, y2, Color.FromArgb( 180, 128, 200, 255 ) );
			// Size of the start marker and length of each arrowhead barb, 2 pixels per zoom step.
			int five = mZoom * 2;
			VectorRenderer.DrawRect( new Rectangle( x - five / 2, y - five / 2, five, five ), Color.FromArgb( 180, 128, 200, 255 ) );
			double x3 = x2 - x;
			double y3 = y2 - y;
			if ( x3 == 0 && y3 == 0 )
			{
				return;
			}
			double angle = 0;
			// Atan2 takes x first here, so (sin(angle), cos(angle)) points along the arrow; the y
			// == 0 branch picks the same ±π/2 directly.
			if ( y3 != 0 )
			{
				angle = Math.Atan2( x3, y3 );
			}
			else
			{
				if ( x3 < 0 )
				{
					angle = -Math.PI/2;
				}
				else
				{
					angle = Math.PI/2;
				}
			}
			// Each barb is the arrow direction turned by the same fixed amount one way and then
			// the other, drawn from the tip with length five.
			double angle1 = angle + 2.670353755551324;
			double sin = Math.Sin( angle1 );
			double cos = Math.Cos( angle1 );
			VectorRenderer.DrawLine( x2, y2, x2 + (int)( sin * five ), y2 + (int)( cos * five ), Color.FromArgb( 180, 128, 200, 255 ) );
			double angle2 = angle - 2.670353755551324;
			sin = Math.Sin( angle2 );
			cos = Math.Cos( angle2 );
			VectorRenderer.DrawLine( x2, y2, x2 + (int)( sin * five ), y2 + (int)( cos * five ), Color.FromArgb( 180, 128, 200, 255 ) );
		}

		/// <summary>
		/// Values are toolbar slot positions and indexes into mButtonPressed and mButtonTooltips;
		/// Select (-1) marks no active tool, and callers check for it before indexing.
		/// </summary>
		public enum ButtonID
		{
			Select = -1,
			LoadAnim = 0,
			SaveAnim = 1,
			LoadTexture = 2,
			CreateUVBox = 3,
			CreateHandle = 4,
			CreateUtilityBox = 5,
			CreateMovement = 6,
			SetDuration = 7,
			AddFrame = 8,
			DeleteThisFrame = 9,
			CopyToEnd = 10,
			CopyToNext = 11,
			MoveUp = 12,
			MoveDown = 13,
			/// <summary>
			/// Slots 14 to 21 have no behaviour of their own; pressing one only makes it the mode
			/// until release.
			/// </summary>
			blank14 = 14,
			blank15 = 15,
			blank16 = 16,
			blank17 = 17,
			blank18 = 18,
			blank19 = 19,
			blank20 = 20,
			blank21 = 21,
			Play = 22,
			Loop = 23
		}
	}
}
