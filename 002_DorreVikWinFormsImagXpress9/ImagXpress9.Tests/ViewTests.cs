/*
 * Tests of the image view control, run against the View, its workspace and its Form from the
 * ViewTest base. Each test sets properties or moves the mouse with Xdotool, then checks one of
 * three things: pixels of the Bitmap that Shot() returns, the events it recorded, or properties
 * read back. The pixel checks expect a 200 by 100 client area, Lime wherever no image is drawn,
 * and image coordinates that follow the zoom, scroll and alignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace DorreVik.WinForms.ImagXpress9.Tests
{
	public class ViewTests : ViewTest
	{
		[Fact]
		public void ShowsTheImageOnItsBackColorAndRepaintsWhenItChanges()
		{
			// At zoom 1 a 40 by 20 image centred in 200 by 100 covers x 80 to 119 and y 40 to 59,
			// so (100, 50) is on it and (5, 5) is background.
			View.Image = new ImageX(Ix, 40, 20, 24, Color.Red);
			using (Bitmap shot = Shot())
			{
				Near(Color.Red, shot.GetPixel(100, 50));
				Near(Color.Lime, shot.GetPixel(5, 5));
			}

			View.Image = new ImageX(Ix, 40, 20, 24, Color.Blue);
			Near(Color.Blue, Shot().GetPixel(100, 50));

			// While AllowUpdate is false the red image is set but not painted, so the shot still
			// shows blue; setting it true repaints at once.
			View.AllowUpdate = false;
			View.Image = new ImageX(Ix, 40, 20, 24, Color.Red);
			Near(Color.Blue, Shot().GetPixel(100, 50));
			View.AllowUpdate = true;
			Near(Color.Red, Shot().GetPixel(100, 50));

			View.Image = null;
			Near(Color.Lime, Shot().GetPixel(100, 50));
		}

		[Fact]
		public void ZoomAndFitModesLayTheImageOutAndRaiseTheirEvents()
		{
			List<string> events = new List<string>();
			View.ZoomFactorChanged += (sender, e) => events.Add("zoom " + e.ZoomFactor);
			View.AutoResizeChanged += (sender, e) => events.Add("mode " + e.AutoResize);
			View.Resized += (sender, e) => events.Add("size " + e.Width + "x" + e.Height);
			View.Image = new ImageX(Ix, 40, 25, 24, Color.Red);
			// Drops the events raised by setting the image, so only those caused by the zoom
			// change are checked.
			events.Clear();

			// At zoom 2 the 40 by 25 image is 80 by 50, centred at x 60 to 139 and y 25 to 74, so
			// x 59 is just outside it.
			View.ZoomFactor = 2;
			using (Bitmap shot = Shot())
			{
				// The scaled edges do not blend with the background.
				Near(Color.Red, shot.GetPixel(60, 25));
				Near(Color.Red, shot.GetPixel(139, 74));
				Near(Color.Lime, shot.GetPixel(59, 50));
			}
			Assert.Equal(new[] { "zoom 2" }, events);

			// Expected zoom per mode for 40 by 25 in 200 by 100: BestFit takes the smaller of
			// 200/40 = 5 and 100/25 = 4; FitWidth gives 5, FitHeight 4; CropImage is expected to
			// give back the hand-set factor 2.
			Dictionary<AutoResizeType, double> zooms = new Dictionary<AutoResizeType, double>
			{
				{ AutoResizeType.BestFit, 4 }, { AutoResizeType.FitWidth, 5 }, { AutoResizeType.FitHeight, 4 }, { AutoResizeType.ResizeImage, 5 }, { AutoResizeType.CropImage, 2 },
			};
			foreach (KeyValuePair<AutoResizeType, double> mode in zooms)
			{
				View.AutoResize = mode.Key;
				Assert.Equal(mode.Value, View.ZoomFactor);
			}
			Assert.Contains("mode BestFit", events);
			Assert.Contains("zoom 4", events);
			// ResizeImage is expected to cover the view down to its lower-left area, so (10, 90)
			// is image.
			View.AutoResize = AutoResizeType.ResizeImage;
			Near(Color.Red, Shot().GetPixel(10, 90));

			// ZoomToFit applies the fit once, at 100/25 = 4, and leaves AutoResize at CropImage
			// instead of switching to a fit mode.
			View.ZoomToFit(ZoomToFitType.FitHeight);
			Assert.Equal(AutoResizeType.CropImage, View.AutoResize);
			Assert.Equal(4, View.ZoomFactor);

			// The view follows a new size at once: BestFit centres the 160 by 100 image anew.
			View.AutoResize = AutoResizeType.BestFit;
			Form.ClientSize = new Size(220, 100);
			Assert.Contains("size 220x100", events);
			using (Bitmap shot = Shot())
			{
				// Centring 160 in 220 leaves 30 pixels each side, so x 25 is background and x 185
				// still image.
				Near(Color.Lime, shot.GetPixel(25, 50));
				Near(Color.Red, shot.GetPixel(185, 50));
			}
			View.AutoResize = AutoResizeType.CropImage;

			// At zoom 10 the image is 400 by 250 in a 220 by 100 view, so the scroll position is
			// clamped to (400 - 220, 250 - 100) = (180, 150).
			View.ZoomFactor = 10;
			View.ScrollPosition = new Point(1000, 1000);
			Assert.Equal(new Point(180, 150), View.ScrollPosition);
			View.ZoomFactor = 1;
			View.AlignHorizontal = AlignHorizontal.Left;
			View.AlignVertical = AlignVertical.Bottom;
			// At zoom 1, left and bottom aligned, the 40 by 25 image fills x 0 to 39 and y 75 to
			// 99: (41, 98) and (1, 73) fall outside.
			using (Bitmap shot = Shot())
			{
				Near(Color.Red, shot.GetPixel(1, 98));
				Near(Color.Lime, shot.GetPixel(41, 98));
				Near(Color.Lime, shot.GetPixel(1, 73));
			}

			View.AspectX = 2;
			View.AspectY = 3;
			using (Bitmap shot = Shot())
			{
				// A pixel is drawn 2 wide against 3 high: the image is 40 by 37.5.
				Near(Color.Red, shot.GetPixel(1, 64));
				Near(Color.Red, shot.GetPixel(1, 98));
				// The 37.5 rows end at the bottom edge, so the image starts at y 62.5: row 61 is
				// background and row 64 image.
				Near(Color.Lime, shot.GetPixel(1, 61));
				Near(Color.Lime, shot.GetPixel(41, 98));
			}
			// Minimum, Maximum and ScrollBars are only read back; the array compares every set
			// value in one assertion.
			View.Minimum = new Size(5, 6);
			View.Maximum = new Size(500, 600);
			View.ScrollBars = ScrollBars.Vertical;
			Assert.Equal(new object[] { 2, 3, new Size(5, 6), new Size(500, 600), ScrollBars.Vertical, AlignHorizontal.Left, AlignVertical.Bottom },
				new object[] { View.AspectX, View.AspectY, View.Minimum, View.Maximum, View.ScrollBars, View.AlignHorizontal, View.AlignVertical });
		}

		[Fact]
		public void TranslateAndTheCursorMapBetweenTheControlAndTheImage()
		{
			// The checks below expect the 40 by 20 bitmap to be red on its left half and blue on
			// its right.
			using (System.Drawing.Bitmap halves = Halves(40, 20, System.Drawing.Imaging.PixelFormat.Format24bppRgb, Color.Red, Color.Blue))
			{
				View.Image = ImageX.FromBitmap(Ix, halves);
			}
			View.ZoomFactor = 2;

			// At zoom 2 the 80 by 40 image is centred at (60, 30), so control (100, 50) maps to
			// ((100 - 60) / 2, (50 - 30) / 2) = (20, 10), and back.
			Assert.Equal(new PointF(20, 10), View.Translate(new PointF(100, 50), TranslateType.ControlToImage));
			Assert.Equal(new PointF(100, 50), View.Translate(new PointF(20, 10), TranslateType.ImageToControl));
			View.ZoomFactor = 10;
			View.ScrollPosition = new Point(50, 20);
			// Scrolled to (50, 20) at zoom 10, the control origin shows image point (50 / 10, 20 /
			// 10) = (5, 2).
			Assert.Equal(new PointF(5, 2), View.Translate(new PointF(0, 0), TranslateType.ControlToImage));

			View.ZoomFactor = 2;
			// Control (70, 40) maps to ((70 - 60) / 2, (40 - 30) / 2) = (5, 5), in the red half;
			// (130, 40) maps to (35, 5), in the blue half.
			Xdotool("mousemove 70 40");
			Assert.Equal(new Point(70, 40), View.CursorPosition);
			Assert.Equal(new Point(5, 5), View.ImageCursorPosition);
			Near(Color.Red, View.PixelColor);
			Xdotool("mousemove 130 40");
			Assert.Equal(new Point(35, 5), View.ImageCursorPosition);
			Near(Color.Blue, View.PixelColor);
		}

		[Fact]
		public void AClipRectangleShowsOnlyThatPartOfTheImage()
		{
			using (System.Drawing.Bitmap halves = Halves(40, 20, System.Drawing.Imaging.PixelFormat.Format24bppRgb, Color.Red, Color.Blue))
			{
				View.Image = ImageX.FromBitmap(Ix, halves);
			}
			// Only the right 20 by 20 half is shown, centred at x 90 to 109, so 91 and 108 are
			// blue and 88 is background.
			View.ClipRectangle = new Rectangle(20, 0, 20, 20);

			Assert.Equal(new Rectangle(20, 0, 20, 20), View.ClipRectangle);
			using (Bitmap shot = Shot())
			{
				Near(Color.Blue, shot.GetPixel(91, 50));
				Near(Color.Blue, shot.GetPixel(108, 50));
				Near(Color.Lime, shot.GetPixel(88, 50));
			}
		}

		[Fact]
		public void BrightnessAndContrastChangeWhatTheScreenShowsAndLeaveTheImage()
		{
			View.Image = new ImageX(Ix, 200, 100, 24, Color.FromArgb(100, 100, 100));
			View.Brightness = 20;
			// The third argument of 1 is passed only for these brightened shades.
			Near(Color.FromArgb(151, 151, 151), Shot().GetPixel(100, 50), 1);
			View.Contrast = 50;
			Near(Color.FromArgb(137, 137, 137), Shot().GetPixel(100, 50), 1);
			View.Brightness = -50;
			View.Contrast = 0;
			// The screen is expected to turn black while the image's own pixel at (100, 50) keeps
			// its grey of 100.
			Near(Color.Black, Shot().GetPixel(100, 50));
			Near(Color.FromArgb(100, 100, 100), View.Image.ToBitmap(false).GetPixel(100, 50));
		}

#pragma warning disable 612 // BorderType is obsolete, and still part of the view.
		[Fact]
		public void BorderStyleAndBorderTypeMapOntoEachOtherAndRejectOtherValues()
		{
			// Each border takes pixels per side: Size3DRaised 2 (196 by 96), FixedSingle 1 (198 by
			// 98), None 0.
			View.BorderStyle = ImageXViewBorderStyle.Size3DRaised;
			Assert.Equal(BorderType.RaisedResizer, View.BorderType);
			Assert.Equal(new Size(196, 96), View.ClientSize);
			View.BorderType = BorderType.Flat;
			Assert.Equal(ImageXViewBorderStyle.FixedSingle, View.BorderStyle);
			Assert.Equal(new Size(198, 98), View.ClientSize);
			View.BorderStyle = ImageXViewBorderStyle.None;
			Assert.Equal(new Size(200, 100), View.ClientSize);

			// Values outside each enum are rejected with the view's own exception.
			Assert.Throws<ImageXViewException>(() => View.BorderStyle = (ImageXViewBorderStyle)7);
			Assert.Throws<ImageXViewException>(() => View.BorderType = (BorderType)(-1));
		}
#pragma warning restore 612

		[Fact]
		public void TheContextMenuZoomsFitsTogglesAndFollowsTheImage()
		{
			int item = SystemInformation.MenuHeight;
			// Positions of the items when the menu opens at (20, 10): the main items from the top,
			// and the Zoom submenu, whose separator is 6 pixels high, to the right of the Zoom item.
			Func<int, string> main = index => $"mousemove 40 {10 + 3 + item * index + item / 2}";
			// Items past index 7 lie below the separator, so one row is dropped and its 6 pixels
			// added: index 9 sits at 10 + 3 + item * 8 + item / 2 + 6.
			Func<int, string> zoom = index => $"mousemove 150 {10 + 3 + item * (index > 7 ? index - 1 : index) + item / 2 + (index > 7 ? 6 : 0)}";
			// Right-clicks at (20, 10) and waits for the menu to open before the next move.
			string open = "mousemove 20 10 click 3 sleep 0.4 ";
			MenuItem imageInfo = View.ContextMenu.MenuItems[5];
			MenuItem zoomMenu = View.ContextMenu.MenuItems[0];

			// Clicking at (190, 90), away from the menu, closes it without a choice; item 5 is
			// expected disabled with no image and enabled once one is set.
			Xdotool(open + "mousemove 190 90 click 1");
			Assert.False(imageInfo.Enabled);
			View.Image = new ImageX(Ix, 40, 20, 24, Color.Red);
			Xdotool(open + "mousemove 190 90 click 1");
			Assert.True(imageInfo.Enabled);

			View.AutoResize = AutoResizeType.BestFit;
			// Hovers Zoom, crosses into the submenu along the Zoom row, then moves down to item 3,
			// which is expected to set CropImage at zoom 2.
			Xdotool(open + main(0) + " sleep 0.4 mousemove 150 " + (10 + 3 + item / 2) + " " + zoom(3) + " sleep 0.3 click 1");
			Assert.Equal(AutoResizeType.CropImage, View.AutoResize);
			Assert.Equal(2, View.ZoomFactor);
			Xdotool(open + main(0) + " sleep 0.4 mousemove 150 " + (10 + 3 + item / 2) + " " + zoom(9) + " sleep 0.3 click 1");
			Assert.Equal(AutoResizeType.FitWidth, View.AutoResize);
			// Reopening the submenu and dismissing it checks that the check marks follow
			// AutoResize: item 9 checked, item 3 not.
			Xdotool(open + main(0) + " sleep 0.4 mousemove 190 90 click 1");
			Assert.True(zoomMenu.MenuItems[9].Checked);
			Assert.False(zoomMenu.MenuItems[3].Checked);

			Xdotool(open + main(1) + " sleep 0.2 click 1");
			Assert.False(View.Dithered);
			Xdotool(open + main(1) + " sleep 0.2 mousemove 190 90 click 1");
			Assert.False(View.ContextMenu.MenuItems[1].Checked);
		}

		[Fact]
		public void AViewFindsItsWorkspaceInItsContainerAndDisposesAsSet()
		{
			Container container = new Container();
			ImagXpress workspace = new ImagXpress(container);
			ImageXView found = new ImageXView(container);
			workspace.Dispose();
			Assert.True(found.IsDisposed);

			// The window is created inside a window message, whose exceptions go to ThreadException.
			Exception thrown = null;
			System.Threading.ThreadExceptionEventHandler handler = (sender, e) => thrown = e.Exception;
			Application.ThreadException += handler;
			using (Form form = new Form())
			{
				// A view built with a null container has no workspace, and showing the form is
				// expected to raise ImageXViewException.
				form.Controls.Add(new ImageXView((IContainer)null));
				form.Show();
				Pump();
			}
			Application.ThreadException -= handler;
			Assert.IsType<ImageXViewException>(thrown);

			// A view with its default border leaves no window behind on a shown form: a window
			// left behind would paint the disposed view without end, so its first fault ends the test.
			ImageX image = new ImageX(Ix, 2, 2, 24, Color.Black);
			// AutoImageDispose makes disposing the view dispose its image too, which the PageCount
			// check at the end relies on.
			ImageXView owner = new ImageXView(Ix) { Image = image, AutoImageDispose = true };
			Form.Controls.Add(owner);
			Pump();
			// Rethrows every fault raised while the messages are pumped, so a repaint of the
			// disposed view fails the test.
			handler = (sender, e) => { throw e.Exception; };
			Application.ThreadException += handler;
			Form.Controls.Remove(owner);
			owner.Dispose();
			Pump();
			Application.ThreadException -= handler;
			Assert.Throws<ImageXException>(() => image.PageCount);
		}
	}
}
