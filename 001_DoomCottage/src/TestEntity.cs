/*
 * Placeholder dynamic entity that draws itself as a 16 by 16 quad with a one-unit white border
 * around a black centre, using immediate-mode OpenGL, and otherwise defers to Dynamic.
 */
using System.Drawing;
using Tao.OpenGl;
using SdlDotNet.Core;
using Jalromex;
using Jalromex.Entities;
using Video = Tao.OpenGl.Gl;


namespace DoomCottage
{
    class TestEntity : Dynamic
    {
        public TestEntity(int type, int id, EI_Dynamic initData)
            : base( type,  id,  initData)
        {
        }

        public override void Update(float TimeInterval)
        {
 	        base.Update(TimeInterval);
        }

        public override void Draw(int screenX, int screenY, float zoom, System.Drawing.Color color)
        {
            // Binding texture 0 keeps the quads flat-coloured instead of using whatever texture
            // was bound last.
            Video.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Video.glBegin(Gl.GL_QUADS);

            Video.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
            Video.glVertex3f(screenX, screenY, 0);
            Video.glVertex3f(screenX + 16, screenY, 0);
            Video.glVertex3f(screenX + 16, screenY - 16, 0);
            Video.glVertex3f(screenX, screenY - 16, 0);

            // The inner quad is drawn after the outer one and inset by one unit, so only the white
            // rim stays visible.
            Video.glColor4f(0.0f, 0.0f, 0.0f, 1.0f);
            Video.glVertex3f(screenX + 1, screenY - 1, 0);
            Video.glVertex3f(screenX + 15, screenY - 1, 0);
            Video.glVertex3f(screenX + 15, screenY - 15, 0);
            Video.glVertex3f(screenX + 1, screenY - 15, 0);


            Video.glEnd();
        }

    }
}
