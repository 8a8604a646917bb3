using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DorreVik.WinForms.Common
{
	/// <summary>
	/// A small window that names the imaging library and its version.
	/// </summary>
	internal class AboutBox : Form
	{
		/// <summary>
		/// Builds the window: the library's name and version above an OK button that closes it.
		/// </summary>
		public AboutBox()
		{
			AssemblyName library = typeof(DorreVik.WinForms.ImagXpress9.ImagXpress).Assembly.GetName();

			Label text = new Label();
			text.Text = library.Name + Environment.NewLine + "Version " + library.Version;
			text.SetBounds(12, 12, 296, 48);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(233, 68, 75, 25);

			Text = "About " + library.Name;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(320, 105);
			AcceptButton = ok;
			Controls.Add(text);
			Controls.Add(ok);
		}
	}
}
