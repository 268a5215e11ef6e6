/*
 * Loads each animation file once and returns the shared cached Animation on later requests. Names
 * are lower-cased and given an .xml extension when it is missing, so 'Door-H' and 'door-h.xml'
 * both become the key 'door-h.xml'.
 */
using System;
using System.Collections.Generic;
using Jalromex.Animationery;
using Jalromex;
using System.IO;

namespace DoomCottage
{
    class AnimationResourceHandler
    {
        private static Dictionary<string, Animation> mRefAnimationDictionary = new Dictionary<string, Animation>();

        public static Animation GetAnimation(string filename)
        {
            if (filename.ToLower().EndsWith(".xml") == false)
            {
                filename += ".xml";
            }
            filename = filename.ToLower();
            // A name whose file is missing returns null and is not cached, so the disk is checked
            // again on the next request for it.
            if (mRefAnimationDictionary.ContainsKey(filename) == false)
            {
                // load it
                if (File.Exists(Jalromex.Program.DataPath + filename) == true)
                {
                    Animation anim = new Animation();
                    anim.Load(filename);
                    mRefAnimationDictionary.Add(filename, anim);
                }
                else
                {
                    return null;
                }
            } 
            return mRefAnimationDictionary[filename];
        }

        public AnimationResourceHandler()
        {
        }

    }
}
