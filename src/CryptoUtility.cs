/*
 * Encrypts or decrypts bytes with AES-128 in CBC mode with PKCS7 padding. Both the key and the IV
 * are derived with PBKDF2 from the file name, without folder or extension, combined with a fixed
 * password and salt. A file therefore decrypts only under the same base name it was encrypted
 * with. CryptoFile reads a whole file into memory, can optionally require an asset bundle header,
 * transforms the bytes, and writes them to the destination path.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public static class CryptoUtility {
	private static string pw = "YOUR_PASSWORD";
	private static string salt = "YOUR_SALT";
	private static int KeySize = 128;
	private static int BlockSize = 128;

	public static byte[] Crypto(string key, byte[] src, bool encode = false) {
		var keyName = Path.GetFileNameWithoutExtension(key);
		byte[] byteSalt = Encoding.UTF8.GetBytes(salt);
		
		Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(
			keyName + pw,
			byteSalt
		);
		deriveBytes.IterationCount = 1103; //recommend nums >= 1000
		
		RijndaelManaged aesManaged = new RijndaelManaged();
		aesManaged.Padding = PaddingMode.PKCS7;
		aesManaged.Mode = CipherMode.CBC;
		aesManaged.KeySize = KeySize;
		aesManaged.BlockSize = BlockSize;
		// The key and the IV come from one derived stream, so the IV is the 16 bytes that follow
		// the 16-byte key; swapping these two calls would change both values.
		aesManaged.Key = deriveBytes.GetBytes(aesManaged.KeySize / 8); //bit -> Bytes
		aesManaged.IV = deriveBytes.GetBytes(aesManaged.BlockSize / 8);
		
		ICryptoTransform cryptoTransform;
		if(encode) {
			cryptoTransform = aesManaged.CreateEncryptor();
		}
		else {
			cryptoTransform = aesManaged.CreateDecryptor();
		}
		
		// The whole buffer goes through in one call: padding is added when encrypting and removed
		// when decrypting, and the wrong key or data can make decryption throw.
		byte[] res = cryptoTransform.TransformFinalBlock(src, 0, src.Length);
		cryptoTransform.Dispose();
		
		return res;
	}
	
	public static bool CryptoFile(string srcPath, string dstPath, bool encode = false, bool checkFS = false) {
		using(var stream = File.OpenRead(srcPath)) {
			if(stream == null) return false;
			
			var bin = new byte[stream.Length];
			// The buffer is sized from the stream length, so the whole file is held in memory at
			// once.
			stream.Read(bin, 0, (int)stream.Length);
			if(checkFS) {
				// When checkFS is set, the first seven bytes must read UnityFS, the header of an
				// unencrypted asset bundle; otherwise nothing is written.
				var header = System.Text.Encoding.ASCII.GetString(bin).Substring(0, 7);
				if(header != "UnityFS") {
					stream.Close();
					Debug.LogError("Not Asset Bunddle File[" + header + "]" + srcPath);
					return false;//暗号化したbundleファイル群の読み込みではなく、staticにあるファイルを参照した時
				}
			}
			
			byte[] resBytes;
			if(encode) {
				Debug.Log("Encode\n" + srcPath + "\n" + dstPath);
				resBytes = CryptoUtility.Crypto(srcPath, bin, true);
			}
			else {
				Debug.Log("Decode\n" + srcPath + "\n" + dstPath);
				resBytes = CryptoUtility.Crypto(srcPath, bin);
			}
			
			//streamをcloseする前に処理を行うとコンパイルは通るが動作しない
			stream.Close();
			
			// File.Create overwrites dstPath if it already exists.
			using(var output = File.Create(dstPath)) {
				if(output == null) return false;
				
				output.Write(resBytes, 0, resBytes.Length);
				output.Close();
				return true;
			}
		}
	}
}
