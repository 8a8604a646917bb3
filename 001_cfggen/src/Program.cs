/*
 * Loads bot configs from the template file, requires exactly one, points its input, output and
 * error folders under the install directory, stamps the creation time and saves it back to the
 * same template file.
 */
using System.IO;
using System;
using FBShared;

namespace cfggen
{
	class Program
	{
		const string msgUsage = "Usage: cfggen template installdir";
		const string msgTooManyBots = "Error: This program only supports configuration files with 1 bot.";
		static void ModCfg(BotConfig config, string rootDir)
		{
			config.TimeCreated = DateTime.Now;
			config.InputFolder = Path.Combine(rootDir, "input");
			config.OutputFolder = Path.Combine(rootDir, "output");
			config.ErrorFolder = Path.Combine(rootDir, "error");
		}
		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine(msgUsage);
				return 1;
			}

			var allConfigs = ConfigManager.GetAllBotConfigs(args[0]);
			// A template with zero configs also fails here, with the too-many-bots message.
			if (allConfigs.Count != 1)
			{
				Console.WriteLine(msgTooManyBots);
				return 1;
			}

			foreach (var keyVal in allConfigs)
			{
				ModCfg(keyVal.Value, args[1]);
				ConfigManager.SaveBotConfig(args[0], keyVal.Value, keyVal.Key);
			}
			
			return 0;
		}
	}
}
