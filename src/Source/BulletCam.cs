/*
 * While enabled, the script ray-casts from the gameplay camera each tick while the player aims a
 * heavy sniper, and keeps the living ped under the crosshair invincible. When the player fires at
 * that ped, shootBullet spawns a gravity-free prop above the player, pushes it toward the hit
 * point and renders a camera riding behind it in slow motion. OnTick then slows the prop in
 * distance bands, and within 1 m fires a real sniper round and switches to a camera facing the
 * target. resetAll removes the prop and camera, and the enable key toggles everything.
 */
using System;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using System.Windows.Forms;

public class BulletCam : GTA.Script
{
	ScriptSettings config;
	Keys enableScript;
	bool slowAim;
	bool targetMessage;
	/// <summary>
	/// mode is -1 when idle and 1 while chasing a ped; OnTick calls shootBullet only with 1.
	/// </summary>
	Boolean enabled = false;
	Boolean bulletFlying = false;
	int mode = -1;

	/// <summary>
	/// Game time of the last impact, or -1. It blocks new raycasts until OnTick clears it 200 ms
	/// later.
	/// </summary>
	int collisionLast = -1;
	Prop bulletProp = null;
	Camera bulletCam = null;
	/// <summary>
	/// bulletPropVel is re-applied to the prop every tick; originalBulletPropVel is read on the
	/// first tick after launch, because storeVel is set.
	/// </summary>
	Vector3 bulletPropVel;
	Vector3 originalBulletPropVel;
	Boolean storeVel = false;

	/// <summary>
	/// Crosshair hit point, which is both the prop's launch aim and where the real round is fired.
	/// </summary>
	Vector3 originalCrosshairCoords;
	Entity curRayCastPed;
	Ped invinciblePed = null;

    /// <summary>
    /// Game time when the target camera started, or -1.
    /// </summary>
    int pedCamActive = -1;

	Ped target = null;
	bool enableOnStart;

	public BulletCam()
	{
		Tick += OnTick;
		KeyDown += OnKeyDown;
		KeyUp += OnKeyUp;
		Interval = 0;
		config = ScriptSettings.Load("scripts//BulletCam.ini");
		// If a read throws, the remaining fields keep their defaults, so enableOnStart stays false
		// and the script starts disabled.
		try {
			enableScript = config.GetValue<Keys>("Configuration", "EnableScript", Keys.F11);
			slowAim = config.GetValue<bool>("Configuration", "SlowAim", true);
			targetMessage = config.GetValue<bool>("Configuration", "TargetMessage", true);
			enableOnStart = config.GetValue<bool>("Configuration", "EnableOnStartup", true);
		} catch(Exception e) {
			UI.Notify("~r~Error~w~: BulletCam.ini didn't load... Did you screw the formatting up? Ask on the forums about this.");
		}
		if (enableOnStart) {
			UI.ShowSubtitle("BulletCam Mod Activated (Default)!");
			enabled = true;
		}
	}
	// Called every ~0ms
	private void OnTick(object sender, EventArgs e)
	{
		if (enabled) { // Start Handling only if mod enabled.
			if (collisionLast != -1) {
				if (Game.GameTime - collisionLast >= 200) { // 200ms have passed
					collisionLast = -1; // Accept Collision!
				}
			}
			if (bulletFlying) { // Script handling code for bullet flying mechanics.
				if (mode == 1) { // If ped targeting mode, start handling it!
					// Within 1 m the chase ends: the target loses invincibility, a real 500-damage
					// round is fired from 1 m above the player toward the stored hit point, and
					// the view moves to the target.
					if (bulletProp.Position.DistanceTo(target.Position) <= 1f) { // Closed in enough, so we can start the TSE!
						collisionLast = Game.GameTime;
						makeTargetInvincible(target, false);
						target.FreezePosition = false;
						World.ShootBullet(Game.Player.Character.Position + Vector3.Normalize(Game.Player.Character.UpVector), originalCrosshairCoords, Game.Player.Character, WeaponHash.HeavySniper, 500);
						// Passing false keeps target set, so attachCamToPed can still use it.
						resetAll(false);
						attachCamToPed(target);
					} else {
						Function.Call(Hash.CLEAR_PED_BLOOD_DAMAGE, target);
						// setPropRot pitches the prop by -90, so its up vector points along the
						// flight; the camera sits 1.3 m behind it on that axis.
						bulletCam.Position = bulletProp.Position - Vector3.Normalize(bulletProp.UpVector) * 1.3f;
						bulletCam.Rotation = new Vector3(bulletProp.Rotation.X - 90f, 180, bulletProp.Rotation.Z - 180);
						// Speed bands by distance: over 20 m full speed, 2–10 m a tenth, 2 m or
						// less a fortieth, while 10–20 m keeps the previous band. With a launch
						// velocity of 100 m/s this gives 10 m/s at 5 m and 2.5 m/s at 1.5 m.
						if (bulletProp.Position.DistanceTo(target.Position) > 20f) {
							if (bulletPropVel != originalBulletPropVel) {
								bulletPropVel = originalBulletPropVel;
							}
						}
						if (bulletProp.Position.DistanceTo(target.Position) <= 10f && bulletProp.Position.DistanceTo(target.Position) > 2f) {
							if (bulletPropVel != originalBulletPropVel / 10f) {
								bulletPropVel = originalBulletPropVel / 10f;
							}
						}
						if (bulletProp.Position.DistanceTo(target.Position) <= 2f) {
							if (bulletPropVel != originalBulletPropVel / 40f) {
								bulletPropVel = originalBulletPropVel / 40f;
							}
						}
						// Skipped on the launch tick, since the original velocity has not been
						// captured yet.
						if (!storeVel) bulletProp.Velocity = bulletPropVel;
						// The prop is collision-proof, but a reported collision still ends the
						// chase and releases the target.
						if (Function.Call<Boolean>(Hash.HAS_ENTITY_COLLIDED_WITH_ANYTHING, bulletProp)) resetAll(true);
					}
				}
				if (mode == 0) { // If aiming mode, start handling it!
					
				}
				if (storeVel) { // Just shot, so do these things that need to be done.
					originalBulletPropVel = bulletProp.Velocity;
					bulletPropVel = originalBulletPropVel;
					storeVel = false;
				}
				// Set every tick while flying, which overrides any other value set this tick.
				Game.TimeScale = 0.1f; // Set Game TimeScale to RDR spec 
			} else { // Still running angle or target check code...
				if (Game.Player.Character.IsAlive) {
					Game.TimeScale = 100f; // This fixed the TimeScale issue (RESTORED AND REFIXED)
				}
				if (Game.Player.IsAiming && Game.Player.Character.Weapons.Current.Hash == WeaponHash.HeavySniper && slowAim) {
					Game.TimeScale = 0.6f;
				}
				// Invincibility is dropped when the player stops aiming the sniper or the
				// crosshair leaves the stored ped, unless that ped is the locked target.
				if (!(Game.Player.IsAiming && Game.Player.Character.Weapons.Current.Hash == WeaponHash.HeavySniper) ||
				 (curRayCastPed != invinciblePed && invinciblePed != null && invinciblePed != target)) { 
					if (invinciblePed != null) makeTargetInvincible(invinciblePed, false);
					invinciblePed = null;
				}
				if (invinciblePed != null) {
					makeTargetInvincible(invinciblePed, true);
				}
				if (Game.Player.IsAiming && Game.Player.Character.Weapons.Current.Hash == WeaponHash.HeavySniper && pedCamActive == -1 && collisionLast == -1) { // Aiming with a heavy sniper, and a raycast is needed!
					// The ray runs from 1 m in front of the gameplay camera to 1000 m along its
					// direction, and ignores the player.
					RaycastResult ray = World.Raycast(Function.Call<Vector3>(Hash.GET_GAMEPLAY_CAM_COORDS) +  RotationToDirection(Function.Call<Vector3>(Hash.GET_GAMEPLAY_CAM_ROT)), 
						Function.Call<Vector3>(Hash.GET_GAMEPLAY_CAM_COORDS) + RotationToDirection(Function.Call<Vector3>(Hash.GET_GAMEPLAY_CAM_ROT)) * 1000f, 
						IntersectOptions.Everything, Game.Player.Character);
					originalCrosshairCoords = ray.HitCoords;
					curRayCastPed = ray.HitEntity;
					if (curRayCastPed != null && curRayCastPed is Ped && curRayCastPed.IsAlive) {
						if (curRayCastPed != Game.Player.Character) {
							if (targetMessage) UI.ShowSubtitle("Target Acquired", 10);
						}
						if (curRayCastPed != Game.Player.Character && curRayCastPed != invinciblePed) {
							if (invinciblePed != null) makeTargetInvincible(invinciblePed, false);
							invinciblePed = (Ped) curRayCastPed;
						}
						// After the block above, invinciblePed equals any non-player ped hit, so
						// firing at one starts the chase on this tick.
						if (Game.Player.Character.IsShooting && invinciblePed == curRayCastPed) {
							shootBullet((Ped) curRayCastPed, 1);
						}
					}
				}
			}
			if (pedCamActive != -1) { // Leftover code from the old TSE, where after the target died we turned the gameplay camera back on...
				Game.TimeScale = 0.3f;
				// 1500 ms after the target camera starts, the full reset returns the gameplay
				// camera and player control.
				if (Game.GameTime - pedCamActive >= 1500) {
					resetAll(true);
					pedCamActive = -1;
				}
			}
		}
	}
	private void OnKeyDown(object sender, KeyEventArgs e)
	{


	}

	private void OnKeyUp(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == enableScript) {
			enabled = !enabled;
			if (enabled) UI.ShowSubtitle("BulletCam Mod Activated!", 1500);
			// Restores time scale, camera and control directly, because a flight may be
			// interrupted midway here.
			if (!enabled) { // Disabling Code that needs to be handled instantly when the mod gets disabled...
				UI.ShowSubtitle("BulletCam Mod Deactivated!", 1500);
				Game.TimeScale = 1f;
				World.RenderingCamera = null;
				Game.Player.CanControlCharacter = true;
				if (target != null) { // Normally handled in resetAll() but had to be worked around to fix new issue from the TickOnClient update...?!?!
					target.FreezePosition = false;
				}
			}
		}
		// G spawns a random ped 20 m ahead of the player at ground height.
		if (e.KeyCode == Keys.G) {
			Vector3 spawnPos = Game.Player.Character.Position + Game.Player.Character.ForwardVector * 20f; // get pos + 20m in front of player
			float wResult = World.GetGroundHeight(spawnPos); // get ground height at ^ prev pos
			Vector3 fixedPos = new Vector3(spawnPos.X, spawnPos.Y, wResult); // fix to pos w ground height
			Ped p = World.CreateRandomPed(fixedPos); // spawn target
		} 
		if (e.KeyCode == Keys.R) {
		}

	}

	Vector3 getNormalizedVectorFromAToB(Vector3 A, Vector3 B) {
		return Vector3.Normalize(B - A);
	}

	/// <summary>
	/// Needs bulletProp, bulletCam and target to be non-null. With exitCam false the target
	/// reference and persistence are kept for the follow-up camera.
	/// </summary>
	void resetAll(Boolean exitCam) {
		mode = -1;
		bulletProp.Delete();
		bulletCam.Detach();
		bulletCam.Destroy();
		World.RenderingCamera = null;
		bulletFlying = false;
		bulletCam = null;
		target.BlockPermanentEvents = false;
		target.FreezePosition = false;
		Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, target, 0, true);
		if (exitCam) {
			target.AlwaysKeepTask = false;
			target.IsPersistent = false;
			target = null;
			Game.Player.CanControlCharacter = true;
			bulletPropVel = new Vector3(0, 0, 0);
		}
	}

	void makeTargetInvincible(Ped target, Boolean enable) {
		// The native is called only when the state actually changes.
		if (target.IsInvincible != enable) {
			Function.Call(Hash.SET_ENTITY_INVINCIBLE, target, enable);
		}
	}

	void setupBulletCamera(Prop prop) {
		// Zero rotation is only a start value; OnTick positions and orients the camera every tick.
		bulletCam = World.CreateCamera(prop.Position, new Vector3(0, 0, 0), 60);
		World.RenderingCamera = bulletCam;
	}

	void setupPedCamera(Ped ped) {
		bulletCam = World.CreateCamera(ped.Position, new Vector3(0, 0, -ped.Heading), 60);
		ped.IsPersistent = true;
		World.RenderingCamera = bulletCam;
	}

	Prop createBulletProp() {
		// Starts 1 m along the player's up vector, the same point the real round is fired from.
		Prop prop = World.CreateProp("prop_cs_lipstick", Game.Player.Character.Position + Vector3.Normalize(Game.Player.Character.UpVector), false, false);
		return prop;
	}

	void setPropRot(Prop prop) {
		// Pitch minus 90 lines the prop's long axis up with the aim, and gravity is switched off
		// so the flight stays straight.
		Function.Call(Hash.SET_ENTITY_ROTATION, prop, Function.Call<Vector3>(Hash.GET_GAMEPLAY_CAM_ROT).X - 90f, 0f, Function.Call<Vector3>(Hash.GET_GAMEPLAY_CAM_ROT).Z, 2, 1);
		Function.Call(Hash.SET_ENTITY_HAS_GRAVITY, prop, false);
		// Set high so the pushed prop's velocity is not limited by it.
		prop.MaxSpeed = 100000000f;
	}

	void attachCamToPed(Ped attachTo) {
		pedCamActive = Game.GameTime;
		setupPedCamera(attachTo);
		// Camera 3 m in front of the ped, facing it.
		bulletCam.Position = attachTo.Position + attachTo.ForwardVector * 3f;
		bulletCam.PointAt(attachTo);
	}

	/// <summary>
	/// Both modes launch the prop the same way. Mode 1 also freezes the target and clears combat
	/// attribute 0, and makes the prop collision-proof.
	/// </summary>
	void shootBullet(Ped _target, int _mode) { // _mode = 0 (shoot), = 1 (zoom towards ped)
		mode = _mode;
		if (_mode == 0) {
			bulletFlying = true;
			bulletProp = createBulletProp();
			setPropRot(bulletProp);
			// Force of 1500 along the unit vector toward the crosshair hit.
			Vector3 force = getNormalizedVectorFromAToB(bulletProp.Position, originalCrosshairCoords) * 1500f; // set base force w/o ped vel...
			bulletProp.ApplyForce(force);
			storeVel = true;
			setupBulletCamera(bulletProp);
			Game.Player.CanControlCharacter = false;
		}
		if (_mode == 1) {
			bulletFlying = true;
			target = _target;
			_target.AlwaysKeepTask = true;
			_target.BlockPermanentEvents = true;
			Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, _target, 0, false);
			target.FreezePosition = true;
			bulletProp = createBulletProp();
			setPropRot(bulletProp);
			Vector3 force = getNormalizedVectorFromAToB(bulletProp.Position, originalCrosshairCoords) * 1500f; // set base force w/o ped vel...
			bulletProp.ApplyForce(force);
			bulletProp.IsCollisionProof = true;
			storeVel = true;
			setupBulletCamera(bulletProp);
			Game.Player.CanControlCharacter = false;
		}
	}

	/// <summary>
	/// Starts from the first non-player ped listed, then replaces it with any ped within radius
	/// that is closer to targetLoc. Returns null if there are no non-player peds.
	/// </summary>
	Ped getPedNear(Vector3 targetLoc, float radius) {
		Ped closestPed = null;
		foreach (Ped p in World.GetAllPeds()) {
			if (closestPed != null && p != Game.Player.Character) {
				if (p.Position.DistanceTo(targetLoc) <= radius) {
					if (p.Position.DistanceTo(targetLoc) < closestPed.Position.DistanceTo(targetLoc)) {
						closestPed = p;
						UI.ShowSubtitle("Closest: " + p.Position.DistanceTo(targetLoc));
					}
				}
			} else if (closestPed == null && p != Game.Player.Character) {
				closestPed = p;
			}
		}
		return closestPed;
	}

	Vector3 RotationToDirection(Vector3 Rotation) {
		// 0.0174532924 is π/180. For a rotation (0, 0, 90) the result is (-1, 0, 0), a level
		// direction along negative X.
		var radiansZ = Rotation.Z * 0.0174532924F;
		var radiansX = Rotation.X * 0.0174532924F;
		var cosX = Math.Abs((float)Math.Cos(radiansX));
		return new Vector3() {
			X = -(float)Math.Sin(radiansZ) * cosX,
			Y = (float)Math.Cos(radiansZ) * cosX,
			Z = (float)Math.Sin(radiansX)
		};
	}

}
