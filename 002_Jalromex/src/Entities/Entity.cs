/*
 * Base game object with a position, id, type and active flag, and a default 16x16 bounding box at
 * its position. The box drives every overlap test and the outline drawn by Draw, and X and Y feed
 * the attributes written by Save. Subclasses replace Box and the empty lifecycle, collision and
 * event hooks. The constructor ignores its initialisation data.
 */
using System;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Core;
using Tao.OpenGl;
using System.Drawing;
namespace Jalromex.Entities
{
  public class Entity
  {
    public Vector Position { get { return mPosition; } set { mPosition = value; } }
    private int mID;
    private int mType;
    protected Entity mParentEntity;
    public Entity ParentEntity { get { return mParentEntity; } set { mParentEntity = value; } }
    public bool OnScreen { get { return mOnScreen; } set { mOnScreen = value; } }
    bool mActive = true;
    bool mOnScreen = false;
    /// <summary>
    /// Every entity starts at (160,160) until its position is set.
    /// </summary>
    protected Vector mPosition = new Vector(160, 160, 0);
    public Entity(int type, int id, EntityInitialisation initData)
    {
      mID = id;
      mType = type;
    }
    virtual public void Reset() { }
    virtual public void LoadResources() { }
    public int ID { get { return mID; } set { mID = value; } }
    public int Type { get { return mType; } set { mType = value; } }
    /// <summary>
    /// The int cast truncates fractional coordinates.
    /// </summary>
    public int X { get { return (int)mPosition.X; } set { mPosition.X = value; } }
    public int Y { get { return (int)mPosition.Y; } set { mPosition.Y = value; } }
    public bool Active { get { return mActive; } set { mActive = value; } }
    virtual public Rectangle Box()
    {
      return new Rectangle(X, Y, 16, 16);
    }
    /// <summary>
    /// Half-open test: the left and top edges count as inside and the right and bottom edges do
    /// not, so the default box at (0,0) contains pixel (15,15) but not (16,0).
    /// </summary>
    public bool Intersects(int pixX, int pixY)
    {
      Rectangle box = this.Box();
      return ((pixX >= box.Left) && (pixX < box.Right) && (pixY >= box.Top) && (pixY < box.Bottom));
    }
    public bool Intersects(Entity obj)
    {
      Rectangle rect = obj.Box();
      return Intersects(rect);
    }
    /// <summary>
    /// Assume box is in world coordinates
    /// </summary>
    /// <param name="otherRect"></param>
    /// <returns></returns>
    public bool Intersects(Rectangle otherRect)
    {
      Rectangle thisBox = Box();
      // This box's left and top may touch the other rectangle's right and bottom edges and still
      // count as overlapping, but its right and bottom must lie strictly past the other's left and
      // top.
      if (thisBox.Left <= otherRect.Right &&
         thisBox.Right > otherRect.Left &&
         thisBox.Top <= otherRect.Bottom &&
         thisBox.Bottom > otherRect.Top)
      {
        return true;
      }
      return false;
    }
    public bool Intersects(Vector position)
    {
      // A zero-size rectangle reduces the test to Left <= X < Right and Top <= Y < Bottom, the
      // same half-open point rule as the pixel overload.
      Rectangle rect = new Rectangle((int)position.X, (int)position.Y, 0, 0);
      return Intersects(rect);
    }
    virtual public void Update(float TimeInterval)
    {
    }
    virtual public void UpdateCollision(World.GridLayer Layer, float TimeInterval)
    {
    }
    virtual public void PreDraw(int screenX, int screenY, float zoom, Color color)
    {
    }
    virtual public void Draw(int screenX, int screenY, float zoom, Color color)
    {
      Surface screen = Video.Screen;
      // The box is offset by the screen position and then scaled, e.g. screenX -100, box X 160 and
      // zoom 2 give a left edge of 120.
      Rectangle drawnRect = new Rectangle((int)((screenX + Box().X) * zoom), (int)((screenY + Box().Y) * zoom), (int)(Box().Width * zoom), (int)(Box().Height * zoom));
      // Coordinates are cast to short for the line primitive, so values outside its range wrap.
      Line line;
      line = new Line((short)drawnRect.Left, (short)drawnRect.Top, (short)drawnRect.Right, (short)drawnRect.Top);
      line.Draw(screen, color);
      line = new Line((short)drawnRect.Right, (short)drawnRect.Top, (short)drawnRect.Right, (short)drawnRect.Bottom);
      line.Draw(screen, color);
      line = new Line((short)drawnRect.Right, (short)drawnRect.Bottom, (short)drawnRect.Left, (short)drawnRect.Bottom);
      line.Draw(screen, color);
      line = new Line((short)drawnRect.Left, (short)drawnRect.Bottom, (short)drawnRect.Left, (short)drawnRect.Top);
      line.Draw(screen, color);
    }
    virtual public void Save(System.Xml.XmlDocument xd, System.Xml.XmlElement ParentNode)
    {
      System.Xml.XmlElement node = xd.CreateElement("entity");
      System.Xml.XmlAttribute attrib;
      attrib = xd.CreateAttribute("id");
      attrib.Value = mID.ToString();
      node.Attributes.Append(attrib);
      attrib = xd.CreateAttribute("x");
      attrib.Value = X.ToString();
      node.Attributes.Append(attrib);
      attrib = xd.CreateAttribute("y");
      attrib.Value = Y.ToString();
      node.Attributes.Append(attrib);
      // "on" stores the active flag as the bool's text, True or False.
      attrib = xd.CreateAttribute("on");
      attrib.Value = mActive.ToString();
      node.Attributes.Append(attrib);
      attrib = xd.CreateAttribute("type");
      attrib.Value = mType.ToString();
      node.Attributes.Append(attrib);
      ParentNode.AppendChild(node);
    }
    virtual public void TakeHit(Entity from, HitData hd) { }

    ////////////////////////
    // Handle events
    ///////////////////////
    virtual public void ChildDeleted(Entity child) { }
    virtual public void ChildDeactivated(Entity child) { }
  }
  /////////////////////////////////////
  // Object initialisation class
  /////////////////////////////////////
  public class EntityInitialisation { }
  /// <summary>
  /// Hit details passed to TakeHit; the defaults are one point of damage and no impact direction.
  /// </summary>
  public class HitData
  {
    public int mDamage = 1;
    public Jalromex.AI.Utils.Direction mImpactDir = Jalromex.AI.Utils.Direction.NONE;
  }
}
