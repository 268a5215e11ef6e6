/*
 * Per-cell tile state: graphic index, flips, quarter-turn rotation, solid edge flags, colour,
 * health and a short hit timer. Save writes health, index and a comma-separated attribute list to
 * XML, and Load reads them back. Colour and the timer are not stored.
 */
using System;
namespace Jalromex.World
{
  public class LevelTile
  {
    /// <summary>
    /// Bit flags, so edges combine, e.g. Top|Left is 5 and All covers every edge.
    /// </summary>
    [FlagsAttribute]
    public enum SolidEdges
    {
      None = 0x0,
      Top = 0x1,
      Bottom = 0x2,
      Left = 0x4,
      Right = 0x8,
      All = 0xf
    }
    public int mIndex;
    public int mHealth = 3;
    private System.Drawing.Color mColor = System.Drawing.Color.White;
    public System.Drawing.Color Color { get { return mColor; } set { mColor = value; } }
    public byte mTimer;
    public bool mFlipX;
    public bool mFlipY;
    public int mRotation = 0; //! 0 is none, 1 is 90 degrees clockwise, 2 is 180, 3 is 270
    public SolidEdges mSolid;

    /// <summary>
    /// Health starts at 3, so three hits make a tile dead.
    /// </summary>
    public bool Dead { get { return mHealth <= 0; } }

    public void Update()
    {
    }

    public void Set(int index, bool flipX, bool flipY, int rotationClockwise, SolidEdges solid)
    {
      mSolid = solid;
      mIndex = index;
      mHealth = 3;
      mTimer = 0;
      mFlipX = flipX;
      mFlipY = flipY;
      mRotation = rotationClockwise;
    }

    public void TakeHit()
    {
      mHealth--;
      // A timer of 2 gives full Brightness; nothing here counts it down.
      mTimer = 2;
    }

    public byte Brightness
    {
      get
      {
        if (mTimer == 2)
          return 255;
        else if (mTimer == 1)
          return 160;
        else
          return 0;
      }
    }

    /// <summary>
    /// Compares every field except the hit timer.
    /// </summary>
    public bool IsEqualTo(LevelTile tile)
    {
      if (mIndex != tile.mIndex)
        return false;
      if (mHealth != tile.mHealth)
        return false;
      if (mFlipX != tile.mFlipX)
        return false;
      if (mFlipY != tile.mFlipY)
        return false;
      if (mColor != tile.Color)
        return false;
      if (mRotation != tile.mRotation)
        return false;
      if (mSolid != tile.mSolid)
        return false;
      return true;
    }

    /// <summary>
    /// Copies every field except the hit timer, which keeps its current value.
    /// </summary>
    public void Set(LevelTile sourceTile)
    {
      mIndex = sourceTile.mIndex;
      mHealth = sourceTile.mHealth;
      mFlipX = sourceTile.mFlipX;
      mFlipY = sourceTile.mFlipY;
      mRotation = sourceTile.mRotation;
      mSolid = sourceTile.mSolid;
      mColor = sourceTile.Color;
    }

    public void Load(System.Xml.XmlElement tile)
    {
      mHealth = int.Parse(tile.GetAttribute("h"));
      mIndex = int.Parse(tile.GetAttribute("i"));
      string attribs = tile.GetAttribute("a");
      if (attribs != "")
      {
        // Needs at least four comma-separated parts; a shorter list throws on indexing.
        string[] split = attribs.Split(',');
        mFlipX = bool.Parse(split[0]);
        mFlipY = bool.Parse(split[1]);
        mRotation = int.Parse(split[2]);
        // The solid part accepts true or false text, meaning all edges or none, or else the
        // integer flag value that Save writes.
        if (split[3].ToLower() == "true")
        {
          mSolid = SolidEdges.All;
        }
        else if (split[3].ToLower() == "false")
        {
          mSolid = SolidEdges.None;
        }
        else
        {
          mSolid = (SolidEdges)int.Parse(split[3]);
        }
      }
      else
      {
        mFlipX = false;
        mFlipY = false;
        mRotation = 0;
        // Without attributes, any tile with an index above 0 is fully solid.
        mSolid = mIndex > 0 ? SolidEdges.All : SolidEdges.None;
      }
    }

    public void Save(System.Xml.XmlDocument xd, System.Xml.XmlElement parentNode)
    {
      System.Xml.XmlElement node = xd.CreateElement("tile");
      System.Xml.XmlAttribute attrib;
      attrib = xd.CreateAttribute("h");
      attrib.Value = mHealth.ToString();
      node.Attributes.Append(attrib);
      attrib = xd.CreateAttribute("i");
      attrib.Value = mIndex.ToString();
      node.Attributes.Append(attrib);
      attrib = xd.CreateAttribute("a");
      // e.g. no X flip, a Y flip, one quarter turn and solid Top|Left give "False,True,1,5".
      attrib.Value = string.Format("{0},{1},{2},{3}", mFlipX, mFlipY, mRotation, (int)mSolid);
      node.Attributes.Append(attrib);
      parentNode.AppendChild(node);
    }
  }
}
