/// <summary>
/// Returns a random int from 0 to int.MaxValue − 1, drawn from the system's cryptographic
/// generator.
/// </summary>
public static class Arc4RandomNumberGenerator
{
	public static int CryptographicallyRandomNumber()
	{
		return System.Security.Cryptography.RandomNumberGenerator.GetInt32(int.MaxValue);
	}
}
