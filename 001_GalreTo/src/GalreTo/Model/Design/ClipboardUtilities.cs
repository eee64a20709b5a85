/*
 * Reports which formats the Windows clipboard currently holds. GetClipboardFormats queries the
 * clipboard once per known format and yields the name of each one present. HasData and
 * HasClipboardFormat collect those names into a case-insensitive DistinctDictionary and test
 * membership. Every call re-reads the clipboard, so results reflect its contents at that moment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// The private constructor leaves only static members usable.
	/// </summary>
	public sealed class ClipboardUtilities
	{
		private ClipboardUtilities()
		{
		}

		/// <summary>
		/// DataFormats.GetFormat registers the named format with Windows, or returns it if it
		/// already exists.
		/// </summary>
		public static readonly DataFormats.Format CodeFluentClipboardFormat = DataFormats.GetFormat("CodeFluent");

		public static readonly DataFormats.Format CodeFluentXmlClipboardFormat = DataFormats.GetFormat("Xml");

		public static bool HasData()
		{
			// Ordinal ignore-case comparison lets a differently cased name still match. Only six
			// formats count here; CSV, bitmap, file-drop and serializable data alone return false.
			DistinctDictionary<string> clipboardData = new DistinctDictionary<string>(ClipboardUtilities.GetClipboardFormats(), StringComparer.OrdinalIgnoreCase);
			if (clipboardData.Contains(DataFormats.Html))
				return true;
			if (clipboardData.Contains(DataFormats.Text))
				return true;
			if (clipboardData.Contains(DataFormats.UnicodeText))
				return true;
			if (clipboardData.Contains(DataFormats.Rtf))
				return true;
			if (clipboardData.Contains(CodeFluentXmlClipboardFormat.Name))
				return true;
			if (clipboardData.Contains(CodeFluentClipboardFormat.Name))
				return true;
			return false;
		}

		public static bool HasClipboardFormat(string format)
		{
			// A null name answers false without touching the clipboard.
			if (format == null)
				return false;
			DistinctDictionary<string> clipboardData = new DistinctDictionary<string>(ClipboardUtilities.GetClipboardFormats(), StringComparer.OrdinalIgnoreCase);
			return clipboardData.Contains(format);
		}

		/// <summary>
		/// As an iterator, this performs no clipboard query until it is enumerated, and each
		/// enumeration queries again.
		/// </summary>
		public static IEnumerable<string> GetClipboardFormats()
		{
			if (Clipboard.ContainsText(TextDataFormat.CommaSeparatedValue))
				yield return DataFormats.CommaSeparatedValue;
			if (Clipboard.ContainsText(TextDataFormat.Html))
				yield return DataFormats.Html;
			if (Clipboard.ContainsText(TextDataFormat.Rtf))
				yield return DataFormats.Rtf;
			if (Clipboard.ContainsText(TextDataFormat.Text))
				yield return DataFormats.Text;
			if (Clipboard.ContainsText(TextDataFormat.UnicodeText))
				yield return DataFormats.UnicodeText;
			// Images and file lists are not text, so they are detected with their own clipboard
			// checks rather than ContainsText.
			if (Clipboard.ContainsImage())
				yield return DataFormats.Bitmap;
			if (Clipboard.ContainsFileDropList())
				yield return DataFormats.FileDrop;
			if (Clipboard.ContainsData(CodeFluentClipboardFormat.Name))
				yield return CodeFluentClipboardFormat.Name;
			if (Clipboard.ContainsData(CodeFluentXmlClipboardFormat.Name))
				yield return CodeFluentXmlClipboardFormat.Name;
			if (Clipboard.ContainsData(DataFormats.Serializable))
				yield return DataFormats.Serializable;
		}
	}
}
