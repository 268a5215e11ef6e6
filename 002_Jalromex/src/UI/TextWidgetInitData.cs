/*
 * Widget init data adding a flag read and written through FillWindow.
 */
namespace Jalromex.UI
{
	public class TextWidgetInitData : Jalromex.UI.WidgetInitData
	{
		private bool mFillWindow;
		public bool FillWindow
		{
			set
			{
				mFillWindow = value;
			}
			get
			{
				return mFillWindow;
			}
		}
	}
}
