/*
 * Checks that AppConfig keeps names and values through a save and a load. The values include a
 * name with spaces, XML special characters, a null value and a character above 0xFF. A second test
 * checks that an unreadable file's path appears in the error.
 */
using System;
using System.IO;
using Aladdin.Services;
using Xunit;

namespace Docman2.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void AppConfigSaveAndLoadKeepNamesAndValues()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			XmlRegistry registry = new XmlRegistry();
			// The nesting matches the path TYPES : ALD_SQL\VIEW read back below.
			ConfigNode view = new ConfigNode("VIEW", new ConfigNode("TYPES : ALD_SQL", registry));
			new ConfigValue("1", view, "Код");
			new ConfigValue("имя с пробелом", view, "a < b & \"c\"");
			new ConfigValue("пусто", view, null);
			// код "№" больше 0xFF
			new ConfigValue("№ 1", view, "Номер");
			registry.Save(path);

			AppConfig.Load(path);
			AppConfig.Save();
			AppConfig.Load(path);

			ConfigNode loaded = AppConfig.GetNode(@"TYPES : ALD_SQL\VIEW");
			Assert.Equal("Код", loaded.GetString("1"));
			Assert.Equal("a < b & \"c\"", loaded.GetString("имя с пробелом"));
			Assert.True(loaded.IsNull("пусто"));
			Assert.Equal("Номер", loaded.GetString("№ 1"));
			// Exactly four values, so nothing was added or split during the round trip.
			Assert.Equal(4, loaded.Nodes.Count);
			File.Delete(path);
		}

		[Fact]
		public void LoadOfBrokenFileNamesThePath()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			// Element A is never closed, so the file is not well-formed XML.
			File.WriteAllText(path, "<n:XmlConfig><n:A></n:XmlConfig>");
			AladdinException error = Assert.Throws<AladdinException>(() => AppConfig.Load(path));
			Assert.Contains(path, error.ToString());
			File.Delete(path);
		}
	}
}
