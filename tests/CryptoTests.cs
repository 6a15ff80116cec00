/*
 * Checks two helpers. CertificateGenerator.GeneratePfx must write a password-protected PFX that
 * has a private key and names both localhost and 127.0.0.1. modLicUtil.encrypt must reverse only
 * the first 256 bytes of a file in place, so applying it twice restores the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;
using Xunit;

namespace WeightScale.Tests
{
	public class CryptoTests
	{
		[Fact]
		public void GeneratedPfxOpensWithItsPasswordAndNamesTheLocalHost()
		{
			string path = Path.GetTempFileName();
			try
			{
				Assert.Equal(path, CertificateGenerator.GeneratePfx(path, "secret"));
				var certificate = new X509Certificate2(path, "secret");
				Assert.True(certificate.HasPrivateKey);
				// An IP address name comes as "#" and its bytes in hex.
				var names = DotNetUtilities.FromX509Certificate(certificate).GetSubjectAlternativeNames().Cast<System.Collections.IList>().Select(name => name[1].ToString()).ToList();
				Assert.Contains("#7f000001", names);
				Assert.Contains("localhost", names);
				Assert.ThrowsAny<Exception>(() => new X509Certificate2(path, "wrong"));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void EncryptReversesTheFirst256BytesAndTwiceGivesTheFileBack()
		{
			string path = Path.GetTempFileName();
			try
			{
				// 300 bytes put some data past the reversed range. i * 7 wraps modulo 256, which
				// gives varied values, so the reversal cannot match by chance.
				byte[] original = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
				File.WriteAllBytes(path, original);

				GlobalStatic.modLicUtil.encrypt(ref path);
				byte[] encrypted = File.ReadAllBytes(path);
				Assert.Equal(original.Take(256).Reverse(), encrypted.Take(256));
				Assert.Equal(original.Skip(256), encrypted.Skip(256));

				GlobalStatic.modLicUtil.encrypt(ref path);
				Assert.Equal(original, File.ReadAllBytes(path));
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
