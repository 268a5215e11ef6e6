/*
 * Runs a tile-map editor: it builds the editor's windows (toolbox, a full-screen tab view with one
 * tab per layer plus an "All" tab, help text, a tile-set palette and an entity palette) and turns
 * keyboard, mouse and UI messages into edits on a Level. Each frame Update polls input, lets the
 * UI take it first, then pans and zooms the camera and handles hotkeys only if the UI did not
 * consume the input. Widgets report back through MessageHandler as User messages, where data1
 * picks the kind of message and data2 or dataObject carry the detail. Edits are grouped into
 * undoable operations on an ActionManager (StartNewOperation, AddAction, EndCurrentOperation). The
 * current layer index, the brush layer mDrawLayer, the pending copy rectangle and the multipurpose
 * mPaintGridX/Y are shared by the painting, copying and entity handlers.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using Tao.OpenGl;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;
using Jalromex.Debugging;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.World;
using Jalromex.UI;
using Jalromex.Entities;


namespace Jalromex.Editors
{
	public class MapEditor
	{
		/// <summary>
		/// Carried in data2 of MapContact messages; HandleMapContactMessage sends Over to MapOver,
		/// Pressed to MapClicked, Held to MapDragged and Released to MapReleased in tile and
		/// collision modes.
		/// </summary>
		public enum MapContactMessages
		{
			Over,
			Pressed,
			Held,
			Released
		};
		
		// types of map painting
		private enum MapModeType
		{
			Tiles,
			Collision,
			Sprites
		};
		
		/// <summary>
		/// Chooses how map contact messages and DrawOntoMap behave; the PaintTiles, PaintCollision
		/// and EditSprites toolbox buttons set it, and the editor starts in tile painting.
		/// </summary>
		private MapModeType mMapMode = MapModeType.Tiles;

		// ID for each toolbar button
		public enum ButtonID
		{
			Select = -1,
			LoadMap = 0,
			SaveMap,
			LoadTileset,
			SaveTileset,
			TilesetBitmap,
			EditTileset,
			PaintTiles,
			PaintCollision,
			EditSprites,
			NewLayer,
			DeleteLayer,
			LayerUp,
			LayerDown,
			TileSize,
			SetLayerSize,
			NumButtons
		};
		/// <summary>
		/// Carried in data1 of every User message this editor handles; MessageHandler switches on
		/// it.
		/// </summary>
		public enum MapEditorMessages
		{
			ButtonDepressed,
			DrawOntoMap,
			FileDialog,
			MapContact,
			TileViewer,
			LayerSizeEdit,
			SpriteViewer,
			TileSizeEdit
		};
		/// <summary>
		/// Sent back by the file dialog as data2, with the chosen path as the message's dataObject.
		/// </summary>
		public enum MapEditorFileDialogOperations
		{
			LoadMap,
			SaveMap,
			LoadTileSet,
			SaveTileSet,
			NewTileSet
		};
		/// <summary>
		/// Carried in data2 of TileViewer messages and handled by HandleTileSetWindowMessage.
		/// </summary>
		public enum MapTileSetWindowMessages
		{
			GrabTiles,
			CollisionDrawingStart,
			CollisionDrawingEnd,
			SetCollision,
			UnsetCollision
		}
		public Jalromex.UI.UI mUI;
		Jalromex.UI.TabWindow mLayerTabWindow;
		Jalromex.UI.Window mHelpWindow;
		Jalromex.UI.TextWidget mHelpWidget;
		MapEditorTileSetWindow mTileDisplay;
		MapEditorSpriteWindow mSpriteDisplay;
		private Jalromex.UI.Window mToolbox;
		/// <summary>
		/// Row i describes toolbox button i: column 0 is its tooltip and column 1 is both its
		/// widget name and the suffix of its image, "resources/bitmaps/ui/button_&lt;name&gt;.png".
		/// Rows must stay in ButtonID order, or a button would show one picture and fire another
		/// action.
		/// </summary>
		private string[,] mButtonInfo = {
			{"Load a map", "loadmap"},
			{"Save this map", "savemap"},
			{"Load a tileset", "loadtileset"},
			{"Save this tileset", "savetileset"},
			{"Start a new tile set with a new bitmap", "newtileset"},
			{"Edit this tile set's properties", "edittileset"},
			{"Paint tiles", "painttiles"},
			{"Paint collision", "paintcollision"},
			{"Edit entities", "entities"},
			{"New layer", "newlayer"},
			{"Delete this layer", "deletelayer"},
			{"Move layer towards front", "layerforward"},
			{"Move layer towards back", "layerback"},
			{"Change tile size", "tilesize"},
			{"Change layer size", "layersize"}
		};
		private Camera2D mCamera;
		private BitmapFont mFont;
		/// <summary>
		/// Both recorders are updated once at the start of each Update, before the UI or any
		/// handler reads them.
		/// </summary>
		private KeyboardStateRecorder mControllers = new KeyboardStateRecorder();
		private Jalromex.Input.MouseStateRecorder mMouse = new Jalromex.Input.MouseStateRecorder();
		/// <summary>
		/// Cycles 1 → 2 → 0 → 1 with each press of O.
		/// </summary>
		private int mRenderOnionLayers = 1;

		/// <summary>
		/// Each MapEditorTabPane gets the camera when it is built, so swapping the camera rebuilds
		/// the panes; otherwise they would keep drawing through the old camera.
		/// </summary>
		public Camera2D Camera
		{
			set 
			{ 
				mCamera = value; 
				ResetTabPane();	
			}
		}
		
		/// <summary>
		/// Toggled with C and passed to the brush preview's Draw so collision is shown or hidden
		/// alongside the map.
		/// </summary>
		private bool mDrawCollision = true;
		public bool DrawCollision
		{
			get {return mDrawCollision;}
		}
		
		/// <summary>
		/// One GLSprite per tile-set surface, keyed by the Surface itself. It is filled in the
		/// constructor for the layers present then; Dictionary.Add throws if two layers return the
		/// same Surface object.
		/// </summary>
		private Dictionary<Surface, GLSprite> mTileSetSprites = new Dictionary<Surface, GLSprite>();
		
		
		/// <summary>
		/// Undo/redo history. OperationPending tells whether an operation is open, and the tile
		/// handlers use it to tell a left-button paint stroke apart from a right-button copy drag.
		/// </summary>
		ActionManager mActionManager = new ActionManager();
		private GraphicBox mTooltipBox;

		/// <summary>
		/// The selected entity's position when a drag began; on release the entity is put back here
		/// before the move action is recorded.
		/// </summary>
		private int mClickX, mClickY;
		/// <summary>
		/// Meaning depends on the handler: the last cell painted (so a held button paints each cell
		/// once), a sentinel of -1 or -10000 that forces the first cell to paint, the anchor cell
		/// of a right-button copy, or the offset from the mouse to a dragged entity's position.
		/// </summary>
		private int mPaintGridX, mPaintGridY;
		/// <summary>
		/// The brush: a stand-alone GridLayer holding the tiles to stamp. It is filled from the map
		/// (right drag) or from the tile-set palette, turned with Z/X/Y in MapOver, and stamped by
		/// MapDragged.
		/// </summary>
		private GridLayer mDrawLayer = new GridLayer(null);
		/// <summary>
		/// Copy rectangle in grid cells; X of -1 means no copy is pending. MapDragged grows it
		/// while the right button is held and MapReleased copies it into the brush and resets it.
		/// </summary>
		private Rectangle mCopyRect2 = new Rectangle(-1, -1, 0, 0);
		private GraphicBox mDragBox;
		
		
		private Level mLevel;
		/// <summary>
		/// Assigning null installs a fresh Level with one new layer, so the layer-based code always
		/// finds at least one layer; either way the tabs are rebuilt for the new layer count.
		/// </summary>
		public Level Level
		{
			get {return mLevel;}
			set
			{
				mLevel = value;
				if (value == null)
				{
					mLevel = new Level(mFactory);
					mLevel.Grid.AddNewLayer();
				}
				OnMapLoad();
			}
		}
		/// <summary>
		/// A grid layer index, recomputed from the selected tab on every Update by
		/// UpdateCurrentLayerIndex; it can be -1 when the grid has no layers.
		/// </summary>
		private int mCurrentLayer;
		/// <summary>
		/// Screen centre of the scaled tile-set image that the EditTileset branch of OnButtonUpdate
		/// uses to turn the mouse into a tile-set cell.
		/// </summary>
		private int mTileSetX = 400;
		private int mTileSetY = 300;
	
		EntityFactory mFactory;
		
		/// <summary>
		/// The entity outlined and dragged in entity mode; a further left click over the same spot
		/// cycles to the next entity there.
		/// </summary>
		Entity mSelectedEntity = null;
		/// <summary>
		/// Template for placing entities: only its Type is used when a new entity is created. Set
		/// by the right-click pipette or by picking in the entity palette.
		/// </summary>
		Entity mBrushEntity = null;
		
		public MapEditor(EntityFactory ef) : this(ef, null) {}
		/// <summary>
		/// Order matters: the level must exist before the sprite table and tabs are built, and the
		/// UI's base window image must be set before CreateUI, because ResetTabPane (reached from
		/// CreateMapView) reads NumLayers and BaseWindowImage.Border.
		/// </summary>
		public MapEditor(EntityFactory ef, Level level)
		{	
			mFactory = ef;
			
			if(level == null)
			{
				mLevel = new Level(ef);
			}
			else
			{
				mLevel = level;
			}
			

			for(int a = 0, b = mLevel.Grid.NumLayers; a < b; a++)
			{
				mTileSetSprites.Add(mLevel.Grid.Layer(a).TileSet.Surface, new GLSprite(mLevel.Grid.Layer(a).TileSet.Surface));
			}
			
			mCamera = new Camera2D();
			mCamera.Target = new Vector(400, 300, 0);
			
			mFont = new BitmapFont("resources/fonts/nekofont.fnt");
			

			mUI = new Jalromex.UI.UI(new Rectangle(0, 0, 800, 600), mFont);

			mTooltipBox = new GraphicBox("resources/bitmaps/ui/raisedbox.png", 3);
			mUI.SetBaseWindowImage(mTooltipBox);
			GraphicBox baseButtonPressedImage = new GraphicBox("resources/bitmaps/ui/pressedbox.png", 3);
			mUI.SetBaseButtonImage(mTooltipBox);
			mUI.SetBaseButtonPressedImage(baseButtonPressedImage);
			mDragBox = new GraphicBox("resources/bitmaps/ui/lineborder.png", 2);
			// The brush starts as a single cell.
			mDrawLayer.SetSize(1, 1);
			CreateUI();
		}
		
		/// <summary>
		/// The handler is subscribed before any window exists, so every message from the windows
		/// built below reaches MessageHandler.
		/// </summary>
		private void CreateUI()
		{
			mUI.OnMessageEvent += MessageHandler;
			
			CreateToolbox();
			CreateMapView();
			CreateHelpWindow();
			
			CreateTileViewer();
			CreateSpriteViewer();
		}
		
		/// <summary>
		/// Finds the entity types by asking the factory for type 0, 1, 2, … and adding each entity
		/// it returns. Probing stops after 10 nulls in a row, so gaps of up to nine unused ids are
		/// skipped. Example: types 0–4 exist and 5 onward return null; counter reaches 10 at type
		/// 14 and five entities are listed. The palette starts hidden because the editor starts in
		/// tile mode.
		/// </summary>
		private void CreateSpriteViewer()
		{
			WindowInitData wid = new WindowInitData();
			wid.Resizeable = true;
			wid.AlwaysOnTop = true;
			wid.CloseButton = false;
			wid.Moveable = true;
			wid.Name = "SpriteView";
			wid.Title = "Entity palette";
			wid.Tooltip = "Right click to pipette an entity - toggle with tab";
			mSpriteDisplay = new MapEditorSpriteWindow(mUI, new Rectangle(0, 520, 800, 80), wid);
			mUI.AddWindow(mSpriteDisplay);
			mSpriteDisplay.Hide();
			
			int type = 0;
			int counter = 0;
			bool done = false;
			
			while(!done)
			{
				Entity e = mFactory.CreateEntity(type, 0, 0, true, null);
				if(e == null)
				{
					counter++;
					if(counter >= 10) 
					{
						done = true;
					}
				}
				else
				{
					counter = 0;
					mSpriteDisplay.AddEntity(e);
				}
				
				type++;
			}
		}
		
		/// <summary>
		/// Created with no tile set; Update assigns the current layer's tile set every frame. The
		/// window gets this editor so it can call back into it.
		/// </summary>
		private void CreateTileViewer()
		{
			MapEditorTileSetWindowInitData wid = new MapEditorTileSetWindowInitData();
			wid.AlwaysOnTop = true;
			wid.CloseButton = false;
			wid.Moveable = true;
			wid.Name = "TileSetViewer";
			wid.Resizeable = true;
			wid.TileSet = null;
			wid.Title = "Tile set";
			wid.Tooltip = "Grab tiles with RMB - toggle window with tab";
			mTileDisplay = new MapEditorTileSetWindow(mUI, new Rectangle(520, 320, 260, 270), wid, this);
			mUI.AddWindow(mTileDisplay);
		}
		
		/// <summary>
		/// The lines describe the bindings handled in KeyboardInput. The window starts visible,
		/// matching mDrawInstructions starting true.
		/// </summary>
		private void CreateHelpWindow()
		{
			WindowInitData wid = new WindowInitData();
			wid.AlwaysOnTop = true;
			wid.Moveable = true;
			wid.Resizeable = true;
			wid.Name = "Help";
			wid.Title = "Help";
			wid.Tooltip = "Help window - toggle with 'h'";
			Window w = new Window(mUI, new Rectangle(100, 100, 556, 156), wid);
			mHelpWindow = w;
			mUI.AddWindow(w);
			
			TextWidgetInitData twid = new TextWidgetInitData();
			twid.Name = "HelpText";
			twid.Tooltip = "Help text - toggle with 'h'";
			twid.FillWindow = true;
			
			mHelpWidget = new TextWidget(mUI, new Rectangle(3, 16, 550, 150), twid);
			w.AddWidget(mHelpWidget);
			
			mHelpWidget.AddString("Feel free to resize this window by dragging the corners.");
			mHelpWidget.AddString("Space / Middle mouse / cursors - scroll view.");
			mHelpWidget.AddString("C - toggle collision rendering.");
			mHelpWidget.AddString("T - toggle toolbox.");
			mHelpWidget.AddString("Tab - toggle palette.");
			mHelpWidget.AddString("H - toggle this window.");
			mHelpWidget.AddString("----");
			mHelpWidget.AddString("Editing in the 'all layers' tab will operate on the top-most layer.");
			mHelpWidget.AddString("Right mouse button is used as a pipette.");
			mHelpWidget.AddString("Left mouse button is used to paint tiles, or in Entity mode to drag entities or to place new ones.");
			mHelpWidget.AddString("The palette may also be resized.");
		}

		/// <summary>
		/// The tab window covers the whole screen; its tabs (one per layer plus "All") are built by
		/// ResetTabPane.
		/// </summary>
		private void CreateMapView()
		{	
			WindowInitData wid = new WindowInitData();
			wid.Moveable = false;
			wid.Name = "MapViewer";
			wid.Title = "Map viewer";
			TabWindow w = new TabWindow(mUI, new Rectangle(0, 0, SdlDotNet.Graphics.Video.Screen.Width, SdlDotNet.Graphics.Video.Screen.Height), wid);
			mLayerTabWindow = w;
			
			mUI.AddWindow(mLayerTabWindow);
			
			ResetTabPane();
		}		
		
		/// <summary>
		/// Lays out 15 buttons, 32 px square, in two columns overlapping by 1 px: X steps 31, and
		/// after every second button X goes back 62 and Y down 31. Example: buttons 0 and 1 sit at
		/// (3,14) and (34,14), button 2 at (3,45); the last, button 14, is alone in the eighth row
		/// at y 231. Releasing button i sends a User message with data1 ButtonDepressed and data2
		/// i.
		/// </summary>
		private void CreateToolbox()
		{
			WindowInitData wid = new WindowInitData();
			wid.Moveable = true;
			wid.Name = "Toolbox";
			wid.Title = "toolbox";
			wid.AlwaysOnTop = true;
			wid.Tooltip = "T - show/hide";
			Window w = new Window(mUI, new Rectangle(SdlDotNet.Graphics.Video.Screen.Width - 70, 0, 69, 300), wid);
			mToolbox = w;
			mUI.AddWindow(w);
			
			Point buttonCorner = new Point(3, 14);
			
			int buttonCount = 0;
		
			for(int i = 0; i < 15; i++)
			{
				ButtonInitData butInit = new ButtonInitData();
				butInit.OnReleasedMessage = MessageType.User;
				butInit.Parent = w;
				butInit.Name = mButtonInfo[i, 1];
				butInit.Image = true;
				butInit.ImageResource = string.Format("resources/bitmaps/ui/button_{0}.png", mButtonInfo[i, 1]);
				butInit.Text = false;
				butInit.OnReleasedMessageData1 = ((int)MapEditorMessages.ButtonDepressed);
				butInit.OnReleasedMessageData2 = i;
				butInit.Tooltip = mButtonInfo[i, 0];
				Button b = new Button(mUI, new Rectangle(buttonCorner, new Size(32, 32)), butInit);
				w.AddWidget(b);
				
				
				buttonCorner.X += 31;
				
				buttonCount++;
				if(buttonCount == 2)
				{
					buttonCount = 0;
					buttonCorner.X -= 62;
					buttonCorner.Y += 31;
				}
			}
		}

		
		/// <summary>
		/// Clears undo history, selection and brush entity and recentres the camera, so nothing
		/// from the previous map carries into the one being loaded.
		/// </summary>
		private void Reset()
		{
			mCamera.Target = new Vector(400, 300, 0);
			mActionManager.Clear();
			mSelectedEntity = null;
			mBrushEntity = null;
		}
		
		/// <summary>
		/// Step order: poll input, map the selected tab to a layer, let the UI handle input (its
		/// result gates hotkeys and map editing), update the camera, then hotkeys. Any exception in
		/// the frame is shown in an error window instead of leaving Update.
		/// </summary>
		public void Update(float TimeInterval)
		{
			try
			{
				mControllers.Update();
				mMouse.Update();
				
				UpdateCurrentLayerIndex();
				
				mUIOverride = mUI.Update(mControllers, mMouse);
					
				// Cleared every frame so the camera only follows Target, which the panning code
				// moves.
				mCamera.TargetEntity = null;
				mCamera.Update(TimeInterval);
			
				if(!mUIOverride) 
				{ 
					KeyboardInput();
				}
					
				// Keeps the tile-set palette showing the current layer's tile set; skipped when
				// there is no current layer.
				if(mCurrentLayer > -1 && mLevel.Grid != null && mLevel.Grid.Layer(mCurrentLayer) != null && mTileDisplay != null)
				{
					mTileDisplay.TileSet = mLevel.Grid.Layer(mCurrentLayer).TileSet;
				}
			}
			catch(Exception e)
			{
				ErrorWindow(e);
			}
		}
		
		/// <summary>
		/// While Space or the middle button is held, mouse movement divided by zoom is added to the
		/// camera target; example: zoom 2 and a 10 px move shift the view 5 world units. The
		/// movement is then negated on the SDL mouse and the recorded position restored to the
		/// previous one, so the pointer stays in place while the view pans. Arrow keys add a fixed
		/// 8 world units per frame whatever the zoom.
		/// </summary>
		private void KeyboardInput()
		{
			Vector moveVector = new Vector(0, 0, 0);
			if(mControllers.KeyHeld(Key.Space) || mMouse.MButtonHeld)
			{
				moveVector += new Vector(mMouse.Movement.X / mCamera.Zoom, mMouse.Movement.Y / mCamera.Zoom, 0);
				Point pos = mMouse.Movement;
				Mouse.MousePositionChange = new Point(-pos.X, -mMouse.Movement.Y);
				mMouse.Position = new Point(mMouse.PrevX, mMouse.PrevY);
			}
			if(mControllers.KeyHeld(Key.LeftArrow))
			{
				moveVector.X -= 8;
			}
			if(mControllers.KeyHeld(Key.RightArrow))
			{
				moveVector.X += 8;
			}
			if(mControllers.KeyHeld(Key.UpArrow))
			{
				moveVector.Y -= 8;
			}
			if(mControllers.KeyHeld(Key.DownArrow))
			{
				moveVector.Y += 8;
			}
			mCamera.Target = mCamera.Target + moveVector;
			
			if(mControllers.KeyJustPressed(Key.W))
			{
				mCamera.ZoomOut();
			}
			if(mControllers.KeyJustPressed(Key.E))
			{
				mCamera.ZoomIn();
			}
			
			if(mControllers.KeyJustPressed(Key.C))
			{
				mDrawCollision = !mDrawCollision;
			}
			
			// mDrawInstructions mirrors the help window's visibility so H flips it.
			if(mControllers.KeyJustPressed(Key.H))
			{
				mDrawInstructions = !mDrawInstructions;
				if(mDrawInstructions)
				{
					mHelpWindow.Show();
				}
				else
				{
					mHelpWindow.Hide();
				}
			}
			
			// Tab toggles whichever palette belongs to the current mode: the entity palette in
			// entity mode, otherwise the tile-set palette.
			if(mControllers.KeyJustPressed(Key.Tab))
			{
				if(mMapMode == MapModeType.Sprites)
				{
					if(mSpriteDisplay.Hidden)
					{
						mSpriteDisplay.Show();
					}
					else
					{
						mSpriteDisplay.Hide();
					}
				}
				else if(mTileDisplay != null)
				{
					if(mTileDisplay.Hidden)
					{
						mTileDisplay.Show();
					}
					else
					{
						mTileDisplay.Hide();
					}
				}
			}
			
			if(mControllers.KeyJustPressed(Key.T))
			{
				if(mToolbox.Hidden)
				{
					mToolbox.Show();
				}
				else
				{
					mToolbox.Hide();
				}
			}
			
			// Undo and redo are refused while a mouse button is held, so the history is not
			// changed under an operation a drag may still have open.
			if(mControllers.KeyJustPressed(Key.U) && !mMouse.LButtonHeld && !mMouse.RButtonHeld)
			{
				mActionManager.Undo();
			}
			if(mControllers.KeyJustPressed(Key.I) && !mMouse.LButtonHeld && !mMouse.RButtonHeld)
			{
				mActionManager.Redo();
			}
			
			if(mControllers.KeyJustPressed(Key.O))
			{
				mRenderOnionLayers++;
				if(mRenderOnionLayers == 3)
				{
					mRenderOnionLayers = 0;
				}
			}
		}
		
		/// <summary>
		/// ResetTabPane puts "All" at tab 0 followed by layers from top to bottom, so tab k (k ≥ 1)
		/// shows layer NumLayers − k and "All" edits the topmost layer. Example with three layers:
		/// tabs All, 2, 1, 0 give indices 0→2, 1→2, 2→1, 3→0. With no layers tab 0 gives -1.
		/// </summary>
		private void UpdateCurrentLayerIndex()
		{
			mCurrentLayer = mLayerTabWindow.CurrentTabIndex;
			if(mCurrentLayer == 0)
			{
				mCurrentLayer = mLevel.Grid.NumLayers - 1;
			}
			else
			{
				mCurrentLayer = mLevel.Grid.NumLayers - mCurrentLayer;
			}
		}
		
		/// <summary>
		/// Per-frame mode handling keyed by a ButtonID, using the mouse in world coordinates from
		/// the camera and the full screen size. EditTileset edits tile-set collision directly,
		/// EditSprites forwards to EditSprites, and PaintCollision paints map cells solid with the
		/// left button and clears them with the right.
		/// </summary>
		private void OnButtonUpdate(ButtonID button)
		{
			int mouseXWorld = 0, mouseYWorld = 0;
			Point worldCoord = mCamera.ScreenToWorld(mMouse.Position, SdlDotNet.Graphics.Video.Screen.Size);
			mouseXWorld = worldCoord.X;
			mouseYWorld = worldCoord.Y;
			
			switch(button)
			{
				case ButtonID.EditTileset:
				{
					if(mLevel.Grid.Layer(mCurrentLayer) == null)
					{
						MessageBox("Please load a map or create a new layer.");
						return;
					}
					Surface surf = null;
					if(mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
					{
						surf = mLevel.Grid.Layer(mCurrentLayer).TileSet.Surface;
						if(surf != null)
						{
							if(mMouse.LButtonJustPressed || mMouse.RButtonJustPressed)
							{
								// A new operation opens only when none is open and the UI did not
								// take the input; the -1 sentinel makes the first cell under the
								// mouse always count as new.
								if(!mActionManager.OperationPending && CanDrawToMap)
								{
									mActionManager.StartNewOperation("Editing tile set collision");
									mPaintGridX = -1;
									mPaintGridY = -1;
								}
							}
							if(mMouse.LButtonHeld)
							{
								
								// The tile-set image is drawn centred on (mTileSetX, mTileSetY) at
								// the camera's zoom, so the cell is the offset from its left/top
								// edge divided by the scaled tile size. Example: 256 px wide, zoom
								// 1, 16 px tiles → left edge 272; mouse X 300 gives 28 / 16 =
								// 1.75, column 1.
								int w = (int)(surf.Width * mCamera.Zoom);
								int h = (int)(surf.Height * mCamera.Zoom);

								int x = (int)((mMouse.X - (mTileSetX - w / 2))  / (float)(mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom));
								int y = (int)((mMouse.Y - (mTileSetY - h / 2))  / (float)(mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom));
								// An action is added only when the cell under the mouse changes,
								// so holding still records one action rather than one per frame.
								if(mPaintGridX != x || mPaintGridY != y)
								{
									mPaintGridX = x; mPaintGridY = y;
									if(x >= 0 && x < mLevel.Grid.Layer(mCurrentLayer).TileSet.Width)
									{
										if(y >= 0 && y < mLevel.Grid.Layer(mCurrentLayer).TileSet.Height)
										{
											LevelTile t = new LevelTile();
											// Tile-set data is row-major: index = y × Width + x,
											// where Width is the tile set's width in tiles.
											t.Set(mLevel.Grid.Layer(mCurrentLayer).TileSet.GetTileData(y * mLevel.Grid.Layer(mCurrentLayer).TileSet.Width + x));
											t.mSolid = LevelTile.SolidEdges.All;
											mActionManager.AddAction(new MapEditorActionModifyTilesetData(mLevel.Grid.Layer(mCurrentLayer).TileSet, x, y, t, mLevel));
										}
									}
								}
							}
							if(mMouse.RButtonHeld)
							{	
								int w = (int)(surf.Width * mCamera.Zoom);
								int h = (int)(surf.Height * mCamera.Zoom);

								int x = (int)((mMouse.X - (mTileSetX - w / 2))  / (float)(mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom));
								int y = (int)((mMouse.Y - (mTileSetY - h / 2))  / (float)(mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom));
								if(mPaintGridX != x || mPaintGridY != y)
								{
									mPaintGridX = x; mPaintGridY = y;
									if(x >= 0 && x < mLevel.Grid.Layer(mCurrentLayer).TileSet.Width)
									{
										if(y >= 0 && y < mLevel.Grid.Layer(mCurrentLayer).TileSet.Height)
										{
											LevelTile t = new LevelTile();
											t.Set(mLevel.Grid.Layer(mCurrentLayer).TileSet.GetTileData(y * mLevel.Grid.Layer(mCurrentLayer).TileSet.Width + x));
											t.mSolid = LevelTile.SolidEdges.None;
											mActionManager.AddAction(new MapEditorActionModifyTilesetData(mLevel.Grid.Layer(mCurrentLayer).TileSet, x, y, t, mLevel));
										}
									}
								}
							}
							// The operation closes once neither button is held, so one stroke
							// undoes as a whole.
							if(mActionManager.OperationPending)
							{
								if(!mMouse.RButtonHeld && !mMouse.LButtonHeld)
								{
									mActionManager.EndCurrentOperation();
								}
							}
						}
					}
					break;
				}
				case ButtonID.EditSprites:
				{
					if(mLevel.Grid.Layer(mCurrentLayer) == null)
					{
						MessageBox("Please load a map or create a new layer.");
						return;
					}
					bool mousePosValid = CanDrawToMap;
					// Both buttons together do nothing, keeping selection and pipette from
					// fighting in one frame.
					if(mMouse.RButtonHeld && mMouse.LButtonHeld)
					{
						// don't allow both buttons to be held to avoid confusion
						return;
					}
					EditSprites(mouseXWorld, mouseYWorld, mousePosValid);
					break;
				}
				case ButtonID.PaintCollision:
				{
					if(mLevel.Grid.Layer(mCurrentLayer) == null)
					{
						MessageBox("Please load a map or create a new layer.");
						return;
					}
					// A press opens the "Drawing collision" operation; -1 makes the first cell
					// under the mouse differ from the last one painted.
					if(mMouse.LButtonJustPressed || mMouse.RButtonJustPressed)
					{
						if(!mActionManager.OperationPending)
						{
							mActionManager.StartNewOperation("Drawing collision");
							mPaintGridX = -1;
							mPaintGridY = -1;
						}
					}
					if(mMouse.LButtonHeld)
					{

					// Integer division by the tile size gives the grid cell; cells outside the
					// layer are rejected by the IsInGridWorld check on the world position.
					int x = mouseXWorld / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
					int y = mouseYWorld / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

						if( mLevel.Grid.IsInGridWorld(mouseXWorld, mouseYWorld, mCurrentLayer))
						{
							if(mPaintGridX != x || mPaintGridY != y)
							{
								mPaintGridX = x; mPaintGridY = y;
								if(mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
								{
									LevelTile t = new LevelTile();
									// The existing tile is copied and only its mSolid changed, so
									// painting collision keeps the tile's graphic.
									t.Set(mLevel.Grid.Layer(mCurrentLayer).GetTile(mPaintGridX, mPaintGridY));
									t.mSolid = LevelTile.SolidEdges.All;
									mActionManager.AddAction(new MapEditorActionModifyTile(mLevel, x, y, mCurrentLayer, t));
								}
							}
						}
					}
					if(mMouse.RButtonHeld)
					{

						int x = mouseXWorld / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
						int y = mouseYWorld / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

						if( mLevel.Grid.IsInGridWorld(mouseXWorld, mouseYWorld, mCurrentLayer))
						{
							if(mPaintGridX != x || mPaintGridY != y)
							{
								mPaintGridX = x; mPaintGridY = y;
								if(mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
								{
									LevelTile t = new LevelTile();
									t.Set(mLevel.Grid.Layer(mCurrentLayer).GetTile(mPaintGridX, mPaintGridY));
									t.mSolid = LevelTile.SolidEdges.None;
									mActionManager.AddAction(new MapEditorActionModifyTile(mLevel, x, y, mCurrentLayer, t));
								}
							}
						}
					}
					// Ends the stroke when both buttons are up.
					if(mActionManager.OperationPending && (!mMouse.RButtonHeld && !mMouse.LButtonHeld))
					{
						mActionManager.EndCurrentOperation();
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Called with world coordinates. Each call handles, in order: Backspace deletes the
		/// selection, a left press selects or places, G snaps a resting selection, a held left
		/// button drags, release records the move, and a right press pipettes.
		/// </summary>
		private void EditSprites(int MouseWorldX, int MouseWorldY, bool mousePosValid)
		{
			// Deletion is a single undoable operation, and the selection is cleared because the
			// entity left the layer.
			if(mControllers.KeyJustPressed(Key.Backspace))
			{
				if(mSelectedEntity != null)
				{
					mActionManager.StartNewOperation("Delete Entity");
					mActionManager.AddAction(new MapEditorActionDeleteEntity(mSelectedEntity, mCurrentLayer, mLevel));
					mActionManager.EndCurrentOperation();
					mSelectedEntity = null;
				}
			}
			
			if(mMouse.LButtonJustPressed)
			{
				// Left clicks are ignored while Tab is held, since Tab also toggles the palette.
				if(!mControllers.KeyHeld(Key.Tab))
				{
					if(mousePosValid)
					{
						// With an entity already selected, the next click asks for the entity
						// after it under the cursor, so stacked entities can be reached one by
						// one.
						if(mSelectedEntity == null)
						{
							mSelectedEntity = mLevel.Grid.Layer(mCurrentLayer).GetFirstEntity(MouseWorldX, MouseWorldY);
						}
						else
						{
							mSelectedEntity = mLevel.Grid.Layer(mCurrentLayer).GetNextEntity(mSelectedEntity, MouseWorldX, MouseWorldY);
						}
						if(mSelectedEntity != null)
						{
							// Records the start position and the mouse-to-entity offset so the
							// drag keeps the grab point, opens "Move entity" (closed on release),
							// and drops the brush so later clicks select rather than place.
							mClickX = mSelectedEntity.X;
							mClickY = mSelectedEntity.Y;
							mPaintGridX = mSelectedEntity.X - MouseWorldX;
							mPaintGridY = mSelectedEntity.Y - MouseWorldY;
		
							mActionManager.StartNewOperation("Move entity");
							mBrushEntity = null;
						}
						else
						{
							// if brush entity exists, place object
							if(mBrushEntity != null)
							{
								// snapping
								int newX = MouseWorldX;
								int newY = MouseWorldY;
								// Snapping adds half a tile before integer division, rounding to
								// the nearest grid corner. Example with 16 px tiles: x 23 → (23 +
								// 8) / 16 = 1 → 16; x 25 → 33 / 16 = 2 → 32.
								if(mControllers.KeyHeld(Key.G))
								{
									int tileWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
									int tileHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
									int tileX = (int)(newX + tileWidth / 2) / tileWidth;
									int tileY = (int)(newY + tileHeight / 2) / tileHeight;
									
									newX = tileX * tileWidth;
									newY = tileY * tileHeight;
								}
								mActionManager.StartNewOperation("Create Entity");
								// Only the brush's Type goes into the create action; the new
								// entity is placed at the (possibly snapped) mouse position on the
								// current layer.
								mActionManager.AddAction(new MapEditorActionCreateEntity(mBrushEntity.Type, 0, newX, newY, true, mCurrentLayer, mLevel));
								mActionManager.EndCurrentOperation();
							}
						}
					}
				}
			}
			
			// With the left button up and G held, a selected entity that is off-grid is snapped as
			// its own undoable operation; if it is already on the grid nothing is recorded.
			if(!(mMouse.LButtonHeld))
			{
				// snap to grid
				if(mControllers.KeyHeld(Key.G) && mSelectedEntity != null)
				{
					int oldX = mSelectedEntity.X;
					int oldY = mSelectedEntity.Y;
					
					int tileWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
					int tileHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
					int x = (int)(mSelectedEntity.X + tileWidth / 2) / tileWidth;
					int y = (int)(mSelectedEntity.Y + tileHeight / 2) / tileHeight;
					int newX = x * tileWidth;
					int newY = y * tileHeight;
					
					if(newX != oldX || newY != oldY)
					{
						mActionManager.StartNewOperation("Snap Entity to grid");
						mActionManager.AddAction(new MapEditorActionMoveEntity(mSelectedEntity, newX, newY, mLevel));
						mActionManager.EndCurrentOperation();
					}
				}
			}
			
			// While dragging, the entity is moved directly with no action; the move enters the
			// history once, on release.
			if(mMouse.LButtonHeld)
			{
				if(mousePosValid != false)
				{
					if(mSelectedEntity != null)
					{
						if(mControllers.KeyHeld(Key.G))
						{
							int tileWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
							int tileHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
							int tileX = (int)(MouseWorldX + mPaintGridX + tileWidth / 2) / tileWidth;
							int tileY = (int)(MouseWorldY + mPaintGridY + tileHeight / 2) / tileHeight;
							mSelectedEntity.Position = new Vector(tileX * tileWidth, tileY * tileHeight, 0);
						}
						else
						{
							mSelectedEntity.Position = new Vector(MouseWorldX + mPaintGridX, MouseWorldY + mPaintGridY, 0);
						}
					}
				}
			}
			else
			{
				// If the entity ended somewhere other than where it started, it is put back at its
				// start before the move action is added with the final position, so the recorded
				// move begins where the drag began. The operation closes either way.
				if(mActionManager.OperationPending && mSelectedEntity != null)
				{
					if(mClickX != MouseWorldX + mPaintGridX || mClickY != MouseWorldY + mPaintGridY)
					{
						mSelectedEntity.Position = new Vector(mClickX, mClickY, 0);
						mActionManager.AddAction(new MapEditorActionMoveEntity(mSelectedEntity, MouseWorldX + mPaintGridX, MouseWorldY + mPaintGridY, mLevel));
					}
					mActionManager.EndCurrentOperation();
				}
			}
			
			// Right press makes the first entity under the cursor the brush, or clears the brush
			// if there is none.
			if(mMouse.RButtonJustPressed)
			{
				if(mousePosValid)
				{
					// grab entity's attributes and use the new entity to place it
					Entity e = mLevel.Grid.Layer(mCurrentLayer).GetFirstEntity(MouseWorldX, MouseWorldY);
					mBrushEntity = e;
				}
			}
		}

		/// <summary>
		/// Turns the mouse into world space as (mouse − view origin) / zoom + visible world origin;
		/// example: view X 2, mouse X 102, zoom 2, visible world X 300 → 350. A left press opens
		/// "Drawing tiles" with a -10000 sentinel so the first cell always paints; a right press
		/// with no open operation stores the anchor cell of a copy.
		/// </summary>
		private void MapClicked()
		{
			mLevel.Grid.Layer(mCurrentLayer).Duplicate();
			if(mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
			{
				Rectangle view =  mLayerTabWindow.CurrentTab.ViewPane;
				Point termOrigin = mCamera.GetWorldOrigin(view.Size);
				Rectangle screenWorld = mCamera.GetScreenWindowInWorldCoords(view.Size);
	
				// world space
				int clickX = (int)((mMouse.X - view.X) / mCamera.Zoom) + screenWorld.X;
				int clickY = (int)((mMouse.Y - view.Y) / mCamera.Zoom) + screenWorld.Y;

				if(mMouse.LButtonJustPressed && !mActionManager.OperationPending)
				{
					mActionManager.StartNewOperation("Drawing tiles");
					mPaintGridX = -10000; mPaintGridY = -10000;
				}
				else if(mMouse.RButtonJustPressed)
				{
					if(!mActionManager.OperationPending)
					{
						int x = clickX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
						int y = clickY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
						mPaintGridX = x;
						mPaintGridY = y;
					}
				}
			}
		}
		/// <summary>
		/// Left held during an open operation stamps the whole brush with its top-left on the
		/// hovered cell, once per cell change, skipping brush cells that fall outside the layer.
		/// Right held with no operation open stretches the copy rectangle between the anchor and
		/// the hovered cell, both inclusive.
		/// </summary>
		private void MapDragged()
		{
			if(mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
			{
				Rectangle view =  mLayerTabWindow.CurrentTab.ViewPane;
				Point termOrigin = mCamera.GetWorldOrigin(view.Size);
				Rectangle screenWorld = mCamera.GetScreenWindowInWorldCoords(view.Size);
	
				// world space
				int clickX = (int)((mMouse.X - view.X) / mCamera.Zoom) + screenWorld.X;
				int clickY = (int)((mMouse.Y - view.Y) / mCamera.Zoom) + screenWorld.Y;

				int x = clickX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
				int y = clickY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
				if(mMouse.LButtonHeld)
				{
					if(mActionManager.OperationPending)
					{
						if(mPaintGridX != x || mPaintGridY != y)
						{
							mPaintGridX = x; mPaintGridY = y;
							if(mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
							{
								for(int i = 0; i < mDrawLayer.Width; i++)
								{
									for(int j = 0; j < mDrawLayer.Height; j++)
									{
										if(mLevel.Grid.IsInGridTile(x + i, y + j, mCurrentLayer))
										{											
											LevelTile t = mDrawLayer.GetTile(i, j);
											mActionManager.AddAction(new MapEditorActionModifyTile(mLevel, x + i, y + j, mCurrentLayer, t));
										}
									}
								}
							}
						}
					}
				}
				if(!mActionManager.OperationPending && mMouse.RButtonHeld)
				{
						// Example: anchor (5,3), cursor (2,4) → X 2, Width 4, Y 3, Height 2.
						if(x >= mPaintGridX)
						{
							mCopyRect2.X = mPaintGridX;
							mCopyRect2.Width = x - mPaintGridX + 1;
						}
						else
						{
							mCopyRect2.X = x;
							mCopyRect2.Width = mPaintGridX - x + 1;
						}
						if(y >= mPaintGridY)
						{
							mCopyRect2.Y = mPaintGridY;
							mCopyRect2.Height = y - mPaintGridY + 1;
						}
						else
						{
							mCopyRect2.Y = y;
							mCopyRect2.Height = mPaintGridY - y + 1;
						}
				}
			}
		}
		/// <summary>
		/// Runs after every tile or collision contact. The brush's tile set is loaded once and then
		/// copied from the current layer's tile set whenever they differ, so the preview and
		/// stamped cells use the layer's graphics.
		/// </summary>
		private void MapUpdate()
		{
			if(mDrawLayer.TileSet == null)
			{
				mDrawLayer.LoadTileset("default");
			}
			if(mLevel.Grid.Layer(mCurrentLayer) != null && mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.DiffersFrom(mDrawLayer.TileSet))
			{
				mDrawLayer.TileSet.CopyFrom(mLevel.Grid.Layer(mCurrentLayer).TileSet);
			}
		}
		/// <summary>
		/// Z rotates (counter-clockwise with Shift), X and Y flip the brush, but only with no
		/// button held and the UI not taking input, so a stroke's brush never changes mid-stroke.
		/// </summary>
		private void MapOver()
		{	
			if(!mUIOverride && !mMouse.LButtonHeld && !mMouse.RButtonHeld)
			{
				if(mControllers.KeyJustPressed(Key.Z))
				{
					bool ccw = false;
					if(mControllers.KeyHeld(Key.LeftShift) || mControllers.KeyHeld(Key.RightShift))
					{ 
						ccw = true; 
					}
					mDrawLayer.Rotate(ccw);
				}
				if(mControllers.KeyJustPressed(Key.X))
				{
					mDrawLayer.FlipX();
				}
				if(mControllers.KeyJustPressed(Key.Y))
				{
					mDrawLayer.FlipY();
				}
			}
		}
		/// <summary>
		/// Releasing the left button closes an open stroke. Once the right button is up and nothing
		/// is open, a pending copy rectangle is copied cell by cell into the brush, which is
		/// resized to match.
		/// </summary>
		private void MapReleased()
		{
			if(mActionManager.OperationPending)
			{
				if(!mMouse.LButtonHeld)
				{
					mActionManager.EndCurrentOperation();
				}
			}
			if(!mMouse.RButtonHeld && !mActionManager.OperationPending)
			{
				if(mCopyRect2.X > -1)
				{
					if(mCopyRect2.Width < 1)
					{
						mCopyRect2.X -= mCopyRect2.Width;
						mCopyRect2.Width = -mCopyRect2.Width;
					}
					if(mCopyRect2.Height < 1)
					{
						mCopyRect2.Y -= mCopyRect2.Height;
						mCopyRect2.Height = -mCopyRect2.Height;
					}
					mDrawLayer.SetSize(mCopyRect2.Width, mCopyRect2.Height);
					for(int x = 0; x < mCopyRect2.Width; x++)
					{
						for(int y = 0; y < mCopyRect2.Height; y++)
						{	
							mDrawLayer.GetTile(x, y).Set(mLevel.Grid.Layer(mCurrentLayer).GetTile(mCopyRect2.X + x, mCopyRect2.Y + y));
						}
					}
					// Setting X back to -1 marks that no copy is pending.
					mCopyRect2.X = -1; 
					mCopyRect2.Y = -1;
				}
			}
		}

		/// <summary>
		/// Reset runs before loading so history and entity selection from the old map are gone;
		/// then resources load and tabs are rebuilt. Failures go to an error window.
		/// </summary>
		private void LoadMap(string fileToLoad)
		{
			try{
				Reset();
				mLevel.Load(fileToLoad);
				mLevel.LoadResources();
				OnMapLoad();
			}
			catch (System.Exception e)
			{
				ErrorWindow(e);
			}
		}
		/// <summary>
		/// Tracks whether the help window is shown; toggled with H.
		/// </summary>
		private bool mDrawInstructions = true;
	
		/// <summary>
		/// Runs once per toolbox button release. File buttons only open a dialog; its result
		/// returns through MessageHandler's FileDialog branch. Mode buttons switch mMapMode and
		/// swap palettes.
		/// </summary>
		private void OnButtonDepressed(ButtonID button)
		{
			switch(button)
			{
				case ButtonID.LoadMap:
				{
					string fdpath = "resources/levels";
					string fdmask = "*.xml";
					CreateFileDialog(fdpath, fdmask, MapEditorFileDialogOperations.LoadMap);
					break;
				}
				case ButtonID.LoadTileset:
				{
					string fdpath = "resources/bitmaps/tilesets";
					string fdmask = "*.tileset";
					CreateFileDialog(fdpath, fdmask, MapEditorFileDialogOperations.LoadTileSet);
					break;
				}
				case ButtonID.TilesetBitmap:
				{
					string fdpath = "resources/bitmaps/tilesets";
					string fdmask = "*.*";
					CreateFileDialog(fdpath, fdmask, MapEditorFileDialogOperations.NewTileSet);
					break;
				}
				case ButtonID.SaveMap:
				{
					string fdpath = "resources/levels";
					string fdmask = "*.xml";
					CreateFileDialog(fdpath, fdmask, MapEditorFileDialogOperations.SaveMap);
					break;
				}
				case ButtonID.TileSize:
				{
					// With "All" selected the view moves to tab 1, the topmost layer, which is
					// already the layer mCurrentLayer points to, so the dialog shows and edits
					// that layer.
					int tabIndex = mLayerTabWindow.CurrentTabIndex;
					if(tabIndex == 0)
					{
						mLayerTabWindow.CurrentTabIndex = 1;
					}
					TileSizeDialogInitData tsd = new TileSizeDialogInitData();
					tsd.LayerIndex = mCurrentLayer;
					tsd.CurrentWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
					tsd.CurrentHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
					int width = 200;
					int height = 120;
					// 200 × 120 dialog centred on screen; its answer comes back as a TileSizeEdit
					// message.
					TileSizeDialog fd = new TileSizeDialog(mUI, new Rectangle((int)(SdlDotNet.Graphics.Video.Screen.Width / 2 - width / 2), (int)(SdlDotNet.Graphics.Video.Screen.Height / 2 - height / 2), width, height), tsd);
					mUI.AddWindow(fd);
					break;
				}
				case ButtonID.SetLayerSize:
				{
					int tabIndex = mLayerTabWindow.CurrentTabIndex;
					if(tabIndex == 0)
					{
						mLayerTabWindow.CurrentTabIndex = 1;
					}
					LayerPropertiesDialogInitData lpd = new LayerPropertiesDialogInitData();
					lpd.LayerIndex = mCurrentLayer;
					lpd.CurrentWidth = mLevel.Grid.Layer(mCurrentLayer).Width;
					lpd.CurrentHeight = mLevel.Grid.Layer(mCurrentLayer).Height;
					int width = 200;
					int height = 120;
					LayerPropertiesDialog fd = new LayerPropertiesDialog(mUI, new Rectangle((int)(SdlDotNet.Graphics.Video.Screen.Width / 2 - width / 2), (int)(SdlDotNet.Graphics.Video.Screen.Height / 2 - height / 2), width, height), lpd);
					mUI.AddWindow(fd);
					break;
				}
				case ButtonID.SaveTileset:
				{
					string fdpath = "resources/levels";
					string fdmask = "*.tileset";
					CreateFileDialog(fdpath, fdmask, MapEditorFileDialogOperations.SaveTileSet);
					break;
				}
				// The new layer is added through an undoable action, then the tabs are rebuilt to
				// include it.
				case ButtonID.NewLayer:
				{
					mActionManager.StartNewOperation("New Layer");
					mActionManager.AddAction(new MapEditorActionNewLayer(mLevel));
					mActionManager.EndCurrentOperation();
					OnNewLayer();
					break;
				}
				// Nothing happens on the "All" tab. After deletion the index is pulled back inside
				// the new layer count, and it is recomputed from the rebuilt tabs on the next
				// Update.
				case ButtonID.DeleteLayer:
				{
					int tabIndex = mLayerTabWindow.CurrentTabIndex;
					if(tabIndex == 0)
					{
						return;
					}
					if(mLevel.Grid.Layer(mCurrentLayer) != null)
					{
						mActionManager.StartNewOperation("Delete layer");
						mActionManager.AddAction(new MapEditorActionDeleteLayer(mLevel, mLevel.Grid.Layer(mCurrentLayer), mCurrentLayer));
						mActionManager.EndCurrentOperation();
						if(mCurrentLayer >= mLevel.Grid.NumLayers && mCurrentLayer > 0)
						{
							mCurrentLayer--;
						}
					}
					OnDeleteLayer();
					break;
				}
				// Swaps with the layer one index lower, the one further back; this swap is not
				// recorded in the undo history.
				case ButtonID.LayerDown:
				{
					int tabIndex = mLayerTabWindow.CurrentTabIndex;
					if(tabIndex == 0)
					{
						return;
					}
					mLevel.Grid.SwapLayers(mCurrentLayer, mCurrentLayer - 1);
					ResetTabPane();
					break;
				}
				case ButtonID.LayerUp:
				{
					int tabIndex = mLayerTabWindow.CurrentTabIndex;
					if(tabIndex == 0)
					{
						return;
					}
					mLevel.Grid.SwapLayers(mCurrentLayer, mCurrentLayer + 1);
					ResetTabPane();
					break;
				}
				// The tile-set palette is shown only if the entity palette was showing, so palette
				// visibility carries across modes; the entity palette is hidden. EditSprites below
				// does the mirror image.
				case ButtonID.PaintTiles:
				{
					mMapMode = MapModeType.Tiles;
					if(!mSpriteDisplay.Hidden)
					{
						mTileDisplay.Show();
					}
					mSpriteDisplay.Hide();
					break;
				}
				case ButtonID.PaintCollision:
				{
					mMapMode = MapModeType.Collision;
					break;
				}
				case ButtonID.EditSprites:
				{
					mMapMode = MapModeType.Sprites;
					if(!mTileDisplay.Hidden)
					{
						mSpriteDisplay.Show();
					}
					mTileDisplay.Hide();
					break;
				}
			}

		}
		
		/// <summary>
		/// Only one window named "FileDialog" may exist; a request while one is open is ignored.
		/// The 250 × 350 dialog is centred horizontally at y 100 and answers with a User message
		/// holding FileDialog and the operation.
		/// </summary>
		private void CreateFileDialog(string path, string mask, MapEditorFileDialogOperations operation)
		{
			string name = "FileDialog";
			if(mUI.ContainsWindow(name))
			{
				return;
			}

			FileDialogInitData fdid = new FileDialogInitData();
			fdid.AlwaysOnTop = true;
			fdid.BasePath = path;
			fdid.CloseButton = true;
			fdid.FileMask = mask;
			fdid.Moveable = true;
			fdid.Resizeable = false;
			fdid.Title = "Files";
			fdid.Name = name;
			fdid.Message = MessageType.User;
			fdid.MessageData1 = (int)MapEditorMessages.FileDialog;
			fdid.MessageData2 = (int)operation;
			int width = 250;
			
			FileDialog fd = new FileDialog(mUI, new Rectangle((int)(SdlDotNet.Graphics.Video.Screen.Width / 2 - width / 2), 100, width, 350), fdid);
			mUI.AddWindow(fd);
		}
		
		/// <summary>
		/// Draws the UI, then the hovered widget's tooltip 24 px below and right of the mouse,
		/// pushed back inside the screen. Example: 800 px screen, mouse X 760, tooltip 100 wide → X
		/// 784, right edge 884, shifted to 700. Map overlays are drawn separately in DrawOntoMap.
		/// </summary>
		public void Draw()
		{
			mUI.Draw(new Point(0, 0), Color.White);
			if(mUI.TooltipWidget != null)
			{
				string tooltip = mUI.TooltipWidget.Tooltip;
				if(tooltip != null)
				{
					int width = mUI.Font.GetStringWidth(tooltip);
					Rectangle pos = new Rectangle(mMouse.X + 24, mMouse.Y + 24, width, mUI.Font.LineHeight);
					
					if(pos.Right > SdlDotNet.Graphics.Video.Screen.Rectangle.Right)
					{
						pos.X = pos.X - (pos.Right - SdlDotNet.Graphics.Video.Screen.Rectangle.Right);
					}
					if(pos.Bottom > SdlDotNet.Graphics.Video.Screen.Rectangle.Bottom)
					{
						pos.Y = pos.Y - (pos.Bottom - SdlDotNet.Graphics.Video.Screen.Rectangle.Bottom);
					}
					
					mTooltipBox.Draw(pos, Color.FromArgb(192, 192, 192, 192));
					mUI.Font.PrintString(tooltip, pos.X, pos.Y, Color.White, true);
				}
			}
		}
		
		/// <summary>
		/// Draws overlays in screen space with screen = world × zoom + world origin + view origin.
		/// Entity mode outlines the selection with two nested rectangles (a 2 px frame) and draws
		/// the brush entity at the cursor, snapped with G. Tile mode shows the copy rectangle while
		/// right is held, otherwise the brush and its outline on the hovered cell, hidden while Tab
		/// is held. Collision mode draws nothing here.
		/// </summary>
		private void DrawOntoMap()
		{	
			try
			{
				int x = 0;
				int y = 0;
				Rectangle view =  mLayerTabWindow.CurrentTab.ViewPane;
				Point termOrigin = mCamera.GetWorldOrigin(view.Size);
				Rectangle screenWorld = mCamera.GetScreenWindowInWorldCoords(view.Size);
	
			// world space
			int clickX = (int)((mMouse.X - view.X) / mCamera.Zoom) + screenWorld.X;
			int clickY = (int)((mMouse.Y - view.Y) / mCamera.Zoom) + screenWorld.Y;

				switch(mMapMode)// switch for painting mode
				{
					case MapModeType.Sprites:
					{
						if(mSelectedEntity != null)
						{
							Rectangle box = mSelectedEntity.Box();
							box.X = (int)(box.X * mCamera.Zoom);
							box.Y = (int)(box.Y * mCamera.Zoom);
							box.X += (int)(termOrigin.X);
							box.Y += (int)(termOrigin.Y);
							box.X += view.X;
							box.Y += view.Y;
							box.Width = (int)(box.Width * mCamera.Zoom);
							box.Height = (int)(box.Height * mCamera.Zoom);
							VectorRenderer.DrawRectNow(box, Color.White);
							box.X += 1;
							box.Y += 1;
							box.Width -= 2;
							box.Height -= 2;
							VectorRenderer.DrawRectNow(box, Color.White);
						}
						if(mBrushEntity != null)
						{
							x = clickX; y = clickY;
							if(mControllers.KeyHeld(Key.G))
							{
								int tileWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
								int tileHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
								int tileX = (int)(x + tileWidth / 2) / tileWidth;
								int tileY = (int)(y + tileHeight / 2) / tileHeight;
								x = tileX * tileWidth;
								y = tileY * tileHeight;
							}
							mBrushEntity.Draw((int)(x * mCamera.Zoom + termOrigin.X + view.X), (int)(y * mCamera.Zoom + termOrigin.Y + view.Y), mCamera.Zoom, Color.FromArgb(255, 255, 255, 255));
						}
						break;
					}
					
					
					case MapModeType.Tiles:
					{
						if(!mControllers.KeyHeld(Key.Tab))
						{
							if(mLevel.Grid.Layer(mCurrentLayer) != null && mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
							{
								int mouseXGrid = clickX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
								int mouseYGrid = clickY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
								if(mMouse.RButtonHeld)
								{
									x = view.X + (int)termOrigin.X + (int)(mCopyRect2.X * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom);
									y = view.Y + (int)termOrigin.Y + (int)(mCopyRect2.Y * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom);
									VectorRenderer.DrawRectNow(new Rectangle(x, y, (int)(mCopyRect2.Width * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom), (int)(mCopyRect2.Height * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom)), Color.FromArgb(255, 255, 255, 255));
								}
								else
								{
									x = view.X + (int)termOrigin.X + (int)(mouseXGrid * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom);
									y = view.Y + (int)termOrigin.Y + (int)(mouseYGrid * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom);
									mDrawLayer.Draw(view, new Point(x, y), mCamera.Zoom, Color.White, mDrawCollision);
									VectorRenderer.DrawRectNow(new Rectangle(x, y, (int)(mDrawLayer.Width * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom), (int)(mDrawLayer.Height * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom)), Color.FromArgb(255, 255, 255, 255));
								}
							}
						}
						break;
					}
				}

				DrawInstructions();
			}
			catch(Exception e)
			{
				ErrorWindow(e);
			}
		}
		
		private void DrawInstructions()
		{
		}
		
		/// <summary>
		/// Shows a message window with a fixed title.
		/// </summary>
		private void MessageBox(string message)
		{
			MessageWindow("A message to you!", message);
		}
		
		/// <summary>
		/// False when this frame's UI update took the input, so map edits don't also fire under a
		/// window.
		/// </summary>
		private bool CanDrawToMap
		{
			get
			{
				if(mUIOverride)
				{
					return false;
				}
				return true;
			}
		}
		
		/// <summary>
		/// Drag and close messages need no work here. User messages are dispatched on data1; the
		/// FileDialog branch acts on the current layer's tile set for tile-set operations, and a
		/// new tile set is cut into 16 × 16 tiles.
		/// </summary>
		public void MessageHandler(Jalromex.UI.Widget sender, Jalromex.UI.MessageType messageType, int data1, int data2, object dataObject)
		{
			switch(messageType)
			{
				case MessageType.WindowDragStart:
				case MessageType.WindowDragEnd:
				case MessageType.Close:
				{
					break;
				}
				
				case MessageType.User:
				{
					switch ((MapEditorMessages)data1)
					{
						case MapEditorMessages.ButtonDepressed:
						{
							ButtonID button = (ButtonID)data2;
							OnButtonDepressed(button);
							break;
						}
						case MapEditorMessages.DrawOntoMap:
						{
							DrawOntoMap();
							break;
						}
						case MapEditorMessages.FileDialog:
						{
							Jalromex.Editors.MapEditor.MapEditorFileDialogOperations operation = (MapEditorFileDialogOperations)data2;
							switch(operation)
							{
								case MapEditorFileDialogOperations.LoadMap:
								{
									LoadMap((string)dataObject);
									break;
								}
								case MapEditorFileDialogOperations.SaveMap:
								{
									SaveMap((string)dataObject);
									break;
								}
								case MapEditorFileDialogOperations.LoadTileSet:
								{
									mLevel.Grid.Layer(mCurrentLayer).TileSet.Load((string)dataObject);
									break;
								}
								case MapEditorFileDialogOperations.NewTileSet:
								{
									mLevel.Grid.Layer(mCurrentLayer).TileSet.CreateFromTexture((string)dataObject, 16, 16);
									break;
								}
								case MapEditorFileDialogOperations.SaveTileSet:
								{
									mLevel.Grid.Layer(mCurrentLayer).TileSet.Save((string)dataObject);
									break;
								}
							}
							break;
						}
						case MapEditorMessages.MapContact:
						{
							HandleMapContactMessage(data2, dataObject);
							break;
						}
						case MapEditorMessages.TileViewer:
						{
							HandleTileSetWindowMessage(data2, dataObject);
							break;
						}
						case MapEditorMessages.LayerSizeEdit:
						{
							HandleLayerSizeEditMessage(data2, dataObject);
							break;
						}
						// Picking an entity in the palette makes it the brush for placement.
						case MapEditorMessages.SpriteViewer:
						{
							Entity e = (Entity)dataObject;
							mBrushEntity = e;
							break;
						}
						case MapEditorMessages.TileSizeEdit:
						{
							HandleTileSizeEditMessage(data2, dataObject);
							break;
						}
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// data2 is the layer index and dataObject a Size. After the undoable change, the brush's
		/// tile set is copied again from the current layer so the preview uses the new tile size.
		/// </summary>
		private void HandleTileSizeEditMessage(int data2, object dataObject)
		{	
			int width, height;
			width = ((Size)dataObject).Width;
			height = ((Size)dataObject).Height;
			mActionManager.StartNewOperation("Modify tile size");
			mActionManager.AddAction(new MapEditorActionChangeTileSize(mLevel, data2, width, height));
			mActionManager.EndCurrentOperation();
			mDrawLayer.TileSet.CopyFrom(mLevel.Grid.Layer(mCurrentLayer).TileSet);
		}
		
		/// <summary>
		/// Same layout as the tile-size message; the resize is one undoable operation on layer
		/// data2.
		/// </summary>
		private void HandleLayerSizeEditMessage(int data2, object dataObject)
		{	
			int width, height;
			width = ((Size)dataObject).Width;
			height = ((Size)dataObject).Height;
			mActionManager.StartNewOperation("Modify layer size");
			mActionManager.AddAction(new MapEditorActionResizeLayer(mLevel, data2, width, height));
			mActionManager.EndCurrentOperation();
		}
		
		/// <summary>
		/// GrabTiles carries a rectangle in tile-set cells, where X of -1 means nothing is
		/// selected; the brush is resized and filled using row-major indices. CollisionDrawingStart
		/// and End bracket the following Set/Unset messages into one operation.
		/// </summary>
		private void HandleTileSetWindowMessage(int data2, object dataObject)
		{
			switch((MapTileSetWindowMessages)data2)
			{
				case MapTileSetWindowMessages.GrabTiles:
				{
					if(dataObject != null)
					{
						Rectangle r = (Rectangle)dataObject;
						if(r.X > -1)
						{
							mDrawLayer.SetSize(r.Width, r.Height);
							for(int x = 0; x < r.Width; x++)
							{
								for(int y = 0; y < r.Height; y++)
								{	
									mDrawLayer.GetTile(x, y).Set(mLevel.Grid.Layer(mCurrentLayer).TileSet.GetTileData((r.Y + y) * mLevel.Grid.Layer(mCurrentLayer).TileSet.Width + (r.X + x)));
								}
							}
						}
					}
					break;
				}
				
				case MapTileSetWindowMessages.CollisionDrawingStart:
				{
					mActionManager.StartNewOperation("Editing tileset collision");
					break;
				}
				
				case MapTileSetWindowMessages.CollisionDrawingEnd:
				{
					mActionManager.EndCurrentOperation();
					break;
				}
				
				case MapTileSetWindowMessages.SetCollision:
				{
					bool on = true;
					TileViewerSetCollision(dataObject, on);
					break;
				}
				
				case MapTileSetWindowMessages.UnsetCollision:
				{
					bool on = false;
					TileViewerSetCollision(dataObject, on);
					break;
				}
			}
		}
		
		/// <summary>
		/// The rectangle's location is the tile-set cell and its size picks the edge. Wider than
		/// tall: Top if height &lt; TileWidth − width, else Right; otherwise Left by the same test,
		/// else Bottom. Example with TileWidth 16: (10,2) → Top, (12,6) → Right, (2,10) → Left. An
		/// action is added only if the edge's bit actually changes.
		/// </summary>
		private void TileViewerSetCollision(object dataObject, bool set)
		{
			GridLayer layer = mLevel.Grid.Layer(mCurrentLayer);
			TileSet ts = layer.TileSet;
			Rectangle rect = (Rectangle)dataObject;
			
			System.Drawing.Point pos = rect.Location;
			System.Drawing.Point size = new System.Drawing.Point(rect.Size);
			int index = (int)(pos.Y * ts.Width + pos.X);
						
			LevelTile tile = ts.GetTileData(index);
			LevelTile.SolidEdges edge = LevelTile.SolidEdges.None;
			if(size.X > size.Y)
			{
				if(size.Y < ts.TileWidth - size.X)
				{
					edge = LevelTile.SolidEdges.Top;
				}
				else
				{
					edge = LevelTile.SolidEdges.Right;
				}
			}
			else
			{	
				if(size.Y < ts.TileWidth - size.X)
				{
					edge = LevelTile.SolidEdges.Left;
				}
				else
				{
					edge = LevelTile.SolidEdges.Bottom;
				}
			}
			if(set)
			{
				if((tile.mSolid & edge) == 0)
				{
					LevelTile t1 = new LevelTile();
					t1.Set(tile);
					t1.mSolid = tile.mSolid | edge;
					mActionManager.AddAction(new MapEditorActionModifyTilesetData(ts, pos.X, pos.Y, t1, mLevel));
					// Copies the tile's mSolid value onto every cell with the same tile index in
					// the layer and in the brush, so placed tiles follow the tile-set edit.
					ToggleCollisionUpdateLayerTiles(layer, tile.mIndex, tile.mSolid);
					ToggleCollisionUpdateLayerTiles(mDrawLayer, tile.mIndex, tile.mSolid);
				}
			}
			else
			{
				if((tile.mSolid & edge) != 0)
				{
					LevelTile t1 = new LevelTile();
					t1.Set(tile);
					// Clears just the chosen edge bit with AND NOT and leaves the other edges as
					// they were.
					t1.mSolid = (LevelTile.SolidEdges)((int)tile.mSolid & ~((int)edge));
					mActionManager.AddAction(new MapEditorActionModifyTilesetData(ts, pos.X, pos.Y, t1, mLevel));
					ToggleCollisionUpdateLayerTiles(layer, tile.mIndex, tile.mSolid);
					ToggleCollisionUpdateLayerTiles(mDrawLayer, tile.mIndex, tile.mSolid);
				}
			}
		}

		/// <summary>
		/// Scans every cell of the layer, so the cost grows with width × height.
		/// </summary>
		private void ToggleCollisionUpdateLayerTiles(GridLayer layer, int index, LevelTile.SolidEdges solid)
		{
			for(int x = 0; x < layer.Width; x++)
			{
				for(int y = 0; y < layer.Height; y++)
				{
					if(layer.GetTile(x, y).mIndex == index)
					{
						layer.GetTile(x, y).mSolid = solid;
					}
				}
			}
		}

		/// <summary>
		/// Tile and collision modes share the same click, drag, over and release handlers, then
		/// MapUpdate resyncs the brush. Entity mode converts the mouse to world space and calls
		/// EditSprites with the position always valid.
		/// </summary>
		private void HandleMapContactMessage(int data2, object dataObject)
		{	
			switch (mMapMode)
			{
				case MapModeType.Tiles:
				case MapModeType.Collision:
				{
					switch((MapContactMessages)data2)
					{
						case MapContactMessages.Held:
						{
							MapDragged();
							break;
						}
						case MapContactMessages.Over:
						{
							MapOver();
							break;
						}
						case MapContactMessages.Pressed:
						{
							MapClicked();
							break;
						}
						case MapContactMessages.Released:
						{
							MapReleased();
							break;
						}
					}
					MapUpdate();
					break;
				}
				
				case MapModeType.Sprites:
				{
					Rectangle view =  mLayerTabWindow.CurrentTab.ViewPane;
					Point termOrigin = mCamera.GetWorldOrigin(view.Size);
					Rectangle screenWorld = mCamera.GetScreenWindowInWorldCoords(view.Size);
						
					// world space
					int x = (int)((mMouse.X - view.X) / mCamera.Zoom) + screenWorld.X;
					int y = (int)((mMouse.Y - view.Y) / mCamera.Zoom) + screenWorld.Y;
					
					EditSprites(x, y, true);
					
					break;
				}
			}
		}
		
		/// <summary>
		/// Saves the level, then every layer's tile set through its parameterless Save. The first
		/// exception stops the rest and is shown in an error window.
		/// </summary>
		private void SaveMap(string dataString)
		{
			try
			{
				mLevel.Save(dataString);
				for(int i = 0; i < mLevel.Grid.NumLayers; i++)
				{
					mLevel.Grid.Layer(i).TileSet.Save();
				}
			}
			catch(System.Exception e)
			{
				ErrorWindow(e);
			}
		}
		
		/// <summary>
		/// Result of this frame's mUI.Update; when true, hotkeys, brush transforms and CanDrawToMap
		/// are all blocked.
		/// </summary>
		private bool mUIOverride;
		
		private void OnNewLayer()
		{
			ResetTabPane();
		}
		private void OnDeleteLayer()
		{
			ResetTabPane();
		}
		private void OnMapLoad()
		{
			ResetTabPane();
		}
		/// <summary>
		/// Rebuilds every tab. Tab width is (window width − 2 borders) / (layers + 1), kept between
		/// 16 and 100; example: width 800, border 3, three layers → 794 / 4 = 198 → 100. Layers are
		/// added from top down and "All" is inserted at index 0, the order UpdateCurrentLayerIndex
		/// relies on. With no layers no tabs are made.
		/// </summary>
		private void ResetTabPane()
		{
			int current = mLayerTabWindow.CurrentTabIndex;
			
			int tabWidth;
			int count = mLevel.Grid.NumLayers;
			tabWidth = (int)((mLayerTabWindow.Width - (2 * mUI.BaseWindowImage.Border)) / (count + 1));
			if(tabWidth < 16)
			{
				tabWidth = 16;
			}
			if(tabWidth > 100)
			{
				tabWidth = 100;
			}
			mLayerTabWindow.Clear();
			if(count > 0)
			{
				for(int i = count - 1; i >= 0; i--)
				{
					TabPaneInitData initData = new TabPaneInitData();
					initData.Name = string.Format("LayerTabPane{0}", i);
					initData.TabWidth = tabWidth;
					initData.Title = string.Format("Layer {0}", i);
					initData.Tooltip = string.Format("Show layer {0}", i);
					
					MapEditorTabPane t = new MapEditorTabPane(mUI, new Rectangle(2, mUI.Font.LineHeight * 2 + 6, mLayerTabWindow.Width - 4, mLayerTabWindow.Height - 32), initData, mLevel, mCamera, i, this);
					mLayerTabWindow.AddTab(t);
				}
				TabPaneInitData initData2 = new TabPaneInitData();
				initData2.Name = "LayerTabPaneAll";
				initData2.TabWidth = tabWidth;
				initData2.Title = "All";
				initData2.Tooltip = "Show all layers";
				MapEditorTabPane t2 = new MapEditorTabPane(mUI, new Rectangle(2, mUI.Font.LineHeight * 2 + 6, mLayerTabWindow.Width - 4, mLayerTabWindow.Height - 32), initData2, mLevel, mCamera, -1, this);
				
				mLayerTabWindow.InsertTab(t2, 0, true);
			}
		}
		
		/// <summary>
		/// A 400 × 150 window centred on screen with a 10 px close button in the top-right corner
		/// and the message as text; it is added through AddWindowDeferred.
		/// </summary>
		private void MessageWindow(string title, string message)
		{
			int width = 400;
			
			WindowInitData wid = new WindowInitData();
			wid.AlwaysOnTop = true;
			wid.Moveable = true;
			wid.Name = "ErrorWindow";
			wid.Resizeable = true;
			wid.Title = title;
			Window w = new Window(mUI, new Rectangle((int)(SdlDotNet.Graphics.Video.Screen.Width / 2 - width / 2), (int)(SdlDotNet.Graphics.Video.Screen.Height / 2 - 75), width, 150), wid);
			
			ButtonInitData but = new ButtonInitData();
			but.OnReleasedMessage = MessageType.Close;
			but.Parent = w;
			but.Name = "CloseWindow";
			but.Tooltip = "Close";
			
			int closeWidth = 10;
			Button b = new Button(mUI, new Rectangle((int)w.Width - mUI.BaseWindowImage.Border - closeWidth, mUI.BaseWindowImage.Border, closeWidth, closeWidth), but);
			w.AddWidget(b);
			
			TextWidgetInitData tid = new TextWidgetInitData();
			tid.Name = "Text";
			tid.FillWindow = true;
			TextWidget t = new TextWidget(mUI, new Rectangle(mUI.BaseWindowImage.Border, mUI.BaseWindowImage.Border + mUI.Font.LineHeight + 4, w.Width - mUI.BaseWindowImage.Border * 2, w.Height - (mUI.BaseWindowImage.Border + mUI.Font.LineHeight + 4)), tid);
			t.AddString(message);
			w.AddWidget(t);
			
			mUI.AddWindowDeferred(w);
		}
		
		/// <summary>
		/// Joins the message of the exception and each inner exception, one per line, and shows
		/// them under "Editor error:".
		/// </summary>
		private void ErrorWindow(System.Exception e)
		{
			string err = e.Message;
			
			System.Exception inner = e.InnerException;
			while(inner != null)
			{
				err += "\n";
				err += inner.Message;
				inner = inner.InnerException;
			}
			
			MessageWindow("Editor error:", err);
		}
	}
}
