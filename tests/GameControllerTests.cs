/*
 * Tests the game controller on the stub engine: its tag check in Awake, and the game time that
 * each frame scales by deltaSpeed, which pausing zeroes and resuming restores.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// the scripts keep static state (the preferences, the running coroutines): one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameControllerTests {

	[Fact]
	public void ControllerIsFoundByItsTagAndAwakeChecksTheTag()
	{
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		GameObject controller = new GameObject("GameController");
		controller.tag = "GameController";
		((SBGC)controller.AddComponent(typeof(SBGC))).Awake();
		Assert.Equal(String.Empty, output.ToString());
		Assert.NotNull(SBGC.i);
		Assert.Same(GameObject.FindWithTag("GameController").GetComponent(typeof(SBGC)), SBGC.i);

		((SBGC)new GameObject("Untagged").AddComponent(typeof(SBGC))).Awake();
		Assert.Contains("ERROR - GameController does not have tag set correctly", output.ToString());
		Assert.Contains("Debug.Break", output.ToString());
	}

	[Fact]
	public void GameTimeFollowsTheSpeedAndPauseKeepsIt()
	{
		SBGC controller = (SBGC)new GameObject("Timer").AddComponent(typeof(SBGC));
		SBGC.deltaSpeed = 2;
		// Sleeping lets the stub's stopwatch advance, so Time.deltaTime is above zero; at speed 2,
		// 0.005 s of real time gives 0.010 s of game time.
		Thread.Sleep(5);
		MonoBehaviour.RunFrame();
		Assert.True(Time.deltaTime > 0);
		Assert.Equal(2 * Time.deltaTime, SBGC.deltaTime);

		controller.Pause(true);
		// A second pause must not overwrite the saved speed with 0, or resuming would give 0, not
		// 2.
		controller.Pause(true);
		Assert.Equal(0, SBGC.deltaSpeed);
		Assert.Equal(0, SBGC.deltaTime);
		controller.Pause(false);
		Assert.Equal(2, SBGC.deltaSpeed);
		SBGC.deltaSpeed = 1;
	}
}
