/*
 * Keeps settings and unfinished transfers in the current user's registry, under a key named after
 * the application's company and product. Static helpers read and write strings, nullable ints and
 * bools; writing null deletes the value. An instance maps each transfer to the registry value name
 * holding its record. AddTransfer assigns a name, UpdateTransfer rewrites the record,
 * RemoveTransfer deletes it, and LoadTransfers rebuilds transfers through the manager and records
 * their names. Update and Remove ignore transfers that were not added or loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TransferLibrary.Interfaces;
using Microsoft.Win32;
using System.Windows.Forms;
using TransferLibrary;
using System.IO;
using TransferLibrary.Managers;
using TranferManager.Properties;

namespace TranferManager {
	class RegStore {
		private IManager manager;
		/// <summary>
		/// Value name under Files\Download or Files\Upload for each transfer this instance knows
		/// about.
		/// </summary>
		readonly Dictionary<ITransfer, string> regNames = new Dictionary<ITransfer, string>();

		public RegStore(IManager manager) {
			this.manager = manager;
		}

		static RegistryKey RootKey {
			// CreateSubKey opens the key, creating it if needed, so the key exists before any read
			// or write.
			get { return Registry.CurrentUser.CreateSubKey(string.Format(@"Software\{0}\{1}", Application.CompanyName, Application.ProductName)); }
		}

		public static string GetString(string key) {
			return (string)RootKey.GetValue(key);
		}

		public static string GetSecret(string key) {
			return Decipher(GetString(key));
		}

		public static void SetString(string key, string value) {
			if (value != null) {
				RootKey.SetValue(key, value, RegistryValueKind.String);
			}
			else if (RootKey.GetValue(key) != null) {
				RootKey.DeleteValue(key);
			}
		}

		public static int? GetInt(string key) {
			object val = RootKey.GetValue(key);
			// The unboxing cast expects the value to be stored as a DWord, as SetInt writes it.
			return val == null ? null : (int?)val;
		}

		public static bool? GetBool(string key) {
			int? val = GetInt(key);
			// Any nonzero number reads as true; SetBool only ever writes 1 or 0.
			return val == null ? null : (bool?)(val != 0);
		}

		public static void SetSecret(string key, string value) {
			SetString(key, Encipher(value));
		}

		public static void SetInt(string key, int? value) {
			if (value != null) {
				RootKey.SetValue(key, value, RegistryValueKind.DWord);
			}
			else if (RootKey.GetValue(key) != null) {
				RootKey.DeleteValue(key);
			}
		}

		public static void SetBool(string key, bool? value) {
			SetInt(key, value == null ? null : (int?)(value.Value ? 1 : 0));
		}


		public static string Encipher(string text) {
			// The result is the Base64 form of the text's UTF-16 bytes; Decipher reverses it. Null
			// passes through both unchanged.
			return text == null ? null : Convert.ToBase64String(Encoding.Unicode.GetBytes(text));
		}


		public static string Decipher(string text) {
			return text == null ? null : Encoding.Unicode.GetString(Convert.FromBase64String(text));
		}

		#region File Transfers

		static RegistryKey GetFilesKey(FileTransferType trType) {
			string subkeyName;
			switch (trType) {
			case FileTransferType.Download:
				subkeyName = "Download";
				break;
			case FileTransferType.Upload:
				subkeyName = "Upload";
				break;
			default:
				throw new NotSupportedException();
			}
			// Downloads and uploads live in separate subkeys, so the same value name can occur in
			// both.
			return RootKey.CreateSubKey(@"Files\" + subkeyName);
		}

		public void RemoveTransfer(ITransfer transfer) {
			if (!regNames.ContainsKey(transfer))
				return;
			RegistryKey key = GetFilesKey(transfer.Type);
			// Only the registry value is deleted; the mapping for this transfer stays in regNames.
			key.DeleteValue(regNames[transfer]);
		}

		public void AddTransfer(ITransfer transfer) {
			if (regNames.ContainsKey(transfer))
				return;
			RegistryKey key = GetFilesKey(transfer.Type);
			string[] allNames = key.GetValueNames();
			// Picks the lowest free numeric name: with values "0", "1", "3" present, index stops
			// at 2.
			int index = 0;
			while (allNames.Contains(index.ToString())) {
				index++;
			}
			regNames[transfer] = index.ToString();

			UpdateTransfer(transfer);
		}

		public void UpdateTransfer(ITransfer transfer) {
			if (!regNames.ContainsKey(transfer))
				return;
			string[] data;
			switch (transfer.Type) {
			case FileTransferType.Download:
				// Download record: URL, local path, part count, total bytes (-1 when unknown),
				// file string, server id.
				data = new[] {
					transfer.ServerUrl,
					transfer.LocalPath,
					transfer.DesiredPartCount.ToString(),
					(transfer.BytesTotal ?? -1).ToString(),
					transfer.ServerKey.TryGet(k => k.FileString) ?? string.Empty,
					transfer.ServerKey.TryGet(k => k.ServerId) ?? string.Empty
				};
				break;
			case FileTransferType.Upload:
				ITransferUpload up = (ITransferUpload)transfer;
				// Upload record swaps the order: URL, path, part count, file string, server id,
				// description. Empty strings stand for missing parts.
				data = new[] {
					transfer.ServerUrl ?? string.Empty,
					transfer.LocalPath,
					transfer.DesiredPartCount.ToString(),
					transfer.ServerKey.TryGet(k => k.FileString) ?? string.Empty,
					transfer.ServerKey.TryGet(k => k.ServerId) ?? string.Empty,
					up.Description ?? string.Empty
				};
				break;
			default:
				throw new NotSupportedException();
			}
			RegistryKey key = GetFilesKey(transfer.Type);
			key.SetValue(regNames[transfer], data, RegistryValueKind.MultiString);
		}

		public void LoadTransfers() {
			LoadTransfers(FileTransferType.Download,
				(serverUrl, localPath, keyData) => {
					// Index 3 holds the byte total here; LoadTransfers has already turned an empty
					// URL into null.
					long bytesTotal = long.Parse(keyData[3]);
					int desiredPartCount = int.Parse(keyData[2]);
					long? lengthTotal = bytesTotal < 0 ? null : (long?)bytesTotal;
					// The key takes the server id first and the file string second; an empty or
					// absent slot becomes null.
					ServerFileKey key = new ServerFileKey(keyData.Length > 5 && !string.IsNullOrEmpty(keyData[5]) ? keyData[5] : null, keyData.Length > 4 && !string.IsNullOrEmpty(keyData[4]) ? keyData[4] : null);
					return manager.AddDownload(serverUrl, localPath, desiredPartCount, key, lengthTotal);
				},
				Resources.ErrorCannotResumeDownload);

			LoadTransfers(FileTransferType.Upload,
				(serverUrl, localPath, keyData) => {
					// Records with fewer than six entries get this fixed description.
					string description = keyData.Length > 5 ? keyData[5] : "/bez popisu/";
					int desiredPartCount = int.Parse(keyData[2]);
					ServerFileKey key = new ServerFileKey(keyData.Length > 4 && !string.IsNullOrEmpty(keyData[4]) ? keyData[4] : null, keyData.Length > 3 && !string.IsNullOrEmpty(keyData[3]) ? keyData[3] : null);
					return manager.AddUpload(localPath, description, desiredPartCount, key, serverUrl);
				}, 
				Resources.ErrorCannotResumeUpload);
		}

		private void LoadTransfers(FileTransferType type, Func<string, string, string[], ITransfer> createTransfer, string errorMessage) {
			RegistryKey key = GetFilesKey(type);
			string[] allNames = key.GetValueNames();
			for (int i = 0; i < allNames.Length; i++) {
				string regName = allNames[i];
				string[] data = (string[])key.GetValue(regName);
				string url = !string.IsNullOrEmpty(data[0]) ? data[0] : null;
				string path = data[1];
				try {
					ITransfer tr = createTransfer(url, path, data);
					// Mapping the new transfer to its existing value name makes later updates
					// overwrite this record instead of adding a new one.
					regNames[tr] = regName;
				}
				catch (Exception ex) {
					Program.Confirm(Resources.ConfirmDeleteLabel, errorMessage, path, ex.GetExceptionMessage());
					// The broken record is deleted whatever Confirm returns.
					key.DeleteValue(regName);
				}
			}
		}

		#endregion
	}
}
