/*
 * Tests run the cfggen program in-process against copies of a template configuration, checking its
 * exit code, its printed output and the file it leaves behind. One test also checks that
 * ConfigManager rewrites one named bot without touching the others. Each test gets its own
 * temporary folder, which is deleted with its contents when xUnit disposes the test instance.
 */
using System;
using System.IO;
using System.Xml.Linq;
using FBShared;
using Xunit;

namespace cfggen.Tests
{
	public class CfggenTests : IDisposable
	{
		readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public void Dispose() => Directory.Delete(_dir, true);

		// Runs cfggen.exe as the program's own entry point and returns its exit code and output.
		static int Run(out string output, params string[] args)
		{
			// The previous writer is restored in the finally block, so a failing run does not
			// leave later tests writing into this StringWriter. The output is read there too, so
			// it is set even when the run throws.
			var previous = Console.Out;
			var writer = new StringWriter();
			Console.SetOut(writer);
			try
			{
				// ExecuteAssembly runs the program's entry point in this AppDomain and returns the
				// integer that Main returns, which is the exit code the tests check.
				return AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cfggen.exe"), args);
			}
			finally
			{
				Console.SetOut(previous);
				output = writer.ToString();
			}
		}

		string Template(string name)
		{
			var path = Path.Combine(_dir, name);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template.xml"), path);
			return path;
		}

		[Fact]
		public void RewritesTheBotsFoldersAndTimeKeepingOtherSettings()
		{
			var path = Template("one.xml");
			// A second of margin on each side keeps the time check from failing on rounding
			// between the test's clock reading and the program's.
			var before = DateTime.Now.AddSeconds(-1);

			Assert.Equal(0, Run(out _, path, "/opt/bots"));

			var bot = Assert.Single(ConfigManager.GetAllBotConfigs(path)).Value;
			Assert.Equal(Path.Combine("/opt/bots", "input"), bot.InputFolder);
			Assert.Equal(Path.Combine("/opt/bots", "output"), bot.OutputFolder);
			Assert.Equal(Path.Combine("/opt/bots", "error"), bot.ErrorFolder);
			Assert.Equal(DateTimeKind.Local, bot.TimeCreated.Kind);
			Assert.InRange(bot.TimeCreated, before, DateTime.Now.AddSeconds(1));
			// The program does not write PollSeconds, so it must still hold the template's value.
			Assert.Equal("30", XDocument.Load(path).Root.Element("Bot").Element("PollSeconds").Value);
		}

		[Fact]
		public void WrongArgumentCountPrintsUsage()
		{
			var path = Template("usage.xml");
			var text = File.ReadAllText(path);

			Assert.Equal(1, Run(out var output, path));

			Assert.Equal("Usage: cfggen template installdir", output.Trim());
			// A usage error must leave the template byte for byte as it was.
			Assert.Equal(text, File.ReadAllText(path));
		}

		[Theory]
		[InlineData("<BotConfigs />")]
		[InlineData("<BotConfigs><Bot Name=\"a\" /><Bot Name=\"b\" /></BotConfigs>")]
		public void RefusesTemplatesWithoutExactlyOneBot(string xml)
		{
			var path = Path.Combine(_dir, "bots.xml");
			File.WriteAllText(path, xml);

			Assert.Equal(1, Run(out var output, path, "/opt/bots"));

			Assert.Contains("only supports configuration files with 1 bot", output);
			Assert.Equal(xml, File.ReadAllText(path));
		}

		[Fact]
		public void SavingOneBotLeavesTheOthersAsTheyWere()
		{
			var path = Path.Combine(_dir, "two.xml");
			File.WriteAllText(path, "<BotConfigs><Bot Name=\"a\"><InputFolder>x</InputFolder></Bot><Bot Name=\"b\"><InputFolder>y</InputFolder></Bot></BotConfigs>");
			// A UTC time checks that the round-trip serialization keeps the DateTime kind as well
			// as the value.
			var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);

			ConfigManager.SaveBotConfig(path, new BotConfig { TimeCreated = time, InputFolder = "z" }, "b");

			var configs = ConfigManager.GetAllBotConfigs(path);
			Assert.Equal("x", configs["a"].InputFolder);
			Assert.Equal("z", configs["b"].InputFolder);
			Assert.Equal(time, configs["b"].TimeCreated);
		}
	}
}
