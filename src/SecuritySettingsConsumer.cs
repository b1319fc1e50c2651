/*
 * Sets up an ECDH key agreement with the master and applies the security settings the master
 * sends. The admin password arrives AES-encrypted under a key derived from this object's key pair
 * and the server's public key. The password is decrypted and stored first, then the time zone and
 * integrity-check settings are applied. An exception during decryption stops the later settings
 * from being applied.
 */
using System;
using System.IO;	
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Ixvera.IFace.Cosi;
using Ixvera.RR.ThriftInterface.Generated;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Client {
	internal sealed class SecuritySettingsConsumer {
		private readonly IServerSession mSession;
		/// <summary>
		/// A fresh key pair is made per instance, so the public key offered and the key used for
		/// decryption must come from the same consumer object.
		/// </summary>
		private readonly ECDiffieHellmanCng mClient = new ECDiffieHellmanCng();

		public SecuritySettingsConsumer(IServerSession cosSession) {
			Dus.Assert(cosSession != null, "Cos session cannot be null");
			this.mSession = cosSession;
			this.mClient.HashAlgorithm = CngAlgorithm.Sha256;
			// With the Hash derivation and SHA-256, the derived material is 32 bytes, which sets
			// AES to a 256-bit key.
			this.mClient.KeyDerivationFunction = ECDiffieHellmanKeyDerivationFunction.Hash;
		}
		
		public byte[] ClientPublicKey => this.mClient.PublicKey.ToByteArray();

		public void SetSecuritySettings(SecuritySettings settings) {
			Dus.Trace2($"Security setings. Timezone:{settings.TimeZone} SolidyEnabled:{settings.EnableSolidify}");

			this.SetIxveraAdminPassword(this.DecryptPassword(settings.PublicKeyServer, settings.Iv,
				settings.EncryptedPassword));
			
			this.mSession.GetDateTimeSettings().SetTimeZone(settings.TimeZone);
			Dus.Trace2($"Security setings Solidified opaque!!!");
			this.mSession.GetIntegrityCheckControl().SetEnabled(settings.EnableSolidify);
		}

		private string DecryptPassword(byte[] serverKey, byte[] iv, byte[] encryptedPassword) {
			// serverKey must be an ECC public blob on the same curve as mClient, or import or
			// derivation fails.
			var ecKey = CngKey.Import(serverKey, CngKeyBlobFormat.EccPublicBlob);
			var sharedKey = this.mClient.DeriveKeyMaterial(ecKey);

			using (var rijAlg = new AesCryptoServiceProvider()) {
				rijAlg.Key = sharedKey;
				rijAlg.IV = iv;

				using (var ms = new MemoryStream()) {
					using (var decryptStream = new CryptoStream(ms, rijAlg.CreateDecryptor(), CryptoStreamMode.Write)) {
						decryptStream.Write(encryptedPassword, 0, encryptedPassword.Length);
						// Close flushes the final block and removes padding. Without it, ms would
						// miss the last bytes of plaintext.
						decryptStream.Close();
						return Encoding.UTF8.GetString(ms.ToArray());
					}
				}
			}
		}

		private void SetIxveraAdminPassword(string obfuscatedPassword) {
			// A null or empty result leaves the existing registry value as it is.
			if (!string.IsNullOrEmpty(obfuscatedPassword))
				Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Ixvera", "oceadminpw", obfuscatedPassword);
		}
	}
}
