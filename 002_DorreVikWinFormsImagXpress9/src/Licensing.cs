using System;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// The licensing object of an <see cref="ImagXpress"/> workspace.
	/// </summary>
	public class Licensing
	{
		private IntPtr _worker;

		/// <summary>
		/// Creates the licensing object of the engine workspace <paramref name="worker"/>.
		/// </summary>
		internal Licensing(IntPtr worker)
		{
			_worker = worker;
		}

		/// <summary>
		/// The engine workspace this object belongs to.
		/// </summary>
		internal IntPtr Worker
		{
			get
			{
				return _worker;
			}
		}
	}
}
