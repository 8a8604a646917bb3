/*
 * Tests of the view's mouse tools, wheel actions, tool cursors, printing, painting, screen
 * capture, clipboard and image-info window, using the ViewTest base. Tools are bound per mouse
 * button and modifier keys, and wheel actions per modifier. They are then driven with Xdotool
 * input at View client coordinates, while the raised events are recorded as strings so their order
 * can be checked. Print and PaintImage are checked through the pixels drawn and the event
 * arguments handed to handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DorreVik.WinForms.ImagXpress9.Tests
{
	public class ViewToolTests : ViewTest
	{
		[Fact]
		public void ToolsAreSetPerButtonAndModifierKeys()
		{
			// Binds one tool per button and key set; the middle button gets two bindings, one with
			// Alt and one without.
			View.ToolSet(Tool.ZoomIn, MouseButtons.Left, Keys.None);
			View.ToolSet(Tool.Hand, MouseButtons.Right, Keys.Shift | Keys.Control);
			View.ToolSet(Tool.Select, MouseButtons.Middle, Keys.Alt);
			View.ToolSet(Tool.ZoomRect, MouseButtons.Middle, Keys.None);
			// The zoom-in factor starts at 2; 3 is accepted, 0 rejected.
			Assert.Equal(2, View.ToolGetAttribute(Tool.ZoomIn, ToolAttribute.ZoomInFactor));
			View.ToolSetAttribute(Tool.ZoomIn, ToolAttribute.ZoomInFactor, 3);
			Assert.Throws<ImageXViewException>(() => View.ToolSetAttribute(Tool.ZoomIn, ToolAttribute.ZoomInFactor, 0));

			Assert.Equal(Tool.ZoomIn, View.ToolGet(MouseButtons.Left, Keys.None));
			// Keys.ShiftKey is expected to find the binding made with Keys.Shift and Control.
			Assert.Equal(Tool.Hand, View.ToolGet(MouseButtons.Right, Keys.Control | Keys.ShiftKey));
			Assert.Equal(Tool.Select, View.ToolGet(MouseButtons.Middle, Keys.Alt));
			// A combination with no binding returns Tool.None, not an exception.
			Assert.Equal(Tool.None, View.ToolGet(MouseButtons.Left, Keys.Shift));
			// The active tool is expected to be the left-button one with no keys.
			Assert.Equal(Tool.ZoomIn, View.ToolActive);
			Assert.Equal(3, View.ToolGetAttribute(Tool.ZoomIn, ToolAttribute.ZoomInFactor));

			// Keys.A is no modifier and XButton1 is not a bound button, so both calls are
			// rejected.
			Assert.Throws<ImageXViewException>(() => View.ToolSet(Tool.Hand, MouseButtons.Left, Keys.A));
			Assert.Throws<ImageXViewException>(() => View.ToolGet(MouseButtons.XButton1, Keys.None));

			List<string> events = new List<string>();
			View.ToolEvent += (sender, e) => events.Add(e.Tool.ToString());
			View.ZoomFactorChanged += (sender, e) => events.Add("zoom " + e.ZoomFactor);
			View.ScrollEvent += (sender, e) => events.Add("scroll " + e.ScrollPosition);
			View.Image = new ImageX(Ix, 100, 50, 24, Color.Red);
			events.Clear();
			// ZoomIn keeps the clicked image point (50, 25) under the mouse.
			Xdotool("mousemove 100 50 click 1");
			// At factor 3 the 100 by 50 image is 300 by 150; keeping image (50, 25) at control
			// (100, 50) needs scroll (50 * 3 - 100, 25 * 3 - 50) = (50, 25).
			Assert.Equal(3, View.ZoomFactor);
			Assert.Equal(new Point(50, 25), View.ScrollPosition);
			// Shift and Control with the right button pick Hand; dragging from (100, 50) to (80,
			// 40) scrolls by the drag in the other direction, from (50, 25) to (70, 35).
			Xdotool("mousemove 100 50 keydown shift keydown ctrl mousedown 3 mousemove 90 45 mousemove 80 40 mouseup 3 keyup ctrl keyup shift");
			Assert.Equal(new Point(70, 35), View.ScrollPosition);
			// The image part under (0, 0)-(100, 50) is 33.3 by 16.7 pixels, which fill the view at zoom 6.
			Xdotool("mousemove 0 0 mousedown 2 mousemove 50 25 mousemove 100 50 mouseup 2");
			// Compared to one decimal place, as the fitted factor is not a whole number.
			Assert.Equal(6, View.ZoomFactor, 1);
			// For each tool the zoom and scroll events come before its ToolEvent.
			Assert.Equal(new[] { "zoom 3", "scroll {X=50,Y=25}", "ZoomIn" }, events.Take(3));
			Assert.Equal(new[] { "scroll {X=70,Y=35}", "Hand" }, events.Skip(events.IndexOf("Hand") - 1).Take(2));
			Assert.Equal("ZoomRect", events.Last());
		}

		[Fact]
		public void TheMouseWheelScrollsAndZoomsAsSet()
		{
			List<string> events = new List<string>();
			View.ScrollEvent += (sender, e) => events.Add(e.ScrollBar + " " + e.ScrollPosition);
			View.ToolEvent += (sender, e) => events.Add("tool " + (int)e.Tool);
			// At zoom 4 the 100 by 100 image is 400 by 400, leaving room to scroll both ways.
			View.Image = new ImageX(Ix, 100, 100, 24, Color.Red);
			View.ZoomFactor = 4;
			View.MouseWheelSet(MouseWheelAction.VerticalScroll, Keys.None);
			View.MouseWheelSet(MouseWheelAction.HorizontalScroll, Keys.Shift);
			View.MouseWheelSet(MouseWheelAction.Zoom, Keys.Control);
			// Horizontal wheel steps are 20 pixels; a zoom percent of 100 is accepted and a
			// negative one rejected.
			View.MouseWheelSetAttribute(MouseWheelAttribute.HorizontalScroll, 20);
			View.MouseWheelSetAttribute(MouseWheelAttribute.ZoomPercent, 100);
			Assert.Throws<ImageXViewException>(() => View.MouseWheelSetAttribute(MouseWheelAttribute.ZoomPercent, -100));

			Assert.Equal(MouseWheelAction.HorizontalScroll, View.MouseWheelGet(Keys.Shift));
			Assert.Equal(MouseWheelAction.None, View.MouseWheelGet(Keys.Alt));
			Assert.Equal(20, View.MouseWheelGetAttribute(MouseWheelAttribute.HorizontalScroll));

			View.Focus();
			// The vertical scroll was given no attribute: it scrolls 40 pixels a notch.
			Xdotool("mousemove 100 50 click 5");
			Assert.Equal(new Point(0, 40), View.ScrollPosition);
			Xdotool("mousemove 100 50 keydown shift click 5 keyup shift");
			Assert.Equal(new Point(20, 40), View.ScrollPosition);
			// Button 4 is a wheel step up; with Control it zooms, and a percent of 100 takes 4 to
			// 8.
			Xdotool("mousemove 100 50 keydown ctrl click 4 keyup ctrl");
			Assert.Equal(8, View.ZoomFactor);
			// Each wheel step raises a ScrollEvent, when it scrolls, and a ToolEvent, in that
			// order.
			Assert.Equal(new[] { "Vertical {X=0,Y=40}", "tool 101", "Horizontal {X=20,Y=40}", "tool 102", "tool 103" }, events);
		}

		[Fact]
		public void AViewShownWithItsDefaultBorderHasTheFocusForTheWheel()
		{
			// Mono makes a new window for the border, given once the first is made: the focus must
			// follow it, or the wheel and the keys (Escape on the context menu) reach no window.
			using (Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(300, 40) })
			{
				ImageXView framed = new ImageXView(Ix) { Dock = DockStyle.Fill, Image = new ImageX(Ix, 50, 50, 24, Color.Red) };
				framed.MouseWheelSet(MouseWheelAction.Zoom, Keys.None);
				form.Controls.Add(framed);
				form.Show();
				Pump();
				// Xdotool takes View client coordinates, so framed's point (50, 50) is converted
				// through screen coordinates.
				Point centre = View.PointToClient(framed.PointToScreen(new Point(50, 50)));
				Xdotool($"mousemove {centre.X} {centre.Y} click 4");
				// Zoom is bound to the wheel with no modifier, so one step up is expected to take
				// the default factor 1 to 1.25.
				Assert.Equal(1.25, framed.ZoomFactor);
			}
		}

		[Fact]
		public void EveryToolCursorCanBeReplacedAndReset()
		{
			// The view shows the cursor of the tool on the left button, and its own without one.
			View.Cursor = Cursors.IBeam;
			View.ToolSet(Tool.ZoomIn, MouseButtons.Left, Keys.None);
			// With Tool.None on the left button, the view shows its own IBeam cursor again.
			View.ToolSet(Tool.None, MouseButtons.Left, Keys.None);
			Assert.Equal(Cursors.IBeam, View.Cursor);
			View.ToolSet(Tool.Hand, MouseButtons.Left, Keys.None);
			Assert.Equal(Cursors.Hand, View.Cursor);
			// The replaced cursor is compared by handle; after a reset the built-in Hand returns.
			View.SetToolCursor(ToolCursor.ToolHandOpen, Cursors.SizeAll);
			Assert.Equal(Cursors.SizeAll.Handle, View.Cursor.Handle);
			View.ResetToolCursor(ToolCursor.ToolHandOpen);
			Assert.Equal(Cursors.Hand, View.Cursor);

			// Each tool cursor up to ToolPanDefault can be replaced and reset; the next value is
			// rejected.
			for (ToolCursor cursor = ToolCursor.ToolZoomIn; cursor <= ToolCursor.ToolPanDefault; cursor++)
			{
				View.SetToolCursor(cursor, Cursors.Cross);
				Assert.False(View.IsToolCursorBuiltin(cursor));
				View.ResetToolCursor(cursor);
				Assert.True(View.IsToolCursorBuiltin(cursor));
			}
			Assert.Throws<ImageXViewException>(() => View.SetToolCursor(ToolCursor.ToolPanDefault + 1, Cursors.Cross));
			Assert.Throws<ImageXViewException>(() => View.IsToolCursorBuiltin(ToolCursor.ToolPanDefault + 1));
		}

		[Fact]
		public void PrintDrawsTheImageIntoTheRectangleAndRaisesPrintImage()
		{
			using (Bitmap halves = Halves(40, 20, System.Drawing.Imaging.PixelFormat.Format24bppRgb, Color.Red, Color.Blue))
			{
				View.Image = ImageX.FromBitmap(Ix, halves);
			}
			List<PrintImageEventArgs> printed = new List<PrintImageEventArgs>();
			// Records each print and draws a black 2 by 2 square at the page origin after the
			// image.
			View.PrintImage += (sender, e) =>
			{
				printed.Add(e);
				e.Graphics.FillRectangle(Brushes.Black, 0, 0, 2, 2);
				e.Graphics.Dispose();
			};

			using (Bitmap page = new Bitmap(100, 60))
			{
				using (Graphics graphics = Graphics.FromImage(page))
				{
					// Print takes Display units as 1/75 inch; in pixels the rectangle is the one drawn.
					graphics.PageUnit = GraphicsUnit.Pixel;
					graphics.Clear(Color.White);
					// The 40 by 20 image is stretched into 80 by 40 at (10, 10): red over x 10 to
					// 49, blue over 50 to 89, white at x 5, black at (1, 1) from the handler.
					View.Print(graphics, new Rectangle(10, 10, 80, 40));
				}
				Near(Color.Red, page.GetPixel(20, 30));
				Near(Color.Blue, page.GetPixel(80, 30));
				Near(Color.White, page.GetPixel(5, 30));
				Near(Color.Black, page.GetPixel(1, 1));
			}
			using (Bitmap page = new Bitmap(100, 60))
			{
				using (Graphics graphics = Graphics.FromImage(page))
				{
					graphics.PageUnit = GraphicsUnit.Pixel;
					graphics.Clear(Color.White);
					// Each call fills its own 50-wide rectangle: x 40 is the blue half of the
					// first, x 60 the red half of the second.
					View.Print(graphics, new RectangleF(0, 0, 50, 60));
					View.Print(graphics, new Rectangle(50, 0, 50, 60), PrintType.Normal);
				}
				Near(Color.Blue, page.GetPixel(40, 30));
				Near(Color.Red, page.GetPixel(60, 30));
			}
			// Three Print calls raise three PrintImage events, and the first reports the whole
			// image as its ImageRectangle.
			Assert.Equal(3, printed.Count);
			Assert.Equal(new Rectangle(10, 10, 80, 40), printed[0].PrintRectangle);
			Assert.Equal(new Rectangle(0, 0, 40, 20), printed[0].ImageRectangle);
		}

		[Fact]
		public void PaintImageHandlersDrawOnTheViewAfterEachPaint()
		{
			List<PaintImageEventArgs> painted = new List<PaintImageEventArgs>();
			// Draws a black 10 by 10 square at the view's origin after each paint, over the
			// background.
			View.PaintImage += (sender, e) =>
			{
				painted.Add(e);
				e.Graphics.FillRectangle(Brushes.Black, 0, 0, 10, 10);
				e.Graphics.Dispose();
			};
			View.Image = new ImageX(Ix, 40, 20, 24, Color.Red);

			using (Bitmap shot = Shot())
			{
				Near(Color.Black, shot.GetPixel(5, 5));
				Near(Color.Red, shot.GetPixel(100, 50));
			}
			PaintImageEventArgs last = painted.Last();
			// The last paint covers the whole client area at zoom 1 with the full 40 by 20 image.
			Assert.Equal(View.ClientRectangle, last.ScreenRectangle);
			Assert.Equal(new Rectangle(0, 0, 40, 20), last.ImageRectangle);
			Assert.False(last.UpdateRectangle.IsEmpty);
			Assert.Equal(1, last.ZoomFactor);
		}

		[Fact]
		public void CaptureReplacesTheImageWithWhatTheScreenShows()
		{
			View.Image = new ImageX(Ix, 10, 10, 24, Color.White);
			using (Form other = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(400, 300), ClientSize = new Size(60, 40), BackColor = Color.Magenta })
			{
				other.Show();
				Pump();

				// Capturing a window replaces the view's image with its 60 by 40 magenta client
				// area.
				View.CaptureWindow(other.Handle);
				Assert.Equal(other.ClientSize, new Size(View.Image.ImageXData.Width, View.Image.ImageXData.Height));
				Near(Color.Magenta, View.Image.ToBitmap(false).GetPixel(30, 20));

				// A rectangle limits the capture to that 20 by 10 part of the window.
				View.CaptureWindow(other.Handle, new Rectangle(5, 5, 20, 10));
				Assert.Equal(20, View.Image.ImageXData.Width);
				Near(Color.Magenta, View.Image.ToBitmap(false).GetPixel(10, 5));

				// CaptureControl is expected to capture the whole primary screen, so the form
				// shows at its screen location plus 30.
				View.CaptureControl();
				Assert.Equal(Screen.PrimaryScreen.Bounds.Width, View.Image.ImageXData.Width);
				Near(Color.Magenta, View.Image.ToBitmap(false).GetPixel(other.Location.X + 30, other.Location.Y + 30));
			}
		}

		[Fact]
		public void AnImageCopiedToTheClipboardPastesIntoAnotherView()
		{
			View.Image = new ImageX(Ix, 30, 10, 24, Color.Red);
			ImageXView other = new ImageXView(Ix) { Image = new ImageX(Ix, 5, 5, 24, Color.Blue), Dock = DockStyle.Left };
			Form.Controls.Add(other);
			Pump();

			// The default format is pasted first, then Dib, each replacing the other view's image.
			View.CopyToClipboard();
			other.PasteFromClipboard();
			Assert.Equal(30, other.Image.ImageXData.Width);
			Near(Color.Red, other.Image.ToBitmap(false).GetPixel(20, 5));

			View.Image = new ImageX(Ix, 8, 8, 24, Color.Green);
			View.CopyToClipboard(ClipboardFormat.Dib);
			other.PasteFromClipboard();
			Near(Color.Green, other.Image.ToBitmap(false).GetPixel(4, 4));
		}

		[Fact]
		public void ImageInfoOpensItsWindowForAnImageAndNothingWithoutOne()
		{
			List<string> shown = new List<string>();
			// Every 100 ms the timer closes any window titled Image Info; a single entry
			// afterwards means only the call made with an image opened one.
			using (Timer timer = new Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					foreach (Form info in Application.OpenForms.Cast<Form>().Where(form => form.Text == "Image Info").ToList())
					{
						shown.Add(info.Text);
						info.Close();
					}
				};
				timer.Start();

				View.ShowImageInfo();
				Assert.Empty(shown);
				View.Image = new ImageX(Ix, 3, 3, 24, Color.Red);
				View.ShowImageInfo();
			}
			Assert.Equal(new[] { "Image Info" }, shown);
		}
	}
}
