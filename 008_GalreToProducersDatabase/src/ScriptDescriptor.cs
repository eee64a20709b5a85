using System;

namespace GalreTo.Producers.Database
{
	/// <summary>
	/// Represents a script descriptor.
	/// </summary>
	public class ScriptDescriptor : IEquatable<ScriptDescriptor>
	{
		/// <summary>
		/// The script type.
		/// </summary>
		public ScriptType ScriptType { get; private set; }
		/// <summary>
		/// The script sub type.
		/// </summary>
		public ScriptSubType ScriptSubType { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptDescriptor"/> class.
		/// </summary>
		/// <param name="type">The script type.</param>
		/// <param name="subType">The script sub-type.</param>
		public ScriptDescriptor(ScriptType type, ScriptSubType subType)
		{
			this.ScriptType = type;
			this.ScriptSubType = subType;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return ScriptType.ToString() + "_" + ScriptSubType.ToString();
		}

		/// <summary>
		/// Serve as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code that identifies this instance.</returns>
		public override int GetHashCode()
		{
			// XOR of the two enum values; equal descriptors always hash alike, while different
			// pairs may collide, which Equals resolves.
			return ((int)ScriptType).GetHashCode() ^ ((int)ScriptSubType).GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as ScriptDescriptor);
		}

		/// <summary>
		/// Determines whether the specified <see cref="ScriptDescriptor"/> is equal to the current instance.
		/// </summary>
		/// <param name="other">The <see cref="ScriptDescriptor"/> to compare with the current instance.</param>
		/// <returns>true if the specified <see cref="ScriptDescriptor"/> is equal to the current instance; otherwise, false.</returns>
		public bool Equals(ScriptDescriptor other)
		{
			// Any non-null descriptor with the same type and sub-type is equal, so separately
			// built descriptors work as dictionary keys.
			if (object.ReferenceEquals(other, null))
				return false;
			return other.ScriptType == ScriptType && other.ScriptSubType == ScriptSubType;
		}
	}
}
