using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace FBShared
{
	/// <summary>
	/// Reads and writes bot configuration files: an XML root element holding one Bot element per
	/// bot, named by its Name attribute, with one child element per setting.
	/// </summary>
	public static class ConfigManager
	{
		const string BotElement = "Bot";
		const string NameAttribute = "Name";

		/// <summary>
		/// Reads every bot of the configuration file at <paramref name="path"/>, keyed by bot name.
		/// </summary>
		public static Dictionary<string, BotConfig> GetAllBotConfigs(string path)
		{
			var configs = new Dictionary<string, BotConfig>();
			foreach (var bot in XDocument.Load(path).Root.Elements(BotElement))
			{
				var timeCreated = (string)bot.Element("TimeCreated");
				var config = new BotConfig();
				if (timeCreated != null)
				{
					config.TimeCreated = XmlConvert.ToDateTime(timeCreated, XmlDateTimeSerializationMode.RoundtripKind);
				}
				config.InputFolder = (string)bot.Element("InputFolder");
				config.OutputFolder = (string)bot.Element("OutputFolder");
				config.ErrorFolder = (string)bot.Element("ErrorFolder");
				configs[(string)bot.Attribute(NameAttribute)] = config;
			}
			return configs;
		}

		/// <summary>
		/// Writes the settings of the bot <paramref name="name"/> into the configuration file at
		/// <paramref name="path"/>, adding the bot if the file has none of that name. Every other
		/// element of the file is kept as it was.
		/// </summary>
		public static void SaveBotConfig(string path, BotConfig config, string name)
		{
			var document = XDocument.Load(path, LoadOptions.PreserveWhitespace);
			XElement bot = null;
			foreach (var candidate in document.Root.Elements(BotElement))
			{
				if (bot == null && (string)candidate.Attribute(NameAttribute) == name)
				{
					bot = candidate;
				}
			}
			if (bot == null)
			{
				bot = new XElement(BotElement, new XAttribute(NameAttribute, name));
				document.Root.Add(bot);
			}
			bot.SetElementValue("TimeCreated", XmlConvert.ToString(config.TimeCreated, XmlDateTimeSerializationMode.RoundtripKind));
			bot.SetElementValue("InputFolder", config.InputFolder);
			bot.SetElementValue("OutputFolder", config.OutputFolder);
			bot.SetElementValue("ErrorFolder", config.ErrorFolder);
			document.Save(path, SaveOptions.DisableFormatting);
		}
	}
}
