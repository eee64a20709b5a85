/*
 * Exchanges licensing data with a server whose address comes from app settings or a built-in
 * fallback, and fetches license keys and package listings. BuildLicense serializes machine and
 * user details into a binary body and encrypts it in two layers, both keyed by DeriveKey. It posts
 * the result and undoes both layers on the reply, using the machine GUID as key and an IV rebuilt
 * from response headers. RequestLicenseKey and FetchItems send GET requests with descriptive
 * headers, and FetchItems turns the XML reply into a sorted package list. Each web request goes
 * through ConditionalWebClient, and the Try* wrappers turn exceptions into null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using LicenseManager = Licensing2.LicenseManager;
using StringTable = w.StringTable;

namespace Licensing
{
	internal partial class LicenseClient
	{
		private const string ApplicationIdentifier = "SytaRa Licensing/1.0.";
		internal const string DataHeaderName = "X-Sfl-Data";
		/// <summary>
		/// Filled once by the static constructor and mixed into the key that DeriveKey builds;
		/// DeriveKey casts it to string.
		/// </summary>
		private static object s_applicationIdentification;
		/// <summary>
		/// Caches the derived key bytes, held as object and cast back to byte[] by DeriveKey.
		/// </summary>
		private static object s_applicationEntropy;

		/// <summary>
		/// Runs x.Bootstrapper.Execute before the string table is read, so the identification text
		/// is in place before any key derivation.
		/// </summary>
		static LicenseClient()
		{
			x.Bootstrapper.Execute();
			s_applicationIdentification = StringTable.GetString(1110);
		}

		internal LicenseClient()
		{
			x.Bootstrapper.Execute();
			x.Bootstrapper.RegisterInstance(this);
		}

		/// <summary>
		/// Lazily hashes the identification, executing version and assembly full name, encoded as
		/// UTF-16, into a 16-byte MD5 digest. Later calls return the same cached array, so a caller
		/// that changes its contents changes every later key.
		/// </summary>
		internal static byte[] DeriveKey()
		{
			if (s_applicationEntropy == null)
			{
				string executingAssemblyDisplayName = string.Concat((string)s_applicationIdentification, (string)LicenseManager.GetExecutingVersion(), Assembly.GetExecutingAssembly().FullName);
				byte[] data = Encoding.Unicode.GetBytes(executingAssemblyDisplayName);
				using (MD5 hashAlgorithm = MD5.Create())
				{
					s_applicationEntropy = hashAlgorithm.ComputeHash(data);
				}
			}

			return (byte[])s_applicationEntropy;
		}

		/// <summary>
		/// A non-empty app setting wins; a missing or empty setting falls back to the string table
		/// entry.
		/// </summary>
		internal static string GetServerAddress()
		{
			string address = ConfigurationManager.AppSettings[StringTable.GetString(0)];
			if (!string.IsNullOrEmpty(address))
			{
				return address;
			}

			return StringTable.GetString(30);
		}

		/// <summary>
		/// Reads plaintext in 16-byte chunks until Read returns 0; the last Write has count 0 and
		/// writes nothing. Disposing the CryptoStream also closes input, so callers rewind only
		/// output.
		/// </summary>
		internal static void DecryptStream(Stream input, Stream output, byte[] key, byte[] iv)
		{
			using (SymmetricAlgorithm algorithm = SymmetricAlgorithm.Create())
			using (CryptoStream cryptoStream = new CryptoStream(input, algorithm.CreateDecryptor(key, iv), CryptoStreamMode.Read))
			{
				byte[] buffer = new byte[16];
				int read;
				do
				{
					read = cryptoStream.Read(buffer, 0, buffer.Length);
					output.Write(buffer, 0, read);
				}
				while (read > 0);
			}
		}

		/// <summary>
		/// Disposing the CryptoStream writes the final padded block and closes output; callers read
		/// it with MemoryStream.ToArray, which still works after closing.
		/// </summary>
		internal static void EncryptStream(Stream input, Stream output, byte[] key, byte[] iv)
		{
			using (SymmetricAlgorithm algorithm = SymmetricAlgorithm.Create())
			using (CryptoStream cryptoStream = new CryptoStream(output, algorithm.CreateEncryptor(key, iv), CryptoStreamMode.Write))
			{
				byte[] buffer = new byte[16];
				int read;
				do
				{
					read = input.Read(buffer, 0, buffer.Length);
					cryptoStream.Write(buffer, 0, read);
				}
				while (read > 0);
			}
		}

		/// <summary>
		/// Builds the 16-byte IV for EncryptStream: bytes 0–7 hold ticks, 8–11 hold seed and 12–15
		/// hold salt. The same layout is rebuilt by CreateDataBlock and ParseBlock, so all three
		/// must stay in sync.
		/// </summary>
		private static byte[] CreateRequestBlock(out DateTime requestTime, out int seed, out int salt)
		{
			if (StringTable.GetFlag(0))
			{
				requestTime = default(DateTime);
				seed = 0;
				salt = 0;
			}
			else
			{
				requestTime = DateTime.UtcNow;
				// Formatting and reparsing keeps only what the format string holds, so the time in
				// the block matches the time sent as If-Modified-Since.
				string requestTimeText = requestTime.ToString(StringTable.GetString(130), DateTimeFormatInfo.InvariantInfo);
				requestTime = DateTime.Parse(requestTimeText, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.RoundtripKind);
				byte[] seedBytes = new byte[4];
				using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
				{
					generator.GetBytes(seedBytes);
				}
				// The mask clears the sign bit, and the modulo maps int.MaxValue to 0. For
				// example, bytes read as -1 become 2147483647, then 0, so seed falls in 0 to
				// int.MaxValue-1.
				seed = (BitConverter.ToInt32(seedBytes, 0) & int.MaxValue) % int.MaxValue;
				// Salt follows deterministically from seed; both go into the request header so the
				// server can rebuild the block.
				salt = new Random(seed).Next();
			}

			byte[] activationParameters = new byte[16];
			Array.Copy(BitConverter.GetBytes(requestTime.Ticks), 0, activationParameters, 0, 8);
			Array.Copy(BitConverter.GetBytes(seed), 0, activationParameters, 8, 4);
			Array.Copy(BitConverter.GetBytes(salt), 0, activationParameters, 12, 4);
			return activationParameters;
		}

		/// <summary>
		/// Rebuilds the response IV from the date header and a block header holding a marker
		/// followed by "seed.salt". Any missing or unparsable piece returns null. For example, text
		/// "123.456" after the marker gives seed 123 and salt 456.
		/// </summary>
		private static byte[] ParseBlock(string dateText, string blockText)
		{
			if (StringTable.GetFlag(4))
			{
				return null;
			}

			if (string.IsNullOrEmpty(blockText))
			{
				return null;
			}

			if (string.IsNullOrEmpty(dateText))
			{
				return null;
			}

			int index = blockText.IndexOf(StringTable.GetString(136));
			if (index < 0)
			{
				return null;
			}

			blockText = blockText.Substring(index + StringTable.GetString(190).Length);
			// Splits at the first dot; everything after it must parse as salt, so "1.2.3" fails.
			index = blockText.IndexOf('.');
			if (index < 0)
			{
				return null;
			}

			int seed;
			if (!int.TryParse(blockText.Substring(0, index), out seed))
			{
				return null;
			}

			int salt;
			if (!int.TryParse(blockText.Substring(index + 1), out salt))
			{
				return null;
			}

			DateTime requestTime;
			if (!DateTime.TryParse(dateText, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.RoundtripKind, out requestTime))
			{
				return null;
			}

			return CreateDataBlock(requestTime.Ticks, seed, salt);
		}

		/// <summary>
		/// Byte order follows BitConverter.IsLittleEndian, so both ends must share endianness for
		/// the block to match.
		/// </summary>
		private static byte[] CreateDataBlock(long ticks, int seed, int salt)
		{
			byte[] block = new byte[16];
			Array.Copy(BitConverter.GetBytes(ticks), 0, block, 0, 8);
			Array.Copy(BitConverter.GetBytes(seed), 0, block, 8, 4);
			Array.Copy(BitConverter.GetBytes(salt), 0, block, 12, 4);
			return block;
		}

		/// <summary>
		/// The write order is the wire format. BinaryWriter length-prefixes strings and writes
		/// bools as one byte. A fresh GUID goes first, so no two bodies are identical.
		/// </summary>
		private void GenerateWebPostBody(BinaryWriter stream, string deploymentId, string availableVersions, string badUpgradeVersion, Guid machineId)
		{
			if (StringTable.GetFlag(8))
			{
				return;
			}

			Guid key = Guid.NewGuid();
			stream.Write(key.ToByteArray());
			Guid value = Numerics.LargeInteger.ParseGuidText(deploymentId, Guid.NewGuid());
			stream.Write(value.ToByteArray());
			stream.Write(machineId.ToByteArray());
			// BinaryWriter throws on a null string, so null version arguments end in an exception,
			// which TryBuildLicense turns into null.
			stream.Write(badUpgradeVersion);
			stream.Write(availableVersions);
			stream.Write(DateTime.UtcNow.ToString(StringTable.GetString(244)));
			stream.Write(Environment.MachineName);
			// Without a domain only the user name is sent; otherwise domain and user are joined by
			// a string-table separator.
			if (string.IsNullOrEmpty(Environment.UserDomainName))
			{
				stream.Write(Environment.UserName);
			}
			else
			{
				stream.Write(string.Concat(Environment.UserDomainName, StringTable.GetString(250), Environment.UserName));
			}

			stream.Write(Environment.OSVersion.VersionString);
			stream.Write(Environment.Version.ToString());
			stream.Write(Environment.UserInteractive);
			stream.Write(LicenseManager.GetValueById<bool>(-3));
			stream.Write(LicenseManager.GetValueById<bool>(-11));
			stream.Write(LicenseManager.GetValueById<bool>(-12));
			stream.Write(LicenseManager.GetValueById<string>(-8));
			stream.Write(LicenseManager.GetValueById<string>(-9));
			stream.Write(LicenseManager.GetValueById<string>(-10));
			stream.Write(LicenseManager.GetValueById<string>(-5));
			stream.Write(LicenseManager.GetValueById<string>(-4));
			stream.Write(LicenseManager.GetValueById<string>(-15));
			stream.Write(LicenseManager.GetValueById<string>(-13));
		}

		/// <summary>
		/// Any failure, whether network, argument or decryption, becomes null.
		/// </summary>
		internal byte[] TryBuildLicense(string deploymentId, string availableVersions, string badUpgradeVersion)
		{
			try
			{
				return BuildLicense(deploymentId, availableVersions, badUpgradeVersion);
			}
			catch
			{
				return null;
			}
		}

		private byte[] BuildLicense(string deploymentId, string availableVersions, string badUpgradeVersion)
		{
			// The machine GUID also serves as the 16-byte key for both layers of the response.
			Guid clientCorrelationId = LicenseManager.GetMachineGuid();
			byte[] webPostData;
			using (MemoryStream webPostRequestDataStore = new MemoryStream())
			using (BinaryWriter webPostDataWriter = new BinaryWriter(webPostRequestDataStore))
			{
				GenerateWebPostBody(webPostDataWriter, deploymentId, availableVersions, badUpgradeVersion, clientCorrelationId);
				webPostData = webPostRequestDataStore.ToArray();
			}

			DateTime requestTime;
			int sequenceNumber;
			int fragmentCount;
			// The seed and salt come back here as sequenceNumber and fragmentCount and are sent in
			// a header at 273.
			byte[] activationParameters = CreateRequestBlock(out requestTime, out sequenceNumber, out fragmentCount);

			byte[] encryptedData;
			using (MemoryStream encryptedStream = new MemoryStream())
			{
				using (MemoryStream plainStream = new MemoryStream(webPostData))
				using (MemoryStream packedStream = new MemoryStream())
				{
					// The inner layer uses p.StreamEncryptor and the outer layer the symmetric
					// cipher with activationParameters as IV; both use DeriveKey.
					p.StreamEncryptor encryptor = new p.StreamEncryptor(DeriveKey());
					encryptor.Encrypt(plainStream, packedStream);
					// Rewinds so EncryptStream reads the packed data from the start.
					packedStream.Position = 0L;
					EncryptStream(packedStream, encryptedStream, DeriveKey(), activationParameters);
				}

				encryptedData = encryptedStream.ToArray();
			}

			string dateHeader;
			string blockHeader;
			byte[] responseData;
			using (ConditionalWebClient client = new ConditionalWebClient())
			{
				// The request time doubles as If-Modified-Since.
				client.StoreIfModifiedSince(requestTime);
				client.Headers[StringTable.GetString(256)] = string.Concat(new object[] { StringTable.GetString(280), sequenceNumber, StringTable.GetString(334), fragmentCount });
				responseData = client.UploadData(GetServerAddress(), encryptedData);
				dateHeader = client.ResponseHeaders[StringTable.GetString(340)];
				blockHeader = client.ResponseHeaders[StringTable.GetString(370)];
			}

			// Both response headers are needed to rebuild the IV; without either, no decryption is
			// tried.
			if (string.IsNullOrEmpty(blockHeader))
			{
				return null;
			}

			if (string.IsNullOrEmpty(dateHeader))
			{
				return null;
			}

			byte[] responseBlock = ParseBlock(dateHeader, blockHeader);
			byte[] actual;
			try
			{
				using (MemoryStream resultStream = new MemoryStream())
				using (MemoryStream decryptedStream = new MemoryStream())
				{
					using (MemoryStream responseStream = new MemoryStream(responseData))
					{
						// Layers are removed in reverse: the symmetric cipher first, then
						// n.StreamDecryptor on the rewound output.
						DecryptStream(responseStream, decryptedStream, clientCorrelationId.ToByteArray(), responseBlock);
					}

					decryptedStream.Position = 0L;
					n.StreamDecryptor decryptor = new n.StreamDecryptor(clientCorrelationId.ToByteArray());
					decryptor.Decrypt(decryptedStream, resultStream);
					actual = resultStream.ToArray();
				}
			}
			catch (Exception)
			{
				actual = null;
			}

			return actual;
		}

		/// <summary>
		/// Joins the server address, string-table text, the process name with one substring
		/// replaced, and the version text. Shell execute hands the result to its default handler.
		/// </summary>
		internal void LaunchSupportMail(App.Packaging.PackageInfo process, App.Versioning.PackageInfo product)
		{
			string[] parts = new string[5];
			parts[0] = GetServerAddress();
			parts[1] = StringTable.GetString(406);
			parts[2] = ((string)process.Name).Replace(StringTable.GetString(436), StringTable.GetString(442));
			parts[3] = StringTable.GetString(452);
			parts[4] = (string)product.VersionText;
			ProcessStartInfo psi = new ProcessStartInfo(string.Concat(parts));
			psi.WindowStyle = ProcessWindowStyle.Normal;
			psi.UseShellExecute = true;
			Process.Start(psi);
		}

		/// <summary>
		/// With throwOnError true, exceptions propagate; otherwise any failure returns null.
		/// </summary>
		internal string TryGetLicenseKey(bool throwOnError)
		{
			if (throwOnError)
			{
				return RequestLicenseKey();
			}

			try
			{
				return RequestLicenseKey();
			}
			catch
			{
				return null;
			}
		}

		private string RequestLicenseKey()
		{
			string result = null;
			using (ConditionalWebClient client = new ConditionalWebClient())
			{
				client.StoreIfModifiedSince(DateTime.Now);
				// The header carries the local year and day of year, so its value changes daily.
				client.Headers[StringTable.GetString(470)] = string.Concat(new object[] { StringTable.GetString(494), DateTime.Now.Year, StringTable.GetString(548), DateTime.Now.DayOfYear });
				Guid applicationId = Guid.Empty;
				string text = "";
				string text2 = "";
				// If gathering fails, text2 becomes the error text, while applicationId and text
				// keep whatever was set before the failure.
				try
				{
					text = (string)LicenseManager.GetExecutingVersion();
					applicationId = LicenseManager.GetMachineGuid();
					text2 = (string)LicenseManager.BuildSystemInfo();
					text2 = text2 + StringTable.GetString(554);
					text2 = text2 + Environment.OSVersion.VersionString;
					text2 = text2 + StringTable.GetString(560);
					text2 = text2 + (string)LicenseManager.GetLicenseKey();
					text2 = text2 + StringTable.GetString(566);
					text2 = text2 + (string)LicenseManager.GetDataDirectory(false);
				}
				catch (Exception exception)
				{
					text2 = StringTable.GetString(572) + exception.Message;
				}

				client.Headers[StringTable.GetString(578)] = applicationId.ToString(StringTable.GetString(600));
				client.Headers[StringTable.GetString(606)] = text;
				// Base64 over UTF-8 keeps arbitrary system text within ASCII header values.
				client.Headers[StringTable.GetString(636)] = Convert.ToBase64String(Encoding.UTF8.GetBytes(text2));
				using (MemoryStream responseStream = new MemoryStream(client.DownloadData(GetServerAddress() + StringTable.GetString(660))))
				using (BinaryReader reader = new BinaryReader(responseStream))
				{
					// Expects a length-prefixed string; an empty reply makes ReadString throw
					// EndOfStreamException.
					string value = reader.ReadString();
					// Only a value starting with the string-table prefix is returned; anything
					// else yields null.
					if (value == null || value.StartsWith(StringTable.GetString(680)))
					{
						result = value;
					}
					else
					{
						result = null;
					}
				}
			}

			return result;
		}

		internal List<App.Versioning.PackageInfo> TryFetchItems(string query)
		{
			try
			{
				return FetchItems(query);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The query is appended to the URL as given. Each matching element becomes a PackageInfo
		/// with its page entries.
		/// </summary>
		private List<App.Versioning.PackageInfo> FetchItems(string query)
		{
			List<App.Versioning.PackageInfo> packages = new List<App.Versioning.PackageInfo>();
			using (ConditionalWebClient client = new ConditionalWebClient())
			{
				client.StoreIfModifiedSince(DateTime.Now);
				WebHeaderCollection headers = client.Headers;
				string headerName = StringTable.GetString(734);
				headers[headerName] = string.Concat(new object[] { StringTable.GetString(758), DateTime.Now.Year, StringTable.GetString(812), DateTime.Now.DayOfYear });
				using (MemoryStream stream = new MemoryStream(client.DownloadData(GetServerAddress() + StringTable.GetString(818) + query)))
				{
					XmlDocument document = new XmlDocument();
					// With no resolver, external entities and DTDs are not fetched while loading.
					document.XmlResolver = null;
					document.Load(stream);
					foreach (XmlElement element in document.DocumentElement.SelectNodes(StringTable.GetString(848)))
					{
						App.Versioning.PackageInfo package = new App.Versioning.PackageInfo();
						package.Name = element.GetAttribute(StringTable.GetString(878));
						package.VersionText = element.GetAttribute(StringTable.GetString(894));
						if (element.HasAttribute(StringTable.GetString(912)))
						{
							// A failed parse leaves IsInitialized false.
							bool.TryParse(element.GetAttribute(StringTable.GetString(940)), out package.IsInitialized);
						}

						// The package is added before its pages are filled; it is the same
						// reference, so they still show up in the list.
						packages.Add(package);
						foreach (XmlElement pageElement in element.SelectNodes(StringTable.GetString(968)))
						{
							App.Pages.PageEntry page = new App.Pages.PageEntry();
							page.Title = pageElement.GetAttribute(StringTable.GetString(1008));
							page.Description = pageElement.GetAttribute(StringTable.GetString(1022));
							page.Location = pageElement.GetAttribute(StringTable.GetString(1060));
							page.Path = pageElement.GetAttribute(StringTable.GetString(1086));
							page.Tag = pageElement.GetAttribute(StringTable.GetString(1098));
							package.Items.Add(page);
						}

						package.SplitEntries();
					}
				}
			}

			// Sorting uses PackageInfo's own ordering; an InvalidOperationException here becomes
			// null in TryFetchItems.
			packages.Sort();
			return packages;
		}

		/// <summary>
		/// Calls are dropped at compile time unless DEBUG is defined.
		/// </summary>
		[Conditional("DEBUG")]
		internal static void LogDebug(object message)
		{
		}

		/// <summary>
		/// Same as LogDebug: calls exist only in DEBUG builds.
		/// </summary>
		[Conditional("DEBUG")]
		internal static void TraceDiagnostic(object message)
		{
		}

		private partial class ConditionalWebClient : WebClient
		{
			/// <summary>
			/// Null means no If-Modified-Since header is added.
			/// </summary>
			private DateTime? ifModifiedSince;

			internal DateTime? GetIfModifiedSince()
			{
				return ifModifiedSince;
			}

			internal void StoreIfModifiedSince(DateTime? value)
			{
				ifModifiedSince = value;
			}

			/// <summary>
			/// A configured proxy replaces the default; otherwise the default proxy gets the
			/// process's default credentials.
			/// </summary>
			public ConditionalWebClient()
			{
				x.Bootstrapper.Execute();
				x.Bootstrapper.RegisterInstance(this);
				App.Settings.ProxySettings settings = App.Settings.ProxySettings.LoadSettings();
				if (settings.UseProxy)
				{
					Proxy = new WebProxy((string)settings.ProxyServerName, settings.ProxyServerPort);
				}
				else
				{
					Proxy.Credentials = CredentialCache.DefaultCredentials;
				}
			}

			/// <summary>
			/// Casts to HttpWebRequest, so a non-HTTP address throws InvalidCastException. The
			/// header is set only when a date is stored.
			/// </summary>
			protected override WebRequest GetWebRequest(Uri address)
			{
				HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
				DateTime? modifiedSince = GetIfModifiedSince();
				if (modifiedSince.HasValue)
				{
					request.IfModifiedSince = GetIfModifiedSince().Value;
				}

				return request;
			}
		}
	}
}
