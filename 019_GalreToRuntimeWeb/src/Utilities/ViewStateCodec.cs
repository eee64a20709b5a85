/*
 * Encodes objects into ASP.NET view state text with LosFormatter, and decodes view state back into
 * an XmlDocument for inspection. Every public Decode overload deserializes with a LosFormatter
 * built from enableMac and macKeyModifier. It then passes the object graph to the private
 * Decode(object), which creates a "ViewState" root and walks the graph recursively. Each visited
 * object becomes an element named after its runtime type: containers get one child per member, and
 * leaf values become element text. The Encode overloads write to a TextWriter or a Stream, or
 * return the text collected in a StringWriter.
 */
namespace GalreTo.Runtime.Web.Utilities {
	using System;
	using System.Text;
	using System.Xml;
	using System.IO;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Web.UI;

	public sealed class ViewStateCodec {

		private const string _hexaChars = "0123456789ABCDEF";

		/// <summary>
		/// Writes two uppercase hex digits per byte, high nibble first. For 175, 175 / 16 = 10
		/// gives 'A' and 175 % 16 = 15 gives 'F', so the result is "AF". Null yields an empty
		/// string.
		/// </summary>
		private static string ToHexa(byte[] bytes) {
			if (bytes == null) {
				return String.Empty;
			}
			StringBuilder builder = new StringBuilder(bytes.Length * 2);

			for (int i = 0; i < bytes.Length; i++) {
				builder.Append(_hexaChars[bytes[i] / 16]);
				builder.Append(_hexaChars[bytes[i] % 16]);
			}
			return builder.ToString();
		}


		public static XmlDocument Decode(string viewState) {
			return Decode(viewState, false, null);
		}

		public static XmlDocument Decode(string viewState, bool enableMac, string macKeyModifier) {
			if (viewState == null) {
				// A null string returns a document holding only the empty "ViewState" root,
				// whereas the Stream and TextReader overloads throw.
				return Decode((object)null);
			}
			LosFormatter f = new LosFormatter(enableMac, macKeyModifier);
			return Decode(f.Deserialize(viewState));
		}


		public static XmlDocument Decode(Stream viewState) {
			return Decode(viewState, false, null);
		}

		public static XmlDocument Decode(Stream viewState, bool enableMac, string macKeyModifier) {
			if (viewState == null) {
				throw new ArgumentNullException("viewState");
			}
			LosFormatter f = new LosFormatter(enableMac, macKeyModifier);
			return Decode(f.Deserialize(viewState));
		}


		public static XmlDocument Decode(TextReader viewState) {
			return Decode(viewState, false, null);
		}

		public static XmlDocument Decode(TextReader viewState, bool enableMac, string macKeyModifier) {
			if (viewState == null) {
				throw new ArgumentNullException("viewState");
			}
			LosFormatter f = new LosFormatter(enableMac, macKeyModifier);
			return Decode(f.Deserialize(viewState));
		}


		public static void Encode(TextWriter output, object value) {
			Encode(output, value, false, null);
		}

		public static void Encode(TextWriter output, object value, bool enableMac, string macKeyModifier) {
			if (output == null) {
				throw new ArgumentNullException("output");
			}
			LosFormatter f = new LosFormatter(enableMac, macKeyModifier);
			f.Serialize(output, value);
		}


		public static void Encode(Stream output, object value) {
			Encode(output, value, false, null);
		}

		public static void Encode(Stream output, object value, bool enableMac, string macKeyModifier) {
			if (output == null) {
				throw new ArgumentNullException("output");
			}
			LosFormatter f = new LosFormatter(enableMac, macKeyModifier);
			f.Serialize(output, value);
		}


		public static string Encode(object value) {
			return Encode(value, false, null);
		}

		/// <summary>
		/// The StringWriter receives everything written by Encode(TextWriter, ...), so its text is
		/// the whole encoded view state.
		/// </summary>
		public static string Encode(object value, bool enableMac, string macKeyModifier) {
			using (StringWriter writer = new StringWriter()) {
				Encode(writer, value, enableMac, macKeyModifier);
				return writer.ToString();
			}
		}

		private static XmlDocument Decode(object obj) {
			XmlDocument d = new XmlDocument();
			XmlElement el = d.CreateElement("ViewState");

			d.AppendChild(el);
			Decode(el, obj);
			return d;
		}

		/// <summary>
		/// Type tests run in a fixed order, and the first match returns. A null object adds
		/// nothing, so a Pair whose First is null shows a single child element.
		/// </summary>
		private static void Decode(XmlElement parent, object obj) {
			if (obj == null || parent.OwnerDocument == null) {
				return;
			}
			XmlElement data;

			Triplet st = obj as Triplet;

			if (st != null) {
				data = parent.OwnerDocument.CreateElement(obj.GetType().Name);
				parent.AppendChild(data);

				Decode(data, st.First);
				Decode(data, st.Second);
				Decode(data, st.Third);
				return;
			}

			Pair sp = obj as Pair;

			if (sp != null) {
				data = parent.OwnerDocument.CreateElement(obj.GetType().Name);
				parent.AppendChild(data);

				Decode(data, sp.First);
				Decode(data, sp.Second);
				return;
			}

			ArrayList al = obj as ArrayList;

			if (al != null) {
				data = parent.OwnerDocument.CreateElement(obj.GetType().Name);
				parent.AppendChild(data);

				foreach (object o in al) {
					Decode(data, o);
				}
				return;
			}

			if (obj is DictionaryEntry) {
				DictionaryEntry e = (DictionaryEntry)obj;
				data = parent.OwnerDocument.CreateElement(obj.GetType().Name);
				parent.AppendChild(data);

				Decode(data, e.Key);
				Decode(data, e.Value);
				return;
			}

			HybridDictionary hd = obj as HybridDictionary;

			if (hd != null) {
				data = parent.OwnerDocument.CreateElement(obj.GetType().Name);
				parent.AppendChild(data);

				// Enumerating a HybridDictionary yields DictionaryEntry items, so each entry
				// passes through the DictionaryEntry branch and shows its key and value as
				// children. The Hashtable branch below works the same way.
				foreach (object key in hd) {
					Decode(data, key);
				}
				return;
			}

			Hashtable h = obj as Hashtable;

			if (h != null) {
				data = parent.OwnerDocument.CreateElement(obj.GetType().Name);
				parent.AppendChild(data);

				foreach (object k in h) {
					Decode(data, k);
				}
				return;
			}

			// Tested before the general Array branch, so a byte array becomes one hex string
			// instead of one child per byte.
			byte[] b = obj as byte[];

			if (b != null) {
				// Array type names contain brackets, which are not valid in XML names;
				// EncodeLocalName escapes them.
				data = parent.OwnerDocument.CreateElement(XmlConvert.EncodeLocalName(obj.GetType().Name));
				parent.AppendChild(data);

				data.InnerText = ToHexa(b);
				return;
			}

			Array ary = obj as Array;

			if (ary != null) {
				data = parent.OwnerDocument.CreateElement(XmlConvert.EncodeLocalName(obj.GetType().Name));
				parent.AppendChild(data);

				for (int i = 0; i < ary.Length; i++) {
					Decode(data, ary.GetValue(i));
				}
				return;
			}

			// Anything not matched above is a leaf whose element carries text only.
			data = parent.OwnerDocument.CreateElement(obj.GetType().Name);
			parent.AppendChild(data);

			// An IndexedString contributes its Value rather than its ToString output.
			IndexedString cf = obj as IndexedString;

			if (cf != null) {
				data.InnerText = cf.Value;
			}
			else {
				data.InnerText = obj.ToString();
			}
		}
	}
}
