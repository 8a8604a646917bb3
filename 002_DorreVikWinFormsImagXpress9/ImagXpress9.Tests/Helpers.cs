using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

// Windows Forms and the engine's tables are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorreVik.WinForms.ImagXpress9.Tests
{
	/// <summary>
	/// A workspace and a folder of files for one test.
	/// </summary>
	public abstract class ImagingTest : IDisposable
	{
		protected readonly ImagXpress Ix = new ImagXpress();
		protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public virtual void Dispose()
		{
			Ix.Dispose();
			Directory.Delete(Folder, true);
		}

		protected string PathOf(string name) => Path.Combine(Folder, name);

		/// <summary>
		/// A bitmap of the given depth whose left half is <paramref name="left"/> and right half <paramref name="right"/>, at 150 by 120 dpi.
		/// </summary>
		protected static Bitmap Halves(int width, int height, PixelFormat format, Color left, Color right)
		{
			Bitmap bitmap = new Bitmap(width, height, format);
			if ((format & PixelFormat.Indexed) != 0)
			{
				ColorPalette palette = bitmap.Palette;
				palette.Entries[0] = left;
				palette.Entries[1] = right;
				bitmap.Palette = palette;
				int bits = Image.GetPixelFormatSize(format);
				BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
				byte[] row = new byte[data.Stride];
				for (int x = width / 2; x < width; x++)
				{
					row[x * bits / 8] |= (byte)(1 << (8 - bits - x * bits % 8));
				}
				for (int y = 0; y < height; y++)
				{
					System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
				}
				bitmap.UnlockBits(data);
			}
			else
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				using (Brush brush = new SolidBrush(right))
				{
					graphics.Clear(left);
					graphics.FillRectangle(brush, width / 2, 0, width - width / 2, height);
				}
			}
			bitmap.SetResolution(150, 120);
			return bitmap;
		}

		/// <summary>
		/// Asserts that two colors differ by at most <paramref name="tolerance"/> in each channel.
		/// </summary>
		protected static void Near(Color expected, Color actual, int tolerance = 0)
		{
			Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance && Math.Abs(expected.B - actual.B) <= tolerance,
				$"expected {expected}, got {actual}");
		}

		/// <summary>
		/// Asserts the 37 by 6 image's size, depth and halves, and its resolution when one is given. The
		/// resolution is read first: ToBitmap makes it square.
		/// </summary>
		protected static void AssertHalves(ImageX image, int bitsPerPixel, Color left, Color right, int tolerance = 0, float width = 150, float height = 120)
		{
			if (width > 0)
			{
				Assert.Equal(width, image.Resolution.Dimensions.Width, 1);
				Assert.Equal(height, image.Resolution.Dimensions.Height, 1);
			}
			Assert.Equal(new Size(37, 6), new Size(image.ImageXData.Width, image.ImageXData.Height));
			Assert.Equal(bitsPerPixel, image.ImageXData.BitsPerPixel);
			using (Bitmap bitmap = image.ToBitmap(false))
			{
				Near(left, bitmap.GetPixel(1, 2), tolerance);
				Near(right, bitmap.GetPixel(36, 3), tolerance);
			}
		}
	}
}

namespace DorreVik.WinForms.ImagXpress9.Tests
{
	using System.Diagnostics;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary>
	/// A shown form with one borderless view filling its 200 by 100 client area.
	/// </summary>
	public abstract class ViewTest : ImagingTest
	{
		protected readonly Form Form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(40, 40), ClientSize = new Size(200, 100) };
		protected readonly ImageXView View;

		protected ViewTest()
		{
			View = new ImageXView(Ix) { Dock = DockStyle.Fill, BackColor = Color.Lime, BorderStyle = ImageXViewBorderStyle.None };
			Form.Controls.Add(View);
			Form.Show();
			Pump();
		}

		public override void Dispose()
		{
			Form.Dispose();
			base.Dispose();
		}

		protected static void Pump()
		{
			for (int i = 0; i < 10; i++)
			{
				Application.DoEvents();
				Thread.Sleep(15);
			}
		}

		/// <summary>
		/// What the screen shows of the view's client area.
		/// </summary>
		protected Bitmap Shot()
		{
			Pump();
			Rectangle area = View.RectangleToScreen(View.ClientRectangle);
			Bitmap shot = new Bitmap(area.Width, area.Height);
			using (Graphics graphics = Graphics.FromImage(shot))
			{
				graphics.CopyFromScreen(area.Location, Point.Empty, area.Size);
			}
			return shot;
		}

		/// <summary>
		/// Runs xdotool with <paramref name="arguments"/>, with positions given relative to the view,
		/// while the form handles its events.
		/// </summary>
		protected void Xdotool(string arguments)
		{
			Point origin = View.PointToScreen(Point.Empty);
			arguments = System.Text.RegularExpressions.Regex.Replace(arguments, @"mousemove (\d+) (\d+)",
				match => $"mousemove {origin.X + int.Parse(match.Groups[1].Value)} {origin.Y + int.Parse(match.Groups[2].Value)}");
			using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
			{
				while (!xdotool.HasExited)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
			}
			Pump();
		}
	}
}
