/*
 * Caches one Blitter per texture file, created on first use and kept in a single lazily created
 * Batcher. Blit creates the Blitter if needed and forwards the draw to it, and Flush forwards to
 * one or to every cached Blitter. Texture names are matched case-insensitively.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Sprites;
using System.Drawing;

namespace Jalromex.Drawing
{
    class Batcher
    {
        /// <summary>
        /// Created on the first read of Instance and reused for every later call.
        /// </summary>
        private static Batcher mInstance = null;

        /// <summary>
        /// Keys are lowercased file names, so names that differ only in case share one Blitter,
        /// built from whichever spelling arrived first.
        /// </summary>
        private Dictionary<string, Blitter> mBlitters = new Dictionary<string, Blitter>();

        private Batcher()
        {
        }

        public static Batcher Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new Batcher();
                return (mInstance);
            }
        }

        public void Preload(string textureFilename)
        {
            CreateBlitterCheck(textureFilename);
        }

        public void Blit(string textureFilename, Rectangle sourceRect, Rectangle destRect, Color color,
            float zoom, bool flipx, bool flipy, int rotations)
        {
            string texture = textureFilename.ToLower();
            // Guarantees the key exists before the indexer below, which would otherwise throw
            // KeyNotFoundException.
            CreateBlitterCheck(textureFilename);

            Blitter b = mBlitters[texture];
            b.Draw(sourceRect, destRect, color, zoom, flipx, flipy, rotations);
        }

        private void CreateBlitterCheck(string textureFilename)
        {
            string texture = textureFilename.ToLower();
            if (mBlitters.ContainsKey(texture) == false)
            {
                // The Blitter gets the name as passed in, not the lowercased key.
                mBlitters.Add(texture, new Blitter(textureFilename));
            }
        }

        public void Flush(string textureFilename)
        {
            string texture = textureFilename.ToLower();

            // An unknown texture is ignored here instead of creating an empty Blitter.
            if (mBlitters.ContainsKey(texture) == false)
                return;
            Blitter b = mBlitters[texture];
            b.Flush();
        }

        public void Flush()
        {
            foreach (Blitter b in mBlitters.Values)
            {
                b.Flush();
            }
        }
    }
}
