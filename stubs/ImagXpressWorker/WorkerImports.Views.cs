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
		private static readonly Dictionary<IntPtr, View> _views = new Dictionary<IntPtr, View>();
		private static Bitmap _copiedImage;

		/// <summary>
		/// The state of one view.
		/// </summary>
		private class View
		{
			internal Workspace Workspace;
			internal IntPtr Window;
			internal ImageXView.ImageXViewEventsDelegate Events;
			internal List<int> EnabledEvents = new List<int>();
			internal bool UserMode;
			internal bool AutoClose;
			internal bool ContextMenuEnabled = true;
			internal int ProcessBufferId;
			internal int ViewBufferId;
			internal Color BackColor = SystemColors.Control;
			internal double Zoom = 1.0;
			internal AutoResizeType AutoSize = AutoResizeType.CropImage;
			internal int AspectX = 1;
			internal int AspectY = 1;
			internal short AlignH = (short)AlignHorizontal.Center;
			internal short AlignV = (short)AlignVertical.Center;
			internal Size Minimum = new Size(1, 1);
			internal Size Maximum;
			internal Point Scroll;
			internal short ScrollBars = (short)System.Windows.Forms.ScrollBars.Both;
			internal Rectangle Crop;
			internal bool Update = true;
			internal bool Antialias = true;
			internal bool Dithered = true;
			internal bool Smoothing = true;
			internal bool PreserveBlack;
			internal bool AlphaBlend;
			internal bool Progressive;
			internal bool WheelCapture;
			internal short Brightness;
			internal short Contrast;
			internal short DisplayMode;
			internal short Palette;
			internal short BorderType = (short)ImagXpress9.BorderType.Inset;
			internal GrayMode GrayMode;
			internal Dictionary<short, int> PaletteColors = new Dictionary<short, int>();
			internal IntPtr PaletteFile;
			internal IntPtr MonitorProfile;
			internal IntPtr TargetProfile;
			internal IntPtr PrinterProfile;
			internal bool Icm;
			internal bool IcmProofing;
			internal RenderIntent RenderIntent;
			internal Dictionary<int, Tool> Tools = new Dictionary<int, Tool>();
			internal Dictionary<long, int> ToolAttributes = new Dictionary<long, int>();
			internal Dictionary<MousePointer, IntPtr> Cursors = new Dictionary<MousePointer, IntPtr>();
			internal Rectangle PrinterTwips;
			internal ClipboardFormat ClipboardFormat;
			internal int LastError;
			internal Size LastClient;
			internal AutoResizeType ReportedMode = AutoResizeType.CropImage;
			internal double ReportedZoom = 1.0;
			internal Tool DragTool;
			internal short DragButton;
			internal Point DragStart;
			internal Point DragScroll;
			internal Cursor ShownCursor;
			internal Cursor OwnCursor;
		}

		#region View helpers

		private static Bitmap ViewBitmap(View view)
		{
			ImageBuffer buffer = FindBuffer(view.ViewBufferId);
			return (buffer == null) ? null : buffer.Bitmap;
		}

		private static Size ClientSizeOf(View view)
		{
			Control control = Control.FromHandle(view.Window);
			return (control == null) ? view.LastClient : control.ClientSize;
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
			zoomX = zoomY = view.Zoom;
			if (bitmap == null)
			{
				return false;
			}

			source = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			if (view.Crop.Width > 0 && view.Crop.Height > 0)
			{
				source.Intersect(view.Crop);
			}
			double aspect = Aspect(view);
			double fitX = client.Width / (double)Math.Max(1, source.Width);
			double fitY = client.Height / (Math.Max(1, source.Height) * aspect);
			switch (view.AutoSize)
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
			zoomY = (view.AutoSize == AutoResizeType.ResizeImage) ? fitY * aspect : zoomX * aspect;

			double width = source.Width * zoomX;
			double height = source.Height * zoomY;
			view.Scroll.X = (int)Math.Max(0, Math.Min(view.Scroll.X, width - client.Width));
			view.Scroll.Y = (int)Math.Max(0, Math.Min(view.Scroll.Y, height - client.Height));
			double x = (width <= client.Width) ? (client.Width - width) * view.AlignH / 2 : -view.Scroll.X;
			double y = (height <= client.Height) ? (client.Height - height) * view.AlignV / 2 : -view.Scroll.Y;
			destination = new RectangleF((float)x, (float)y, (float)width, (float)height);
			return true;
		}

		/// <summary>
		/// The height of a drawn pixel against its width: AspectY against AspectX.
		/// </summary>
		private static double Aspect(View view)
		{
			return (view.AspectX > 0 && view.AspectY > 0) ? view.AspectY / (double)view.AspectX : 1;
		}

		private static double EffectiveZoom(View view)
		{
			RectangleF destination;
			Rectangle source;
			double zoomX, zoomY;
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
			double zoomX, zoomY;
			if (!Place(view, ClientSizeOf(view), out destination, out source, out zoomX, out zoomY))
			{
				return value;
			}
			double zoom = horizontal ? zoomX : zoomY;
			double origin = horizontal ? destination.X : destination.Y;
			double start = horizontal ? source.X : source.Y;
			return toImage ? (value - origin) / zoom + start : (value - start) * zoom + origin;
		}

		private static Point CursorOf(View view)
		{
			Control control = Control.FromHandle(view.Window);
			return (control == null) ? Point.Empty : control.PointToClient(Control.MousePosition);
		}

		private static void Invalidate(View view)
		{
			Control control = Control.FromHandle(view.Window);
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
				if (view.ViewBufferId == imageId)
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
			if (view.Events != null && (always || view.EnabledEvents.Contains((int)data.Id)))
			{
				view.Events(ref data);
			}
		}

		/// <summary>
		/// Called after a change of the layout: raises the mode and zoom events when the mode or the
		/// zoom in effect differs from the one last reported, and repaints.
		/// </summary>
		private static void LayoutChanged(View view)
		{
			EventData data = new EventData();
			if (view.AutoSize != view.ReportedMode)
			{
				view.ReportedMode = view.AutoSize;
				data.Id = IxEventId.AutoSizeChangedEvent;
				data.autoSizeChanged.autoResize = view.AutoSize;
				Raise(view, data, false);
			}
			if (EffectiveZoom(view) != view.ReportedZoom)
			{
				view.ReportedZoom = EffectiveZoom(view);
				data.Id = IxEventId.ZoomFactorChangedEvent;
				data.zoomFactorChanged.zoomFactor = view.ReportedZoom;
				Raise(view, data, false);
			}
			Invalidate(view);
		}

		/// <summary>
		/// Zooms to <paramref name="zoom"/> in CropImage mode, as ZoomToFit and the tools do.
		/// </summary>
		private static void SetZoom(View view, double zoom)
		{
			view.AutoSize = AutoResizeType.CropImage;
			view.Zoom = zoom;
			LayoutChanged(view);
		}

		private static void ScrollTo(View view, int x, int y)
		{
			view.Scroll = new Point(x, y);
			EffectiveZoom(view);
			Invalidate(view);
		}

		/// <summary>
		/// Raises the scroll event when a tool moved the scroll position from <paramref name="before"/>.
		/// </summary>
		private static void Scrolled(View view, Point before)
		{
			if (view.Scroll != before)
			{
				EventData data = new EventData();
				data.Id = IxEventId.ScrollEvent;
				data.scroll.ScrollBarCode = (int)ScrollEventType.ThumbPosition;
				data.scroll.nDeltaX = view.Scroll.X - before.X;
				data.scroll.nDeltaY = view.Scroll.Y - before.Y;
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
			if (!view.ToolAttributes.TryGetValue(AttributeKey(tool, attribute), out value))
			{
				value = (attribute == ToolAttribute.ZoomInFactor) ? 2 : ((int)attribute == 103) ? 25 : 40;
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
			Control control = Control.FromHandle(view.Window);
			if (control == null)
			{
				return;
			}
			Tool tool;
			view.Tools.TryGetValue(ToolKey(1, 0), out tool);
			Cursor cursor = null;
			if (tool != Tool.None)
			{
				IntPtr handle;
				MousePointer pointer = (MousePointer)((int)tool + ((tool > Tool.Hand) ? 1 : 0));
				cursor = view.Cursors.TryGetValue(pointer, out handle) ? new Cursor(handle) : (tool == Tool.Hand) ? Cursors.Hand : Cursors.Cross;
			}
			if (cursor != null && control.Cursor != view.ShownCursor)
			{
				view.OwnCursor = control.Cursor;
			}
			if (cursor != null)
			{
				control.Cursor = cursor;
			}
			else if (control.Cursor == view.ShownCursor)
			{
				control.Cursor = view.OwnCursor;
			}
			view.ShownCursor = cursor;
		}

		/// <summary>
		/// Gives the control the border of the view's border type: none, a single line for Flat,
		/// else a 3-D border. The image is laid out in the client area inside it.
		/// </summary>
		private static void ShowBorder(View view)
		{
			UserControl control = Control.FromHandle(view.Window) as UserControl;
			if (control != null)
			{
				control.BorderStyle = (view.BorderType == (short)BorderType.None) ? BorderStyle.None : (view.BorderType == (short)BorderType.Flat) ? BorderStyle.FixedSingle : BorderStyle.Fixed3D;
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
				if (Control.FromHandle(view.Window) == sender)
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
			if (client != view.LastClient)
			{
				view.LastClient = client;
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
				_views.Add(view, new View { Workspace = workspace });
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
			found.Events = callback;
			return Result.Ok;
		}

		internal static void IX_SetContextMenuEnabled(IntPtr view, bool enabled)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.ContextMenuEnabled = enabled;
			}
		}

		/// <summary>
		/// Reads the event record that a WM_IXEVENT message points to.
		/// </summary>
		internal static void IX_GetEventData(IntPtr lParam, out EventData data)
		{
			data = (lParam == IntPtr.Zero) ? new EventData() : (EventData)Marshal.PtrToStructure(lParam, typeof(EventData));
		}

		/// <summary>
		/// There is no printer here, so no device context is a printer's.
		/// </summary>
		internal static bool IX_IsPrinterHdc(IntPtr hdc)
		{
			return false;
		}

		internal static void PS_InitAmbientUserMode(IntPtr view, bool userMode)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.UserMode = userMode;
			}
		}

		internal static void PS_SetAutoClose(IntPtr view, bool autoClose)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.AutoClose = autoClose;
			}
		}

		internal static void PS_SetBackColor(IntPtr view, int oleColor)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.BackColor = ColorTranslator.FromOle(oleColor);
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
			found.Window = hWnd;
			Control control = Control.FromHandle(hWnd);
			if (control != null)
			{
				// Mono makes a new window when the border changes and binds it here again: the size
				// from before the change is kept, so that the change is followed.
				if (found.LastClient.IsEmpty)
				{
					found.LastClient = control.ClientSize;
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
			return (found == null) ? IntPtr.Zero : found.Window;
		}

		internal static void PS_DestroyWindow(IntPtr view, bool flag)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Window = IntPtr.Zero;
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
			SetString(ref found.PaletteFile, null);
			SetString(ref found.MonitorProfile, null);
			SetString(ref found.TargetProfile, null);
			SetString(ref found.PrinterProfile, null);
			return Result.Ok;
		}

		internal static int PS_SetEventEnabled(IntPtr view, int eventId, bool enabled)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return (int)Result.ErrorInternalFailure;
			}
			found.EnabledEvents.Remove(eventId);
			if (enabled)
			{
				found.EnabledEvents.Add(eventId);
			}
			return 0;
		}

		internal static void PS_SetProcessBufferID(IntPtr view, int imageId)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.ProcessBufferId = imageId;
			}
		}

		internal static void PS_SetViewBufferID(IntPtr view, int imageId)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.ViewBufferId = imageId;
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
			double zoomX, zoomY;
			bool placed = Place(found, clientRect.Size, out destination, out source, out zoomX, out zoomY);
			destination.Offset(clientRect.Location);
			using (Graphics graphics = Graphics.FromHdc(hdc))
			{
				if (paintBackground)
				{
					using (SolidBrush brush = new SolidBrush(found.BackColor))
					{
						graphics.FillRectangle(brush, clipRect);
					}
				}
				if (placed && source.Width > 0 && source.Height > 0)
				{
					graphics.InterpolationMode = found.Antialias ? InterpolationMode.HighQualityBicubic : found.Smoothing ? InterpolationMode.Bilinear : InterpolationMode.NearestNeighbor;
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
			if (view.Brightness != 0 || view.Contrast != 0)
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
			double scale = Math.Max(0, 1 + view.Contrast / 100.0);
			for (int i = 0; i < table.Length; i++)
			{
				double value = ((i / 255.0 - 0.5) * scale + 0.5 + view.Brightness / 100.0) * 255;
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
			short modifiers = (short)(((word & 0x4) != 0 ? 1 : 0) | ((word & 0x8) != 0 ? 2 : 0) | ((Control.ModifierKeys & Keys.Alt) != 0 ? 4 : 0));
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
			if (!found.Tools.TryGetValue(ToolKey(MouseWheelButton, modifiers), out tool) || tool == Tool.None)
			{
				return -1;
			}
			int attribute = ToolAttributeOf(found, tool, (ToolAttribute)(int)tool);
			double notches = delta / 120.0;
			int step = (int)Math.Round(attribute * notches);

			EventData data = new EventData();
			data.Id = IxEventId.ScrollEvent;
			data.scroll.ScrollBarCode = (int)((delta > 0) ? ScrollEventType.SmallDecrement : ScrollEventType.SmallIncrement);
			Point before = found.Scroll;
			switch ((int)tool)
			{
				case 101:
					data.scroll.ScrollBar = (int)ScrollBars.Vertical;
					ScrollTo(found, found.Scroll.X, found.Scroll.Y - step);
					break;
				case 102:
					data.scroll.ScrollBar = (int)ScrollBars.Horizontal;
					ScrollTo(found, found.Scroll.X - step, found.Scroll.Y);
					break;
				case 103:
					SetZoom(found, EffectiveZoom(found) * Math.Pow(1 + attribute / 100.0, notches));
					break;
				default:
					return -1;
			}
			data.scroll.nDeltaX = found.Scroll.X - before.X;
			data.scroll.nDeltaY = found.Scroll.Y - before.Y;
			if ((int)tool != 103)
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
			view.Tools.TryGetValue(ToolKey(button, modifiers), out tool);
			if (tool < Tool.ZoomIn || tool > Tool.Hand)
			{
				return -1;
			}
			view.DragTool = tool;
			view.DragButton = button;
			view.DragStart = point;
			view.DragScroll = view.Scroll;
			if (tool == Tool.ZoomIn || tool == Tool.ZoomOut)
			{
				double factor = ToolAttributeOf(view, Tool.ZoomIn, ToolAttribute.ZoomInFactor);
				double zoom = EffectiveZoom(view) * ((tool == Tool.ZoomIn) ? factor : 1 / factor);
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
			if (view.DragTool != Tool.Hand)
			{
				return -1;
			}
			Point before = view.Scroll;
			ScrollTo(view, view.DragScroll.X - (point.X - view.DragStart.X), view.DragScroll.Y - (point.Y - view.DragStart.Y));
			Scrolled(view, before);
			return 0;
		}

		/// <summary>
		/// Ends the use of a tool; ZoomRect zooms so that the rectangle dragged fills the view.
		/// </summary>
		private static int ReleaseButton(View view, short button, Point point)
		{
			Tool tool = view.DragTool;
			if (tool == Tool.None || button != view.DragButton)
			{
				return -1;
			}
			view.DragTool = Tool.None;
			Rectangle dragged = Rectangle.FromLTRB(Math.Min(point.X, view.DragStart.X), Math.Min(point.Y, view.DragStart.Y), Math.Max(point.X, view.DragStart.X), Math.Max(point.Y, view.DragStart.Y));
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
			Point before = view.Scroll;
			SetZoom(view, zoom);
			ScrollTo(view, view.Scroll.X + (int)Math.Round(Translate(view, x, true, false) - toX), view.Scroll.Y + (int)Math.Round(Translate(view, y, false, false) - toY));
			Scrolled(view, before);
		}

		#endregion

		#region Print

		internal static void PS_SetPrinterLeft(IntPtr view, int twips)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.PrinterTwips.X = twips;
			}
		}

		internal static void PS_SetPrinterTop(IntPtr view, int twips)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.PrinterTwips.Y = twips;
			}
		}

		internal static void PS_SetPrinterWidth(IntPtr view, int twips)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.PrinterTwips.Width = twips;
			}
		}

		internal static void PS_SetPrinterHeight(IntPtr view, int twips)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.PrinterTwips.Height = twips;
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
				found.LastError = (int)PrintTo(found, hdc, found.PrinterTwips, GraphicsUnit.Pixel, PrintType.Normal, true);
			}
		}

		internal static int PS_GetIXError(IntPtr view, bool flag)
		{
			View found = Find(_views, view);
			return (found == null) ? (int)Result.ErrorInternalFailure : found.LastError;
		}

		internal static Result PS_PrintImage(IntPtr view, IntPtr hdc, int left, int top, int width, int height, GraphicsUnit unit, PrintType printType)
		{
			View found = Find(_views, view);
			return (found == null) ? Result.ErrorInternalFailure : PrintTo(found, hdc, new Rectangle(left, top, width, height), unit, printType, false);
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
				return Fail(view.Workspace, Result.ErrorNoImage, "PS_PrintImage", null);
			}
			using (Graphics graphics = Graphics.FromHdc(hdc))
			{
				graphics.PageUnit = (unit == GraphicsUnit.World) ? GraphicsUnit.Pixel : unit;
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
			ImageBuffer buffer = FindBuffer(view.ViewBufferId);
			if (buffer == null || screen.Width <= 0 || screen.Height <= 0)
			{
				view.LastError = (int)Fail(view.Workspace, buffer == null ? Result.ErrorNoImage : Result.ErrorInvalidOption, "PS_Capture", null);
				return;
			}
			Bitmap bitmap = new Bitmap(screen.Width, screen.Height, PixelFormat.Format24bppRgb);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
			}
			buffer.PageCount = 1;
			Replace(buffer, bitmap, true);
			view.LastError = 0;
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
				found.LastError = (int)Fail(found.Workspace, Result.ErrorInvalidOption, "PS_CaptureWindow", "not a window of this program");
				return;
			}
			Rectangle area = (width == -1 || height == -1) ? window.ClientRectangle : new Rectangle(x, y, width, height);
			Capture(found, window.RectangleToScreen(area));
		}

		internal static void PS_SetClipboardFormat(IntPtr view, ClipboardFormat format)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.ClipboardFormat = format;
			}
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
				found.LastError = (int)Fail(found.Workspace, Result.ErrorNoImage, "PS_Copy", null);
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
			found.LastError = 0;
		}

		internal static void PS_Paste(IntPtr view)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return;
			}
			ImageBuffer buffer = FindBuffer(found.ViewBufferId);
			Image pasted = Clipboard.ContainsImage() ? Clipboard.GetImage() : null;
			Bitmap bitmap;
			lock (_sync)
			{
				bitmap = (pasted == null) ? Copy(_copiedImage) : Copy((pasted as Bitmap) ?? new Bitmap(pasted));
			}
			if (buffer == null || bitmap == null)
			{
				found.LastError = (int)Fail(found.Workspace, buffer == null ? Result.ErrorNoImage : Result.ErrorNoMoreItems, "PS_Paste", "nothing to paste into or from");
				return;
			}
			buffer.PageCount = 1;
			Replace(buffer, bitmap, true);
			found.LastError = 0;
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
			ImageXDataData record = ImageXData.ReadRecord(buffer.Record);
			string text = String.Format(CultureInfo.CurrentCulture,
				"File name: {0}\nDepth: {1} bits per pixel\nFormat: {2}\nLibrary version: {3}\nMemory size: {4} bytes\nX resolution: {5} per {7}\nY resolution: {6} per {7}",
				buffer.FileName, record.bitsPerPixel, buffer.Format, typeof(ImagXpress).Assembly.GetName().Version,
				ByteSize(buffer.Bitmap), record.resolution.x, record.resolution.y, record.resolution.units);
			MessageBox.Show(Control.FromHandle(found.Window), text, "Image Info");
		}

		#endregion

		#region Layout

		internal static short PS_GetScrollBars(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? (short)0 : found.ScrollBars;
		}

		internal static Result PS_SetScrollBars(IntPtr view, short scrollBars)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return Result.ErrorInternalFailure;
			}
			found.ScrollBars = scrollBars;
			return Result.Ok;
		}

		internal static int PS_GetScrollX(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.Scroll.X;
		}

		internal static int PS_GetScrollY(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.Scroll.Y;
		}

		internal static void PS_SetScrollX(IntPtr view, int x)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				ScrollTo(found, x, found.Scroll.Y);
			}
		}

		internal static void PS_SetScrollY(IntPtr view, int y)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				ScrollTo(found, found.Scroll.X, y);
			}
		}

		internal static int PS_GetAspectX(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.AspectX;
		}

		internal static void PS_SetAspectX(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.AspectX = value;
				LayoutChanged(found);
			}
		}

		internal static int PS_GetAspectY(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.AspectY;
		}

		internal static void PS_SetAspectY(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.AspectY = value;
				LayoutChanged(found);
			}
		}

		internal static short PS_GetAutoSize(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? (short)0 : (short)found.AutoSize;
		}

		internal static void PS_SetAutoSize(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.AutoSize = (AutoResizeType)value;
				LayoutChanged(found);
			}
		}

		/// <summary>
		/// The zoom in effect: the set zoom, or the one the fit mode computes.
		/// </summary>
		internal static double PS_GetZoomFactor(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : EffectiveZoom(found);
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
				return Fail(found.Workspace, Result.ErrorInvalidOption, "PS_SetZoomFactor", "the zoom must be above 0");
			}
			found.Zoom = zoom;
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
			AutoResizeType mode = found.AutoSize;
			found.AutoSize = (AutoResizeType)(zoomToFitType + (int)AutoResizeType.BestFit);
			double zoom = EffectiveZoom(found);
			found.AutoSize = mode;
			SetZoom(found, zoom);
		}

		internal static int PS_GetMinWidth(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.Minimum.Width;
		}

		internal static int PS_GetMinHeight(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.Minimum.Height;
		}

		internal static void PS_SetMinWidth(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Minimum.Width = value;
			}
		}

		internal static void PS_SetMinHeight(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Minimum.Height = value;
			}
		}

		internal static int PS_GetMaxWidth(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.Maximum.Width;
		}

		internal static int PS_GetMaxHeight(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.Maximum.Height;
		}

		internal static void PS_SetMaxWidth(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Maximum.Width = value;
			}
		}

		internal static void PS_SetMaxHeight(IntPtr view, int value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Maximum.Height = value;
			}
		}

		internal static short PS_GetAlignH(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? (short)0 : found.AlignH;
		}

		internal static void PS_SetAlignH(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.AlignH = value;
				LayoutChanged(found);
			}
		}

		internal static short PS_GetAlignV(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? (short)0 : found.AlignV;
		}

		internal static void PS_SetAlignV(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.AlignV = value;
				LayoutChanged(found);
			}
		}

		internal static short PS_GetBorderType(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? (short)0 : found.BorderType;
		}

		internal static void PS_SetBorderType(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.BorderType = value;
				ShowBorder(found);
			}
		}

		internal static void PS_GetCropRectangle(IntPtr view, out Rectangle rect)
		{
			View found = Find(_views, view);
			rect = (found == null) ? Rectangle.Empty : found.Crop;
		}

		internal static void PS_SetCropRectangle(IntPtr view, ref Rectangle rect)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Crop = rect;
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
			return ColorTranslator.ToOle(onImage ? bitmap.GetPixel(x, y) : found.BackColor);
		}

		internal static void PS_GetCursorPos(IntPtr view, out int x, out int y)
		{
			View found = Find(_views, view);
			Point cursor = (found == null) ? Point.Empty : CursorOf(found);
			x = cursor.X;
			y = cursor.Y;
		}

		internal static void PS_GetDIBCursorPos(IntPtr view, out int x, out int y)
		{
			View found = Find(_views, view);
			Point cursor = (found == null) ? Point.Empty : CursorOf(found);
			x = (found == null) ? 0 : (int)Math.Floor(Translate(found, cursor.X, true, true));
			y = (found == null) ? 0 : (int)Math.Floor(Translate(found, cursor.Y, false, true));
		}

		internal static double PS_TranslateX(IntPtr view, float x, short translateType)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : Translate(found, x, true, translateType == (short)TranslateType.ControlToImage);
		}

		internal static double PS_TranslateY(IntPtr view, float y, short translateType)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : Translate(found, y, false, translateType == (short)TranslateType.ControlToImage);
		}

		#endregion

		#region Display settings

		internal static void PS_GetMouseWheelCapture(IntPtr view, out bool capture)
		{
			View found = Find(_views, view);
			capture = found != null && found.WheelCapture;
		}

		internal static void PS_SetMouseWheelCapture(IntPtr view, bool capture)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.WheelCapture = capture;
				Invalidate(found);
			}
		}

		internal static bool PS_GetUpdate(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found.Update;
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
				found.Update = allow;
				Invalidate(found);
				Control control = allow ? Control.FromHandle(found.Window) : null;
				if (control != null)
				{
					control.Refresh();
				}
			}
		}

		internal static bool PS_GetViewAntialias(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found.Antialias;
		}

		internal static void PS_SetViewAntialias(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Antialias = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewPreserveBlack(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found.PreserveBlack;
		}

		internal static void PS_SetViewPreserveBlack(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.PreserveBlack = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewAlphaBlend(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found.AlphaBlend;
		}

		internal static void PS_SetViewAlphaBlend(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.AlphaBlend = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewProgressive(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found.Progressive;
		}

		internal static void PS_SetViewProgressive(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Progressive = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewDithered(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found.Dithered;
		}

		internal static void PS_SetViewDithered(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Dithered = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetViewSmoothing(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found.Smoothing;
		}

		internal static void PS_SetViewSmoothing(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Smoothing = value;
				Invalidate(found);
			}
		}

		internal static int PS_GetViewBrightness(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.Brightness;
		}

		internal static void PS_SetViewBrightness(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Brightness = value;
				Invalidate(found);
			}
		}

		internal static int PS_GetViewContrast(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? 0 : found.Contrast;
		}

		internal static void PS_SetViewContrast(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Contrast = value;
				Invalidate(found);
			}
		}

		internal static short PS_GetDisplayMode(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? (short)0 : found.DisplayMode;
		}

		internal static void PS_SetDisplayMode(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.DisplayMode = value;
				Invalidate(found);
			}
		}

		internal static short PS_GetViewGrayMode(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? (short)0 : (short)found.GrayMode;
		}

		internal static void PS_SetViewGrayMode(IntPtr view, GrayMode value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.GrayMode = value;
				Invalidate(found);
			}
		}

		internal static short PS_GetPalette(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? (short)0 : found.Palette;
		}

		internal static void PS_SetPalette(IntPtr view, short value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Palette = value;
				Invalidate(found);
			}
		}

		internal static IntPtr PS_GetPFileName(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? IntPtr.Zero : found.PaletteFile;
		}

		internal static void PS_SetPFileName(IntPtr view, string filename)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				SetString(ref found.PaletteFile, filename);
				Invalidate(found);
			}
		}

		internal static void PS_GetMonitorProfileName(IntPtr view, out IntPtr nameUni)
		{
			View found = Find(_views, view);
			nameUni = (found == null) ? IntPtr.Zero : found.MonitorProfile;
		}

		internal static void PS_SetMonitorProfileName(IntPtr view, string name)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				SetString(ref found.MonitorProfile, name);
				Invalidate(found);
			}
		}

		internal static void PS_GetTargetProfileName(IntPtr view, out IntPtr nameUni)
		{
			View found = Find(_views, view);
			nameUni = (found == null) ? IntPtr.Zero : found.TargetProfile;
		}

		internal static void PS_SetTargetProfileName(IntPtr view, string name)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				SetString(ref found.TargetProfile, name);
				Invalidate(found);
			}
		}

		internal static void PS_GetPrinterProfileName(IntPtr view, out IntPtr nameUni)
		{
			View found = Find(_views, view);
			nameUni = (found == null) ? IntPtr.Zero : found.PrinterProfile;
		}

		internal static void PS_SetPrinterProfileName(IntPtr view, string name)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				SetString(ref found.PrinterProfile, name);
				Invalidate(found);
			}
		}

		internal static bool PS_GetICMEnabled(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found.Icm;
		}

		internal static void PS_SetICMEnabled(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.Icm = value;
				Invalidate(found);
			}
		}

		internal static bool PS_GetICMProofingEnabled(IntPtr view)
		{
			View found = Find(_views, view);
			return found != null && found.IcmProofing;
		}

		internal static void PS_SetICMProofingEnabled(IntPtr view, bool value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.IcmProofing = value;
				Invalidate(found);
			}
		}

		internal static RenderIntent PS_GetRenderIntent(IntPtr view)
		{
			View found = Find(_views, view);
			return (found == null) ? default(RenderIntent) : found.RenderIntent;
		}

		internal static void PS_SetRenderIntent(IntPtr view, RenderIntent value)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.RenderIntent = value;
				Invalidate(found);
			}
		}

		internal static int PS_GetPRGBColors(IntPtr view, short index)
		{
			View found = Find(_views, view);
			int color = 0;
			if (found != null)
			{
				found.PaletteColors.TryGetValue(index, out color);
			}
			return color;
		}

		internal static void PS_SetPRGBColors(IntPtr view, short index, int win32Color)
		{
			View found = Find(_views, view);
			if (found != null)
			{
				found.PaletteColors[index] = win32Color;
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
				found.Tools.TryGetValue(ToolKey(button, modifierKeys), out tool);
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
				found.LastError = (int)Fail(found.Workspace, Result.ErrorInvalidOption, "PS_SetTool", "no such button or modifier keys");
				return;
			}
			found.Tools[ToolKey(button, modifierKeys)] = tool;
			found.LastError = 0;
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
			found.LastError = 0;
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
				found.LastError = (int)Fail(found.Workspace, Result.ErrorInvalidOption, "PS_SetToolAttribute", "the zoom factor must be above 0");
				return;
			}
			found.ToolAttributes[AttributeKey(tool, attribute)] = value;
			found.LastError = 0;
		}

		internal static void PS_SetCustomMousePointer(IntPtr view, MousePointer pointer, IntPtr hCursor)
		{
			View found = Find(_views, view);
			if (found == null)
			{
				return;
			}
			found.Cursors.Remove(pointer);
			if (hCursor != IntPtr.Zero)
			{
				found.Cursors.Add(pointer, hCursor);
			}
			ShowToolCursor(found);
		}

		internal static bool PS_IsMousePointerBuiltin(IntPtr view, MousePointer pointer)
		{
			View found = Find(_views, view);
			return found != null && !found.Cursors.ContainsKey(pointer);
		}

		#endregion
	}
}
