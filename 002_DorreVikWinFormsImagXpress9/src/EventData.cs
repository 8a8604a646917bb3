using System;
using System.Drawing;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// Ids of the events the engine raises for image buffers and views.
	/// </summary>
	internal enum IxEventId
	{
		ProgressEvent = 1,
		ImageStatusEvent = 2,
		ScrollEvent = 3,
		PrintImageEvent = 4,
		MenuingEvent = 5,
		ToolbarEvent = 6,
		ToolbarOpenEvent = 7,
		ToolbarCloseEvent = 8,
		ToolUseEvent = 9,
		AutoSizeChangedEvent = 10,
		ZoomFactorChangedEvent = 11,
		ScrollbarVisibleChangedEvent = 12,
		ResizedEvent = 13,
		/// <summary>
		/// Equal to WM_PAINT, the id under which the view enables this event.
		/// </summary>
		PaintImageEvent = 0x000F,
	}

	/// <summary>
	/// An event record of the engine. <see cref="Id"/> says which of the other fields is filled.
	/// </summary>
	internal struct EventData
	{
		internal IxEventId Id;
		internal ProgressEventInfo progress;
		internal ImageStatusEventInfo imageStatus;
		internal ScrollEventInfo scroll;
		internal PaintImageEventInfo paintImage;
		internal PrintImageEventInfo printImage;
		internal ToolbarEventInfo menu;
		internal ToolbarEventInfo toolbar;
		internal ToolbarEventInfo toolbarOpen;
		internal ToolbarEventInfo toolbarClose;
		internal ToolEventInfo tooluse;
		internal AutoResizeChangedEventInfo autoSizeChanged;
		internal ZoomFactorChangedEventInfo zoomFactorChanged;
		internal ScrollbarVisibleChangedEventInfo scrollbarVisibleChanged;
		internal ResizedEventInfo resized;
	}

	/// <summary>
	/// A rectangle given by its edges, as Win32 gives it.
	/// </summary>
	internal struct RECT
	{
		internal int left;
		internal int top;
		internal int right;
		internal int bottom;

		internal RECT(Rectangle rectangle)
		{
			left = rectangle.Left;
			top = rectangle.Top;
			right = rectangle.Right;
			bottom = rectangle.Bottom;
		}
	}

	/// <summary>
	/// Progress of a load or save.
	/// </summary>
	internal struct ProgressEventInfo
	{
		internal int percentDone;
		internal bool isComplete;
	}

	/// <summary>
	/// A change of an image's status: it was loaded or saved.
	/// </summary>
	internal struct ImageStatusEventInfo
	{
		internal bool loaded;
		internal bool saved;
	}

	/// <summary>
	/// A scroll of the view: the WinForms scroll event type, the bar (0 when none is named) and the moves.
	/// </summary>
	internal struct ScrollEventInfo
	{
		internal int ScrollBarCode;
		internal int ScrollBar;
		internal int nDeltaX;
		internal int nDeltaY;
	}

	/// <summary>
	/// A paint of the view: the device context drawn on and the rectangles of the paint.
	/// </summary>
	internal struct PaintImageEventInfo
	{
		internal IntPtr hDC;
		internal RECT viewRect;
		internal RECT logicalRect;
		internal RECT updateRect;
		internal double zoomFactor;
	}

	/// <summary>
	/// A print of the view's image: the device context and the rectangles of the print.
	/// </summary>
	internal struct PrintImageEventInfo
	{
		internal IntPtr hDC;
		internal RECT printRect;
		internal RECT imageRect;
		internal GraphicsUnit units;
		internal PrintType printType;
	}

	/// <summary>
	/// An event of the engine's floating toolbar or its menu, which carries no data.
	/// </summary>
	internal struct ToolbarEventInfo
	{
	}

	/// <summary>
	/// The tool that was used.
	/// </summary>
	internal struct ToolEventInfo
	{
		internal Tool tool;
	}

	/// <summary>
	/// The new resize mode of the view.
	/// </summary>
	internal struct AutoResizeChangedEventInfo
	{
		internal AutoResizeType autoResize;
	}

	/// <summary>
	/// The new zoom of the view.
	/// </summary>
	internal struct ZoomFactorChangedEventInfo
	{
		internal double zoomFactor;
	}

	/// <summary>
	/// A change of the view's scroll bars, which carries no data.
	/// </summary>
	internal struct ScrollbarVisibleChangedEventInfo
	{
	}

	/// <summary>
	/// The new client size of the view.
	/// </summary>
	internal struct ResizedEventInfo
	{
		internal int width;
		internal int height;
	}
}
