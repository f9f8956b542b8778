/*
 * Checks the INI rules of Config, and how Config2 pairs a user file, named by a path relative to
 * the application data folder, with the system file that a plain Config reads. Each Config2 test
 * uses a new GUID-named path, so no file from an earlier run is read.
 */
using System;
using System.IO;
using CyvaRia;
using Xunit;

namespace BackEnd.Tests
{
	public class SettingsTests
	{
		static string NewRelativePath()
		{
			return Path.Combine("BackEndTests", Guid.NewGuid().ToString("N"), "user.ini");
		}

		[Fact]
		public void UserValueIsSavedAndMissingKeyComesFromSystemFile()
		{
			string relatPath = NewRelativePath();
			Config2 config = new Config2(relatPath);
			Assert.True(config.Load());
			config["Database"] = "data.sdf";
			config["Window", "Width"] = "640";
			// Shared is written only to the system file, yet again["Shared"] must still find it,
			// because the user file has no such key.
			config.Sys["Shared"] = "from the system file";
			Assert.True(config.Save());

			Config2 again = new Config2(relatPath);
			Assert.True(again.Load());
			Assert.True(again.IsLoaded);
			Assert.Equal("data.sdf", again["Database"]);
			Assert.Equal("640", again["Window", "Width"]);
			Assert.Equal("from the system file", again["Shared"]);
		}

		[Fact]
		public void SystemFileIsLoadedAndSavedWhenTheUserFileIsInUse()
		{
			string relatPath = NewRelativePath();
			string userPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), relatPath);
			Directory.CreateDirectory(Path.GetDirectoryName(userPath));
			Config2 config = new Config2(relatPath);
			// While the user file is held open with no sharing, its load and save fail, but the
			// system file must still load, and the value set in it must still be saved.
			using (new FileStream(userPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
			{
				Assert.False(config.Load());
				Assert.True(config.Sys.IsLoaded);
				config.Sys["Kept"] = relatPath;
				Assert.False(config.Save());
			}
			Config sys = new Config();
			Assert.True(sys.Load());
			Assert.Equal(relatPath, sys["Kept"]);
		}

		[Fact]
		public void IniRules()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
			// Comment lines are skipped even when they hold '=', a value splits at its first '=',
			// and names match in any case.
			File.WriteAllLines(path, new[] { "; a comment=1", "top = 1", "", "[Section]", "Key=a=b", ";Skipped=2" });
			Config config = new Config(path);
			Assert.True(config.Load());

			Assert.Equal("1", config["TOP"]);
			Assert.Equal("a=b", config["section", "key"]);
			Assert.Equal("", config["section", "Skipped"]);
			Assert.Equal("", config["; a comment"]);
			Assert.Equal("", config["Key"]);

			// With Autosave on, the indexer write alone saves the file, and the keys read earlier
			// are kept in it.
			config.Autosave = true;
			config["Section", "New"] = "saved";
			Config reread = new Config(path);
			Assert.True(reread.Load());
			Assert.Equal("saved", reread["Section", "New"]);
			Assert.Equal("1", reread["top"]);
		}
	}
}
