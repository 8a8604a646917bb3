using System;

namespace FBShared
{
	/// <summary>
	/// The settings of one bot in a bot configuration file.
	/// </summary>
	public class BotConfig
	{
		private DateTime _timeCreated;
		private string _inputFolder;
		private string _outputFolder;
		private string _errorFolder;

		/// <summary>
		/// When the bot's configuration was created.
		/// </summary>
		public DateTime TimeCreated
		{
			get
			{
				return _timeCreated;
			}
			set
			{
				_timeCreated = value;
			}
		}

		/// <summary>
		/// Folder the bot reads its files from.
		/// </summary>
		public string InputFolder
		{
			get
			{
				return _inputFolder;
			}
			set
			{
				_inputFolder = value;
			}
		}

		/// <summary>
		/// Folder the bot writes its results to.
		/// </summary>
		public string OutputFolder
		{
			get
			{
				return _outputFolder;
			}
			set
			{
				_outputFolder = value;
			}
		}

		/// <summary>
		/// Folder the bot moves failed files to.
		/// </summary>
		public string ErrorFolder
		{
			get
			{
				return _errorFolder;
			}
			set
			{
				_errorFolder = value;
			}
		}
	}
}
