/*
 * Shows a level inside a selected editor tab. It draws the level's grid layers through a camera
 * and uses user messages to tell the editor who owns the mouse over the view pane. HandleInput
 * claims the view pane when a button is pressed over it. It keeps that claim, swallowing all
 * input, until both buttons are released. Draw renders either every layer, or one target layer
 * with the others faded, and then sends a message for the editor. The level, camera, target layer
 * and editor are fixed at construction.
 */
using System;
using Jalromex.UI;
using System.Drawing;
using Jalromex.World;
using Jalromex.Input;

namespace Jalromex.Editors
{
    class MapEditorTabPane : TabPane
    {
        MapEditor mMapEditor = null;
        Level mLevel = null;
        Camera2D mCamera = null;

        /// <summary>
        /// Set when a press lands in the view pane. While it is set and the tab is selected, input
        /// stops here until both mouse buttons are up.
        /// </summary>
        bool mStealFocus = false;

        /// <summary>
        /// Layer index to highlight. Any value outside 0 to NumLayers-1, such as the default -1,
        /// means every layer is drawn equally.
        /// </summary>
        int mLayer = -1;

        public MapEditorTabPane(UI.UI ui, Rectangle rect, TabPaneInitData data, Level level, Camera2D camera, 
            int layer, MapEditor editor) :
            base(ui, rect, data)
        {
            mLevel = level;
            mCamera = camera;
            mLayer = layer;
            mMapEditor = editor;
        }

        public override void Update()
        {
            base.Update();
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // if it has stolen the focus, keep it until the mouse buttons are released
            if (mStealFocus && Selected)
            {
                // Release ends the claim and sends data2 3, then falls through so this frame's
                // input is still handled normally.
                if (!mouse.LButtonHeld && !mouse.RButtonHeld)
                {
                    mStealFocus = false;
                    Manager.SendMessage(this, null, MessageType.User, 3, 3, null);
                }
                else
                {
                    // don't hand off any input while we are holding the steal focus flag
                    Manager.SendMessage(this, null, MessageType.User, 3, 2, null);
                    return true;
                }
            }

            bool retVal = base.HandleInput(keys, mouse);

            if (Selected)
            {
                if (ViewPane.Contains(mouse.Position))
                {
                    if (mouse.LButtonJustPressed || mouse.RButtonJustPressed)
                    {
                        // lay claim to the view pane for dragging and releasing:
                        mStealFocus = true;
                        // Under data1 3, the data2 value traces the claim: 0 while hovering, 1
                        // when a press claims the pane, 2 while a button is still held, 3 on
                        // release.
                        Manager.SendMessage(this, null, MessageType.User, 3, 1, null);
                        retVal = true;

                    }
                    else
                    {
                        // tell the parent (maybe a dialog) that we're interested in the view pane and it should send it to us instead of doing
                        // whatever it normally would do.
                        Manager.SendMessage(this, null, MessageType.User, 3, 0, null);
                    }
                }
            }
            return retVal;
        }

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            if (Selected)
            {
                if (mLevel != null)
                {
                    bool drawCollision = false;
                    if (mMapEditor != null)
                    {
                        drawCollision = mMapEditor.DrawCollision;
                    }
                    Point start = new Point(location.X + LocalPosition.X, location.Y + LocalPosition.Y);
                    // Inset by the window border plus one pixel on every side. With a border of 4
                    // and a width of 200, the drawable area starts 5 pixels in and is 190 wide.
                    Rectangle drawRect = new Rectangle(start.X + Manager.BaseWindowImage.Border + 1, start.Y + Manager.BaseWindowImage.Border + 1,
                        Width - (Manager.BaseWindowImage.Border + 1) * 2, Height -  (Manager.BaseWindowImage.Border + 1) * 2);
                    // The camera gives the world origin relative to the area's size, so it is
                    // shifted by the area's screen position.
                    Point drawOrigin = mCamera.GetWorldOrigin(drawRect.Size);
                    drawOrigin.X += drawRect.X;
                    drawOrigin.Y += drawRect.Y;

                    // if this tab pane is target on a particular layer, draw only that layer with collision
                    if (mLayer < 0 || mLayer >= mLevel.Grid.NumLayers)
                    {
                        for (int i = 0; i < mLevel.Grid.NumLayers; i++)
                        {
                            // In all-layers mode only the last layer gets the collision overlay,
                            // and only when an editor is present and its DrawCollision is set.
                            if (i == mLevel.Grid.NumLayers - 1)
                            {
                                drawCollision = mMapEditor != null && mMapEditor.DrawCollision;
                            }
                            else
                            {
                                drawCollision = false;
                            }
                            mLevel.Grid.Layer(i).Draw(drawRect, drawOrigin, mCamera.Zoom, color, drawCollision);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < mLevel.Grid.NumLayers; i++)
                        {
                            if (i == mLayer)
                            {
                                // The target layer is drawn at full color, with collision if the
                                // editor asks for it.
                                mLevel.Grid.Layer(mLayer).Draw(drawRect, drawOrigin, mCamera.Zoom, color, drawCollision);
                            }
                            
                            else
                            {
                                // Non-target layers are drawn with alpha 32 and no collision,
                                // fading them behind the target layer.
                                mLevel.Grid.Layer(i).Draw(drawRect, drawOrigin, mCamera.Zoom, Color.FromArgb(32, color), false);
                            }
                        }
                    }
                }

                // call an event on the editor
                Manager.SendMessage(this, null, MessageType.User, 1, 0, null);
            }
        }
    }
}
