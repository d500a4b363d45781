/*
 * Tests the local preferences alone, with no server: one key holding a value of each type at once,
 * an empty key being ignored, defaults for missing keys, and deleting one key or all.
 */
using Xunit;

public class LocalPreferencesTests {

	[Fact]
	public void OneKeyKeepsItsTypesApartAndAnEmptyKeyIsIgnored()
	{
		// Preferences are static, so values left by earlier tests are cleared first.
		SBPreferences.DeleteAll("");
		SBPreferences.SetBool("k", true);
		SBPreferences.SetInt("k", 7);
		SBPreferences.SetInt("k", 8);
		SBPreferences.SetFloat("k", 1.5f);
		SBPreferences.SetString("k", "text");
		Assert.True(SBPreferences.GetBool("k"));
		Assert.Equal(8, SBPreferences.GetInt("k"));
		Assert.Equal(1.5f, SBPreferences.GetFloat("k", 2));
		Assert.Equal("text", SBPreferences.GetString("k"));
		Assert.True(SBPreferences.HasKey("k"));

		SBPreferences.SetString("", "ignored");
		Assert.False(SBPreferences.HasKey(""));
		Assert.Equal("default", SBPreferences.GetString("", "default"));
		Assert.False(SBPreferences.GetBool("missing"));
		Assert.Equal(3, SBPreferences.GetInt("missing", 3));

		SBPreferences.DeleteKey("k");
		Assert.False(SBPreferences.HasKey("k"));
		SBPreferences.SetBool("other", false);
		SBPreferences.DeleteAll("");
		Assert.False(SBPreferences.HasKey("other"));
	}
}
