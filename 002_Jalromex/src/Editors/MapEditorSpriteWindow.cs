/*
 * An editor window that lays out a list of entities as a flowing palette, highlights the one under
 * the mouse and reports a right-clicked one to the manager as a SpriteViewer user message. Draw
 * moves every entity each frame, so HandleInput hit-tests against the boxes left by the last Draw.
 * Indices into the list mark the highlighted and selected entries, and -1 means none.
 */
using System.Collections.Generic;
using Jalromex.UI;
using System.Drawing;
using Jalromex.Entities;
using Jalromex.Debugging;
using Jalromex.Input;
using Jalromex.Drawing;
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorSpriteWindow : Window
    {
        private List<Entity> mEntities = new List<Entity>();
        private int mHighlightedEntity = -1;
        private int mSelectedEntity = -1;

        public MapEditorSpriteWindow(Jalromex.UI.UI ui, System.Drawing.Rectangle rect, WindowInitData initData) : base(ui, rect, initData)
        {

        }

        public void AddEntity(Entity entity)
        {
            mEntities.Add(entity);
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // Entity hit testing runs only when the base window did not consume the input. The
            // highlight is cleared first, so it disappears once the mouse leaves every entity.
            bool result = base.HandleInput(keys, mouse);
            if (!result)
            {
                mHighlightedEntity = -1;

                Rectangle r = WorldRect;
                for (int i = 0; i < mEntities.Count; i++)
                {
                    Entity e = mEntities[i];
                    Rectangle e_r = e.Box();
                    if (e_r.Contains( mouse.Position))
                    {
                        mHighlightedEntity = i;
                        if (mouse.RButtonJustPressed)
                        {
                            mSelectedEntity = i;
                            Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.SpriteViewer, 0, mEntities[i]);
                            result = true;
                        }
                    }

                }
            }

            return result;
        }

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);
            Rectangle r = GetRelativeRect(location);


            int offSetX = 4;
            int offSetY = 14;
            int maxHeight = 0;
            for (int i = 0; i < mEntities.Count; i++)
            {
                Entity e = mEntities[i];
                // The position is the running offset plus the entity's box size. The box is read
                // again after the move, so wrapping and outlines use the placed bounds.
                e.X = r.X + offSetX + e.Box().Width;
                e.Y = r.Y + offSetY + e.Box().Height;
                Rectangle e_r = e.Box();

                if (e_r.Height > maxHeight) { maxHeight = e_r.Height; }

                // If the placed box passes 8 pixels short of the right edge, the entity starts a
                // new row. That row sits lower by maxHeight, which already counts this entity, and
                // the entity becomes its first item.
                if (e_r.Right > r.Right - 8)
                {
                    offSetX = 4;
                    offSetY += maxHeight;
                    maxHeight = e_r.Height;
                    e.X = r.X + offSetX + e.Box().Width;
                    e.Y = r.Y + offSetY + e.Box().Height;
                    e_r = e.Box();
                }

                e.Draw(r.X + offSetX + e_r.Width, r.Y + offSetY + e_r.Height, 1.0f, color);

                if (i == mHighlightedEntity)
                {
                    VectorRenderer.DrawRectNow(e_r, Color.FromArgb(128, 128, 128, 128));
                }

                if (i == mSelectedEntity)
                {
                    VectorRenderer.DrawRectNow(e_r, Color.FromArgb(255, 255, 255, 255));
                }


                // Each entity advances the row by its width plus an 8 pixel gap.
                offSetX += e_r.Width;
                offSetX += 8;
            }

            Batcher.Instance.Flush();
        }
    }
}
