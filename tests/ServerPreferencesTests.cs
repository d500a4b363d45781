/*
 * Tests reading and writing whole preference dictionaries through the loopback server replacement.
 * Each write or read starts a coroutine, Loopback.Frames runs frames until it ends, and then
 * Status and Message tell the outcome. The cases are a round trip of each value type, a missing
 * name, an empty name, data with a type the binder refuses, a repeated read, a refused checksum
 * and a server that is gone.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class ServerPreferencesTests {

	/// <summary>
	/// Starts the read coroutine directly rather than through ReadPreferences, then runs frames
	/// until it ends.
	/// </summary>
	static private void Read(string dictionary)
	{
		SBPreferences.m.StartCoroutine(SBPreferences.ReadPreferencesCoroutine(dictionary));
		Loopback.Frames();
	}

	[Fact]
	public void WrittenPreferencesComeBackFromTheServer()
	{
		using (Loopback.Start()) {
			SBPreferences.DeleteAll("");
			SBPreferences.SetBool("b", true);
			SBPreferences.SetInt("i", 42);
			SBPreferences.SetFloat("f", 0.25f);
			SBPreferences.SetString("s", "text");
			SBPreferences.WritePreferences("Player");
			// The write has only started: its request is still out until frames run.
			Assert.Equal(SBPrefStatus.BUSY_LOADING, SBPreferences.Status);
			Loopback.Frames();
			Assert.Equal(SBPrefStatus.READY, SBPreferences.Status);
			Assert.Equal("SUCCESS", SBPreferences.Message);

			SBPreferences.DeleteAll("");
			Read("Player");
			Assert.Equal(SBPrefStatus.READY, SBPreferences.Status);
			Assert.Equal("SUCCESS", SBPreferences.Message);
			Assert.True(SBPreferences.GetBool("b"));
			Assert.Equal(42, SBPreferences.GetInt("i"));
			Assert.Equal(0.25f, SBPreferences.GetFloat("f"));
			Assert.Equal("text", SBPreferences.GetString("s"));

			// the same clean dictionary under another name, at once
			SBPreferences.WritePreferences("Copy");
			Loopback.Frames();
			SBPreferences.DeleteAll("");
			Read("Copy");
			Assert.Equal(42, SBPreferences.GetInt("i"));
		}
	}

	[Fact]
	public async Task ReadReportsMissingEmptyForeignAndUnchangedDictionaries()
	{
		using (Loopback.Start()) {
			Read("Never");
			Assert.Equal(SBPrefStatus.ERROR, SBPreferences.Status);
			Assert.Equal("NO DATA", SBPreferences.Message);

			SBPreferences.ResetStatus();
			// An empty name fails at once, without a request.
			Assert.Equal(SBPrefStatus.ERROR, SBPreferences.ReadPreferences(""));
			Assert.Equal("Invalid Empty Preference Key", SBPreferences.Message);
			SBPreferences.ResetStatus();
			SBPreferences.WritePreferences("");
			Assert.Equal(SBPrefStatus.ERROR, SBPreferences.Status);
			Assert.Equal("Invalid Empty Preference Key", SBPreferences.Message);

			// stored by another client: a value of a type that SBPreferencesBinder does not admit
			// (a bare DateTime is written as a primitive, which the binder is never asked about)
			string data = SBPreferences.EncodeDictionary(new Dictionary<string,object> {{"whenD", new List<DateTime> {DateTime.Now}}});
			// Signed the way the server checks a PUT, with SBPreferences.ChkSum, so this server
			// accepts the foreign data and replies 1.
			string url = SBPreferences.ServerName + "?Req=PUT&Key=Foreign&CHK=" + SBPreferences.ChkSum("Foreign" + data.Substring(10,30));
			using (HttpClient client = new HttpClient()) {
				HttpResponseMessage reply = await client.PostAsync(url, new StringContent("data=" + data, Encoding.ASCII, "application/x-www-form-urlencoded"));
				Assert.Equal("1", await reply.Content.ReadAsStringAsync());
			}
			Read("Foreign");
			Assert.Equal(SBPrefStatus.ERROR, SBPreferences.Status);
			Assert.StartsWith("Conversion Error: ", SBPreferences.Message);

			SBPreferences.SetString("s", "clean");
			SBPreferences.WritePreferences("Clean");
			Loopback.Frames();
			Read("Clean");
			// Reading the same name again right after a read starts nothing and keeps the local
			// values.
			Assert.Equal(SBPrefStatus.READY, SBPreferences.ReadPreferences("Clean"));
			Assert.Equal("Nothing Read - Using Local Preferences", SBPreferences.Message);
			Assert.Equal(SBPrefStatus.BUSY_LOADING, SBPreferences.ReadPreferences("Never"));
			Loopback.Frames();
			Assert.Equal("NO DATA", SBPreferences.Message);
		}
	}

	[Fact]
	public void WriteReportsARefusalAndANetworkFailure()
	{
		// The server's secret differs from the one SBPreferences.ChkSum uses, so the checksum is
		// refused with a reply ending in 0.
		using (Loopback.Start("ANOTHER SECRET")) {
			SBPreferences.SetString("s", "refused");
			SBPreferences.WritePreferences("Player");
			Loopback.Frames();
			Assert.Equal(SBPrefStatus.ERROR, SBPreferences.Status);
			Assert.EndsWith("0", SBPreferences.Message);
		}
		string refusal = SBPreferences.Message;
		// The using block has closed the listener, so this write fails in the network call and
		// reports that error instead of the refusal.
		SBPreferences.WritePreferences("Player");
		Loopback.Frames();
		Assert.Equal(SBPrefStatus.ERROR, SBPreferences.Status);
		Assert.NotEmpty(SBPreferences.Message);
		Assert.NotEqual(refusal, SBPreferences.Message);
	}
}
