using System;
using Jalromex.Entities;
using System.Xml;
using SdlDotNet.Graphics;
using System.Drawing;

namespace Jalromex.World
{
    /// <summary>
    /// A Level is a world map, a physical thing that the player is in.
    /// 
    /// Includes several layers (including the collision layer)
    /// and the entities.
    /// </summary>
    public class Level
    {
        #region instance variables

        // the level id
        int mMapID = 0;

        EntityFactory mEntityFactory = null;

        LevelGrid mGrid;

        #endregion

        public EntityFactory EntFact
        {
            get { return mEntityFactory; }
        }

        public LevelGrid Grid
        {
            get { return mGrid; }
        }

        /// <summary>
        /// A null factory is allowed; entity creation then returns null.
        /// </summary>
        public Level(EntityFactory ef)
        {
            mGrid = new LevelGrid(this);
            mEntityFactory = ef;
        }


        /// <summary>
        /// Creates an entity according based on the type, at the specified position.
        /// The active flag sets whether or not it is interactable (if turned off, useful for
        /// scripting scenes).
        /// The Layer is the layer in which it will be saved.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public Entity CreateEntity(int type, int x, int y, bool active, GridLayer layer)
        {
            if (mEntityFactory == null)
            {
                return null;
            }

            return mEntityFactory.CreateEntity(type, x, y, active, layer);
        }

        /// <summary>
        /// Creates an entity according based on the type, at the specified position, with a preset unique id.
        /// The active flag sets whether or not it is interactable (if turned off, useful for
        /// scripting scenes).
        /// The Layer is the layer in which it will be saved.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer)
        {
            if (mEntityFactory == null)
            {
                return null;
            }

            return mEntityFactory.CreateEntitySetId(type, id, x, y, active, layer);
        }

        /// <summary>
        /// Adds ".xml" if it is missing and resolves the name under Program.DataPath.
        /// </summary>
        public void Load(string filename)
        {
            if (!filename.EndsWith(".xml"))
            {
                filename += ".xml";
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(Program.DataPath + filename);

            // Searches for "map" elements at any depth, not only under a Level root.
            XmlNodeList nodes = doc.GetElementsByTagName("map");

            if (nodes.Count > 1)
                throw (new Exception("Too many 'map' elements."));

            // With no map element, nodes[0] is null, and null is passed to the grid.
            mGrid.Load((XmlElement)nodes[0], this);	
        }

        /// <summary>
        /// Writes &lt;Level id="N"&gt;&lt;map&gt;…&lt;/map&gt;&lt;/Level&gt;. The empty encoding
        /// and standalone arguments leave both out of the declaration.
        /// </summary>
        public void Save(string filename)
        {
            if (!filename.EndsWith(".xml"))
            {
                filename += ".xml";
            }
            XmlDocument doc = new XmlDocument();
            XmlAttribute att = null;

            // root declaration:
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "", ""));
            // root node:
            XmlElement root = doc.CreateElement("Level");

            att = doc.CreateAttribute("id");
            att.Value = String.Format("{0}", mMapID);
            root.Attributes.Append(att);

            doc.AppendChild(root);

            XmlElement mapNode = doc.CreateElement("map");
            mGrid.Save(doc, mapNode);
            root.AppendChild(mapNode);

            doc.Save(Program.DataPath + filename);
        }

        public void Update(float TimeInterval)
        {
            mGrid.Update(TimeInterval);
        }

        public void Draw(Surface surface, Rectangle screenRect, Point worldOriginInScreenSpace, float zoom)
        {
            mGrid.Draw(surface, screenRect, worldOriginInScreenSpace, zoom);
        }

        /// <summary>
        /// Creates and loads all the entity graphics and animations, audio, etc.
        /// Optional.
        /// </summary>
        public void LoadResources()
        {
            mGrid.LoadResources();
        }
    }
}
