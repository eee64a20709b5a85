/*
 * Turns model instances into T-SQL script text, plus an XML list of file-backed blobs to upload
 * later. ProduceInit must run first: it writes the @rv and @su variable declarations and resets
 * the blobs document to an empty Blobs root. ProduceInstance is then called per instance. It may
 * write a SELECT that loads @rv, then an EXECUTE of the entity's save procedure, then extra work
 * for special values. File-referencing blob values become Blob elements, inline byte arrays become
 * blob save calls, and relation collections become insert calls. ProduceValue renders every
 * literal. RunBinaryLargeObjectScript later reads the Blob elements back and saves each file.
 */
namespace GalreTo.Producers.SqlServer {
	using System;
	using System.CodeDom;
	using System.Data.SqlTypes;
	using System.Globalization;
	using System.Text;
	using System.IO;
	using System.Xml;

	using GalreTo.Model;
	using GalreTo.Model.Persistence;
	using GalreTo.Model.Common.Packaging;
	using GalreTo.Producers.CodeDom;
	using GalreTo.Producers.SqlServer.Resources;
	using GalreTo.Runtime;
	using GalreTo.Runtime.BinaryServices;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Runtime.UI;

	/// <summary>
	/// Holds one SqlServerProducer, which supplies the save user name, the unicode prefix setting
	/// and column SQL types to the script writers below.
	/// </summary>
	public class InstanceProducer {

		private readonly SqlServerProducer _sqlServerProducer;

		/// <summary>
		/// The producer is required, since the instance methods dereference it without further
		/// checks.
		/// </summary>
		public InstanceProducer(SqlServerProducer sqlServerProducer) {
			if (sqlServerProducer == null) {
				throw new ArgumentNullException("sqlServerProducer");
			}
			_sqlServerProducer = sqlServerProducer;
		}

		/// <summary>
		/// Rooted paths come back unchanged. A relative path is first combined with the project's
		/// package directory when a project is given. If no file exists at the result,
		/// Path.GetFullPath makes it absolute against the process's current directory. For example,
		/// "img\a.png" with package directory "C:\p" becomes "C:\p\img\a.png". With no project and
		/// no such file, "a.png" is resolved against the current directory instead.
		/// </summary>
		internal static string NormalizeBlobFilePath(Project project, string filePath) {
			if (!Path.IsPathRooted(filePath)) {
				if (project != null) {
					filePath = Path.Combine(project.Part.Package.DirectoryPath, filePath);
				}
				if (!File.Exists(filePath)) {
					filePath = Path.GetFullPath(filePath);
				}
			}
			return filePath;
		}

		/// <summary>
		/// Loads the blob list from disk and hands it to the XmlDocument overload; project may be
		/// null, in which case relative blob paths are not joined to a package directory.
		/// </summary>
		public static void RunBinaryLargeObjectScript(Project project, string filePath, GalreToContext context) {
			if (filePath == null) {
				throw new ArgumentNullException("filePath");
			}
			if (context == null) {
				throw new ArgumentNullException("context");
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(filePath);
			RunBinaryLargeObjectScript(project, doc, context);
		}

		/// <summary>
		/// Expects the root element to be Blobs with Blob children, the shape ProduceInit and
		/// ProduceBlobInstanceValue build; any other root matches no nodes and nothing is saved.
		/// </summary>
		public static void RunBinaryLargeObjectScript(Project project, XmlDocument doc, GalreToContext context) {
			if (doc == null) {
				throw new ArgumentNullException("doc");
			}
			if (context == null) {
				throw new ArgumentNullException("context");
			}

			foreach (XmlNode node in doc.SelectNodes("./Blobs/Blob")) {
				// A Blob element whose Value is missing, or that Nullify maps to null, is skipped
				// entirely.
				string filePath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "Value", (string)null), true);
				if (filePath != null) {
					filePath = NormalizeBlobFilePath(project, filePath);
					SqlServerBinaryLargeObject blob = new SqlServerBinaryLargeObject(context, null);

					string value;

					// Each optional attribute overrides the matching persistence option only when
					// present and non-null after Nullify; otherwise the blob object keeps whatever
					// default it was constructed with.
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "AttributesColumnName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.AttributesColumnName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "ContentTypeColumnName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.ContentTypeColumnName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "CreationTimeUtcColumnName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.CreationTimeUtcColumnName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "DataColumnName", (string)null), true);
					if (value != null) {
                        blob.PersistenceOptions.DataColumnName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "FileNameColumnName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.FileNameColumnName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LastAccessTimeUtcColumnName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.LastAccessTimeUtcColumnName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LastWriteTimeUtcColumnName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.LastWriteTimeUtcColumnName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "PackageName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.PackageName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "Schema", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.Schema = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadChunkProcedureName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.LoadChunkProcedureName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadChunkProcedureFullName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.LoadChunkProcedureFullName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadMetaDataProcedureName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.LoadMetaDataProcedureName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadMetaDataProcedureFullName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.LoadMetaDataProcedureFullName = value;
					}


					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadProcedureName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.LoadProcedureName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadProcedureFullName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.LoadProcedureFullName = value;
					}

					// Unlike the other options, the mask is always assigned: when the attribute is
					// missing, the seven flags listed here become the default.
					// ProduceBlobInstanceValue writes this attribute as the enum's ToString text.
					blob.PersistenceOptions.MetaDatasMask =  XmlUtilities.GetAttribute(node, "MetaDatasMask", 
						BinaryLargeObjectMetaDatas.LastAccessTimeUtc
						| BinaryLargeObjectMetaDatas.LastWriteTimeUtc
						| BinaryLargeObjectMetaDatas.Attributes
						| BinaryLargeObjectMetaDatas.ContentType
						| BinaryLargeObjectMetaDatas.CreationTimeUtc
						| BinaryLargeObjectMetaDatas.FileName
						| BinaryLargeObjectMetaDatas.Size);

					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveChunkProcedureName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.SaveChunkProcedureName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveChunkProcedureFullName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.SaveChunkProcedureFullName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveMetaDataProcedureName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.SaveMetaDataProcedureName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveMetaDataProcedureFullName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.SaveMetaDataProcedureFullName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveProcedureName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.SaveProcedureName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveProcedureFullName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.SaveProcedureFullName = value;
					}
					value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SizeColumnName", (string)null), true);
					if (value != null) {
						blob.PersistenceOptions.SizeColumnName = value;
					}

					// The XPath predicates drop elements with an empty Name. Names are added in
					// document order, which is the order ProduceBlobInstanceValue wrote them:
					// primary key columns first, then procedure parameters.
					foreach (XmlNode node2 in node.SelectNodes("./IdentifierColumnName[@Name != '']")) {
						blob.PersistenceOptions.AddIdentifierColumnName(ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node2, "Name", (string)null), true));
					}
					foreach (XmlNode node2 in node.SelectNodes("./LoadMetaDataParameterName[@Name != '']")) {
						blob.PersistenceOptions.AddLoadMetaDataParameterName(ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node2, "Name", (string)null), true));
					}
					foreach (XmlNode node2 in node.SelectNodes("./LoadParameterName[@Name != '']")) {
						blob.PersistenceOptions.AddLoadParameterName(ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node2, "Name", (string)null), true));
					}
					foreach (XmlNode node2 in node.SelectNodes("./SaveParameterName[@Name != '']")) {
						blob.PersistenceOptions.AddSaveParameterName(ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node2, "Name", (string)null), true));
					}
					// Each identifier value is converted to the CLR type named by its Type
					// attribute, with System.String used when Type is absent.
					foreach (XmlNode node2 in node.SelectNodes("./IdentifierValue[@Name != '' and @Value != '']")) {
						blob.AddIdentifierValue(ConvertUtilities.ChangeType(XmlUtilities.GetAttribute(node2, "Value", (string)null), ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node2, "Type", typeof(string).FullName), true)));
					}

					// Save runs only after every option and identifier value above has been
					// applied, so all of them are in place when the file is written.
					blob.Save(filePath);
				}
			}
		}

		public virtual void ProduceInit(TextWriter writer, XmlDocument blobs) {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			if (blobs == null) {
				throw new ArgumentNullException("blobs");
			}
			writer.WriteLine("DECLARE @rv rowversion");
			writer.WriteLine("DECLARE @su nvarchar(64)");
			writer.WriteLine("SELECT @su="+ _sqlServerProducer.SaveUserName);
			// Replaces any earlier content of the blobs document. ProduceBlobInstanceValue appends
			// to DocumentElement, so this must run before any instance is produced.
			blobs.LoadXml("<Blobs/>");
		}

		/// <summary>
		/// Returns false, having written nothing, when the entity has no save procedure; otherwise
		/// writes its statements and returns true.
		/// </summary>
		public virtual bool ProduceInstance(TextWriter writer, XmlDocument blobs, Instance instance) {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			if (blobs == null) {
				throw new ArgumentNullException("blobs");
			}
			if (instance == null) {
				throw new ArgumentNullException("instance");
			}
			Procedure procedure = instance.Entity.SaveProcedure;
			if (procedure == null) {
				return false;
			}

			int index = 0;

			// For procedures with a rowversion parameter, this emits "SELECT @rv=null" and then
			// "SELECT @rv=<col> FROM [owner].[root] WHERE [k1]=v1 AND ...". A T-SQL SELECT that
			// matches no rows leaves the variable unchanged. The reset therefore keeps a previous
			// instance's row version from leaking into this save.
			if (procedure.RowVersionParameter != null) {
				writer.WriteLine("SELECT @rv=null");
				writer.Write("SELECT @rv=");
				writer.Write(procedure.Table.RootTable.RowVersionColumn.Name);
				writer.Write(" FROM [");
				writer.Write(SqlServerProducer.GetOwner(procedure.Table.RootTable));
				writer.Write("].[");
				writer.Write(procedure.Table.RootTable.Name);
				writer.Write("] WHERE ");
				Property currentRelProperty = null;
				object[] currentEntityKey = null;
				int currentIndex = -1;
				foreach (Column col in procedure.Table.PrimaryKey.Columns) {
					if (index > 0) {
						writer.Write(" AND ");
					}
					index++;
					writer.Write("[" + col.Name + "]");
					writer.Write("=");

					InstanceValue value;

					// Consecutive key columns that share one relation property take successive
					// elements of that related entity's key array. For a two-column foreign key
					// with key value [10, 20], the first column resets the index to 0 and writes
					// 10; the next column keeps the property, increments the index and writes 20.
					// Another property in between resets the index, so this grouping relies on
					// such columns being adjacent.
					if (col.Relations.Count > 0) {
						if (col.Relations[0].Property != currentRelProperty) {
							currentRelProperty = col.Relations[0].Property;
							currentIndex = 0;
							value = instance.Values[currentRelProperty];
							if (value != null) {
								currentEntityKey = (object[])value.TypedValue;
							}
							else {
								currentEntityKey = null;
							}
						}
						else {
							currentIndex++;
						}
						if (currentEntityKey != null) {
							try {
								ProduceValue(_sqlServerProducer, writer, null, currentEntityKey[currentIndex], null);
							}
							catch (GalreToSqlServerProducerException exn) {
								// Failures are rethrown with the instance's XML so the message
								// points at the offending model element.
								throw new GalreToSqlServerProducerException(SR.GetString("unsupportedInstanceValueType2", instance.Element.OuterXml), exn);
							}
						}
						else {
							writer.Write("default");
						}
					}
					else {
						// A key column without a relation takes the instance's own value for the
						// column's property.
						value = instance.Values[col.Property];
						try {
							ProduceValue(_sqlServerProducer, writer, value, value.TypedValue, value.Property.IsPersistenceUnicode);
						}
						catch (GalreToSqlServerProducerException exn) {
							throw new GalreToSqlServerProducerException(SR.GetString("unsupportedInstanceValueType2", value.Element.OuterXml), exn);
						}
					}
				}
				writer.WriteLine();
			}

			// The save call follows the lookup so that its @rv argument already holds the current
			// row version.
			ProduceProcedureCall(writer, instance.Entity, procedure, instance);

			//Process special values
			foreach (InstanceValue value in instance.Values) {
				// Each value goes to at most one branch, checked in order. A blob referencing an
				// external file is queued in the blobs document. An inline byte array gets its own
				// EXECUTE after the entity save. A property with a relation table produces
				// many-to-many inserts.
				if (value.Property != null) {
					if (value.Property.IsBinaryLargeObject && ConvertUtilities.IsExternalTypeName(value.TypeName) && !string.IsNullOrEmpty(value.Value)) {
						ProduceBlobInstanceValue(blobs, value);
					}
					else if (MustProduceBlobProcedureCall(value)) {
						// Columns[0] exists here because MustProduceBlobProcedureCall requires
						// exactly one column.
						ProduceBlobProcedureCall(writer, value.Property.Columns[0].BinaryLargeObjectSaveProcedure, value);
					}
					else if (value.Property.ProjectRelation != null && value.Property.ProjectRelation.Table != null) {
						//Produce many-to-many relations
						InstanceCollection c = value.TypedValue as InstanceCollection;
						// Values that are not an InstanceCollection, and empty collections,
						// produce no relation calls.
						if (c != null) {
							if (c.Count > 0) {
								ProduceManyToManyRelation(writer, instance, value, c);
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// True only for a blob property whose typed value is an in-memory byte array and which
		/// maps to exactly one column; file-referencing blobs and multi-column properties return
		/// false.
		/// </summary>
		public static bool MustProduceBlobProcedureCall(InstanceValue value) {
			if (value == null) {
				throw new ArgumentNullException("value");
			}
			if ((value.Property.IsBinaryLargeObject && value.TypedValue is byte[]) && value.Property.Columns.Count == 1) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds one Blob element in the format RunBinaryLargeObjectScript reads back, describing
		/// how to locate the row and which procedures and columns to use. Child elements are added
		/// in this order: key column names, key parameters of the "tsql" load-by-key procedure,
		/// parameters of the blob load procedure, key parameters of the save procedure, and finally
		/// identifier values.
		/// </summary>
		public static void ProduceBlobInstanceValue(XmlDocument blobs, InstanceValue value) {
			if (blobs == null) {
				throw new ArgumentNullException("blobs");
			}
			if (value == null) {
				throw new ArgumentNullException("value");
			}

			Column column = value.Instance.Entity.Table.Columns.GetColumn(value.Property);
			XmlElement blob = blobs.CreateElement("Blob");
			// Appending to DocumentElement requires the Blobs root created by ProduceInit.
			blobs.DocumentElement.AppendChild(blob);

			foreach (Column col in value.Property.Entity.Table.PrimaryKey.Columns) {
				XmlElement identifierColumn = blobs.CreateElement("IdentifierColumnName");
				blob.AppendChild(identifierColumn);
				XmlUtilities.SetAttribute(identifierColumn, "Name", col.Name);
			}
			foreach (Parameter param in value.Property.Entity.LoadByKeyMethod.GetProcedure("tsql", false).EntityPrimaryKeyParameters) {
				XmlElement metaDataParam = blobs.CreateElement("LoadMetaDataParameterName");
				blob.AppendChild(metaDataParam);
				XmlUtilities.SetAttribute(metaDataParam, "Name", param.Name);
			}
			foreach (Parameter param in value.Property.Entity.Table.Columns.GetColumn(value.Property).BinaryLargeObjectLoadProcedure.Parameters) {
				XmlElement param2 = blobs.CreateElement("LoadParameterName");
				blob.AppendChild(param2);
				XmlUtilities.SetAttribute(param2, "Name", param.Name);
			}
			foreach (Parameter param in value.Property.Entity.SaveProcedure.EntityPrimaryKeyParameters) {
				XmlElement param2 = blobs.CreateElement("SaveParameterName");
				blob.AppendChild(param2);
				XmlUtilities.SetAttribute(param2, "Name", param.Name);
			}

			XmlUtilities.SetAttribute(blob, "DataColumnName", column.Name);
			XmlUtilities.SetAttribute(blob, "MetaDatasMask", value.Property.BinaryLargeObjectMetaDatas.ToString());

			CodeExpression expression;
			Procedure procedure;
			// The metadata load procedure, package name and schema are recorded only when the
			// property tracks some metadata; otherwise the reader keeps its defaults for them.
			if (value.Property.BinaryLargeObjectMetaDatas != BinaryLargeObjectMetaDatas.None) {
				procedure = value.Property.Entity.LoadByKeyMethod.GetProcedure("tsql", false);

				XmlUtilities.SetAttribute(blob, "LoadMetaDataProcedureName", procedure.IntraPackageName);
				expression = Helpers.GetProcedureFullNameExpression(procedure);
				// The full-name expression is only tested for null and never used. When it is
				// non-null, the full-name attribute gets procedure.Name, while the short-name
				// attribute gets IntraPackageName.
				if (expression != null) {
					XmlUtilities.SetAttribute(blob, "LoadMetaDataProcedureFullName", procedure.Name);
				}

				XmlUtilities.SetAttribute(blob, "PackageName", procedure.Package.Name);
				XmlUtilities.SetAttribute(blob, "Schema", procedure.Package.Schema);
			}

			// Each of the four column procedures is described only when the column defines it; the
			// same short/full name rule applies to each.
			if (column.BinaryLargeObjectLoadProcedure != null) {
				XmlUtilities.SetAttribute(blob, "LoadProcedureName", column.BinaryLargeObjectLoadProcedure.IntraPackageName);
				expression = Helpers.GetProcedureFullNameExpression(column.BinaryLargeObjectLoadProcedure);

				if (expression != null) {
					XmlUtilities.SetAttribute(blob, "LoadProcedureFullName", column.BinaryLargeObjectLoadProcedure.Name);
				}
			}
			if (column.BinaryLargeObjectLoadChunkProcedure != null) {
				XmlUtilities.SetAttribute(blob, "LoadChunkProcedureName", column.BinaryLargeObjectLoadChunkProcedure.IntraPackageName);
				expression = Helpers.GetProcedureFullNameExpression(column.BinaryLargeObjectLoadChunkProcedure);


				if (expression != null) {
					XmlUtilities.SetAttribute(blob, "LoadChunkProcedureFullName", column.BinaryLargeObjectLoadChunkProcedure.Name);
				}
			}
			if (column.BinaryLargeObjectSaveProcedure != null) {
				XmlUtilities.SetAttribute(blob, "SaveProcedureName", column.BinaryLargeObjectSaveProcedure.IntraPackageName);
				expression = Helpers.GetProcedureFullNameExpression(column.BinaryLargeObjectSaveProcedure);
				if (expression != null) {
					XmlUtilities.SetAttribute(blob, "SaveProcedureFullName", column.BinaryLargeObjectSaveProcedure.Name);
				}
			}
			if (column.BinaryLargeObjectSaveChunkProcedure != null) {
				XmlUtilities.SetAttribute(blob, "SaveChunkProcedureName", column.BinaryLargeObjectSaveChunkProcedure.IntraPackageName);
				expression = Helpers.GetProcedureFullNameExpression(column.BinaryLargeObjectSaveChunkProcedure);

				if (expression != null) {
					XmlUtilities.SetAttribute(blob, "SaveChunkProcedureFullName", column.BinaryLargeObjectSaveChunkProcedure.Name);
				}
			}

			// Attribute names are built from the metadata base name, so "ContentType" becomes
			// "ContentTypeColumnName". This matches the column-name attributes
			// RunBinaryLargeObjectScript looks for.
			foreach (MetaDataProperty mdProp in value.Property.MetaDataProperties) {
				Column col = value.Instance.Entity.Table.Columns.GetColumn(mdProp);
				XmlUtilities.SetAttribute(blob, mdProp.BaseName + "ColumnName", col.Name);
			}

			// Identifier values come after the name lists and are written without a name prefix.
			ProduceBlobInstanceKeyProperty(blob, value.Instance, null);

			// The path is stored as given on the instance value; the reader normalizes it against
			// the project's package directory.
			XmlUtilities.SetAttribute(blob, "Value", value.Value);
		}

		/// <summary>
		/// Writes one IdentifierValue per scalar key property. A key property that references
		/// another entity gets one element per item of its key array, each with the same Name. A
		/// null key part is written with the text "null" in both Value and Type. A null
		/// propertyNamePrefix concatenates as empty, leaving just the property name.
		/// </summary>
		private static void ProduceBlobInstanceKeyProperty(XmlElement blob, Instance instance, string propertyNamePrefix) {
			foreach (Property keyProp in instance.Entity.KeyProperties) {
				if (keyProp.ProjectEntity != null) {
					object[] keyValues = (object[])instance.Values[keyProp.Name].TypedValue;
					foreach (object o in keyValues) {
						XmlElement blobIdentifierValue = blob.OwnerDocument.CreateElement("IdentifierValue");
						blob.AppendChild(blobIdentifierValue);
						XmlUtilities.SetAttribute(blobIdentifierValue, "Name", propertyNamePrefix + keyProp.Name);
						if (o == null) {
							XmlUtilities.SetAttribute(blobIdentifierValue, "Value", "null");
							XmlUtilities.SetAttribute(blobIdentifierValue, "Type", "null");
						}
						else {
							XmlUtilities.SetAttribute(blobIdentifierValue, "Value", o.ToString());
							XmlUtilities.SetAttribute(blobIdentifierValue, "Type", o.GetType().FullName);
						}
					}
				}
				else {
					XmlElement blobIdentifierValue = blob.OwnerDocument.CreateElement("IdentifierValue");
					blob.AppendChild(blobIdentifierValue);
					XmlUtilities.SetAttribute(blobIdentifierValue, "Name", propertyNamePrefix + keyProp.Name);
					object value = instance.Values[keyProp.Name].TypedValue;
					if (value == null) {
						XmlUtilities.SetAttribute(blobIdentifierValue, "Value", "null");
						XmlUtilities.SetAttribute(blobIdentifierValue, "Type", "null");
					}
					else {
						XmlUtilities.SetAttribute(blobIdentifierValue, "Value", value.ToString());
						XmlUtilities.SetAttribute(blobIdentifierValue, "Type", value.GetType().FullName);
					}
				}
			}
		}

		private void ProduceBlobProcedureCall(TextWriter writer, Procedure procedure, InstanceValue value) {
			writer.Write("EXECUTE [");
			writer.Write(SqlServerProducer.GetOwner(procedure));
			writer.Write("].[");
			writer.Write(procedure.Name);
			writer.Write("] ");
			int index = 0;
			// Parameters not bound to a property column are left out of the argument list.
			foreach (Parameter param in procedure.Parameters) {
				if (param.Column == null || param.Column.Property == null) {
					continue;
				}

				if (index > 0) {
					writer.Write(", ");
				}
				index++;
				writer.Write("@");
				writer.Write(ConvertUtilities.GetValidIdentifier(param.Name));
				writer.Write("=");

				// Each bound column's property is expected to have a value on the instance.
				InstanceValue localValue = value.Instance.Values[param.Column.Property];
				ProduceValue(_sqlServerProducer, writer, localValue, localValue.TypedValue, localValue.Property.IsPersistenceUnicode);
			}
			writer.WriteLine();
		}

		private void ProduceParameter(TextWriter writer, Entity entity, Parameter parameter, Instance instance, ref Property currentRelationProperty, ref object[] currentEntityKey, ref int currentRelationKeyIndex) {
			writer.Write("@");
			writer.Write(ConvertUtilities.GetValidIdentifier(parameter.Name));
			writer.Write("=");

			if (parameter.Column == null) {
				writer.Write("null");
			}
			else if (parameter.Column.IsRowVersion) {
				writer.Write("@rv");
			}
			else if (parameter.Column.IsTypeName && entity != null) {
				writer.Write('\'');
				writer.Write(entity.ClrFullTypeName);
				writer.Write('\'');
			}
			else if (parameter.Column.IsTrackLastWriteUser) {
				writer.Write("@su");
			}
			else if (parameter.Column.Relations.Count > 0) {
				if (parameter.Column.Relations[0].Property != currentRelationProperty) {
					currentRelationProperty = parameter.Column.Relations[0].Property;
					currentRelationKeyIndex = 0;
					InstanceValue value = instance.Values[currentRelationProperty];
					if (value != null) {
						// A related value marked IsNull is treated like a missing one, so its
						// columns are passed as default.
						if (value.IsNull) {
							currentEntityKey = null;
						}
						else {
							currentEntityKey = (object[])value.TypedValue;
						}
					}
					else {
						currentEntityKey = null;
					}
				}
				else {
					currentRelationKeyIndex++;
				}
				if (currentEntityKey != null) {
					try {
						ProduceValue(_sqlServerProducer, writer, null, currentEntityKey[currentRelationKeyIndex], null);
					}
					catch (GalreToSqlServerProducerException exn) {
						throw new GalreToSqlServerProducerException(SR.GetString("unsupportedInstanceValueType2", instance.Element.OuterXml), exn);
					}
				}
				else {
					writer.Write("default");
				}
			}
			else {
				if (parameter.Column.Property != null) {
					InstanceValue value = instance.Values[parameter.Column.Property];

					// When the property has no direct value, it may sit on a light-weight related
					// Instance stored under the column's LightWeightProperty; its value is written
					// from there.
					if (value == null) {
						if (parameter.Column.LightWeightProperty != null) {
							value = instance.Values[parameter.Column.LightWeightProperty];
							if (value != null) {
								Instance i = value.TypedValue as Instance;
								if (i != null) {
									value = i.Values[parameter.Column.Property];
									if (value != null) {
										ProduceValue(_sqlServerProducer, writer, value, value.TypedValue, value.Property.IsPersistenceUnicode);
										return;
									}
								}
							}
						}
						// A metadata column such as a file size takes its value from the owning
						// blob value through GetMetaDataValue; a null result falls through to
						// default.
						if (parameter.Column.Property.IsMetaData) {
							MetaDataProperty p = (MetaDataProperty)parameter.Column.Property;
							MetaDataInstanceValue metaDataValue = instance.Values[p.Property] as MetaDataInstanceValue;

							if (metaDataValue != null) {
								object metaDataValue2 = GetMetaDataValue(entity.Project, p, metaDataValue);
								if (metaDataValue2 != null) {
									try {
										ProduceValue(_sqlServerProducer, writer, metaDataValue, metaDataValue2, metaDataValue.Property.IsPersistenceUnicode);
									}
									catch (GalreToSqlServerProducerException exn) {
										throw new GalreToSqlServerProducerException(SR.GetString("unsupportedInstanceValueType2", metaDataValue.Element.OuterXml), exn);
									}
									return;
								}
							}
						}
						// Passing DEFAULT makes SQL Server use the procedure parameter's declared
						// default.
						writer.Write("default");
					}
					else {
						ProduceValue(_sqlServerProducer, writer, value, value.TypedValue, value.Property.IsPersistenceUnicode);
					}
				}
			}
		}

		/// <summary>
		/// Every parameter of the procedure is written, comma separated, and the relation tracking
		/// state starts fresh for each call.
		/// </summary>
		private void ProduceProcedureCall(TextWriter writer, Entity entity, Procedure procedure, Instance instance) {
			writer.Write("EXECUTE [");
			writer.Write(SqlServerProducer.GetOwner(procedure));
			writer.Write("].[");
			writer.Write(procedure.Name);
			writer.Write("] ");
			int index = 0;

			Property currentRelProperty = null;
			object[] currentEntityKey = null;
			int currentIndex = -1;

			foreach (Parameter param in procedure.Parameters) {
				if (index > 0) {
					writer.Write(", ");
				}
				index++;


				ProduceParameter(writer, entity, param, instance, ref currentRelProperty, ref currentEntityKey, ref currentIndex);
			}
			writer.WriteLine();
		}
		
		/// <summary>
		/// Explicit metadata stored on the value wins. Otherwise, for an external value whose file
		/// exists under the package directory, the data comes from the file. Null is returned when
		/// neither source has it, which makes the caller write default.
		/// </summary>
		public static object GetMetaDataValue(Project project, MetaDataProperty mdProperty, MetaDataInstanceValue mdValue) {
			if (project == null) {
				throw new ArgumentNullException("project");
			}
			if (mdProperty == null) {
				throw new ArgumentNullException("mdProperty");
			}
			if (mdValue == null) {
				throw new ArgumentNullException("mdValue");
			}

			bool isExternal = ConvertUtilities.IsExternalTypeName(mdValue.TypeName);
			FileInfo fi = null;
			if (isExternal && mdValue.Value != null) {
				string filePath = Path.Combine(project.Package.DirectoryPath, mdValue.Value);
				if (IOUtilities.FileExists(filePath)) {
					fi = new FileInfo(NormalizeBlobFilePath(project, filePath));
				}
			}

			switch (mdProperty.BaseName) {
				case "FileName":
					if (!string.IsNullOrEmpty(mdValue.FileName)) {
						return mdValue.FileName;
					}
					if (fi != null) {
						return fi.Name;
					}
					break;
				// The priority order is file length, then the length of an inline byte array, then
				// a positive declared Size. For example, an inline three-byte array with Size 0
				// yields 3.
				case "Size":
					if (fi != null) {
						return fi.Length;
					}
					if (!isExternal) {
						byte[] array = mdValue.TypedValue as byte[];
						if (array != null) {
							return array.Length;
						}
					}
					if (mdValue.Size > 0) {
						return mdValue.Size;
					}
					break;
				case "ContentType":
					if (!string.IsNullOrEmpty(mdValue.ContentType)) {
						return mdValue.ContentType;
					}
					if (fi != null) {
						return ContentType.GetRegistryContentType(fi.FullName);
					}
					break;
				case "Attributes":
					// FileAttributes.Normal counts as "not set", so a file's real attributes
					// replace it.
					if (mdValue.FileAttributes != FileAttributes.Normal) {
						return mdValue.FileAttributes;
					}
					if (fi != null) {
						return fi.Attributes;
					}
					break;
				case "LastWriteTimeUtc":
					// DateTime.MinValue counts as "not set" for each of the three timestamps.
					if (mdValue.LastWriteTimeUtc != DateTime.MinValue) {
						return mdValue.LastWriteTimeUtc;
					}
					if (fi != null) {
						return fi.LastWriteTimeUtc;
					}
					break;
				case "LastAccessTimeUtc":
					if (mdValue.LastAccessTimeUtc != DateTime.MinValue) {
						return mdValue.LastAccessTimeUtc;
					}
					if (fi != null) {
						return fi.LastAccessTimeUtc;
					}
					break;
				case "CreationTimeUtc":
					if (mdValue.CreationTimeUtc != DateTime.MinValue) {
						return mdValue.CreationTimeUtc;
					}
					if (fi != null) {
						return fi.CreationTimeUtc;
					}
					break;
			}
			// Unrecognized base names and unresolvable values end here as null.
			return null;
		}

		/// <summary>
		/// Uses the relation table's first Insert procedure and writes one call per related
		/// instance; with no Insert procedure nothing is written.
		/// </summary>
		private void ProduceManyToManyRelation(TextWriter writer, Instance entityInstance, InstanceValue value, InstanceCollection relationInstances) {
			Procedure procedure = null;
			foreach (Procedure proc in value.Property.ProjectRelation.Table.Procedures) {
				if (proc.ProcedureType == ProcedureType.Insert) {
					procedure = proc;
					break;
				}
			}
			if (procedure == null) {
				return;
			}
			foreach (Instance relationInstance in relationInstances) {
				ProduceManyToManyProcedureCall(writer, procedure, entityInstance, relationInstance, relationInstances.ParentProperty);
			}
		}

		/// <summary>
		/// Each relation-bound parameter is filled from either the owning or the related instance.
		/// If the owner's entity is not, and does not derive from, the column property's entity,
		/// the column belongs to the related side. When both sides share the entity, the column's
		/// RelatedProperty decides: a match with the collection's ParentProperty selects the
		/// related instance.
		/// </summary>
		private void ProduceManyToManyProcedureCall(TextWriter writer, Procedure procedure, Instance entityInstance, Instance relatedEntityInstance, Property parentProperty) {
			writer.Write("EXECUTE [");
			writer.Write(SqlServerProducer.GetOwner(procedure));
			writer.Write("].[");
			writer.Write(procedure.Name);
			writer.Write("] ");
			int index = 0;
			foreach (Parameter param in procedure.Parameters) {
				if (index > 0) {
					writer.Write(", ");
				}
				index++;
				writer.Write("@");
				writer.Write(ConvertUtilities.GetValidIdentifier(param.Name));
				writer.Write("=");

				if (param.Column != null && param.Column.Relations.Count > 0) {
					Instance currentInstance;
					if (!entityInstance.Entity.DerivesFromOrEquals(param.Column.Property.Entity)) {
						currentInstance = relatedEntityInstance;
					}
					else {
						if (param.Column.Relations[0].RelatedProperty == parentProperty) {
							currentInstance = relatedEntityInstance;
						}
						else {
							currentInstance = entityInstance;
						}
					}
					InstanceValue value = currentInstance.Values[param.Column.Property];
					if (value == null) {
						writer.Write("default");
					}
					else {
						ProduceValue(_sqlServerProducer, writer, value, value.TypedValue, value.Property.IsPersistenceUnicode);
					}
				}
			}
			writer.WriteLine();
		}

		/// <summary>
		/// Decides how a TimeSpan is rendered: its string form for string properties or columns
		/// whose SQL type is "time", otherwise its tick count.
		/// </summary>
		private static bool SupportsStringTimespan(SqlServerProducer sqlServerProducer, Property property) {
			if (property == null) {
				return false;
			}
			if (property.ClrFullTypeName == typeof(string).FullName) {
				return true;
			}
			if (property.Columns.Count > 0 && sqlServerProducer.GetSqlDataType(property.Columns[0]) == "time") {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Renders one value as a T-SQL literal. Composite types recurse until a primitive is
		/// reached. Null and DBNull become null; unsupported object arrays throw
		/// GalreToSqlServerProducerException.
		/// </summary>
		public static void ProduceValue(SqlServerProducer sqlServerProducer, TextWriter writer, InstanceValue instanceValue, object value, bool? unicode) {
			if (sqlServerProducer == null) {
				throw new ArgumentNullException("sqlServerProducer");
			}
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			if ((value == null) || (value == DBNull.Value)) {
				writer.Write("null");
				return;
			}

			// Values of XML UI type are serialized to a quoted string. If conversion yields no
			// document, the value falls through to ordinary type handling.
			if (instanceValue != null && instanceValue.Property != null && instanceValue.Property.UIType == UIType.Xml) {
				XmlDocument xDoc = ConvertUtilities.ToXmlDocument(value, null);
				if (xDoc != null) {
					ProduceValue(sqlServerProducer, writer, null, xDoc.OuterXml, unicode);
					return;
				}
			}

			// Type.GetTypeCode reports an enum as its underlying type. Enums over unsigned or
			// sbyte types therefore take those cases, while enums over int, long, short or byte
			// reach the Enum branch below.
			TypeCode typeCode = Type.GetTypeCode(value.GetType());
			switch (typeCode) {
				case TypeCode.Boolean:
					writer.Write((((bool)value) ? 1 : 0));
					break;
				case TypeCode.UInt16:
					// Unsigned values are cast to the signed type of the same width, which wraps
					// in the default unchecked context: 65535 becomes -1, and an sbyte of -1
					// becomes 255.
					writer.Write((short)((ushort)value));
					break;
				case TypeCode.UInt32:
					writer.Write((int)((uint)value));
					break;
				case TypeCode.UInt64:
					writer.Write((long)((ulong)value));
					break;
				case TypeCode.SByte:
					writer.Write((byte)((sbyte)value));
					break;
				case TypeCode.String:
					// Without an explicit flag, the N prefix follows whether the producer has a
					// DefaultUnicodeInstancePrefix set; with a flag, the flag decides.
					if (unicode == null) {
						if (sqlServerProducer.DefaultUnicodeInstancePrefix != null) {
							writer.Write('N');
						}
					}
					else {
						if (unicode.Value) {
							writer.Write('N');
						}
					}
					writer.Write('\'');
					writer.Write(SqlServerProducer.Escape((string)value));
					writer.Write('\'');
					break;
				case TypeCode.Char:
					writer.Write('\'');
					writer.Write(SqlServerProducer.Escape((char)value));
					writer.Write('\'');
					break;
				case TypeCode.DateTime: {
					DateTime date = (DateTime)value;
					// Values outside the SqlDateTime range are clamped to its bounds, so
					// DateTime.MinValue is written as SqlDateTime.MinValue.
					if (date < SqlDateTime.MinValue.Value) {
						date = SqlDateTime.MinValue.Value;
					}
					else if (date > SqlDateTime.MaxValue.Value) {
						date = SqlDateTime.MaxValue.Value;
					}
					writer.Write('\'');
					// ISO 8601: yyyyMMdd HH:mm:ss.nnn
					writer.Write(date.Year.ToString("D4"));
					writer.Write(date.Month.ToString("D2"));
					writer.Write(date.Day.ToString("D2"));
					writer.Write(' ');
					writer.Write(date.Hour.ToString("D2"));
					writer.Write(':');
					writer.Write(date.Minute.ToString("D2"));
					writer.Write(':');
					writer.Write(date.Second.ToString("D2"));
					writer.Write('.');
					writer.Write(date.Millisecond.ToString("D3"));
					writer.Write('\'');
					break;
				}
				default:
					// Byte arrays become a 0x-prefixed hex binary literal.
					if (value is byte[]) {
						writer.Write("0x");
						writer.Write(ConvertUtilities.ToHexa((byte[])value));
					}
					else if (value is Guid) {
						writer.Write('\'');
						// A Guid is written in its default hyphenated form inside quotes.
						writer.Write((Guid)value);
						writer.Write('\'');
					}
					else if (value is TimeSpan) {
						object bValue;
						if (instanceValue != null && SupportsStringTimespan(sqlServerProducer, instanceValue.Property)) {
							bValue=((TimeSpan)value).ToString();
						}
						else {
							bValue = ((TimeSpan)value).Ticks;
						}
						ProduceValue(sqlServerProducer, writer, null, bValue, unicode);
					}
					else if (value is Enum) {
						Type t = Enum.GetUnderlyingType(value.GetType());
						ProduceValue(sqlServerProducer, writer, null, ConvertUtilities.ChangeType(value, t), unicode);
					}
					else if (value is CultureInfo) {
						object cf;
						if (instanceValue != null && instanceValue.Property != null && instanceValue.Property.ClrFullTypeName == typeof(string).FullName) {
							cf = ((CultureInfo)value).Name;
						}
						else {
							cf = ((CultureInfo)value).LCID;
						}
						ProduceValue(sqlServerProducer, writer, null, cf, unicode);
					}
					else if (value is XmlDocument) {
						ProduceValue(sqlServerProducer, writer, null, ((XmlDocument)value).OuterXml, unicode);
					}
					else {
						// A one-element array, such as a single-column key, is unwrapped; longer
						// arrays are rejected.
						object[] oValue = value as object[];

						if (oValue != null) {
							if (oValue.Length == 1) {
								ProduceValue(sqlServerProducer, writer, null, oValue[0], null);
							}
							else {
								throw new GalreToSqlServerProducerException(SR.GetString("unsupportedInstanceValueType", value.GetType().FullName));
							}
						}
						else {
							// Signed integers, floating types and decimal have no case of their
							// own and end here; the invariant culture keeps '.' as the decimal
							// separator whatever the machine's locale.
							writer.Write(Convert.ToString(value, CultureInfo.InvariantCulture));
						}
					}
					break;
			}
		}
	}
}
