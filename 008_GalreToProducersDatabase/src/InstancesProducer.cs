/*
 * Generates the data-seeding part of a database script, plus a companion XML file describing
 * binary values whose content lives in external files, and can later replay that XML. Write does
 * work only for the Create sub-type. It pins the thread culture and calls WriteWithCulture, which
 * emits save-procedure calls for producible model instances in batches, then an update-then-insert
 * block for each table row, and finally saves BlobsDocument. WriteValue turns each instance value
 * into a SQL literal. Values backed by an external file are recorded as Blob elements instead.
 * RunBinaryLargeObjectScript reads those Blob elements back and saves each file through the
 * runtime's binary services.
 */
using System;
using System.Linq;
using System.Text;
using GalreTo.Model;
using System.CodeDom.Compiler;
using GalreTo.Model.Persistence;
using System.Globalization;
using System.Data;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.Database.Resources;
using System.Xml;

namespace GalreTo.Producers.Database
{
	/// <summary>
	/// Sub-producer for ScriptType.Instances. Every step is virtual, so a derived producer can
	/// change the SQL text it writes while the traversal order in WriteWithCulture stays the same.
	/// </summary>
	public class InstancesProducer : SubDatabaseProducer
	{
		/// <summary>
		/// Accumulates one Blob element per external binary value. Only the getter assigns it, and
		/// only when it is null, so the document is never cleared and a second WriteWithCulture
		/// call on the same producer saves the earlier entries again.
		/// </summary>
		private XmlDocument _blobsDocument;

		public InstancesProducer(DatabaseProducer producer)
			: base(producer)
		{
		}

		public override ScriptType ScriptType
		{
			get { return ScriptType.Instances; }
		}

		/// <summary>
		/// Created on first access with an empty Blobs root. WriteBlobInstanceValue requires that
		/// document element, and RunBinaryLargeObjectScript selects ./Blobs/Blob beneath it.
		/// </summary>
		public XmlDocument BlobsDocument
		{
			get
			{
				if (_blobsDocument == null)
				{
					_blobsDocument = new XmlDocument();
					_blobsDocument.LoadXml("<Blobs/>");
				}

				return _blobsDocument;
			}
		}

		/// <summary>
		/// An instance is produced only if its entity is produced, it lacks the Skip flag, and its
		/// XML element does not set implemented or produce to false. Both attributes default to
		/// true when absent, so an element with produce="false" is left out while one with neither
		/// attribute is kept.
		/// </summary>
		public virtual bool MustProduce(Instance instance)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");

			if (!Producer.MustProduce(instance.Entity))
				return false;

			if ((instance.ProductionFlags & ProductionFlags.Skip) == ProductionFlags.Skip)
				return false;

			if (!Producer.GetXmlAttribute(instance.Element, "implemented", true))
				return false;

			return Producer.GetXmlAttribute(instance.Element, "produce", true);
		}

		/// <summary>
		/// Only the Create sub-type produces anything, and only when the producer has instance
		/// production turned on. Every other case returns false without writing.
		/// </summary>
		public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
		{
			if (!Producer.MustProduceInstances)
				return false;

			if (subType == ScriptSubType.Create)
			{
				// we don't want the culture depending on the build machine
				CultureInfo cip = Thread.CurrentThread.CurrentCulture;
				CultureInfo cip2 = Thread.CurrentThread.CurrentUICulture;

				ConvertUtilities.SetCurrentThreadCulture(Producer.InstanceProductionCulture.LCID);

				try
				{
					return WriteWithCulture(writer, subType);
				}
				finally
				{
					// Both cultures were captured before the switch and are restored in finally,
					// so the thread gets its original cultures back even when a template or a
					// value write throws.
					Thread.CurrentThread.CurrentCulture = cip;
					Thread.CurrentThread.CurrentUICulture = cip2;
				}
			}
			return false;
		}

		/// <summary>
		/// Called once before any instance or row is written. The base only validates the writer,
		/// so any prologue text comes from an override.
		/// </summary>
		public virtual void WriteInitialize(IndentedTextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
		}

		/// <summary>
		/// Called once after all instance and row batches, just before the blobs file is saved. The
		/// base writes nothing.
		/// </summary>
		public virtual void WriteTerminate(IndentedTextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
		}

        /// <summary>
        /// Paired with WriteRowsBatchEnd around each group of up to SaveInstancesBatchSize tables
        /// in WriteWithCulture. The base writes nothing.
        /// </summary>
        public virtual void WriteRowsBatchStart(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
        }

        public virtual void WriteRowsBatchEnd(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
        }

        /// <summary>
        /// Paired with WriteBatchEnd around each group of up to SaveInstancesBatchSize written
        /// instances. The base writes nothing.
        /// </summary>
        public virtual void WriteBatchStart(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
        }

        public virtual void WriteBatchEnd(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
        }

		/// <summary>
		/// The call order is fixed: WriteInitialize, instance batches, table-row batches,
		/// WriteTerminate, then the blobs file. WriteInstance fills BlobsDocument during the
		/// instance loop, so the document is only complete, and only saved, after that loop.
		/// </summary>
		public virtual bool WriteWithCulture(IndentedTextWriter writer, ScriptSubType subType)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			int count = 0;

			this.WriteInitialize(writer);

            int batchChunkCount = 0;
            bool batchStarted = false;

			// Instances are visited entity by entity in project order. When RunTemplate returns
			// true, the template's output replaces WriteInstance entirely and the instance does
			// not count toward a batch.
			foreach (Instance instance in this.Project.Entities.SelectMany(e => e.Instances))
			{
				if (this.MustProduce(instance))
				{
					if (!Producer.RunTemplate(writer, instance, ScriptType, subType))
					{
                        // A batch is opened whenever the number of instances written so far is a
                        // multiple of SaveInstancesBatchSize, closing the previous batch first.
                        // With a size of 2 and five written instances, the batches hold 2, 2 and
                        // 1. A size of 0 makes the modulo throw DivideByZeroException on the first
                        // instance that reaches this point.
                        if (batchChunkCount % Producer.SaveInstancesBatchSize == 0)
                        {
                            if (batchStarted)
                                this.WriteBatchEnd(writer);
                            this.WriteBatchStart(writer);
                            batchStarted = true;
                        }

						// WriteInstance returns true only when the entity has a save procedure, so
						// instances of entities without one advance neither the batch counter nor
						// the total.
						if (this.WriteInstance(writer, instance))
						{
							count++;
                            batchChunkCount++;
						}
					}
					else
						count++;
				}
			}

            // Closes the last open batch. When nothing reached the batching code, no batch was
            // opened and no end is emitted.
            if (batchStarted)
                this.WriteBatchEnd(writer);

            // The counters are reset so row batching starts from zero, independent of how many
            // instances were written.
            batchChunkCount = 0;
            batchStarted = false;

            // Every table counts toward a rows batch, even one with no rows, so a batch can hold
            // fewer row blocks than its size.
            foreach (Table table in this.Project.Database.Tables)
            {
                if (batchChunkCount % Producer.SaveInstancesBatchSize == 0)
                {
                    if (batchStarted)
                        this.WriteRowsBatchEnd(writer);
                    this.WriteRowsBatchStart(writer);
                    batchStarted = true;
                }

                this.WriteRows(writer, table);
                batchChunkCount++;
            }

            if (batchStarted)
                this.WriteRowsBatchEnd(writer);

			this.WriteTerminate(writer);

			// The blobs file is announced, registered as generated, unprotected and then written.
			// This happens even when no external binary value was found, in which case the file
			// holds only the empty Blobs root.
			string blobsFileName = Producer.GetBlobsPath();
			Producer.OnProduction(Producer, ProductionEventArgs.CreateFileWriteEvent(blobsFileName, "blobs"));
			Producer.Producer.AddToGeneratedFiles(blobsFileName);
			Producer.PathUnprotect(blobsFileName);
			this.BlobsDocument.Save(blobsFileName);

			return true;
		}

		/// <summary>
		/// Resets _rv, then reads the current row-version value of the instance's row from the root
		/// table into it. The save call that follows passes _rv for its row-version parameter (see
		/// WriteParameter). The reset comes first so a value read for an earlier instance in the
		/// same script does not carry over.
		/// </summary>
		public virtual void WriteSelectRowVersion(IndentedTextWriter writer, Instance instance, Procedure procedure)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (instance == null)
				throw new ArgumentNullException("instance");
			if (procedure == null)
				throw new ArgumentNullException("procedure");

			writer.WriteLine("SELECT _rv = NULL;");
			writer.Write("SELECT ");
			WriteVariable(writer, "_rv");
			writer.Write(" = ");
			Producer.ProceduresProducer.WriteColumnName(writer, procedure.Table.RootTable.RowVersionColumn);
			writer.Write(" FROM ");
			Producer.TablesProducer.WriteTableName(writer, procedure.Table.RootTable);

			WriteSelectRowVersionWhere(writer, instance, procedure);

			writer.WriteLine(";");
		}

		/// <summary>
		/// Matches the root table's primary key columns one by one, joined with AND. A key column
		/// that belongs to a relation takes its value from the related entity's key array.
		/// Consecutive columns of the same relation property consume successive elements, so
		/// columns A and B of a relation whose value is {42, 7} produce A = 42 AND B = 7. A missing
		/// relation value writes DEFAULT.
		/// </summary>
		public virtual void WriteSelectRowVersionWhere(IndentedTextWriter writer, Instance instance, Procedure procedure)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (instance == null)
				throw new ArgumentNullException("instance");
			if (procedure == null)
				throw new ArgumentNullException("procedure");

			writer.Write(" WHERE ");

			int index = 0;

			Property currentRelationProperty = null;
			object[] currentEntityKey = null;
			int currentRelationKeyIndex = -1;

			foreach (Column column in procedure.Table.RootTable.PrimaryKey.Columns)
			{
				if (index > 0)
					writer.Write(" AND ");

				index++;

				Producer.ProceduresProducer.WriteColumnName(writer, column);
				writer.Write(" = ");

				if (column.Relations.Count > 0)
				{
					// A new relation property restarts at element 0, and the same property as the
					// previous relation column advances to the next element. The columns of one
					// relation must therefore not be interleaved with another relation's columns,
					// or the key would restart at element 0.
					if (column.Relations[0].Property != currentRelationProperty)
					{
						currentRelationProperty = column.Relations[0].Property;
						currentRelationKeyIndex = 0;
						InstanceValue relationValue = instance.Values[currentRelationProperty];
						if (relationValue != null)
							currentEntityKey = (object[])relationValue.TypedValue;
						else
							currentEntityKey = null;
					}
					else
						currentRelationKeyIndex++;

					if (currentEntityKey != null)
					{
						try
						{
							// The key element carries no InstanceValue and no Unicode flag, so
							// strings from it follow the default prefix rule. An unsupported
							// element type is rethrown with the instance's XML so it can be
							// located in the model.
							WriteValue(writer, null, currentEntityKey[currentRelationKeyIndex], null);
						}
						catch (GalreToDatabaseProducerException ex)
						{
							throw new GalreToDatabaseProducerException(SR.GetString(SR.unsupportedInstanceValueType2, instance.Element.OuterXml), ex);
						}
					}
					else
						writer.Write("DEFAULT");
				}
				else
				{
					// Plain key columns are read straight from the instance and written with their
					// property's Unicode setting.
					InstanceValue instanceValue = instance.Values[column.Property];

					try
					{
						WriteValue(writer, instanceValue, instanceValue.TypedValue, instanceValue.Property.IsPersistenceUnicode);
					}
					catch (GalreToDatabaseProducerException ex)
					{
						throw new GalreToDatabaseProducerException(SR.GetString(SR.unsupportedInstanceValueType2, instanceValue.Element.OuterXml), ex);
					}
				}
			}
		}

		/// <summary>
		/// Returns false without writing when the entity has no save procedure. Otherwise the
		/// row-version read, if the procedure takes one, must come before the save call because
		/// that call refers to _rv. Binary and many-to-many values are written after the save call,
		/// so in the script they follow the entity's own row.
		/// </summary>
		public virtual bool WriteInstance(IndentedTextWriter writer, Instance instance)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (instance == null)
				throw new ArgumentNullException("instance");

			Procedure procedure = instance.Entity.SaveProcedure;

			if (procedure == null)
				return false;

			if (procedure.RowVersionParameter != null)
				WriteSelectRowVersion(writer, instance, procedure);

			WriteProcedureCall(writer, instance.Entity, procedure, instance);

			foreach (InstanceValue instanceValue in instance.Values)
			{
				if (instanceValue.Property != null)
				{
					// Each value takes at most one of three routes. A BLOB whose type name marks
					// it as external and whose Value names a file goes to the blobs document for
					// later loading. An in-memory byte array goes through the column's BLOB save
					// procedure. A relation property backed by a link table, with at least one
					// related instance, gets one relation call per instance.
					if (instanceValue.Property.IsBinaryLargeObject && ConvertUtilities.IsExternalTypeName(instanceValue.TypeName) && !string.IsNullOrEmpty(instanceValue.Value))
					{
						WriteBlobInstanceValue(BlobsDocument, instanceValue);
					}
					else if (MustProduceBlobProcedureCall(instanceValue))
					{
						// MustProduceBlobProcedureCall guarantees exactly one column. If that
						// column has no BLOB save procedure, WriteBlobProcedureCall throws
						// ArgumentNullException.
						WriteBlobProcedureCall(writer, instanceValue.Property.Columns[0].BinaryLargeObjectSaveProcedure, instanceValue);
					}
					else if (instanceValue.Property.ProjectRelation != null)
					{
						if (instanceValue.Property.ProjectRelation.Table != null)
						{
							InstanceCollection entityInstanceCollection = instanceValue.TypedValue as InstanceCollection;

							if (entityInstanceCollection != null && entityInstanceCollection.Count != 0)
							{
								WriteManyToManyRelation(writer, instance, instanceValue, entityInstanceCollection);
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Uses the first procedure of type SaveRelation on the link table and writes one call per
		/// related instance. A link table without such a procedure produces nothing.
		/// </summary>
		public virtual void WriteManyToManyRelation(IndentedTextWriter writer, Instance entityInstance, InstanceValue value, InstanceCollection relationInstances)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (entityInstance == null)
				throw new ArgumentNullException("entityInstance");
			if (value == null)
				throw new ArgumentNullException("value");
			if (relationInstances == null)
				throw new ArgumentNullException("relationInstances");

			Procedure procedure = null;
			foreach (Procedure proc in value.Property.ProjectRelation.Table.Procedures)
			{
				if (proc.ProcedureType == ProcedureType.SaveRelation)
				{
					procedure = proc;
					break;
				}
			}

			if (procedure == null)
				return;

			foreach (Instance instance in relationInstances)
			{
				WriteManyToManyProcedureCall(writer, procedure, entityInstance, instance);
			}
		}

		/// <summary>
		/// Each parameter whose column belongs to a relation is filled from whichever side owns it.
		/// That is the entity instance when its entity is, or derives from, the column property's
		/// entity, and otherwise the related instance. A value absent on that side is written as
		/// DEFAULT.
		/// </summary>
		public virtual void WriteManyToManyProcedureCall(IndentedTextWriter writer, Procedure procedure, Instance entityInstance, Instance relatedEntityInstance)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (entityInstance == null)
				throw new ArgumentNullException("entityInstance");
			if (procedure == null)
				throw new ArgumentNullException("procedure");
			if (relatedEntityInstance == null)
				throw new ArgumentNullException("relatedEntityInstance");

			Producer.ProceduresProducer.WriteProcedureCallBegin(writer, procedure);

			int index = 0;

			foreach (Parameter parameter in procedure.Parameters)
			{
				if (index > 0)
					writer.Write(", ");
				index++;

				Producer.ProceduresProducer.WriteProcedureCallParameterSet(writer, parameter.Name);

				if (parameter.Column != null && parameter.Column.Relations.Count > 0)
				{
					Instance foundInstance;

					if (entityInstance.Entity.DerivesFromOrEquals(parameter.Column.Property.Entity))
					{
						foundInstance = entityInstance;
					}
					else
					{
						foundInstance = relatedEntityInstance;
					}

					InstanceValue instanceValue = foundInstance.Values[parameter.Column.Property];

					if (instanceValue == null)
					{
						writer.Write("DEFAULT");
					}
					else
					{
						WriteValue(writer, instanceValue, instanceValue.TypedValue, instanceValue.Property.IsPersistenceUnicode);
					}
				}
			}

			Producer.ProceduresProducer.WriteProcedureCallEnd(writer, procedure);
		}

		/// <summary>
		/// The relation-tracking variables live for one call and are passed by reference, so
		/// WriteParameter carries the current relation and key position from one parameter to the
		/// next. The first relation column always differs from the null starting property, so it
		/// resets the index to 0 before any element is read.
		/// </summary>
		public virtual void WriteProcedureCall(IndentedTextWriter writer, Entity entity, Procedure procedure, Instance instance)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (entity == null)
				throw new ArgumentNullException("entity");
			if (procedure == null)
				throw new ArgumentNullException("procedure");
			if (instance == null)
				throw new ArgumentNullException("instance");

			Producer.ProceduresProducer.WriteProcedureCallBegin(writer, procedure);

			int index = 0;

			Property currentRelationProperty = null;
			object[] currentEntityKey = null;
			int currentRelationKeyIndex = -1;

			foreach (Parameter parameter in procedure.Parameters)
			{
				if (index > 0)
					writer.Write(", ");
				index++;

				WriteParameter(writer, entity, parameter, instance, ref currentRelationProperty, ref currentEntityKey, ref currentRelationKeyIndex);
			}

			Producer.ProceduresProducer.WriteProcedureCallEnd(writer, procedure);
		}

		/// <summary>
		/// Writes the name unchanged and is used for the _rv and _u references. Because it is
		/// virtual, an override changes every reference made through it.
		/// </summary>
		public virtual void WriteVariable(IndentedTextWriter writer, string name)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			writer.Write(name);
		}

		/// <summary>
		/// Chooses a value by the parameter's column, in this order. No column gives NULL. The
		/// row-version column gives _rv, filled by WriteSelectRowVersion. The type-name column
		/// gives the entity's CLR full name in quotes. The last-write-user column gives _u. A
		/// relation column gives the next element of the related key; this uses the same tracking
		/// as WriteSelectRowVersionWhere, but an absent or null relation writes NULL rather than
		/// DEFAULT. Any other column gives the property's own value, with fallbacks.
		/// </summary>
		public virtual void WriteParameter(IndentedTextWriter writer, Entity entity, Parameter parameter, Instance instance, ref Property currentRelationProperty, ref object[] currentEntityKey, ref int currentRelationKeyIndex)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (entity == null)
				throw new ArgumentNullException("entity");
			if (parameter == null)
				throw new ArgumentNullException("parameter");
			if (instance == null)
				throw new ArgumentNullException("instance");

			Producer.ProceduresProducer.WriteProcedureCallParameterSet(writer, Producer.GetValidIdentifier(parameter.Name));

			if (parameter.Column == null)
			{
				writer.Write("NULL");
			}
			else if (parameter.Column.IsRowVersion)
			{
				WriteVariable(writer, "_rv");
			}
			else if (parameter.Column.IsTypeName)
			{
				writer.Write('\'');
				writer.Write(entity.ClrFullTypeName);
				writer.Write('\'');
			}
			else if (parameter.Column.IsTrackLastWriteUser)
			{
				WriteVariable(writer, "_u");
			}
			else
			{
				if (parameter.Column.Relations.Count > 0)
				{
					if (parameter.Column.Relations[0].Property != currentRelationProperty)
					{
						currentRelationProperty = parameter.Column.Relations[0].Property;
						currentRelationKeyIndex = 0;
						InstanceValue relationValue = instance.Values[currentRelationProperty];
						if (relationValue != null)
						{
							if (relationValue.IsNull)
								currentEntityKey = null;
							else
								currentEntityKey = (object[])relationValue.TypedValue;
						}
						else
							currentEntityKey = null;
					}
					else
						currentRelationKeyIndex++;

					if (currentEntityKey != null)
					{
						try
						{
							WriteValue(writer, null, currentEntityKey[currentRelationKeyIndex], null);
						}
						catch (GalreToDatabaseProducerException ex)
						{
							throw new GalreToDatabaseProducerException(SR.GetString(SR.unsupportedInstanceValueType2, instance.Element.OuterXml), ex);
						}
					}
					else
						writer.Write("NULL");
				}
				else if (parameter.Column.Property != null)
				{
					InstanceValue instanceValue = instance.Values[parameter.Column.Property];

					// When the instance has no value for the property, two fallbacks are tried
					// before NULL. First, the same property on an instance held by the column's
					// light-weight property. Second, a metadata value derived from the BLOB that
					// the metadata property describes.
					if (instanceValue == null)
					{
						if (parameter.Column.LightWeightProperty != null)
						{
							instanceValue = instance.Values[parameter.Column.LightWeightProperty];
							if (instanceValue != null)
							{
								Instance lightWeightInstance = instanceValue.TypedValue as Instance;
								if (lightWeightInstance != null)
								{
									instanceValue = lightWeightInstance.Values[parameter.Column.Property];
									if (instanceValue != null)
									{
										// Returning right after this write skips the metadata and
										// NULL fallbacks.
										WriteValue(writer, instanceValue, instanceValue.TypedValue, instanceValue.Property.IsPersistenceUnicode);
										return;
									}
								}
							}
						}

						// A metadata property has no stored value of its own. It is looked up on
						// the parent property's value and computed by GetMetaDataValue, and a null
						// result falls through to NULL.
						if (parameter.Column.Property.IsMetaData)
						{
							MetaDataProperty mdProperty = (MetaDataProperty)parameter.Column.Property;
							MetaDataInstanceValue mdValue = instance.Values[mdProperty.Property] as MetaDataInstanceValue;

							if (mdValue != null)
							{
								object value = GetMetaDataValue(entity.Project, mdProperty, mdValue);
								if (value != null)
								{
									try
									{
										WriteMetaDataValue(writer, mdValue, mdProperty, value);
									}
									catch (GalreToDatabaseProducerException ex)
									{
										throw new GalreToDatabaseProducerException(SR.GetString(SR.unsupportedInstanceValueType2, mdValue.Element.OuterXml), ex);
									}
									return;
								}
							}
						}

						writer.Write("NULL");
					}
					else
						WriteValue(writer, instanceValue, instanceValue.TypedValue, instanceValue.Property.IsPersistenceUnicode);
				}
			}
		}

		/// <summary>
		/// Writes the derived value, not the content of the instance value. The BLOB's instance
		/// value is passed only as context for WriteValue's property checks.
		/// </summary>
		public virtual void WriteMetaDataValue(IndentedTextWriter writer, MetaDataInstanceValue instanceValue, MetaDataProperty property, object value)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (instanceValue == null)
				throw new ArgumentNullException("instanceValue");
			if (property == null)
				throw new ArgumentNullException("property");

			this.WriteValue(writer, instanceValue, value, property.IsPersistenceUnicode);
		}

		/// <summary>
		/// Parameters without a column or property are skipped entirely, including their separator.
		/// Each remaining parameter is filled from the owning instance's value for that column's
		/// property, so a byte-array value ends up as a 0x hexadecimal literal through
		/// WriteBlobValue.
		/// </summary>
		public virtual void WriteBlobProcedureCall(IndentedTextWriter writer, Procedure procedure, InstanceValue value)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (procedure == null)
				throw new ArgumentNullException("procedure");
			if (value == null)
				throw new ArgumentNullException("value");

			Producer.ProceduresProducer.WriteProcedureCallBegin(writer, procedure);

			int index = 0;

			foreach (Parameter parameter in procedure.Parameters)
			{
				if (parameter.Column == null || parameter.Column.Property == null)
					continue;

				if (index > 0)
					writer.Write(", ");
				index++;

				Producer.ProceduresProducer.WriteProcedureCallParameterSet(writer, Producer.GetValidIdentifier(parameter.Name));

				InstanceValue instanceValue = value.Instance.Values[parameter.Column.Property];

				this.WriteValue(writer, instanceValue, instanceValue.TypedValue, instanceValue.Property.IsPersistenceUnicode);
			}

			Producer.ProceduresProducer.WriteProcedureCallEnd(writer, procedure);
		}

		/// <summary>
		/// True only for a BLOB property whose typed value is an in-memory byte array and that maps
		/// to exactly one column. In WriteInstance, external BLOBs that name a file are routed
		/// earlier and never reach this test.
		/// </summary>
		public virtual bool MustProduceBlobProcedureCall(InstanceValue value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			if (value.Property.IsBinaryLargeObject && value.TypedValue is byte[] && value.Property.Columns.Count == 1)
				return true;

			return false;
		}

		/// <summary>
		/// For every row with key cells, builds an UPDATE of all its cells filtered by its key
		/// cells. That is followed by an IF whose condition comes from CreateRowCountTest and whose
		/// body inserts the same cells; the block is then handed to the procedures producer to
		/// render. Rows without key cells only get a comment. Its index counts the keyed rows
		/// written before it, so three consecutive keyless rows all report the same number.
		/// </summary>
		public virtual void WriteRows(IndentedTextWriter writer, Table table)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (table == null)
				throw new ArgumentNullException("table");

			int index = 0;

			foreach (Row row in table.Rows)
			{
				if (row.KeyCells.Count == 0)
				{
					Producer.WriteComment(writer, SR.GetString(SR.noKeyCell, index, table.Name), true);
				}
				else
				{
					ProcedureBlockStatement blockStatement = new ProcedureBlockStatement((ProcedureStatement)null);

					ProcedureUpdateStatement updateStatement = new ProcedureUpdateStatement(blockStatement, table);

					blockStatement.Statements.Add(updateStatement);

					foreach (Cell cell in row.Cells)
					{
						Column column = table.Columns[cell.Name];
						updateStatement.Set.Add(new ProcedureSetStatement(updateStatement, new TableRefColumn(column), cell.Value));
					}

					ProcedureExpressionStatement whereStatement = null;

					foreach (Cell cell in row.KeyCells)
					{
						Column column = table.Columns[cell.Name];

						// Each key cell becomes column = value, and several are chained left to
						// right, so keys a, b and c give ((a AND b) AND c).
						ProcedureExpressionStatement where = new ProcedureExpressionStatement(updateStatement, new ProcedureExpressionStatement(updateStatement, new TableRefColumn(column)), new ProcedureExpressionStatement(updateStatement, cell.Value));

						if (whereStatement == null)
						{
							whereStatement = where;
						}
						else
							whereStatement = new ProcedureExpressionStatement(updateStatement, ProcedureOperationType.And, whereStatement, where);
					}

					updateStatement.Where = whereStatement;

					// The INSERT sets exactly the cells the UPDATE sets, taken from the same row.
					ProcedureInsertStatement insertStatement = new ProcedureInsertStatement(blockStatement, table);

					ProcedureIfStatement ifStatement = new ProcedureIfStatement(blockStatement, ProcedureConditionStatement.CreateRowCountTest(blockStatement), insertStatement);

					foreach (Cell cell in row.Cells)
					{
						Column column = table.Columns[cell.Name];
						insertStatement.Set.Add(new ProcedureSetStatement(insertStatement, new TableRefColumn(column), cell.Value));
					}

					blockStatement.Statements.Add(ifStatement);

					Producer.ProceduresProducer.WriteStatement(writer, null, blockStatement);

					index++;
				}
			}
		}

		/// <summary>
		/// Identity hook applied before the NULL test in WriteValue. An override can map a value to
		/// null or to another type and have it handled by the normal switch.
		/// </summary>
		public virtual object NormalizeValue(object value)
		{
			return value;
		}

		/// <summary>
		/// A null document becomes NULL. Otherwise its OuterXml is written as a string with a null
		/// InstanceValue, so WriteValue does not enter its XML-editor branch again.
		/// </summary>
		public virtual void WriteXmlValue(IndentedTextWriter writer, XmlDocument document, bool? unicode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			if (document == null)
			{
				writer.Write("NULL");
				return;
			}

			this.WriteValue(writer, null, document.OuterXml, unicode);
		}

		/// <summary>
		/// Writes non-null bytes as 0x followed by the hexadecimal text from
		/// ConvertUtilities.ToHexa. Null bytes become NULL.
		/// </summary>
		public virtual void WriteBlobValue(IndentedTextWriter writer, InstanceValue instanceValue, byte[] bytes, bool? unicode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			if (bytes == null)
			{
				writer.Write("NULL");
				return;
			}

			writer.Write("0x");
			writer.Write(ConvertUtilities.ToHexa(bytes));
		}

		/// <summary>
		/// Turns a CLR value into a SQL literal. The checks run in order: normalization, NULL for
		/// null or DBNull, the XML-editor case, then a switch on the type code. Types without a
		/// case fall into the default branch, which handles byte arrays, Guid, TimeSpan,
		/// CultureInfo, XmlDocument, enums and one-element arrays, and passes anything else, such
		/// as Int32 or Decimal, to WriteUnknownTypeValue.
		/// </summary>
		public virtual void WriteValue(IndentedTextWriter writer, InstanceValue instanceValue, object value, bool? unicode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			value = NormalizeValue(value);

			if (value == null || Convert.IsDBNull(value))
			{
				writer.Write("NULL");
				return;
			}

			// if it's an xml document
			if (instanceValue != null && instanceValue.Property != null && instanceValue.Property.UIType == GalreTo.Runtime.UI.UIType.XmlEditor)
			{
				XmlDocument xml = ConvertUtilities.ToXmlDocument(value, null);

				if (xml != null)
				{
					this.WriteXmlValue(writer, xml, unicode);
					return;
				}
			}

			TypeCode typeCode = Type.GetTypeCode(value.GetType());

			switch (typeCode)
			{
				case TypeCode.Boolean:
					writer.Write(((bool)value) ? 1 : 0);
					return;
				// Unsigned types are cast to the signed type of the same width. Under the default
				// unchecked arithmetic the bits are kept, so ushort 65535 is written as -1 and
				// sbyte -1 as 255.
				case TypeCode.UInt16:
					writer.Write((short)(ushort)value);
					return;
				case TypeCode.UInt32:
					writer.Write((int)(uint)value);
					return;
				case TypeCode.UInt64:
					writer.Write((long)(ulong)value);
					return;
				case TypeCode.SByte:
					writer.Write((byte)(sbyte)value);
					return;
				case TypeCode.String:

					// With no Unicode flag the default prefix is written whenever one is
					// configured, and with true it is written the same way; with false it is left
					// off. With a prefix of N, abc becomes N'abc', and the text between the quotes
					// passes through Producer.EscapeSql.
					if (!unicode.HasValue)
					{
						if (Producer.DefaultUnicodeInstancePrefix != null)
							writer.Write(Producer.DefaultUnicodeInstancePrefix);
					}
					else if (unicode.Value && Producer.DefaultUnicodeInstancePrefix != null)
					{
						writer.Write(Producer.DefaultUnicodeInstancePrefix);
					}

					writer.Write('\'');
					writer.Write(Producer.EscapeSql((string)value));
					writer.Write('\'');
					return;
				case TypeCode.Char:
					writer.Write('\'');
					writer.Write(Producer.EscapeSql(((char)value).ToString()));
					writer.Write('\'');
					return;
				case TypeCode.DateTime:
					// Built from the numeric components as 'yyyyMMdd HH:mm:ss.fff' with no time
					// zone conversion, so a time of 9:05:03.007 ends in 09:05:03.007.
					DateTime date = (DateTime)value;
					writer.Write('\'');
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
					return;
				default:

					if (value is byte[])
					{
						WriteBlobValue(writer, instanceValue, (byte[])value, unicode);
					}
					else if (value is Guid)
					{
						// A Guid is quoted in its default string form.
						writer.Write('\'');
						writer.Write((Guid)value);
						writer.Write('\'');
					}
					else if (value is TimeSpan)
					{
						// we have a few modes for TimeSpan
						// * use ticks: in this case TimeSpan.Ticks is returned
						// * use string: in this the string format of the TimeSpan is returned

						object valueTimeSpan;

						// The mode is chosen by the property's CLR type. A string-typed property
						// gets the text form, so 90 minutes becomes '01:30:00'; anything else gets
						// ticks, 54000000000. The result is written again through WriteValue with
						// no instance value.
						if (instanceValue != null && instanceValue.Property != null && instanceValue.Property.ClrFullTypeName == typeof(string).FullName)
							valueTimeSpan = ((TimeSpan)value).ToString();
						else
							valueTimeSpan = ((TimeSpan)value).Ticks;

						this.WriteValue(writer, null, valueTimeSpan, unicode);
					}
					else if (value is CultureInfo)
					{
						// we have a few modes for CultureInfo
						// * use lcid: in this the LCID is returned
						// * use name: in this the name of the culture is returned

						object valueCulture;

						// Same rule as TimeSpan: en-US becomes its name for a string-typed
						// property and its LCID, 1033, otherwise.
						if (instanceValue != null && instanceValue.Property != null && instanceValue.Property.ClrFullTypeName == typeof(string).FullName)
							valueCulture = ((CultureInfo)value).Name;
						else
							valueCulture = ((CultureInfo)value).LCID;

						this.WriteValue(writer, null, valueCulture, unicode);
					}
					else if (value is XmlDocument)
					{
						this.WriteXmlValue(writer, (XmlDocument)value, unicode);
					}
					else if (value is Enum)
					{
						// Enums are written as their underlying integer by converting and
						// re-entering WriteValue, so an int-based member with value 3 is written
						// as 3.
						Type underlyingType = Enum.GetUnderlyingType(value.GetType());
						WriteValue(writer, instanceValue, ConvertUtilities.ChangeType(value, underlyingType), unicode);
					}
					else if (value is object[])
					{
						object[] objArray = (object[])value;

						// A single-element array is unwrapped and written with no Unicode flag.
						// Any other length, such as a two-part array, throws
						// GalreToDatabaseProducerException, which callers that catch it rethrow
						// with the instance's XML.
						if (objArray.Length == 1)
						{
							WriteValue(writer, instanceValue, objArray[0], null);
						}
						else
							throw new GalreToDatabaseProducerException(SR.GetString(SR.unsupportedInstanceValueType, value.GetType().FullName));
					}
					else
					{
						WriteUnknownTypeValue(writer, instanceValue, value, unicode);
					}
					break;
			}
		}

		/// <summary>
		/// Fallback for values without a dedicated case, such as Int32, Int64, Double or Decimal.
		/// The base hands the object to the writer, so its text comes from the writer's own
		/// formatting.
		/// </summary>
		public virtual void WriteUnknownTypeValue(IndentedTextWriter writer, InstanceValue instanceValue, object value, bool? unicode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			writer.Write(value);
		}

		/// <summary>
		/// Supplies the Schema attribute recorded for a blob's metadata-load procedure, taken from
		/// the procedure's package. It is virtual, so an override can change it.
		/// </summary>
		public virtual string GetSchema(Procedure procedure)
		{
			if (procedure == null)
				throw new ArgumentNullException("procedure");

			return procedure.Package.Schema;
		}

		/// <summary>
		/// Records what RunBinaryLargeObjectScript needs to save one external file into its row.
		/// That is the key column names, the parameter names of the load-by-key, BLOB load and save
		/// procedures, the data column, the metadata mask and procedure, one column-name attribute
		/// per metadata property, the instance's key values, and the file path in Value. The
		/// document must already have a root element.
		/// </summary>
		public virtual void WriteBlobInstanceValue(XmlDocument blobs, InstanceValue value)
		{
			if (blobs == null)
				throw new ArgumentNullException("blobs");
			if (blobs.DocumentElement == null)
				throw new ArgumentException(null, "blobs");
			if (value == null)
				throw new ArgumentNullException("value");

			Column column = value.Instance.Entity.Table.Columns.GetColumn(value.Property);

			XmlElement blobNode = blobs.CreateElement("Blob");
			blobs.DocumentElement.AppendChild(blobNode);

			foreach (Column idColumn in value.Property.Entity.Table.PrimaryKey.Columns)
			{
				XmlElement idColumnNode = blobs.CreateElement("IdentifierColumnName");
				blobNode.AppendChild(idColumnNode);
				XmlUtilities.SetAttribute(idColumnNode, "Name", idColumn.Name);
			}

			foreach (Parameter param in value.Property.Entity.LoadByKeyMethod.GetProcedure(Producer.LanguageName, false).EntityPrimaryKeyParameters)
			{
				XmlElement loadNode = blobs.CreateElement("LoadMetaDataParameterName");
				blobNode.AppendChild(loadNode);
				XmlUtilities.SetAttribute(loadNode, "Name", param.Name);
			}

			if (value.Property.Entity.Table.Columns.GetColumn(value.Property).BinaryLargeObjectLoadProcedure != null)
			{
				foreach (Parameter param in value.Property.Entity.Table.Columns.GetColumn(value.Property).BinaryLargeObjectLoadProcedure.Parameters)
				{
					XmlElement loadNode = blobs.CreateElement("LoadParameterName");
					blobNode.AppendChild(loadNode);
					XmlUtilities.SetAttribute(loadNode, "Name", param.Name);
				}
			}

			foreach (Parameter param in value.Property.Entity.SaveProcedure.EntityPrimaryKeyParameters)
			{
				XmlElement saveNode = blobs.CreateElement("SaveParameterName");
				blobNode.AppendChild(saveNode);
				XmlUtilities.SetAttribute(saveNode, "Name", param.Name);
			}

			XmlUtilities.SetAttribute(blobNode, "DataColumnName", column.Name);

			// The mask is stored as the enum's text, and RunBinaryLargeObjectScript falls back to
			// all metadata when the attribute is missing. The metadata-procedure attributes are
			// written only for a nonzero mask.
			XmlUtilities.SetAttribute(blobNode, "MetaDatasMask", value.Property.BinaryLargeObjectMetaDatas.ToString());

			if (value.Property.BinaryLargeObjectMetaDatas != 0)
			{
				Procedure loadMetaDataProcedure = value.Property.Entity.LoadByKeyMethod.GetProcedure(Producer.LanguageName, false);

				XmlUtilities.SetAttribute(blobNode, "LoadMetaDataProcedureName", loadMetaDataProcedure.IntraPackageName);

				var expression = CodeDom.Helpers.GetProcedureFullNameExpression(loadMetaDataProcedure);

				// A full-name attribute is added only when
				// CodeDom.Helpers.GetProcedureFullNameExpression returns an expression, and it
				// then holds the procedure's Name, while the short name uses IntraPackageName. The
				// same pattern repeats below for the load, chunk-load, save and chunk-save
				// procedures, each skipped when the column has none.
				if (expression != null)
					XmlUtilities.SetAttribute(blobNode, "LoadMetaDataProcedureFullName", loadMetaDataProcedure.Name);

				XmlUtilities.SetAttribute(blobNode, "PackageName", loadMetaDataProcedure.Package.Name);
				XmlUtilities.SetAttribute(blobNode, "Schema", GetSchema(loadMetaDataProcedure));
			}

			if (column.BinaryLargeObjectLoadProcedure != null)
			{
				XmlUtilities.SetAttribute(blobNode, "LoadProcedureName", column.BinaryLargeObjectLoadProcedure.IntraPackageName);

				var expression = CodeDom.Helpers.GetProcedureFullNameExpression(column.BinaryLargeObjectLoadProcedure);

				if (expression != null)
					XmlUtilities.SetAttribute(blobNode, "LoadProcedureFullName", column.BinaryLargeObjectLoadProcedure.Name);
			}

			if (column.BinaryLargeObjectLoadChunkProcedure != null)
			{
				XmlUtilities.SetAttribute(blobNode, "LoadChunkProcedureName", column.BinaryLargeObjectLoadChunkProcedure.IntraPackageName);

				var expression = CodeDom.Helpers.GetProcedureFullNameExpression(column.BinaryLargeObjectLoadChunkProcedure);

				if (expression != null)
					XmlUtilities.SetAttribute(blobNode, "LoadChunkProcedureFullName", column.BinaryLargeObjectLoadChunkProcedure.Name);
			}

			if (column.BinaryLargeObjectSaveProcedure != null)
			{
				XmlUtilities.SetAttribute(blobNode, "SaveProcedureName", column.BinaryLargeObjectSaveProcedure.IntraPackageName);

				var expression = CodeDom.Helpers.GetProcedureFullNameExpression(column.BinaryLargeObjectSaveProcedure);

				if (expression != null)
					XmlUtilities.SetAttribute(blobNode, "SaveProcedureFullName", column.BinaryLargeObjectSaveProcedure.Name);
			}

			if (column.BinaryLargeObjectSaveChunkProcedure != null)
			{
				XmlUtilities.SetAttribute(blobNode, "SaveChunkProcedureName", column.BinaryLargeObjectSaveChunkProcedure.IntraPackageName);

				var expression = CodeDom.Helpers.GetProcedureFullNameExpression(column.BinaryLargeObjectSaveChunkProcedure);

				if (expression != null)
					XmlUtilities.SetAttribute(blobNode, "SaveChunkProcedureFullName", column.BinaryLargeObjectSaveChunkProcedure.Name);
			}

			// Each metadata property adds an attribute named from its base name, so Size yields
			// SizeColumnName and ContentType yields ContentTypeColumnName.
			// RunBinaryLargeObjectScript reads these names into PersistenceOptions.
			foreach (MetaDataProperty property in value.Property.MetaDataProperties)
			{
				Column propertyColumn = value.Instance.Entity.Table.Columns.GetColumn(property);

				XmlUtilities.SetAttribute(blobNode, property.BaseName + "ColumnName", propertyColumn.Name);
			}

			this.WriteBlobInstanceKeyProperty(blobNode, value.Instance, null);

			// Value holds the instance value's text, the external file path as written in the
			// model. It is resolved only when the script is replayed.
			XmlUtilities.SetAttribute(blobNode, "Value", value.Value);
		}

		/// <summary>
		/// Adds one IdentifierValue element per key value, named by prefix plus property name; a
		/// null prefix leaves just the name. A key property that refers to another entity must hold
		/// an object[], otherwise ArgumentException is thrown, and it contributes one element per
		/// item, all with the same name. A null key writes the text null for both Value and Type;
		/// otherwise Value is ToString and Type the full CLR type name, so Id 42 gives Value 42 and
		/// Type System.Int32.
		/// </summary>
		protected virtual void WriteBlobInstanceKeyProperty(XmlElement blob, Instance instance, string propertyNamePrefix)
		{
			if (blob == null)
				throw new ArgumentNullException("blob");

			if (blob.OwnerDocument == null)
				throw new ArgumentException(null, "blob");

			if (instance == null)
				throw new ArgumentNullException("instance");

			foreach (Property propertyKey in instance.Entity.KeyProperties)
			{
				if (propertyKey.ProjectEntity != null)
				{
					object[] keys = instance.Values[propertyKey.Name].TypedValue as object[];
					if (keys == null)
						throw new ArgumentException(null, "instance");

					foreach (object key in keys)
					{
						XmlElement idNode = blob.OwnerDocument.CreateElement("IdentifierValue");
						blob.AppendChild(idNode);
						XmlUtilities.SetAttribute(idNode, "Name", propertyNamePrefix + propertyKey.Name);

						if (key == null)
						{
							XmlUtilities.SetAttribute(idNode, "Value", "null");
							XmlUtilities.SetAttribute(idNode, "Type", "null");
						}
						else
						{
							XmlUtilities.SetAttribute(idNode, "Value", key.ToString());
							XmlUtilities.SetAttribute(idNode, "Type", key.GetType().FullName);
						}
					}
				}
				else
				{
					XmlElement idnode = blob.OwnerDocument.CreateElement("IdentifierValue");
					blob.AppendChild(idnode);
					XmlUtilities.SetAttribute(idnode, "Name", propertyNamePrefix + propertyKey.Name);

					object key = instance.Values[propertyKey.Name].TypedValue;

					if (key == null)
					{
						XmlUtilities.SetAttribute(idnode, "Value", "null");
						XmlUtilities.SetAttribute(idnode, "Type", "null");
					}
					else
					{
						XmlUtilities.SetAttribute(idnode, "Value", key.ToString());
						XmlUtilities.SetAttribute(idnode, "Type", key.GetType().FullName);
					}
				}
			}
		}

		/// <summary>
		/// Derives one metadata value for a BLOB, keyed by the metadata property's base name. For
		/// an external value whose file exists, a FileInfo supplies fallbacks. Values recorded on
		/// the instance value win, except for Size, where the file length and then the in-memory
		/// byte count come before the recorded size. An empty string, FileAttributes.Normal,
		/// DateTime.MinValue and a size of 0 count as unset. Unknown base names and unresolved
		/// values return null.
		/// </summary>
		public virtual object GetMetaDataValue(Project project, MetaDataProperty mdProperty, MetaDataInstanceValue mdValue)
		{
			if (project == null)
				throw new ArgumentNullException("project");

			if (mdProperty == null)
				throw new ArgumentNullException("mdProperty");

			if (mdValue == null)
				throw new ArgumentNullException("mdValue");

			bool external = ConvertUtilities.IsExternalTypeName(mdValue.TypeName);

			FileInfo fileInfo = null;

			if (external && mdValue.Value != null)
			{
				// The value is combined with the project's package directory, and Path.Combine
				// keeps a rooted value as it is. When no file exists there, no FileInfo is built
				// and only the recorded values are used.
				string filePath = Path.Combine(project.Package.DirectoryPath, mdValue.Value);

				if (IOUtilities.FileExists(filePath))
					fileInfo = new FileInfo(NormalizeBlobFilePath(project, filePath));
			}

			switch (mdProperty.BaseName)
			{
				case "FileName":

					if (!string.IsNullOrEmpty(mdValue.FileName))
						return mdValue.FileName;

					if (fileInfo != null)
						return fileInfo.Name;

					break;

				case "Size":

					if (fileInfo != null)
						return fileInfo.Length;

					if (!external)
					{
						byte[] bytes = mdValue.TypedValue as byte[];

						// Size from in-memory content is an int and from a file a long. Both go
						// through WriteUnknownTypeValue as plain numbers.
						if (bytes != null)
							return bytes.Length;
					}

					if (mdValue.Size > 0)
						return mdValue.Size;

					break;

				case "ContentType":

					if (!string.IsNullOrEmpty(mdValue.ContentType))
						return mdValue.ContentType;

					if (fileInfo != null)
						return GalreTo.Runtime.Utilities.ContentType.GetRegistryContentType(fileInfo.FullName);

					break;

				case "Attributes":

					if (mdValue.FileAttributes != FileAttributes.Normal)
						return mdValue.FileAttributes;

					if (fileInfo != null)
						return fileInfo.Attributes;

					break;

				case "LastWriteTimeUtc":

					if (mdValue.LastWriteTimeUtc != DateTime.MinValue)
						return mdValue.LastWriteTimeUtc;

					if (fileInfo != null)
						return fileInfo.LastWriteTimeUtc;

					break;

				case "LastAccessTimeUtc":

					if (mdValue.LastAccessTimeUtc != DateTime.MinValue)
						return mdValue.LastAccessTimeUtc;

					if (fileInfo != null)
						return fileInfo.LastAccessTimeUtc;

					break;

				case "CreationTimeUtc":

					if (mdValue.CreationTimeUtc != DateTime.MinValue)
						return mdValue.CreationTimeUtc;

					if (fileInfo != null)
						return fileInfo.CreationTimeUtc;

					break;
			}

			return null;
		}

		/// <summary>
		/// Only shapes the path and never checks that a file exists in the end. With a null
		/// project, a relative path that exists under the current directory stays relative, and any
		/// other relative path is made absolute.
		/// </summary>
		private static string NormalizeBlobFilePath(Project project, string filePath)
		{
			if (!Path.IsPathRooted(filePath))
			{
				// use the solution directory path
				if (project != null)
					filePath = Path.Combine(project.Part.Package.DirectoryPath, filePath);

				if (!File.Exists(filePath))
				{
					// if not found: convert to an absolute path based on the current working directory
					filePath = Path.GetFullPath(filePath);
				}
			}

			return filePath;
		}

		/// <summary>
		/// Loads a blobs file written by WriteWithCulture and replays it. The project may be null,
		/// since it is only used to resolve relative file paths.
		/// </summary>
		public static void RunBinaryLargeObjectScript(Project project, string filePath, GalreToContext context)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			if (context == null)
				throw new ArgumentNullException("context");

			XmlDocument document = new XmlDocument();
			document.Load(filePath);

			RunBinaryLargeObjectScript(project, document, context);
		}

		/// <summary>
		/// For each Blob element with a non-empty Value, creates a BinaryLargeObject with no owning
		/// entity and copies each optional attribute present on the element into its
		/// PersistenceOptions. It then adds the key column and parameter names and the typed
		/// identifier values, and calls Save once at the end. Blob elements with a missing or empty
		/// Value are skipped.
		/// </summary>
		public static void RunBinaryLargeObjectScript(Project project, XmlDocument doc, GalreToContext context)
		{
			if (doc == null)
				throw new ArgumentNullException("doc");

			if (context == null)
				throw new ArgumentNullException("context");

			foreach (XmlNode node in doc.SelectNodes("./Blobs/Blob"))
			{
				var filePath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "Value", (string)null), true);

				if (filePath != null)
				{
					filePath = NormalizeBlobFilePath(project, filePath);
					// A fresh object is created for each Blob, so options from one element never
					// carry over to the next.
					BinaryLargeObject obj = context.Configuration.BinaryServices.CreateObject((IGalreToEntity)null);


					string attributesColumnName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "AttributesColumnName", (string)null), true);
					if (attributesColumnName != null)
						obj.PersistenceOptions.AttributesColumnName = attributesColumnName;

					string contentTypeColumnName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "ContentTypeColumnName", (string)null), true);
					if (contentTypeColumnName != null)
						obj.PersistenceOptions.ContentTypeColumnName = contentTypeColumnName;

					string creationTimeUtcColumnName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "CreationTimeUtcColumnName", (string)null), true);
					if (creationTimeUtcColumnName != null)
						obj.PersistenceOptions.CreationTimeUtcColumnName = creationTimeUtcColumnName;

					string dataColumnName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "DataColumnName", (string)null), true);
					if (dataColumnName != null)
						obj.PersistenceOptions.DataColumnName = dataColumnName;

					string fileNameColumnName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "FileNameColumnName", (string)null), true);
					if (fileNameColumnName != null)
						obj.PersistenceOptions.FileNameColumnName = fileNameColumnName;

					string lastAccessTimePropertyName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LastAccessTimeUtcColumnName", (string)null), true);
					if (lastAccessTimePropertyName != null)
						obj.PersistenceOptions.LastAccessTimeUtcColumnName = lastAccessTimePropertyName;

					string lastWriteTimeUtcColumnName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LastWriteTimeUtcColumnName", (string)null), true);
					if (lastWriteTimeUtcColumnName != null)
						obj.PersistenceOptions.LastWriteTimeUtcColumnName = lastWriteTimeUtcColumnName;

					string loadChunkProcedureName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadChunkProcedureName", (string)null), true);
					if (loadChunkProcedureName != null)
						obj.PersistenceOptions.LoadChunkProcedureName = loadChunkProcedureName;

					string loadChunkProcedureFullName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadChunkProcedureFullName", (string)null), true);
					if (loadChunkProcedureFullName != null)
						obj.PersistenceOptions.LoadChunkProcedureFullName = loadChunkProcedureFullName;

					string loadMetaDataProcedureName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadMetaDataProcedureName", (string)null), true);
					if (loadMetaDataProcedureName != null)
						obj.PersistenceOptions.LoadMetaDataProcedureName = loadMetaDataProcedureName;

					string loadMetaDataProcedureFullName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadMetaDataProcedureFullName", (string)null), true);
					if (loadMetaDataProcedureFullName != null)
						obj.PersistenceOptions.LoadMetaDataProcedureFullName = loadMetaDataProcedureFullName;

					string packageName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "PackageName", (string)null), true);
					if (packageName != null)
						obj.PersistenceOptions.PackageName = packageName;

					string schema = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "Schema", (string)null), true);
					if (schema != null)
						obj.PersistenceOptions.Schema = schema;

					string loadProcedureName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadProcedureName", (string)null), true);
					if (loadProcedureName != null)
						obj.PersistenceOptions.LoadProcedureName = loadProcedureName;

					string loadProcedureFullName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "LoadProcedureFullName", (string)null), true);
					if (loadProcedureFullName != null)
						obj.PersistenceOptions.LoadProcedureFullName = loadProcedureFullName;

					// Unlike the other attributes, the mask is always assigned, and it defaults to
					// all metadata when the element lacks it.
					obj.PersistenceOptions.MetaDatasMask = XmlUtilities.GetAttribute(node, "MetaDatasMask", BinaryLargeObjectMetaDatas.All);

					string saveChunkProcedureName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveChunkProcedureName", (string)null), true);
					if (saveChunkProcedureName != null)
						obj.PersistenceOptions.SaveChunkProcedureName = saveChunkProcedureName;

					string saveChunkProcedureFullName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveChunkProcedureFullName", (string)null), true);
					if (saveChunkProcedureFullName != null)
						obj.PersistenceOptions.SaveChunkProcedureFullName = saveChunkProcedureFullName;

					string saveMetaDataProcedureName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveMetaDataProcedureName", (string)null), true);
					if (saveMetaDataProcedureName != null)
						obj.PersistenceOptions.SaveMetaDataProcedureName = saveMetaDataProcedureName;

					string saveMetaDataProcedureFullName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveMetaDataProcedureFullName", (string)null), true);
					if (saveMetaDataProcedureFullName != null)
						obj.PersistenceOptions.SaveMetaDataProcedureFullName = saveMetaDataProcedureFullName;

					string saveProcedureName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveProcedureName", (string)null), true);
					if (saveProcedureName != null)
						obj.PersistenceOptions.SaveProcedureName = saveProcedureName;

					string saveProcedureFullName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SaveProcedureFullName", (string)null), true);
					if (saveProcedureFullName != null)
						obj.PersistenceOptions.SaveProcedureFullName = saveProcedureFullName;

					string sizeColumnName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "SizeColumnName", (string)null), true);
					if (sizeColumnName != null)
						obj.PersistenceOptions.SizeColumnName = sizeColumnName;

					// The [@Name != ''] filters drop elements whose Name is missing or empty. The
					// rest are taken in document order, the order WriteBlobInstanceValue appended
					// them.
					foreach (XmlNode id in node.SelectNodes("./IdentifierColumnName[@Name != '']"))
					{
						obj.PersistenceOptions.AddIdentifierColumnName(ConvertUtilities.Nullify(XmlUtilities.GetAttribute(id, "Name", (string)null), true));
					}

					foreach (XmlNode id in node.SelectNodes("./LoadMetaDataParameterName[@Name != '']"))
					{
						obj.PersistenceOptions.AddLoadMetaDataParameterName(ConvertUtilities.Nullify(XmlUtilities.GetAttribute(id, "Name", (string)null), true));
					}

					foreach (XmlNode id in node.SelectNodes("./LoadParameterName[@Name != '']"))
					{
						obj.PersistenceOptions.AddLoadParameterName(ConvertUtilities.Nullify(XmlUtilities.GetAttribute(id, "Name", (string)null), true));
					}

					foreach (XmlNode id in node.SelectNodes("./SaveParameterName[@Name != '']"))
					{
						obj.PersistenceOptions.AddSaveParameterName(ConvertUtilities.Nullify(XmlUtilities.GetAttribute(id, "Name", (string)null), true));
					}

					// Each identifier value is converted from its text to the CLR type named in
					// Type, defaulting to System.String when Type is absent, so Value 42 with Type
					// System.Int32 is added as the integer 42. Elements with a missing or empty
					// Value are skipped.
					foreach (XmlNode id in node.SelectNodes("./IdentifierValue[@Name != '' and @Value != '']"))
					{
						obj.AddIdentifierValue(ConvertUtilities.ChangeType(XmlUtilities.GetAttribute(id, "Value", (string)null), ConvertUtilities.Nullify(XmlUtilities.GetAttribute(id, "Type", typeof(string).FullName), true)));
					}

					// Passes the resolved path to Save once all options and identifiers above are
					// set.
					obj.Save(filePath);
				}
			}
		}
	}
}
