/*
 * Tests of the ImagXpress workspace: joining a container and disposing its views, logging errors
 * while debugging, rejecting bad settings and a missing workspace, and showing the About box.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DorreVik.WinForms.ImagXpress9.Tests
{
	public class WorkspaceTests
	{
		[Fact]
		public void AWorkspaceJoinsItsContainerAndDisposesItsViews()
		{
			Container container = new Container();
			ImagXpress workspace = new ImagXpress(container);
			ImageXView view = new ImageXView(workspace);

			Assert.Contains(workspace, container.Components.Cast<IComponent>());
			Assert.NotNull(workspace.Licensing);
			// Disposing the workspace disposes the views built on it, and makes it refuse to
			// create images.
			workspace.Dispose();

			Assert.True(view.IsDisposed);
			Assert.Throws<ImagXpressException>(() => new ImageX(workspace));
			using (ImagXpress plain = new ImagXpress())
			{
				Assert.NotNull(plain.Licensing);
				new ImageX(plain).Dispose();
			}
		}

		[Fact]
		public void ErrorsAreLoggedWithTheirCallAndCauseWhileDebugging()
		{
			string log = Path.GetTempFileName();
			using (ImagXpress workspace = new ImagXpress())
			{
				workspace.Debug = true;
				workspace.DebugLogFile = log;
				workspace.DebugErrorLevel = DebugErrorLevel.Detailed;
				// With Detailed level the log is expected to name the error, its number, the
				// engine call and the cause.
				Assert.Throws<ImageXException>(() => ImageX.FromFile(workspace, "/missing.png"));
			}
			Assert.Contains("ErrorFileRead (6) in IX_LoadFile: no file /missing.png", File.ReadAllText(log));
			File.Delete(log);
		}

		[Fact]
		public void InvalidSettingsAndAMissingWorkspaceThrow()
		{
			using (ImagXpress workspace = new ImagXpress())
			{
				Assert.Throws<InvalidEnumArgumentException>(() => workspace.DebugErrorLevel = (DebugErrorLevel)7);
				// Both 0 and 101 are out of range; each is wrapped with an
				// ArgumentOutOfRangeException inside, and the value stays 10.
				foreach (int percent in new[] { 0, 101 })
				{
					ImagXpressException error = Assert.Throws<ImagXpressException>(() => workspace.ProgressPercent = percent);
					Assert.IsType<ArgumentOutOfRangeException>(error.InnerException);
				}
				Assert.Equal(10, workspace.ProgressPercent);
			}
			ImageXException missing = Assert.Throws<ImageXException>(() => new ImageX(null));
			Assert.Equal("A valid ImagXpress component must be passed in.", missing.Message);
		}

		[Fact]
		public void TheAboutBoxNamesTheLibraryAndClosesWithOk()
		{
			string shown = null;
			using (ImagXpress workspace = new ImagXpress())
			using (Timer timer = new Timer { Interval = 200 })
			{
				// Every 200 ms the timer looks for the About window, stops, joins its control
				// texts and presses OK, which lets AboutBox return.
				timer.Tick += (sender, e) =>
				{
					Form about = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text.StartsWith("About"));
					if (about != null)
					{
						timer.Stop();
						shown = string.Join(" ", about.Controls.Cast<Control>().Select(control => control.Text));
						((Button)about.AcceptButton).PerformClick();
					}
				};
				timer.Start();
				workspace.AboutBox();
			}
			Assert.Contains("DorreVik.WinForms.ImagXpress9", shown);
			Assert.Contains("Version " + typeof(ImagXpress).Assembly.GetName().Version, shown);
		}
	}
}
