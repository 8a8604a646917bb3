using System;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// Result codes of the imaging engine. Ok is 0; every other value is an error.
	/// </summary>
	internal enum Result
	{
		/// <summary>
		/// The call succeeded.
		/// </summary>
		Ok = 0,
		/// <summary>
		/// An argument or enumerated value is out of range.
		/// </summary>
		ErrorInvalidOption = 1,
		/// <summary>
		/// A property was given a value it does not accept.
		/// </summary>
		ErrorInvalidPropertyValue = 2,
		/// <summary>
		/// The engine or the view is not in a state to do the work.
		/// </summary>
		ErrorInternalFailure = 3,
		/// <summary>
		/// The Graphics object gives no device context to print to.
		/// </summary>
		ErrorPrintNotSupported = 4,
		/// <summary>
		/// A CAD file was viewed before it was opened.
		/// </summary>
		ErrorCadFileOpenNotCalled = 5,
		/// <summary>
		/// The file or data could not be read as an image.
		/// </summary>
		ErrorFileRead = 6,
		/// <summary>
		/// The image could not be written.
		/// </summary>
		ErrorFileWrite = 7,
		/// <summary>
		/// There is no image to work on.
		/// </summary>
		ErrorNoImage = 8,
		/// <summary>
		/// The image or file format does not support the operation.
		/// </summary>
		ErrorUnsupported = 9,
		/// <summary>
		/// A list of tags, data sets or comments has no (further) item.
		/// </summary>
		ErrorNoMoreItems = 10,
	}

	/// <summary>
	/// The level of detail the engine gives about its errors.
	/// </summary>
	public enum DebugErrorLevel
	{
		/// <summary>
		/// Errors are reported by their code only.
		/// </summary>
		Production = 0,
		/// <summary>
		/// Errors are reported with the call that failed.
		/// </summary>
		Development = 1,
		/// <summary>
		/// Errors are reported with the call that failed and the cause.
		/// </summary>
		Detailed = 2,
	}
}
