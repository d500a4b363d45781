using UnityEngine;

// BASIC GAME CONTROLLER EXAMPLE

// This script uses a singleton closure to 
// enable singleton functionality in any GameObject
// In this Example - Game Controller is designed to manage game state
// and provide persistent data functions via the Static methods, functions and variables

public class SBGC : MonoBehaviour {

	private static SBGC instance;
	public static SBGC i {
		get {
			if (instance == null) {
				// The tag lookup runs only while nothing is cached, so a missing controller is
				// searched for again, and logged again, on every access.
				instance = (SBGC)GameObject.FindWithTag("GameController")?.GetComponent(typeof(SBGC));
				if (instance == null) 
		        { 
					Debug.Log("ERROR - No Instance of Game Controller"); 
		        }
			}
			return instance;
		}
	}


	//***************************************************************
	// Persistent Data Initializer - stores Static values between loads
	

	private float deltaTime_mod_save = 1;
	/// <summary>
	/// Static, so the speed outlives this object and scene loads, and deltaTime can read it without
	/// an instance.
	/// </summary>
	public static float deltaTime_mod = 1;
	


	public void Awake()
	{
		// Do Init
		// Make sure object has correct Tag
		if (this.tag != "GameController") {
			Debug.LogError("ERROR - GameController does not have tag set correctly");
			// Pauses the editor on the spot so a mistagged controller is caught at once.
			Debug.Break();
		}
	}


	//Technique for individual changes to timestamps
	public static float deltaTime
	{
		// For example, a mod of 0.5 and a frame of 0.02 s give 0.01; a mod of 0 gives 0, which is
		// how Pause stops scaled motion.
		get {return deltaTime_mod * Time.deltaTime;}	
	}
	
	public static float deltaSpeed
	{
		get {return deltaTime_mod;}
		set {deltaTime_mod = value;}
	}
	
	

	// store Pause State
	public void Pause(bool pause)
	{
		// Only a positive speed is saved. Pausing twice therefore keeps the earlier speed, such as
		// 2, instead of saving 0.
		if (deltaTime_mod > 0) deltaTime_mod_save = deltaTime_mod;
		if (pause) {
			SBGC.deltaTime_mod = 0;
		}
		else {
			SBGC.deltaTime_mod = deltaTime_mod_save;
		}
	}
}
