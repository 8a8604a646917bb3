using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>Data of <see cref="ImagXpress.ProgressEvent"/>.</summary>
	public class ProgressEventArgs : EventArgs
	{
		internal ProgressEventArgs(ProgressEventInfo info)
		{
			PercentDone = info.percentDone;
			IsComplete = info.isComplete;
		}

		/// <summary>How much of the operation is done, in percent.</summary>
		public int PercentDone { get; private set; }

		/// <summary>Whether the operation is complete.</summary>
		public bool IsComplete { get; private set; }
	}

	/// <summary>Data of <see cref="ImagXpress.ImageStatusEvent"/>.</summary>
	public class ImageStatusEventArgs : EventArgs
	{
		internal ImageStatusEventArgs(ImageStatusEventInfo info)
		{
			Loaded = info.loaded;
			Saved = info.saved;
		}

		/// <summary>Whether the image was loaded.</summary>
		public bool Loaded { get; private set; }

		/// <summary>Whether the image was saved.</summary>
		public bool Saved { get; private set; }
	}

	/// <summary>Data of <see cref="ImageXView.ScrollEvent"/>.</summary>
	public class ScrollEventArgs : EventArgs
	{
		internal ScrollEventArgs(ScrollBars bar, ScrollEventType type, Point scrollPosition)
		{
			ScrollBar = bar;
			Type = type;
			ScrollPosition = scrollPosition;
		}

		/// <summary>The scroll bar, or bars, that moved.</summary>
		public ScrollBars ScrollBar { get; private set; }

		/// <summary>The kind of scroll.</summary>
		public ScrollEventType Type { get; private set; }

		/// <summary>The scroll position after the scroll.</summary>
		public Point ScrollPosition { get; private set; }
	}

	/// <summary>Data of <see cref="ImageXView.PaintImage"/>.</summary>
	public class PaintImageEventArgs : EventArgs
	{
		internal PaintImageEventArgs(Graphics g, Rectangle screenRect, Rectangle imageRect, Rectangle updateRect, double zoomFactor)
		{
			Graphics = g;
			ScreenRectangle = screenRect;
			ImageRectangle = imageRect;
			UpdateRectangle = updateRect;
			ZoomFactor = zoomFactor;
		}

		/// <summary>The Graphics the view was painted with; drawing on it shows in the view.</summary>
		public Graphics Graphics { get; private set; }

		/// <summary>The view's client rectangle.</summary>
		public Rectangle ScreenRectangle { get; private set; }

		/// <summary>The part of the image shown, in image pixels.</summary>
		public Rectangle ImageRectangle { get; private set; }

		/// <summary>The part of the view that was painted.</summary>
		public Rectangle UpdateRectangle { get; private set; }

		/// <summary>The zoom the image was drawn at.</summary>
		public double ZoomFactor { get; private set; }
	}

	/// <summary>Data of <see cref="ImageXView.PrintImage"/>.</summary>
	public class PrintImageEventArgs : EventArgs
	{
		internal PrintImageEventArgs(Graphics g, Rectangle printRect, GraphicsUnit units, Rectangle imageRect, PrintType printType)
		{
			Graphics = g;
			PrintRectangle = printRect;
			Units = units;
			ImageRectangle = imageRect;
			PrintType = printType;
		}

		/// <summary>The Graphics the image was printed on.</summary>
		public Graphics Graphics { get; private set; }

		/// <summary>Where the image was printed, in <see cref="Units"/>.</summary>
		public Rectangle PrintRectangle { get; private set; }

		/// <summary>The unit of <see cref="PrintRectangle"/>.</summary>
		public GraphicsUnit Units { get; private set; }

		/// <summary>The part of the image printed, in image pixels.</summary>
		public Rectangle ImageRectangle { get; private set; }

		/// <summary>The print type asked for.</summary>
		public PrintType PrintType { get; private set; }
	}

	/// <summary>Data of <see cref="ImageXView.ToolbarContextMenuSelectEvent"/>.</summary>
	public class ToolbarContextMenuEventArgs : EventArgs
	{
		internal ToolbarContextMenuEventArgs(ToolbarEventInfo info) { }
	}

	/// <summary>Data of <see cref="ImageXView.ToolbarEvent"/>.</summary>
	public class ToolbarEventArgs : EventArgs
	{
		internal ToolbarEventArgs(ToolbarEventInfo info) { }
	}

	/// <summary>Data of <see cref="ImageXView.ToolbarOpenEvent"/>.</summary>
	public class ToolbarOpenEventArgs : EventArgs
	{
		internal ToolbarOpenEventArgs(ToolbarEventInfo info) { }
	}

	/// <summary>Data of <see cref="ImageXView.ToolbarCloseEvent"/>.</summary>
	public class ToolbarCloseEventArgs : EventArgs
	{
		internal ToolbarCloseEventArgs(ToolbarEventInfo info) { }
	}

	/// <summary>Data of <see cref="ImageXView.ToolEvent"/>.</summary>
	public class ToolEventArgs : EventArgs
	{
		internal ToolEventArgs(ToolEventInfo info)
		{
			Tool = info.tool;
		}

		/// <summary>The tool that was used.</summary>
		public Tool Tool { get; private set; }
	}

	/// <summary>Data of <see cref="ImageXView.AutoResizeChanged"/>.</summary>
	public class AutoResizeChangedEventArgs : EventArgs
	{
		internal AutoResizeChangedEventArgs(AutoResizeChangedEventInfo info)
		{
			AutoResize = info.autoResize;
		}

		/// <summary>The new resize mode.</summary>
		public AutoResizeType AutoResize { get; private set; }
	}

	/// <summary>Data of <see cref="ImageXView.ZoomFactorChanged"/>.</summary>
	public class ZoomFactorChangedEventArgs : EventArgs
	{
		internal ZoomFactorChangedEventArgs(ZoomFactorChangedEventInfo info)
		{
			ZoomFactor = info.zoomFactor;
		}

		/// <summary>The new zoom.</summary>
		public double ZoomFactor { get; private set; }
	}

	/// <summary>Data of <see cref="ImageXView.ScrollbarVisibleChanged"/>.</summary>
	public class ScrollbarVisibleChangedEventArgs : EventArgs
	{
		internal ScrollbarVisibleChangedEventArgs(ScrollbarVisibleChangedEventInfo info) { }
	}

	/// <summary>Data of <see cref="ImageXView.Resized"/>.</summary>
	public class ResizedEventArgs : EventArgs
	{
		internal ResizedEventArgs(ResizedEventInfo info)
		{
			Width = info.width;
			Height = info.height;
		}

		/// <summary>The new client width of the view.</summary>
		public int Width { get; private set; }

		/// <summary>The new client height of the view.</summary>
		public int Height { get; private set; }
	}
}
