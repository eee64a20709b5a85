using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GalreTo.Producers.SharePoint.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.SharePoint
{
	/// <summary>
	/// Contains static methods helping with SharePoint.
	/// </summary>
	public sealed class Utilities
	{
		private Utilities()
		{
			// prevent instance of Utilities.
		}

		/// <summary>
		/// Gets the server directory path.
		/// </summary>
		/// <param name="programFiles">The program files directory path.</param>
		/// <returns>The file path of the 'Common Files/Microsoft Shared/web server extensions/12' directory.</returns>
		public static string GetServerDirectoryPath(string programFiles)
		{
			// A null or empty value falls back to the current process's Program Files folder. For
			// example, "C:\Program Files" gives "C:\Program Files\Common Files\Microsoft
			// Shared\web server extensions\12".
			if (string.IsNullOrEmpty(programFiles))
			{
				programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			}

			programFiles = Path.Combine(programFiles, "Common Files");
			programFiles = Path.Combine(programFiles, @"Microsoft Shared\web server extensions\12");

			return programFiles;
		}

		/// <summary>
		/// Gets the minimal trust configuration file path.
		/// </summary>
		/// <param name="programFiles">The program files directory path.</param>
		/// <returns>The file path of the 'wss_minimaltrust.config' file.</returns>
		public static string GetServerMinimalTrustConfigPath(string programFiles)
		{
			string path = GetServerDirectoryPath(programFiles);

			return Path.Combine(path, @"CONFIG\wss_minimaltrust.config");
		}

		/// <summary>
		/// Adds a safe control to a 'web.config' file for a specific type.
		/// </summary>
		/// <param name="webConfigFile">The 'web.config' file path.</param>
		/// <param name="assemblyPath">The assembly path of the type.</param>
		/// <param name="type">The type to define as safe.</param>
		/// <returns>A value indicating whether the safe control has been added or not.</returns>
		public static bool AddSafeControl(string webConfigFile, string assemblyPath, Type type)
		{
			if (webConfigFile == null) throw new ArgumentNullException("webConfigFile");
			if (assemblyPath == null) throw new ArgumentNullException("assemblyPath");
			if (type == null) throw new ArgumentNullException("type");

			// type.Namespace is null for a type in the global namespace. The overload below then
			// throws ArgumentNullException for "namespace".
			return AddSafeControl(webConfigFile, assemblyPath, type.Namespace);
		}

		/// <summary>
		/// Gets the version of a 'web.config' file.
		/// </summary>
		/// <param name="webConfigFile">The 'web.config' file path.</param>
		/// <returns>The version.</returns>
		public static SharePointConfigVersion GetSharePointConfigVersion(string webConfigFile)
		{
			if (webConfigFile == null) throw new ArgumentNullException("webConfigFile");

			XmlDocument doc = new XmlDocument();

			doc.Load(webConfigFile);

			// .NET 3.5
			XmlElement sectionGroupElement = doc.SelectSingleNode("configuration/configSections/sectionGroup[@name='SharePoint']/section[@name='SafeControls']") as XmlElement;

			// The SafeControls section is checked first. The client section is only a fallback,
			// and its absence as well is a format error.
			if (sectionGroupElement == null)
			{
				// .NET 4.0
				sectionGroupElement = doc.SelectSingleNode("configuration/configSections/sectionGroup[@name='microsoft.sharepoint.client']/section[@name='serverRuntime']") as XmlElement;

				if (sectionGroupElement == null)
				{
					throw new CodeFluentSharePointProducerException(SR.GetString("webConfigBadFormat", webConfigFile, "Cannot find 'SafeControls' nor 'microsoft.sharepoint.client' section Xml element"));
				}
			}

			XmlAttribute attribute = sectionGroupElement.Attributes["type"];

			if (attribute == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("webConfigBadFormat", webConfigFile, "Section 'SafeControls' or 'microsoft.sharepoint.client' Xml element, do not have a type attribute."));
			}

			string type = attribute.Value;
			List<string> splittedType = ConvertUtilities.SplitToList<string>(type, new char[] { ',' });

			foreach (string t in splittedType)
			{
				if (t.StartsWith("Version=", StringComparison.OrdinalIgnoreCase))
				{
					string ver = t.Substring(8, t.Length - 8);
					Version version = new Version(ver);

					// WSS 4
					if (version.Major >= 14)
					{
						return SharePointConfigVersion.Wss2010;
					}
					// WSS 3.5
					else
					{
						return SharePointConfigVersion.Wss2007;
					}
				}
			}

			// A type attribute with no Version part is treated as Wss2007.
			return SharePointConfigVersion.Wss2007;
		}

		/// <summary>
		/// Adds an http handler to a 'web.config' file for a specific type.
		/// </summary>
		/// <param name="webConfigFile">The 'web.config' file path.</param>
		/// <param name="typeName">The assembly path of the type.</param>
		/// <param name="path">The path of the handler in the 'httpHandlers' section. It defaults to 'blobhandler.ashx'.</param>
		/// <returns>A value indicating whether the http handler has been added or not.</returns>
		public static bool AddBlobHandler(string webConfigFile, string typeName, string path)
		{
			if (webConfigFile == null) throw new ArgumentNullException("webConfigFile");
			if (typeName == null) throw new ArgumentNullException("typeName");

			// The same default is repeated in the versioned methods because they are public and
			// can be called directly.
			if (path == null)
			{
				path = "blobhandler.ashx";
			}

			SharePointConfigVersion version = GetSharePointConfigVersion(webConfigFile);

			// Any value other than Wss2010 uses the system.web layout. Detection loads the file
			// separately, so the file is read twice.
			switch (version)
			{
				case SharePointConfigVersion.Wss2010:
					return AddBlobHandler2010(webConfigFile, typeName, path);
				default:
					return AddBlobHandler2007(webConfigFile, typeName, path);
			}
		}

		/// <summary>
		/// Adds an http handler to a 'web.config' file for a specific type.
		/// </summary>
		/// <param name="webConfigFile">The 'web.config' file path.</param>
		/// <param name="typeName">The assembly path of the type.</param>
		/// <param name="path">The path of the handler in the 'httpHandlers' section. It defaults to 'blobhandler.ashx'.</param>
		/// <returns>A value indicating whether the http handler has been added or not.</returns>
		public static bool AddBlobHandler2007(string webConfigFile, string typeName, string path)
		{
			if (webConfigFile == null) throw new ArgumentNullException("webConfigFile");
			if (typeName == null) throw new ArgumentNullException("typeName");

			if (path == null)
			{
				path = "blobhandler.ashx";
			}

			XmlDocument doc = new XmlDocument();

			doc.Load(webConfigFile);

			XmlElement systemWebElement = doc.SelectSingleNode("configuration/system.web") as XmlElement;

			if (systemWebElement == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("webConfigBadFormat", webConfigFile, "Cannot find system.web Xml element"));
			}

			XmlElement httpHandlersElement = systemWebElement.SelectSingleNode("httpHandlers") as XmlElement;

			if (httpHandlersElement == null)
			{
				httpHandlersElement = doc.CreateElement("httpHandlers");
				systemWebElement.AppendChild(httpHandlersElement);
			}

			// An identical path and type means the handler is already registered. The method then
			// returns false without writing the file or a backup.
			XmlElement addElement = httpHandlersElement.SelectSingleNode("add[@path='" + path + @"' and @type='" + typeName + "']") as XmlElement;

			if (addElement != null)
			{
				return false;
			}

			// Because the exact-match test above runs first, this test only finds a different type
			// on the same path. It throws rather than replacing that entry.
			XmlElement otherAddElement = httpHandlersElement.SelectSingleNode("add[@path='" + path + "']") as XmlElement;

			if (otherAddElement != null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("otherHttpHandler", webConfigFile, path, otherAddElement.OuterXml));
			}

			addElement = doc.CreateElement("add");
			addElement.SetAttribute("path", path);
			addElement.SetAttribute("type", typeName);
			addElement.SetAttribute("verb", "GET, POST");

			httpHandlersElement.AppendChild(addElement);

			// The backup is overwritten on every successful change, so it holds the state just
			// before the latest change. For "web.config" the backup is "web._cf_bak" and the
			// temporary file is "web._cf_tmp".
			File.Copy(webConfigFile, Path.ChangeExtension(webConfigFile, "._cf_bak"), true);

			string tempFilePath = Path.ChangeExtension(webConfigFile, "._cf_tmp");

			// Clears a temporary file left by an earlier run before saving.
			IOUtilities.PathDelete(tempFilePath, true);

			// Saving to a temporary file first means a failing Save leaves the live file
			// untouched. It is replaced only by the copy that follows.
			doc.Save(tempFilePath);

			File.Copy(tempFilePath, webConfigFile, true);
			File.Delete(tempFilePath);

			return true;
		}

		/// <summary>
		/// Adds an http handler to a 'web.config' file for a specific type.
		/// </summary>
		/// <param name="webConfigFile">The 'web.config' file path.</param>
		/// <param name="typeName">The assembly path of the type.</param>
		/// <param name="path">The path of the handler in the 'httpHandlers' section. It defaults to 'blobhandler.ashx'.</param>
		/// <returns>A value indicating whether the http handler has been added or not.</returns>
		public static bool AddBlobHandler2010(string webConfigFile, string typeName, string path)
		{
			if (webConfigFile == null) throw new ArgumentNullException("webConfigFile");
			if (typeName == null) throw new ArgumentNullException("typeName");

			if (path == null)
			{
				path = "blobhandler.ashx";
			}

			XmlDocument doc = new XmlDocument();

			doc.Load(webConfigFile);

			XmlElement systemWebServerElement = doc.SelectSingleNode("configuration/system.webServer") as XmlElement;

			if (systemWebServerElement == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("webConfigBadFormat", webConfigFile, "Cannot find system.webServer Xml element"));
			}

			XmlElement handlersElement = systemWebServerElement.SelectSingleNode("handlers") as XmlElement;

			if (handlersElement == null)
			{
				handlersElement = doc.CreateElement("handlers");
				systemWebServerElement.AppendChild(handlersElement);
			}

			XmlElement addElement = handlersElement.SelectSingleNode("add[@path='" + path + @"' and @type='" + typeName + "']") as XmlElement;

			if (addElement != null)
			{
				return false;
			}

			XmlElement otherAddElement = handlersElement.SelectSingleNode("add[@path='" + path + "']") as XmlElement;

			if (otherAddElement != null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("otherHttpHandler", webConfigFile, path, otherAddElement.OuterXml));
			}

			addElement = doc.CreateElement("add");
			// Entries under system.webServer/handlers carry a name, taken from the path without
			// extension. For example, "blobhandler.ashx" gives "blobhandler".
			addElement.SetAttribute("name", Path.GetFileNameWithoutExtension(path));
			addElement.SetAttribute("path", path);
			addElement.SetAttribute("type", typeName);
			addElement.SetAttribute("verb", "GET, POST");

			handlersElement.AppendChild(addElement);

			File.Copy(webConfigFile, Path.ChangeExtension(webConfigFile, "._cf_bak"), true);

			string tempFilePath = Path.ChangeExtension(webConfigFile, "._cf_tmp");

			IOUtilities.PathDelete(tempFilePath, true);

			doc.Save(tempFilePath);

			File.Copy(tempFilePath, webConfigFile, true);
			File.Delete(tempFilePath);

			return true;
		}

		/// <summary>
		/// Adds a module to a 'web.config' file for a specific type.
		/// </summary>
		/// <param name="webConfigFile">The 'web.config' file path.</param>
		/// <param name="typeName">The assembly path of the type.</param>
		/// <param name="name">The name of the module in the 'httpModules' section.</param>
		/// <returns>A value indicating whether the module has been added or not.</returns>
		public static bool AddModule(string webConfigFile, string typeName, string name)
		{
			if (webConfigFile == null) throw new ArgumentNullException("webConfigFile");
			if (typeName == null) throw new ArgumentNullException("typeName");
			if (name == null) throw new ArgumentNullException("name");

			SharePointConfigVersion version = GetSharePointConfigVersion(webConfigFile);

			switch (version)
			{
				case SharePointConfigVersion.Wss2010:
					return AddModule2010(webConfigFile, typeName, name);
				default:
					return AddModule2007(webConfigFile, typeName, name);
			}
		}

		/// <summary>
		/// Adds a module to a 'web.config' file for a specific type.
		/// </summary>
		/// <param name="webConfigFile">The 'web.config' file path.</param>
		/// <param name="typeName">The assembly path of the type.</param>
		/// <param name="name">The name of the module in the 'httpModules' section.</param>
		/// <returns>A value indicating whether the module has been added or not.</returns>
		public static bool AddModule2010(string webConfigFile, string typeName, string name)
		{
			if (webConfigFile == null) throw new ArgumentNullException("webConfigFile");
			if (typeName == null) throw new ArgumentNullException("typeName");
			if (name == null) throw new ArgumentNullException("name");

			XmlDocument doc = new XmlDocument();

			doc.Load(webConfigFile);

			XmlElement systemWebServerElement = doc.SelectSingleNode("configuration/system.webServer") as XmlElement;

			if (systemWebServerElement == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("webConfigBadFormat", webConfigFile, "Cannot find system.webServer Xml element"));
			}

			XmlElement httpModulesElement = systemWebServerElement.SelectSingleNode("modules") as XmlElement;

			if (httpModulesElement == null)
			{
				httpModulesElement = doc.CreateElement("modules");
				systemWebServerElement.AppendChild(httpModulesElement);
			}

			// Only an entry matching both name and type counts as present. No test is made for the
			// same name with another type, so in that case a second entry with that name is
			// appended.
			XmlElement addElement = httpModulesElement.SelectSingleNode("add[@name='" + name + @"' and @type='" + typeName + "']") as XmlElement;

			if (addElement != null)
			{
				return false;
			}

			addElement = doc.CreateElement("add");
			addElement.SetAttribute("name", name);
			addElement.SetAttribute("type", typeName);

			httpModulesElement.AppendChild(addElement);

			File.Copy(webConfigFile, Path.ChangeExtension(webConfigFile, "._cf_bak"), true);

			string tempFilePath = Path.ChangeExtension(webConfigFile, "._cf_tmp");

			IOUtilities.PathDelete(tempFilePath, true);

			doc.Save(tempFilePath);

			File.Copy(tempFilePath, webConfigFile, true);
			File.Delete(tempFilePath);

			return true;
		}

		/// <summary>
		/// Adds a module to a 'web.config' file for a specific type.
		/// </summary>
		/// <param name="webConfigFile">The 'web.config' file path.</param>
		/// <param name="typeName">The assembly path of the type.</param>
		/// <param name="name">The name of the module in the 'httpModules' section.</param>
		/// <returns>A value indicating whether the module has been added or not.</returns>
		public static bool AddModule2007(string webConfigFile, string typeName, string name)
		{
			if (webConfigFile == null) throw new ArgumentNullException("webConfigFile");
			if (typeName == null) throw new ArgumentNullException("typeName");
			if (name == null) throw new ArgumentNullException("name");

			XmlDocument doc = new XmlDocument();

			doc.Load(webConfigFile);

			XmlElement systemWebElement = doc.SelectSingleNode("configuration/system.web") as XmlElement;

			if (systemWebElement == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("webConfigBadFormat", webConfigFile, "Cannot find system.web Xml element"));
			}

			XmlElement httpModulesElement = systemWebElement.SelectSingleNode("httpModules") as XmlElement;

			if (httpModulesElement == null)
			{
				httpModulesElement = doc.CreateElement("httpModules");
				systemWebElement.AppendChild(httpModulesElement);
			}

			XmlElement addElement = httpModulesElement.SelectSingleNode("add[@name='" + name + @"' and @type='" + typeName + "']") as XmlElement;

			if (addElement != null)
			{
				return false;
			}

			addElement = doc.CreateElement("add");
			addElement.SetAttribute("name", name);
			addElement.SetAttribute("type", typeName);

			httpModulesElement.AppendChild(addElement);

			File.Copy(webConfigFile, Path.ChangeExtension(webConfigFile, "._cf_bak"), true);

			string tempFilePath = Path.ChangeExtension(webConfigFile, "._cf_tmp");

			IOUtilities.PathDelete(tempFilePath, true);

			doc.Save(tempFilePath);

			File.Copy(tempFilePath, webConfigFile, true);
			File.Delete(tempFilePath);

			return true;
		}
		
		/// <summary>
		/// Adds a safe control to a 'web.config' file for a specific type.
		/// </summary>
		/// <param name="webConfigFile">The 'web.config' file path.</param>
		/// <param name="assemblyPath">The assembly path of the type.</param>
		/// <param name="namespace">The namespace of the type to define as safe.</param>
		/// <returns>A value indicating whether the safe control has been added or not.</returns>
		public static bool AddSafeControl(string webConfigFile, string assemblyPath, string @namespace)
		{
			if (webConfigFile == null) throw new ArgumentNullException("webConfigFile");
			if (assemblyPath == null) throw new ArgumentNullException("assemblyPath");
			if (@namespace == null) throw new ArgumentNullException("namespace");

			string assemblyFullName;

			try
			{
				assemblyFullName = AssemblyUtilities.GetAssemblyFullName(assemblyPath);

				if (assemblyFullName == null)
				{
					throw new CodeFluentSharePointProducerException(SR.GetString("invalidAssemblyFormat", assemblyPath));
				}
			}
			catch (Exception ex)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("assemblyPathNotFound", assemblyPath), ex);
			}

			XmlDocument doc = new XmlDocument();

			doc.Load(webConfigFile);

			// SafeControls must already exist; unlike the handler and module sections, it is never
			// created.
			XmlElement safeControlsElement = doc.SelectSingleNode("configuration/SharePoint/SafeControls") as XmlElement;

			if (safeControlsElement == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("webConfigBadFormat", webConfigFile, "Cannot find SafeControls Xml element"));
			}

			// Presence is judged by the full assembly name plus namespace, so another version of
			// the same assembly gets its own entry.
			XmlElement safeControlElement = safeControlsElement.SelectSingleNode("SafeControl[@Assembly='" + assemblyFullName + @"' and @Namespace='" + @namespace + "']") as XmlElement;

			if (safeControlElement != null)
			{
				return false;
			}

			safeControlElement = doc.CreateElement("SafeControl");
			safeControlElement.SetAttribute("Assembly", assemblyFullName);
			safeControlElement.SetAttribute("Namespace", @namespace);
			safeControlElement.SetAttribute("Safe", "True");
			safeControlElement.SetAttribute("AllowRemoteDesigner", "True");
			// TypeName "*" marks every type in the namespace as safe, not just the type passed in.
			safeControlElement.SetAttribute("TypeName", "*");

			safeControlsElement.AppendChild(safeControlElement);

			File.Copy(webConfigFile, Path.ChangeExtension(webConfigFile, "._cf_bak"), true);

			string tempFilePath = Path.ChangeExtension(webConfigFile, "._cf_tmp");

			IOUtilities.PathDelete(tempFilePath, true);

			doc.Save(tempFilePath);

			File.Copy(tempFilePath, webConfigFile, true);
			File.Delete(tempFilePath);

			return true;
		}

		/// <summary>
		/// Adds a custom policy to a 'minimaltrust.config' file for a specific type.
		/// </summary>
		/// <param name="policyFile">The 'minimaltrust.config' file path.</param>
		/// <param name="assemblyPath">The assembly path of the type.</param>
		/// <param name="permissionSetName">The name of the permission set to attach to the assembly.</param>
		/// <param name="permissionSetDescription">The description of the permission set to attach to the assembly.</param>
		/// <returns>A value indicating whether the custom policy has been added or not.</returns>
		public static bool AddCustomPolicy(string policyFile, string assemblyPath, string permissionSetName, string permissionSetDescription)
		{
			if (policyFile == null) throw new ArgumentNullException("policyFile");
			if (assemblyPath == null) throw new ArgumentNullException("assemblyPath");
			if (permissionSetName == null) throw new ArgumentNullException("permissionSetName");

			XmlDocument doc = new XmlDocument();

			doc.Load(policyFile);

			// Only a PolicyLevel with version '1' is accepted; anything else is a format error.
			XmlElement policyElement = doc.SelectSingleNode("configuration/mscorlib/security/policy/PolicyLevel[@version = '1']") as XmlElement;

			if (policyElement == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("wssConfigBadFormat", policyFile, "Cannot find PolicyLevel Xml element"));
			}

			XmlElement securityClassesElement = policyElement.SelectSingleNode("SecurityClasses") as XmlElement;

			if (securityClassesElement == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("wssConfigBadFormat", policyFile, "Cannot find SecurityClasses Xml element"));
			}

			// The match requires both Name and Description. An entry with the same name but
			// another description leads to a second SecurityClass being appended.
			XmlElement securityClassElement = securityClassesElement.SelectSingleNode("SecurityClass[@Name = 'SharePointPermission' and @Description= 'Microsoft.SharePoint.Security.SharePointPermission, Microsoft.SharePoint.Security, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c']") as XmlElement;

			if (securityClassElement == null)
			{
				securityClassElement = doc.CreateElement("SecurityClass");
				securityClassElement.SetAttribute("Name", "SharePointPermission");
				securityClassElement.SetAttribute("Description", "Microsoft.SharePoint.Security.SharePointPermission, Microsoft.SharePoint.Security, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c");

				securityClassesElement.AppendChild(securityClassElement);
			}

			XmlElement namedPermissionSetsElement = policyElement.SelectSingleNode("NamedPermissionSets") as XmlElement;

			if (namedPermissionSetsElement == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("wssConfigBadFormat", policyFile, "Cannot find NamedPermissionSets Xml element"));
			}

			XmlElement permissionSetElement = namedPermissionSetsElement.SelectSingleNode(@"PermissionSet[@class = 'NamedPermissionSet' and @Name = '" + permissionSetName + "']") as XmlElement;

			// An existing set with this name is reused as is. permissionSetDescription only
			// applies when the set is created here.
			if (permissionSetElement == null)
			{
				permissionSetElement = doc.CreateElement("PermissionSet");
				permissionSetElement.SetAttribute("Name", permissionSetName);
				permissionSetElement.SetAttribute("class", "NamedPermissionSet");
				permissionSetElement.SetAttribute("version", "1");
				permissionSetElement.SetAttribute("Unrestricted", "True");

				if (permissionSetDescription == null)
				{
					// The default description includes the current local time, so two runs never
					// write identical text.
					permissionSetDescription = "Created by CodeFluent SharePoint webparts producer. " + DateTime.Now + ".";
				}

				permissionSetElement.SetAttribute("Description", permissionSetDescription);

				namedPermissionSetsElement.AppendChild(permissionSetElement);
			}

			XmlElement codeGroupElement = policyElement.SelectSingleNode("CodeGroup[@class = 'FirstMatchCodeGroup']") as XmlElement;

			if (codeGroupElement == null)
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("wssConfigBadFormat", policyFile, "Cannot find CodeGroup FirstMatchGroup Xml element"));
			}

			// Only the file name of assemblyPath is used. For example, "C:\build\My.dll" gives
			// "$AppDirUrl$/bin/My.dll". A match returns false, and the SecurityClass or
			// PermissionSet added above stays in memory only and is never saved.
			XmlElement unionCodeGroupElement = codeGroupElement.SelectSingleNode("CodeGroup[@class = 'UnionCodeGroup' and @version='1' and @PermissionSetName='" + permissionSetName + "']/IMembershipCondition[@class = 'UrlMembershipCondition' and @version = '1' and @Url = '$AppDirUrl$/bin/" + Path.GetFileName(assemblyPath) + "']") as XmlElement;

			if (unionCodeGroupElement != null)
			{
				return false;
			}

			XmlElement newCodeGroupElement = doc.CreateElement("CodeGroup");
			newCodeGroupElement.SetAttribute("PermissionSetName", permissionSetName);
			newCodeGroupElement.SetAttribute("class", "UnionCodeGroup");
			newCodeGroupElement.SetAttribute("version", "1");

			unionCodeGroupElement = doc.CreateElement("IMembershipCondition");
			unionCodeGroupElement.SetAttribute("Url", "$AppDirUrl$/bin/" + Path.GetFileName(assemblyPath));
			unionCodeGroupElement.SetAttribute("class", "UrlMembershipCondition");
			unionCodeGroupElement.SetAttribute("version", "1");

			newCodeGroupElement.AppendChild(unionCodeGroupElement);

			// A FirstMatchCodeGroup grants the permissions of the first child group that matches.
			// The new group therefore goes directly after the parent's own AllMembershipCondition,
			// ahead of existing child groups, or at the very front when that condition is absent.
			XmlElement orderReferenceElement = codeGroupElement.SelectSingleNode("IMembershipCondition[@class = 'AllMembershipCondition']") as XmlElement;

			if (orderReferenceElement == null)
			{
				codeGroupElement.PrependChild(newCodeGroupElement);
			}
			else
			{
				codeGroupElement.InsertAfter(newCodeGroupElement, orderReferenceElement);
			}

			File.Copy(policyFile, Path.ChangeExtension(policyFile, "._cf_bak"), true);

			string tempFilePath = Path.ChangeExtension(policyFile, "._cf_tmp");

			IOUtilities.PathDelete(tempFilePath, true);

			doc.Save(tempFilePath);

			File.Copy(tempFilePath, policyFile, true);
			File.Delete(tempFilePath);

			return true;
		}
	}
}
