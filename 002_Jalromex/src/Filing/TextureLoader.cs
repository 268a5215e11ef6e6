using System;
using System.Collections.Generic;

using SdlDotNet.Graphics;

namespace Jalromex.Filing
{
	/// <summary>
	/// Process-wide cache so each image file is loaded into one shared Surface.
	/// </summary>
	class TextureLoader
	{
		static TextureLoader mInstance;

		Dictionary<string, Surface> mSurfaces
			= new Dictionary<string, Surface>();

		TextureLoader()
		{
		}

		public static TextureLoader Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new TextureLoader();
				}
				return mInstance;
			}
		}

		public Surface Load(string filename)
		{
			// Keys are lower-cased, so names differing only in case share one entry; the file is
			// opened under the name given.
			string lower = filename.ToLower();
			if (!mSurfaces.ContainsKey(lower))
			{
				Surface surface = new Surface(filename);
				mSurfaces.Add(lower, surface);
			}

			return mSurfaces[lower];
		}
	}
}
