//MBTI 性格掩码位
public enum MBTI
{
	/// <summary>
	/// Bit flags; each opposing pair takes two adjacent bits, e.g. E|S|F|J = 85.
	/// </summary>
	E = 1,
	I = 2,
	S = 4,
	N = 8,
	F = 16,
	T = 32,
	J = 64,
	P = 128,
}
