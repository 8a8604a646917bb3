/*
 * Tests load, create, convert, save and query ImageX images through the ImagXpress workspace
 * inherited from ImagingTest. Most use the 37 by 6 two-coloured image from Halves, so each check
 * compares size, depth, resolution and the colour of each half. Images are written into the test's
 * own folder and read back through files, streams, bitmaps, HBITMAPs and DIBs. Other tests cover
 * palettes, resolution units, undo, progress and status events with cancellation, and disposal
 * order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using Xunit;

namespace DorreVik.WinForms.ImagXpress9.Tests
{
	public class ImageTests : ImagingTest
	{
		static readonly Color Left = Color.FromArgb(200, 30, 40);
		static readonly Color Right = Color.FromArgb(20, 60, 220);

		/// <summary>
		/// Saves a 37 by 6 image of halves at 150 by 120 dpi through the library in <paramref name="fileFormat"/>;
		/// its rows of 1 and 4-bit pixels end in a partial byte.
		/// </summary>
		string SaveHalves(ImageXFormat fileFormat, PixelFormat format)
		{
			using (Bitmap bitmap = Halves(37, 6, format, Left, Right))
			using (ImageX image = ImageX.FromBitmap(Ix, bitmap))
			{
				image.Save(PathOf("a." + fileFormat), new SaveOptions { Format = fileFormat });
			}
			return PathOf("a." + fileFormat);
		}

		// A GIF file has no resolution, and its colours become a palette of eight bits.
		[Theory]
		[InlineData(ImageXFormat.Bmp, PixelFormat.Format1bppIndexed, 1, 0, 150f)]
		[InlineData(ImageXFormat.Png, PixelFormat.Format4bppIndexed, 4, 0, 150f)]
		[InlineData(ImageXFormat.Tif, PixelFormat.Format8bppIndexed, 8, 0, 150f)]
		[InlineData(ImageXFormat.Tif, PixelFormat.Format24bppRgb, 24, 0, 150f)]
		[InlineData(ImageXFormat.Png, PixelFormat.Format32bppArgb, 32, 0, 150f)]
		[InlineData(ImageXFormat.Jpeg, PixelFormat.Format24bppRgb, 24, 12, 150f)]
		[InlineData(ImageXFormat.Gif, PixelFormat.Format24bppRgb, 8, 8, 0f)]
		public void FromFileGivesTheFilesSizeDepthResolutionAndPixels(ImageXFormat fileFormat, PixelFormat format, int bitsPerPixel, int tolerance, float horizontalResolution)
		{
			string file = SaveHalves(fileFormat, format);

			// All four FromFile overloads must give the same image: with and without page 0, and
			// with and without default LoadOptions.
			foreach (ImageX image in new[] { ImageX.FromFile(Ix, file), ImageX.FromFile(Ix, file, 0), ImageX.FromFile(Ix, file, new LoadOptions()), ImageX.FromFile(Ix, file, 0, new LoadOptions()) })
			{
				// horizontalResolution becomes AssertHalves' width while its height stays at the
				// default 120. The GIF row passes 0, which skips both resolution checks.
				AssertHalves(image, bitsPerPixel, Left, Right, tolerance, horizontalResolution);
				image.Dispose();
			}
		}

		[Fact]
		public void ATranslucentPixelKeepsItsColourThroughATiffWithStraightOrAssociatedAlpha()
		{
			Color translucent = Color.FromArgb(128, 219, 27, 8);
			using (Bitmap bitmap = new Bitmap(2, 2, PixelFormat.Format32bppArgb))
			{
				bitmap.SetPixel(1, 1, translucent);
				using (ImageX image = ImageX.FromBitmap(Ix, bitmap))
				{
					image.Save(PathOf("alpha.tif"), new SaveOptions { Format = ImageXFormat.Tif });
				}
			}
			using (ImageX saved = ImageX.FromFile(Ix, PathOf("alpha.tif")))
			{
				Assert.Equal(translucent.ToArgb(), saved.ToBitmap(false).GetPixel(1, 1).ToArgb());
			}

			// Associated alpha is stored multiplied into the colours, as ImageMagick can write it.
			using (Tiff tiff = Tiff.Open(PathOf("associated.tif"), "w"))
			{
				// The LibTiff library writes a one-pixel RGBA page marked as associated alpha, so
				// this file does not come from the library under test.
				tiff.SetField(TiffTag.IMAGEWIDTH, 1);
				tiff.SetField(TiffTag.IMAGELENGTH, 1);
				tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
				tiff.SetField(TiffTag.SAMPLESPERPIXEL, 4);
				tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
				tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
				tiff.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.ASSOCALPHA });
				// These are the translucent colour multiplied by 128/255: 219 gives 109.9, stored
				// as 110; 27 gives 13.6, stored as 14; 8 gives 4.0. Dividing back gives about 219,
				// 28 and 8, hence the tolerance of 1.
				tiff.WriteScanline(new byte[] { 110, 14, 4, 128 }, 0);
			}
			using (ImageX saved = ImageX.FromFile(Ix, PathOf("associated.tif")))
			{
				Color read = saved.ToBitmap(false).GetPixel(0, 0);
				Assert.Equal(128, read.A);
				Near(translucent, read, 1);
			}
		}

		[Fact]
		public void MissingAndNonImageFilesThrow()
		{
			File.WriteAllText(PathOf("text.png"), "not an image");

			// A missing file, a text file with an image extension and three arbitrary bytes in a
			// stream must each raise ImageXException.
			Assert.Throws<ImageXException>(() => ImageX.FromFile(Ix, PathOf("missing.png")));
			Assert.Throws<ImageXException>(() => ImageX.FromFile(Ix, PathOf("text.png")));
			Assert.Throws<ImageXException>(() => ImageX.FromStream(Ix, new MemoryStream(new byte[] { 1, 2, 3 })));
		}

		[Fact]
		public void FromStreamLoadsLikeFromFile()
		{
			byte[] file = File.ReadAllBytes(SaveHalves(ImageXFormat.Tif, PixelFormat.Format4bppIndexed));

			// Each overload gets its own MemoryStream, so the read position left by one load
			// cannot affect the next.
			foreach (ImageX image in new[] { ImageX.FromStream(Ix, new MemoryStream(file)), ImageX.FromStream(Ix, new MemoryStream(file), 0),
				ImageX.FromStream(Ix, new MemoryStream(file), new LoadOptions()), ImageX.FromStream(Ix, new MemoryStream(file), 0, new LoadOptions()) })
			{
				AssertHalves(image, 4, Left, Right);
				image.Dispose();
			}
		}

		[Fact]
		public void QueriesGiveSizeDepthAndResolutionWithoutLoading()
		{
			string file = SaveHalves(ImageXFormat.Png, PixelFormat.Format8bppIndexed);
			byte[] bytes = File.ReadAllBytes(file);

			// The query calls return only an ImageXData for page 0 of a file, stream or byte
			// buffer, yet still report the PNG's size, depth and 150 by 120 dpi.
			foreach (ImageXData data in new[] { ImageX.QueryFile(Ix, file), ImageX.QueryFile(Ix, file, 0, new LoadOptions()),
				ImageX.QueryFromStream(Ix, new MemoryStream(bytes), 0), ImageX.QueryBuffer(Ix, bytes, 0) })
			{
				Assert.Equal(new Size(37, 6), new Size(data.Width, data.Height));
				Assert.Equal(8, data.BitsPerPixel);
				Assert.Equal(150, data.Resolution.Dimensions.Width, 1);
				Assert.Equal(120, data.Resolution.Dimensions.Height, 1);
			}
		}

		[Theory]
		[InlineData(1)]
		[InlineData(4)]
		[InlineData(8)]
		[InlineData(24)]
		[InlineData(32)]
		public void CreatedImagesHaveTheAskedSizeDepthColourAndResolution(int bitsPerPixel)
		{
			using (ImageX plain = new ImageX(Ix, 5, 3, bitsPerPixel, Color.Teal))
			using (ImageX resolved = new ImageX(Ix, 5, 3, bitsPerPixel, Color.Teal, new Resolution(72, 36, GraphicsUnit.Inch), false))
			{
				// With no Resolution given, a new image reports 100 by 100.
				Assert.Equal(new SizeF(100, 100), plain.Resolution.Dimensions);
				Assert.Equal(new SizeF(72, 36), resolved.Resolution.Dimensions);
				foreach (ImageX image in new[] { plain, resolved })
				{
					Assert.Equal(new Size(5, 3), new Size(image.ImageXData.Width, image.ImageXData.Height));
					Assert.Equal(bitsPerPixel, image.ImageXData.BitsPerPixel);
					using (Bitmap bitmap = image.ToBitmap(false))
					{
						// Every pixel must hold the fill colour at every depth, including 1 and 4
						// bits, where several pixels share a byte.
						for (int x = 0; x < 5; x++)
							for (int y = 0; y < 3; y++)
								Near(Color.Teal, bitmap.GetPixel(x, y));
					}
				}
			}
		}

		[Fact]
		public void CopyIsIndependentWithTheSamePixelsResolutionAndMetadata()
		{
			using (ImageX image = new ImageX(Ix, 4, 4, 24, Color.Red, new Resolution(50, 60, GraphicsUnit.Inch), false))
			{
				image.AddJpegComment(0, "kept");
				// The copy is taken before the original is cleared and given a new resolution;
				// neither change may reach the copy.
				using (ImageX copy = image.Copy())
				{
					using (Graphics graphics = image.GetGraphics())
					{
						graphics.Clear(Color.Blue);
					}
					image.ReleaseGraphics();
					image.Resolution.Dimensions = new SizeF(10, 10);

					Assert.Equal(new SizeF(50, 60), copy.Resolution.Dimensions);
					Near(Color.Red, copy.ToBitmap(false).GetPixel(2, 2));
					Assert.Equal("kept", copy.ReturnJpegComment(0));
				}
			}
		}

		[Theory]
		[InlineData(PixelFormat.Format1bppIndexed, 1)]
		[InlineData(PixelFormat.Format4bppIndexed, 4)]
		[InlineData(PixelFormat.Format8bppIndexed, 8)]
		[InlineData(PixelFormat.Format24bppRgb, 24)]
		[InlineData(PixelFormat.Format32bppArgb, 32)]
		[InlineData(PixelFormat.Format32bppRgb, 32)]
		public void ConversionsToAndFromBitmapsHbitmapsAndDibsKeepTheImage(PixelFormat format, int bitsPerPixel)
		{
			using (Bitmap bitmap = Halves(37, 6, format, Left, Right))
			using (ImageX image = ImageX.FromBitmap(Ix, bitmap))
			{
				AssertHalves(image, bitsPerPixel, Left, Right);

				// ToBitmap, and so AssertHalves, made the resolution 150 by 150.
				IntPtr hbitmap = image.ToHbitmap(false);
				using (ImageX fromHbitmap = ImageX.FromHbitmap(Ix, hbitmap))
				{
					// Because of that, images made from the HBITMAP and the DIB are expected at
					// 150 by 150.
					AssertHalves(fromHbitmap, bitsPerPixel, Left, Right, 0, 150, 150);
				}
				// The HBITMAP stays the caller's and is released only after FromHbitmap has made
				// its own image from it.
				ImageX.DisposeHbitmap(hbitmap);
				using (ImageX fromHdib = ImageX.FromHdib(Ix, image.ToHdib(false), true))
				{
					AssertHalves(fromHdib, bitsPerPixel, Left, Right, 0, 150, 150);
				}

				// ToBitmap(true) hands over the image's pixels: afterwards the image's width is 0
				// and further conversion throws.
				using (Bitmap released = image.ToBitmap(true))
				{
					Assert.Equal(new Size(37, 6), released.Size);
				}
				Assert.Equal(0, image.ImageXData.Width);
				Assert.Throws<ImageXException>(() => image.ToHbitmap(false));
			}
			// Under Mono a new bitmap has no resolution.
			using (Bitmap plain = new Bitmap(3, 2, format))
			using (ImageX image = ImageX.FromBitmap(Ix, plain))
			{
				// Only the depth is checked, since such a bitmap has no resolution to compare.
				Assert.Equal(bitsPerPixel, image.ImageXData.BitsPerPixel);
			}
		}

		[Fact]
		public void DrawingThroughGraphicsChangesThePixelsAndKeepsTheResolution()
		{
			using (ImageX image = new ImageX(Ix, 6, 6, 8, Color.White, new Resolution(300, 200, GraphicsUnit.Inch), false))
			{
				using (Graphics graphics = image.GetGraphics())
				{
					// Columns 0 to 2 turn black and 3 to 5 stay white, so (1,1) and (4,1) sample
					// one of each.
					graphics.FillRectangle(Brushes.Black, 0, 0, 3, 6);
					// A second GetGraphics while one is outstanding throws.
					Assert.Throws<ImageXException>(() => image.GetGraphics());
				}
				image.ReleaseGraphics();

				Assert.Equal(new SizeF(300, 200), image.Resolution.Dimensions);
				Near(Color.Black, image.ToBitmap(false).GetPixel(1, 1));
				Near(Color.White, image.ToBitmap(false).GetPixel(4, 1));

				image.Resolution.Dimensions = new SizeF(300, 200);
				image.GetGraphics().Clear(Color.Black);
				// ReleaseGraphics(false) drops what was drawn: the Clear to black never reaches
				// the pixels, and the resolution is unchanged.
				image.ReleaseGraphics(false);
				Assert.Equal(new SizeF(300, 200), image.Resolution.Dimensions);
				Near(Color.White, image.ToBitmap(false).GetPixel(4, 1));
				// With no graphics outstanding, releasing again throws.
				Assert.Throws<ImageXException>(() => image.ReleaseGraphics());
			}
		}

		[Fact]
		public void SavesInEveryFormatToFilesAndStreams()
		{
			using (Bitmap bitmap = Halves(37, 6, PixelFormat.Format24bppRgb, Left, Right))
			using (ImageX image = ImageX.FromBitmap(Ix, bitmap))
			{
				foreach (ImageXFormat format in Enum.GetValues(typeof(ImageXFormat)))
				{
					// JPEG is lossy and GIF reduces the colours to a palette, so both get a
					// tolerance of 12 per channel.
					bool lossless = format != ImageXFormat.Jpeg && format != ImageXFormat.Gif;
					int tolerance = lossless ? 0 : 12;
					// Each format is written three ways, to a file, to a stream by format and to a
					// stream by SaveOptions, and all three are read back.
					image.Save(PathOf(format + ".out"), new SaveOptions { Format = format });
					MemoryStream byFormat = new MemoryStream();
					image.SaveStream(byFormat, format);
					MemoryStream byOptions = new MemoryStream();
					image.SaveStream(byOptions, new SaveOptions { Format = format });

					foreach (ImageX saved in new[] { ImageX.FromFile(Ix, PathOf(format + ".out")), ImageX.FromStream(Ix, new MemoryStream(byFormat.ToArray())), ImageX.FromStream(Ix, new MemoryStream(byOptions.ToArray())) })
					{
						// The depth is taken from the saved image itself, since formats may store
						// a different one. GIF passes 0 to skip the resolution checks.
						AssertHalves(saved, saved.ImageXData.BitsPerPixel, Left, Right, tolerance, (format == ImageXFormat.Gif) ? 0 : 150);
						saved.Dispose();
					}
				}

				// With no SaveOptions the .png extension is not used: the file starts with 'B', as
				// a BMP file does.
				image.Save(PathOf("plain.png"));
				Assert.Equal((byte)'B', File.ReadAllBytes(PathOf("plain.png"))[0]);
				// The save fails with ImageXException because the subfolder does not exist.
				Assert.Throws<ImageXException>(() => image.Save(PathOf("missing/a.png")));
			}
		}

		[Theory]
		[InlineData(1)]
		[InlineData(4)]
		[InlineData(8)]
		public void PaletteEntriesReadBackAndShowInTheBitmap(int bitsPerPixel)
		{
			using (ImageX image = new ImageX(Ix, 4, 4, bitsPerPixel, Color.Black))
			{
				ColorPalette palette = image.Palette;
				// An indexed palette has 2 to the power of the depth entries: 2, 16 or 256.
				Assert.Equal(1 << bitsPerPixel, palette.Entries.Length);
				palette.Entries[0] = Color.Orange;
				image.Palette = palette;

				Near(Color.Orange, image.Palette.Entries[0]);
				// Pixel (3,3) turning orange shows that the black fill uses entry 0.
				Near(Color.Orange, image.ToBitmap(false).GetPixel(3, 3));
				Assert.Equal(1 << bitsPerPixel, ImageX.CreateColorPalette(bitsPerPixel).Entries.Length);
			}
			Assert.Equal(16, ImageX.CreateColorPalette(PixelFormat.Format4bppIndexed).Entries.Length);
			using (ImageX rgb = new ImageX(Ix, 4, 4, 24, Color.Black))
			{
				// A 24-bit image has no palette, so reading one throws.
				Assert.Throws<ImageXException>(() => rgb.Palette);
			}
		}

		[Fact]
		public void ResolutionConvertsBetweenUnitsAndIsTheOneASaveWrites()
		{
			using (ImageX image = new ImageX(Ix, 4, 4, 24, Color.Black))
			{
				// 254 and 127 dots per inch are exactly 10 and 5 per millimetre, since an inch is
				// 25.4 mm.
				image.Resolution.Dimensions = new SizeF(254, 127);
				Assert.Equal(254, image.HorizontalResolution());
				Assert.Equal(127, image.VerticalResolution());
				Assert.Equal(GraphicsUnit.Inch, image.ResolutionUnits());

				// Changing Units converts Dimensions to the new unit rather than relabelling the
				// same numbers.
				image.Resolution.Units = GraphicsUnit.Millimeter;
				Assert.Equal(10, image.Resolution.Dimensions.Width, 3);
				Assert.Equal(5, image.VerticalResolution(), 3);

				foreach (ImageXFormat format in new[] { ImageXFormat.Bmp, ImageXFormat.Png, ImageXFormat.Jpeg, ImageXFormat.Tif })
				{
					// The file has no extension, so loading must tell the format from the content;
					// each save overwrites the previous one.
					image.Save(PathOf("r"), new SaveOptions { Format = format });
					using (ImageX saved = ImageX.FromFile(Ix, PathOf("r")))
					{
						// The loaded image is switched to millimetres, so each format's stored
						// resolution is compared as 10 by 5 within 0.1.
						saved.Resolution.Units = GraphicsUnit.Millimeter;
						Assert.Equal(10, saved.HorizontalResolution(), 1);
						Assert.Equal(5, saved.VerticalResolution(), 1);
					}
				}
			}
		}

		[Fact]
		public void UndoRestoresThePreviousImage()
		{
			using (ImageX image = new ImageX(Ix, 4, 4, 8, Color.Green))
			{
				image.UndoEnabled = true;
				image.AutoInvalidate = false;
				Assert.True(image.UndoEnabled);
				Assert.False(image.AutoInvalidate);

				image.GetGraphics().Clear(Color.Yellow);
				image.ReleaseGraphics();
				Near(Color.Yellow, image.ToBitmap(false).GetPixel(0, 0));
				// Undo puts back the green pixels from before the drawing.
				image.Undo();
				Near(Color.Green, image.ToBitmap(false).GetPixel(0, 0));

				ColorPalette palette = image.Palette;
				palette.Entries[0] = Color.Red;
				palette.Entries[1] = Color.Blue;
				image.Palette = palette;
				// The palette change is undone too, so pixel (0,0) is green again.
				image.Undo();
				Near(Color.Green, image.ToBitmap(false).GetPixel(0, 0));

				image.Cancel();
			}
		}

		[Fact]
		public void LoadsAndSavesRaiseProgressInStepsAndStatusEventsForHandlersAndStopWhenCancelled()
		{
			List<string> events = new List<string>();
			// The handler is kept in a variable so that it can be removed later with -=.
			ImagXpress.ProgressEventHandler progress = (sender, e) => events.Add("progress " + e.PercentDone + " " + e.IsComplete);
			Ix.ProgressEvent += progress;
			Ix.ImageStatusEvent += (sender, e) => events.Add(e.Loaded ? "loaded" : e.Saved ? "saved" : "?");
			// ProgressPercent 30 reports progress at 30, 60 and 90 percent and then a final 100
			// marked complete: the four steps below.
			Ix.ProgressPercent = 30;
			string[] steps = { "progress 30 False", "progress 60 False", "progress 90 False", "progress 100 True" };

			string file = SaveHalves(ImageXFormat.Png, PixelFormat.Format24bppRgb);
			// An operation's progress steps come before its status event.
			Assert.Equal(steps.Concat(new[] { "saved" }), events);
			events.Clear();
			ImageX.FromFile(Ix, file).Dispose();
			Assert.Equal(steps.Concat(new[] { "loaded" }), events);

			events.Clear();
			Ix.ProgressEvent -= progress;
			ImageX.FromFile(Ix, file).Dispose();
			// With the progress handler removed, only the status event is recorded.
			Assert.Equal(new[] { "loaded" }, events);

			// A handler that cancels at 60 percent stops a load, which leaves the image as it was,
			// and a save, which writes no file.
			Ix.ProgressEvent += progress;
			// CadFileOpen opens the PNG, and CadFileView then loads its pixels, raising progress
			// as it does.
			using (ImageX image = ImageX.CadFileOpen(Ix, file))
			{
				Ix.ProgressEvent += (sender, e) => { if (e.PercentDone == 60) { image.Cancel(); } };
				events.Clear();
				// The view is cancelled when 60 is reported, so only the first two steps arrive,
				// the call throws and the image keeps width 0.
				Assert.Throws<ImageXException>(() => image.CadFileView());
				Assert.Equal(steps.Take(2), events);
				Assert.Equal(0, image.ImageXData.Width);

				// At ProgressPercent 100 only the final 100 is reported, so the cancelling
				// handler, still attached, never sees 60 and the view completes.
				Ix.ProgressPercent = 100;
				image.CadFileView();
				Ix.ProgressPercent = 30;
				events.Clear();
				// Back at 30, the same handler cancels the save at 60: the call throws and no file
				// is written.
				Assert.Throws<ImageXException>(() => image.Save(PathOf("cancelled.bmp")));
				Assert.Equal(steps.Take(2), events);
				Assert.False(File.Exists(PathOf("cancelled.bmp")));
			}
		}

		[Fact]
		public void DisposeReleasesTheImageAndMayBeRepeatedOrComeAfterTheWorkspace()
		{
			ImageX image = new ImageX(Ix, 2, 2, 24, Color.Black);
			image.Dispose();
			// A second Dispose is allowed, but using the image afterwards throws.
			image.Dispose();
			Assert.Throws<ImageXException>(() => image.PageCount);

			ImagXpress workspace = new ImagXpress();
			ImageX orphan = new ImageX(workspace, 2, 2, 24, Color.Black);
			// The workspace may be disposed first; the orphaned image still disposes without
			// throwing.
			workspace.Dispose();
			orphan.Dispose();
		}
	}
}
