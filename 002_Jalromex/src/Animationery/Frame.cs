using System.Drawing;
using System.Xml;


namespace Jalromex.Animationery
{
public class Frame
{
	// the number of extra utility rectangles
	public static readonly int numUtilityRects = 4;

	public Frame()
	{
		// Rectangle is a struct, so array elements can be set field by field; this only restates
		// the zero default.
		for (int i = 0; i < numUtilityRects; ++i)
		{
			rects[i].X = rects[i].Y = rects[i].Width = rects[i].Height = 0;
		}

		// Integer division truncates 66.67 to 66.
		duration = 1000 / 15;  // 15fps = each frame is 66 ms
	}

	/// <summary>
	/// Point and Rectangle are structs, so copies share nothing; rects is copied element-wise so
	/// each frame keeps its own array.
	/// </summary>
	public void CopyFrom(Frame from)
	{
		frame = from.frame;
		handle = from.handle;
		duration = from.duration;
		movement = from.movement;
		for (int i = 0; i < numUtilityRects; ++i)
		{
			rects[i] = from.rects[i];
		}
	}

	// used for deserialisation from a saved XML file
	public void Deserialise(XmlElement frameElement)
	{
		// get frame position information
		string att = frameElement.GetAttribute("tx");
		// A missing attribute gives an empty string and int.Parse throws, so every attribute
		// except vw and vh is required.
		frame.X = int.Parse(att);
		att = frameElement.GetAttribute("ty");
		frame.Y = int.Parse(att);
		att = frameElement.GetAttribute("tw");
		frame.Width = int.Parse(att);
		att = frameElement.GetAttribute("th");
		frame.Height = int.Parse(att);

		// get frame handle
		att = frameElement.GetAttribute("cx");
		handle.X = int.Parse(att);
		att = frameElement.GetAttribute("cy");
		handle.Y = int.Parse(att);

		// get frame duration
		att = frameElement.GetAttribute("dur");
		duration = int.Parse(att);

		// get frame movement
		att = frameElement.GetAttribute("vx");
		movement.X = int.Parse(att);
		att = frameElement.GetAttribute("vy");
		movement.Y = int.Parse(att);

		// vw and vh are optional; when absent, movement keeps its current width and height rather
		// than being reset.
		att = frameElement.GetAttribute("vw");
		if (att != "")
			movement.Width = int.Parse(att);
		att = frameElement.GetAttribute("vh");
		if (att != "")
			movement.Height = int.Parse(att);
		
		// get frame utility rectangles
		for (int i = 0; i < numUtilityRects; ++i)
		{
			// Names carry the index, e.g. urx0 to urh3 for four rects; a saved file lacking any of
			// them fails to load, so numUtilityRects must match saved files.
			att = frameElement.GetAttribute(string.Format("urx{0}", i));
			rects[i].X = int.Parse(att);
			att = frameElement.GetAttribute(string.Format("ury{0}", i));
			rects[i].Y = int.Parse(att);
			att = frameElement.GetAttribute(string.Format("urw{0}", i));
			rects[i].Width = int.Parse(att);
			att = frameElement.GetAttribute(string.Format("urh{0}", i));
			rects[i].Height = int.Parse(att);
		}
	}

	// used for serialisation of the frame into an XML file
	public void Serialise(XmlDocument xd)
	{
		// xd must already have a root element; each frame is appended under it, so frames are
		// saved in call order.
		XmlAttribute xa = null;

		// create the Frame element
		XmlElement xlFrame = xd.CreateElement("frame");
		// draw rectangle
		xa = xd.CreateAttribute("tx");
		xa.Value = string.Format("{0}", frame.X);
		xlFrame.Attributes.Append(xa);
		xa = xd.CreateAttribute("ty");
		xa.Value = string.Format("{0}", frame.Y);
		xlFrame.Attributes.Append(xa);
		xa = xd.CreateAttribute("tw");
		xa.Value = string.Format("{0}", frame.Width);
		xlFrame.Attributes.Append(xa);
		xa = xd.CreateAttribute("th");
		xa.Value = string.Format("{0}", frame.Height);
		xlFrame.Attributes.Append(xa);
		// handle
		xa = xd.CreateAttribute("cx");
		xa.Value = string.Format("{0}", handle.X);
		xlFrame.Attributes.Append(xa);
		xa = xd.CreateAttribute("cy");
		xa.Value = string.Format("{0}", handle.Y);
		xlFrame.Attributes.Append(xa);
		// duration
		xa = xd.CreateAttribute("dur");
		xa.Value = string.Format("{0}", duration);
		xlFrame.Attributes.Append(xa);
		// movement
		xa = xd.CreateAttribute("vx");
		xa.Value = string.Format("{0}", movement.X);
		xlFrame.Attributes.Append(xa);
		xa = xd.CreateAttribute("vy");
		xa.Value = string.Format("{0}", movement.Y);
		xlFrame.Attributes.Append(xa);
		// Always written, though Deserialise treats them as optional.
		xa = xd.CreateAttribute("vw");
		xa.Value = string.Format("{0}", movement.Width);
		xlFrame.Attributes.Append(xa);
		xa = xd.CreateAttribute("vh");
		xa.Value = string.Format("{0}", movement.Height);
		xlFrame.Attributes.Append(xa);
		// utility rects
		for (int i = 0; i < numUtilityRects; ++i)
		{
			xa = xd.CreateAttribute(string.Format("urx{0}", i));
			xa.Value = string.Format("{0}", rects[i].X);
			xlFrame.Attributes.Append(xa);
			xa = xd.CreateAttribute(string.Format("ury{0}", i));
			xa.Value = string.Format("{0}", rects[i].Y);
			xlFrame.Attributes.Append(xa);
			xa = xd.CreateAttribute(string.Format("urw{0}", i));
			xa.Value = string.Format("{0}", rects[i].Width);
			xlFrame.Attributes.Append(xa);
			xa = xd.CreateAttribute(string.Format("urh{0}", i));
			xa.Value = string.Format("{0}", rects[i].Height);
			xlFrame.Attributes.Append(xa);
		}

		// add the Frame element to the document
		xd.DocumentElement.AppendChild(xlFrame);
	}

	// Frame rectangle on the associated SpriteMap
	public Rectangle frame = new Rectangle();
	// handle position in sprite 0,0 = top-left
	public Point handle;
	// duration of the frame in milliseconds
	public int duration;
	// translation vector for movement of entity during this cel
	public Rectangle movement;
	// extra utility rectangles
	public Rectangle[] rects = new Rectangle[numUtilityRects];
}
}
