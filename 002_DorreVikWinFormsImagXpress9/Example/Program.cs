using System;
using System.Windows.Forms;

namespace DorreVik.WinForms.ImagXpress9.Example
{
	/// <summary>
	/// Shows an image file in an ImageXView filling a window: Example IMAGEFILE.
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("Usage: Example IMAGEFILE");
				return 1;
			}

			using (ImagXpress imagXpress = new ImagXpress())
			using (Form form = new Form())
			{
				ImageXView view = new ImageXView(imagXpress);
				view.Dock = DockStyle.Fill;
				view.AutoImageDispose = true;
				view.Image = ImageX.FromFile(imagXpress, args[0]);
				form.Text = args[0];
				form.Controls.Add(view);
				Application.Run(form);
			}
			return 0;
		}
	}
}
