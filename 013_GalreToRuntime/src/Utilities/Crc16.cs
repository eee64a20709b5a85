namespace GalreTo.Runtime.Utilities
{
	using System;
	using System.IO;

	/// <summary>
	/// Computes 16-bit CRC values.
	/// </summary>
	public sealed class Crc16
	{
		/// <summary>
		/// 0xA001 is the bit-reversed form of the polynomial, matching the right-shifting,
		/// LSB-first table and update loops below.
		/// </summary>
		const ushort _polynomial = 0xA001;

		static readonly ushort[] _crc16Tab;

		// Build CRC table
		static Crc16()
		{
			_crc16Tab = new ushort[256];

			for (ushort i = 0; i < _crc16Tab.Length; i++)
			{
				ushort val = 0;
				ushort num = i;
				for (byte bit = 0; bit < 8; bit++)
				{
					if (((val ^ num) & 1) != 0)
					{
						val = (ushort)((val >> 1) ^ _polynomial);
					}
					else
					{
						val = (ushort)(val >> 1);
					}
					num = (ushort)(num >> 1);
				}

				_crc16Tab[i] = val;
			}
		}

		/// <summary>
		/// Computes the CRC given a byte array.
		/// </summary>
		/// <param name="bytes">The data.</param>
		/// <returns>The CRC.</returns>
		[CLSCompliant(false)]
		public static ushort Compute(byte[] bytes)
		{
			if (bytes == null)
			{
				throw new ArgumentNullException("bytes");
			}

			// The CRC starts at zero with no final XOR, so an empty array returns 0.
			ushort crc = 0;

			for (int idx = 0; idx < bytes.Length; idx++)
			{
				// The low byte of the running CRC XORed with the input byte selects the table
				// entry; the cast keeps the index within 0..255.
				byte index = (byte)(crc ^ bytes[idx]);
				// The shift drops the consumed low byte, so each input byte costs one lookup
				// instead of eight bit steps.
				crc = (ushort)((crc >> 8) ^ _crc16Tab[index]);
			}

			return crc;
		}

		/// <summary>
		/// Computes the CRC given a file path.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <returns>The CRC.</returns>
		[CLSCompliant(false)]
		public static uint ComputeFile(string filePath)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			// FileShare.ReadWrite lets the file be hashed while another process still has it open
			// for writing.
			using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return Compute(fs);
			}
		}

		/// <summary>
		/// Computes the CRC given a string.
		/// </summary>
		/// <param name="text">The string.</param>
		/// <returns>The CRC.</returns>
		[CLSCompliant(false)]
		public static uint Compute(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// Text is hashed as UTF-16 little-endian bytes, so the same string gives a different
			// CRC than its UTF-8 form.
			return Compute(System.Text.Encoding.Unicode.GetBytes(text));
		}

		/// <summary>
		/// Computes the CRC given a stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>The CRC.</returns>
		[CLSCompliant(false)]
		public static uint Compute(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			// Same start value and update as the byte-array overload, so a stream and an array
			// with equal content give equal CRCs.
			ushort crc = 0;
			int read;
			do
			{
				// Reading one byte at a time is slow on unbuffered streams; the loop ends only
				// when ReadByte returns -1.
				read = stream.ReadByte();
				if (read >= 0)
				{
					byte index = (byte)(crc ^ read);
					crc = (ushort)((crc >> 8) ^ _crc16Tab[index]);
				}
			}
			while (read != -1);

			return crc;
		}
	}
}
