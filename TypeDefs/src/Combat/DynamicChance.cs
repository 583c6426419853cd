using System;

namespace TypeDefs.Combat
{
	//推动dynamicchance的计算，根据当前已经成功的概率和时间占比进行调整即可

	public class DynamicChance
	{
		//private values
		private int _baseChance;

		//aux
		private float _max;
		private int _goods;
		private int _tries;
		private int _turn;
		private float _distributionCoef;

		//adjustable
		private float _k = 1;
		private float _length = 5;

		//statics
		private static Random _rnd = new Random();

		public DynamicChance(int b, float length, float k)
		{
			// Base chance is a percent, for example 20 means 20%.
			_baseChance = b;

			_length = length;
			if (_length <= 0)
			{
				_length = 1;
			}

			_k = k;
			if (_k <= 0)
			{
				_k = 1;
			}

			// Expected successes per window, for example base 20 over length 5 gives 1.
			_max = _baseChance * length * 0.01f;
			_goods = 0;
			_tries = 0;
			_turn = 1;

			_distributionCoef = 1;

		}

		/// <summary>
		/// antiChance is a percent subtracted from the adjusted chance, and when it reaches the
		/// base chance the roll always fails.
		/// </summary>
		public bool Chance(int antiChance = 0) {
			if (_baseChance - antiChance <= 0)
			{
				//没有概率，直接失败
				return false;
			}

			float r = (float)_rnd.NextDouble();

			// After a window of length turns has passed, success and try counts reset and a
			// new window starts.
			if (_turn > _length)
			{
				_goods = _tries = 0;
				_turn = 1;
			}

			//k^(最大值 - 当前值)
			_distributionCoef = (float)Math.Pow(_k, _max - _goods);

			//(最大值 - 当前值)/(长度-尝试次数) * 系数
			float dynChance = (_max - _goods) / (_length - _tries) * _distributionCoef;

			//概率不大于1
			if (dynChance > 1)
			{
				dynChance = 1;
			}

			//应用百分比减少
			dynChance -= antiChance * 0.01f;

			bool result = (r <= dynChance);

			if (result)
			{
				_goods++;
			}

			_turn++;
			_tries++;

			return result;
		}
	}
}
