/*
 * Describes a sheet texture cut into equal tiles, along with default per-tile data (health and
 * solidity) for each tile index. A tile set is filled in one of four ways: Load from a .tileset
 * XML file, CreateFromTexture, CopyFrom another set, or SetTileSize on a surface that is already
 * loaded. Each of these ends in Initialise, which rebuilds the default tile array. The grid width
 * and height come from integer division of the surface size by the tile size, and
 * GetTileSourceRect maps an index back into that grid. Save writes the texture name, tile size and
 * each tile's health and solidity in the layout Load reads.
 */
using System;


using System.IO;

using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;


using Jalromex.Drawing;

using Jalromex.Filing;
using Jalromex.Input;
	
namespace Jalromex.World
{
	public class TileSet
	{
        // has the default tile set been initialised
        private bool mInitialised = false;
        /// <summary>
        /// True once Initialise has run; only CopyFrom sets it back to false, when its source is
        /// not initialised.
        /// </summary>
        public bool Initialised
        {
            get { return mInitialised; }
        }

		// the set of tiles
		private GLSprite mSprite;
		public GLSprite Sprite
		{
			get { return mSprite; }
		}
		
		// the set of tiles in surface form
		private Surface mSurface = null;
		public Surface Surface
		{
			get { return mSurface; }
		}

		// the tex
		private string mTextureName = null;
		/// <summary>
		/// Stored relative to Program.DataPath, which is prefixed when the texture is loaded.
		/// </summary>
		public string TextureName
		{
			get { return mTextureName; }
		}
		
		// the sizes of the tile set
		private int mTileSetWidth = 0;
		/// <summary>
		/// Width and Height count tiles, not pixels.
		/// </summary>
		public int Width
		{
			get { return mTileSetWidth; }
		}
		private int mTileSetHeight = 0;
		public int Height
		{
			get { return mTileSetHeight; }
		}
		private int mNumTiles = 0;
		public int NumTiles
		{
			get { return mNumTiles; }
		}
		
		// tile size, only constant over the whole map
		private int mTileSizeX;
		public int TileWidth
		{
			get { return mTileSizeX; }
		}
		
		private int mTileSizeY;
		public int TileHeight
		{
			get { return mTileSizeY; }
		}

		// the default tiledata
		private LevelTile[] mDefaultTileData;
		
		public TileSet ()
		{
		}

        /// <summary>
        /// Makes this set a copy of source: it gets a new surface and sprite of its own, the same
        /// sizes, and each tile's default data set onto freshly initialised entries.
        /// </summary>
        public void CopyFrom(TileSet source)
        {
            // check if the source is even initialised
            //
            if (source.Initialised)
            {
                // copy the source surface as a resized surface (hopefully everything copies)
                //
                mSurface = source.Surface.CreateResizedSurface();

                // create a sprite using the new surface
                //
                mSprite = new GLSprite(mSurface);
                mSprite.Check();

                // copy the texture filename
                //
                mTextureName = source.TextureName;
                
                // copy the tile size dimensions
                //
                mTileSizeX = source.TileWidth;
                mTileSizeY = source.TileHeight;
                mTileSetWidth = source.Width;
                mTileSetHeight = source.Height;

                // copy the number of tiles
                //
                mNumTiles = source.NumTiles;

                // initilise the surface/level tile data
                //
                Initialise(mNumTiles);

                // copy the individual data for each tile
                //
                for (int i = 0; i < mNumTiles; i++)
                {
                    // Set is called on this set's own entries, which Initialise created just
                    // above.
                    mDefaultTileData[i].Set(source.GetTileData(i));
                }
            }
            else
            {
                // An uninitialised source resets every field here except mDefaultTileData, which
                // is left as it was.
                mSurface = null;
                mSprite = null;
                mTextureName = null;
                mTileSizeX = 0;
                mTileSizeY = 0;
                mTileSetWidth = 0;
                mTileSetHeight = 0;
                mNumTiles = 0;
                mInitialised = false;
            }
        }

        /// <summary>
        /// Compares only the texture name, sizes and tile count; per-tile health, solidity and the
        /// pixels themselves are not compared.
        /// </summary>
        public bool DiffersFrom(TileSet tileSet)
        {
            // basically, if any member variables are different, there is a difference lol
            //
            if (tileSet.TextureName != mTextureName) return true;

            if (tileSet.TileWidth != mTileSizeX) return true;
            if (tileSet.TileHeight != mTileSizeY) return true;

            if (tileSet.Width != mTileSetWidth) return true;
            if (tileSet.Height != mTileSetHeight) return true;

            if (tileSet.NumTiles != mNumTiles) return true;

            return false;
        }

        public void Load(string sFilename)
        {
			// E.g. "forest" and "forest.tileset" both resolve to Program.DataPath +
			// "forest.tileset".
			if (!sFilename.EndsWith(".tileset"))
				sFilename += ".tileset";
			
			string path = Program.DataPath + sFilename;
			if (!File.Exists(path))
				throw new System.Exception("File not found.");
			
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(Program.DataPath + sFilename);
			XmlNodeList nodeList;
			string strValue;

			// load the texture and create a level sheet
			//
			nodeList = xmlDoc.GetElementsByTagName("texture");
			// More than one texture or info element is rejected; the first one is then read.
			if (nodeList.Count > 1)
				throw new Exception("Too many textures");
		
			XmlElement textureNode = (XmlElement)nodeList.Item(0);
			// save the tile texture name
			strValue = textureNode.GetAttribute("filename");
            mTextureName = strValue;
			mSurface = TextureLoader.Instance.Load(Program.DataPath + mTextureName);
			mSprite = new GLSprite(mSurface);

			// load up the info
			//
			nodeList = xmlDoc.GetElementsByTagName("info");
			if (nodeList.Count > 1)
				throw new Exception("Too much info. Only one info tag please");

			XmlElement infoNode = (XmlElement)nodeList.Item(0);
			// get the tile sizes
			strValue = infoNode.GetAttribute("tilesizex");
			mTileSizeX = int.Parse(strValue);
			strValue = infoNode.GetAttribute("tilesizey");
			mTileSizeY = int.Parse(strValue);

			// Integer division drops partial tiles; e.g. a 130 x 64 surface with 16 x 16 tiles
			// gives 8 x 4 tiles, 32 in all.
			mTileSetWidth = (int)(mSurface.Width / mTileSizeX);
			mTileSetHeight = (int)(mSurface.Height / mTileSizeY);
			
			mNumTiles = (int)(mTileSetWidth * mTileSetHeight);
            // Every tile gets its defaults first, and the tiledata elements below overwrite only
            // the indices they name.
            Initialise(mNumTiles);


			int index = 0;

			nodeList = xmlDoc.GetElementsByTagName("tiledata");
            foreach (XmlElement tileDataNode in nodeList)
			{
				strValue = tileDataNode.GetAttribute("index");
				// The index attribute picks the slot, so document order doesn't matter; an index
				// outside 0..NumTiles-1 throws from the array access.
				index = int.Parse(strValue);

				// Flip, rotation and timer are not saved, so they are reset here; only hp and
				// solid come from the file.
				mDefaultTileData[index].mFlipX = false;
				mDefaultTileData[index].mFlipY = false;
				mDefaultTileData[index].mHealth = int.Parse(tileDataNode.GetAttribute("hp"));
				mDefaultTileData[index].mRotation = 0;
				mDefaultTileData[index].mSolid = (LevelTile.SolidEdges)(int.Parse(tileDataNode.GetAttribute("solid")));
				mDefaultTileData[index].mTimer = 0;
				mDefaultTileData[index].mIndex = index;
			}			
		}
        
        public XmlDocument CreateNewXMLDocument(string filename)
        {
            XmlDocument doc = new XmlDocument();
            XmlAttribute nameAtt = null;

            // declaration
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "", ""));

            // root node
            doc.AppendChild(doc.CreateElement("tileset"));

            // name
            nameAtt = doc.CreateAttribute("name");
            // The name attribute is the text before the first '.', e.g. "forest.tileset" gives
            // "forest"; Save always passes a name ending in ".tileset", so a dot is present.
            nameAtt.Value = filename.Substring(0, filename.IndexOf('.'));
            doc.DocumentElement.Attributes.Append(nameAtt);

            return doc;
        }

        public void Save() { Save(null); }
        public void Save(string sFilename)
        {
            // With no name given, the file is named after the texture; e.g. "tiles/forest.png" is
            // saved as "tiles/forest.tileset" under Program.DataPath.
            if (sFilename == null)
                sFilename = GetFilenameFromTexturename(true);

			if (!sFilename.EndsWith(".tileset"))
				sFilename += ".tileset";
			
			XmlDocument doc = CreateNewXMLDocument(sFilename);
			XmlElement rootElement = doc.DocumentElement;


			XmlAttribute att = null;

			// texture file save info
			//
			XmlElement textureElement = doc.CreateElement("texture");

			att = doc.CreateAttribute("filename");
			att.Value = (string)mTextureName;	
			textureElement.Attributes.Append(att);	
			
			rootElement.AppendChild(textureElement);

			// save out an info block
			XmlElement infoElement = doc.CreateElement("info");
			
			// tile sizes
			att = doc.CreateAttribute("tilesizex");
			att.Value = (string)mTileSizeX.ToString();
			infoElement.Attributes.Append(att);	
			
			att = doc.CreateAttribute("tilesizey");
			att.Value = (string)mTileSizeY.ToString();
			infoElement.Attributes.Append(att);	
			
			rootElement.AppendChild(infoElement);


			// save the tile data
			//
			for (int i = 0; i < mNumTiles; i++)
			{
				XmlElement tiledataElement = doc.CreateElement("tiledata");
				
				att = doc.CreateAttribute("index");
				att.Value = (string)i.ToString();
				tiledataElement.Attributes.Append(att);	
				
				att = doc.CreateAttribute("hp");
				att.Value = mDefaultTileData[i].mHealth.ToString();
				tiledataElement.Attributes.Append(att);	

				att = doc.CreateAttribute("solid");
				att.Value = ((int)mDefaultTileData[i].mSolid).ToString();
				tiledataElement.Attributes.Append(att);	
				
				rootElement.AppendChild(tiledataElement);	
			}

		
			doc.Save(Program.DataPath + sFilename);
        }

        /// <summary>
        /// Keeps everything before the first '.', so "tiles/forest.png" gives "tiles/forest" with
        /// the path, or "forest" without it by taking the text after the last '\' or '/'.
        /// </summary>
        public string GetFilenameFromTexturename(bool withPath)
        {
            // splitting the stuff between path and file extension
            //
            string[] parts = ((string)mTextureName).Split('.');

            if (withPath) return parts[0];


            // splitting the final filename from the path
            //
            char[] splitBoth = new char[2];
            splitBoth[0] = '\\';
            splitBoth[1] = '/';

            string filename = parts[0].Substring(parts[0].LastIndexOfAny(splitBoth) + 1);

            return filename;
        }
        
		/// <summary>
		/// Replaces the default tile array with numTiles fresh entries: health 3, no flips or
		/// rotation, timer 0, and solid on every edge for tile 1 only, on none for the rest.
		/// </summary>
		private void Initialise(int numTiles)
		{
			mDefaultTileData = new LevelTile[numTiles];
			for (int i = 0; i < numTiles; i++)
			{
				mDefaultTileData[i] = new LevelTile();
				mDefaultTileData[i].mFlipX = false;
				mDefaultTileData[i].mFlipY = false;
				mDefaultTileData[i].mHealth = 3;
				mDefaultTileData[i].mRotation = 0;
				mDefaultTileData[i].mSolid = (i == 1) ? LevelTile.SolidEdges.All : LevelTile.SolidEdges.None;
				mDefaultTileData[i].mTimer = 0;
				mDefaultTileData[i].mIndex = i;
			}

            mInitialised = true;
        }
		
		// return the default data held by the tileset
		public LevelTile GetTileData(int tileIndex)
		{
			return mDefaultTileData[tileIndex];
		}

        public Rectangle GetTileSourceRect(int tileIndex)
		{
			// A negative index gives an empty rectangle instead of wrapping into the grid.
			if (tileIndex < 0) return new Rectangle(0,0,0,0);	

			// The grid is row-major; e.g. with 8 tiles per row and 16 x 16 tiles, index 10 is
			// column 2, row 1, giving (32, 16, 16, 16).
			Rectangle result = new Rectangle(
				tileIndex % mTileSetWidth * mTileSizeX,
				tileIndex / mTileSetWidth * mTileSizeY,
				mTileSizeX, mTileSizeY);

			return result;
		}

        /// <summary>
        /// Needs a loaded surface; it recalculates the grid and resets every tile's defaults, so
        /// per-tile health and solidity set earlier are lost.
        /// </summary>
        public void SetTileSize(int tileWidth, int tileHeight)
        {
            mTileSizeX = tileWidth;
            mTileSizeY = tileHeight;

            mTileSetWidth = (int)(mSurface.Width / mTileSizeX);
            mTileSetHeight = (int)(mSurface.Height / mTileSizeY);

            mNumTiles = (int)(mTileSetWidth * mTileSetHeight);
            Initialise(mNumTiles);

        }

        /// <summary>
        /// Builds a set straight from an image with no .tileset file, and every tile starts with
        /// the defaults from Initialise.
        /// </summary>
        public void CreateFromTexture(string filename, int tileWidth, int tileHeight)
        {
            mSurface = TextureLoader.Instance.Load(Program.DataPath + filename);
            mSprite = new GLSprite(mSurface);
            mSprite.Check();

            mTextureName = filename;
            
            mTileSizeX = tileWidth;
            mTileSizeY = tileHeight;

            mTileSetWidth = (int)(mSurface.Width / mTileSizeX);
            mTileSetHeight = (int)(mSurface.Height / mTileSizeY);

            mNumTiles = (int)(mTileSetWidth * mTileSetHeight);
            Initialise(mNumTiles);
        }
	}
}
