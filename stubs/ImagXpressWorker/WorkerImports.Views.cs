// Stand-in for the native imaging engine of ImagXpress9 (see WorkerImports.cs): the views. It
// draws the bound image with GDI+ through Graphics.FromHdc, computes zoom, fit, aspect, alignment,
// scrolling, brightness and contrast itself, gives the control its border, and captures with
// Graphics.CopyFromScreen. Of the window messages it handles those of the mouse wheel and buttons:
// the ZoomIn, ZoomOut, ZoomRect and Hand tools work, and the tool on the left button shows its
// cursor. It follows the control's size through its ClientSizeChanged event, since Mono sends no
// WM_SIZE. It draws no scroll bars, has no magnifier window or rubberband editor (so the Magnifier
// and Select tools do nothing), no floating toolbar, sprites or medical display, and handles no
// keys. Mono's X11 clipboard holds no images, so the last copied image is also kept in this
// process and pasted when the clipboard has none.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DorreVik.WinForms.ImagXpress9
{
	internal partial class WorkerImports
	{
		private const int WM_MOUSEMOVE = 0x0200;
		private const int WM_LBUTTONDOWN = 0x0201;
		private const int WM_LBUTTONUP = 0x0202;
		private const int WM_RBUTTONDOWN = 0x0204;
		private const int WM_RBUTTONUP = 0x0205;
		private const int WM_MBUTTONDOWN = 0x0207;
		private const int WM_MBUTTONUP = 0x0208;
		private const int WM_MOUSEWHEEL = 0x020A;
		private const short MouseWheelButton = 8;
		private const int TOOL_MouseWheelVertScroll = 101;
		private const int TOOL_MouseWheelHorizScroll = 102;
		private const int TOOL_MouseWheelZoom = 103;
		private static Dictionary<IntPtr, View> _views = new Dictionary<IntPtr, View>();
		private static Bitmap _copiedImage;

		/// <summary>
		/// The state of one view.
		/// </summary>
		private class View
		{
			internal Workspace _workspace;
			internal IntPtr _window;
			internal ImageXView.ImageXViewEventsDelegate _events;
			internal List<int> _enabledEvents = new List<int>();
			internal int _viewBufferId;
			internal Color _backColor = SystemColors.Control;
			internal double _zoom = 1.0;
			internal AutoResizeType _autoSize = AutoResizeType.CropImage;
			internal int _aspectX = 1;
			internal int _aspectY = 1;
			internal short _alignH = (short)AlignHorizontal.Center;
			internal short _alignV = (short)AlignVertical.Center;
			internal Size _minimum = new Size(1, 1);
			internal Size _maximum;
			internal Point _scroll;
			internal short _scrollBars = (short)System.Windows.Forms.ScrollBars.Both;
			internal Rectangle _crop;
			internal bool _update = true;
			internal bool _antialias = true;
			internal bool _dithered = true;
			internal bool _smoothing = true;
			internal bool _preserveBlack;
			internal bool _alphaBlend;
			internal bool _progressive;
			internal bool _wheelCapture;
			internal short _brightness;
			internal short _contrast;
			internal short _displayMode;
			internal short _palette;
			internal short _borderType = (short)ImagXpress9.BorderType.Inset;
			internal GrayMode _grayMode;
			internal Dictionary<short, int> _paletteColors = new Dictionary<short, int>();
			internal IntPtr _paletteFile;
			internal IntPtr _monitorProfile;
			internal IntPtr _targetProfile;
			internal IntPtr _printerProfile;
			internal bool _icm;
			internal bool _icmProofing;
			internal RenderIntent _renderIntent;
			internal Dictionary<int, Tool> _tools = new Dictionary<int, Tool>();
			internal Dictionary<long, int> _toolAttributes = new Dictionary<long, int>();
			internal Dictionary<MousePointer, IntPtr> _cursors = new Dictionary<MousePointer, IntPtr>();
			internal Rectangle _printerTwips;
			internal int _lastError;
			internal Size _lastClient;
			internal AutoResizeType _reportedMode = AutoResizeType.CropImage;
			internal double _reportedZoom = 1.0;
			internal Tool _dragTool;
			internal short _dragButton;
			internal Point _dragStart;
			internal Point _dragScroll;
			internal Cursor _shownCursor;
			internal Cursor _ownCursor;
		}

		#region View helpers

		private static Bitmap ViewBitmap(View view)
		{
			ImageBuffer buffer = FindBuffer(view._viewBufferId);
			if (buffer == null)
			{
				return null;
			}
			return buffer._bitmap;
		}

		private static Size ClientSizeOf(View view)
		{
			Control control = Control.FromHandle(view._window);
			if (control == null)
			{
				return view._lastClient;
			}
			return control.ClientSize;
		}

		/// <summary>
		/// Lays the view's image out in a client area of <paramref name="client"/>: the part of the
		/// image shown, the zoom in effect and where the image goes. A pixel is drawn AspectX wide
		/// against AspectY high (the zoom is the horizontal one), except in ResizeImage, which fills
		/// the client area. The scroll position is clamped to the scaled image. False when the view
		/// shows no image.
		/// </summary>
		private static bool Place(View view, Size client, out RectangleF destination, out Rectangle source, out double zoomX, out double zoomY)
		{
			Bitmap bitmap = ViewBitmap(view);
			destination = RectangleF.Empty;
			source = Rectangle.Empty;
			zoomX = view._zoom;
			zoomY = view._zoom;
			if (bitmap == null)
			{
				return false;
			}

			source = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			if (view._crop.Width > 0 && view._crop.Height > 0)
			{
				source.Intersect(view._crop);
			}
			double aspect = Aspect(view);
			double fitX = client.Width / (double)Math.Max(1, source.Width);
			double fitY = client.Height / (Math.Max(1, source.Height) * aspect);
			switch (view._autoSize)
			{
				case AutoResizeType.BestFit:
					zoomX = Math.Min(fitX, fitY);
					break;
				case AutoResizeType.FitWidth:
					zoomX = fitX;
					break;
				case AutoResizeType.FitHeight:
					zoomX = fitY;
					break;
				case AutoResizeType.ResizeImage:
					zoomX = fitX;
					break;
			}
			if (view._autoSize == AutoResizeType.ResizeImage)
			{
				zoomY = fitY * aspect;
			}
			else
			{
				zoomY = zoomX * aspect;
			}

			double width = source.Width * zoomX;
			double height = source.Height * zoomY;
			view._scroll.X = (int)Math.Max(0, Math.Min(view._scroll.X, width - client.Width));
			view._scroll.Y = (int)Math.Max(0, Math.Min(view._scroll.Y, height - client.Height));
			double x;
			if (width <= client.Width)
			{
				x = (client.Width - width) * view._alignH / 2;
			}
			else
			{
				x = -view._scroll.X;
			}
			double y;
			if (height <= client.Height)
			{
				y = (client.Height - height) * view._alignV / 2;
			}
			else
			{
				y = -view._scroll.Y;
			}
			destination = new RectangleF((float)x, (float)y, (float)width, (float)height);
			return true;
		}

		/// <summary>
		/// The height of a drawn pixel against its width: AspectY against AspectX.
		/// </summary>
		private static double Aspect(View view)
		{
			if (view._aspectX > 0 && view._aspectY > 0)
			{
				return view._aspectY / (double)view._aspectX;
			}
			return 1;
		}

		private static double EffectiveZoom(View view)
		{
			RectangleF destination;
			Rectangle source;
			double zoomX;
			double zoomY;
			Place(view, ClientSizeOf(view), out destination, out source, out zoomX, out zoomY);
			return zoomX;
		}

		/// <summary>
		/// Maps a coordinate between the control and the image: x when <paramref name="horizontal"/>, else y.
		/// </summary>
		private static double Translate(View view, double value, bool horizontal, bool toImage)
		{
			RectangleF destination;
			Rectangle source;
			double zoomX;
			double zoomY;
			if (!Place(view, ClientSizeOf(view), out destination, out source, out zoomX, out zoomY))
			{
				return value;
			}
			double zoom = zoomY;
			double origin = destination.Y;
			double start = source.Y;
			if (horizontal)
			{
				zoom = zoomX;
				origin = destination.X;
				start = source.X;
			}
			if (toImage)
			{
				return (value - origin) / zoom + start;
			}
			return (value - start) * zoom + origin;
		}

		private static Point CursorOf(View view)
		{
			Control control = Control.FromHandle(view._window);
			if (control == null)
			{
				return Point.Empty;
			}
			return control.PointToClient(Control.MousePosition);
		}

		private static void Invalidate(View view)
		{
			Control control = Control.FromHandle(view._window);
			if (control != null)
			{
				control.Invalidate();
			}
		}

		private static void InvalidateViews(int imageId)
		{
			List<View> views;
			lock (_sync)
			{
				views = new List<View>(_views.Values);
			}
			foreach (View view in views)
			{
				if (view._viewBufferId == imageId)
				{
					Invalidate(view);
				}
			}
		}

		/// <summary>
		/// Hands an event to the view when the view has enabled it, or always when <paramref name="always"/>.
		/// </summary>
		private static void Raise(View view, EventData data, bool always)
		{
			if (view._events != null && (always || view._enabledEvents.Contains((int)data.Id)))
			{
				view._events(ref data);
			}
		}

		/// <summary>
		/// Called after a change of the layout: raises the mode and zoom events when the mode or the
		/// zoom in effect differs from the one last reported, and repaints.
		/// </summary>
		private static void LayoutChanged(View view)
		{
			EventData data = new EventData();
			if (view._autoSize != view._reportedMode)
			{
				view._reportedMode = view._autoSize;
				data.Id = IxEventId.AutoSizeChangedEvent;
				data.autoSizeChanged.autoResize = view._autoSize;
				Raise(view, data, false);
			}
			if (EffectiveZoom(view) != view._reportedZoom)
			{
				view._reportedZoom = EffectiveZoom(view);
				data.Id = IxEventId.ZoomFactorChangedEvent;
				data.zoomFactorChanged.zoomFactor = view._reportedZoom;
				Raise(view, data, false);
			}
			Invalidate(view);
		}

		/// <summary>
		/// Zooms to <paramref name="zoom"/> in CropImage mode, as ZoomToFit and the tools do.
		/// </summary>
		private static void SetZoom(View view, double zoom)
		{
			view._autoSize = AutoResizeType.CropImage;
			view._zoom = zoom;
			LayoutChanged(view);
		}

		private static void ScrollTo(View view, int x, int y)
		{
			view._scroll = new Point(x, y);
			EffectiveZoom(view);
			Invalidate(view);
		}

		/// <summary>
		/// Raises the scroll event when a tool moved the scroll position from <paramref name="before"/>.
		/// </summary>
		private static void Scrolled(View view, Point before)
		{
			if (view._scroll != before)
			{
				EventData data = new EventData();
				data.Id = IxEventId.ScrollEvent;
				data.scroll.ScrollBarCode = (int)ScrollEventType.ThumbPosition;
				data.scroll.nDeltaX = view._scroll.X - before.X;
				data.scroll.nDeltaY = view._scroll.Y - before.Y;
				Raise(view, data, true);
			}
		}

		private static void ToolUsed(View view, Tool tool)
		{
			EventData data = new EventData();
			data.Id = IxEventId.ToolUseEvent;
			data.tooluse.tool = tool;
			Raise(view, data, true);
		}

		private static int ToolKey(short button, short modifierKeys)
		{
			return (button << 8) | (ushort)modifierKeys;
		}

		private static long AttributeKey(Tool tool, ToolAttribute attribute)
		{
			return ((long)tool << 32) | (uint)attribute;
		}

		/// <summary>
		/// The value of a tool attribute. One that was never set is 2 for the zoom factor of the
		/// ZoomIn and ZoomOut tools, 25 percent per notch for the wheel's zoom and 40 pixels per
		/// notch for its scrolls.
		/// </summary>
		private static int ToolAttributeOf(View view, Tool tool, ToolAttribute attribute)
		{
			int value;
			if (!view._toolAttributes.TryGetValue(AttributeKey(tool, attribute), out value))
			{
				value = 40;
				if (attribute == ToolAttribute.ZoomInFactor)
				{
					value = 2;
				}
				else if ((int)attribute == TOOL_MouseWheelZoom)
				{
					value = 25;
				}
			}
			return value;
		}

		/// <summary>
		/// Gives the control the cursor of the tool on the left button without modifier keys: the
		/// one set for it, else the stock Hand cursor for the hand tool and Cross for the others.
		/// Without a tool the control gets back its own cursor, the one it had before the tool's.
		/// </summary>
		private static void ShowToolCursor(View view)
		{
			Control control = Control.FromHandle(view._window);
			if (control == null)
			{
				return;
			}
			Tool tool;
			view._tools.TryGetValue(ToolKey(1, 0), out tool);
			Cursor cursor = null;
			if (tool != Tool.None)
			{
				MousePointer pointer = (MousePointer)tool;
				if (tool > Tool.Hand)
				{
					pointer = (MousePointer)((int)tool + 1);
				}
				IntPtr handle;
				if (view._cursors.TryGetValue(pointer, out handle))
				{
					cursor = new Cursor(handle);
				}
				else if (tool == Tool.Hand)
				{
					cursor = Cursors.Hand;
				}
				else
				{
					cursor = Cursors.Cross;
				}
			}
			if (cursor != null && control.Cursor != view._shownCursor)
			{
				view._ownCursor = control.Cursor;
			}
			if (cursor != null)
			{
				control.Cursor = cursor;
			}
			else if (control.Cursor == view._shownCursor)
			{
				control.Cursor = view._ownCursor;
			}
			view._shownCursor = cursor;
		}

		/// <summary>
		/// Gives the control the border of the view's border type: none, a single line for Flat,
		/// else a 3-D border. The image is laid out in the client area inside it.
		/// </summary>
		private static void ShowBorder(View view)
		{
			UserControl control = Control.FromHandle(view._window) as UserControl;
			if (control != null)
			{
				BorderStyle style = BorderStyle.Fixed3D;
				if (view._borderType == (short)BorderType.None)
				{
					style = BorderStyle.None;
				}
				else if (view._borderType == (short)BorderType.Flat)
				{
					style = BorderStyle.FixedSingle;
				}
				// Mono makes a new window for the border: the focus goes to it if the old one had it.
				bool focused = control.Focused;
				control.BorderStyle = style;
				if (focused)
				{
					control.Focus();
				}
				ClientResized(view);
			}
		}

		/// <summary>
		/// Follows a change of size of a view's window.
		/// </summary>
		private static void WindowResized(object sender, EventArgs e)
		{
			List<View> views;
			lock (_sync)
			{
				views = new List<View>(_views.Values);
			}
			foreach (View view in views)
			{
				if (Control.FromHandle(view._window) == sender)
				{
					ClientResized(view);
				}
			}
		}

		/// <summary>
		/// Lays the view out again when its client area changed size: repaints and raises the
		/// resized event at once.
		/// </summary>
		private static void ClientResized(View view)
		{
			Size client = ClientSizeOf(view);
			if (client != view._lastClient)
			{
				view._lastClient = client;
				LayoutChanged(view);
				EventData data = new EventData();
				data.Id = IxEventId.ResizedEvent;
				data.resized.width = client.Width;
				data.resized.height = client.Height;
				Raise(view, data, false);
			}
		}

		#endregion

		#region Views

		internal static int IX_ViewInitialize(out IntPtr view, IntPtr worker, bool flag)
		{
			Workspace workspace = Find(_workspaces, worker);
			view = IntPtr.Zero;
			if (workspace == null)
			{
				return (int)Result.ErrorInternalFailure;
			}
			view = NewHandle();
			lock (_sync)
			{
				View found = new View();
				found._workspace = workspace;
				_views.Add(view, found);
			}
			return 0;
		}

		internal static Result IX_RegisterViewDelegate(IntPtr view, ImageXView.ImageXViewEventsDelegate callback)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return Result.ErrorInternalFailure;
			}
			found._events = callback;
			return Result.Ok;
		}

		/// <summary>
		/// The context menu is the control's own: the engine keeps nothing for it.
		/// </summary>
		internal static void IX_SetContextMenuEnabled(IntPtr view, bool enabled)
		{
		}

		/// <summary>
		/// Reads the event record that a WM_IXEVENT message points to.
		/// </summary>
		internal static void IX_GetEventData(IntPtr lParam, out EventData data)
		{
			if (lParam == IntPtr.Zero)
			{
				data = new EventData();
			}
			else
			{
				data = (EventData)Marshal.PtrToStructure(lParam, typeof(EventData));
			}
		}

		/// <summary>
		/// There is no printer here, so no device context is a printer's.
		/// </summary>
		internal static bool IX_IsPrinterHdc(IntPtr hdc)
		{
			return false;
		}

		/// <summary>
		/// Views here draw the same at design and run time: the mode is not kept.
		/// </summary>
		internal static void PS_InitAmbientUserMode(IntPtr view, bool userMode)
		{
		}

		/// <summary>
		/// The view is destroyed with its control in every case: the setting is not kept.
		/// </summary>
		internal static void PS_SetAutoClose(IntPtr view, bool autoClose)
		{
		}

		internal static void PS_SetBackColor(IntPtr view, int oleColor)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._backColor = ColorTranslator.FromOle(oleColor);
				Invalidate(found);
			}
		}

		/// <summary>
		/// Binds the view to its window: the view follows the window's size and gives it its
		/// border and tool cursor.
		/// </summary>
		internal static Result PS_SetWindow(IntPtr view, IntPtr hWnd)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return Result.ErrorInternalFailure;
			}
			found._window = hWnd;
			Control control = Control.FromHandle(hWnd);
			if (control != null)
			{
				// Mono makes a new window when the border changes and binds it here again: the size
				// from before the change is kept, so that the change is followed.
				if (found._lastClient.IsEmpty)
				{
					found._lastClient = control.ClientSize;
				}
				control.ClientSizeChanged -= WindowResized;
				control.ClientSizeChanged += WindowResized;
				// The border is given once the window is made: Mono makes a new window for it, and
				// one made while the first is still being made stays behind after a dispose.
				control.BeginInvoke(new Action<View>(ShowBorder), found);
			}
			ShowToolCursor(found);
			return Result.Ok;
		}

		internal static IntPtr PS_HWnd(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return IntPtr.Zero;
			}
			return found._window;
		}

		internal static void PS_DestroyWindow(IntPtr view, bool flag)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._window = IntPtr.Zero;
			}
		}

		internal static Result PS_Destroy(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return Result.ErrorInternalFailure;
			}
			lock (_sync)
			{
				_views.Remove(view);
			}
			SetString(ref found._paletteFile, null);
			SetString(ref found._monitorProfile, null);
			SetString(ref found._targetProfile, null);
			SetString(ref found._printerProfile, null);
			return Result.Ok;
		}

		internal static int PS_SetEventEnabled(IntPtr view, int eventId, bool enabled)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (int)Result.ErrorInternalFailure;
			}
			found._enabledEvents.Remove(eventId);
			if (enabled)
			{
				found._enabledEvents.Add(eventId);
			}
			return 0;
		}

		/// <summary>
		/// The engine processes no image for a view: only the image it shows is kept.
		/// </summary>
		internal static void PS_SetProcessBufferID(IntPtr view, int imageId)
		{
		}

		internal static void PS_SetViewBufferID(IntPtr view, int imageId)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._viewBufferId = imageId;
				LayoutChanged(found);
			}
		}

		#endregion

		#region Drawing and messages

		/// <summary>
		/// Paints the view on <paramref name="hdc"/>: the back color, then the image laid out by
		/// <see cref="Place"/>, then the paint event.
		/// </summary>
		internal static Result PS_DrawdotNet(IntPtr view, IntPtr hdc, ref Rectangle clientRect, ref Rectangle clipRect, bool paintBackground)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return Result.ErrorInternalFailure;
			}
			RectangleF destination;
			Rectangle source;
			double zoomX;
			double zoomY;
			bool placed = Place(found, clientRect.Size, out destination, out source, out zoomX, out zoomY);
			destination.Offset(clientRect.Location);
			using (Graphics graphics = Graphics.FromHdc(hdc))
			{
				if (paintBackground)
				{
					using (SolidBrush brush = new SolidBrush(found._backColor))
					{
						graphics.FillRectangle(brush, clipRect);
					}
				}
				if (placed && source.Width > 0 && source.Height > 0)
				{
					graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
					if (found._antialias)
					{
						graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
					}
					else if (found._smoothing)
					{
						graphics.InterpolationMode = InterpolationMode.Bilinear;
					}
					graphics.PixelOffsetMode = PixelOffsetMode.Half;
					// Drawn onto three corners of the destination: libgdiplus ignores the scale of
					// one axis of a destination rectangle when the other is drawn 1:1.
					PointF[] corners = new PointF[3];
					corners[0] = destination.Location;
					corners[1] = new PointF(destination.Right, destination.Top);
					corners[2] = new PointF(destination.Left, destination.Bottom);
					using (Bitmap framed = Framed(found, ViewBitmap(found), source))
					{
						graphics.DrawImage(framed, corners, new RectangleF(1, 1, source.Width, source.Height), GraphicsUnit.Pixel);
					}
				}
			}

			EventData data = new EventData();
			RectangleF shown = RectangleF.Intersect(destination, clientRect);
			data.Id = IxEventId.PaintImageEvent;
			data.paintImage.hDC = hdc;
			data.paintImage.viewRect = new RECT(clientRect);
			data.paintImage.updateRect = new RECT(clipRect);
			data.paintImage.zoomFactor = zoomX;
			if (placed)
			{
				data.paintImage.logicalRect = new RECT(Rectangle.Round(new RectangleF(
					(float)((shown.X - destination.X) / zoomX + source.X), (float)((shown.Y - destination.Y) / zoomY + source.Y),
					(float)(shown.Width / zoomX), (float)(shown.Height / zoomY))));
			}
			Raise(found, data, false);
			return Result.Ok;
		}

		/// <summary>
		/// What the view draws of its image: a 32-bit copy of the part <paramref name="source"/>
		/// framed by one pixel that repeats its edges, since libgdiplus blends the edges of a scaled
		/// image with what lies outside it and has no wrap modes for images; with the view's
		/// brightness and contrast.
		/// </summary>
		private static Bitmap Framed(View view, Bitmap bitmap, Rectangle source)
		{
			Bitmap framed = new Bitmap(source.Width + 2, source.Height + 2, PixelFormat.Format32bppArgb);
			// The three columns and the three rows of the frame: where they go, where they come
			// from and how wide or high they are.
			int[] to = { 0, 1, source.Width + 1, 0, 1, source.Height + 1 };
			int[] from = { source.X, source.X, source.Right - 1, source.Y, source.Y, source.Bottom - 1 };
			int[] size = { 1, source.Width, 1, 1, source.Height, 1 };
			using (Graphics graphics = Graphics.FromImage(framed))
			{
				graphics.CompositingMode = CompositingMode.SourceCopy;
				for (int i = 0; i < 9; i++)
				{
					int x = i % 3;
					int y = 3 + i / 3;
					graphics.DrawImage(bitmap, new Rectangle(to[x], to[y], size[x], size[y]), from[x], from[y], size[x], size[y], GraphicsUnit.Pixel);
				}
			}
			if (view._brightness != 0 || view._contrast != 0)
			{
				Adjust(view, framed);
			}
			return framed;
		}

		/// <summary>
		/// Applies the view's brightness and contrast, in percent, to a 32-bit bitmap: 0 leaves the
		/// colors, brightness adds that share of white, contrast scales the distance from middle
		/// gray. The channels go through a table, since libgdiplus lets what a color matrix makes
		/// negative wrap around.
		/// </summary>
		private static void Adjust(View view, Bitmap bitmap)
		{
			byte[] table = new byte[256];
			double scale = Math.Max(0, 1 + view._contrast / 100.0);
			for (int i = 0; i < table.Length; i++)
			{
				double value = ((i / 255.0 - 0.5) * scale + 0.5 + view._brightness / 100.0) * 255;
				table[i] = (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
			}
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			byte[] pixels = new byte[bits.Stride * bitmap.Height];
			Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
			for (int i = 0; i < pixels.Length; i++)
			{
				// Every fourth byte is alpha, which stays.
				if (i % 4 != 3)
				{
					pixels[i] = table[pixels[i]];
				}
			}
			Marshal.Copy(pixels, 0, bits.Scan0, pixels.Length);
			bitmap.UnlockBits(bits);
		}

		internal static int PS_HandleAccelerator(IntPtr view, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			return -1;
		}

		internal static int PS_ResizeForDraw(IntPtr view, IntPtr hWnd)
		{
			return -1;
		}

		/// <summary>
		/// Handles the mouse messages with the tools bound to the wheel and the mouse buttons for
		/// the pressed modifier keys. Returns 0 when a tool handled the message, -1 otherwise.
		/// </summary>
		internal static int PS_HandleWindowMsg(IntPtr view, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return -1;
			}
			long word = wParam.ToInt64();
			// The modifier keys as the tools are bound to them: 1 Shift, 2 Control, 4 Alt.
			short modifiers = 0;
			if ((word & 0x4) != 0)
			{
				modifiers |= 1;
			}
			if ((word & 0x8) != 0)
			{
				modifiers |= 2;
			}
			if ((Control.ModifierKeys & Keys.Alt) != 0)
			{
				modifiers |= 4;
			}
			Point point = new Point((short)lParam.ToInt64(), (short)(lParam.ToInt64() >> 16));
			switch (msg)
			{
				case WM_MOUSEWHEEL:
					return TurnWheel(found, (short)(word >> 16), modifiers);
				case WM_LBUTTONDOWN:
				case WM_RBUTTONDOWN:
				case WM_MBUTTONDOWN:
					return PressButton(found, (short)(1 << ((msg - WM_LBUTTONDOWN) / 3)), modifiers, point);
				case WM_MOUSEMOVE:
					return MoveMouse(found, point);
				case WM_LBUTTONUP:
				case WM_RBUTTONUP:
				case WM_MBUTTONUP:
					return ReleaseButton(found, (short)(1 << ((msg - WM_LBUTTONUP) / 3)), point);
				default:
					return -1;
			}
		}

		/// <summary>
		/// Works the tool bound to the wheel for the pressed modifier keys: scrolling by its
		/// attribute in pixels per notch, or zooming by its attribute in percent per notch.
		/// </summary>
		private static int TurnWheel(View found, int delta, short modifiers)
		{
			Tool tool;
			if (!found._tools.TryGetValue(ToolKey(MouseWheelButton, modifiers), out tool) || tool == Tool.None)
			{
				return -1;
			}
			int attribute = ToolAttributeOf(found, tool, (ToolAttribute)(int)tool);
			double notches = delta / 120.0;
			int step = (int)Math.Round(attribute * notches);

			EventData data = new EventData();
			data.Id = IxEventId.ScrollEvent;
			data.scroll.ScrollBarCode = (int)ScrollEventType.SmallIncrement;
			if (delta > 0)
			{
				data.scroll.ScrollBarCode = (int)ScrollEventType.SmallDecrement;
			}
			Point before = found._scroll;
			switch ((int)tool)
			{
				case TOOL_MouseWheelVertScroll:
					data.scroll.ScrollBar = (int)ScrollBars.Vertical;
					ScrollTo(found, found._scroll.X, found._scroll.Y - step);
					break;
				case TOOL_MouseWheelHorizScroll:
					data.scroll.ScrollBar = (int)ScrollBars.Horizontal;
					ScrollTo(found, found._scroll.X - step, found._scroll.Y);
					break;
				case TOOL_MouseWheelZoom:
					SetZoom(found, EffectiveZoom(found) * Math.Pow(1 + attribute / 100.0, notches));
					break;
				default:
					return -1;
			}
			data.scroll.nDeltaX = found._scroll.X - before.X;
			data.scroll.nDeltaY = found._scroll.Y - before.Y;
			if ((int)tool != TOOL_MouseWheelZoom)
			{
				Raise(found, data, true);
			}
			ToolUsed(found, tool);
			return 0;
		}

		/// <summary>
		/// Starts the use of the tool bound to the button for the pressed modifier keys: ZoomIn and
		/// ZoomOut zoom in and out by the ZoomIn tool's ZoomInFactor at the point; ZoomRect and
		/// Hand act as the mouse is dragged. Magnifier and Select need the engine's magnifier window
		/// and rubberband editor, which are not rebuilt: they do nothing.
		/// </summary>
		private static int PressButton(View view, short button, short modifiers, Point point)
		{
			Tool tool;
			view._tools.TryGetValue(ToolKey(button, modifiers), out tool);
			if (tool < Tool.ZoomIn || tool > Tool.Hand)
			{
				return -1;
			}
			view._dragTool = tool;
			view._dragButton = button;
			view._dragStart = point;
			view._dragScroll = view._scroll;
			if (tool == Tool.ZoomIn || tool == Tool.ZoomOut)
			{
				double factor = ToolAttributeOf(view, Tool.ZoomIn, ToolAttribute.ZoomInFactor);
				if (tool == Tool.ZoomOut)
				{
					factor = 1 / factor;
				}
				double zoom = EffectiveZoom(view) * factor;
				ZoomOnto(view, zoom, Translate(view, point.X, true, true), Translate(view, point.Y, false, true), point.X, point.Y);
				ToolUsed(view, tool);
			}
			return 0;
		}

		/// <summary>
		/// Scrolls the image with the mouse while the Hand tool is in use.
		/// </summary>
		private static int MoveMouse(View view, Point point)
		{
			if (view._dragTool != Tool.Hand)
			{
				return -1;
			}
			Point before = view._scroll;
			ScrollTo(view, view._dragScroll.X - (point.X - view._dragStart.X), view._dragScroll.Y - (point.Y - view._dragStart.Y));
			Scrolled(view, before);
			return 0;
		}

		/// <summary>
		/// Ends the use of a tool; ZoomRect zooms so that the rectangle dragged fills the view.
		/// </summary>
		private static int ReleaseButton(View view, short button, Point point)
		{
			Tool tool = view._dragTool;
			if (tool == Tool.None || button != view._dragButton)
			{
				return -1;
			}
			view._dragTool = Tool.None;
			Rectangle dragged = Rectangle.FromLTRB(Math.Min(point.X, view._dragStart.X), Math.Min(point.Y, view._dragStart.Y), Math.Max(point.X, view._dragStart.X), Math.Max(point.Y, view._dragStart.Y));
			if (tool == Tool.ZoomRect && dragged.Width > 0 && dragged.Height > 0)
			{
				double left = Translate(view, dragged.Left, true, true);
				double top = Translate(view, dragged.Top, false, true);
				double width = Translate(view, dragged.Right, true, true) - left;
				double height = Translate(view, dragged.Bottom, false, true) - top;
				Size client = ClientSizeOf(view);
				double zoom = Math.Min(client.Width / width, client.Height / (height * Aspect(view)));
				ZoomOnto(view, zoom, left + width / 2, top + height / 2, client.Width / 2.0, client.Height / 2.0);
			}
			if (tool == Tool.ZoomRect || tool == Tool.Hand)
			{
				ToolUsed(view, tool);
			}
			return 0;
		}

		/// <summary>
		/// Zooms to <paramref name="zoom"/> and scrolls so that the image point (x, y) shows at
		/// (toX, toY) of the control as far as the image reaches; raises the scroll event.
		/// </summary>
		private static void ZoomOnto(View view, double zoom, double x, double y, double toX, double toY)
		{
			Point before = view._scroll;
			SetZoom(view, zoom);
			ScrollTo(view, view._scroll.X + (int)Math.Round(Translate(view, x, true, false) - toX), view._scroll.Y + (int)Math.Round(Translate(view, y, false, false) - toY));
			Scrolled(view, before);
		}

		#endregion

		#region Print

		internal static void PS_SetPrinterLeft(IntPtr view, int twips)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._printerTwips.X = twips;
			}
		}

		internal static void PS_SetPrinterTop(IntPtr view, int twips)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._printerTwips.Y = twips;
			}
		}

		internal static void PS_SetPrinterWidth(IntPtr view, int twips)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._printerTwips.Width = twips;
			}
		}

		internal static void PS_SetPrinterHeight(IntPtr view, int twips)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._printerTwips.Height = twips;
			}
		}

		/// <summary>
		/// Prints the image on <paramref name="hdc"/> into the rectangle set in twips.
		/// </summary>
		internal static void PS_SetPrinterhDC(IntPtr view, IntPtr hdc)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._lastError = (int)PrintTo(found, hdc, found._printerTwips, GraphicsUnit.Pixel, PrintType.Normal, true);
			}
		}

		internal static int PS_GetIXError(IntPtr view, bool flag)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (int)Result.ErrorInternalFailure;
			}
			return found._lastError;
		}

		internal static Result PS_PrintImage(IntPtr view, IntPtr hdc, int left, int top, int width, int height, GraphicsUnit unit, PrintType printType)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return Result.ErrorInternalFailure;
			}
			return PrintTo(found, hdc, new Rectangle(left, top, width, height), unit, printType, false);
		}

		/// <summary>
		/// Draws the view's image scaled into <paramref name="rectangle"/> of <paramref name="hdc"/>,
		/// given in <paramref name="unit"/> or, when <paramref name="twips"/>, in twips; then raises
		/// the print event.
		/// </summary>
		private static Result PrintTo(View view, IntPtr hdc, Rectangle rectangle, GraphicsUnit unit, PrintType printType, bool twips)
		{
			Bitmap bitmap = ViewBitmap(view);
			if (bitmap == null)
			{
				return Fail(view._workspace, Result.ErrorNoImage, "PS_PrintImage", null);
			}
			using (Graphics graphics = Graphics.FromHdc(hdc))
			{
				if (unit == GraphicsUnit.World)
				{
					graphics.PageUnit = GraphicsUnit.Pixel;
				}
				else
				{
					graphics.PageUnit = unit;
				}
				if (twips)
				{
					rectangle = Rectangle.Round(new RectangleF(rectangle.X * graphics.DpiX / 1440, rectangle.Y * graphics.DpiY / 1440,
						rectangle.Width * graphics.DpiX / 1440, rectangle.Height * graphics.DpiY / 1440));
				}
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.DrawImage(bitmap, rectangle);
			}
			EventData data = new EventData();
			data.Id = IxEventId.PrintImageEvent;
			data.printImage.hDC = hdc;
			data.printImage.printRect = new RECT(rectangle);
			data.printImage.imageRect = new RECT(new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			data.printImage.units = unit;
			data.printImage.printType = printType;
			Raise(view, data, false);
			return Result.Ok;
		}

		#endregion

		#region Capture and clipboard

		/// <summary>
		/// Replaces the image of the view's buffer with what the screen shows in <paramref name="screen"/>.
		/// </summary>
		private static void Capture(View view, Rectangle screen)
		{
			ImageBuffer buffer = FindBuffer(view._viewBufferId);
			if (buffer == null || screen.Width <= 0 || screen.Height <= 0)
			{
				Result error = Result.ErrorInvalidOption;
				if (buffer == null)
				{
					error = Result.ErrorNoImage;
				}
				view._lastError = (int)Fail(view._workspace, error, "PS_Capture", null);
				return;
			}
			Bitmap bitmap = new Bitmap(screen.Width, screen.Height, PixelFormat.Format24bppRgb);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
			}
			buffer._pageCount = 1;
			Replace(buffer, bitmap, true);
			view._lastError = 0;
		}

		internal static void PS_Capture(IntPtr view)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				Capture(found, Screen.PrimaryScreen.Bounds);
			}
		}

		internal static void PS_CaptureWindowReq(IntPtr view, IntPtr hWnd)
		{
			PS_CaptureWindow(view, hWnd, 0, 0, -1, -1);
		}

		/// <summary>
		/// Captures a rectangle of a window's client area; a width or height of -1 takes the whole area.
		/// </summary>
		internal static void PS_CaptureWindow(IntPtr view, IntPtr hWnd, int x, int y, int width, int height)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return;
			}
			Control window = Control.FromHandle(hWnd);
			if (window == null)
			{
				found._lastError = (int)Fail(found._workspace, Result.ErrorInvalidOption, "PS_CaptureWindow", "not a window of this program");
				return;
			}
			Rectangle area;
			if (width == -1 || height == -1)
			{
				area = window.ClientRectangle;
			}
			else
			{
				area = new Rectangle(x, y, width, height);
			}
			Capture(found, window.RectangleToScreen(area));
		}

		/// <summary>
		/// Images go to the clipboard as bitmaps in every format: the format is not kept.
		/// </summary>
		internal static void PS_SetClipboardFormat(IntPtr view, ClipboardFormat format)
		{
		}

		internal static void PS_Copy(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return;
			}
			Bitmap bitmap = ViewBitmap(found);
			if (bitmap == null)
			{
				found._lastError = (int)Fail(found._workspace, Result.ErrorNoImage, "PS_Copy", null);
				return;
			}
			lock (_sync)
			{
				if (_copiedImage != null)
				{
					_copiedImage.Dispose();
				}
				_copiedImage = Copy(bitmap);
			}
			Clipboard.SetImage(Copy(bitmap));
			found._lastError = 0;
		}

		internal static void PS_Paste(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return;
			}
			ImageBuffer buffer = FindBuffer(found._viewBufferId);
			Image image = null;
			if (Clipboard.ContainsImage())
			{
				image = Clipboard.GetImage();
			}
			Bitmap pasted = image as Bitmap;
			if (pasted == null && image != null)
			{
				pasted = new Bitmap(image);
			}
			Bitmap bitmap;
			lock (_sync)
			{
				if (pasted == null)
				{
					bitmap = Copy(_copiedImage);
				}
				else
				{
					bitmap = Copy(pasted);
				}
			}
			if (buffer == null || bitmap == null)
			{
				Result error = Result.ErrorNoMoreItems;
				if (buffer == null)
				{
					error = Result.ErrorNoImage;
				}
				found._lastError = (int)Fail(found._workspace, error, "PS_Paste", "nothing to paste into or from");
				return;
			}
			buffer._pageCount = 1;
			Replace(buffer, bitmap, true);
			found._lastError = 0;
		}

		/// <summary>
		/// Shows a modal message box describing image <paramref name="imageId"/>.
		/// </summary>
		internal static void PS_ShowImageInfo(IntPtr view, int imageId)
		{
			View found = Find(_views, view);
			ImageBuffer buffer = FindBuffer(imageId);
			if (found == null || buffer == null)
			{
				return;
			}
			ImageXDataData record = ImageXData.ReadRecord(buffer._record);
			string text = String.Format(CultureInfo.CurrentCulture,
				"File name: {0}\nDepth: {1} bits per pixel\nFormat: {2}\nLibrary version: {3}\nMemory size: {4} bytes\nX resolution: {5} per {7}\nY resolution: {6} per {7}",
				buffer._fileName, record.bitsPerPixel, buffer._format, typeof(ImagXpress).Assembly.GetName().Version,
				ByteSize(buffer._bitmap), record.resolution.x, record.resolution.y, record.resolution.units);
			MessageBox.Show(Control.FromHandle(found._window), text, "Image Info");
		}

		#endregion

		#region Layout

		internal static short PS_GetScrollBars(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (short)0;
			}
			return found._scrollBars;
		}

		internal static Result PS_SetScrollBars(IntPtr view, short scrollBars)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return Result.ErrorInternalFailure;
			}
			found._scrollBars = scrollBars;
			return Result.Ok;
		}

		internal static int PS_GetScrollX(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._scroll.X;
		}

		internal static int PS_GetScrollY(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._scroll.Y;
		}

		internal static void PS_SetScrollX(IntPtr view, int x)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				ScrollTo(found, x, found._scroll.Y);
			}
		}

		internal static void PS_SetScrollY(IntPtr view, int y)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				ScrollTo(found, found._scroll.X, y);
			}
		}

		internal static int PS_GetAspectX(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._aspectX;
		}

		internal static void PS_SetAspectX(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._aspectX = value;
				LayoutChanged(found);
			}
		}

		internal static int PS_GetAspectY(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._aspectY;
		}

		internal static void PS_SetAspectY(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._aspectY = value;
				LayoutChanged(found);
			}
		}

		internal static short PS_GetAutoSize(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (short)0;
			}
			return (short)found._autoSize;
		}

		internal static void PS_SetAutoSize(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._autoSize = (AutoResizeType)value;
				LayoutChanged(found);
			}
		}

		/// <summary>
		/// The zoom in effect: the set zoom, or the one the fit mode computes.
		/// </summary>
		internal static double PS_GetZoomFactor(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return EffectiveZoom(found);
		}

		internal static Result PS_SetZoomFactor(IntPtr view, double zoom)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (zoom <= 0 || double.IsNaN(zoom) || double.IsInfinity(zoom))
			{
				return Fail(found._workspace, Result.ErrorInvalidOption, "PS_SetZoomFactor", "the zoom must be above 0");
			}
			found._zoom = zoom;
			LayoutChanged(found);
			return Result.Ok;
		}

		/// <summary>
		/// Sets the zoom once to the fit of <paramref name="zoomToFitType"/>; the view then keeps it
		/// as its fixed zoom.
		/// </summary>
		internal static void PS_ZoomToFit(IntPtr view, short zoomToFitType)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return;
			}
			AutoResizeType mode = found._autoSize;
			found._autoSize = (AutoResizeType)(zoomToFitType + (int)AutoResizeType.BestFit);
			double zoom = EffectiveZoom(found);
			found._autoSize = mode;
			SetZoom(found, zoom);
		}

		internal static int PS_GetMinWidth(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._minimum.Width;
		}

		internal static int PS_GetMinHeight(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._minimum.Height;
		}

		internal static void PS_SetMinWidth(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._minimum.Width = value;
			}
		}

		internal static void PS_SetMinHeight(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._minimum.Height = value;
			}
		}

		internal static int PS_GetMaxWidth(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._maximum.Width;
		}

		internal static int PS_GetMaxHeight(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._maximum.Height;
		}

		internal static void PS_SetMaxWidth(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._maximum.Width = value;
			}
		}

		internal static void PS_SetMaxHeight(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._maximum.Height = value;
			}
		}

		internal static short PS_GetAlignH(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (short)0;
			}
			return found._alignH;
		}

		internal static void PS_SetAlignH(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._alignH = value;
				LayoutChanged(found);
			}
		}

		internal static short PS_GetAlignV(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (short)0;
			}
			return found._alignV;
		}

		internal static void PS_SetAlignV(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._alignV = value;
				LayoutChanged(found);
			}
		}

		internal static short PS_GetBorderType(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (short)0;
			}
			return found._borderType;
		}

		internal static void PS_SetBorderType(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._borderType = value;
				ShowBorder(found);
			}
		}

		internal static void PS_GetCropRectangle(IntPtr view, out Rectangle rect)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				rect = Rectangle.Empty;
			}
			else
			{
				rect = found._crop;
			}
		}

		internal static void PS_SetCropRectangle(IntPtr view, ref Rectangle rect)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._crop = rect;
				LayoutChanged(found);
			}
		}

		#endregion

		#region Positions

		internal static int PS_GetPixelColor(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			Point cursor = CursorOf(found);
			Bitmap bitmap = ViewBitmap(found);
			int x = (int)Math.Floor(Translate(found, cursor.X, true, true));
			int y = (int)Math.Floor(Translate(found, cursor.Y, false, true));
			bool onImage = bitmap != null && x >= 0 && y >= 0 && x < bitmap.Width && y < bitmap.Height;
			Color color = found._backColor;
			if (onImage)
			{
				color = bitmap.GetPixel(x, y);
			}
			return ColorTranslator.ToOle(color);
		}

		internal static void PS_GetCursorPos(IntPtr view, out int x, out int y)
		{
			View found = Find(_views, view);
			Point cursor;
			if (found == null)
			{
				cursor = Point.Empty;
			}
			else
			{
				cursor = CursorOf(found);
			}
			x = cursor.X;
			y = cursor.Y;
		}

		internal static void PS_GetDIBCursorPos(IntPtr view, out int x, out int y)
		{
			View found = Find(_views, view);
			Point cursor;
			if (found == null)
			{
				cursor = Point.Empty;
				x = 0;
				y = 0;
			}
			else
			{
				cursor = CursorOf(found);
				x = (int)Math.Floor(Translate(found, cursor.X, true, true));
				y = (int)Math.Floor(Translate(found, cursor.Y, false, true));
			}
		}

		internal static double PS_TranslateX(IntPtr view, float x, short translateType)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return Translate(found, x, true, translateType == (short)TranslateType.ControlToImage);
		}

		internal static double PS_TranslateY(IntPtr view, float y, short translateType)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return Translate(found, y, false, translateType == (short)TranslateType.ControlToImage);
		}

		#endregion

		#region Display settings

		internal static void PS_GetMouseWheelCapture(IntPtr view, out bool capture)
		{
			View found = Find(_views, view);
			capture = found != null && found._wheelCapture;
		}

		internal static void PS_SetMouseWheelCapture(IntPtr view, bool capture)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._wheelCapture = capture;
				Invalidate(found);
			}
		}

		internal static bool PS_GetUpdate(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found._update;
		}

		/// <summary>
		/// Allows or stops repainting. Allowing it repaints at once: a paint the view swallowed
		/// while it was stopped stays pending under Mono, so only a direct repaint clears it.
		/// </summary>
		internal static void PS_SetUpdate(IntPtr view, bool allow)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._update = allow;
				Invalidate(found);
				Control control;
				if (allow)
				{
					control = Control.FromHandle(found._window);
				}
				else
				{
					control = null;
				}
				if (control != null)
				{
					control.Refresh();
				}
			}
		}

		internal static bool PS_GetViewAntialias(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found._antialias;
		}

		internal static void PS_SetViewAntialias(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._antialias = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewPreserveBlack(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found._preserveBlack;
		}

		internal static void PS_SetViewPreserveBlack(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._preserveBlack = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewAlphaBlend(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found._alphaBlend;
		}

		internal static void PS_SetViewAlphaBlend(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._alphaBlend = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewProgressive(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found._progressive;
		}

		internal static void PS_SetViewProgressive(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._progressive = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewDithered(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found._dithered;
		}

		internal static void PS_SetViewDithered(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._dithered = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewSmoothing(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found._smoothing;
		}

		internal static void PS_SetViewSmoothing(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._smoothing = value;
				Invalidate(found);
			}
		}

		internal static int PS_GetViewBrightness(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._brightness;
		}

		internal static void PS_SetViewBrightness(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._brightness = value;
				Invalidate(found);
			}
		}

		internal static int PS_GetViewContrast(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			return found._contrast;
		}

		internal static void PS_SetViewContrast(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._contrast = value;
				Invalidate(found);
			}
		}

		internal static short PS_GetDisplayMode(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (short)0;
			}
			return found._displayMode;
		}

		internal static void PS_SetDisplayMode(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._displayMode = value;
				Invalidate(found);
			}
		}

		internal static short PS_GetViewGrayMode(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (short)0;
			}
			return (short)found._grayMode;
		}

		internal static void PS_SetViewGrayMode(IntPtr view, GrayMode value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._grayMode = value;
				Invalidate(found);
			}
		}

		internal static short PS_GetPalette(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (short)0;
			}
			return found._palette;
		}

		internal static void PS_SetPalette(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._palette = value;
				Invalidate(found);
			}
		}

		internal static IntPtr PS_GetPFileName(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return IntPtr.Zero;
			}
			return found._paletteFile;
		}

		internal static void PS_SetPFileName(IntPtr view, string filename)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				SetString(ref found._paletteFile, filename);
				Invalidate(found);
			}
		}

		internal static void PS_GetMonitorProfileName(IntPtr view, out IntPtr nameUni)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				nameUni = IntPtr.Zero;
			}
			else
			{
				nameUni = found._monitorProfile;
			}
		}

		internal static void PS_SetMonitorProfileName(IntPtr view, string name)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				SetString(ref found._monitorProfile, name);
				Invalidate(found);
			}
		}

		internal static void PS_GetTargetProfileName(IntPtr view, out IntPtr nameUni)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				nameUni = IntPtr.Zero;
			}
			else
			{
				nameUni = found._targetProfile;
			}
		}

		internal static void PS_SetTargetProfileName(IntPtr view, string name)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				SetString(ref found._targetProfile, name);
				Invalidate(found);
			}
		}

		internal static void PS_GetPrinterProfileName(IntPtr view, out IntPtr nameUni)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				nameUni = IntPtr.Zero;
			}
			else
			{
				nameUni = found._printerProfile;
			}
		}

		internal static void PS_SetPrinterProfileName(IntPtr view, string name)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				SetString(ref found._printerProfile, name);
				Invalidate(found);
			}
		}

		internal static bool PS_GetICMEnabled(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found._icm;
		}

		internal static void PS_SetICMEnabled(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._icm = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetICMProofingEnabled(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found._icmProofing;
		}

		internal static void PS_SetICMProofingEnabled(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._icmProofing = value;
				Invalidate(found);
			}
		}

		internal static RenderIntent PS_GetRenderIntent(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return default(RenderIntent);
			}
			return found._renderIntent;
		}

		internal static void PS_SetRenderIntent(IntPtr view, RenderIntent value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._renderIntent = value;
				Invalidate(found);
			}
		}

		internal static int PS_GetPRGBColors(IntPtr view, short index)
		{
			View found = Find(_views, view);
			int color = 0;
			if (found != null)
			{
				found._paletteColors.TryGetValue(index, out color);
			}
			return color;
		}

		internal static void PS_SetPRGBColors(IntPtr view, short index, int win32Color)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found._paletteColors[index] = win32Color;
				Invalidate(found);
			}
		}

		#endregion

		#region Tools and cursors

		internal static int PS_GetToolActive(IntPtr view)
		{
			return PS_GetTool(view, 1, 0);
		}

		internal static int PS_GetTool(IntPtr view, short button, short modifierKeys)
		{
			View found = Find(_views, view);
			Tool tool = Tool.None;
			if (found != null)
			{
				found._tools.TryGetValue(ToolKey(button, modifierKeys), out tool);
			}
			return (int)tool;
		}

		/// <summary>
		/// Binds <paramref name="tool"/> to a mouse button (0, 1, 2, 4, or 8 for the wheel) and
		/// modifier keys (1 Shift, 2 Control, 4 Alt).
		/// </summary>
		internal static void PS_SetTool(IntPtr view, Tool tool, short button, short modifierKeys)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return;
			}
			if (Array.IndexOf(new short[] { 0, 1, 2, 4, MouseWheelButton }, button) < 0 || modifierKeys < 0 || modifierKeys > 7)
			{
				found._lastError = (int)Fail(found._workspace, Result.ErrorInvalidOption, "PS_SetTool", "no such button or modifier keys");
				return;
			}
			found._tools[ToolKey(button, modifierKeys)] = tool;
			found._lastError = 0;
			ShowToolCursor(found);
		}

		/// <summary>
		/// The value of a tool attribute; see <see cref="ToolAttributeOf"/> for those never set.
		/// </summary>
		internal static int PS_GetToolAttribute(IntPtr view, Tool tool, ToolAttribute attribute)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return 0;
			}
			found._lastError = 0;
			return ToolAttributeOf(found, tool, attribute);
		}

		/// <summary>
		/// Sets a tool attribute; a zoom factor of 0 or less is refused, as a zoom of 0 or less is.
		/// </summary>
		internal static void PS_SetToolAttribute(IntPtr view, Tool tool, ToolAttribute attribute, int value)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return;
			}
			if (attribute == ToolAttribute.ZoomInFactor && value <= 0)
			{
				found._lastError = (int)Fail(found._workspace, Result.ErrorInvalidOption, "PS_SetToolAttribute", "the zoom factor must be above 0");
				return;
			}
			if ((int)attribute == TOOL_MouseWheelZoom && value <= -100)
			{
				found._lastError = (int)Fail(found._workspace, Result.ErrorInvalidOption, "PS_SetToolAttribute", "the wheel's zoom percent must be above -100");
				return;
			}
			found._toolAttributes[AttributeKey(tool, attribute)] = value;
			found._lastError = 0;
		}

		internal static void PS_SetCustomMousePointer(IntPtr view, MousePointer pointer, IntPtr hCursor)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return;
			}
			found._cursors.Remove(pointer);
			if (hCursor != IntPtr.Zero)
			{
				found._cursors.Add(pointer, hCursor);
			}
			ShowToolCursor(found);
		}

		internal static bool PS_IsMousePointerBuiltin(IntPtr view, MousePointer pointer)
		{
			View found = Find(_views, view);
			return found != null && !found._cursors.ContainsKey(pointer);
		}

		#endregion
	}
}
