using System;
using System.Globalization;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// Turns an engine result into the exception of the component that reported it.
	/// </summary>
	internal static class ErrorHandler
	{
		/// <summary>
		/// Throws the exception for <paramref name="result"/>, with a message naming the result.
		/// </summary>
		/// <param name="source">The reporting object, or the type of the reporting component.</param>
		/// <param name="result">The engine result.</param>
		internal static void HandleError(object source, Result result)
		{
			HandleError(source, result, null, null);
		}

		/// <summary>
		/// Throws the exception for <paramref name="result"/> with the given message.
		/// </summary>
		internal static void HandleError(object source, Result result, string message)
		{
			HandleError(source, result, message, null);
		}

		/// <summary>
		/// Always throws: an <see cref="ImageXViewException"/> for a view, an <see cref="ImageXException"/>
		/// for an image and an <see cref="ImagXpressException"/> for anything else, with
		/// <paramref name="inner"/> as the inner exception.
		/// </summary>
		internal static void HandleError(object source, Result result, string message, Exception inner)
		{
			if (message == null)
			{
				message = String.Format(CultureInfo.CurrentUICulture, "ImagXpress error {0} ({1}).", result, (int)result);
			}

			Type sourceType = source as Type;
			if (sourceType == null && source != null)
			{
				sourceType = source.GetType();
			}

			if (typeof(ImageXView).IsAssignableFrom(sourceType))
			{
				throw new ImageXViewException(message, inner);
			}

			if (typeof(ImageX).IsAssignableFrom(sourceType))
			{
				throw new ImageXException(message, inner);
			}

			throw new ImagXpressException(message, inner);
		}
	}

	/// <summary>
	/// The exception thrown by the <see cref="ImagXpress"/> workspace.
	/// </summary>
	[Serializable]
	public class ImagXpressException : Exception
	{
		/// <summary>
		/// Creates the exception with a message.
		/// </summary>
		public ImagXpressException(string message) : base(message)
		{
		}

		/// <summary>
		/// Creates the exception with a message and the exception that caused it.
		/// </summary>
		public ImagXpressException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// The exception thrown by an <see cref="ImageX"/> image.
	/// </summary>
	[Serializable]
	public class ImageXException : Exception
	{
		/// <summary>
		/// Creates the exception with a message.
		/// </summary>
		public ImageXException(string message) : base(message)
		{
		}

		/// <summary>
		/// Creates the exception with a message and the exception that caused it.
		/// </summary>
		public ImageXException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// The exception thrown by an <see cref="ImageXView"/> control.
	/// </summary>
	[Serializable]
	public class ImageXViewException : Exception
	{
		/// <summary>
		/// Creates the exception with a message.
		/// </summary>
		public ImageXViewException(string message) : base(message)
		{
		}

		/// <summary>
		/// Creates the exception with a message and the exception that caused it.
		/// </summary>
		public ImageXViewException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
