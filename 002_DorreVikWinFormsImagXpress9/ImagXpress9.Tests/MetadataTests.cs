/*
 * Tests cover a TIFF file's pages and tags, JPEG comments, IPTC data sets, CALS tags and CAD
 * files. The multi-page TIFF files are written directly with the LibTiff library by WriteTiff, so
 * they do not come from the library under test. Pages are told apart by width and colour, which
 * AssertPage checks after loading a page by number. Metadata is written through the static tag and
 * metadata calls and read back, and most tests also check that the page's pixels and the page
 * count survive.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using BitMiracle.LibTiff.Classic;
using Xunit;

#pragma warning disable 618 // GetTags and SetTags are obsolete, and still part of the library.

namespace DorreVik.WinForms.ImagXpress9.Tests
{
	public class MetadataTests : ImagingTest
	{
		/// <summary>
		/// Writes a TIFF file with one page per color; page i is 4 + i pixels wide and 3 high and
		/// names its writer in the Software tag and, as ImageMagick does, its number in PageNumber.
		/// </summary>
		string WriteTiff(string name, params Color[] pages)
		{
			using (Tiff tiff = Tiff.Open(PathOf(name), "w"))
			{
				// Each page's fields are set afresh, and WriteDirectory ends the page, so the next
				// SetField calls describe the following page.
				for (int page = 0; page < pages.Length; page++)
				{
					int width = 4 + page;
					tiff.SetField(TiffTag.IMAGEWIDTH, width);
					tiff.SetField(TiffTag.IMAGELENGTH, 3);
					tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
					tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
					tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
					tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
					tiff.SetField(TiffTag.SOFTWARE, "helper");
					tiff.SetField(TiffTag.PAGENUMBER, page, pages.Length);
					// Each row repeats the page's R, G and B bytes once per pixel; page 0, 4
					// pixels wide, gives 12 bytes.
					byte[] row = Enumerable.Range(0, width).SelectMany(x => new[] { pages[page].R, pages[page].G, pages[page].B }).ToArray();
					for (int y = 0; y < 3; y++)
					{
						tiff.WriteScanline(row, y);
					}
					tiff.WriteDirectory();
				}
			}
			return PathOf(name);
		}

		/// <summary>
		/// Pixel (1,1) lies inside every page WriteTiff writes, since each is at least 4 by 3.
		/// </summary>
		void AssertPage(string file, int page, int width, Color color)
		{
			using (ImageX image = ImageX.FromFile(Ix, file, page))
			{
				Assert.Equal(width, image.ImageXData.Width);
				Near(color, image.ToBitmap(false).GetPixel(1, 1));
			}
		}

		/// <summary>
		/// Returns null when no tag has that number.
		/// </summary>
		static ImageXTag Find(ImageXTagCollection tags, int number) => tags.Cast<ImageXTag>().FirstOrDefault(tag => tag.TagNumber == number);

		[Fact]
		public void PagesAreCountedAndLoadedByNumber()
		{
			string file = WriteTiff("pages.tif", Color.Red, Color.Lime, Color.Blue);

			Assert.Equal(3, ImageX.NumPages(Ix, file));
			// Loading page 2 gives the third page, 6 pixels wide; setting Page to 1 then switches
			// the same image to the 5-pixel lime page.
			using (ImageX image = ImageX.FromFile(Ix, file, 2))
			{
				Assert.Equal(3, image.PageCount);
				Assert.Equal(6, image.ImageXData.Width);
				image.Page = 1;
				Assert.Equal(5, image.ImageXData.Width);
				Near(Color.Lime, image.ToBitmap(false).GetPixel(0, 0));
			}
			using (ImageX streamed = ImageX.FromStream(Ix, new MemoryStream(File.ReadAllBytes(file)), 2))
			{
				// A stream load keeps the requested page number in Page.
				Assert.Equal(2, streamed.Page);
			}
		}

		[Fact]
		public void PagesAreDeletedInsertedAndCompacted()
		{
			string file = WriteTiff("pages.tif", Color.Red, Color.Lime, Color.Blue);
			using (ImageX yellow = new ImageX(Ix, 9, 3, 24, Color.Yellow))
			{
				yellow.Save(PathOf("yellow.bmp"));
			}

			// Deleting page 1 leaves red and blue. Inserting the 9-pixel yellow BMP at 1 gives
			// red, yellow and blue, and CompactFile writes the same pages to a second file.
			ImageX.DeletePage(Ix, file, 1);
			ImageX.InsertPage(Ix, PathOf("yellow.bmp"), file, 1);
			ImageX.CompactFile(Ix, file, PathOf("compact.tif"));

			foreach (string result in new[] { file, PathOf("compact.tif") })
			{
				Assert.Equal(3, ImageX.NumPages(Ix, result));
				AssertPage(result, 0, 4, Color.Red);
				AssertPage(result, 1, 9, Color.Yellow);
				AssertPage(result, 2, 6, Color.Blue);
			}
			// The three pages are numbered 0 to 2, so deleting page 3 throws, and so does
			// inserting at 4.
			Assert.Throws<ImageXException>(() => ImageX.DeletePage(Ix, file, 3));
			Assert.Throws<ImageXException>(() => ImageX.InsertPage(Ix, PathOf("yellow.bmp"), file, 4));

			byte[] single = File.ReadAllBytes(WriteTiff("single.tif", Color.Red));
			// A file's only page cannot be deleted, and the failed call leaves the file byte for
			// byte as it was.
			Assert.Throws<ImageXException>(() => ImageX.DeletePage(Ix, PathOf("single.tif"), 0));
			Assert.Equal(single, File.ReadAllBytes(PathOf("single.tif")));
		}

		[Fact]
		public void TagsOfATiffPageAreListedAndWrittenBack()
		{
			string file = WriteTiff("tags.tif", Color.Red, Color.Lime);
			using (ImageX image = ImageX.FromFile(Ix, file))
			{
				// Tag 305 is the TIFF Software tag, and its ASCII bytes include the terminating
				// NUL.
				ImageXTag software = Find(image.Tags, 305);
				Assert.Equal(TagTypes.Ascii, software.TagType);
				Assert.Equal("helper\0", Encoding.ASCII.GetString(software.GetTagBytes()));
				// Tag 256, ImageWidth, holds an array whose first element is page 0's width of 4.
				Assert.Equal(4, Convert.ToInt32(((Array)Find(image.Tags, 256).Data).GetValue(0)));
			}

			// The tags are read from page 1, two are added with numbers in TIFF's private range,
			// and the whole collection is written back to page 1.
			ImageXTagCollection tags = ImageX.GetTags(Ix, file, 1);
			tags.NewAdd(new ImageXTag(65000, 0, new ushort[] { 1, 2, 3 }, TagTypes.Short));
			tags.NewAdd(new ImageXTag(65001, 0, Encoding.ASCII.GetBytes("private\0"), TagTypes.Ascii));
			ImageX.SetTags(Ix, tags, file, 1);

			ImageXTag added = Find(ImageX.GetTags(Ix, file, 1), 65000);
			Assert.Equal(new ushort[] { 1, 2, 3 }, added.GetUInt16Tag());
			Assert.Equal(3, added.TagElementsCount);
			Assert.Equal("private\0", Encoding.ASCII.GetString(Find(ImageX.GetTags(Ix, file, 1), 65001).GetTagBytes()));
			// Page 0 does not get the tags written to page 1.
			Assert.Null(Find(ImageX.GetTags(Ix, file, 0), 65000));
			AssertPage(file, 1, 5, Color.Lime);
			Assert.Equal(2, ImageX.NumPages(Ix, file));

			using (ImageX image = new ImageX(Ix, 3, 3, 8, Color.Gray))
			{
				image.Save(PathOf("plain.bmp"));
				// Setting tags on a BMP file throws.
				Assert.Throws<ImageXException>(() => ImageX.SetTags(Ix, tags, PathOf("plain.bmp"), 0));
				ImageXTagCollection own = new ImageXTagCollection();
				own.NewAdd(new ImageXTag(270, 0, Encoding.ASCII.GetBytes("described\0"), TagTypes.Ascii));
				// Tags assigned to the image are written by a TIFF save; tag 270 is the
				// ImageDescription tag read back from own.tif below.
				image.Tags = own;
				image.Save(PathOf("own.tif"), new SaveOptions { Format = ImageXFormat.Tif });

				// The image's tags are read back from its buffer, where only level 1 now holds one.
				ImageXTagCollection later = new ImageXTagCollection();
				later.NewAdd(new ImageXTag(65000, 1, new ushort[] { 7 }, TagTypes.Short));
				image.Tags = later;
				image.Save(PathOf("later.bmp"));
				Assert.Equal(new ushort[] { 7 }, Find(image.Tags, 65000).GetUInt16Tag());
			}
			Assert.Equal("described\0", Encoding.ASCII.GetString(Find(ImageX.GetTags(Ix, PathOf("own.tif"), 0), 270).GetTagBytes()));
		}

		[Fact]
		public void ReadAllMetaDataAndSaveAllMetaDataRoundTripTags()
		{
			string file = WriteTiff("meta.tif", Color.Red, Color.Lime);
			using (ImageX data = ImageX.ReadAllMetaData(Ix, file, 1))
			{
				ImageXTagCollection tags = data.Tags;
				// A Rational holds a numerator and a denominator as two uint values, so 3 and 4
				// read back as 0.75.
				tags.NewAdd(new ImageXTag(65001, 0, new uint[] { 3, 4 }, TagTypes.Rational));
				data.Tags = tags;
				ImageX.SaveAllMetaData(Ix, data, file, 1);
			}

			using (ImageX again = ImageX.ReadAllMetaData(Ix, file, 1))
			{
				uint[] fraction = Find(again.Tags, 65001).GetUint32Tag();
				Assert.Equal(0.75, fraction[0] / (double)fraction[1], 6);
				// The Software tag that WriteTiff wrote survives the metadata save.
				Assert.NotNull(Find(again.Tags, 305));
			}
			AssertPage(file, 1, 5, Color.Lime);
		}

		[Fact]
		public void JpegCommentsAreKeptInOrderThroughAJpegFile()
		{
			using (ImageX image = new ImageX(Ix, 4, 4, 24, Color.Red))
			{
				// The index is the insert position: "first" goes in at 0 and "third" at 1.
				// "second" at 1 then pushes "third" to 2, and "dropped" at 3 is deleted again,
				// leaving three comments.
				image.AddJpegComment(0, "first");
				image.AddJpegComment(1, "third");
				image.AddJpegComment(1, "second");
				image.AddJpegComment(3, "dropped");
				image.DeleteJpegComment(3);
				// After the delete, index 3 is out of range, so reading it throws.
				Assert.Throws<ImageXException>(() => image.ReturnJpegComment(3));
				image.Save(PathOf("comments.jpg"), new SaveOptions { Format = ImageXFormat.Jpeg });
			}
			using (ImageX loaded = ImageX.FromFile(Ix, PathOf("comments.jpg")))
			{
				Assert.Equal(3, loaded.JpegCommentCount);
				Assert.Equal(new[] { "first", "second", "third" }, Enumerable.Range(0, 3).Select(loaded.ReturnJpegComment));
			}

			MemoryStream elsewhere = new MemoryStream();
			new Bitmap(4, 4).Save(elsewhere, System.Drawing.Imaging.ImageFormat.Jpeg);
			byte[] jpeg = elsewhere.ToArray();
			// A JPEG comment segment: marker FF FE, then a big-endian length of 9, covering its
			// own two bytes and the 7 of "outside".
			byte[] comment = new byte[] { 0xFF, 0xFE, 0, 9 }.Concat(Encoding.ASCII.GetBytes("outside")).ToArray();
			// The segment goes right after the file's first two bytes, the start-of-image marker.
			File.WriteAllBytes(PathOf("outside.jpg"), jpeg.Take(2).Concat(comment).Concat(jpeg.Skip(2)).ToArray());
			using (ImageX loaded = ImageX.FromFile(Ix, PathOf("outside.jpg")))
			{
				Assert.Equal(1, loaded.JpegCommentCount);
				Assert.Equal("outside", loaded.ReturnJpegComment(0));
			}
		}

		[Fact]
		public void IptcDataSetsAreWrittenToAndReadFromATiffPage()
		{
			string file = WriteTiff("iptc.tif", Color.Red);
			using (ImageX data = ImageX.ReadAllMetaData(Ix, file, 0))
			{
				// A page without IPTC data gives null rather than an empty collection.
				Assert.Null(data.IptcDataSet);
				ImageXIptcCollection dataSets = new ImageXIptcCollection();
				// The length 7 is that of "caption".
				dataSets.Add(new ImageXIptcData(2, 120, 7, 0, "caption"));
				dataSets.Add(new ImageXIptcData(1, 90, 2, 0, new byte[] { 0x1B, 0x25 }));
				data.IptcDataSet = dataSets;
				ImageX.SaveAllMetaData(Ix, data, file, 0);
			}

			using (ImageX again = ImageX.ReadAllMetaData(Ix, file, 0))
			{
				ImageXIptcData[] read = again.IptcDataSet.Cast<ImageXIptcData>().ToArray();
				Assert.Equal(2, read.Length);
				Assert.Equal(new object[] { (byte)2, (byte)120, TagTypes.Ascii, 7, "caption" }, new[] { read[0].Record, read[0].DataSet, read[0].DataSetType, read[0].DataSetLength, read[0].DataField });
				// The byte data comes back with the Undefine type and the same bytes.
				Assert.Equal(TagTypes.Undefine, read[1].DataSetType);
				Assert.Equal(new byte[] { 0x1B, 0x25 }, read[1].DataField);
			}
			AssertPage(file, 0, 4, Color.Red);
		}

		[Fact]
		public void CalsTagsAssignedToAnImageReachItsBufferOnSaveOneRecordEach()
		{
			using (ImageX image = new ImageX(Ix, 3, 3, 1, Color.White))
			{
				Assert.Null(image.CalTags);
				ImageCalsCollection tags = new ImageCalsCollection();
				tags.Add(new ImageCalsTag("rtype", "1"));
				tags.Add(new ImageCalsTag("rorient", "000,270"));
				image.CalTags = tags;
				image.Save(PathOf("cals.bmp"));

				// After a save, the tags are read back from the image's buffer in the order they
				// were assigned.
				ImageCalsTag[] read = image.CalTags.Cast<ImageCalsTag>().ToArray();
				Assert.Equal(new[] { "rtype", "rorient" }, read.Select(tag => tag.CalsId));
				Assert.Equal("000,270", read[1].CalsData);

				tags = image.CalTags;
				tags.Add(new ImageCalsTag("rdensty", "200"));
				image.CalTags = tags;
				image.Save(PathOf("cals.bmp"));
				// A second save with one more tag gives three records, with the first two not
				// repeated.
				Assert.Equal(new[] { "rtype", "rorient", "rdensty" }, image.CalTags.Cast<ImageCalsTag>().Select(tag => tag.CalsId));
			}
		}

		[Fact]
		public void CadFilesThatAreRasterImagesOpenViewAndClose()
		{
			using (ImageX image = new ImageX(Ix, 7, 2, 24, Color.Blue))
			{
				image.Save(PathOf("drawing.bmp"));
			}
			// A text file with a .dwg extension opens but has no raster to view.
			File.WriteAllText(PathOf("drawing.dwg"), "no raster");

			using (ImageX cad = ImageX.CadFileOpen(Ix, PathOf("drawing.bmp")))
			{
				cad.CadFileView();
				Assert.Equal(7, cad.ImageXData.Width);
				// After CadFileClose, viewing again throws.
				cad.CadFileClose();
				Assert.Throws<ImageXException>(() => cad.CadFileView());
			}
			using (ImageX cad = ImageX.CadFileOpen(Ix, PathOf("drawing.bmp"), new LoadOptions()))
			{
				cad.CadFileView(new LoadOptions());
				Near(Color.Blue, cad.ToBitmap(false).GetPixel(3, 1));
			}
			// Opening a missing file fails at once, while the non-raster file fails only when
			// viewed.
			Assert.Throws<ImageXException>(() => ImageX.CadFileOpen(Ix, PathOf("missing.dwg")));
			using (ImageX cad = ImageX.CadFileOpen(Ix, PathOf("drawing.dwg")))
			{
				Assert.Throws<ImageXException>(() => cad.CadFileView());
			}
		}
	}
}
