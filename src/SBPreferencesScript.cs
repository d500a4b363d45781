using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;

//  PreferencesServer
//
//  Saving and retrieving preferences from Server Database
//
//	HOW TO USE:
//
//	SBPreferences.SetString("key1","some string value")	// set a string (float, int, bool) 	
//	SBPreferences.WritePreferences(dictName);	// Name the dictionary you wish to write
//	SBPreferences.Status						// check to see if the database write 
//													succeeded or failed. When status
//													shows Ready - the database is updated
//	
//	SBPreferences.ReadPreferences(dictName);	// Get latest from Database
//	SBPreferences.Status						// Check for ready and it's done
//	SBPreferences.GetString("key1");			// Read the value out of the dictionary



public enum SBPrefStatus {
	NOT_REQUESTED=0,
	READY=1,
	BUSY_LOADING=2,
	ERROR=3
};

/// <summary>
/// Not referenced by the shown code.
/// </summary>
internal enum BoolQ {
	TRUE=0,
	FALSE=1,
	NULL=2
};
	

public static class SBPreferences {
	
	static private String keyName;
	static public String ServerName = "http://www.prefs-portal.example/DBPortal/SBPreferences.php";
	static private String HashPassword = "SECRET";
	
	/// <summary>
	/// Starting at -100 makes the first check pass at once: at Time.time 0, 0 - (-100) = 100, which
	/// is more than 20.
	/// </summary>
	static private float lastCallTime = -100;
	/// <summary>
	/// Seconds. This is both the read timeout and the interval after which ReadPreferences fetches
	/// again.
	/// </summary>
	static private float lastCallTimeOut = 20;
	
	static private String message = String.Empty;
	
	/// <summary>
	/// Holds every value under its key plus a type letter, so each name can hold one value of each
	/// type. A successful read replaces the whole dictionary.
	/// </summary>
	static private Dictionary<string,object> dictionary = new Dictionary<string,object>();

	static private SBPrefStatus preferenceStatus = SBPrefStatus.NOT_REQUESTED;
	static private bool dirty = false;
	
	
	
	// Local Metohds
	

	//---------------------------
	// Local CoRoutine Server
	//---------------------------	
	
	// SBPreferences Server doesn't have thread awareness
	// this is a local behavior that's created if none exist
	
	static public MonoBehaviour monobehaviour = null;
	static public MonoBehaviour m {
		get {
			if (monobehaviour == null) {
				// Created on first use. DontDestroyOnLoad keeps the host alive across scene loads,
				// so running requests are not cut off.
				GameObject go = new GameObject("zzzPreferenceConnection");
				monobehaviour = (MonoBehaviour)go.AddComponent(typeof(SBPreferencesConnection));
				if (monobehaviour == null) {
					Debug.Log("ERROR - create score getter");
				}
				else {
					GameObject.DontDestroyOnLoad(go);
				}
			}
			return monobehaviour;
		}
	}
	
	
	

	
	//---------------------------
	// Local Accessors
	//---------------------------	
	
	
	// Local Reads/Writes to passed Dictionary	
	// note: juggling Dictionaries between Server & Local is weak and prone to error

	// GET	

	static public bool GetBool(string key)
	{
		// Entries are stored as key + type letter: "score" set as an int lives under "scoreI". An
		// empty key is never found, so the default is returned.
		if (key.Length > 0 && dictionary.ContainsKey(key+"B")) {
			return (bool)dictionary[key+"B"];
		}
		
		return false;
	}
	
	static public bool GetBool(string key,bool defaultVal)
	{
		
		if (key.Length > 0 && dictionary.ContainsKey(key+"B")) {
			return (bool)dictionary[key+"B"];
		}
		
		return defaultVal;
	}
	
	static public int GetInt(string key)
	{
		
		if (key.Length > 0 && dictionary.ContainsKey(key+"I")) {
			return (int)dictionary[key+"I"];
		}

		return 0;
	}

	static public int GetInt(string key,int defaultVal)
	{

		if (key.Length > 0 && dictionary.ContainsKey(key+"I")) {
			return (int)dictionary[key+"I"];
		}
		
		return defaultVal;
	}	
	
	static public float GetFloat(string key)
	{
		if (key.Length > 0 && dictionary.ContainsKey(key+"F")) {
			return (float)dictionary[key+"F"];
		}
		
		return 0;
	}
	
	static public float GetFloat(string key,float defaultVal)
	{
		
		if (key.Length > 0 && dictionary.ContainsKey(key+"F")) {
			return (float)dictionary[key+"F"];
		}
		
		return defaultVal;
	}	
	
	static public string GetString(string key)
	{
		if (key.Length > 0 && dictionary.ContainsKey(key+"S")) {
			return (string)dictionary[key+"S"];
		}

		return String.Empty;
	}	
	
	static public string GetString(string key,string defaultVal)
	{
		if (key.Length > 0 && dictionary.ContainsKey(key+"S")) {
			return (string)dictionary[key+"S"];
		}
		
		return defaultVal;
	}		
	
	// SET	

	static public void SetBool(string key, bool value)
	{
		if (key.Length > 0) {
			// Remove, then Add, because Add throws on a duplicate key. The value in the other type
			// slots is left alone.
			if (dictionary.ContainsKey(key+"B")) {dictionary.Remove(key+"B");}
			dirty = true;
			dictionary.Add(key + "B",value);
		}
	}
	
	static public void SetInt(string key, int value)
	{
		if (key.Length > 0) {
			if (dictionary.ContainsKey(key+"I")) {dictionary.Remove(key+"I");}
			dirty = true;
			dictionary.Add(key + "I",value);
		}
	}
	
	static public void SetFloat(string key, float value)
	{
		if (key.Length > 0) {
			if (dictionary.ContainsKey(key+"F")) {dictionary.Remove(key+"F");}
			dirty = true;
			dictionary.Add(key + "F",value);
		}
	}	
	
	static public void SetString(string key, string value)
	{
		if (key.Length > 0) {
			if (dictionary.ContainsKey(key+"S")) {dictionary.Remove(key+"S");}
			dirty = true;
			dictionary.Add(key + "S",value);
		}
	}		
	
	static public bool HasKey(string key)
	{	// note: no way to check other than key being in the dict
		// True if the name exists under any of the four types.
		if (dictionary.ContainsKey(key+"B") || dictionary.ContainsKey(key+"I") || dictionary.ContainsKey(key+"F") || dictionary.ContainsKey(key+"S")) {
			return true;
		}
		else return false;
	}
	
	static public void DeleteKey(string key)
	{
		if (dictionary.ContainsKey(key+"B")) {dictionary.Remove(key+"B"); dirty = true;}
		if (dictionary.ContainsKey(key+"I")) {dictionary.Remove(key+"I"); dirty = true;}
		if (dictionary.ContainsKey(key+"F")) {dictionary.Remove(key+"F"); dirty = true;}
		if (dictionary.ContainsKey(key+"S")) {dictionary.Remove(key+"S"); dirty = true;}
	}
	
	static public void DeleteAll(string key)
	{	// note: similar to delete dictionary
		// Clears everything and marks the dictionary dirty, so the next write sends an empty
		// dictionary.
		dirty = true;
		dictionary.Clear();
	}
	
	//---------------------------
	// Local Status 
	//---------------------------		

	static public void ResetStatus() 
	{
		preferenceStatus = SBPrefStatus.NOT_REQUESTED;
		message = String.Empty;	
	}

	static public string Message {
		get {return message;}
	}
	
	static public SBPrefStatus Status {
		get {return preferenceStatus;}
	}

	static public SBPrefStatus ReadPreferences(string key) // NON Persistent Method
	{
		// sanity checks
		if (key == String.Empty) {
			message = "Invalid Empty Preference Key";
			return preferenceStatus = SBPrefStatus.ERROR;
		}
		
		if (preferenceStatus == SBPrefStatus.BUSY_LOADING) {
			// just wait - to prevent lock in the case the caller is 100% CPU in some loop
			return SBPrefStatus.BUSY_LOADING;
		}	
		// read from database
		if ( ! dirty && key == keyName && preferenceStatus == SBPrefStatus.READY) {
			message = "Nothing Read - Using Local Preferences";
			return SBPrefStatus.READY;
		}
		else if (dirty || key != keyName || Time.time - lastCallTime > lastCallTimeOut) {	// time sanity
			
			// A read replaces the whole local dictionary, so unsaved local sets are lost.
			if (dirty) {Debug.Log ("WARNING - writing over local values");}
			
			// Returns BUSY_LOADING at once. Callers poll Status or Message for the result.
			m.StartCoroutine(ReadPreferencesCoroutine(key));
			return SBPrefStatus.BUSY_LOADING;
		}
		else return SBPrefStatus.BUSY_LOADING;
	}

	
	
	//---------------------------
	// Local CoRoutines
	//---------------------------		

	
	static public IEnumerator ReadPreferencesCoroutine(string key) {

		// sanity
		if (key == String.Empty) {
			preferenceStatus = SBPrefStatus.ERROR;
			message = "Invalid Empty Preference Key";
			yield break;
		}
		
		if (preferenceStatus == SBPrefStatus.BUSY_LOADING) {
			// just wait - to prevent lock in the case the caller is 100% CPU in some loop
			yield break;
		}	
		
		
		// init
		lastCallTime = Time.time;
		preferenceStatus = SBPrefStatus.BUSY_LOADING;
		message = String.Empty;
		// Recorded at the start, not on success, so a failed read still counts as the current
		// dictionary.
		keyName = key;
		
		// Request From Database
		string urlName = ServerName + "?Req=GET&Key=" + WWW.EscapeURL(key);
		WWW dataSite = new WWW(urlName);
		
		while (!dataSite.isDone) {
			if (Time.time - lastCallTime > lastCallTimeOut) {
				preferenceStatus = SBPrefStatus.ERROR;
				message = "Timeout";
				dataSite.Dispose();
				yield break;
			}
			// Any value that is not a YieldInstruction resumes on the next frame, so this polls
			// once per frame.
			yield return 10;
		}
		try {
			if (dataSite.error == null) {
				// An empty body counts as an error, and the local dictionary is kept.
				if (dataSite.text.Length == 0) {	// special condition
					preferenceStatus = SBPrefStatus.ERROR;
					message = "NO DATA";
				}
				else if ((dictionary = DecodeDictionary(dataSite.text))!=null) {
					preferenceStatus = SBPrefStatus.READY;
					message = "SUCCESS";
					dirty = false;
				}
			}
			else {	// DATABASE read error
				preferenceStatus = SBPrefStatus.ERROR;
				message = dataSite.error;
			}
		}
		catch(Exception e) {
			preferenceStatus = SBPrefStatus.ERROR;
			message = "Conversion Error: " + e.ToString();
		
		}
	}	
	
	static public void WritePreferences(string key) 
	{
		// sanity checks
		if (key == String.Empty) {
			message = "Invalid Empty Preference Key";
			preferenceStatus = SBPrefStatus.ERROR;
			return;
		}
		
		// && binds tighter than ||. A write starts when data changed or the name differs and
		// nothing is loading, or whenever more than 20 s have passed since the last request.
		if ((dirty || key != keyName) && preferenceStatus != SBPrefStatus.BUSY_LOADING || 
			Time.time - lastCallTime > lastCallTimeOut) {	// time sanity
			m.StartCoroutine(WritePreferencesCoroutine(key));
		}
	}	
	
		
		
	static public IEnumerator WritePreferencesCoroutine(string key) {
		
		// sanity
		if (key == String.Empty) {
			preferenceStatus = SBPrefStatus.ERROR;
			message = "Invalid Empty Preference Key";
			yield break;
		}
		
		if (preferenceStatus == SBPrefStatus.BUSY_LOADING) {
			// just wait - to prevent lock in the case the caller is 100% CPU in some loop
			yield break;
		}	
		
		
		// init
		lastCallTime = Time.time;
		preferenceStatus = SBPrefStatus.BUSY_LOADING;
		message = String.Empty;
		keyName = key;
		
		// Request From Database
		// create serialized dictionary
		string encoded = EncodeDictionary(dictionary);
		
		// create checksum key
		string chksum = ChkSum(key + encoded.Substring(10,30));
		
		// url
		string url = ServerName + "?Req=PUT&Key=" + WWW.EscapeURL(key) + "&CHK="+chksum;
		string param = "data="+encoded;	
		// Base64 output is ASCII, so this encoding keeps every character.
		byte[] postdata = System.Text.Encoding.ASCII.GetBytes(param);
	
		WWW dataSite = new WWW(url,postdata);
		
		// wait or time-out
		float timeout = Time.time;
		// Writes use their own 10 s limit, not lastCallTimeOut.
		while (!dataSite.isDone) {
			if (Time.time - timeout > 10) {
				preferenceStatus = SBPrefStatus.ERROR;
				message = "Timeout";
				dataSite.Dispose();
				yield break;
			}
			yield return 10;
		}
		if (dataSite.error == null) {
			// A reply whose last character is '0' counts as failure, and the reply text becomes
			// the message.
			if (dataSite.text.Length > 0 && dataSite.text[dataSite.text.Length-1] == '0') {
				preferenceStatus = SBPrefStatus.ERROR;
				message = dataSite.text;
			}
			else {
				preferenceStatus = SBPrefStatus.READY;
				message = "SUCCESS";
				dirty = false;
			}
		}
		else {
			preferenceStatus = SBPrefStatus.ERROR;
			message = dataSite.error;
		}
	}
	
	//---------------------------
	// Local Utility
	//---------------------------			
	
	
	static public string ChkSum(string inStr) {
		inStr = inStr + HashPassword;
		
		System.Text.ASCIIEncoding encoding=new System.Text.ASCIIEncoding();
		byte[] bytes = encoding.GetBytes(inStr);

		var sha1 = new SHA1CryptoServiceProvider();
		
		byte[] hash = sha1.ComputeHash(bytes);
		// SHA-1 gives 20 bytes, which becomes 40 uppercase hex characters once the dashes are
		// removed.
		return BitConverter.ToString(hash).Replace("-",string.Empty);
	}

	// This function uses a Binary Formatter to serialize a standard dictionary into 
	// a Base64 encoded subsetted string that can be stored in a text field in 
	// a database.
	//
	// NOTES on data types: this wrapper supports the basic types bool, int, float, string
	
	static public string EncodeDictionary(Dictionary<string,object> dataDict) {
		var dictionaryStream = new MemoryStream();
		var binaryFormatter = new BinaryFormatter();
		binaryFormatter.Serialize(dictionaryStream,dataDict);

		// '+' is swapped for '_' here, and DecodeDictionary swaps it back. The two must stay
		// paired.
		string encodedDictionary = Convert.ToBase64String(dictionaryStream.ToArray()).Replace("+","_");
	
		return encodedDictionary;
	}
	
	static public Dictionary<string,object> DecodeDictionary(string dataString) {
		dataString = dataString.Replace("_","+");
		
		var dictionaryStream = new MemoryStream(Convert.FromBase64String(dataString));
		var binaryFormatter = new BinaryFormatter();
		// The binder is set before Deserialize, so every type named in the stream is checked.
		binaryFormatter.Binder = new SBPreferencesBinder();
		
		Dictionary<string,object> dataDict = (Dictionary<string,object>)binaryFormatter.Deserialize(dictionaryStream);	// exceptions happen here...		
				
		return dataDict;
	}	
}


// The behaviour that runs SBPreferences' coroutines: the engine adds no bare MonoBehaviour
sealed class SBPreferencesConnection : MonoBehaviour {
}


// Only lets the deserializer load the dictionary and the basic value types
sealed class SBPreferencesBinder : SerializationBinder {

	/// <summary>
	/// Captures the type name after each '['. In "Dictionary`2[[System.String,
	/// mscorlib],[System.Object, mscorlib]]" it yields System.String and System.Object.
	/// </summary>
	private static readonly Regex TypeArgumentName = new Regex(@"\[([^\[\],\]]+)");
	/// <summary>
	/// Captures each comma-separated token followed by ',' or ']' and containing no '='. For the
	/// same example it yields mscorlib, while "Version=..." and "Culture=..." are skipped.
	/// </summary>
	private static readonly Regex AssemblyReference = new Regex(@",\s*([^\[\],=\s]+)\s*(?=[,\]])");

	public override Type BindToType(string assemblyName, string typeName) {
		if (assemblyName != null && typeName != null && assemblyName.StartsWith("mscorlib") &&
			(IsAllowedGeneric(typeName) || IsBasicType(typeName))) {
			// Null lets the formatter resolve the named type in its default way, which happens
			// only after the checks above.
			return null;
		}
		// Every other type stops deserialization. The exception surfaces as a read error.
		throw new SerializationException("Type not allowed: " + typeName);
	}

	private static bool IsBasicType(string typeName) {
		return typeName == "System.String" || typeName == "System.Boolean" ||
			typeName == "System.Int32" || typeName == "System.Single";
	}

	// generic collections are only accepted when every type argument is a basic type,
	// System.Object or another generic collection, all from mscorlib
	private static bool IsAllowedGeneric(string typeName) {
		// Generic types outside System.Collections.Generic are rejected before their arguments are
		// looked at.
		if (!typeName.StartsWith("System.Collections.Generic.")) return false;
		foreach (Match match in TypeArgumentName.Matches(typeName)) {
			string arg = match.Groups[1].Value.Trim();
			if (!arg.StartsWith("System.Collections.Generic.") && !IsBasicType(arg) && arg != "System.Object") return false;
		}
		foreach (Match match in AssemblyReference.Matches(typeName)) {
			if (!match.Groups[1].Value.StartsWith("mscorlib")) return false;
		}
		return true;
	}
}



public class SBPreferencesGUI : MonoBehaviour {

	private const String OnLineDictionary = "SBPreferences";

	private string val1 = "Reading...";
	private string val2 = "Reading...";
	private string val3 = "Reading...";

	private SBPrefStatus lastStat;
	private string log = String.Empty;
	private string key = "Key4";
	private string val = "Reading...";

	
	public void Start() {
		StartCoroutine(ReadDictionary(OnLineDictionary));
	}
	
	public IEnumerator ReadDictionary(string dict) {
		// Waits for the read to finish before copying values. If a load is already running, the
		// coroutine exits at once, and the fields show whatever is in memory.
		yield return StartCoroutine(SBPreferences.ReadPreferencesCoroutine(dict));
		val1 = SBPreferences.GetString("Key1","Empty");
		val2 = SBPreferences.GetString("Key2","Empty");
		val3 = SBPreferences.GetString("Key3","Empty");
		val  = SBPreferences.GetString(key,"Empty");
	}
	
	

	public void OnGUI() {
		Vector2 pos = new Vector2(10,10);
	
		// window
		GUI.TextArea(new Rect(pos.x,pos.y,500,250),log);
		pos.y += 260;
	
		
		// status
		if (lastStat != SBPreferences.Status) { SBLog("Status: " + SBPreferences.Status + " |" + SBPreferences.Message + "|"); }
		lastStat = SBPreferences.Status;
		
		// commands
		if (SBPreferences.Status == SBPrefStatus.READY || 
			SBPreferences.Status == SBPrefStatus.NOT_REQUESTED || 
			SBPreferences.Status == SBPrefStatus.ERROR) {
			if (GUI.Button(new Rect (pos.x+110,pos.y,100,20),"Write Database")) {
				
				// write to local dictionary
				SBPreferences.SetString("Key1",val1);
				SBPreferences.SetString("Key2",val2);
				SBPreferences.SetString("Key3",val3);
				SBPreferences.SetString(key,val);
				SBLog("Writing Database: SBPreferences");
				// write to server dictionary
				SBPreferences.WritePreferences(OnLineDictionary);
			}
			if (GUI.Button(new Rect (pos.x+320,pos.y,100,20),"Read Database")) {
				SBLog("Reading Database:SBPreferences");
				StartCoroutine(ReadDictionary(OnLineDictionary));
			}
			
		}
	
		else {
			GUI.Label(new Rect(pos.x,pos.y,100,20),"Loading...");
		}
		
		
		// fields
		pos.y += 30;
		GUI.Label(new Rect(pos.x,pos.y,150,20),"Key1");
		val1 = GUI.TextField(new Rect(pos.x+160,pos.y,340,20),val1);
		pos.y += 30;
		GUI.Label(new Rect(pos.x,pos.y,150,20),"Key2");
		val2 = GUI.TextField(new Rect(pos.x+160,pos.y,340,20),val2);
		pos.y += 30;
		GUI.Label(new Rect(pos.x,pos.y,150,20),"Key3");
		val3 = GUI.TextField(new Rect(pos.x+160,pos.y,340,20),val3);
		pos.y += 30;
	
		key = GUI.TextField(new Rect(pos.x,pos.y,150,20),key);
		val = GUI.TextField(new Rect(pos.x+160,pos.y,340,20),val);
	}
	
	private void SBLog(string addText) {
		// Each entry gets its own line in the text area.
		if (!addText.EndsWith("\n")) {addText += "\n";}
		log += addText;
	}
}
