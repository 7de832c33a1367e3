// Stand-in for the Anti-Cheat Toolkit: an int kept XOR-ed with a crypto key in memory.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		const int CRYPTO_KEY = 444444;
		int _currentCryptoKey, _hiddenValue;

		ObscuredInt(int value)
		{
			_currentCryptoKey = CRYPTO_KEY;
			_hiddenValue = value ^ CRYPTO_KEY;
		}

		public int GetEncrypted() { return _hiddenValue; }

		public void SetEncrypted(int encrypted) { _hiddenValue = encrypted; }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }

		public static implicit operator int(ObscuredInt value) { return value._hiddenValue ^ value._currentCryptoKey; }

		public override string ToString() { return ((int)this).ToString(); }
	}
}
