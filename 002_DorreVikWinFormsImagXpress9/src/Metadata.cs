using System;
using System.Collections;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// The data types of tags, numbered as TIFF numbers them.
	/// </summary>
	public enum TagTypes
	{
		/// <summary>
		/// 8-bit unsigned integers.
		/// </summary>
		Byte = 1,
		/// <summary>
		/// 7-bit ASCII text ending in NUL.
		/// </summary>
		Ascii = 2,
		/// <summary>
		/// 16-bit unsigned integers.
		/// </summary>
		Short = 3,
		/// <summary>
		/// 32-bit unsigned integers.
		/// </summary>
		Long = 4,
		/// <summary>
		/// Fractions of two 32-bit unsigned integers.
		/// </summary>
		Rational = 5,
		/// <summary>
		/// 8-bit signed integers.
		/// </summary>
		Sbyte = 6,
		/// <summary>
		/// Bytes of any meaning.
		/// </summary>
		Undefine = 7,
		/// <summary>
		/// 16-bit signed integers.
		/// </summary>
		Sshort = 8,
		/// <summary>
		/// 32-bit signed integers.
		/// </summary>
		Slong = 9,
		/// <summary>
		/// Fractions of two 32-bit signed integers.
		/// </summary>
		Srational = 10,
		/// <summary>
		/// Single precision floating point numbers.
		/// </summary>
		Float = 11,
		/// <summary>
		/// Double precision floating point numbers.
		/// </summary>
		Double = 12,
	}

	/// <summary>
	/// A tag of an image: its number, level, type and data. The data is an array of the CLR type
	/// that matches the tag type: byte[] (Byte, Ascii, Undefine), sbyte[], short[], ushort[],
	/// uint[] (Long; Rational as numerator, denominator pairs), int[] (Slong, Srational), float[] or double[].
	/// </summary>
	public class ImageXTag
	{
		private int _tagNumber;
		private byte _tagLevel;
		private TagTypes _tagType;

		private object _data;

		/// <summary>
		/// Creates a tag.
		/// </summary>
		/// <param name="tagNumber">The tag number.</param>
		/// <param name="tagLevel">The level of the tag; 0 for the image's own tags.</param>
		/// <param name="data">The tag data, an array of the type that matches <paramref name="tagType"/>.</param>
		/// <param name="tagType">The type of the tag data.</param>
		public ImageXTag(int tagNumber, byte tagLevel, object data, TagTypes tagType)
		{
			_tagNumber = tagNumber;
			_tagLevel = tagLevel;
			_tagType = tagType;
			_data = data;
		}

		/// <summary>
		/// The tag number.
		/// </summary>
		public int TagNumber
		{
			get
			{
				return _tagNumber;
			}
		}

		/// <summary>
		/// The level of the tag.
		/// </summary>
		public byte TagLevel
		{
			get
			{
				return _tagLevel;
			}
		}

		/// <summary>
		/// The type of the tag data.
		/// </summary>
		public TagTypes TagType
		{
			get
			{
				return _tagType;
			}
		}

		/// <summary>
		/// The tag data.
		/// </summary>
		public object Data
		{
			get
			{
				return _data;
			}
		}

		/// <summary>
		/// The number of values of the tag; a rational counts as one value.
		/// </summary>
		public int TagElementsCount
		{
			get
			{
				int length = ((Array)_data).Length;
				if (TagType == TagTypes.Rational || TagType == TagTypes.Srational)
				{
					return length / 2;
				}
				return length;
			}
		}

		/// <summary>
		/// The data of an Sbyte tag.
		/// </summary>
		public sbyte[] GetSBytesTag()
		{
			return (sbyte[])_data;
		}

		/// <summary>
		/// The data of a Byte, Ascii or Undefine tag.
		/// </summary>
		public byte[] GetTagBytes()
		{
			return (byte[])_data;
		}

		/// <summary>
		/// The data of an Sshort tag.
		/// </summary>
		public short[] GetTagInt16()
		{
			return (short[])_data;
		}

		/// <summary>
		/// The data of a Short tag.
		/// </summary>
		public ushort[] GetUInt16Tag()
		{
			return (ushort[])_data;
		}

		/// <summary>
		/// The data of a Long or Rational tag.
		/// </summary>
		public uint[] GetUint32Tag()
		{
			return (uint[])_data;
		}

		/// <summary>
		/// The data of an Slong or Srational tag.
		/// </summary>
		public int[] GetTagInt32()
		{
			return (int[])_data;
		}

		/// <summary>
		/// The data of a Float tag.
		/// </summary>
		public float[] GetTagFloat()
		{
			return (float[])_data;
		}

		/// <summary>
		/// The data of a Double tag.
		/// </summary>
		public double[] GetTagDouble()
		{
			return (double[])_data;
		}
	}

	/// <summary>
	/// A collection of <see cref="ImageXTag"/> objects.
	/// </summary>
	public class ImageXTagCollection : CollectionBase
	{
		/// <summary>
		/// Adds a tag to the collection.
		/// </summary>
		public void NewAdd(ImageXTag tag)
		{
			List.Add(tag);
		}
	}

	/// <summary>
	/// An IPTC data set: its record and data set numbers and its data, a string for text and a
	/// byte array otherwise.
	/// </summary>
	public class ImageXIptcData
	{
		private byte _record;
		private byte _dataSet;
		private int _dataSetLength;
		private object _dataField;

		/// <summary>
		/// Creates a data set.
		/// </summary>
		/// <param name="record">The IPTC record number.</param>
		/// <param name="dataSet">The data set number within the record.</param>
		/// <param name="length">The length of the data, in bytes.</param>
		/// <param name="dataOffset">Where the data starts in the IPTC block it was read from.</param>
		/// <param name="data">The data: a string or a byte array.</param>
		public ImageXIptcData(byte record, byte dataSet, int length, int dataOffset, object data)
		{
			_record = record;
			_dataSet = dataSet;
			_dataSetLength = length;
			_dataField = data;
		}

		/// <summary>
		/// The IPTC record number.
		/// </summary>
		public byte Record
		{
			get
			{
				return _record;
			}
		}

		/// <summary>
		/// The data set number within the record.
		/// </summary>
		public byte DataSet
		{
			get
			{
				return _dataSet;
			}
		}

		/// <summary>
		/// The type of the data: Ascii for text, Undefine for bytes.
		/// </summary>
		public TagTypes DataSetType
		{
			get
			{
				if (DataField is string)
				{
					return TagTypes.Ascii;
				}
				return TagTypes.Undefine;
			}
		}

		/// <summary>
		/// The length of the data, in bytes.
		/// </summary>
		public int DataSetLength
		{
			get
			{
				return _dataSetLength;
			}
		}

		/// <summary>
		/// The data.
		/// </summary>
		public object DataField
		{
			get
			{
				return _dataField;
			}
		}
	}

	/// <summary>
	/// A collection of <see cref="ImageXIptcData"/> objects.
	/// </summary>
	public class ImageXIptcCollection : CollectionBase
	{
		/// <summary>
		/// Adds a data set to the collection.
		/// </summary>
		public void Add(ImageXIptcData data)
		{
			List.Add(data);
		}
	}

	/// <summary>
	/// A CALS tag: its id and its data.
	/// </summary>
	public class ImageCalsTag
	{
		private string _calsId;
		private string _calsData;

		/// <summary>
		/// Creates a CALS tag.
		/// </summary>
		public ImageCalsTag(string calsId, string calsData)
		{
			_calsId = calsId;
			_calsData = calsData;
		}

		/// <summary>
		/// The tag id.
		/// </summary>
		public string CalsId
		{
			get
			{
				return _calsId;
			}
		}

		/// <summary>
		/// The tag data.
		/// </summary>
		public string CalsData
		{
			get
			{
				return _calsData;
			}
		}
	}

	/// <summary>
	/// A collection of <see cref="ImageCalsTag"/> objects.
	/// </summary>
	public class ImageCalsCollection : CollectionBase
	{
		/// <summary>
		/// Adds a CALS tag to the collection.
		/// </summary>
		public void Add(ImageCalsTag tag)
		{
			List.Add(tag);
		}
	}
}
