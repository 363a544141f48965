// Stand-in for GTA V and ScriptHookVDotNet's GTA namespace (v2 API): only what BulletCam calls, plus what a host needs
// to play ScriptHookVDotNet's part (Game.Start, World.Step, Script.DoTick, Script.PressKey, GameplayCamera).
// The world is flat ground at height 0; entities are points that touch within half a metre.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
	public abstract class Script
	{
		public event EventHandler Tick;
		public event KeyEventHandler KeyDown, KeyUp;
		public int Interval;

		/// <summary>
		/// The host calls this once per frame and Interval is never read here, while
		/// ScriptHookVDotNet waits Interval ms between ticks.
		/// </summary>
		public void DoTick() {
			Tick?.Invoke(this, EventArgs.Empty);
		}

		public void PressKey(Keys key) {
			KeyEventArgs e = new KeyEventArgs(key);
			KeyDown?.Invoke(this, e);
			KeyUp?.Invoke(this, e);
		}
	}

	public class ScriptSettings
	{
		Dictionary<string, string> values = new Dictionary<string, string>();

		public static ScriptSettings Load(string filename) {
			ScriptSettings settings = new ScriptSettings();
			string section = "";
			foreach (string line in File.ReadAllLines(filename).Select(l => l.Trim())) {
				int equals = line.IndexOf('=');
				if (line.StartsWith("[")) section = line.Trim('[', ']');
				else if (equals > 0) settings.values[section + "]" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
			}
			return settings;
		}

		public T GetValue<T>(string section, string name, T defaultValue) {
			string value;
			if (!values.TryGetValue(section + "]" + name, out value)) return defaultValue;
			return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true) : (T)Convert.ChangeType(value, typeof(T));
		}
	}

	public static class UI
	{
		public static void Notify(string message) {
			Console.WriteLine("Notification: " + message);
		}

		public static void ShowSubtitle(string message) {
			ShowSubtitle(message, 2500);
		}

		/// <summary>
		/// The duration is ignored here; the game shows the subtitle on screen for that many
		/// milliseconds.
		/// </summary>
		public static void ShowSubtitle(string message, int duration) {
			Console.WriteLine("Subtitle: " + message);
		}
	}

	public static class Game
	{
		public static int GameTime;
		public static Player Player;
		static float timeScale;

		// The game keeps its time scale between 0 and 1.
		public static float TimeScale {
			get { return timeScale; }
			set { timeScale = System.Math.Max(0f, System.Math.Min(1f, value)); }
		}

		// A fresh game: the player's ped alive at the origin, facing along +Y, no other entity.
		public static void Start() {
			GameTime = 0;
			TimeScale = 1f;
			Player = new Player();
			World.Entities.Clear();
			World.Entities.Add(Player.Character);
			World.RenderingCamera = null;
			GameplayCamera.Position = GameplayCamera.Rotation = new Vector3();
		}
	}

	public class Player
	{
		public Ped Character = new Ped();
		public bool IsAiming, CanControlCharacter = true;
	}

	public class Entity
	{
		public Vector3 Position, Rotation, Velocity;
		public bool IsAlive = true, IsInvincible, IsPersistent, IsCollisionProof, FreezePosition;
		public float MaxSpeed;

		public float Heading { get { return Rotation.Z; } }
		public Vector3 ForwardVector { get { return Direction(Rotation.X); } }
		public Vector3 UpVector { get { return Direction(Rotation.X + 90f); } }

		// Rotation in degrees: X pitch, Z heading.
		Vector3 Direction(float pitch) {
			double p = pitch * System.Math.PI / 180, h = Rotation.Z * System.Math.PI / 180;
			return new Vector3((float)(-System.Math.Sin(h) * System.Math.Abs(System.Math.Cos(p))), (float)(System.Math.Cos(h) * System.Math.Abs(System.Math.Cos(p))), (float)System.Math.Sin(p));
		}

		public void ApplyForce(Vector3 force) {
			Velocity += force;
		}

		public void Delete() {
			World.Entities.Remove(this);
		}
	}

	public class Ped : Entity
	{
		public WeaponCollection Weapons = new WeaponCollection();
		public bool IsShooting, BlockPermanentEvents, AlwaysKeepTask;
	}

	public class Prop : Entity
	{
	}

	public class WeaponCollection
	{
		public Weapon Current = new Weapon();
	}

	public class Weapon
	{
		public WeaponHash Hash;
	}

	public enum WeaponHash { Unarmed, HeavySniper }

	public enum IntersectOptions { Everything }

	public struct RaycastResult
	{
		public Vector3 HitCoords;
		public Entity HitEntity;
	}

	public class Camera
	{
		public Vector3 Position, Rotation;

		public void PointAt(Entity target) {
			Rotation = GameplayCamera.LookRotation(Position, target.Position);
		}

		/// <summary>
		/// Empty here; in ScriptHookVDotNet it detaches the camera from what it is attached to.
		/// </summary>
		public void Detach() {
		}

		public void Destroy() {
			if (World.RenderingCamera == this) World.RenderingCamera = null;
		}
	}

	// Where the player looks: the host sets it, the natives GET_GAMEPLAY_CAM_COORDS and GET_GAMEPLAY_CAM_ROT read it.
	public static class GameplayCamera
	{
		public static Vector3 Position, Rotation;

		public static Vector3 LookRotation(Vector3 from, Vector3 to) {
			Vector3 d = Vector3.Normalize(to - from);
			return new Vector3((float)(System.Math.Asin(d.Z) * 180 / System.Math.PI), 0f, (float)(System.Math.Atan2(-d.X, d.Y) * 180 / System.Math.PI));
		}
	}

	public static class World
	{
		public static List<Entity> Entities = new List<Entity>();
		public static Camera RenderingCamera; // null: the gameplay camera
		const float Reach = 0.5f; // how near two points must be to touch

		// One frame: game time passes, and each entity that isn't frozen moves by its velocity, slowed by the time scale.
		public static void Step(int milliseconds) {
			Game.GameTime += milliseconds;
			foreach (Entity e in Entities.Where(e => !e.FreezePosition)) e.Position += e.Velocity * (milliseconds / 1000f * Game.TimeScale);
		}

		// Below the ground, or within half a metre of another entity.
		public static bool Touching(Entity entity) {
			return entity.Position.Z < GetGroundHeight(entity.Position) || Entities.Any(e => e != entity && e.Position.DistanceTo(entity.Position) < Reach);
		}

		public static float GetGroundHeight(Vector3 position) {
			return 0f;
		}

		static T Add<T>(T entity) where T : Entity {
			Entities.Add(entity);
			return entity;
		}

		public static Ped CreateRandomPed(Vector3 position) {
			return Add(new Ped { Position = position });
		}

		public static Prop CreateProp(string model, Vector3 position, bool dynamic, bool placeOnGround) {
			return Add(new Prop { Position = position });
		}

		public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fov) {
			return new Camera { Position = position, Rotation = rotation };
		}

		public static Ped[] GetAllPeds() {
			return Entities.OfType<Ped>().ToArray();
		}

		// The first ped or prop within half a metre of the segment, but the ignored one.
		public static RaycastResult Raycast(Vector3 source, Vector3 target, IntersectOptions options, Entity ignoreEntity) {
			RaycastResult result = new RaycastResult();
			Vector3 d = target - source;
			float nearest = float.MaxValue;
			foreach (Entity e in Entities.Where(e => e != ignoreEntity)) {
				Vector3 v = e.Position - source;
				float t = System.Math.Max(0f, System.Math.Min(1f, (v.X * d.X + v.Y * d.Y + v.Z * d.Z) / (d.X * d.X + d.Y * d.Y + d.Z * d.Z)));
				Vector3 point = source + d * t;
				if (point.DistanceTo(e.Position) < Reach && t < nearest) {
					nearest = t;
					result.HitCoords = point;
					result.HitEntity = e;
				}
			}
			return result;
		}

		// The bullet kills a ped at the end point that isn't invincible.
		public static void ShootBullet(Vector3 source, Vector3 target, Ped owner, WeaponHash weapon, int damage) {
			// The damage argument is ignored: any matching ped dies, where the game deals that
			// much damage.
			Ped[] hit = GetAllPeds().Where(p => p.Position.DistanceTo(target) < Reach && !p.IsInvincible && p.IsAlive).ToArray();
			foreach (Ped p in hit) p.IsAlive = false;
			Console.WriteLine("Shot: " + weapon + " from " + source + " to " + target + (hit.Length > 0 ? ", ped killed" : ", nothing killed"));
		}
	}
}
