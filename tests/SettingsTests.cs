/*
 * Checks drasaNiaXml against a copy of drasaNia.xml in a temporary folder, made current because
 * the settings are read from the current directory. The name and update rate setters save at once,
 * as a fresh instance and the file itself show. The getters cut the name to 11 characters and
 * raise a rate below 500 to 500. The database host setter leaves the file as it was.
 */
using System;
using System.IO;
using System.Xml;
using DrasaNia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SettingsTests
{
	[Fact]
	public void settingsCutNamesRaiseTheRateAndSaveFromTheSetters()
	{
		string home = Environment.CurrentDirectory;
		string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(dir);
		File.Copy(Path.Combine(home, "drasaNia.xml"), Path.Combine(dir, "drasaNia.xml"));
		try
		{
			Environment.CurrentDirectory = dir;
			drasaNiaXml settings = new drasaNiaXml();
			settings.DRASANIA_USER_NAME = "ABCDEFGHIJKLMN";
			settings.DRASANIA_USER_UPDATERATE = 100;
			settings.DRASANIA_DATABASE_HOST = "in.memory.only";

			drasaNiaXml reloaded = new drasaNiaXml();
			Assert.Equal("ABCDEFGHIJK", reloaded.DRASANIA_USER_NAME);
			Assert.Equal(500, reloaded.DRASANIA_USER_UPDATERATE);
			Assert.Equal("127.0.0.1", reloaded.DRASANIA_DATABASE_HOST);
			XmlDocument saved = new XmlDocument();
			saved.Load("drasaNia.xml");
			Assert.Equal("ABCDEFGHIJKLMN", saved.SelectSingleNode("/drasaNia/user/name").InnerText);
			Assert.Equal("100", saved.SelectSingleNode("/drasaNia/user/updaterate").InnerText);

			reloaded.DRASANIA_USER_UPDATERATE = 501;
			Assert.Equal(501, reloaded.DRASANIA_USER_UPDATERATE);
		}
		finally
		{
			Environment.CurrentDirectory = home;
			Directory.Delete(dir, true);
		}
	}
}
