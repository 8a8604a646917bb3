using System;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// The licensing object of an <see cref="ImagXpress"/> workspace.
	/// </summary>
	public class Licensing
	{
		/// <summary>
		/// Creates the licensing object of the engine workspace <paramref name="worker"/>.
		/// </summary>
		internal Licensing(IntPtr worker)
		{
		}
	}
}
