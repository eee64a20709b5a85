/*
 * Carries the XmlWriter, the save options and the child nodes to handlers of an XML write event;
 * the constructor sets all three, and after that they can only be read.
 */
using System;
using GalreTo.Model;
namespace GalreTo.Model {
	public class XmlWriteEventArgs : EventArgs {
		public XmlWriteEventArgs(System.Xml.XmlWriter writer, ProjectSaveOptions options, Node[] children) {
			Writer = writer;
			Options = options;
			Children = children;
		}
		/// <summary>
		/// The array is stored as given, not copied, so changes made to it by the caller or a
		/// handler show through.
		/// </summary>
		public Node[] Children {
			get {
				return _children;
			}
			private set {
				_children = value;
			}
		}
		public System.Xml.XmlWriter Writer {
			get {
				return _writer;
			}
			private set {
				_writer = value;
			}
		}
		public ProjectSaveOptions Options {
			get {
				return _options;
			}
			private set {
				_options = value;
			}
		}
		private Node[] _children;
		private System.Xml.XmlWriter _writer;
		private ProjectSaveOptions _options;
	}
}
