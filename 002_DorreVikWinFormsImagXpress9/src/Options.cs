using System;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// Options used when an image is loaded.
	/// </summary>
	public class LoadOptions
	{
		internal LoadOptionsData _data;
		private FormatOptions _internet;
		private FormatOptions _jpeg;
		private FormatOptions _metafile;
		private FormatOptions _pdf;
		private FormatOptions _pic;
		private FormatOptions _raw;
		private FormatOptions _tiff;
		private FormatOptions _jbig2;
		private CadOptions _cad;
		private FormatOptions _hdPhoto;

		/// <summary>
		/// Creates load options with the defaults.
		/// </summary>
		public LoadOptions()
		{
			_internet = new FormatOptions();
			_jpeg = new FormatOptions();
			_metafile = new FormatOptions();
			_pdf = new FormatOptions();
			_pic = new FormatOptions();
			_raw = new FormatOptions();
			_tiff = new FormatOptions();
			_jbig2 = new FormatOptions();
			_cad = new CadOptions();
			_hdPhoto = new FormatOptions();
		}

		/// <summary>
		/// Copies the options into the data handed to the engine. These options hold nothing
		/// beyond that data.
		/// </summary>
		internal void Update()
		{
		}

		/// <summary>
		/// Options for images read over the internet.
		/// </summary>
		public FormatOptions Internet
		{
			get
			{
				return _internet;
			}
		}

		/// <summary>
		/// Options for JPEG images.
		/// </summary>
		public FormatOptions Jpeg
		{
			get
			{
				return _jpeg;
			}
		}

		/// <summary>
		/// Options for metafiles.
		/// </summary>
		public FormatOptions Metafile
		{
			get
			{
				return _metafile;
			}
		}

		/// <summary>
		/// Options for PDF documents.
		/// </summary>
		public FormatOptions Pdf
		{
			get
			{
				return _pdf;
			}
		}

		/// <summary>
		/// Options for PIC images.
		/// </summary>
		public FormatOptions Pic
		{
			get
			{
				return _pic;
			}
		}

		/// <summary>
		/// Options for raw images.
		/// </summary>
		public FormatOptions Raw
		{
			get
			{
				return _raw;
			}
		}

		/// <summary>
		/// Options for TIFF images.
		/// </summary>
		public FormatOptions Tiff
		{
			get
			{
				return _tiff;
			}
		}

		/// <summary>
		/// Options for JBIG2 images.
		/// </summary>
		public FormatOptions Jbig2
		{
			get
			{
				return _jbig2;
			}
		}

		/// <summary>
		/// Options for CAD files.
		/// </summary>
		public CadOptions Cad
		{
			get
			{
				return _cad;
			}
		}

		/// <summary>
		/// Options for HD Photo images.
		/// </summary>
		public FormatOptions HdPhoto
		{
			get
			{
				return _hdPhoto;
			}
		}
	}

	/// <summary>
	/// Options used when an image is saved.
	/// </summary>
	public class SaveOptions
	{
		internal SaveOptionsData _data;
		private ImageXFormat _format;
		private FormatOptions _internet;
		private SaveOptionsAnnotations _annotations;
		private FormatOptions _exif;
		private FormatOptions _gif;
		private FormatOptions _jls;
		private FormatOptions _jp2;
		private FormatOptions _jpeg;
		private FormatOptions _ljp;
		private FormatOptions _pdf;
		private FormatOptions _png;
		private FormatOptions _portable;
		private FormatOptions _tiff;
		private FormatOptions _wsq;
		private FormatOptions _jbig2;
		private FormatOptions _pic;
		private FormatOptions _dcx;
		private FormatOptions _icon;
		private FormatOptions _hdp;

		/// <summary>
		/// Creates save options with the defaults; the format is BMP.
		/// </summary>
		public SaveOptions()
		{
			_internet = new FormatOptions();
			_annotations = new SaveOptionsAnnotations();
			_exif = new FormatOptions();
			_gif = new FormatOptions();
			_jls = new FormatOptions();
			_jp2 = new FormatOptions();
			_jpeg = new FormatOptions();
			_ljp = new FormatOptions();
			_pdf = new FormatOptions();
			_png = new FormatOptions();
			_portable = new FormatOptions();
			_tiff = new FormatOptions();
			_wsq = new FormatOptions();
			_jbig2 = new FormatOptions();
			_pic = new FormatOptions();
			_dcx = new FormatOptions();
			_icon = new FormatOptions();
			_hdp = new FormatOptions();
		}

		/// <summary>
		/// The format the image is saved in.
		/// </summary>
		public ImageXFormat Format
		{
			get
			{
				return _format;
			}
			set
			{
				_format = value;
			}
		}

		/// <summary>
		/// Copies the options into the data handed to the engine, keeping the buffer fields that a
		/// save to a stream sets.
		/// </summary>
		internal void Update()
		{
			_data.format = Format;
		}

		/// <summary>
		/// Options for images written over the internet.
		/// </summary>
		public FormatOptions Internet
		{
			get
			{
				return _internet;
			}
		}

		/// <summary>
		/// Options for the annotations saved with the image.
		/// </summary>
		public SaveOptionsAnnotations Annotations
		{
			get
			{
				return _annotations;
			}
		}

		/// <summary>
		/// Options for EXIF images.
		/// </summary>
		public FormatOptions Exif
		{
			get
			{
				return _exif;
			}
		}

		/// <summary>
		/// Options for GIF images.
		/// </summary>
		public FormatOptions Gif
		{
			get
			{
				return _gif;
			}
		}

		/// <summary>
		/// Options for JPEG-LS images.
		/// </summary>
		public FormatOptions Jls
		{
			get
			{
				return _jls;
			}
		}

		/// <summary>
		/// Options for JPEG 2000 images.
		/// </summary>
		public FormatOptions Jp2
		{
			get
			{
				return _jp2;
			}
		}

		/// <summary>
		/// Options for JPEG images.
		/// </summary>
		public FormatOptions Jpeg
		{
			get
			{
				return _jpeg;
			}
		}

		/// <summary>
		/// Options for lossless JPEG images.
		/// </summary>
		public FormatOptions Ljp
		{
			get
			{
				return _ljp;
			}
		}

		/// <summary>
		/// Options for PDF documents.
		/// </summary>
		public FormatOptions Pdf
		{
			get
			{
				return _pdf;
			}
		}

		/// <summary>
		/// Options for PNG images.
		/// </summary>
		public FormatOptions Png
		{
			get
			{
				return _png;
			}
		}

		/// <summary>
		/// Options for portable bitmaps.
		/// </summary>
		public FormatOptions Portable
		{
			get
			{
				return _portable;
			}
		}

		/// <summary>
		/// Options for TIFF images.
		/// </summary>
		public FormatOptions Tiff
		{
			get
			{
				return _tiff;
			}
		}

		/// <summary>
		/// Options for WSQ images.
		/// </summary>
		public FormatOptions Wsq
		{
			get
			{
				return _wsq;
			}
		}

		/// <summary>
		/// Options for JBIG2 images.
		/// </summary>
		public FormatOptions Jbig2
		{
			get
			{
				return _jbig2;
			}
		}

		/// <summary>
		/// Options for PIC images.
		/// </summary>
		public FormatOptions Pic
		{
			get
			{
				return _pic;
			}
		}

		/// <summary>
		/// Options for DCX images.
		/// </summary>
		public FormatOptions Dcx
		{
			get
			{
				return _dcx;
			}
		}

		/// <summary>
		/// Options for icons.
		/// </summary>
		public FormatOptions Icon
		{
			get
			{
				return _icon;
			}
		}

		/// <summary>
		/// Options for HD Photo images.
		/// </summary>
		public FormatOptions Hdp
		{
			get
			{
				return _hdp;
			}
		}
	}

	/// <summary>
	/// The annotation options of a save.
	/// </summary>
	public class SaveOptionsAnnotations
	{
		internal FormatOptionsData _data;
		private ImageXView _view;

		/// <summary>
		/// The view whose annotations are saved with the image.
		/// </summary>
		public ImageXView View
		{
			get
			{
				return _view;
			}
			set
			{
				_view = value;
			}
		}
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
		/// Frees the CAD data the engine handed back with a load, open or view; the engine
		/// stand-in hands back none.
		/// </summary>
		internal void CloseCadDataHandle()
		{
		}
	}

	/// <summary>
	/// The formats an image can be saved in.
	/// </summary>
	public enum ImageXFormat
	{
		/// <summary>
		/// Windows bitmap.
		/// </summary>
		Bmp = 0,
		/// <summary>
		/// JPEG.
		/// </summary>
		Jpeg,
		/// <summary>
		/// TIFF.
		/// </summary>
		Tif,
		/// <summary>
		/// PNG.
		/// </summary>
		Png,
		/// <summary>
		/// GIF.
		/// </summary>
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
	}
}
