/*
 * Collects production events and writes them as an Int32 count followed by each event's own
 * serialized form, then reads them back. While reading, events of one particular type have their
 * exception and information text added to Errors and ErrorMessages. AddEvent never fills those
 * lists. Deserialize returns null when the file is missing, or when reading fails without a
 * debugger attached.
 */
namespace GalreTo.Model
{
	using GalreTo.Runtime.Utilities;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using SytaRa.License;

	public class ProductionResults
	{
		#region Fields

		private List<ProductionEventArgs> events = new List<ProductionEventArgs>();
		private List<string> errors = new List<string>();
		private List<string> errorMessages = new List<string>();

		#endregion

		#region Constructors

		public ProductionResults()
		{
		}

		#endregion

		#region Methods

		public void AddEvent(ProductionEventArgs evt)
		{
			if (evt == null)
				throw new ArgumentNullException(nameof(evt));

			events.Add(evt);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the live list. A deserialized instance fills it only with non-empty information
		/// text.
		/// </summary>
		public IList<string> ErrorMessages
		{
			get
			{
				return errorMessages;
			}
		}

		public IList<string> Errors
		{
			get
			{
				return errors;
			}
		}

		public void Serialize(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(Handler.GetValue<string>(1257, System.Reflection.Assembly.GetExecutingAssembly()));
			BinaryWriter bw = new BinaryWriter(stream);

			// The count comes first so that Read knows how many events follow. Each event then
			// writes itself straight to the same stream.
			bw.Write(events.Count);
			foreach (ProductionEventArgs evt in events)
			{
				evt.Serialize(stream);
			}
		}

		public void Serialize(string filePath)
		{
			if (filePath == null)
				throw new ArgumentNullException(Handler.GetValue<string>(1552, System.Reflection.Assembly.GetExecutingAssembly()));

			// Creates the folders for the path before the file is opened.
			IOUtilities.PathCreateDirectory(filePath);

			// FileMode.Create truncates any existing file, and FileShare.Read still lets other
			// readers open it.
			using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				this.Serialize(fs);
			}
		}

		public static ProductionResults Deserialize(string filePath)
		{
			if (filePath == null)
				throw new ArgumentNullException(Handler.GetValue<string>(1552, System.Reflection.Assembly.GetExecutingAssembly()));
			if (!File.Exists(filePath))
				return null;

			using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				return Deserialize(fs);
			}
		}

		private void Read(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream);

			int count = br.ReadInt32();
			// Replaces the events list. The error lists are only appended to, so they start empty
			// on the fresh instance that Deserialize creates.
			this.events = new List<ProductionEventArgs>(count);

			for (int i = 0; i < count; i++)
			{
				ProductionEventArgs evt = ProductionEventArgs.Deserialize(stream);
				this.events.Add(evt);
				if ((long)evt.EventType == Handler.GetValue<int>(2684, System.Reflection.Assembly.GetExecutingAssembly()))
				{
					string exception = ProductionEventArgs.GetException(evt);
					if (!string.IsNullOrEmpty(exception))
						this.errors.Add(exception);

					string information = ProductionEventArgs.GetInformation(evt);
					if (!string.IsNullOrEmpty(information))
						this.errorMessages.Add(information);
				}
			}
		}

		public static ProductionResults Deserialize(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(Handler.GetValue<string>(1257, System.Reflection.Assembly.GetExecutingAssembly()));

			var results = new ProductionResults();
			// With a debugger attached, exceptions from Read reach the caller. Otherwise any
			// exception, such as one from a truncated stream, returns null and the partly read
			// events are dropped.
			if (Debugger.IsAttached)
			{
				results.Read(stream);
			}
			else
			{
				try
				{
					results.Read(stream);
				}
				catch
				{
					return null;
				}
			}

			return results;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the live list, so a caller's changes also change what Serialize writes.
		/// </summary>
		public IList<ProductionEventArgs> Events
		{
			get
			{
				return events;
			}
		}
		#endregion
	}
}
