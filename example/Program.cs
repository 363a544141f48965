// Does ScriptHookVDotNet's part in the game: starts a fresh game in the stand-in, creates BulletCam,
// and runs one 16 ms frame after each line of input (the player's actions, see README), then prints the state.
using System;
using System.Windows.Forms;
using GTA;
using GTA.Math;

public static class Program
{
	/// <summary>
	/// Start sets this field, and a later Start replaces it. Do and the frame loop drive whichever
	/// instance it holds.
	/// </summary>
	public static BulletCam Script;

	public static void Main() {
		Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory; // the game's folder
		Start();
		string line;
		// Each line runs at least one frame before the state is printed, even an empty or unknown
		// one. The only exception is a wait shorter than 16 ms.
		while ((line = Console.ReadLine()) != null) {
			Do(line);
			Console.WriteLine(State());
		}
	}

	public static void Start() {
		Game.Start();
		Script = new BulletCam();
	}

	public static void Do(string line) {
		string[] words = line.Split(' ');
		Ped player = Game.Player.Character;
		int frames = 1;
		// This is set on every line, so the player shoots only during the frame that follows a
		// shoot line.
		player.IsShooting = words[0] == "shoot";
		switch (words[0]) {
			case "key": Script.PressKey((Keys)Enum.Parse(typeof(Keys), words[1])); break;
			case "weapon": player.Weapons.Current.Hash = (WeaponHash)Enum.Parse(typeof(WeaponHash), words[1]); break;
			case "aim":
				Game.Player.IsAiming = words[1] != "off";
				if (Game.Player.IsAiming) {
					GameplayCamera.Position = player.Position;
					GameplayCamera.Rotation = GameplayCamera.LookRotation(player.Position, Point(words));
				}
				break;
			case "player":
				player.Position = Point(words);
				player.Rotation = new Vector3(0f, 0f, float.Parse(words[4]));
				break;
			// Integer division: wait 1000 gives 62 frames, and anything below 16 gives none.
			case "wait": frames = int.Parse(words[1]) / 16; break;
		}
		for (int i = 0; i < frames; i++) {
			// The world moves before the tick, so the script sees this frame's positions.
			World.Step(16);
			Script.DoTick();
		}
	}

	static Vector3 Point(string[] words) {
		return new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3]));
	}

	static string State() {
		Camera camera = World.RenderingCamera;
		string state = Game.GameTime + " ms, time scale " + Game.TimeScale + ", camera " + (camera == null ? "gameplay" : "script's at " + camera.Position)
			+ ", control " + (Game.Player.CanControlCharacter ? "yes" : "no");
		// Covers every ped except the player's, in creation order.
		foreach (Ped ped in World.GetAllPeds()) {
			if (ped != Game.Player.Character) state += ", ped at " + ped.Position + (ped.IsAlive ? " alive" : " dead") + (ped.IsInvincible ? " invincible" : "") + (ped.FreezePosition ? " frozen" : "");
		}
		return state;
	}
}
