/*
 * An MSBuild task that generates a text file from a template. It loads the Source template with
 * Options, builds it, and runs it into the Destination file. The task item lists set on Items and
 * on Items0 through Items9 are declared as template parameters before loading, and are passed
 * under the same names in the run context. Template exceptions are logged against the template's
 * file name, other exceptions are logged from the exception itself, and in every failure case
 * Execute returns false.
 */
using System;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using System.IO;
using System.Collections;
using GalreTo.Model.Common.Diagnostics;
using System.CodeDom;
using System.CodeDom.Compiler;
using GalreTo.Runtime;
using System.Data;

namespace GalreTo.Model.Common.Templating
{
	public class TemplateRun : Task
	{
		public TemplateRun()
		{
			// Options starts as TemplateOptions.Default, so a project that never sets Options gets
			// the four Auto format flags.
			Options = TemplateOptions.Default;
		}

		/// <summary>
		/// Path of the template, which Execute resolves to a full path. An empty value makes
		/// Execute return true without writing anything.
		/// </summary>
		[Required]
		public string Source
		{
			get;
			set;
		}

        /// <summary>
        /// File that receives the output. The StreamWriter constructor creates it, or overwrites it
        /// if it already exists.
        /// </summary>
        [Required]
        public string Destination
        {
            get;
            set;
        }

		public ITaskItem[] Items
		{
			get;
			set;
		}

        /// <summary>
        /// Items0 to Items9 work like Items: each is declared as a parameter of the same name and
        /// stored in the run context, and unset lists are stored as null.
        /// </summary>
        public ITaskItem[] Items0
        {
            get;
            set;
        }

        public ITaskItem[] Items1
        {
            get;
            set;
        }

        public ITaskItem[] Items2
        {
            get;
            set;
        }

        public ITaskItem[] Items3
        {
            get;
            set;
        }

        public ITaskItem[] Items4
        {
            get;
            set;
        }

        public ITaskItem[] Items5
        {
            get;
            set;
        }

        public ITaskItem[] Items6
        {
            get;
            set;
        }

        public ITaskItem[] Items7
        {
            get;
            set;
        }

        public ITaskItem[] Items8
        {
            get;
            set;
        }

        public ITaskItem[] Items9
        {
            get;
            set;
        }

		public TemplateOptions Options
		{
			get;
			set;
		}

		/// <summary>
		/// Adds a comment naming the full Source path to the type declaration carried by the
		/// TypeCreate event.
		/// </summary>
		private void OnTemplateTypeCreate(object sender, TypeCreateEventArgs e)
		{
			e.Type.Comments.Add(new CodeCommentStatement("Source:" + Path.GetFullPath(Source) + Environment.NewLine));
		}

		/// <summary>
		/// Reports an MSBuild error that gives only the template's file name, without its
		/// directory, with every line and column value set to zero.
		/// </summary>
		private void LogError(Template template, string message)
		{
			string file = template.FilePath;

			// A null or empty FilePath is passed on unchanged instead of being reduced to a file
			// name.
			if (!string.IsNullOrEmpty(file))
			{
				file = Path.GetFileName(file);
			}

			BuildEngine.LogErrorEvent(new Microsoft.Build.Framework.BuildErrorEventArgs(null, null, file, 0, 0, 0, 0, message, null, null));
		}

		public override bool Execute()
		{
			if (string.IsNullOrEmpty(Source))
			{
				return true;
			}

			Template template = new Template();
			// Subscribed before Load and Build, so the handler is already in place whenever the
			// template raises TypeCreate.
			template.TypeCreate += OnTemplateTypeCreate;

			// Declares each item list as an ITaskItem[] parameter before Load. These names must
			// match the keys placed in the run context below.
			template.AddParameterDirective("Items", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items0", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items1", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items2", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items3", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items4", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items5", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items6", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items7", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items8", typeof(ITaskItem[]).FullName, true);
			template.AddParameterDirective("Items9", typeof(ITaskItem[]).FullName, true);
			// Adds reference directives for Uri, XmlDocument, DbType, IGalreToEntity and
			// ITaskItem, and namespace directives for string and for ITaskItem's namespace.
			template.AddReferenceDirective(typeof(Uri));
			template.AddReferenceDirective(typeof(System.Xml.XmlDocument));
			template.AddReferenceDirective(typeof(DbType));
            template.AddReferenceDirective(typeof(IGalreToEntity));
			template.AddReferenceDirective(typeof(ITaskItem));
			template.AddNamespaceDirective(typeof(string));
			template.AddNamespaceDirective(typeof(ITaskItem).Namespace);
			
			try
			{
				// The order is Load, Build, then Run. Destination is opened only after Build
				// returns, so a load or build exception leaves the file untouched.
				template.Load(Path.GetFullPath(Source), Options);
				template.Build();

                using (StreamWriter writer = new StreamWriter(Destination))
                {
                    // Disposing the StreamWriter at the end of the using block flushes and closes
                    // the file, even when Run throws.
                    IndentedTextWriter w = new IndentedTextWriter(writer);

                    // Keys are compared case-insensitively under the current culture, so "items0"
                    // and "Items0" name the same entry.
                    Hashtable ht = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
                    ht["Items"] = this.Items;
                    ht["Items0"] = this.Items0;
                    ht["Items1"] = this.Items1;
                    ht["Items2"] = this.Items2;
                    ht["Items3"] = this.Items3;
                    ht["Items4"] = this.Items4;
                    ht["Items5"] = this.Items5;
                    ht["Items6"] = this.Items6;
                    ht["Items7"] = this.Items7;
                    ht["Items8"] = this.Items8;
                    ht["Items9"] = this.Items9;

                    template.Run(w, ht);
                }
			}
			catch (CodeFluentTemplateRuntimeException ex)
			{
				// Both template exception types go through LogError, which reports only the file
				// name and the message.
				LogError(template, ex.Message);
				return false;
			}
			catch (CodeFluentTemplateException ex)
			{
				LogError(template, ex.Message);
				return false;
			}
			catch (Exception ex)
			{
				// Any other exception, such as an I/O failure when opening Destination, is logged
				// through MSBuild's exception helper.
				Log.LogErrorFromException(ex);
				return false;
			}

			return true;
		}
	}
}
