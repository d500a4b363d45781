using System;
using System.IO;
using Xunit;

public class ScreenTests {

	[Fact]
	public void TheScreenShowsStoredValuesAndWritesTypedOnes()
	{
		using (Loopback.Start()) {
			SBPreferences.DeleteAll("");
			SBPreferences.SetString("Key1", "stored");
			SBPreferences.WritePreferences("SBPreferences");
			Loopback.Frames();
			SBPreferences.DeleteAll("");

			// the example as started, with commands typed in: it prints a screen after Start and after each command
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			Console.SetIn(new StringReader("type 1 hello\nclick Write Database\ntype 1 other\nclick Read Database\n"));
			Program.Main(new[] {SBPreferences.ServerName});
			string[] screens = output.ToString().Split("----");
			Assert.Contains("TextField 1: stored", screens[0]);
			Assert.Contains("TextField 1: other", screens[3]);
			Assert.Contains("TextField 1: hello", screens[4]);
			Assert.Contains("Status: READY |SUCCESS|", screens[4]);
		}
	}
}
