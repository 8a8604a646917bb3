// Stand-in for the native imaging engine of ImagXpress9 (see WorkerImports.cs): the image buffers.
// GDI+ decodes BMP, JPEG, PNG and GIF and encodes JPEG, PNG and GIF; this code writes BMP files
// itself; TIFF goes through WorkerImports.Metadata.cs. Resolution is written into BMP, JPEG and PNG
// files by this code, since libgdiplus writes none; GIF has no resolution. Options carry no
// settings. A load or save is done in one step: progress is reported in steps of ProgressPercent
// after the work and before its result is kept, so that a handler can cancel it, then complete.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DorreVik.WinForms.ImagXpress9
{
	internal partial class WorkerImports
	{
		private static Dictionary<IntPtr, ImageBuffer> _buffers = new Dictionary<IntPtr, ImageBuffer>();
		private static Dictionary<IntPtr, int> _savedBlocks = new Dictionary<IntPtr, int>();
		private static int _lastImageId;

		/// <summary>
		/// The state of one image buffer. Its record, at the image pointer, always describes
		/// <see cref="_bitmap"/>.
		/// </summary>
		private class ImageBuffer
		{
			internal int _id;
			internal IntPtr _record;
			internal Workspace _workspace;
			internal ImageX.ImageXEventsDelegate _events;
			internal ImageX.ImageChangedDelegate _changed;
			internal Bitmap _bitmap;
			internal Bitmap _undo;
			internal bool _undoEnabled;
			internal bool _editingPalette;
			internal bool _autoInvalidate = true;
			internal bool _cancelled;
			internal string _fileName = String.Empty;
			internal string _format = String.Empty;
			internal int _pageCount;
			internal List<ImageXTag> _tags = new List<ImageXTag>();
			internal int _tagIndex = -1;
			internal List<ImageXIptcData> _iptc = new List<ImageXIptcData>();
			internal int _iptcIndex = -1;
			internal List<ImageCalsTag> _cals = new List<ImageCalsTag>();
			internal int _calsIndex = -1;
			internal List<string> _comments = new List<string>();
			internal IntPtr _commentBstr;
			internal string _cadFile;
		}

		/// <summary>
		/// An image as read from a file or about to be written: one page with its metadata.
		/// </summary>
		private class Picture
		{
			internal Bitmap _bitmap;
			internal SizeF _dpi;
			internal List<ImageXTag> _tags = new List<ImageXTag>();
			internal List<ImageXIptcData> _iptc = new List<ImageXIptcData>();
			internal List<string> _comments = new List<string>();
		}

		private static ImageBuffer FindBuffer(int imageId)
		{
			lock (_sync)
			{
				foreach (ImageBuffer buffer in _buffers.Values)
				{
					if (buffer._id == imageId)
					{
						return buffer;
					}
				}
			}
			return null;
		}

		#region Buffer helpers

		/// <summary>
		/// The workspace of <paramref name="buffer"/>; null when there is no buffer.
		/// </summary>
		private static Workspace WorkspaceOf(ImageBuffer buffer)
		{
			if (buffer == null)
			{
				return null;
			}
			return buffer._workspace;
		}

		private static PixelFormat PixelFormatOf(int bitsPerPixel)
		{
			switch (bitsPerPixel)
			{
				case 1:
					return PixelFormat.Format1bppIndexed;
				case 4:
					return PixelFormat.Format4bppIndexed;
				case 8:
					return PixelFormat.Format8bppIndexed;
				case 24:
					return PixelFormat.Format24bppRgb;
				case 32:
					return PixelFormat.Format32bppArgb;
				default:
					return PixelFormat.Undefined;
			}
		}

		/// <summary>
		/// Copies the bitmap row by row, with its palette: libgdiplus clones copy the last partial
		/// byte of each row of 1 and 4-bit images wrongly.
		/// </summary>
		private static Bitmap Copy(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				return null;
			}
			Bitmap copy = new Bitmap(bitmap.Width, bitmap.Height, bitmap.PixelFormat);
			if ((bitmap.PixelFormat & PixelFormat.Indexed) != 0)
			{
				copy.Palette = bitmap.Palette;
			}
			Rectangle all = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			BitmapData from = bitmap.LockBits(all, ImageLockMode.ReadOnly, bitmap.PixelFormat);
			BitmapData to = copy.LockBits(all, ImageLockMode.WriteOnly, bitmap.PixelFormat);
			byte[] row = new byte[(bitmap.Width * Image.GetPixelFormatSize(bitmap.PixelFormat) + 7) / 8];
			for (int y = 0; y < bitmap.Height; y++)
			{
				Marshal.Copy(IntPtr.Add(from.Scan0, y * from.Stride), row, 0, row.Length);
				Marshal.Copy(row, 0, IntPtr.Add(to.Scan0, y * to.Stride), row.Length);
			}
			bitmap.UnlockBits(from);
			copy.UnlockBits(to);
			return copy;
		}

		/// <summary>
		/// Draws the bitmap onto a new one of <paramref name="format"/>, which must not be indexed;
		/// libgdiplus clones keep their own format.
		/// </summary>
		private static Bitmap ConvertTo(Bitmap bitmap, PixelFormat format)
		{
			Bitmap converted = new Bitmap(bitmap.Width, bitmap.Height, format);
			using (Graphics graphics = Graphics.FromImage(converted))
			{
				graphics.CompositingMode = CompositingMode.SourceCopy;
				graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel);
			}
			return converted;
		}

		private static int ByteSize(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				return 0;
			}
			return (bitmap.Width * Image.GetPixelFormatSize(bitmap.PixelFormat) + 31) / 32 * 4 * bitmap.Height;
		}

		private static void SetResolution(ImageBuffer buffer, float x, float y, GraphicsUnit units)
		{
			ImageXDataData record = ImageXData.ReadRecord(buffer._record);
			record.resolution.x = x;
			record.resolution.y = y;
			record.resolution.units = units;
			Marshal.StructureToPtr(record, buffer._record, false);
		}

		/// <summary>
		/// The buffer's resolution in dots per inch.
		/// </summary>
		private static SizeF Dpi(ImageBuffer buffer)
		{
			ResolutionData data = ImageXData.ReadRecord(buffer._record).resolution;
			Resolution resolution = new Resolution(data.x, data.y, data.units);
			resolution.Units = GraphicsUnit.Inch;
			return resolution.Dimensions;
		}

		/// <summary>
		/// Makes <paramref name="bitmap"/> the buffer's image. An undoable change keeps the image it
		/// replaces for Undo when undo is enabled; any other change drops the undo image.
		/// </summary>
		private static void Replace(ImageBuffer buffer, Bitmap bitmap, bool undoable)
		{
			if (undoable && buffer._undoEnabled)
			{
				if (buffer._undo != null)
				{
					buffer._undo.Dispose();
				}
				buffer._undo = buffer._bitmap;
			}
			else
			{
				if (buffer._bitmap != null)
				{
					buffer._bitmap.Dispose();
				}
				if (buffer._undo != null && !undoable)
				{
					buffer._undo.Dispose();
					buffer._undo = null;
				}
			}
			buffer._bitmap = bitmap;
			buffer._editingPalette = false;
			ImageChanged(buffer);
		}

		/// <summary>
		/// Writes the buffer's record, reports the new sizes and repaints the views showing the image
		/// when it invalidates automatically.
		/// </summary>
		private static void ImageChanged(ImageBuffer buffer)
		{
			ImageXDataData record = ImageXData.ReadRecord(buffer._record);
			if (buffer._bitmap == null)
			{
				record.width = 0;
				record.height = 0;
				record.bitsPerPixel = 0;
			}
			else
			{
				record.width = buffer._bitmap.Width;
				record.height = buffer._bitmap.Height;
				record.bitsPerPixel = Image.GetPixelFormatSize(buffer._bitmap.PixelFormat);
			}
			Marshal.StructureToPtr(record, buffer._record, false);

			if (buffer._changed != null)
			{
				buffer._changed(ByteSize(buffer._bitmap), ByteSize(buffer._undo));
			}
			if (buffer._autoInvalidate)
			{
				InvalidateViews(buffer._id);
			}
		}

		/// <summary>
		/// Raises the progress of a load or save whose work is done and not yet kept, when the
		/// workspace asks for it: a step each ProgressPercent below 100. False when a handler
		/// cancelled the operation.
		/// </summary>
		private static bool Proceed(ImageBuffer buffer)
		{
			int step = buffer._workspace._progressPercent;
			for (int percent = step; percent < 100 && buffer._events != null && buffer._workspace._progressEnabled && !buffer._cancelled; percent += step)
			{
				EventData data = new EventData();
				data.Id = IxEventId.ProgressEvent;
				data.progress.percentDone = percent;
				buffer._events(ref data);
			}
			return !buffer._cancelled;
		}

		/// <summary>
		/// Raises the events that follow a load or save: progress, when the workspace asks for it,
		/// and the image's status.
		/// </summary>
		private static void RaiseDone(ImageBuffer buffer, bool loaded)
		{
			if (buffer._events == null)
			{
				return;
			}
			EventData data = new EventData();
			if (buffer._workspace._progressEnabled)
			{
				data.Id = IxEventId.ProgressEvent;
				data.progress.percentDone = 100;
				data.progress.isComplete = true;
				buffer._events(ref data);
			}
			data = new EventData();
			data.Id = IxEventId.ImageStatusEvent;
			data.imageStatus.loaded = loaded;
			data.imageStatus.saved = !loaded;
			buffer._events(ref data);
		}

		#endregion

		#region Buffers

		internal static Result IX_CreateImageBuffer(IntPtr worker, out int imageId, out IntPtr imagePointer)
		{
			Workspace workspace = Find(_workspaces, worker);
			imageId = 0;
			imagePointer = IntPtr.Zero;
			if (workspace == null)
			{
				return Result.ErrorInternalFailure;
			}

			ImageBuffer buffer = new ImageBuffer();
			buffer._workspace = workspace;
			buffer._record = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ImageXDataData)));
			ImageXDataData record = new ImageXDataData();
			record.resolution.units = GraphicsUnit.Inch;
			Marshal.StructureToPtr(record, buffer._record, false);
			lock (_sync)
			{
				buffer._id = ++_lastImageId;
				_buffers.Add(buffer._record, buffer);
			}
			imageId = buffer._id;
			imagePointer = buffer._record;
			return Result.Ok;
		}

		internal static Result IX_RegisterImageBufferEventDelegate(IntPtr image, ImageX.ImageXEventsDelegate callback)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._events = callback;
			return Result.Ok;
		}

		internal static Result IX_RegisterImageBufferChangedDelegate(IntPtr image, ImageX.ImageChangedDelegate callback)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._changed = callback;
			return Result.Ok;
		}

		internal static void IX_ReleaseImageBufferDelegates(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer != null)
			{
				buffer._events = null;
				buffer._changed = null;
			}
		}

		internal static void IX_DisposeImageBuffer(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return;
			}
			lock (_sync)
			{
				_buffers.Remove(image);
			}
			if (buffer._bitmap != null)
			{
				buffer._bitmap.Dispose();
			}
			if (buffer._undo != null)
			{
				buffer._undo.Dispose();
			}
			if (buffer._commentBstr != IntPtr.Zero)
			{
				Marshal.FreeBSTR(buffer._commentBstr);
			}
			Marshal.FreeHGlobal(buffer._record);
		}

		/// <summary>
		/// Deletes the buffer by its id. Disposing the pointer already removed everything, so a
		/// buffer still found here was never disposed.
		/// </summary>
		internal static void IX_DeleteImageBuffer(int imageId)
		{
			ImageBuffer buffer = FindBuffer(imageId);
			if (buffer != null)
			{
				IX_DisposeImageBuffer(buffer._record);
			}
		}

		internal static Result IX_CopyImage(IntPtr destImage, IntPtr srcImage)
		{
			ImageBuffer destination = Find(_buffers, destImage);
			ImageBuffer source = Find(_buffers, srcImage);
			if (destination == null || source == null)
			{
				return Result.ErrorInternalFailure;
			}

			Marshal.StructureToPtr(ImageXData.ReadRecord(source._record), destination._record, false);
			destination._fileName = source._fileName;
			destination._format = source._format;
			destination._pageCount = source._pageCount;
			destination._tags = new List<ImageXTag>(source._tags);
			destination._iptc = new List<ImageXIptcData>(source._iptc);
			destination._cals = new List<ImageCalsTag>(source._cals);
			destination._comments = new List<string>(source._comments);
			Replace(destination, Copy(source._bitmap), false);
			return Result.Ok;
		}

		internal static Result IX_GetImageAutoInvalidate(IntPtr image, out bool value)
		{
			ImageBuffer buffer = Find(_buffers, image);
			value = buffer != null && buffer._autoInvalidate;
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			return Result.Ok;
		}

		internal static Result IX_SetImageAutoInvalidate(IntPtr image, bool value)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._autoInvalidate = value;
			return Result.Ok;
		}

		internal static void IX_InvalidateImageBuffer(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer != null)
			{
				buffer._editingPalette = false;
				InvalidateViews(buffer._id);
			}
		}

		internal static Result IX_GetUndoEnabled(IntPtr image, out bool value)
		{
			ImageBuffer buffer = Find(_buffers, image);
			value = buffer != null && buffer._undoEnabled;
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			return Result.Ok;
		}

		internal static Result IX_SetUndoEnabled(IntPtr image, bool value)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._undoEnabled = value;
			if (!value && buffer._undo != null)
			{
				buffer._undo.Dispose();
				buffer._undo = null;
				ImageChanged(buffer);
			}
			return Result.Ok;
		}

		internal static Result IX_Undo(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (buffer._undo == null)
			{
				return Fail(buffer._workspace, Result.ErrorNoImage, "IX_Undo", "there is no change to undo");
			}
			Bitmap current = buffer._bitmap;
			buffer._bitmap = buffer._undo;
			buffer._undo = null;
			if (current != null)
			{
				current.Dispose();
			}
			ImageChanged(buffer);
			return Result.Ok;
		}

		internal static Result IX_Cancel(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._cancelled = true;
			return Result.Ok;
		}

		#endregion

		#region Create and convert

		internal static Result IX_CreateImage(IntPtr image, int width, int height, int bitsPerPixel, int oleBackColor, ref ResolutionData resolution, bool virtualImage)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			PixelFormat format = PixelFormatOf(bitsPerPixel);
			if (format == PixelFormat.Undefined || width < 1 || height < 1)
			{
				return Fail(buffer._workspace, Result.ErrorInvalidOption, "IX_CreateImage", "size or depth out of range");
			}

			Color color = ColorTranslator.FromOle(oleBackColor);
			Bitmap bitmap = new Bitmap(width, height, format);
			if ((format & PixelFormat.Indexed) != 0)
			{
				// Every pixel is index 0, which gets the color.
				ColorPalette palette = bitmap.Palette;
				palette.Entries[0] = color;
				bitmap.Palette = palette;
			}
			else
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(color);
				}
			}

			SetResolution(buffer, resolution.x, resolution.y, resolution.units);
			buffer._fileName = String.Empty;
			buffer._format = String.Empty;
			buffer._pageCount = 1;
			Replace(buffer, bitmap, false);
			return Result.Ok;
		}

		internal static Result IX_LoadBitmap(IntPtr image, IntPtr scan0, int height, int width, int stride, int bitsPerPixel, int[] argbColors, int numColors)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			PixelFormat format = PixelFormatOf(bitsPerPixel);
			if (format == PixelFormat.Undefined)
			{
				return Fail(buffer._workspace, Result.ErrorInvalidOption, "IX_LoadBitmap", "depth out of range");
			}

			Bitmap bitmap = new Bitmap(width, height, format);
			if (numColors > 0)
			{
				ColorPalette palette = bitmap.Palette;
				for (int i = 0; i < Math.Min(numColors, palette.Entries.Length); i++)
				{
					palette.Entries[i] = Color.FromArgb(argbColors[i]);
				}
				bitmap.Palette = palette;
			}

			int rowBytes = (width * bitsPerPixel + 7) / 8;
			byte[] row = new byte[rowBytes];
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
			for (int y = 0; y < height; y++)
			{
				Marshal.Copy(IntPtr.Add(scan0, y * stride), row, 0, rowBytes);
				Marshal.Copy(row, 0, IntPtr.Add(bits.Scan0, y * bits.Stride), rowBytes);
			}
			bitmap.UnlockBits(bits);

			buffer._pageCount = 1;
			Replace(buffer, bitmap, false);
			return Result.Ok;
		}

		internal static Result IX_LoadHBitmap(IntPtr image, IntPtr hBitmap, IntPtr hPalette)
		{
			return TakeHBitmap(image, hBitmap, hPalette, false);
		}

		internal static Result IX_SetHBitmap(IntPtr image, IntPtr hBitmap, IntPtr hPalette)
		{
			return TakeHBitmap(image, hBitmap, hPalette, true);
		}

		/// <summary>
		/// Copies an HBITMAP into the buffer, with its resolution.
		/// </summary>
		private static Result TakeHBitmap(IntPtr image, IntPtr hBitmap, IntPtr hPalette, bool undoable)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (hBitmap == IntPtr.Zero)
			{
				return Fail(buffer._workspace, Result.ErrorInvalidOption, "IX_LoadHBitmap", "no HBITMAP");
			}
			Bitmap bitmap;
			if (hPalette == IntPtr.Zero)
			{
				bitmap = Image.FromHbitmap(hBitmap);
			}
			else
			{
				bitmap = Image.FromHbitmap(hBitmap, hPalette);
			}
			int bitsPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat);
			if (PixelFormatOf(bitsPerPixel) != bitmap.PixelFormat)
			{
				// Depths other than 1, 4, 8, 24 and 32 with alpha become 24 bits, or 32 with alpha.
				PixelFormat format = PixelFormat.Format24bppRgb;
				if (bitsPerPixel >= 32 || Image.IsAlphaPixelFormat(bitmap.PixelFormat))
				{
					format = PixelFormat.Format32bppArgb;
				}
				Bitmap converted = ConvertTo(bitmap, format);
				// Mono's bitmaps made from an HBITMAP have no resolution, which SetResolution refuses.
				if (bitmap.HorizontalResolution > 0 && bitmap.VerticalResolution > 0)
				{
					converted.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
				}
				bitmap.Dispose();
				bitmap = converted;
			}
			SetResolution(buffer, bitmap.HorizontalResolution, bitmap.VerticalResolution, GraphicsUnit.Inch);
			buffer._pageCount = 1;
			Replace(buffer, bitmap, undoable);
			return Result.Ok;
		}

		internal static Result IX_GetHBitmap(IntPtr image, out IntPtr hBitmap, bool release)
		{
			ImageBuffer buffer = Find(_buffers, image);
			hBitmap = IntPtr.Zero;
			if (buffer == null || buffer._bitmap == null)
			{
				return Fail(WorkspaceOf(buffer), Result.ErrorNoImage, "IX_GetHBitmap", null);
			}
			SizeF dpi = Dpi(buffer);
			if (dpi.Width > 0 && dpi.Height > 0)
			{
				buffer._bitmap.SetResolution(dpi.Width, dpi.Height);
			}
			hBitmap = buffer._bitmap.GetHbitmap();
			if (release)
			{
				Replace(buffer, null, false);
			}
			return Result.Ok;
		}

		[DllImport("gdiplus")]
		private static extern int GdipDisposeImage(IntPtr image);

		[DllImport("gdi32")]
		private static extern bool DeleteObject(IntPtr gdiObject);

		/// <summary>
		/// Frees an HBITMAP: a GDI object on Windows, a GDI+ bitmap under Mono's libgdiplus.
		/// </summary>
		internal static Result IX_DisposeGDIResource(IntPtr hGdiObject)
		{
			bool freed;
			if (Type.GetType("Mono.Runtime") != null)
			{
				freed = GdipDisposeImage(hGdiObject) == 0;
			}
			else
			{
				freed = DeleteObject(hGdiObject);
			}
			if (freed)
			{
				return Result.Ok;
			}
			return Result.ErrorInvalidOption;
		}

		/// <summary>
		/// Hands out the image as a packed DIB in global memory.
		/// </summary>
		internal static Result IX_GetDib(IntPtr image, out IntPtr hDib, bool release)
		{
			ImageBuffer buffer = Find(_buffers, image);
			hDib = IntPtr.Zero;
			if (buffer == null || buffer._bitmap == null)
			{
				return Fail(WorkspaceOf(buffer), Result.ErrorNoImage, "IX_GetDib", null);
			}

			byte[] bytes = PackedDib(buffer);
			hDib = Marshal.AllocHGlobal(bytes.Length);
			Marshal.Copy(bytes, 0, hDib, bytes.Length);
			if (release)
			{
				Replace(buffer, null, false);
			}
			return Result.Ok;
		}

		/// <summary>
		/// The buffer's image as a packed DIB with its resolution: a BITMAPINFOHEADER, the palette
		/// and the rows bottom-up. Depths other than 1, 4, 8, 24 and 32 become 32 bits.
		/// </summary>
		private static byte[] PackedDib(ImageBuffer buffer)
		{
			Bitmap bitmap = buffer._bitmap;
			int bitsPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat);
			bool converted = PixelFormatOf(bitsPerPixel) != bitmap.PixelFormat;
			if (converted)
			{
				bitmap = ConvertTo(bitmap, PixelFormat.Format32bppArgb);
				bitsPerPixel = 32;
			}
			Color[] colors;
			if ((bitmap.PixelFormat & PixelFormat.Indexed) != 0)
			{
				colors = bitmap.Palette.Entries;
			}
			else
			{
				colors = new Color[0];
			}
			int stride = (bitmap.Width * bitsPerPixel + 31) / 32 * 4;
			SizeF dpi = Dpi(buffer);

			MemoryStream dib = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(dib);
			writer.Write(40);
			writer.Write(bitmap.Width);
			writer.Write(bitmap.Height);
			writer.Write((short)1);
			writer.Write((short)bitsPerPixel);
			writer.Write(0);
			writer.Write(stride * bitmap.Height);
			writer.Write((int)Math.Round(dpi.Width / 0.0254));
			writer.Write((int)Math.Round(dpi.Height / 0.0254));
			writer.Write(colors.Length);
			writer.Write(0);
			foreach (Color color in colors)
			{
				writer.Write(new byte[] { color.B, color.G, color.R, 0 });
			}
			// Only the bytes that hold pixels are copied: the padding after them stays zero.
			byte[] row = new byte[stride];
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
			for (int y = bitmap.Height - 1; y >= 0; y--)
			{
				Marshal.Copy(IntPtr.Add(bits.Scan0, y * bits.Stride), row, 0, (bitmap.Width * bitsPerPixel + 7) / 8);
				writer.Write(row);
			}
			bitmap.UnlockBits(bits);
			if (converted)
			{
				bitmap.Dispose();
			}
			return dib.ToArray();
		}

		/// <summary>
		/// Copies a packed, uncompressed DIB into the buffer, freeing it when the buffer owns it.
		/// </summary>
		internal static Result IX_LoadHDib(IntPtr image, IntPtr hDib, bool ownDib)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			int headerSize = Marshal.ReadInt32(hDib, 0);
			int width = Marshal.ReadInt32(hDib, 4);
			int height = Marshal.ReadInt32(hDib, 8);
			int bitsPerPixel = Marshal.ReadInt16(hDib, 14);
			int colorsUsed = Marshal.ReadInt32(hDib, 32);
			PixelFormat format = PixelFormatOf(bitsPerPixel);
			if (format == PixelFormat.Undefined || Marshal.ReadInt32(hDib, 16) != 0)
			{
				return Fail(buffer._workspace, Result.ErrorUnsupported, "IX_LoadHDib", "only uncompressed DIBs of 1, 4, 8, 24 or 32 bits are read");
			}

			int rows = Math.Abs(height);
			Bitmap bitmap = new Bitmap(width, rows, format);
			int colors;
			if (colorsUsed == 0 && bitsPerPixel <= 8)
			{
				colors = 1 << bitsPerPixel;
			}
			else
			{
				colors = colorsUsed;
			}
			if ((format & PixelFormat.Indexed) != 0)
			{
				ColorPalette palette = bitmap.Palette;
				for (int i = 0; i < Math.Min(colors, palette.Entries.Length); i++)
				{
					int bgr = Marshal.ReadInt32(hDib, headerSize + i * 4);
					palette.Entries[i] = Color.FromArgb(255, Color.FromArgb(bgr));
				}
				bitmap.Palette = palette;
			}
			IntPtr pixels = IntPtr.Add(hDib, headerSize + colors * 4);
			int stride = (width * bitsPerPixel + 31) / 32 * 4;
			byte[] row = new byte[stride];
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, rows), ImageLockMode.WriteOnly, format);
			for (int y = 0; y < rows; y++)
			{
				int source;
				if (height > 0)
				{
					source = rows - 1 - y;
				}
				else
				{
					source = y;
				}
				Marshal.Copy(IntPtr.Add(pixels, source * stride), row, 0, stride);
				Marshal.Copy(row, 0, IntPtr.Add(bits.Scan0, y * bits.Stride), Math.Min(stride, bits.Stride));
			}
			bitmap.UnlockBits(bits);

			SetResolution(buffer, Marshal.ReadInt32(hDib, 24) * 0.0254f, Marshal.ReadInt32(hDib, 28) * 0.0254f, GraphicsUnit.Inch);
			if (ownDib)
			{
				Marshal.FreeHGlobal(hDib);
			}
			buffer._pageCount = 1;
			Replace(buffer, bitmap, false);
			return Result.Ok;
		}

		#endregion

		#region Palette

		internal static Result IX_GetNumberPaletteEntries(IntPtr image, out int entries)
		{
			ImageBuffer buffer = Find(_buffers, image);
			entries = 0;
			Result result = PaletteOf(buffer, "IX_GetNumberPaletteEntries");
			if (result == Result.Ok)
			{
				entries = buffer._bitmap.Palette.Entries.Length;
			}
			return result;
		}

		internal static Result IX_GetPaletteColor(IntPtr image, int index, out int win32Color)
		{
			ImageBuffer buffer = Find(_buffers, image);
			win32Color = 0;
			Result result = PaletteOf(buffer, "IX_GetPaletteColor");
			if (result == Result.Ok)
			{
				Color[] entries = buffer._bitmap.Palette.Entries;
				if (index < 0 || index >= entries.Length)
				{
					return Fail(buffer._workspace, Result.ErrorInvalidOption, "IX_GetPaletteColor", "index out of range");
				}
				win32Color = ColorTranslator.ToWin32(entries[index]);
			}
			return result;
		}

		/// <summary>
		/// Sets one palette entry. A run of these calls, ended by IX_InvalidateImageBuffer, is one
		/// change for Undo.
		/// </summary>
		internal static Result IX_SetPaletteColor(IntPtr image, int index, int win32Color)
		{
			ImageBuffer buffer = Find(_buffers, image);
			Result result = PaletteOf(buffer, "IX_SetPaletteColor");
			if (result != Result.Ok)
			{
				return result;
			}
			ColorPalette palette = buffer._bitmap.Palette;
			if (index < 0 || index >= palette.Entries.Length)
			{
				return Fail(buffer._workspace, Result.ErrorInvalidOption, "IX_SetPaletteColor", "index out of range");
			}
			if (buffer._undoEnabled && !buffer._editingPalette)
			{
				if (buffer._undo != null)
				{
					buffer._undo.Dispose();
				}
				buffer._undo = Copy(buffer._bitmap);
				buffer._editingPalette = true;
			}
			palette.Entries[index] = ColorTranslator.FromWin32(win32Color);
			buffer._bitmap.Palette = palette;
			return Result.Ok;
		}

		private static Result PaletteOf(ImageBuffer buffer, string call)
		{
			if (buffer == null || buffer._bitmap == null)
			{
				return Fail(WorkspaceOf(buffer), Result.ErrorNoImage, call, null);
			}
			if ((buffer._bitmap.PixelFormat & PixelFormat.Indexed) == 0)
			{
				return Fail(buffer._workspace, Result.ErrorUnsupported, call, "the image has no palette");
			}
			return Result.Ok;
		}

		#endregion

		#region Load and query

		internal static Result IX_LoadFile(IntPtr image, string filename, int page)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (!File.Exists(filename))
			{
				return Fail(buffer._workspace, Result.ErrorFileRead, "IX_LoadFile", "no file " + filename);
			}
			return Load(buffer, File.ReadAllBytes(filename), page, filename);
		}

		internal static Result IX_LoadFileWithOptions(IntPtr image, string filename, int page, ref FormatOptionsData internet, ref LoadOptionsData load, ref FormatOptionsData jpeg, ref FormatOptionsData metafile, ref FormatOptionsData pdf, ref FormatOptionsData pic, ref FormatOptionsData raw, ref FormatOptionsData tiff, ref FormatOptionsData jbig2, ref CadOptionsData cad, ref FormatOptionsData hdPhoto)
		{
			// Every option argument is dropped here, so this call loads exactly as IX_LoadFile
			// does; the engine reads its load and format options and lets them shape how the file
			// is read.
			return IX_LoadFile(image, filename, page);
		}

		internal static Result IX_LoadBuffer(IntPtr image, byte[] buffer, int length, int page)
		{
			ImageBuffer imageBuffer = Find(_buffers, image);
			if (imageBuffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			byte[] data = new byte[length];
			Array.Copy(buffer, data, length);
			return Load(imageBuffer, data, page, String.Empty);
		}

		internal static Result IX_LoadBufferWithOptions(IntPtr image, byte[] buffer, int length, int page, ref LoadOptionsData load, ref FormatOptionsData jpeg, ref FormatOptionsData metafile, ref FormatOptionsData pdf, ref FormatOptionsData pic, ref FormatOptionsData raw, ref FormatOptionsData tiff, ref FormatOptionsData jbig2, ref CadOptionsData cad, ref FormatOptionsData hdPhoto)
		{
			return IX_LoadBuffer(image, buffer, length, page);
		}

		/// <summary>
		/// Replaces the buffer's image and metadata with page <paramref name="page"/> of <paramref name="data"/>.
		/// </summary>
		private static Result Load(ImageBuffer buffer, byte[] data, int page, string fileName)
		{
			buffer._cancelled = false;
			Picture picture;
			int pages;
			string cause;
			Result result = ReadPicture(data, page, out picture, out pages, out cause);
			if (result != Result.Ok)
			{
				return Fail(buffer._workspace, result, "IX_LoadFile", cause);
			}
			if (!Proceed(buffer))
			{
				picture._bitmap.Dispose();
				return Fail(buffer._workspace, Result.ErrorFileRead, "IX_LoadFile", "cancelled");
			}

			buffer._fileName = fileName;
			buffer._format = FormatOf(data);
			if (buffer._format == null)
			{
				buffer._format = String.Empty;
			}
			buffer._pageCount = pages;
			buffer._tags = picture._tags;
			buffer._iptc = picture._iptc;
			buffer._comments = picture._comments;
			buffer._cals = new List<ImageCalsTag>();
			SetResolution(buffer, picture._dpi.Width, picture._dpi.Height, GraphicsUnit.Inch);
			Replace(buffer, picture._bitmap, false);
			RaiseDone(buffer, true);
			return Result.Ok;
		}

		internal static Result IX_QueryFile(IntPtr worker, string filename, int page, ref ImageXDataData data, ref LoadOptionsData load, ref IntPtr handle)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (!File.Exists(filename))
			{
				return Fail(workspace, Result.ErrorFileRead, "IX_QueryFile", "no file " + filename);
			}
			return Query(workspace, File.ReadAllBytes(filename), page, ref data);
		}

		internal static Result IX_QueryBufferPtr(IntPtr worker, byte[] buffer, int length, int page, ref ImageXDataData data, ref LoadOptionsData load, ref IntPtr handle)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace == null)
			{
				return Result.ErrorInternalFailure;
			}
			byte[] bytes = new byte[length];
			Array.Copy(buffer, bytes, length);
			return Query(workspace, bytes, page, ref data);
		}

		private static Result Query(Workspace workspace, byte[] bytes, int page, ref ImageXDataData data)
		{
			Picture picture;
			int pages;
			string cause;
			Result result = ReadPicture(bytes, page, out picture, out pages, out cause);
			if (result != Result.Ok)
			{
				return Fail(workspace, result, "IX_QueryFile", cause);
			}
			data.width = picture._bitmap.Width;
			data.height = picture._bitmap.Height;
			data.bitsPerPixel = Image.GetPixelFormatSize(picture._bitmap.PixelFormat);
			data.resolution.x = picture._dpi.Width;
			data.resolution.y = picture._dpi.Height;
			data.resolution.units = GraphicsUnit.Inch;
			picture._bitmap.Dispose();
			return Result.Ok;
		}

		internal static Result IX_GetPages(IntPtr image, out int pages)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				pages = 0;
				return Result.ErrorInternalFailure;
			}
			pages = buffer._pageCount;
			return Result.Ok;
		}

		internal static Result IX_NumPages(IntPtr worker, string filename, out int pages)
		{
			Workspace workspace = Find(_workspaces, worker);
			pages = 0;
			if (workspace == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (!File.Exists(filename))
			{
				return Fail(workspace, Result.ErrorFileRead, "IX_NumPages", "no file " + filename);
			}
			Picture picture;
			string cause;
			Result result = ReadPicture(File.ReadAllBytes(filename), 0, out picture, out pages, out cause);
			if (result != Result.Ok)
			{
				return Fail(workspace, result, "IX_NumPages", cause);
			}
			picture._bitmap.Dispose();
			return Result.Ok;
		}

		/// <summary>
		/// Names the format of image data by its first bytes: Bmp, Jpeg, Png, Gif or Tif; null for others.
		/// </summary>
		private static string FormatOf(byte[] data)
		{
			if (data.Length >= 4)
			{
				if (data[0] == 'B' && data[1] == 'M')
				{
					return "Bmp";
				}
				if (data[0] == 0xFF && data[1] == 0xD8)
				{
					return "Jpeg";
				}
				if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
				{
					return "Png";
				}
				if (data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
				{
					return "Gif";
				}
				if ((data[0] == 'I' && data[1] == 'I' && data[2] == 42) || (data[0] == 'M' && data[1] == 'M' && data[3] == 42))
				{
					return "Tif";
				}
			}
			return null;
		}

		/// <summary>
		/// Decodes page <paramref name="page"/> of <paramref name="data"/> with its resolution and metadata.
		/// </summary>
		private static Result ReadPicture(byte[] data, int page, out Picture picture, out int pages, out string cause)
		{
			picture = null;
			pages = 0;
			cause = null;
			string format = FormatOf(data);
			try
			{
				if (format == "Tif")
				{
					return ReadTiff(data, page, out picture, out pages, out cause);
				}

				picture = new Picture();
				using (MemoryStream stream = new MemoryStream(data))
				using (Bitmap decoded = new Bitmap(stream))
				{
					pages = 1;
					if (Array.IndexOf(decoded.FrameDimensionsList, FrameDimension.Page.Guid) >= 0)
					{
						pages = decoded.GetFrameCount(FrameDimension.Page);
					}
					if (page < 0 || page >= pages)
					{
						cause = "no page " + page;
						return Result.ErrorInvalidOption;
					}
					if (page > 0)
					{
						decoded.SelectActiveFrame(FrameDimension.Page, page);
					}
					picture._bitmap = Copy(decoded);
					picture._dpi = new SizeF(decoded.HorizontalResolution, decoded.VerticalResolution);
					foreach (PropertyItem item in decoded.PropertyItems)
					{
						int size = TagTypeSize(item.Type);
						if (size > 0 && item.Value != null)
						{
							picture._tags.Add(new ImageXTag(item.Id, 0, TagData(item.Value, 0, item.Type, item.Len / size, false), (TagTypes)item.Type));
						}
					}
				}
				if (format == "Bmp" && data.Length >= 46)
				{
					picture._dpi = new SizeF(BitConverter.ToInt32(data, 38) * 0.0254f, BitConverter.ToInt32(data, 42) * 0.0254f);
				}
				if (format == "Jpeg")
				{
					picture._comments = ReadJpegComments(data);
				}
				return Result.Ok;
			}
			catch (ArgumentException e)
			{
				cause = e.Message;
				return Result.ErrorFileRead;
			}
		}

		#endregion

		#region Save

		/// <summary>
		/// Saves the image as BMP, the default save format, whatever the file's name; other formats
		/// are saved with options.
		/// </summary>
		internal static Result IX_SaveFile(IntPtr image, string filename, ref FormatOptionsData annotations)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			return Save(buffer, filename, ImageXFormat.Bmp);
		}

		internal static Result IX_SaveFileWithOptions(IntPtr image, string filename, ref FormatOptionsData internet, ref SaveOptionsData save, ref FormatOptionsData annotations, ref FormatOptionsData exif, ref FormatOptionsData gif, ref FormatOptionsData jls, ref FormatOptionsData jp2, ref FormatOptionsData jpeg, ref FormatOptionsData ljp, ref FormatOptionsData pdf, ref FormatOptionsData png, ref FormatOptionsData portable, ref FormatOptionsData tiff, ref FormatOptionsData wsq, ref FormatOptionsData jbig2, ref FormatOptionsData pic, ref FormatOptionsData dcx, ref FormatOptionsData icon, ref FormatOptionsData hdp)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (!save.saveToBuffer)
			{
				return Save(buffer, filename, save.format);
			}

			byte[] bytes;
			string cause;
			Result result = Encode(buffer, save.format, out bytes, out cause);
			if (result != Result.Ok)
			{
				return Fail(buffer._workspace, result, "IX_SaveFileWithOptions", cause);
			}
			save.bufferHandle = Marshal.AllocHGlobal(bytes.Length);
			Marshal.Copy(bytes, 0, save.bufferHandle, bytes.Length);
			lock (_sync)
			{
				_savedBlocks.Add(save.bufferHandle, bytes.Length);
			}
			RaiseDone(buffer, false);
			return Result.Ok;
		}

		internal static Result IX_LockBuffer(IntPtr hGlobal, out IntPtr data, out int size)
		{
			lock (_sync)
			{
				data = hGlobal;
				if (_savedBlocks.TryGetValue(hGlobal, out size))
				{
					return Result.Ok;
				}
				return Result.ErrorInvalidOption;
			}
		}

		internal static void IX_UnlockAndFreeBuffer(IntPtr hGlobal)
		{
			lock (_sync)
			{
				if (_savedBlocks.Remove(hGlobal))
				{
					Marshal.FreeHGlobal(hGlobal);
				}
			}
		}

		private static Result Save(ImageBuffer buffer, string filename, ImageXFormat format)
		{
			byte[] bytes;
			string cause;
			Result result = Encode(buffer, format, out bytes, out cause);
			if (result != Result.Ok)
			{
				return Fail(buffer._workspace, result, "IX_SaveFile", cause);
			}
			try
			{
				File.WriteAllBytes(filename, bytes);
			}
			catch (Exception e)
			{
				if (!(e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException))
				{
					throw;
				}
				return Fail(buffer._workspace, Result.ErrorFileWrite, "IX_SaveFile", e.Message);
			}
			RaiseDone(buffer, false);
			return Result.Ok;
		}

		/// <summary>
		/// Encodes the buffer's image in <paramref name="format"/> with its resolution and, for JPEG
		/// and TIFF, its metadata, then raises the progress steps; gives the cause of an error result.
		/// </summary>
		private static Result Encode(ImageBuffer buffer, ImageXFormat format, out byte[] bytes, out string cause)
		{
			bytes = null;
			cause = null;
			buffer._cancelled = false;
			if (buffer._bitmap == null)
			{
				return Result.ErrorNoImage;
			}
			SizeF dpi = Dpi(buffer);
			switch (format)
			{
				case ImageXFormat.Tif:
					Picture picture = new Picture();
					picture._bitmap = buffer._bitmap;
					picture._dpi = dpi;
					picture._iptc = buffer._iptc;
					picture._tags = ImageTags(buffer._tags);
					List<Picture> pictures = new List<Picture>();
					pictures.Add(picture);
					Result result = WriteTiff(pictures, out bytes, out cause);
					if (result != Result.Ok)
					{
						return result;
					}
					break;
				case ImageXFormat.Jpeg:
					bytes = WriteJpeg(GdiEncode(buffer._bitmap, ImageFormat.Jpeg), dpi, buffer._comments);
					break;
				case ImageXFormat.Png:
					bytes = WritePng(GdiEncode(buffer._bitmap, ImageFormat.Png), dpi);
					break;
				case ImageXFormat.Gif:
					bytes = GdiEncode(buffer._bitmap, ImageFormat.Gif);
					break;
				// Any format value other than Tif, Jpeg, Png and Gif ends up here and is written
				// as BMP in this stub. The engine instead writes each format it supports in that
				// format.
				default:
					// A BMP file is a file header followed by the packed DIB; libgdiplus writes rows
					// of 1-bit images too short.
					byte[] dib = PackedDib(buffer);
					MemoryStream file = new MemoryStream();
					BinaryWriter writer = new BinaryWriter(file);
					writer.Write(new byte[] { (byte)'B', (byte)'M' });
					writer.Write(14 + dib.Length);
					writer.Write(0);
					writer.Write(14 + BitConverter.ToInt32(dib, 0) + 4 * BitConverter.ToInt32(dib, 32));
					writer.Write(dib);
					bytes = file.ToArray();
					break;
			}
			if (!Proceed(buffer))
			{
				cause = "cancelled";
				return Result.ErrorFileWrite;
			}
			return Result.Ok;
		}

		private static byte[] GdiEncode(Bitmap bitmap, ImageFormat format)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				bitmap.Save(stream, format);
				return stream.ToArray();
			}
		}

		private static int BigEndian16(byte[] data, int offset)
		{
			return (data[offset] << 8) | data[offset + 1];
		}

		private static byte[] BigEndian(int value, int length)
		{
			byte[] bytes = new byte[length];
			for (int i = 0; i < length; i++)
			{
				bytes[i] = (byte)(value >> (8 * (length - 1 - i)));
			}
			return bytes;
		}

		/// <summary>
		/// The COM segments of a JPEG file, in order.
		/// </summary>
		private static List<string> ReadJpegComments(byte[] data)
		{
			List<string> comments = new List<string>();
			int offset = 2;
			while (offset + 4 <= data.Length && data[offset] == 0xFF && data[offset + 1] != 0xDA)
			{
				int length = BigEndian16(data, offset + 2);
				if (data[offset + 1] == 0xFE)
				{
					comments.Add(Encoding.UTF8.GetString(data, offset + 4, Math.Min(length - 2, data.Length - offset - 4)));
				}
				offset += 2 + length;
			}
			return comments;
		}

		/// <summary>
		/// Sets the density of the JFIF segment to <paramref name="dpi"/> and puts the comments after it.
		/// </summary>
		private static byte[] WriteJpeg(byte[] jpeg, SizeF dpi, List<string> comments)
		{
			int insert = 2;
			if (jpeg[2] == 0xFF && jpeg[3] == 0xE0 && Encoding.ASCII.GetString(jpeg, 6, 4) == "JFIF")
			{
				jpeg[13] = 1;
				Array.Copy(BigEndian((int)Math.Round(dpi.Width), 2), 0, jpeg, 14, 2);
				Array.Copy(BigEndian((int)Math.Round(dpi.Height), 2), 0, jpeg, 16, 2);
				insert = 4 + BigEndian16(jpeg, 4);
			}
			MemoryStream output = new MemoryStream();
			output.Write(jpeg, 0, insert);
			foreach (string comment in comments)
			{
				byte[] text = Encoding.UTF8.GetBytes(comment);
				output.Write(new byte[] { 0xFF, 0xFE }, 0, 2);
				output.Write(BigEndian(text.Length + 2, 2), 0, 2);
				output.Write(text, 0, text.Length);
			}
			output.Write(jpeg, insert, jpeg.Length - insert);
			return output.ToArray();
		}

		/// <summary>
		/// Puts a pHYs chunk with <paramref name="dpi"/> right after the IHDR chunk, in place of any other.
		/// </summary>
		private static byte[] WritePng(byte[] png, SizeF dpi)
		{
			MemoryStream output = new MemoryStream();
			output.Write(png, 0, 8);
			int offset = 8;
			while (offset + 12 <= png.Length)
			{
				int length = (BigEndian16(png, offset) << 16) | BigEndian16(png, offset + 2);
				string type = Encoding.ASCII.GetString(png, offset + 4, 4);
				if (type != "pHYs")
				{
					output.Write(png, offset, length + 12);
				}
				if (type == "IHDR")
				{
					byte[] chunk = new byte[13];
					Encoding.ASCII.GetBytes("pHYs").CopyTo(chunk, 0);
					BigEndian((int)Math.Round(dpi.Width / 0.0254), 4).CopyTo(chunk, 4);
					BigEndian((int)Math.Round(dpi.Height / 0.0254), 4).CopyTo(chunk, 8);
					chunk[12] = 1;
					output.Write(BigEndian(9, 4), 0, 4);
					output.Write(chunk, 0, chunk.Length);
					output.Write(BigEndian((int)Crc32(chunk), 4), 0, 4);
				}
				offset += length + 12;
			}
			return output.ToArray();
		}

		private static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte value in data)
			{
				crc ^= value;
				for (int bit = 0; bit < 8; bit++)
				{
					if ((crc & 1) != 0)
					{
						crc = 0xEDB88320 ^ (crc >> 1);
					}
					else
					{
						crc = crc >> 1;
					}
				}
			}
			return ~crc;
		}

		#endregion
	}
}
