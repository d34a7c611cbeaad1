/*
 * Stands in for the commercial SNMP library the code was written against.
 * User-based Security Model keys and transforms: password to key and key localization
 * (RFC 3414 A.2), HMAC-MD5-96 / HMAC-SHA-96 (RFC 3414 6, 7), CBC-DES (RFC 3414 8) and
 * CFB128-AES-128 (RFC 3826). CFB-128 is built on AES-ECB because Mono refuses that AES mode.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using NetToolWorks.Snmp.Management;

namespace NetToolWorks.Snmp
{
    internal sealed class Usm
    {
        private const int AuthCodeLength = 12;
        private static long lastSalt = new Random().Next();

        private readonly SnmpAuthenticationAlgorithm authAlgorithm;
        private readonly SnmpPrivacyAlgorithm privAlgorithm;
        private readonly byte[] authMasterKey;
        private readonly byte[] privMasterKey;
        private byte[] authKey;
        private byte[] privKey;

        /// <summary>
        /// The security level follows from the passwords: none is noAuthNoPriv, an authentication
        /// password alone is authNoPriv, both are authPriv.
        /// </summary>
        internal Usm(string userName, string authPassword, SnmpAuthenticationAlgorithm authAlgorithm,
            string privPassword, SnmpPrivacyAlgorithm privAlgorithm)
        {
            UserName = userName ?? string.Empty;
            this.authAlgorithm = authAlgorithm;
            this.privAlgorithm = privAlgorithm;
            if (!string.IsNullOrEmpty(authPassword))
            {
                authMasterKey = PasswordToKey(authPassword);
                if (!string.IsNullOrEmpty(privPassword))
                {
                    privMasterKey = PasswordToKey(privPassword);
                }
            }
        }

        internal string UserName { get; private set; }

        /// <summary>The msgFlags bits (authFlag, privFlag) of this security level.</summary>
        internal byte Level
        {
            get { return (byte)((authMasterKey != null ? SnmpVersion3.Authenticated : 0) | (privMasterKey != null ? SnmpVersion3.Private : 0)); }
        }

        internal bool Encrypts
        {
            get { return privMasterKey != null; }
        }

        /// <summary>Derives the keys for the authoritative engine (RFC 3414 2.6).</summary>
        internal void Localize(byte[] engineId)
        {
            authKey = (authMasterKey == null) ? null : Hash(Ber.Concat(authMasterKey, engineId, authMasterKey));
            privKey = (privMasterKey == null) ? null : Hash(Ber.Concat(privMasterKey, engineId, privMasterKey));
        }

        /// <summary>Writes the HMAC-96 of the message (whose 12 code bytes are zero) at offset.</summary>
        internal void Sign(byte[] message, int offset)
        {
            Buffer.BlockCopy(Mac(message), 0, message, offset, AuthCodeLength);
        }

        internal bool Verify(byte[] message, int offset, int length)
        {
            if (authKey == null || length != AuthCodeLength)
            {
                return false;
            }
            byte[] copy = (byte[])message.Clone();
            Array.Clear(copy, offset, length);
            byte[] mac = Mac(copy);
            int difference = 0;
            for (int i = 0; i < length; i++)
            {
                difference |= mac[i] ^ message[offset + i];
            }
            return difference == 0;
        }

        internal byte[] Encrypt(byte[] scopedPdu, int engineBoots, int engineTime, out byte[] salt)
        {
            long counter = Interlocked.Increment(ref lastSalt);
            salt = (privAlgorithm == SnmpPrivacyAlgorithm.DES)
                ? Ber.Concat(Ber.BigEndian(engineBoots), Ber.BigEndian((int)counter))
                : Ber.Concat(Ber.BigEndian((int)(counter >> 32)), Ber.BigEndian((int)counter));
            return Crypt(true, scopedPdu, salt, engineBoots, engineTime);
        }

        internal byte[] Decrypt(byte[] data, byte[] salt, int engineBoots, int engineTime)
        {
            if (salt.Length != 8)
            {
                throw new SnmpException("Invalid privacy parameters");
            }
            return Crypt(false, data, salt, engineBoots, engineTime);
        }

        private byte[] Crypt(bool encrypt, byte[] data, byte[] salt, int engineBoots, int engineTime)
        {
            if (privAlgorithm == SnmpPrivacyAlgorithm.DES)
            {
                byte[] iv = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    iv[i] = (byte)(privKey[8 + i] ^ salt[i]);
                }
                if (encrypt)
                {
                    Array.Resize(ref data, (data.Length + 7) / 8 * 8);
                }
                else if (data.Length % 8 != 0)
                {
                    throw new SnmpException("Invalid DES cipher text length");
                }
                using (DES des = DES.Create())
                {
                    des.Mode = CipherMode.CBC;
                    des.Padding = PaddingMode.None;
                    byte[] key = Ber.Slice(privKey, 0, 8);
                    using (ICryptoTransform transform = encrypt ? des.CreateEncryptor(key, iv) : des.CreateDecryptor(key, iv))
                    {
                        return transform.TransformFinalBlock(data, 0, data.Length);
                    }
                }
            }

            byte[] feedback = Ber.Concat(Ber.BigEndian(engineBoots), Ber.BigEndian(engineTime), salt);
            byte[] output = new byte[data.Length];
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (ICryptoTransform ecb = aes.CreateEncryptor(Ber.Slice(privKey, 0, 16), null))
                {
                    byte[] stream = new byte[16];
                    for (int at = 0; at < data.Length; at += 16)
                    {
                        ecb.TransformBlock(feedback, 0, 16, stream, 0);
                        int count = Math.Min(16, data.Length - at);
                        for (int i = 0; i < count; i++)
                        {
                            output[at + i] = (byte)(data[at + i] ^ stream[i]);
                        }
                        if (count == 16)
                        {
                            feedback = Ber.Slice(encrypt ? output : data, at, 16);
                        }
                    }
                }
            }
            return output;
        }

        private byte[] Mac(byte[] message)
        {
            using (HMAC hmac = (authAlgorithm == SnmpAuthenticationAlgorithm.SHA) ? (HMAC)new HMACSHA1(authKey) : new HMACMD5(authKey))
            {
                return hmac.ComputeHash(message);
            }
        }

        private byte[] Hash(byte[] data)
        {
            using (HashAlgorithm hash = NewHash())
            {
                return hash.ComputeHash(data);
            }
        }

        private HashAlgorithm NewHash()
        {
            return (authAlgorithm == SnmpAuthenticationAlgorithm.SHA) ? (HashAlgorithm)SHA1.Create() : MD5.Create();
        }

        /// <summary>Hashes one megabyte of the repeated password (RFC 3414 A.2.1, A.2.2).</summary>
        private byte[] PasswordToKey(string password)
        {
            byte[] secret = Encoding.UTF8.GetBytes(password);
            byte[] block = new byte[64];
            using (HashAlgorithm hash = NewHash())
            {
                for (int done = 0; done < 1048576; done += block.Length)
                {
                    for (int i = 0; i < block.Length; i++)
                    {
                        block[i] = secret[(done + i) % secret.Length];
                    }
                    hash.TransformBlock(block, 0, block.Length, null, 0);
                }
                hash.TransformFinalBlock(block, 0, 0);
                return hash.Hash;
            }
        }
    }
}
