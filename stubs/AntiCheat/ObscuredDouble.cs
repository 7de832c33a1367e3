// Stand-in for the Anti-Cheat Toolkit: a double whose bits are kept XOR-ed with a crypto key in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredDouble
	{
		static long _cryptoKey = 210987;
		long _currentCryptoKey, _hiddenValue;

		ObscuredDouble(double value)
		{
			_currentCryptoKey = _cryptoKey;
			_hiddenValue = BitConverter.DoubleToInt64Bits(value) ^ _cryptoKey;
		}

		// Values made from now on use the new key; existing ones keep theirs.
		public static void SetNewCryptoKey(long newKey) { _cryptoKey = newKey; }

		public long GetEncrypted() { return _hiddenValue; }

		public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }

		public static implicit operator double(ObscuredDouble value) { return BitConverter.Int64BitsToDouble(value._hiddenValue ^ value._currentCryptoKey); }

		public static ObscuredDouble operator ++(ObscuredDouble value) { return (double)value + 1; }

		public static ObscuredDouble operator --(ObscuredDouble value) { return (double)value - 1; }

		public override string ToString() { return ((double)this).ToString(); }
	}
}
