/*
 * Plain data pairing effect values with integer owner and aim fields.
 */
using TypeDefs.Character;

namespace TypeDefs.Combat
{
	public class SpawnEffectInfo
	{
		public int owner;
		public int aim;
		public EValsBase values;
	}
}
