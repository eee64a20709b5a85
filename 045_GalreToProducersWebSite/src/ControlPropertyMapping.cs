/*
 * Describes how one control attribute is carried into a written control tag: Replace renames the
 * source attribute to the target attribute and keeps its value, while Remove drops it. Key is the
 * source name, so mappings are found by source attribute.
 */
using System;
using System.IO;
using System.ComponentModel.Design;
using GalreTo.Producers.CodeDom;

namespace GalreTo.Producers.WebSite
{
	using Resources;
	using GalreTo.Model.UI;
	
	internal class ControlPropertyMapping
	{
		private string _source;
		private string _target;
		private PropertyMappingOperation _operation;

		public ControlPropertyMapping(string source, string target) : this(source, target, PropertyMappingOperation.Replace) {}
		public ControlPropertyMapping(string source) : this(source, null, PropertyMappingOperation.Remove) {}
		public ControlPropertyMapping(string source, string target, PropertyMappingOperation operation)
		{
			_source = source;
			_target = target;
			_operation = operation;
		}

		public PropertyMappingOperation Operation
		{
			get
			{
				return _operation;
			}
		}

		public string Key
		{
			get
			{
				return Source;
			}
		}

		public string Source
		{
			get
			{
				return _source;
			}
		}

		public string Target
		{
			get
			{
				return _target;
			}
		}

		public void Write(TextWriter writer, Control control)
		{
			switch(_operation)
			{
				// For source "Text", target "Value" and a Text attribute of "Hi", this writes `
				// Value="Hi"`, with the leading space separating it from the previous attribute.
				// Remove and any other operation write nothing.
				case PropertyMappingOperation.Replace:
					writer.Write(" ");
					writer.Write(this.Target);
					writer.Write("=\"");
					writer.Write(control.ControlAttributes[this.Source]);
					writer.Write("\"");
					break;

				case PropertyMappingOperation.Remove:
				default:
					break;
			}
		}
	}
}
