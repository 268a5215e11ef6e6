/*
 * Turns a numeric entity type and a map position into a live game entity. Type 0 builds the player
 * and publishes it through DoomCottageGame.Player. Any other type indexes SceneryTypes one place
 * lower, and the chosen descriptor decides three things: whether the entity comes from the
 * furniture pool, is a Door or is plain Scenery; and which SceneryManager and SelectionManager
 * lists it joins. Every entity that gets built then receives its layer and position and is handed
 * to DoomCottageGame.ObjectCollision when that exists.
 */
using System;
using Jalromex;
using Jalromex.Entities;
using Jalromex.Animationery;
using Jalromex.World;
using SdlDotNet.Graphics;
using SdlDotNet.Core;

namespace DoomCottage
{
    class DoomCottageEF : EntityFactory
    {
        public DoomCottageEF(DynamicCollision collision)
            : base(collision)
        {
        }

        /// <summary>
        /// Returns null when the type is past the table or when the furniture pool has no free
        /// piece; in both cases nothing is registered anywhere.
        /// </summary>
        public override Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer)
        {
            // Type numbers are shifted by one because 0 is the player: type 3 reads
            // SceneryTypes[2], the horizontal door.
            int staticOffset = 1;
            Dynamic e = null;
            
            if (type == 0)
            {
                // The player gets a fixed 10 by 10 size rather than a table entry, and its Target
                // starts at the spawn point.
                EI_Dynamic data = new EI_Dynamic();
                data.mHeight = 10;
                data.mWidth = 10;
                Player p = new Player(type, id, data);
                // Storing the player here lets other code, such as the carried-piece check in
                // NewFurniture, reach it; a second type-0 entity replaces the reference.
                DoomCottageGame.Player = p;
                e = p;
                p.Target = new Vector(x, y, 0);
            }
            else
            {
                int offsetedType = type - staticOffset;
                // The table has 29 rows, so types 1 to 29 map to descriptors and type 30 or higher
                // returns null.
                if ( offsetedType < SceneryTypes.Length)
                {
                    // Every descriptor field except mSelectable is copied into a fresh EI_Scenery;
                    // mSelectable is only used below to decide registration.
                    EI_Scenery data = new EI_Scenery();
                    data.Ammo = SceneryTypes[offsetedType].mAmmo;
                    data.Planks = SceneryTypes[offsetedType].mPlanks;
                    data.AnimFilename = SceneryTypes[offsetedType].mFilename;
                    data.Health = SceneryTypes[offsetedType].mHealth;
                    data.mHeight = SceneryTypes[offsetedType].mHeight;
                    data.mWidth = SceneryTypes[offsetedType].mWidth;
                    data.Static = SceneryTypes[offsetedType].mStatic;
                    data.ZHeight = SceneryTypes[offsetedType].mZHeight;
                    data.Horizontal = SceneryTypes[offsetedType].mHorizontal;
                    data.Name = SceneryTypes[offsetedType].mName;
                    data.FadeOut = SceneryTypes[offsetedType].mFadeOut;
                    data.Destructible = SceneryTypes[offsetedType].mDestructible;
                    data.Portal = SceneryTypes[offsetedType].mPortal;

                    // Movable rows reuse a pooled Scenery instead of allocating, and NewFurniture
                    // returns null once every pool piece is active or carried. Static rows whose
                    // animation path contains the lower-case text 'door' become Door objects and
                    // are also listed as doors.
                    if (SceneryTypes[offsetedType].mStatic == false)
                    {
                        e = SceneryManager.NewFurniture(type, id, data);
                    }
                    else if (data.AnimFilename.Contains("door"))
                    {
                        e = new Door(type, id, data);
                        SceneryManager.Doors.Add((Scenery)e);
                    }
                    else
                    {
                        e = new Scenery(type, id, data);
                    }

                    // A null e here means the pool was exhausted, so the piece is skipped and the
                    // method ends up returning null.
                    if (e != null)
                    {
                        // Walls are not selectable, while windows, doors and furniture are. Each
                        // piece lands in exactly one of Furniture or Static, optionally in
                        // Portals, and always in Scenery, which drives the alpha fading in
                        // SceneryManager.Update.
                        if (SceneryTypes[offsetedType].mSelectable)
                        {
                            SelectionManager.Selectables.Add((Scenery)e);
                        }
                        if (SceneryTypes[offsetedType].mStatic == false)
                        {
                            SceneryManager.Furniture.Add((Scenery)e);
                        }
                        else
                        {
                            SceneryManager.Static.Add((Scenery)e);
                        }

                        // For type 21 (row 20, a chair) the piece goes to Selectables, Furniture
                        // and Scenery but not Portals, since every furniture row has portal false.
                        if (SceneryTypes[offsetedType].mPortal)
                        {
                            SceneryManager.Portals.Add((Scenery)e);
                        }

                        SceneryManager.Scenery.Add((Scenery)e);
                    }
                }
                else
                {
                    return null;
                }
            }

            if (e != null)
            {
                // Layer and position are set before AddDynamic, because a bucketed collision such
                // as DynamicCollisionBucketSort files the entity under whatever Box() reports at
                // the moment it is added.
                e.Layer = layer;
                e.Position = new Vector(x, y, 0);

                // setup collision    
                if (DoomCottageGame.ObjectCollision != null)
                {
                    // Skipped when ObjectCollision is null; the entity is then still created and
                    // listed, just not registered for collision.
                    DoomCottageGame.ObjectCollision.AddDynamic(e);
                }
            }
            return e;
        }

        public override int[] GetEntitySet()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Fixed description of one scenery kind, read from SceneryTypes by the factory and by the
        /// SceneryManager furniture pool.
        /// </summary>
        public class SceneryDescriptor
        {
            public string mName;
            public int mAmmo = 0;
            public int mPlanks = 0;
            public string mFilename;
            public int mHealth;
            public int mZHeight = 32;
            public int mHeight;
            public int mWidth;
            public bool mStatic;
            public bool mPortal = true;
            public bool mHorizontal = true;
            public bool mSelectable = true;
            public bool mFadeOut = true;
            public bool mDestructible = true;

            /// <summary>
            /// Every field is assigned here, so the initialisers on the declarations never survive
            /// construction; note that height precedes width and that stationary becomes mStatic.
            /// </summary>
            public SceneryDescriptor(string name, int ammo, int planks, string filename, int health, int height,
                                        int width, bool stationary, bool horizontal, bool portal, int zHeight, bool selectable, bool fadeOut, bool destructible)
            {
                mAmmo = ammo;
                mPlanks = planks;
                mFilename = filename;
                mHealth = health;
                mHeight = height;
                mWidth = width;
                mStatic = stationary;
                mPortal = portal;
                mHorizontal = horizontal;
                mName = name;
                mZHeight = zHeight;
                mSelectable = selectable;
                mFadeOut = fadeOut;
                mDestructible = destructible;
                
            }
        }

        /// <summary>
        /// Row index is the entity type minus one. Columns follow the constructor: name, ammo,
        /// planks, animation path, health, height, width, stationary, horizontal, portal, zHeight,
        /// selectable, fadeOut, destructible. Horizontal pieces are 4 high and 16 to 64 wide, and
        /// vertical ones the reverse. Static rows 0 to 18 are windows, doors and walls, and rows 19
        /// to 28 are movable, destructible furniture. SceneryManager seeds its pool from row 19, so
        /// reordering rows changes the pool's default piece.
        /// </summary>
        public static SceneryDescriptor[] SceneryTypes = 
            {
            new SceneryDescriptor( "window"       ,0   ,0,  "resources/animations/window-h"            ,100 ,4     ,16  ,true ,true ,true  ,16  ,true ,true ,false ),
            new SceneryDescriptor( "window"       ,0   ,0,  "resources/animations/window-v"            ,100 ,16    ,4   ,true ,false,true  ,16  ,true ,true ,false ),
            new SceneryDescriptor( "door"         ,0   ,0,  "resources/animations/door-h"              ,35  ,4     ,16  ,true ,true ,true  ,32  ,true ,true ,false ),
            new SceneryDescriptor( "door"         ,0   ,0,  "resources/animations/door-v-up"           ,35  ,16    ,4   ,true ,false,true  ,32  ,true ,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall-h"              ,500 ,4     ,16  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall-v"              ,500 ,16    ,4   ,true ,false,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall2-h"             ,500 ,4     ,32  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall3-h"             ,500 ,4     ,48  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall4-h"             ,500 ,4     ,64  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall2-v"             ,500 ,32    ,4   ,true ,false,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall3-v"             ,500 ,48    ,4   ,true ,false,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall4-v"             ,500 ,64    ,4   ,true ,false,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall-h2"             ,500 ,4     ,16  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall-h3"             ,500 ,4     ,16  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall-h4"             ,500 ,4     ,16  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall-h5"             ,500 ,4     ,16  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall-h6"             ,500 ,4     ,16  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall-h7"             ,500 ,4     ,16  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "wall"         ,0   ,0,  "resources/animations/wall-h8"             ,500 ,4     ,16  ,true ,true ,false ,32  ,false,true ,false ),
            new SceneryDescriptor( "crate"        ,4   ,4,  "resources/animations/furniture-1"         ,40  ,16    ,16  ,false,true ,false ,16  ,true ,false,true  ),
            new SceneryDescriptor( "chair"        ,2   ,2,  "resources/animations/furniture-2"         ,10  ,16    ,16  ,false,true ,false ,12  ,true ,false,true  ),
            new SceneryDescriptor( "chair"        ,2   ,2,  "resources/animations/furniture-3"         ,10  ,16    ,16  ,false,true ,false ,12  ,true ,false,true  ),
            new SceneryDescriptor( "chair"        ,2   ,2,  "resources/animations/furniture-4"         ,10  ,16    ,16  ,false,true ,false ,12  ,true ,false,true  ),
            new SceneryDescriptor( "chair"        ,2   ,2,  "resources/animations/furniture-5"         ,10  ,16    ,16  ,false,true ,false ,12  ,true ,false,true  ),
            new SceneryDescriptor( "crate"        ,4   ,4,  "resources/animations/furniture-6"         ,40  ,16    ,16  ,false,true ,false ,15  ,true ,false,true  ),
            new SceneryDescriptor( "table"        ,2   ,4,  "resources/animations/furniture-7"         ,30  ,16    ,16  ,false,true ,false ,16  ,true ,false,true  ),
            new SceneryDescriptor( "drawers"      ,6   ,8,  "resources/animations/furniture-8"         ,45  ,16    ,16  ,false,true ,false ,32  ,true ,true ,true  ),
            new SceneryDescriptor( "table"        ,2   ,4,  "resources/animations/furniture-9"         ,30  ,16    ,16  ,false,true ,false ,16  ,true ,false,true  ),
            new SceneryDescriptor( "clock"        ,8   ,6,  "resources/animations/furniture-10"        ,50  ,16    ,16  ,false,true ,false ,32  ,true ,true ,true  ),
            };
    }
}
