/*
 * Runs BulletCam the way the example host does, then checks the world, the time scale and the
 * captured console output. Each test object sends Console to its own StringWriter, points the
 * current directory at the build folder so the shipped ini is used, and restarts the game.
 * StartWith swaps in a temporary ini and restarts again. Parallel runs are off because Game,
 * World, Program.Script, Console output and the current directory are shared by the whole process.
 */
using System;
using System.IO;
using GTA;
using GTA.Math;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// BulletCam as the example host runs it: a fresh game, one frame after each action, the result read from the world and the output.
public class BulletCamTests
{
	/// <summary>
	/// StartWith replaces this writer, so output from the constructor's start with the shipped ini
	/// is dropped before a test's own settings load.
	/// </summary>
	StringWriter output = new StringWriter();

	public BulletCamTests() {
		Console.SetOut(output);
		Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory; // holds the shipped scripts/BulletCam.ini
		Program.Start();
	}

	/// <summary>
	/// The current directory has to change before Program.Start, so that the restart picks up the
	/// ini written here. Settings lines go under [Configuration].
	/// </summary>
	void StartWith(string settings) {
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(Path.Combine(folder, "scripts"));
		File.WriteAllText(Path.Combine(folder, "scripts", "BulletCam.ini"), "[Configuration]\n" + settings);
		Environment.CurrentDirectory = folder;
		Console.SetOut(output = new StringWriter());
		Program.Start();
	}

	void Do(params string[] lines) {
		foreach (string line in lines) Program.Do(line);
	}

	/// <summary>
	/// Index 1 is the ped that G spawned, since Game.Start puts the player's ped first. With the
	/// player at the origin facing +Y, that ped stands at (0, 20, 0), where the aim points.
	/// </summary>
	Ped ShootAtSpawnedTarget() {
		Do("key G", "weapon HeavySniper", "aim 0 20 0", "shoot");
		return World.GetAllPeds()[1];
	}

	[Fact]
	public void SettingsChooseTheToggleKeyAndStartOff() {
		StartWith("EnableScript=F5\nEnableOnStartup=false");
		// F11 is the default toggle, so with EnableScript=F5 it does nothing. While the script is
		// off, the heavy sniper aim leaves the time scale at 1.
		Do("weapon HeavySniper", "aim 0 20 0", "key F11", "aim 0 20 0");
		Assert.Equal(1f, Game.TimeScale);
		Do("key F5", "aim 0 20 0");
		Assert.Equal(0.6f, Game.TimeScale);
		// The F5 subtitle is the only output, so starting off prints nothing.
		Assert.Equal("Subtitle: BulletCam Mod Activated!" + Environment.NewLine, output.ToString());
	}

	[Fact]
	public void MalformedSettingIsNotified() {
		StartWith("EnableScript=F99");
		Assert.StartsWith("Notification: ~r~Error~w~: BulletCam.ini didn't load", output.ToString());
	}

	[Fact]
	public void ToggleKeyEndsTheBulletCamAtOnce() {
		Assert.Contains("BulletCam Mod Activated (Default)!", output.ToString());
		ShootAtSpawnedTarget();
		// One 16 ms frame after the shot lets the bullet cam start before F11 stops it.
		Do("wait 16", "key F11");
		Assert.Contains("BulletCam Mod Deactivated!", output.ToString());
		Assert.Equal(1f, Game.TimeScale);
		Assert.Null(World.RenderingCamera);
		Assert.True(Game.Player.CanControlCharacter);
		Do("key F11");
		Assert.Contains("BulletCam Mod Activated!", output.ToString());
	}

	[Fact]
	public void GSpawnsATargetTwentyMetresAhead() {
		Do("player 5 5 3 90", "key G");
		// Heading 90 turns the forward vector to (-1, 0, 0), so 20 m ahead of (5, 5, 3) gives x =
		// -15. The target is expected on the ground, at height 0.
		Assert.True(World.GetAllPeds()[1].Position.DistanceTo(new Vector3(-15f, 5f, 0f)) < 0.01f);
	}

	[Fact]
	public void SlowAimOnlyWithTheHeavySniper() {
		Do("weapon Unarmed", "aim 0 20 0");
		Assert.Equal(1f, Game.TimeScale);
		Do("weapon HeavySniper", "aim 0 20 0");
		Assert.Equal(0.6f, Game.TimeScale);
	}

	[Fact]
	public void TargetAimedAtIsAcquiredAndInvincible() {
		// Targets spawn at (0, 20, 0) and, after the player steps to x = 3, at (3, 20, 0). Aiming
		// from the origin at the first one acquires it.
		Do("key G", "player 3 0 0 0", "key G", "player 0 0 0 0", "weapon HeavySniper", "aim 0 20 0", "wait 16");
		Ped target = World.GetAllPeds()[1], next = World.GetAllPeds()[2];
		Assert.Contains("Subtitle: Target Acquired", output.ToString());
		Assert.True(target.IsInvincible);
		// Moving the aim to the second target passes invincibility over to it.
		Do("aim 3 20 0", "wait 16");
		Assert.False(target.IsInvincible);
		Assert.True(next.IsInvincible);
		Do("aim off");
		Assert.False(next.IsInvincible);
	}

	[Fact]
	public void BulletCamRidesTheShotToTheKillAndBack() {
		Ped target = ShootAtSpawnedTarget();
		Do("wait 16");
		Assert.NotNull(World.RenderingCamera);
		Assert.Equal(0.1f, Game.TimeScale);
		Assert.False(Game.Player.CanControlCharacter);
		// wait 1000 runs 62 frames, which is 992 ms of game time.
		Do("wait 1000");
		Assert.False(target.IsAlive);
		Assert.Equal(0.3f, Game.TimeScale);
		Do("wait 1500");
		Assert.Null(World.RenderingCamera);
		Assert.True(Game.Player.CanControlCharacter);
	}

	[Fact]
	public void BulletThatCollidesOnTheWayResetsAll() {
		Ped target = ShootAtSpawnedTarget();
		// The prop lies within half a metre of the shot's path from the origin, 3 m short of the
		// target, so the bullet collides before it arrives.
		World.CreateProp("prop_box", new Vector3(0f, 17f, 0.15f), false, false);
		Do("wait 200");
		Assert.Null(World.RenderingCamera);
		Assert.True(Game.Player.CanControlCharacter);
		Assert.True(target.IsAlive);
		Assert.False(target.FreezePosition);
	}
}
