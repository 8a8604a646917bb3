using System;

namespace FBShared
{
	/// <summary>
	/// The settings of one bot in a bot configuration file.
	/// </summary>
	public class BotConfig
	{
		/// <summary>When the bot's configuration was created.</summary>
		public DateTime TimeCreated { get; set; }

		/// <summary>Folder the bot reads its files from.</summary>
		public string InputFolder { get; set; }

		/// <summary>Folder the bot writes its results to.</summary>
		public string OutputFolder { get; set; }

		/// <summary>Folder the bot moves failed files to.</summary>
		public string ErrorFolder { get; set; }
	}
}
