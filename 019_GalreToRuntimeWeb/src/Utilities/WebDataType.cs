/*
 * Type tags stored as one byte each, because the enum's underlying type is byte. The values are
 * distinct, 0x46 is not assigned, and WebDataCollection sits below the main run. Null, DBNull,
 * Invalid and EOS are tags too. A byte outside these values casts without error but matches no
 * member.
 */
namespace GalreTo.Runtime.Web.Utilities
{
   using System;
   using System.Collections;
   using System.Xml.Serialization;

   using GalreTo.Runtime.Utilities;

   internal enum WebDataType : byte
   {
      ArrayList = 0x41,
      Boolean = 0x42,
      Char = 0x43,
      DateTime = 0x44,
      Decimal = 0x45,
      Guid = 0x47,
      Hashtable = 0x48,
      Int32 = 0x49,
      Single = 0x4a,
      Null = 0x4b,
      Int64 = 0x4c,
      TimeSpan = 0x4d,
      Int16 = 0x4e,
      Double = 0x4f,
      UInt32 = 0x50,
      Serializable = 0x51,
      Array = 0x52,
      String = 0x53,
      SByte = 0x54,
      DBNull = 0x55,
      Invalid = 0x56,
      UInt64 = 0x57,
      UInt16 = 0x58,
      Byte = 0x59,
      EOS = 0x5a,

      WebDataCollection = 0x30,
   }
}
