// Stand-in for ScriptHookVDotNet's GTA.Native (v2 API): the game's natives that BulletCam calls, acting on the stand-in world.
namespace GTA.Native
{
	public enum Hash
	{
		GET_GAMEPLAY_CAM_COORDS, GET_GAMEPLAY_CAM_ROT, SET_ENTITY_INVINCIBLE, SET_ENTITY_ROTATION,
		HAS_ENTITY_COLLIDED_WITH_ANYTHING, SET_ENTITY_HAS_GRAVITY, SET_PED_COMBAT_ATTRIBUTES, CLEAR_PED_BLOOD_DAMAGE
	}

	public static class Function
	{
		public static void Call(Hash hash, params object[] arguments) {
			Call<object>(hash, arguments);
		}

		public static T Call<T>(Hash hash, params object[] arguments) {
			object result = null;
			// Other hashes, such as SET_ENTITY_HAS_GRAVITY, change nothing and return null here,
			// unlike the game's natives.
			switch (hash) {
				case Hash.GET_GAMEPLAY_CAM_COORDS: result = GameplayCamera.Position; break;
				case Hash.GET_GAMEPLAY_CAM_ROT: result = GameplayCamera.Rotation; break;
				case Hash.SET_ENTITY_INVINCIBLE: ((Entity)arguments[0]).IsInvincible = (bool)arguments[1]; break;
				case Hash.SET_ENTITY_ROTATION: ((Entity)arguments[0]).Rotation = new Math.Vector3((float)arguments[1], (float)arguments[2], (float)arguments[3]); break;
				case Hash.HAS_ENTITY_COLLIDED_WITH_ANYTHING: result = World.Touching((Entity)arguments[0]); break;
			}
			return (T)result;
		}
	}
}
