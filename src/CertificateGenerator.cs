/*
 * Creates a self-signed RSA certificate whose subject alternative names cover each IPv4 address
 * the host name resolves to, the loopback address and the name localhost. It then writes the
 * certificate with its private key to a password-protected PKCS#12 file and returns the path it
 * was given. One SecureRandom instance feeds the key generation, the serial number and the file
 * encryption.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Net;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace WeightScale
{
    public class CertificateGenerator
    {
        /// <summary>
        /// Generate PFX certificate with all local IPs as SAN (IP SAN) + DNS fallback.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GeneratePfx(string pfxPath, string password)
        {
            // Collect all IPv4 addresses of this machine
            var ipList = Dns.GetHostAddresses(Dns.GetHostName())
                                  .Where(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                  .Select(ip => ip.ToString())
                                  .ToList();

            // Add loopback fallback
            ipList.Add("127.0.0.1");

            // Random generator
            var random = new SecureRandom(new CryptoApiRandomGenerator());

            // Generate RSA key pair (2048-bit)
            var keyGen = new RsaKeyPairGenerator();
            // The public half of this 2048-bit pair goes into the certificate, while the private
            // half both signs it and is stored in the file.
            keyGen.Init(new KeyGenerationParameters(random, 2048));
            var keyPair = keyGen.GenerateKeyPair();

            // Build self-signed cert
            var certGen = new X509V3CertificateGenerator();
            var cn = new X509Name("CN=PowerScaleBridge"); // Subject / Issuer

            // A random 120-bit probable prime is used as the serial, so it is positive and very
            // likely differs between runs.
            var serial = BigInteger.ProbablePrime(120, random);
            certGen.SetSerialNumber(serial);
            certGen.SetIssuerDN(cn);
            certGen.SetSubjectDN(cn);
            // Validity runs from one day before now to two years after, so a peer whose clock lags
            // by up to a day still accepts the certificate.
            certGen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGen.SetNotAfter(DateTime.UtcNow.AddYears(2));
            certGen.SetPublicKey(keyPair.Public);

            // Add SAN extension → IP addresses + DNS localhost
            var sanList = ipList.Select(ip => new GeneralName(GeneralName.IPAddress, ip)).ToList();
            sanList.Add(new GeneralName(GeneralName.DnsName, "localhost"));

            var generalNames = new GeneralNames(sanList.ToArray());
            certGen.AddExtension(
                X509Extensions.SubjectAlternativeName,
                false,
                generalNames
            );

            // Sign the certificate
            ISignatureFactory signatureFactory = new Asn1SignatureFactory(
                "SHA256WithRSA", keyPair.Private
            );

            var certificate = certGen.Generate(signatureFactory);

            // Save as PFX (include private key)
            var store = new Pkcs12Store();
            var certEntry = new X509CertificateEntry(certificate);
            store.SetCertificateEntry("PowerScaleBridge", certEntry);
            // The key entry reuses the certificate's alias and carries that certificate as its
            // one-element chain.
            store.SetKeyEntry(
                "PowerScaleBridge",
                new AsymmetricKeyEntry(keyPair.Private),
                new[] { certEntry }
            );

            // FileMode.Create overwrites any existing file at pfxPath. A null password fails at
            // ToCharArray, after the key and certificate are already built.
            using (var fs = new FileStream(pfxPath, FileMode.Create))
            {
                store.Save(fs, password.ToCharArray(), random);
            }

            return pfxPath;
        }
    }
}
