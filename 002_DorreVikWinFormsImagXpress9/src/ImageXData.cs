using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// A horizontal and vertical resolution, in dots per <see cref="Units"/>. The resolution of an
	/// image is read from and written to the image itself.
	/// </summary>
	public class Resolution
	{
		internal ResolutionData _data;
		private IntPtr _record;

		/// <summary>
		/// Creates a resolution of <paramref name="x"/> by <paramref name="y"/> dots per <paramref name="units"/>.
		/// </summary>
		public Resolution(float x, float y, GraphicsUnit units)
		{
			_data.x = x;
			_data.y = y;
			_data.units = units;
		}

		/// <summary>
		/// Creates a resolution of <paramref name="dimensions"/> dots per <paramref name="units"/>.
		/// </summary>
		public Resolution(SizeF dimensions, GraphicsUnit units) : this(dimensions.Width, dimensions.Height, units)
		{
		}

		/// <summary>
		/// Creates the resolution of the image whose engine record is at <paramref name="record"/>.
		/// </summary>
		internal Resolution(IntPtr record)
		{
			_record = record;
		}

		/// <summary>
		/// The horizontal and vertical resolution, in dots per <see cref="Units"/>.
		/// </summary>
		public SizeF Dimensions
		{
			get
			{
				ResolutionData data = Data;
				return new SizeF(data.x, data.y);
			}
			set
			{
				ResolutionData data = Data;
				data.x = value.Width;
				data.y = value.Height;
				Data = data;
			}
		}

		/// <summary>
		/// The unit of the resolution. Setting it converts <see cref="Dimensions"/> to the new unit;
		/// from and to Pixel or World nothing is converted.
		/// </summary>
		public GraphicsUnit Units
		{
			get
			{
				return Data.units;
			}
			set
			{
				ResolutionData data = Data;
				float from = UnitsPerInch(data.units);
				float to = UnitsPerInch(value);

				if (from != 0 && to != 0)
				{
					data.x = data.x * from / to;
					data.y = data.y * from / to;
				}

				data.units = value;
				Data = data;
			}
		}

		private ResolutionData Data
		{
			get
			{
				if (_record == IntPtr.Zero)
				{
					return _data;
				}
				return ImageXData.ReadRecord(_record).resolution;
			}
			set
			{
				if (_record == IntPtr.Zero)
				{
					_data = value;
				}
				else
				{
					ImageXDataData record = ImageXData.ReadRecord(_record);
					record.resolution = value;
					Marshal.StructureToPtr(record, _record, false);
				}
			}
		}

		/// <summary>
		/// How many of <paramref name="unit"/> make an inch; 0 for units that are no length.
		/// </summary>
		private static float UnitsPerInch(GraphicsUnit unit)
		{
			switch (unit)
			{
				case GraphicsUnit.Inch:
					return 1f;
				case GraphicsUnit.Point:
					return 72f;
				case GraphicsUnit.Display:
					return 75f;
				case GraphicsUnit.Document:
					return 300f;
				case GraphicsUnit.Millimeter:
					return 25.4f;
				default:
					return 0f;
			}
		}
	}

	/// <summary>
	/// The resolution as the engine holds it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct ResolutionData
	{
		internal float x;
		internal float y;
		internal GraphicsUnit units;
	}

	/// <summary>
	/// Information about an image: its size, depth and resolution. For an <see cref="ImageX"/> it
	/// always describes the image as it is now; for a query, the image that was queried.
	/// </summary>
	public class ImageXData
	{
		internal ImageXDataData _data;
		internal IntPtr _handle;
		private IntPtr _record;
		private ImageXDataData _queried;
		private Resolution _resolution;

		/// <summary>
		/// Creates the data object that a query fills.
		/// </summary>
		public ImageXData()
		{
			_resolution = new Resolution(0, 0, GraphicsUnit.Inch);
		}

		/// <summary>
		/// Creates the data object of the image buffer <paramref name="imageId"/>, whose engine
		/// record is at <paramref name="imagePointer"/>.
		/// </summary>
		internal ImageXData(int imageId, IntPtr imagePointer)
		{
			_record = imagePointer;
			_resolution = new Resolution(imagePointer);
		}

		/// <summary>
		/// Takes the values that a query wrote into <see cref="_data"/>.
		/// </summary>
		internal void UpdateFromQuery()
		{
			_queried = _data;
			_resolution = new Resolution(_data.resolution.x, _data.resolution.y, _data.resolution.units);
		}

		/// <summary>
		/// The width of the image, in pixels.
		/// </summary>
		public int Width
		{
			get
			{
				return Values.width;
			}
		}

		/// <summary>
		/// The height of the image, in pixels.
		/// </summary>
		public int Height
		{
			get
			{
				return Values.height;
			}
		}

		/// <summary>
		/// The color depth of the image, in bits per pixel.
		/// </summary>
		public int BitsPerPixel
		{
			get
			{
				return Values.bitsPerPixel;
			}
		}

		/// <summary>
		/// The resolution of the image.
		/// </summary>
		public Resolution Resolution
		{
			get
			{
				return _resolution;
			}
		}

		private ImageXDataData Values
		{
			get
			{
				if (_record == IntPtr.Zero)
				{
					return _queried;
				}
				return ReadRecord(_record);
			}
		}

		internal static ImageXDataData ReadRecord(IntPtr record)
		{
			return (ImageXDataData)Marshal.PtrToStructure(record, typeof(ImageXDataData));
		}
	}

	/// <summary>
	/// The engine's record of an image.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct ImageXDataData
	{
		internal int width;
		internal int height;
		internal int bitsPerPixel;
		internal ResolutionData resolution;
	}
}
