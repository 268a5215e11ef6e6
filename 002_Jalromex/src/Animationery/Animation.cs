using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using Jalromex.Drawing;
using Jalromex.Filing;


namespace Jalromex.Animationery
{
/// <summary>
/// A list of frames cut from one texture, played by each frame's duration. The file is an
/// animation element with texture and loop attributes holding one frame element per frame.
/// </summary>
public class Animation
{
	public enum PlaybackType
	{
		Paused,
		Forwards
	}

	public PlaybackType Playback = PlaybackType.Forwards;

	public void Load(string name)
	{
		if (!name.EndsWith(".xml"))
			name += ".xml";

		XmlDocument xd = new XmlDocument();
		xd.Load(Program.DataPath + name);

		// Without a texture attribute the texture already set stays.
		string att = xd.DocumentElement.GetAttribute("texture");
		if (att != "")
			LoadTexture(att);
		mLooping = xd.DocumentElement.GetAttribute("loop") == "true";

		mFrames.Clear();
		foreach (XmlElement frameElement in xd.DocumentElement.GetElementsByTagName("frame"))
		{
			Frame frame = new Frame();
			frame.Deserialise(frameElement);
			mFrames.Add(frame);
		}
		Reset();
	}

	public void Save(string name)
	{
		if (!name.EndsWith(".xml"))
			name += ".xml";

		XmlDocument xd = new XmlDocument();
		xd.AppendChild(xd.CreateXmlDeclaration("1.0", "utf-8", null));
		XmlElement root = xd.CreateElement("animation");
		if (mTextureName != null)
			root.SetAttribute("texture", mTextureName);
		root.SetAttribute("loop", mLooping ? "true" : "false");
		xd.AppendChild(root);

		foreach (Frame frame in mFrames)
			frame.Serialise(xd);

		xd.Save(Program.DataPath + name);
	}

	// name is relative to the data path
	public void LoadTexture(string name)
	{
		mTextureName = name;
		mSprite = new GLSprite(TextureLoader.Instance.Load(Program.DataPath + name));
	}

	public string GetTextureName()
	{
		return mTextureName;
	}

	/// <summary>
	/// The frames are copied, so edits to this animation leave the source alone; the texture is
	/// shared.
	/// </summary>
	public void CopyFrom(Animation from)
	{
		mFrames.Clear();
		foreach (Frame f in from.mFrames)
		{
			Frame frame = new Frame();
			frame.CopyFrom(f);
			mFrames.Add(frame);
		}
		mTextureName = from.mTextureName;
		mSprite = from.mSprite;
		mLooping = from.mLooping;
		Playback = from.Playback;
		mCurrentFrame = from.mCurrentFrame;
		mTime = from.mTime;
		mFreshFrame = from.mFreshFrame;
		mFirstUpdate = from.mFirstUpdate;
	}

	public void Reset()
	{
		mCurrentFrame = 0;
		mTime = 0;
		mFreshFrame = false;
		mFirstUpdate = true;
	}

	public void Play()
	{
		Playback = PlaybackType.Forwards;
	}

	/// <summary>
	/// Advances by ms milliseconds, passing every frame whose duration has run out. A looping
	/// animation goes from the last frame back to the first; any other stays on its last frame.
	/// </summary>
	public void Update(int ms)
	{
		// the first update after a reset shows the first frame
		mFreshFrame = mFirstUpdate;
		mFirstUpdate = false;

		if (Playback == PlaybackType.Paused || mFrames.Count == 0 || IsFinished())
			return;

		mTime += ms;
		while (!IsFinished() && mTime >= mFrames[mCurrentFrame].duration)
		{
			mTime -= mFrames[mCurrentFrame].duration;
			if (mCurrentFrame < mFrames.Count - 1)
				mCurrentFrame++;
			else
				mCurrentFrame = 0;
			mFreshFrame = true;
		}
	}

	// nothing is cached from the frames, so an edit needs no refresh
	public void DevUpdate()
	{
	}

	// true once a non-looping animation has shown its last frame for that frame's duration
	public bool IsFinished()
	{
		return !mLooping && mFrames.Count > 0 && mCurrentFrame == mFrames.Count - 1
			&& mTime >= mFrames[mCurrentFrame].duration;
	}

	public bool IsLooping()
	{
		return mLooping;
	}

	public void SetLooping(bool looping)
	{
		mLooping = looping;
	}

	// true when the last Update moved to a new frame (or was the first after Reset)
	public bool FreshFrame
	{
		get { return mFreshFrame; }
	}

	public int CurrentFrame
	{
		get { return mCurrentFrame; }
		set
		{
			mCurrentFrame = value;
			mTime = 0;
		}
	}

	public void NextFrame(bool wrap)
	{
		if (mCurrentFrame < mFrames.Count - 1)
			CurrentFrame = mCurrentFrame + 1;
		else if (wrap)
			CurrentFrame = 0;
	}

	public void PrevFrame(bool wrap)
	{
		if (mCurrentFrame > 0)
			CurrentFrame = mCurrentFrame - 1;
		else if (wrap)
			CurrentFrame = mFrames.Count - 1;
	}

	public Frame GetCurrentFrame()
	{
		return mFrames[mCurrentFrame];
	}

	public Frame GetFrame(int index)
	{
		return mFrames[index];
	}

	public int GetNumFrames()
	{
		return mFrames.Count;
	}

	public void AddFrame(Frame frame)
	{
		mFrames.Add(frame);
	}

	/// <summary>
	/// The inserted frame becomes the current one. The editor's move commands pass one past
	/// either end, which inserts at that end.
	/// </summary>
	public void InsertFrameBefore(int index, Frame frame)
	{
		if (index < 0)
			index = 0;
		if (index > mFrames.Count)
			index = mFrames.Count;
		mFrames.Insert(index, frame);
		CurrentFrame = index;
	}

	// the current frame stays on the same frame, or on its successor when it is the one deleted
	public void DeleteFrame(int index)
	{
		mFrames.RemoveAt(index);
		if (index < mCurrentFrame)
			mCurrentFrame--;
		if (mCurrentFrame > mFrames.Count - 1)
			mCurrentFrame = mFrames.Count - 1;
		if (mCurrentFrame < 0)
			mCurrentFrame = 0;
	}

	public void Draw(int x, int y, int frame)
	{
		DrawScaled(x, y, frame, 1, false, Color.White);
	}

	public void DrawScaled(int x, int y, float scale, bool flipX, Color colour)
	{
		DrawScaled(x, y, mCurrentFrame, scale, flipX, colour);
	}

	public void DrawScaled(int x, int y, int frame, float scale, bool flipX, Color colour)
	{
		Frame f = mFrames[frame];
		mSprite.Draw(f.frame, Place(x, y, f, scale, flipX), colour, flipX, false, 0);
	}

	// queued on the texture's Blitter; the grid layer flushes the Batcher
	public void DrawScaledBatcher(int x, int y, int frame, object unused, float zoom, bool flipX, bool flipY, Color colour)
	{
		Frame f = mFrames[frame];
		Batcher.Instance.Blit(Program.DataPath + mTextureName, f.frame, Place(x, y, f, zoom, flipX), colour, zoom, flipX, flipY, 0);
	}

	/// <summary>
	/// Screen rectangle of a frame drawn at (x, y): the handle is the offset of the frame's
	/// bottom-left corner, scaled with the frame, and mirrored about x when flipped.
	/// </summary>
	Rectangle Place(int x, int y, Frame f, float scale, bool flipX)
	{
		int left = x + (int)(f.handle.X * scale);
		if (flipX)
			left = x - (int)((f.handle.X + f.frame.Width) * scale);
		return new Rectangle(left, y + (int)((f.handle.Y - f.frame.Height) * scale),
			(int)(f.frame.Width * scale), (int)(f.frame.Height * scale));
	}

	List<Frame> mFrames = new List<Frame>();
	string mTextureName;
	GLSprite mSprite;
	bool mLooping;
	int mCurrentFrame;
	// milliseconds spent on the current frame
	int mTime;
	bool mFreshFrame;
	bool mFirstUpdate = true;
}
}
