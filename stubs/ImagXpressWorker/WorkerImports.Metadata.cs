// Stand-in for the native imaging engine of ImagXpress9 (see WorkerImports.cs): TIFF files, pages,
// tags, IPTC data sets, CALS tags, JPEG comments and CAD files. TIFF is read and written with
// BitMiracle.LibTiff.NET; tags are read from the file's directories by this code. Tags that
// describe the layout of the pixels are written by the encoder, not copied. There is no CAD
// engine: a CAD file is viewed by loading it as an image, so only raster files can be viewed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using BitMiracle.LibTiff.Classic;

namespace DorreVik.WinForms.ImagXpress9
{
	internal partial class WorkerImports
	{
		private const int IptcTag = 33723;

		/// <summary>
		/// Tags that the TIFF encoder writes itself, that describe how the source stored its pixels
		/// (which the encoder stores anew), or that point into the file they came from.
		/// </summary>
		private static int[] _encoderTags =
		{
			254, 255, 256, 257, 258, 259, 262, 264, 265, 266, 273, 274, 277, 278, 279, 280, 281, 282,
			283, 284, 288, 289, 290, 291, 296, 300, 301, 317, 320, 322, 323, 324, 325, 330, 332, 333,
			334, 336, 338, 339, 340, 341, 342, 347, 513, 514, 529, 530, 531, 532, 32995, 32996, 32997,
			32998, IptcTag, 34665, 34853
		};

		/// <summary>
		/// Keeps LibTiff's warnings about tags it does not know out of the output.
		/// </summary>
		private class QuietTiffErrors : TiffErrorHandler
		{
			public override void WarningHandler(Tiff tif, string method, string format, params object[] args)
			{
			}

			public override void WarningHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args)
			{
			}
		}

		static WorkerImports()
		{
			Tiff.SetErrorHandler(new QuietTiffErrors());
		}

		#region Tag data

		/// <summary>
		/// The size of one value of a TIFF type (a rational counts as one value); 0 for unknown types.
		/// </summary>
		private static int TagTypeSize(int type)
		{
			switch (type)
			{
				case 1:
				case 2:
				case 6:
				case 7:
					return 1;
				case 3:
				case 8:
					return 2;
				case 4:
				case 9:
				case 11:
					return 4;
				case 5:
				case 10:
				case 12:
					return 8;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Reads <paramref name="count"/> values of a TIFF type into an array of the matching CLR type.
		/// </summary>
		private static Array TagData(byte[] raw, int offset, int type, int count, bool bigEndian)
		{
			bool rational = (type == 5 || type == 10);
			int size = TagTypeSize(type);
			int length = count;
			if (rational)
			{
				size = 4;
				length = count * 2;
			}
			Array data;
			switch (type)
			{
				case 3:
					data = new ushort[length];
					break;
				case 4:
				case 5:
					data = new uint[length];
					break;
				case 6:
					data = new sbyte[length];
					break;
				case 8:
					data = new short[length];
					break;
				case 9:
				case 10:
					data = new int[length];
					break;
				case 11:
					data = new float[length];
					break;
				case 12:
					data = new double[length];
					break;
				default:
					data = new byte[length];
					break;
			}
			for (int i = 0; i < length; i++)
			{
				ulong value = 0;
				for (int b = 0; b < size; b++)
				{
					int shift = 8 * b;
					if (bigEndian)
					{
						shift = 8 * (size - 1 - b);
					}
					value |= (ulong)raw[offset + i * size + b] << shift;
				}
				switch (type)
				{
					case 3:
						data.SetValue((ushort)value, i);
						break;
					case 4:
					case 5:
						data.SetValue((uint)value, i);
						break;
					case 6:
						data.SetValue((sbyte)value, i);
						break;
					case 8:
						data.SetValue((short)value, i);
						break;
					case 9:
					case 10:
						data.SetValue((int)value, i);
						break;
					case 11:
						data.SetValue(BitConverter.ToSingle(BitConverter.GetBytes((uint)value), 0), i);
						break;
					case 12:
						data.SetValue(BitConverter.Int64BitsToDouble((long)value), i);
						break;
					default:
						data.SetValue((byte)value, i);
						break;
				}
			}
			return data;
		}

		/// <summary>
		/// Reads an unsigned number of <paramref name="size"/> bytes, 2 or 4, from a TIFF file.
		/// </summary>
		private static long ReadNumber(byte[] data, long offset, int size, bool bigEndian)
		{
			int type = 4;
			if (size == 2)
			{
				type = 3;
			}
			return Convert.ToInt64(TagData(data, (int)offset, type, 1, bigEndian).GetValue(0));
		}

		/// <summary>
		/// Reads the tags of directory <paramref name="page"/> of a TIFF file; the IPTC tag becomes data sets.
		/// </summary>
		private static void ReadTiffTags(byte[] data, int page, Picture picture)
		{
			bool bigEndian = data[0] == 'M';
			long directory = ReadNumber(data, 4, 4, bigEndian);
			for (int i = 0; i < page; i++)
			{
				directory = ReadNumber(data, directory + 2 + 12 * ReadNumber(data, directory, 2, bigEndian), 4, bigEndian);
			}
			long entries = ReadNumber(data, directory, 2, bigEndian);
			for (int i = 0; i < entries; i++)
			{
				long entry = directory + 2 + 12 * i;
				int tag = (int)ReadNumber(data, entry, 2, bigEndian);
				int type = (int)ReadNumber(data, entry + 2, 2, bigEndian);
				int count = (int)ReadNumber(data, entry + 4, 4, bigEndian);
				long size = (long)TagTypeSize(type) * count;
				long offset;
				if (size <= 4)
				{
					offset = entry + 8;
				}
				else
				{
					offset = ReadNumber(data, entry + 8, 4, bigEndian);
				}
				if (size == 0 || offset + size > data.Length)
				{
					continue;
				}
				if (tag == IptcTag)
				{
					picture._iptc = ReadIptc(data, (int)offset, (int)size);
				}
				else
				{
					picture._tags.Add(new ImageXTag(tag, 0, TagData(data, (int)offset, type, count, bigEndian), (TagTypes)type));
				}
			}
		}

		/// <summary>
		/// Reads IPTC-NAA records: 0x1C, record, data set, 16-bit length, data. Text data sets of
		/// record 2 become strings.
		/// </summary>
		private static List<ImageXIptcData> ReadIptc(byte[] data, int offset, int size)
		{
			List<ImageXIptcData> dataSets = new List<ImageXIptcData>();
			int end = offset + size;
			while (offset + 5 <= end && data[offset] == 0x1C)
			{
				byte record = data[offset + 1];
				byte dataSet = data[offset + 2];
				int length = Math.Min(BigEndian16(data, offset + 3), end - offset - 5);
				object field;
				if (record == 2 && dataSet != 0)
				{
					field = Encoding.UTF8.GetString(data, offset + 5, length);
				}
				else
				{
					byte[] bytes = new byte[length];
					Array.Copy(data, offset + 5, bytes, 0, length);
					field = bytes;
				}
				dataSets.Add(new ImageXIptcData(record, dataSet, length, offset + 5, field));
				offset += 5 + length;
			}
			return dataSets;
		}

		private static byte[] IptcBytes(ImageXIptcData dataSet)
		{
			byte[] bytes = dataSet.DataField as byte[];
			if (bytes == null)
			{
				bytes = Encoding.UTF8.GetBytes(Convert.ToString(dataSet.DataField));
			}
			return bytes;
		}

		#endregion

		#region TIFF

		/// <summary>
		/// Decodes page <paramref name="page"/> of a TIFF file, keeping 1, 4 and 8-bit palette and
		/// gray images as they are; other images become 24-bit, or 32-bit when they have alpha.
		/// </summary>
		private static Result ReadTiff(byte[] data, int page, out Picture picture, out int pages, out string cause)
		{
			picture = null;
			pages = 0;
			cause = null;
			using (Tiff tiff = Tiff.ClientOpen("image", "r", new MemoryStream(data), new TiffStream()))
			{
				if (tiff == null)
				{
					cause = "not a readable TIFF file";
					return Result.ErrorFileRead;
				}
				pages = tiff.NumberOfDirectories();
				if (page < 0 || page >= pages || !tiff.SetDirectory((short)page))
				{
					cause = "no page " + page;
					return Result.ErrorInvalidOption;
				}

				int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
				int height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
				int bitsPerSample = tiff.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt();
				int samples = tiff.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
				FieldValue[] field = tiff.GetField(TiffTag.PHOTOMETRIC);
				Photometric photometric;
				if (field == null)
				{
					photometric = Photometric.MINISWHITE;
				}
				else
				{
					photometric = (Photometric)field[0].ToInt();
				}
				Bitmap bitmap;

				if (samples == 1 && (bitsPerSample == 1 || bitsPerSample == 4 || bitsPerSample == 8) && !tiff.IsTiled() &&
					(photometric == Photometric.MINISWHITE || photometric == Photometric.MINISBLACK || photometric == Photometric.PALETTE))
				{
					bitmap = new Bitmap(width, height, PixelFormatOf(bitsPerSample));
					ColorPalette palette = bitmap.Palette;
					FieldValue[] colorMap = tiff.GetField(TiffTag.COLORMAP);
					for (int i = 0; i < palette.Entries.Length; i++)
					{
						if (photometric == Photometric.PALETTE)
						{
							palette.Entries[i] = Color.FromArgb(colorMap[0].ToShortArray()[i] >> 8 & 0xFF, colorMap[1].ToShortArray()[i] >> 8 & 0xFF, colorMap[2].ToShortArray()[i] >> 8 & 0xFF);
						}
						else
						{
							int gray = i * 255 / (palette.Entries.Length - 1);
							if (photometric == Photometric.MINISWHITE)
							{
								gray = 255 - gray;
							}
							palette.Entries[i] = Color.FromArgb(gray, gray, gray);
						}
					}
					bitmap.Palette = palette;
					byte[] line = new byte[tiff.ScanlineSize()];
					BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
					for (int y = 0; y < height; y++)
					{
						tiff.ReadScanline(line, y);
						Marshal.Copy(line, 0, IntPtr.Add(bits.Scan0, y * bits.Stride), Math.Min(line.Length, bits.Stride));
					}
					bitmap.UnlockBits(bits);
				}
				else if (photometric == Photometric.RGB && (bitsPerSample == 8 || bitsPerSample == 16) && (samples == 3 || samples == 4) &&
					!tiff.IsTiled() && tiff.GetFieldDefaulted(TiffTag.PLANARCONFIG)[0].ToInt() == (int)PlanarConfig.CONTIG)
				{
					// Read as stored, keeping the high byte of 16-bit samples (LibTiff hands them
					// over little-endian): the RGBA interface below premultiplies straight alpha.
					// Associated alpha is stored multiplied into the colours, which GDI+ keeps
					// unmultiplied.
					PixelFormat format = PixelFormat.Format24bppRgb;
					if (samples == 4)
					{
						format = PixelFormat.Format32bppArgb;
					}
					bitmap = new Bitmap(width, height, format);
					int size = bitsPerSample / 8;
					FieldValue[] extraSamples = tiff.GetField(TiffTag.EXTRASAMPLES);
					bool associated = samples == 4 && extraSamples != null && extraSamples[1].ToShortArray()[0] == (short)ExtraSample.ASSOCALPHA;
					byte[] line = new byte[tiff.ScanlineSize()];
					byte[] row = new byte[width * samples];
					BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
					for (int y = 0; y < height; y++)
					{
						tiff.ReadScanline(line, y);
						for (int i = 0; i < row.Length; i++)
						{
							// GDI+ keeps blue, green, red and alpha; TIFF red, green, blue and alpha.
							int channel = i % samples;
							int sample = channel;
							if (channel < 3)
							{
								sample = 2 - channel;
							}
							row[i] = line[(i - channel + sample) * size + size - 1];
						}
						for (int alpha = 3; associated && alpha < row.Length; alpha += 4)
						{
							for (int i = alpha - 3; row[alpha] > 0 && i < alpha; i++)
							{
								row[i] = (byte)Math.Min(255, (row[i] * 255 + row[alpha] / 2) / row[alpha]);
							}
						}
						Marshal.Copy(row, 0, IntPtr.Add(bits.Scan0, y * bits.Stride), row.Length);
					}
					bitmap.UnlockBits(bits);
				}
				else
				{
					int[] raster = new int[width * height];
					if (!tiff.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT))
					{
						cause = "undecodable TIFF page";
						return Result.ErrorFileRead;
					}
					for (int i = 0; i < raster.Length; i++)
					{
						raster[i] = Color.FromArgb(Tiff.GetA(raster[i]), Tiff.GetR(raster[i]), Tiff.GetG(raster[i]), Tiff.GetB(raster[i])).ToArgb();
					}
					bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
					BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
					Marshal.Copy(raster, 0, bits.Scan0, raster.Length);
					bitmap.UnlockBits(bits);
					if (samples != 2 && samples != 4)
					{
						Bitmap rgb = ConvertTo(bitmap, PixelFormat.Format24bppRgb);
						bitmap.Dispose();
						bitmap = rgb;
					}
				}

				picture = new Picture();
				picture._bitmap = bitmap;
				FieldValue[] x = tiff.GetField(TiffTag.XRESOLUTION);
				FieldValue[] y2 = tiff.GetField(TiffTag.YRESOLUTION);
				float perInch;
				if (tiff.GetFieldDefaulted(TiffTag.RESOLUTIONUNIT)[0].ToInt() == (int)ResUnit.CENTIMETER)
				{
					perInch = 2.54f;
				}
				else
				{
					perInch = 1f;
				}
				float dpiX = 0;
				if (x != null)
				{
					dpiX = x[0].ToFloat() * perInch;
				}
				float dpiY = 0;
				if (y2 != null)
				{
					dpiY = y2[0].ToFloat() * perInch;
				}
				picture._dpi = new SizeF(dpiX, dpiY);
			}
			ReadTiffTags(data, page, picture);
			return Result.Ok;
		}

		/// <summary>
		/// Writes the pictures as the pages of a TIFF file, LZW compressed, with their resolution,
		/// tags and IPTC data sets. A tag or page that LibTiff refuses gives an error result.
		/// </summary>
		private static Result WriteTiff(List<Picture> pictures, out byte[] bytes, out string cause)
		{
			bytes = null;
			cause = null;
			MemoryStream stream = new MemoryStream();
			try
			{
				using (Tiff tiff = Tiff.ClientOpen("image", "w", stream, new TiffStream()))
				{
					foreach (Picture picture in pictures)
					{
						cause = WriteTiffPage(tiff, picture, pictures.Count > 1);
						if (cause != null)
						{
							return Result.ErrorFileWrite;
						}
					}
				}
			}
			catch (Exception e)
			{
				// LibTiff throws on values it cannot convert to what a tag takes.
				cause = e.Message;
				return Result.ErrorFileWrite;
			}
			bytes = stream.ToArray();
			return Result.Ok;
		}

		/// <summary>
		/// Writes one picture as the next page of <paramref name="tiff"/>; returns what LibTiff
		/// refused, or null.
		/// </summary>
		private static string WriteTiffPage(Tiff tiff, Picture picture, bool multiPage)
		{
			Bitmap bitmap = picture._bitmap;
			int bitsPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat);
			if (PixelFormatOf(bitsPerPixel) != bitmap.PixelFormat)
			{
				bitmap = ConvertTo(bitmap, PixelFormat.Format32bppArgb);
				bitsPerPixel = 32;
			}
			int width = bitmap.Width;
			int height = bitmap.Height;
			string refused = null;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.ROWSPERSTRIP, height);
			if (multiPage)
			{
				tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
			}
			if (picture._dpi.Width > 0 && picture._dpi.Height > 0)
			{
				tiff.SetField(TiffTag.XRESOLUTION, picture._dpi.Width);
				tiff.SetField(TiffTag.YRESOLUTION, picture._dpi.Height);
				tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
			}
			if (bitsPerPixel <= 8)
			{
				tiff.SetField(TiffTag.BITSPERSAMPLE, bitsPerPixel);
				tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
				tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.PALETTE);
				Color[] entries = bitmap.Palette.Entries;
				ushort[][] map = { new ushort[1 << bitsPerPixel], new ushort[1 << bitsPerPixel], new ushort[1 << bitsPerPixel] };
				for (int i = 0; i < Math.Min(entries.Length, map[0].Length); i++)
				{
					map[0][i] = (ushort)(entries[i].R * 257);
					map[1][i] = (ushort)(entries[i].G * 257);
					map[2][i] = (ushort)(entries[i].B * 257);
				}
				tiff.SetField(TiffTag.COLORMAP, map[0], map[1], map[2]);
			}
			else
			{
				tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
				tiff.SetField(TiffTag.SAMPLESPERPIXEL, bitsPerPixel / 8);
				tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
				if (bitsPerPixel == 32)
				{
					tiff.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.UNASSALPHA });
				}
			}
			foreach (ImageXTag tag in picture._tags)
			{
				if (Array.IndexOf(_encoderTags, tag.TagNumber) < 0 && !WriteTiffTag(tiff, tag))
				{
					refused = "tag " + tag.TagNumber;
				}
			}
			if (picture._iptc.Count > 0)
			{
				MemoryStream iptc = new MemoryStream();
				foreach (ImageXIptcData dataSet in picture._iptc)
				{
					byte[] bytes = IptcBytes(dataSet);
					iptc.Write(new byte[] { 0x1C, dataSet.Record, dataSet.DataSet }, 0, 3);
					iptc.Write(BigEndian(bytes.Length, 2), 0, 2);
					iptc.Write(bytes, 0, bytes.Length);
				}
				iptc.SetLength((iptc.Length + 3) / 4 * 4);
				tiff.SetField(TiffTag.RICHTIFFIPTC, (int)iptc.Length / 4, iptc.ToArray());
			}

			int rowBytes = (width * bitsPerPixel + 7) / 8;
			byte[] line = new byte[rowBytes];
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
			for (int y = 0; y < height && refused == null; y++)
			{
				Marshal.Copy(IntPtr.Add(bits.Scan0, y * bits.Stride), line, 0, rowBytes);
				for (int i = 0; bitsPerPixel > 8 && i < rowBytes; i += bitsPerPixel / 8)
				{
					byte blue = line[i];
					line[i] = line[i + 2];
					line[i + 2] = blue;
				}
				if (!tiff.WriteScanline(line, y))
				{
					refused = "row " + y;
				}
			}
			bitmap.UnlockBits(bits);
			if (bitmap != picture._bitmap)
			{
				bitmap.Dispose();
			}
			if (refused == null && !tiff.WriteDirectory())
			{
				refused = "the page's directory";
			}
			if (refused == null)
			{
				return null;
			}
			return "LibTiff refused " + refused;
		}

		/// <summary>
		/// Sets a tag of the TIFF directory being written, making it known to LibTiff first when it
		/// is not, with a count passed first unless it is text; false when LibTiff refuses it.
		/// Rationals are handed over as the floats LibTiff takes. LibTiff takes the values of a tag
		/// it stores as a field of its own (PageNumber, HalftoneHints) as separate arguments, and
		/// those of any other tag as one array.
		/// </summary>
		private static bool WriteTiffTag(Tiff tiff, ImageXTag tag)
		{
			TiffTag id = (TiffTag)tag.TagNumber;
			TiffFieldInfo info = tiff.FindFieldInfo(id, TiffType.ANY);
			if (info == null)
			{
				info = new TiffFieldInfo(id, TiffFieldInfo.Variable, TiffFieldInfo.Variable, (TiffType)tag.TagType, FieldBit.Custom, true, tag.TagType != TagTypes.Ascii, "Tag" + tag.TagNumber);
				tiff.MergeFieldInfo(new TiffFieldInfo[] { info }, 1);
			}

			Array values = (Array)tag.Data;
			if (tag.TagType == TagTypes.Rational || tag.TagType == TagTypes.Srational)
			{
				float[] fractions = new float[tag.TagElementsCount];
				for (int i = 0; i < fractions.Length; i++)
				{
					fractions[i] = Convert.ToSingle(values.GetValue(2 * i)) / Convert.ToSingle(values.GetValue(2 * i + 1));
				}
				values = fractions;
			}

			if (tag.TagType == TagTypes.Ascii)
			{
				return tiff.SetField(id, Encoding.ASCII.GetString((byte[])values).TrimEnd('\0'));
			}
			else if (info.PassCount)
			{
				return tiff.SetField(id, tag.TagElementsCount, values);
			}
			else if (info.Bit == FieldBit.Custom && values.Length > 1)
			{
				return tiff.SetField(id, values);
			}
			else
			{
				object[] arguments = new object[values.Length];
				Array.Copy(values, arguments, values.Length);
				return tiff.SetField(id, arguments);
			}
		}

		/// <summary>
		/// Reads every page of a file: every directory of a TIFF file, the one image of others.
		/// </summary>
		private static Result ReadPages(string filename, out List<Picture> pictures, out string cause)
		{
			pictures = new List<Picture>();
			cause = "no file " + filename;
			if (!File.Exists(filename))
			{
				return Result.ErrorFileRead;
			}
			byte[] data = File.ReadAllBytes(filename);
			int pages = 1;
			for (int page = 0; page < pages; page++)
			{
				Picture picture;
				Result result = ReadPicture(data, page, out picture, out pages, out cause);
				if (result != Result.Ok)
				{
					return result;
				}
				pictures.Add(picture);
			}
			return Result.Ok;
		}

		/// <summary>
		/// Starts an edit of the pages of <paramref name="source"/> for image <paramref name="image"/>:
		/// reads them, giving an error result when the image does not exist or, with
		/// <paramref name="mustBeTiff"/>, when the file is not a TIFF file.
		/// </summary>
		private static Result ReadTiffPages(IntPtr image, string source, bool mustBeTiff, out List<Picture> pictures, out string cause)
		{
			pictures = new List<Picture>();
			cause = null;
			if (Find(_buffers, image) == null)
			{
				return Result.ErrorInternalFailure;
			}
			Result result = ReadPages(source, out pictures, out cause);
			if (result == Result.Ok && mustBeTiff && FormatOf(File.ReadAllBytes(source)) != "Tif")
			{
				result = Result.ErrorUnsupported;
				cause = "not a TIFF file: " + source;
			}
			return result;
		}

		/// <summary>
		/// The result of an edit whose page number is out of range, or that would leave no page.
		/// </summary>
		private static Result PageOutOfRange(out string cause)
		{
			cause = "page out of range, or the file's only page";
			return Result.ErrorInvalidOption;
		}

		/// <summary>
		/// Ends an edit of TIFF pages: when <paramref name="result"/> is Ok, writes the pages to
		/// <paramref name="destination"/>; then frees them and reports an error result, with its
		/// cause, as one of <paramref name="call"/>.
		/// </summary>
		private static Result WriteTiffPages(IntPtr image, string call, List<Picture> pictures, string destination, Result result, string cause)
		{
			byte[] bytes = null;
			if (result == Result.Ok)
			{
				result = WriteTiff(pictures, out bytes, out cause);
			}
			if (result == Result.Ok)
			{
				try
				{
					File.WriteAllBytes(destination, bytes);
				}
				catch (Exception e)
				{
					if (!(e is IOException || e is UnauthorizedAccessException || e is ArgumentException))
					{
						throw;
					}
					result = Result.ErrorFileWrite;
					cause = e.Message;
				}
			}
			foreach (Picture picture in pictures)
			{
				picture._bitmap.Dispose();
			}
			if (result != Result.Ok)
			{
				return Fail(WorkspaceOf(Find(_buffers, image)), result, call, cause);
			}
			return result;
		}

		#endregion

		#region Pages

		internal static Result IX_DeletePage(IntPtr image, string filename, int page)
		{
			List<Picture> pictures;
			string cause;
			Result result = ReadTiffPages(image, filename, true, out pictures, out cause);
			if (result == Result.Ok && (page < 0 || page >= pictures.Count || pictures.Count == 1))
			{
				result = PageOutOfRange(out cause);
			}
			if (result == Result.Ok)
			{
				pictures[page]._bitmap.Dispose();
				pictures.RemoveAt(page);
			}
			return WriteTiffPages(image, "IX_DeletePage", pictures, filename, result, cause);
		}

		internal static Result IX_InsertPage(IntPtr image, string srcFilename, string dstFilename, int page)
		{
			List<Picture> inserted;
			string cause;
			Result result = ReadPages(srcFilename, out inserted, out cause);
			if (result != Result.Ok)
			{
				return Fail(WorkspaceOf(Find(_buffers, image)), result, "IX_InsertPage", cause);
			}
			List<Picture> pictures;
			result = ReadTiffPages(image, dstFilename, true, out pictures, out cause);
			if (result == Result.Ok && (page < 0 || page > pictures.Count))
			{
				result = PageOutOfRange(out cause);
			}
			if (result == Result.Ok)
			{
				pictures.InsertRange(page, inserted);
			}
			else
			{
				foreach (Picture picture in inserted)
				{
					picture._bitmap.Dispose();
				}
			}
			return WriteTiffPages(image, "IX_InsertPage", pictures, dstFilename, result, cause);
		}

		internal static Result IX_CompactFile(IntPtr image, string srcFilename, string dstFilename)
		{
			List<Picture> pictures;
			string cause;
			Result result = ReadTiffPages(image, srcFilename, false, out pictures, out cause);
			return WriteTiffPages(image, "IX_CompactFile", pictures, dstFilename, result, cause);
		}

		#endregion

		#region File metadata

		internal static Result IX_MetaGetPicList(IntPtr image, string filename, int page)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (!File.Exists(filename))
			{
				return Fail(buffer._workspace, Result.ErrorFileRead, "IX_MetaGetPicList", "no file " + filename);
			}
			Picture picture;
			int pages;
			string cause;
			Result result = ReadPicture(File.ReadAllBytes(filename), page, out picture, out pages, out cause);
			if (result != Result.Ok)
			{
				return Fail(buffer._workspace, result, "IX_MetaGetPicList", cause);
			}
			picture._bitmap.Dispose();
			buffer._tags = picture._tags;
			buffer._iptc = picture._iptc;
			return Result.Ok;
		}

		internal static Result IX_MetaSetPicList(IntPtr image, string filename, int page)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			List<Picture> pictures;
			string cause;
			Result result = ReadTiffPages(image, filename, true, out pictures, out cause);
			if (result == Result.Ok && (page < 0 || page >= pictures.Count))
			{
				result = PageOutOfRange(out cause);
			}
			if (result == Result.Ok)
			{
				pictures[page]._tags = ImageTags(buffer._tags);
				pictures[page]._iptc = new List<ImageXIptcData>(buffer._iptc);
			}
			return WriteTiffPages(image, "IX_MetaSetPicList", pictures, filename, result, cause);
		}

		#endregion

		#region Tags

		/// <summary>
		/// The index of the first tag of <paramref name="level"/> from <paramref name="start"/> on;
		/// -1 when there is none.
		/// </summary>
		private static int TagIndexOfLevel(List<ImageXTag> tags, int start, byte level)
		{
			for (int i = start; i < tags.Count; i++)
			{
				if (tags[i].TagLevel == level)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The image's own tags, those of level 0, which a TIFF page holds.
		/// </summary>
		private static List<ImageXTag> ImageTags(List<ImageXTag> tags)
		{
			List<ImageXTag> own = new List<ImageXTag>();
			for (int i = TagIndexOfLevel(tags, 0, 0); i >= 0; i = TagIndexOfLevel(tags, i + 1, 0))
			{
				own.Add(tags[i]);
			}
			return own;
		}

		private static ImageXTag CurrentTag(ImageBuffer buffer)
		{
			if (buffer == null || buffer._tagIndex < 0 || buffer._tagIndex >= buffer._tags.Count)
			{
				return null;
			}
			return buffer._tags[buffer._tagIndex];
		}

		/// <summary>
		/// Makes the first tag of level <paramref name="tagLevel"/> current.
		/// </summary>
		internal static Result IX_FirstTag(IntPtr image, byte tagLevel)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._tagIndex = TagIndexOfLevel(buffer._tags, 0, tagLevel);
			if (buffer._tagIndex < 0)
			{
				return Result.ErrorNoMoreItems;
			}
			return Result.Ok;
		}

		/// <summary>
		/// Makes the next tag of the current tag's level current.
		/// </summary>
		internal static Result IX_NextTag(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			ImageXTag current = CurrentTag(buffer);
			if (current == null)
			{
				return Result.ErrorNoMoreItems;
			}
			buffer._tagIndex = TagIndexOfLevel(buffer._tags, buffer._tagIndex + 1, current.TagLevel);
			if (buffer._tagIndex < 0)
			{
				return Result.ErrorNoMoreItems;
			}
			return Result.Ok;
		}

		internal static int IX_GetTagNumber(IntPtr image)
		{
			ImageXTag current = CurrentTag(Find(_buffers, image));
			if (current == null)
			{
				return 0;
			}
			return current.TagNumber;
		}

		internal static int IX_GetTagType(IntPtr image)
		{
			ImageXTag current = CurrentTag(Find(_buffers, image));
			if (current == null)
			{
				return 0;
			}
			return (int)current.TagType;
		}

		internal static void IX_GetTagDataPtr(IntPtr image, out object data)
		{
			ImageXTag current = CurrentTag(Find(_buffers, image));
			if (current == null)
			{
				data = null;
			}
			else
			{
				data = current.Data;
			}
		}

		internal static void IX_DeleteAllTags(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer != null)
			{
				buffer._tags = new List<ImageXTag>();
				buffer._tagIndex = -1;
			}
		}

		internal static void IX_AddTag(IntPtr image, int tagNumber, byte tagLevel, short tagType, int count, object data)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer != null)
			{
				buffer._tags.Add(new ImageXTag(tagNumber, tagLevel, data, (TagTypes)tagType));
			}
		}

		#endregion

		#region IPTC

		internal static void IX_IPTCDeleteAllDataSet(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer != null)
			{
				buffer._iptc = new List<ImageXIptcData>();
				buffer._iptcIndex = -1;
			}
		}

		internal static void IX_IPTCAddDataSet(IntPtr image, byte record, byte dataSet, int dataSetType, int dataSetLength, object dataField)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer != null)
			{
				buffer._iptc.Add(new ImageXIptcData(record, dataSet, dataSetLength, 0, dataField));
			}
		}

		internal static Result IX_IPTCFirstDataSet(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._iptcIndex = 0;
			if (buffer._iptc.Count > 0)
			{
				return Result.Ok;
			}
			return Result.ErrorNoMoreItems;
		}

		/// <summary>
		/// Gives the current data set; its offset is where its data lies in the IPTC block that
		/// the data sets make.
		/// </summary>
		internal static Result IX_IPTCGetDataSet(IntPtr image, out byte record, out byte dataSet, out int length, out int dataOffset, out object data)
		{
			ImageBuffer buffer = Find(_buffers, image);
			record = 0;
			dataSet = 0;
			length = 0;
			dataOffset = 0;
			data = null;
			if (buffer == null || buffer._iptcIndex < 0 || buffer._iptcIndex >= buffer._iptc.Count)
			{
				return Result.ErrorNoMoreItems;
			}
			for (int i = 0; i < buffer._iptcIndex; i++)
			{
				dataOffset += 5 + IptcBytes(buffer._iptc[i]).Length;
			}
			ImageXIptcData current = buffer._iptc[buffer._iptcIndex];
			record = current.Record;
			dataSet = current.DataSet;
			length = IptcBytes(current).Length;
			dataOffset += 5;
			data = current.DataField;
			return Result.Ok;
		}

		internal static Result IX_IPTCNextDataSet(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._iptcIndex++;
			if (buffer._iptcIndex < buffer._iptc.Count)
			{
				return Result.Ok;
			}
			return Result.ErrorNoMoreItems;
		}

		#endregion

		#region CALS

		internal static void IX_CALSAddTag(IntPtr image, string calsId, string calsData)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return;
			}
			// A CALS header holds each record once: a record the buffer holds gets the new data.
			int index = 0;
			while (index < buffer._cals.Count && buffer._cals[index].CalsId != calsId)
			{
				index++;
			}
			if (index < buffer._cals.Count)
			{
				buffer._cals[index] = new ImageCalsTag(calsId, calsData);
			}
			else
			{
				buffer._cals.Add(new ImageCalsTag(calsId, calsData));
			}
		}

		internal static Result IX_CALSFirstTag(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._calsIndex = 0;
			if (buffer._cals.Count > 0)
			{
				return Result.Ok;
			}
			return Result.ErrorNoMoreItems;
		}

		internal static Result IX_CALSGetCurrentTag(IntPtr image, out string calsId, out string calsData)
		{
			ImageBuffer buffer = Find(_buffers, image);
			calsId = null;
			calsData = null;
			if (buffer == null || buffer._calsIndex < 0 || buffer._calsIndex >= buffer._cals.Count)
			{
				return Result.ErrorNoMoreItems;
			}
			calsId = buffer._cals[buffer._calsIndex].CalsId;
			calsData = buffer._cals[buffer._calsIndex].CalsData;
			return Result.Ok;
		}

		internal static Result IX_CALSNextTag(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			buffer._calsIndex++;
			if (buffer._calsIndex < buffer._cals.Count)
			{
				return Result.Ok;
			}
			return Result.ErrorNoMoreItems;
		}

		#endregion

		#region JPEG comments

		internal static Result IX_GetJpgCmtCount(IntPtr image, out int count)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				count = 0;
				return Result.ErrorInternalFailure;
			}
			count = buffer._comments.Count;
			return Result.Ok;
		}

		/// <summary>
		/// Gives comment <paramref name="index"/> as a BSTR, which the buffer frees with the next one.
		/// </summary>
		internal static Result IX_GetJpegCmt(IntPtr image, int index, out IntPtr bstr)
		{
			ImageBuffer buffer = Find(_buffers, image);
			bstr = IntPtr.Zero;
			Result result = CommentIndex(buffer, index, 0, "IX_GetJpegCmt");
			if (result == Result.Ok)
			{
				if (buffer._commentBstr != IntPtr.Zero)
				{
					Marshal.FreeBSTR(buffer._commentBstr);
				}
				buffer._commentBstr = Marshal.StringToBSTR(buffer._comments[index]);
				bstr = buffer._commentBstr;
			}
			return result;
		}

		internal static Result IX_JpegCmtDelete(IntPtr image, int index)
		{
			ImageBuffer buffer = Find(_buffers, image);
			Result result = CommentIndex(buffer, index, 0, "IX_JpegCmtDelete");
			if (result == Result.Ok)
			{
				buffer._comments.RemoveAt(index);
			}
			return result;
		}

		internal static Result IX_JpegCmtAdd(IntPtr image, int index, string comment)
		{
			ImageBuffer buffer = Find(_buffers, image);
			Result result = CommentIndex(buffer, index, 1, "IX_JpegCmtAdd");
			if (result == Result.Ok)
			{
				buffer._comments.Insert(index, comment);
			}
			return result;
		}

		/// <summary>
		/// Checks that a comment index is below the count of the buffer's comments plus <paramref name="extra"/>.
		/// </summary>
		private static Result CommentIndex(ImageBuffer buffer, int index, int extra, string call)
		{
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (index < 0 || index >= buffer._comments.Count + extra)
			{
				return Fail(buffer._workspace, Result.ErrorInvalidOption, call, "no comment " + index);
			}
			return Result.Ok;
		}

		#endregion

		#region CAD

		internal static Result IX_CadOpen(IntPtr image, string filename)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (!File.Exists(filename))
			{
				return Fail(buffer._workspace, Result.ErrorFileRead, "IX_CadOpen", "no file " + filename);
			}
			buffer._cadFile = filename;
			return Result.Ok;
		}

		internal static Result IX_CadOpenWithOptions(IntPtr image, string filename, ref FormatOptionsData internet, ref LoadOptionsData load, ref CadOptionsData cad)
		{
			return IX_CadOpen(image, filename);
		}

		internal static Result IX_CadView(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer == null)
			{
				return Result.ErrorInternalFailure;
			}
			if (buffer._cadFile == null)
			{
				return Fail(buffer._workspace, Result.ErrorCadFileOpenNotCalled, "IX_CadView", null);
			}
			return IX_LoadFile(image, buffer._cadFile, 0);
		}

		internal static Result IX_CadViewWithOptions(IntPtr image, ref LoadOptionsData load, ref CadOptionsData cad)
		{
			return IX_CadView(image);
		}

		internal static void IX_CadClose(IntPtr image)
		{
			ImageBuffer buffer = Find(_buffers, image);
			if (buffer != null)
			{
				buffer._cadFile = null;
			}
		}

		#endregion
	}
}
