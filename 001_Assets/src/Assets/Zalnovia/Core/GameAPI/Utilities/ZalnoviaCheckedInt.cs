using System;
using System.Security.Cryptography;

// The recommended way to keep data secure is to use offline/cloud sanity checks and not to keep all checks on device,
// but there is nothing wrong with implementing code on device to protect access to data that players might want to modify.
// We provide this functionality as a public utility you can use to protect your data values. You will need to identify which
// data is sensitive and manually convert it to making use of ZALNOVIACheckedInt for storage.

// ZALNOVIACheckedInt should act just as an int, but store the value in a way that extra functionality can be added in the future

// ZALNOVIACheckedInt is an int replacement that helps prevent the value from being easily modified by tools such as gameguardian
// Changing the value with a tool, or simply reading the memory, will leave the value invalid

public class ZalnoviaCheckedInt
{
	const int k_shift = 13;

	static RijndaelManaged ms_enc;
	static System.Random ms_rnd;

	byte[] m_bytes;
	ulong m_val;
	byte[] m_temp;
	ulong m_obf;

	/// <summary>
	/// The key and IV are generated per process, so the encrypted bytes only decode within the same
	/// run.
	/// </summary>
	static ZalnoviaCheckedInt()
	{
		// Setup encryption (only need to do this once, will be common to all ZalnoviaCheckedInts)
		ms_enc = new RijndaelManaged();
		ms_rnd = new System.Random();

		ms_enc.GenerateIV();
		ms_enc.GenerateKey();
	}

	public ZalnoviaCheckedInt(int v = 0)
	{
		m_bytes = new byte[16];
		m_temp = new byte[8];
		Store(v);
	}

	/// <summary>
	/// Skips Store when unchanged, so reading and rewriting the same value doesn't draw a new mask
	/// and pad.
	/// </summary>
	public int Value { get { return Retrieve(); } set { if (Retrieve() != value) Store(value); } }

	/// <summary>
	/// The encrypted copy and the packed copy are written together in Store. Changing either one
	/// alone makes them disagree.
	/// </summary>
	public bool Valid { get { return Decrypt() == Retrieve(); } }

	public void Fix()
	{
		// Treats the encrypted copy as the true value and rebuilds the packed copy from it.
		Store(Decrypt());
	}

	public bool CheckAndFix()
	{
		bool valid = true;

		int exp = Decrypt();
		if (exp != Retrieve())
		{
			Store(exp);
			valid = false;
		}

		return valid;
	}

	void Store(int v)
	{
		Encrypt(v);

		uint mask = (uint)ms_rnd.Next();
		while (mask == 0)
			mask = (uint)ms_rnd.Next();
		uint lm = 0x1FFF;

		ms_rnd.NextBytes(m_temp);

		ulong lmask = (ulong)(mask & lm);
		ulong hmask = ((ulong)(mask & ~lm)) << 45;

		m_obf = BitConverter.ToUInt64(m_temp, 0);
		// The value sits in bits 13 and up. Random mask bits fill bits 0-12 and, from bit 58, the
		// top of the word. XOR with a fresh random pad then hides the whole word.
		m_val = (((ulong)v) << k_shift) | lmask | hmask;
		m_val ^= m_obf;
	}

	int Retrieve()
	{
		// Undoing the pad and shifting drops the low noise. The int cast keeps 32 bits, so the
		// high noise and sign-extension bits are discarded.
		return (int)((m_val ^ m_obf) >> k_shift);
	}

	void Encrypt(int v)
	{
		// Just use the last 4 bytes for formatting
		m_bytes[12] = (byte)(v & 0xff);
		m_bytes[13] = (byte)((v >> 8) & 0xff);
		m_bytes[14] = (byte)((v >> 16) & 0xff);
		m_bytes[15] = (byte)((v >> 24) & 0xff);

		var crypt = ms_enc.CreateEncryptor();
		// With the default 128-bit block and PKCS7 padding, the 4 value bytes encrypt to one
		// 16-byte block. That block replaces m_bytes.
		m_bytes = crypt.TransformFinalBlock(m_bytes, 12, 4);
	}

	int Decrypt()
	{
		var crypt = ms_enc.CreateDecryptor();
		byte[] en = crypt.TransformFinalBlock(m_bytes, 0, 16);
		// Rebuilds the int from the 4 decrypted bytes in the same little-endian order Encrypt
		// wrote them.
		return en[3] << 24 | en[2] << 16 | en[1] << 8 | en[0];
	}
}
