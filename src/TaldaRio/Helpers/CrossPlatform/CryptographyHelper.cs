/*
 * Hashes a string's UTF-8 bytes with SHA-1, returning the digest as 40 lowercase hex characters.
 */
using System.Text;
using System.Security.Cryptography;

namespace TaldaRio.Helpers.CrossPlatform
{
	public static class CryptographyHelper
	{
		public static string GenerateSHA1(string s)
		{
			using (SHA1Managed sha = new SHA1Managed())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
				StringBuilder sb = new StringBuilder();
				foreach (var b in hash)
				{
					// x2 pads each byte to two digits, so 0x0A gives 0a.
					sb.AppendFormat("{0:x2}", b);
				}

				return sb.ToString();
			}
		}
	}
}
