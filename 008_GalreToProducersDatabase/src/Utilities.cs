using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Data;
using System.IO;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using System.Web;

namespace GalreTo.Producers.Database
{
	/// <summary>
	/// Mechanism for database utilities.
	/// </summary>
	public sealed class Utilities
	{
		/// <summary>
		/// Blow up the input data table
		/// </summary>
		/// <param name="table">The input data table</param>
		/// <returns>String containing the data of the table</returns>
		public static string Trace(DataTable table)
		{
			if (table == null)
				throw new ArgumentNullException("table");
			using (StringWriter result = new StringWriter())
			{
				// The writer is disposed, and so flushed, before the StringWriter is read; reading
				// inside the inner using could miss buffered text.
				using (IndentedTextWriter writer = new IndentedTextWriter(result))
				{
					Trace(writer, table);
				}
				return result.ToString();
			}
		}

		/// <summary>
		/// Blow up the input data column
		/// </summary>
		/// <param name="column">The input data column</param>
		/// <returns>String containing the data of the column</returns>
		public static string Trace(DataColumn column)
		{
			if (column == null)
				throw new ArgumentNullException("column");
			using (StringWriter result = new StringWriter())
			{
				// Same flush order as the table overload: the inner writer closes before the text
				// is read.
				using (IndentedTextWriter writer = new IndentedTextWriter(result))
				{
					Trace(writer, column);
				}
				return result.ToString();
			}
		}

		/// <summary>
		/// Blow up the input data row
		/// </summary>
		/// <param name="row">The input data row</param>
		/// <returns>String containing the data of the row</returns>
		public static string Trace(DataRow row)
		{
			if (row == null)
				throw new ArgumentNullException("row");
			using (StringWriter result = new StringWriter())
			{
				// Same flush order as the table overload: the inner writer closes before the text
				// is read.
				using (IndentedTextWriter writer = new IndentedTextWriter(result))
				{
					Trace(writer, row);
				}
				return result.ToString();
			}
		}

		/// <summary>
		/// Writes in an outputstream the information of the input table
		/// </summary>
		/// <param name="writer">Output stream to write</param>
		/// <param name="table">The input data table</param>
		public static void Trace(IndentedTextWriter writer, DataTable table)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (table == null)
				throw new ArgumentNullException("table");

			writer.Write("Name: '" + table.TableName + "'");
			writer.Write(" Columns: " + table.Columns.Count);
			writer.WriteLine();
			// Column header line and rows are indented one level under the table name line; the
			// level is restored before the trailing blank line.
			writer.Indent++;
			for (int columnIndex = 0; columnIndex < table.Columns.Count; columnIndex++)
			{
				if (columnIndex > 0)
					writer.Write(',');
				// Writing the DataColumn itself prints its ToString, not the full detail from the
				// column overload.
				writer.Write(table.Columns[columnIndex]);
				writer.Write(" (");
				writer.Write(table.Columns[columnIndex].DataType);
				writer.Write(")");
			}
			writer.WriteLine();
			for (int rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
			{
				// Each row is prefixed by its zero-based index, e.g. "0:1,'abc',null".
				writer.Write(rowIndex + ":");
				Trace(writer, table.Rows[rowIndex]);
			}
			writer.Indent--;
			writer.WriteLine();
		}

		/// <summary>
		/// Writes in an outputstream the information of the input column
		/// </summary>
		/// <param name="writer">Output stream to write</param>
		/// <param name="column">The input data column</param>
		public static void Trace(IndentedTextWriter writer, DataColumn column)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (column == null)
				throw new ArgumentNullException("column");

			writer.Write("Name: '" + column.ColumnName + "'");
			writer.Write(" Type: " + column.DataType);
			writer.Write(" AllowDBNull: " + column.AllowDBNull);
			writer.Write(" MaxLength: " + column.MaxLength);
			writer.Write(" ReadOnly: " + column.ReadOnly);
		}

		/// <summary>
		/// Writes in an outputstream the information of the input row
		/// </summary>
		/// <param name="writer">Output stream to write</param>
		/// <param name="row">The input data row</param>
		public static void Trace(IndentedTextWriter writer, DataRow row)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (row == null)
				throw new ArgumentNullException("row");
			object[] items = row.ItemArray;
			for (int columnIndex = 0; columnIndex < items.Length; columnIndex++)
			{
				if (columnIndex > 0)
					writer.Write(',');
				object item = items[columnIndex];
				// Both CLR null and DBNull print as the bare word null, so they cannot be told
				// apart from the output.
				if ((item != null) && !Convert.IsDBNull(item))
				{
					switch (Type.GetTypeCode(item.GetType()))
					{
						// Dates are wrapped in # and text-like or other object values in single
						// quotes; embedded quotes are not escaped.
						case TypeCode.DateTime:
							writer.Write('#');
							writer.Write(item);
							writer.Write('#');
							break;
						case TypeCode.Object:
						case TypeCode.String:
						case TypeCode.Char:
							writer.Write('\'');
							writer.Write(item);
							writer.Write('\'');
							break;
						// Numbers and booleans are written bare, using the writer's culture
						// formatting.
						default:
							writer.Write(item);
							break;
					}
				}
				else
				{
					writer.Write("null");
				}
			}
			writer.WriteLine();
		}

		/// <summary>
		/// Gets the full path of the input directory.
		/// </summary>
		/// <param name="project">The project</param>
		/// <param name="path">The input directory</param>
		/// <param name="relativeToModelDirectory">if set to <c>true</c> [relative to model directory].</param>
		/// <returns>The full path of the input directory.</returns>
		public static string GetFullRelativeDirectoryPath(Project project, string path, bool relativeToModelDirectory)
		{
			if (project == null)
				throw new ArgumentNullException("project");
			if (path == null)
				throw new ArgumentNullException("path");
			// Outside a web request, relative paths are resolved against the model file's
			// directory when asked, else against the process current directory; inside one, always
			// against the application root.
			if (HttpContext.Current == null)
			{
				if (!Path.IsPathRooted(path))
				{
					if (relativeToModelDirectory && (project.Package.FilePath != null))
						path = Path.Combine(Path.GetDirectoryName(project.Package.FilePath), path);
				}
				path = Path.GetFullPath(path);
			}
			else
				path = Path.GetFullPath(Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, path));
			// The path is used as a format string with the default namespace as slot 0, e.g.
			// "out\{0}" becomes "out\Sample"; a literal brace in the path throws.
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, path, project.DefaultNamespace);
		}

		/// <summary>
		/// Creates all directories and subdirectories as specified by path.
		/// </summary>
		/// <param name="directoryPath">The directory path.</param>
		/// <param name="producer">The database producer.</param>
		public static void CreateDirectory(string directoryPath, DatabaseProducer producer)
		{
			if (directoryPath == null)
				throw new ArgumentNullException("directoryPath");
			// The creation event is raised only when the directory is actually missing, and before
			// it is created.
			if (!Directory.Exists(directoryPath))
			{
				if (producer != null)
					producer.Producer.OnInstanceProduction(producer, ProductionEventArgs.CreateDirectoryCreateEvent(directoryPath));
				Directory.CreateDirectory(directoryPath);
			}
		}

		/// <summary>
		/// Ensures that the directory of the specified file path exists.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="producer">The database producer.</param>
		public static void CreateFileDirectory(string filePath, DatabaseProducer producer)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");
			// A bare file name yields an empty directory name here, which Directory.Exists reports
			// as missing.
			CreateDirectory(Path.GetDirectoryName(filePath), producer);
		}

		/// <summary>
		/// Changes the attribute of the file.
		/// </summary>
		/// <param name="target">The target file (if this is the case).</param>
		/// <param name="producer">The database producer.</param>
		public static void PathUnprotect(string target, DatabaseProducer producer)
		{
			if (target == null)
				throw new ArgumentNullException("target");
			// With no producer the path is always unprotected; with one, only when the disable
			// flag is clear.
			if ((producer == null) || ((producer.ProductionFlags & ProductionFlags.DontUnprotect) == 0))
				IOUtilities.PathUnprotect(target);
		}

		/// <summary>
		/// Copies an existing file to a new file. 
		/// </summary>
		/// <param name="fileInfo">An existing FileInfo object.</param>
		/// <param name="target">The new file to create.</param>
		/// <param name="producer">The producer. Can be null.</param>
		public static void FileOverwrite(FileInfo fileInfo, string target, DatabaseProducer producer)
		{
			if (fileInfo == null)
				throw new ArgumentNullException("fileInfo");
			FileOverwrite(fileInfo, target, producer, true);
		}

		/// <summary>
		/// Copies an existing file to a new file. 
		/// </summary>
		/// <param name="fileInfo">An existing FileInfo object.</param>
		/// <param name="target">The new file to create.</param>
		/// <param name="producer">The producer. Can be null.</param>
		/// <param name="raiseEvent">if set to <c>true</c> [raise event].</param>
		public static void FileOverwrite(FileInfo fileInfo, string target, DatabaseProducer producer, bool raiseEvent)
		{
			if (fileInfo == null)
				throw new ArgumentNullException("fileInfo");
			if (target == null)
				throw new ArgumentNullException("target");

			// The target is made absolute first so the directory creation, unprotect, event and
			// copy all see the same path.
			target = System.IO.Path.GetFullPath(target);
			CreateFileDirectory(target, producer);
			PathUnprotect(target, producer);
			if (producer != null)
			{
				if (raiseEvent)
					producer.Producer.OnInstanceProduction(producer, ProductionEventArgs.CreateFileCopyEvent(fileInfo.FullName, target));
			}
			// Copying with overwrite set replaces an existing target, which PathUnprotect made
			// writable.
			fileInfo.CopyTo(target, true);
		}

		/// <summary>
		/// Copies an existing file to a new file. 
		/// </summary>
		/// <param name="source">Path of the source (existing) file.</param>
		/// <param name="target">The new file to create.</param>
		/// <param name="producer">The producer. Can be null.</param>
		public static void FileOverwrite(string source, string target, DatabaseProducer producer)
		{
			// This overload always raises the copy event when a producer is given.
			FileOverwrite(source, target, producer, true);
		}

		/// <summary>
		/// Copies an existing file to a new file. 
		/// </summary>
		/// <param name="source">Path of the source (existing) file.</param>
		/// <param name="target">The new file to create.</param>
		/// <param name="producer">The producer. Can be null.</param>
		/// <param name="raiseEvent">if set to <c>true</c> [raise event].</param>
		public static void FileOverwrite(string source, string target, DatabaseProducer producer, bool raiseEvent)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (target == null)
				throw new ArgumentNullException("target");

			// Both paths are normalized so the copy event reports absolute source and target
			// paths.
			source = System.IO.Path.GetFullPath(source);
			target = System.IO.Path.GetFullPath(target);
			CreateFileDirectory(target, producer);
			PathUnprotect(target, producer);
			if (producer != null)
			{
				if (raiseEvent)
					producer.Producer.OnInstanceProduction(producer, ProductionEventArgs.CreateFileCopyEvent(source, target));
			}
			File.Copy(source, target, true);
		}
	}
}
