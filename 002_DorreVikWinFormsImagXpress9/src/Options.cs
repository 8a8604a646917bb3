using System;
using System.Runtime.InteropServices;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// Options used when an image is loaded.
	/// </summary>
	public class LoadOptions
	{
		internal LoadOptionsData _data;

		/// <summary>Creates load options with the defaults.</summary>
		public LoadOptions()
		{
			Internet = new FormatOptions();
			Jpeg = new FormatOptions();
			Metafile = new FormatOptions();
			Pdf = new FormatOptions();
			Pic = new FormatOptions();
			Raw = new FormatOptions();
			Tiff = new FormatOptions();
			Jbig2 = new FormatOptions();
			Cad = new CadOptions();
			HdPhoto = new FormatOptions();
		}

		/// <summary>
		/// Copies the options into the data handed to the engine. These options hold nothing
		/// beyond that data.
		/// </summary>
		internal void Update()
		{
		}

		/// <summary>Options for images read over the internet.</summary>
		public FormatOptions Internet { get; private set; }
		/// <summary>Options for JPEG images.</summary>
		public FormatOptions Jpeg { get; private set; }
		/// <summary>Options for metafiles.</summary>
		public FormatOptions Metafile { get; private set; }
		/// <summary>Options for PDF documents.</summary>
		public FormatOptions Pdf { get; private set; }
		/// <summary>Options for PIC images.</summary>
		public FormatOptions Pic { get; private set; }
		/// <summary>Options for raw images.</summary>
		public FormatOptions Raw { get; private set; }
		/// <summary>Options for TIFF images.</summary>
		public FormatOptions Tiff { get; private set; }
		/// <summary>Options for JBIG2 images.</summary>
		public FormatOptions Jbig2 { get; private set; }
		/// <summary>Options for CAD files.</summary>
		public CadOptions Cad { get; private set; }
		/// <summary>Options for HD Photo images.</summary>
		public FormatOptions HdPhoto { get; private set; }
	}

	/// <summary>
	/// Options used when an image is saved.
	/// </summary>
	public class SaveOptions
	{
		internal SaveOptionsData _data;

		/// <summary>Creates save options with the defaults; the format is BMP.</summary>
		public SaveOptions()
		{
			Internet = new FormatOptions();
			Annotations = new SaveOptionsAnnotations();
			Exif = new FormatOptions();
			Gif = new FormatOptions();
			Jls = new FormatOptions();
			Jp2 = new FormatOptions();
			Jpeg = new FormatOptions();
			Ljp = new FormatOptions();
			Pdf = new FormatOptions();
			Png = new FormatOptions();
			Portable = new FormatOptions();
			Tiff = new FormatOptions();
			Wsq = new FormatOptions();
			Jbig2 = new FormatOptions();
			Pic = new FormatOptions();
			Dcx = new FormatOptions();
			Icon = new FormatOptions();
			Hdp = new FormatOptions();
		}

		/// <summary>The format the image is saved in.</summary>
		public ImageXFormat Format { get; set; }

		/// <summary>
		/// Copies the options into the data handed to the engine, keeping the buffer fields that a
		/// save to a stream sets.
		/// </summary>
		internal void Update()
		{
			_data.format = Format;
		}

		/// <summary>Options for images written over the internet.</summary>
		public FormatOptions Internet { get; private set; }
		/// <summary>Options for the annotations saved with the image.</summary>
		public SaveOptionsAnnotations Annotations { get; private set; }
		/// <summary>Options for EXIF images.</summary>
		public FormatOptions Exif { get; private set; }
		/// <summary>Options for GIF images.</summary>
		public FormatOptions Gif { get; private set; }
		/// <summary>Options for JPEG-LS images.</summary>
		public FormatOptions Jls { get; private set; }
		/// <summary>Options for JPEG 2000 images.</summary>
		public FormatOptions Jp2 { get; private set; }
		/// <summary>Options for JPEG images.</summary>
		public FormatOptions Jpeg { get; private set; }
		/// <summary>Options for lossless JPEG images.</summary>
		public FormatOptions Ljp { get; private set; }
		/// <summary>Options for PDF documents.</summary>
		public FormatOptions Pdf { get; private set; }
		/// <summary>Options for PNG images.</summary>
		public FormatOptions Png { get; private set; }
		/// <summary>Options for portable bitmaps.</summary>
		public FormatOptions Portable { get; private set; }
		/// <summary>Options for TIFF images.</summary>
		public FormatOptions Tiff { get; private set; }
		/// <summary>Options for WSQ images.</summary>
		public FormatOptions Wsq { get; private set; }
		/// <summary>Options for JBIG2 images.</summary>
		public FormatOptions Jbig2 { get; private set; }
		/// <summary>Options for PIC images.</summary>
		public FormatOptions Pic { get; private set; }
		/// <summary>Options for DCX images.</summary>
		public FormatOptions Dcx { get; private set; }
		/// <summary>Options for icons.</summary>
		public FormatOptions Icon { get; private set; }
		/// <summary>Options for HD Photo images.</summary>
		public FormatOptions Hdp { get; private set; }
	}

	/// <summary>
	/// The annotation options of a save.
	/// </summary>
	public class SaveOptionsAnnotations
	{
		internal FormatOptionsData _data;

		/// <summary>The view whose annotations are saved with the image.</summary>
		public ImageXView View { get; set; }
	}

	/// <summary>
	/// The options of one image format.
	/// </summary>
	public class FormatOptions
	{
		internal FormatOptionsData _data;
	}

	/// <summary>
	/// The options of CAD files.
	/// </summary>
	public class CadOptions
	{
		internal CadOptionsData _data;

		/// <summary>
		/// Frees the CAD data the engine handed back with a load, open or view.
		/// </summary>
		internal void CloseCadDataHandle()
		{
			if (_data.dataHandle != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_data.dataHandle);
				_data.dataHandle = IntPtr.Zero;
			}
		}
	}

	/// <summary>
	/// The formats an image can be saved in.
	/// </summary>
	public enum ImageXFormat
	{
		/// <summary>Windows bitmap.</summary>
		Bmp = 0,
		/// <summary>JPEG.</summary>
		Jpeg,
		/// <summary>TIFF.</summary>
		Tif,
		/// <summary>PNG.</summary>
		Png,
		/// <summary>GIF.</summary>
		Gif,
	}

	internal struct LoadOptionsData
	{
	}

	internal struct SaveOptionsData
	{
		internal ImageXFormat format;
		internal bool saveToBuffer;
		internal IntPtr bufferHandle;
	}

	internal struct FormatOptionsData
	{
	}

	internal struct CadOptionsData
	{
		internal IntPtr dataHandle;
	}
}
