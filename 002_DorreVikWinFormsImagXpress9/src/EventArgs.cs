using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// Data of <see cref="ImagXpress.ProgressEvent"/>.
	/// </summary>
	public class ProgressEventArgs : EventArgs
	{
		private int _percentDone;
		private bool _isComplete;

		internal ProgressEventArgs(ProgressEventInfo info)
		{
			_percentDone = info.percentDone;
			_isComplete = info.isComplete;
		}

		/// <summary>
		/// How much of the operation is done, in percent.
		/// </summary>
		public int PercentDone
		{
			get
			{
				return _percentDone;
			}
		}

		/// <summary>
		/// Whether the operation is complete.
		/// </summary>
		public bool IsComplete
		{
			get
			{
				return _isComplete;
			}
		}
	}

	/// <summary>
	/// Data of <see cref="ImagXpress.ImageStatusEvent"/>.
	/// </summary>
	public class ImageStatusEventArgs : EventArgs
	{
		private bool _loaded;
		private bool _saved;

		internal ImageStatusEventArgs(ImageStatusEventInfo info)
		{
			_loaded = info.loaded;
			_saved = info.saved;
		}

		/// <summary>
		/// Whether the image was loaded.
		/// </summary>
		public bool Loaded
		{
			get
			{
				return _loaded;
			}
		}

		/// <summary>
		/// Whether the image was saved.
		/// </summary>
		public bool Saved
		{
			get
			{
				return _saved;
			}
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.ScrollEvent"/>.
	/// </summary>
	public class ScrollEventArgs : EventArgs
	{
		private ScrollBars _scrollBar;
		private ScrollEventType _type;
		private Point _scrollPosition;

		internal ScrollEventArgs(ScrollBars bar, ScrollEventType type, Point scrollPosition)
		{
			_scrollBar = bar;
			_type = type;
			_scrollPosition = scrollPosition;
		}

		/// <summary>
		/// The scroll bar, or bars, that moved.
		/// </summary>
		public ScrollBars ScrollBar
		{
			get
			{
				return _scrollBar;
			}
		}

		/// <summary>
		/// The kind of scroll.
		/// </summary>
		public ScrollEventType Type
		{
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// The scroll position after the scroll.
		/// </summary>
		public Point ScrollPosition
		{
			get
			{
				return _scrollPosition;
			}
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.PaintImage"/>.
	/// </summary>
	public class PaintImageEventArgs : EventArgs
	{
		private Graphics _graphics;
		private Rectangle _screenRectangle;
		private Rectangle _imageRectangle;
		private Rectangle _updateRectangle;
		private double _zoomFactor;

		internal PaintImageEventArgs(Graphics g, Rectangle screenRect, Rectangle imageRect, Rectangle updateRect, double zoomFactor)
		{
			_graphics = g;
			_screenRectangle = screenRect;
			_imageRectangle = imageRect;
			_updateRectangle = updateRect;
			_zoomFactor = zoomFactor;
		}

		/// <summary>
		/// The Graphics the view was painted with; drawing on it shows in the view.
		/// </summary>
		public Graphics Graphics
		{
			get
			{
				return _graphics;
			}
		}

		/// <summary>
		/// The view's client rectangle.
		/// </summary>
		public Rectangle ScreenRectangle
		{
			get
			{
				return _screenRectangle;
			}
		}

		/// <summary>
		/// The part of the image shown, in image pixels.
		/// </summary>
		public Rectangle ImageRectangle
		{
			get
			{
				return _imageRectangle;
			}
		}

		/// <summary>
		/// The part of the view that was painted.
		/// </summary>
		public Rectangle UpdateRectangle
		{
			get
			{
				return _updateRectangle;
			}
		}

		/// <summary>
		/// The zoom the image was drawn at.
		/// </summary>
		public double ZoomFactor
		{
			get
			{
				return _zoomFactor;
			}
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.PrintImage"/>.
	/// </summary>
	public class PrintImageEventArgs : EventArgs
	{
		private Graphics _graphics;
		private Rectangle _printRectangle;
		private GraphicsUnit _units;
		private Rectangle _imageRectangle;
		private PrintType _printType;

		internal PrintImageEventArgs(Graphics g, Rectangle printRect, GraphicsUnit units, Rectangle imageRect, PrintType printType)
		{
			_graphics = g;
			_printRectangle = printRect;
			_units = units;
			_imageRectangle = imageRect;
			_printType = printType;
		}

		/// <summary>
		/// The Graphics the image was printed on.
		/// </summary>
		public Graphics Graphics
		{
			get
			{
				return _graphics;
			}
		}

		/// <summary>
		/// Where the image was printed, in <see cref="Units"/>.
		/// </summary>
		public Rectangle PrintRectangle
		{
			get
			{
				return _printRectangle;
			}
		}

		/// <summary>
		/// The unit of <see cref="PrintRectangle"/>.
		/// </summary>
		public GraphicsUnit Units
		{
			get
			{
				return _units;
			}
		}

		/// <summary>
		/// The part of the image printed, in image pixels.
		/// </summary>
		public Rectangle ImageRectangle
		{
			get
			{
				return _imageRectangle;
			}
		}

		/// <summary>
		/// The print type asked for.
		/// </summary>
		public PrintType PrintType
		{
			get
			{
				return _printType;
			}
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.ToolbarContextMenuSelectEvent"/>.
	/// </summary>
	public class ToolbarContextMenuEventArgs : EventArgs
	{
		internal ToolbarContextMenuEventArgs(ToolbarEventInfo info)
		{
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.ToolbarEvent"/>.
	/// </summary>
	public class ToolbarEventArgs : EventArgs
	{
		internal ToolbarEventArgs(ToolbarEventInfo info)
		{
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.ToolbarOpenEvent"/>.
	/// </summary>
	public class ToolbarOpenEventArgs : EventArgs
	{
		internal ToolbarOpenEventArgs(ToolbarEventInfo info)
		{
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.ToolbarCloseEvent"/>.
	/// </summary>
	public class ToolbarCloseEventArgs : EventArgs
	{
		internal ToolbarCloseEventArgs(ToolbarEventInfo info)
		{
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.ToolEvent"/>.
	/// </summary>
	public class ToolEventArgs : EventArgs
	{
		private Tool _tool;

		internal ToolEventArgs(ToolEventInfo info)
		{
			_tool = info.tool;
		}

		/// <summary>
		/// The tool that was used.
		/// </summary>
		public Tool Tool
		{
			get
			{
				return _tool;
			}
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.AutoResizeChanged"/>.
	/// </summary>
	public class AutoResizeChangedEventArgs : EventArgs
	{
		private AutoResizeType _autoResize;

		internal AutoResizeChangedEventArgs(AutoResizeChangedEventInfo info)
		{
			_autoResize = info.autoResize;
		}

		/// <summary>
		/// The new resize mode.
		/// </summary>
		public AutoResizeType AutoResize
		{
			get
			{
				return _autoResize;
			}
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.ZoomFactorChanged"/>.
	/// </summary>
	public class ZoomFactorChangedEventArgs : EventArgs
	{
		private double _zoomFactor;

		internal ZoomFactorChangedEventArgs(ZoomFactorChangedEventInfo info)
		{
			_zoomFactor = info.zoomFactor;
		}

		/// <summary>
		/// The new zoom.
		/// </summary>
		public double ZoomFactor
		{
			get
			{
				return _zoomFactor;
			}
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.ScrollbarVisibleChanged"/>.
	/// </summary>
	public class ScrollbarVisibleChangedEventArgs : EventArgs
	{
		internal ScrollbarVisibleChangedEventArgs(ScrollbarVisibleChangedEventInfo info)
		{
		}
	}

	/// <summary>
	/// Data of <see cref="ImageXView.Resized"/>.
	/// </summary>
	public class ResizedEventArgs : EventArgs
	{
		private int _width;
		private int _height;

		internal ResizedEventArgs(ResizedEventInfo info)
		{
			_width = info.width;
			_height = info.height;
		}

		/// <summary>
		/// The new client width of the view.
		/// </summary>
		public int Width
		{
			get
			{
				return _width;
			}
		}

		/// <summary>
		/// The new client height of the view.
		/// </summary>
		public int Height
		{
			get
			{
				return _height;
			}
		}
	}
}
