using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ChuckCore.LoadSave
{
	/// <summary>
	/// This custmized xml document is responsible for creating documents
	/// that can load the AbSysStat xml consumption files. The user
	/// should be able to create funcitonal AbLogics files with the
	/// standard AbSystem editor. This is done by this document type.
	/// If the program detects a snf file that is to be read this class
	/// is used by the factory builder.
	/// </summary>
	internal class AbSysStatXmlDocument : System.Xml.XmlDocument
	{
		#region Overrides of XmlDocument

		/// <summary>
		/// Loads the xml source document. The file extensions can be .xml or .snf.
		/// </summary>
		/// <param name="filename">Name of the file.</param>
		/// <exception cref="System.IO.FileNotFoundException">File not found.</exception>
		public override void Load(string filename)
		{
			// The path is lowercased before the test, so ".XML" also matches, and the lowercased
			// path is the one opened.
			string realFilename = filename = filename.ToLowerInvariant();
			if (filename.EndsWith(".xml"))
			{
				// A .xml name is read from the matching .snf file; any other name is opened as
				// given.
				realFilename = filename.Replace(".xml", ".snf");
			}
			// The file holds encrypted Base64 text, so only the decrypted string is parsed as XML.
			var xmlDoc = LoadSnfFile(realFilename);

			LoadXml(xmlDoc);
		}

		#endregion

		/// <summary>
		///  This method loads the xml documents by first reading the content ot the snf file
		/// using stream reader function and then decrypting the file by calling the decrypt method.
		/// </summary>
		/// <param name="filename">Name of the file.</param>
		/// <returns> the decoded message.</returns>
		private static string LoadSnfFile(string filename)
		{
			using (var stream = new StreamReader(filename))
			{
				string temp = stream.ReadToEnd();
				stream.Close();

				string res = DecryptMessage(temp, "PASSWORD_PLACEHOLDER");

				return res;
			}
		}

		/// <summary>
		/// This method decrypt the xml data (which was previously encoded by AbLogic Editor) based on a 128 bit password and returns the decoded content.
		/// </summary>
		/// <param name="encryptedBase64">The string that is been decoded.</param>
		/// <param name="password">The password that is used for decoding the encoded messages.RC2 or RC6 algorithm are used for setting e decoding key.</param>
		/// <returns></returns>
		public static string DecryptMessage(string encryptedBase64, string password)
		{
			var TDESProvider = new TripleDESCryptoServiceProvider();

			TDESProvider.IV = new byte[8];

			var deriveBytes = new PasswordDeriveBytes(password, new byte[] {});

			//*****************************
			// for RC2 it is 40 or 128 bits
			// for RC4 it is 40, 48 or 128
			// for RC6 it can be 128 bit 
			// for DES it is 64 bits 
			// for Triple DES it is 128 bits
			//******************************
			TDESProvider.Key = deriveBytes.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);


			// Throws FormatException if the file content is not valid Base64.
			byte[] RawBytes = Convert.FromBase64String(encryptedBase64);

			// The capacity is only a starting size; the plaintext is never longer than the Base64
			// text anyway.
			var MemStream = new MemoryStream(encryptedBase64.Length);
			var CryptoStream = new CryptoStream(MemStream, TDESProvider.CreateDecryptor(), CryptoStreamMode.Write);

			CryptoStream.Write(RawBytes, 0, RawBytes.Length);
			// Decrypts the last block and strips its padding; without this the tail would be
			// missing from MemStream. A wrong key usually throws here.
			CryptoStream.FlushFinalBlock();

			var result = new byte[MemStream.Length];

			// Rewind so the plaintext can be read back from the start.
			MemStream.Position = 0;
			MemStream.Read(result, 0, (int)MemStream.Length);
			CryptoStream.Close();
			return Encoding.UTF8.GetString(result);
		}
	}
}
