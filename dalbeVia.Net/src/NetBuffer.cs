/*
 * Holds a growable byte array and a cursor (Position) for building and parsing packets. Numbers
 * are stored in host byte order via BitConverter, booleans as one byte, and strings as a two-byte
 * UTF-8 byte count followed by the bytes. Peek methods read at Position without moving it, and
 * Read methods read and advance. Write methods overwrite from Position, growing the array as
 * needed, and advance; Append methods add to the end and leave Position alone. The reflection
 * helpers send public instance properties or fields of the supported primitive types through these
 * typed methods, in reflection order, and stop at the first unsupported member.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;

namespace dalbeVia.Net
{
	/// <summary>
	/// Helper class for reading/writing Net packets
	/// </summary>
	public sealed class NetBuffer
	{
		// we don't want to support reading fields marked private, protected, static or literal
		// note: we do allow reading properties whose 'set' method is protected
		private const BindingFlags DEFAULT_BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public;

		/// <summary>
		/// Backing store; every growth resizes it to the exact new size, so its Length is always
		/// the number of bytes held and there is no spare capacity.
		/// </summary>
		private byte[] _Data;
		/// <summary>
		/// Returns the backing array itself, so a caller sees all content from index 0 regardless
		/// of Position; growing the buffer replaces the array, so a reference taken before growth
		/// no longer sees new bytes.
		/// </summary>
		public byte[] Data { get { return _Data; } }

		private int _Position;
		/// <summary>
		/// Bytes left after the cursor; for example 10 bytes held with Position 4 gives 6.
		/// </summary>
		public int BytesToRead { get { return (_Data.Length - _Position); } }


		public int Position
		{
			get
			{
				return _Position;
			}
			set
			{
				// Position may equal the length, meaning everything has been consumed; only values
				// below zero or beyond the end are rejected.
				if (value < 0 || value > _Data.Length)
				{
					throw new IndexOutOfRangeException("value");
				}
				_Position = value;
			}
		}

		// constructor
		public NetBuffer(params byte[] InData)
		{
			// Start empty so AppendBytes can grow from zero; with no arguments the params array is
			// empty rather than null, and an explicit null leaves the buffer empty.
			_Data = new byte[0];
			_Position = 0;
			if (InData != null)
			{
				// Appending leaves Position at 0, so the given bytes are ready to be read from the
				// start.
				AppendBytes(InData);
			}
		}

		// strip off all of the data before Position
		public void Cut()
		{
			// Nothing has been consumed yet, so there is nothing to drop.
			if (_Position <= 0)
			{
				return;
			}
			if (_Position > _Data.Length)
			{
				_Position = _Data.Length;
			}
			// Keep only the unread tail: with 10 bytes and Position 4, bytes 4 to 9 become a new
			// 6-byte array and Position returns to 0, so later reads continue where they left off.
			byte[] CutData = new byte[_Data.Length - _Position];
			Array.Copy(_Data, _Position, CutData, 0, CutData.Length);
			_Data = CutData;
			_Position = 0;
		}

		public void Clear()
		{
			// Dropping all content and resetting the cursor returns the buffer to its freshly
			// constructed state.
			Array.Resize<byte>(ref _Data, 0);
			_Position = 0;
		}

		#region PEEKING

		// Peek(); reads from buffer, does not move position
		// empty reads return default values
		public void PeekBytes(byte[] InBuffer, int InStart, int InCount)
		{
			if (InBuffer == null)
			{
				throw new ArgumentNullException("InBuffer");
			}
			if (InStart < 0)
			{
				throw new ArgumentOutOfRangeException("InStart");
			}
			// The destination must hold InStart + InCount bytes and the buffer must have at least
			// InCount unread bytes; the copy starts at Position and leaves it unchanged.
			if ((InStart + InCount) > InBuffer.Length || BytesToRead < InCount)
			{
				throw new ArgumentOutOfRangeException("InCount");
			}
			
			Array.Copy(_Data, _Position, InBuffer, InStart, InCount);
		}

		// return an array of bytes by peeking the buffer
		public Byte[] PeekBytes(int InCount)
		{
			// Unlike the single-value peeks, which fall back to zero, asking for more bytes than
			// remain throws.
			if (BytesToRead < InCount)
			{
				throw new ArgumentOutOfRangeException("InCount");
			}
			
			Byte[] RetVal = new Byte[InCount];
			Array.Copy(_Data, _Position, RetVal, 0, InCount);
			return RetVal;
		}

		public bool PeekBoolean()
		{
			// Any non-zero byte counts as true; an exhausted buffer yields false.
			return BytesToRead > 0 && _Data[_Position] > 0;
		}

		public SByte PeekSByte()
		{
			return (SByte) ((BytesToRead < 1) ? 0 : _Data[_Position]);
		}
		
		public Byte PeekByte()
		{
			return (Byte) ((BytesToRead < 1) ? 0 : _Data[_Position]);
		}

		public Int16 PeekInt16()
		{
			// BitConverter decodes in host byte order; when fewer bytes remain than the value's
			// width, 0 is returned instead of throwing.
			return (Int16) ((BytesToRead < 2) ? 0 : BitConverter.ToInt16(_Data, _Position));
		}

		public UInt16 PeekUInt16()
		{
			return (UInt16) ((BytesToRead < 2) ? 0 : BitConverter.ToUInt16(_Data, _Position));
		}

		public Int32 PeekInt32()
		{
			return (BytesToRead >= 4) ? BitConverter.ToInt32(_Data, _Position) : 0;
		}
		
		public UInt32 PeekUInt32()
		{
			return (BytesToRead >= 4) ? BitConverter.ToUInt32(_Data, _Position) : 0;
		}
		
		public Int64 PeekInt64()
		{
			return (BytesToRead >= 8) ? BitConverter.ToInt64(_Data, _Position) : 0;
		}
		
		public UInt64 PeekUInt64()
		{
			return (BytesToRead >= 8) ? BitConverter.ToUInt64(_Data, _Position) : 0;
		}

		public Single PeekSingle()
		{
			return (BytesToRead >= 4) ? BitConverter.ToSingle(_Data, _Position) : 0;
		}

		public Double PeekDouble()
		{
			return (BytesToRead >= 8) ? BitConverter.ToDouble(_Data, _Position) : 0;
		}

		public Char PeekChar()
		{
			// A char is its 16-bit UTF-16 code unit, the two bytes WriteChar produces.
			return (Char) PeekUInt16();
		}

		public String PeekString()
		{
			// The first two bytes are the UTF-8 byte count; the text starts right after them.
			UInt16 StringSize = PeekUInt16();
			// A zero count, or a count larger than the bytes after the prefix, gives an empty
			// string; for 03 00 61 62 63 the count is 3 and the result is "abc".
			if (StringSize == 0 || BytesToRead - 2 < StringSize)
			{
				return String.Empty;
			}
			return Encoding.UTF8.GetString(_Data, _Position + 2, StringSize);
		}

		public object PeekObject(Type InType)
		{
			// Dispatch is on the exact Type, so a derived or nullable type matches nothing; the
			// result is boxed.
			if (InType == typeof(bool))		{ return PeekBoolean();	}
			if (InType == typeof(SByte))	{ return PeekSByte();	}
			if (InType == typeof(Byte))		{ return PeekByte();	}
			if (InType == typeof(Int16))	{ return PeekInt16();	}
			if (InType == typeof(UInt16))	{ return PeekUInt16();	}
			if (InType == typeof(Int32))	{ return PeekInt32();	}
			if (InType == typeof(UInt32))	{ return PeekUInt32();	}
			if (InType == typeof(Int64))	{ return PeekInt64();	}
			if (InType == typeof(UInt64))	{ return PeekUInt64();	}
			if (InType == typeof(Single))	{ return PeekSingle();	}
			if (InType == typeof(Double))	{ return PeekDouble();	}
			if (InType == typeof(Char))		{ return PeekChar();	}
			if (InType == typeof(String))	{ return PeekString();	}
			// Null is the only sign of an unsupported type, since every supported branch returns a
			// value, including String.Empty for strings.
			return null;
		}

		// peek all public properties using default binding flags and return it
		public object PeekObjectProperties(object InObject)
		{
			return PeekObjectProperties(InObject, DEFAULT_BINDING_FLAGS);
		}

		// peek all public fields using default binding flags and return it
		public object PeekObjectFields(object InObject)
		{
			return PeekObjectFields(InObject, DEFAULT_BINDING_FLAGS);
		}

		// peek all matching properties
		// throws an exception if the static flag is passed in
		public object PeekObjectProperties(object InObject, BindingFlags InFlags)
		{
			if (InObject == null)
			{
				throw new ArgumentNullException("InObject");
			}
			// Static binding is refused outright, so only instance members are ever assigned.
			if (InFlags.HasFlag(BindingFlags.Static))
			{
				throw new InvalidOperationException("InFlags");
			}
			var props = InObject.GetType().GetProperties(InFlags);
			foreach (var prop in props)
			{
				// Only read-write properties take part; the Write and Append property helpers skip
				// the same ones, so member slots line up on both sides.
				if (!prop.CanRead || !prop.CanWrite)
				{
					continue;
				}
				
				object value = PeekObject(prop.PropertyType);
				// PeekObject returns null only for unsupported member types, so the first such
				// member ends the walk and leaves it and all later members untouched.
				if (value == null)
				{
					// don't set any more properties once we've hit null
					return InObject;
				}
				prop.SetValue(InObject, value);
			}

			return InObject;
		}

		// peek all matching fields using the passed in flags
		// throws an exception if the static flag is passed in
		public object PeekObjectFields(object InObject, BindingFlags InFlags)
		{
			if (InObject == null)
			{
				throw new ArgumentNullException("InObject");
			}
			if (InFlags.HasFlag(BindingFlags.Static))
			{
				throw new InvalidOperationException("InFlags");
			}
			// Fields have no read/write split, so each field returned for the flags is visited in
			// order until an unsupported one is met.
			var fields = InObject.GetType().GetFields(InFlags);
			foreach (var field in fields)
			{
				object value = PeekObject(field.FieldType);
				// don't set any more fields once we've hit null
				if (value == null)
				{
					return InObject;
				}
				field.SetValue(InObject, value);
			}
			return InObject;
		}

		#endregion

		#region READING

		/// <summary>
		/// InCount is a Byte, so this overload copies at most 255 bytes; Position advances by the
		/// count copied.
		/// </summary>
		public void ReadBytes(Byte[] InBuffer, int InStart, Byte InCount)
		{
			if (InBuffer == null)
			{
				throw new ArgumentNullException("InBuffer");
			}
			if (InStart < 0)
			{
				throw new ArgumentOutOfRangeException("InStart");
			}
			if ((InStart + InCount) > InBuffer.Length || BytesToRead < InCount)
			{
				throw new ArgumentOutOfRangeException("InCount");
			}

			Array.Copy(_Data, _Position, InBuffer, InStart, InCount);
			_Position += InCount;
		}

		// read a number of bytes from the buffer and return it
		public Byte[] ReadBytes(int InCount)
		{
			// Throws rather than returning a short array; on success the bytes are copied out and
			// Position moves past them.
			if (BytesToRead < InCount)
			{
				throw new ArgumentOutOfRangeException("InCount");
			}

			Byte[] RetVal = new Byte[InCount];
			Array.Copy(_Data, _Position, RetVal, 0, InCount);
			_Position += InCount;

			return RetVal;
		}

		public bool ReadBoolean()
		{
			// Goes through ReadByte, so an empty buffer gives false without moving Position.
			return ReadByte() > 0;
		}

		public SByte ReadSByte()
		{
			// The post-increment advances the cursor only when a byte is actually read; an empty
			// buffer returns 0 and leaves Position alone.
			return (SByte) ((BytesToRead < 1) ? 0 : _Data[_Position++]);
		}
		
		public Byte ReadByte()
		{
			return (Byte) ((BytesToRead < 1) ? 0 : _Data[_Position++]);
		}

		public Int16 ReadInt16()
		{
			// Same host-order decoding as PeekInt16, followed by moving the cursor past the two
			// bytes.
			Int16 RetVal = (Int16) ((BytesToRead < 2) ? 0 : BitConverter.ToInt16(_Data, _Position));
			_Position += 2;
			return RetVal;
		}

		public UInt16 ReadUInt16()
		{
			UInt16 RetVal = (UInt16) ((BytesToRead < 2) ? 0 : BitConverter.ToUInt16(_Data, _Position));
			_Position += 2;
			return RetVal;
		}

		public Int32 ReadInt32()
		{
			Int32 RetVal = (BytesToRead >= 4) ? BitConverter.ToInt32(_Data, _Position) : 0;
			_Position += 4;
			return RetVal;
		}
		
		public UInt32 ReadUInt32()
		{
			UInt32 RetVal = (BytesToRead >= 4) ? BitConverter.ToUInt32(_Data, _Position) : 0;
			_Position += 4;
			return RetVal;
		}
		
		public Int64 ReadInt64()
		{
			Int64 RetVal = (BytesToRead >= 8) ? BitConverter.ToInt64(_Data, _Position) : 0;
			_Position += 8;
			return RetVal;
		}

		public UInt64 ReadUInt64()
		{
			UInt64 RetVal = (BytesToRead >= 8) ? BitConverter.ToUInt64(_Data, _Position) : 0;
			_Position += 8;
			return RetVal;
		}

		public Single ReadSingle()
		{
			Single RetVal = (BytesToRead >= 4) ? BitConverter.ToSingle(_Data, _Position) : 0;
			_Position += 4;
			return RetVal;
		}

		public Double ReadDouble()
		{
			Double RetVal = (BytesToRead >= 8) ? BitConverter.ToDouble(_Data, _Position) : 0;
			_Position += 8;
			return RetVal;
		}

		public Char ReadChar()
		{
			// Reads the same two bytes as ReadUInt16 and reinterprets them as a UTF-16 code unit.
			return (Char) ReadUInt16();
		}

		public String ReadString()
		{
			// Consumes the two-byte length prefix first; the text is then read from the new
			// Position.
			UInt16 StringSize = ReadUInt16();
			if (StringSize == 0 || BytesToRead < StringSize)
			{
				return String.Empty;
			}
			String RetVal = Encoding.UTF8.GetString(_Data, _Position, StringSize);
			// The cursor moves past the text only on success; for 02 00 68 69 the result is "hi"
			// and Position ends four bytes further on.
			_Position += StringSize;
			return RetVal;
		}

		public object ReadObject(Type InType)
		{
			// Same exact-type dispatch as PeekObject, but each branch consumes bytes; an
			// unsupported type consumes nothing and returns null.
			if (InType == typeof(bool))		{ return ReadBoolean();	}
			if (InType == typeof(SByte))	{ return ReadSByte();	}
			if (InType == typeof(Byte))		{ return ReadByte();	}
			if (InType == typeof(Int16))	{ return ReadInt16();	}
			if (InType == typeof(UInt16))	{ return ReadUInt16();	}
			if (InType == typeof(Int32))	{ return ReadInt32();	}
			if (InType == typeof(UInt32))	{ return ReadUInt32();	}
			if (InType == typeof(Int64))	{ return ReadInt64();	}
			if (InType == typeof(UInt64))	{ return ReadUInt64();	}
			if (InType == typeof(Single))	{ return ReadSingle();	}
			if (InType == typeof(Double))	{ return ReadDouble();	}
			if (InType == typeof(Char))		{ return ReadChar();	}
			if (InType == typeof(String))	{ return ReadString();	}
			return null;
		}

		// read all public properties using default binding flags and return it
		public object ReadObjectProperties(object InObject)
		{
			return ReadObjectProperties(InObject, DEFAULT_BINDING_FLAGS);
		}

		// read all public fields using default binding flags and return it
		public object ReadObjectFields(object InObject)
		{
			return ReadObjectFields(InObject, DEFAULT_BINDING_FLAGS);
		}

		// read all matching properties
		// throws an exception if the static flag is passed in
		public object ReadObjectProperties(object InObject, BindingFlags InFlags)
		{
			if (InObject == null)
			{
				throw new ArgumentNullException("InObject");
			}
			if (InFlags.HasFlag(BindingFlags.Static))
			{
				throw new InvalidOperationException("InFlags");
			}
			// Values carry no names or type tags, so this order must match the order used when the
			// object was written; both sides take it from reflection on the object's type.
			var props = InObject.GetType().GetProperties(InFlags);
			foreach (var prop in props)
			{
				if (!prop.CanRead || !prop.CanWrite)
				{
					continue;
				}

				// Each read advances Position, so successive members take successive slots: an
				// Int32 then a Boolean use bytes 0 to 3 and then byte 4.
				object value = ReadObject(prop.PropertyType);
				if (value == null)
				{
					// don't set any more properties once we've hit null
					return InObject;
				}
				prop.SetValue(InObject, value);
			}
			
			return InObject;
		}

		// read all matching fields using the passed in flags
		// throws an exception if the static flag is passed in
		public object ReadObjectFields(object InObject, BindingFlags InFlags)
		{
			if (InObject == null)
			{
				throw new ArgumentNullException("InObject");
			}
			if (InFlags.HasFlag(BindingFlags.Static))
			{
				throw new InvalidOperationException("InFlags");
			}
			var fields = InObject.GetType().GetFields(InFlags);
			foreach (var field in fields)
			{
				// Fields are read in reflection order, each consuming its own width from the
				// cursor.
				object value = ReadObject(field.FieldType);
				// don't set any more fields once we've hit null
				if (value == null)
				{	
					return InObject;
				}
				field.SetValue(InObject, value);
			}
			return InObject;
		}

		#endregion

		#region WRITING

		public void WriteBytes(Byte[] InBytes)
		{
			// Grow only by what overruns the end: with 5 bytes held, Position 3 and 4 bytes to
			// write, the array becomes 7 long, bytes 3 and 4 are overwritten, 5 and 6 are new, and
			// Position ends at 7.
			if (_Position + InBytes.Length > _Data.Length)
			{
				Array.Resize<byte>(ref _Data, _Position + InBytes.Length);
			}
			Array.Copy(InBytes, 0, _Data, _Position, InBytes.Length);
			_Position += InBytes.Length;
		}

		/// <summary>
		/// Writes the whole stream; an empty stream throws, because InStart 0 is not below a length
		/// of 0.
		/// </summary>
		public void WriteBytes(MemoryStream InStream)
		{
			// alias
			WriteBytes(InStream, 0, (int) InStream.Length);
		}

		// write a stream to the buffer
		public void WriteBytes(MemoryStream InStream, int InStart, int InCount)
		{
			if (InStream == null)
			{
				throw new ArgumentNullException("InStream");
			}
			// InStart must point inside the stream, and InCount must be positive and end within
			// it.
			if (InStart < 0 || (InStart >= (int) InStream.Length))
			{
				throw new ArgumentOutOfRangeException("InStart");
			}
			if (InCount <= 0 || InStart + InCount > (int) InStream.Length)
			{
				throw new ArgumentOutOfRangeException("InCount");
			}
			if (_Position + InCount > _Data.Length)
			{
				Array.Resize<byte>(ref _Data, _Position + InCount);
			}

			// Moves the caller's stream to InStart, and reading leaves it after the copied bytes,
			// so the stream's own Position changes as a side effect.
			InStream.Position = InStart;
			InStream.Read(_Data, _Position, InCount);
			_Position += InCount;
		}

		public void WriteBoolean(bool InValue)
		{
			// True is stored as 1 and false as 0, one byte each.
			WriteByte(InValue ? (Byte) 1 : (Byte) 0);
		}
		
		public void WriteSByte(SByte InValue)
		{
			// Writing at the very end grows the array by one; otherwise the byte at Position is
			// overwritten.
			if (_Position >= _Data.Length)
			{
				Array.Resize<byte>(ref _Data, _Data.Length + 1);
			}
			_Data[_Position++] = (Byte) InValue;
		}
		
		public void WriteByte(Byte InValue)
		{
			if (_Position >= _Data.Length)
			{
				Array.Resize<byte>(ref _Data, _Data.Length + 1);
			}
			_Data[_Position++] = InValue;
		}

		public void WriteInt16(Int16 InValue)
		{
			// BitConverter.GetBytes yields the value's width in host byte order, here 2 bytes;
			// WriteBytes overwrites or extends from Position.
			WriteBytes(BitConverter.GetBytes(InValue));
		}

		public void WriteUInt16(UInt16 InValue)
		{
			WriteBytes(BitConverter.GetBytes(InValue));
		}

		public void WriteInt32(Int32 InValue)
		{
			WriteBytes(BitConverter.GetBytes(InValue));
		}
		
		public void WriteUInt32(UInt32 InValue)
		{
			WriteBytes(BitConverter.GetBytes(InValue));
		}
		
		public void WriteInt64(Int64 InValue)
		{
			WriteBytes(BitConverter.GetBytes(InValue));
		}
		
		public void WriteUInt64(UInt64 InValue)
		{
			WriteBytes(BitConverter.GetBytes(InValue));
		}

		public void WriteSingle(Single InValue)
		{
			WriteBytes(BitConverter.GetBytes(InValue));
		}

		public void WriteDouble(Double InValue)
		{
			WriteBytes(BitConverter.GetBytes(InValue));
		}

		public void WriteChar(Char InValue)
		{
			// BitConverter.GetBytes of a char gives its two UTF-16 bytes, matching ReadChar.
			WriteBytes(BitConverter.GetBytes(InValue));
		}

		public void WriteString(String InValue)
		{
			if (InValue == null)
			{
				throw new ArgumentNullException("InValue");
			}
			if (InValue.Length > UInt16.MaxValue)
			{
				throw new ArgumentOutOfRangeException("InValue");
			}
			Byte[] BytesToWrite = Encoding.UTF8.GetBytes(InValue);
			// The prefix holds the UTF-8 byte count, not the character count, so "é" writes 02 00
			// followed by two bytes.
			WriteUInt16((UInt16) BytesToWrite.Length);
			WriteBytes(BytesToWrite);
		}

		// N.B. you can pass a null type in to have it infer it from the value
		// if you only have a base class instance
		public void WriteObject(Object InValue, Type InType = null)
		{
			if (InValue == null)
			{
				throw new ArgumentNullException("InValue");
			}
			if (InType == null)
			{
				// Inferring from the runtime type picks the matching writer; an explicit InType
				// must equal the boxed value's actual type, or the unboxing cast throws.
				InType = InValue.GetType();
			}
			if (InType == typeof(bool))		{ WriteBoolean((bool) InValue);		return;	}
			if (InType == typeof(SByte))	{ WriteSByte((SByte) InValue);		return;	}
			if (InType == typeof(Byte))		{ WriteByte((Byte) InValue);		return;	}
			if (InType == typeof(Int16))	{ WriteInt16((Int16) InValue);		return;	}
			if (InType == typeof(UInt16))	{ WriteUInt16((UInt16) InValue);	return;	}
			if (InType == typeof(Int32))	{ WriteInt32((Int32) InValue);		return;	}
			if (InType == typeof(UInt32))	{ WriteUInt32((UInt32) InValue);	return;	}
			if (InType == typeof(Int64))	{ WriteInt64((Int64) InValue);		return;	}
			if (InType == typeof(UInt64))	{ WriteUInt64((UInt64) InValue);	return;	}
			if (InType == typeof(Single))	{ WriteSingle((Single) InValue);	return;	}
			if (InType == typeof(Double))	{ WriteDouble((Double) InValue);	return;	}
			if (InType == typeof(Char))		{ WriteChar((Char) InValue);		return;	}
			// A type that matches none of the branches writes nothing and raises no error.
			if (InType == typeof(String))	{ WriteString((String) InValue);	}
		}

		// true for the member types that ReadObject can read back
		private static bool IsSupportedType(Type InType)
		{
			return InType == typeof(bool) || InType == typeof(SByte) || InType == typeof(Byte)
				|| InType == typeof(Int16) || InType == typeof(UInt16) || InType == typeof(Int32)
				|| InType == typeof(UInt32) || InType == typeof(Int64) || InType == typeof(UInt64)
				|| InType == typeof(Single) || InType == typeof(Double) || InType == typeof(Char)
				|| InType == typeof(String);
		}

		// write all public properties using default binding flags
		public void WriteObjectProperties(object InObject)
		{
			WriteObjectProperties(InObject, DEFAULT_BINDING_FLAGS);
		}

		// write all public fields using default binding flags
		public void WriteObjectFields(object InObject)
		{
			WriteObjectFields(InObject, DEFAULT_BINDING_FLAGS);
		}

		// write all matching properties
		// throws an exception if the static flag is passed in
		public void WriteObjectProperties(object InObject, BindingFlags InFlags)
		{
			if (InObject == null)
			{
				throw new ArgumentNullException("InObject");
			}
			if (InFlags.HasFlag(BindingFlags.Static))
			{
				throw new InvalidOperationException("InFlags");
			}
			// Walks properties in reflection order, the same order ReadObjectProperties uses for
			// the same type.
			var props = InObject.GetType().GetProperties(InFlags);
			foreach (var prop in props)
			{
				if (!prop.CanRead || !prop.CanWrite)
				{
					continue;
				}

				// The reader stops at the first member it can't read, so writing stops there too.
				if (!IsSupportedType(prop.PropertyType))
				{
					return;
				}
				object value = prop.GetValue(InObject);
				// Only the String type can be null here; it is written as an empty string so
				// later members keep their slots.
				if (value == null)
				{
					value = String.Empty;
				}
				// WriteObject infers the type from the value, so each supported property is
				// written with its own width at the cursor.
				WriteObject(value);
			}
		}

		// write all matching fields using the passed in flags
		// throws an exception if the static flag is passed in
		public void WriteObjectFields(object InObject, BindingFlags InFlags)
		{
			if (InObject == null)
			{
				throw new ArgumentNullException("InObject");
			}
			if (InFlags.HasFlag(BindingFlags.Static))
			{
				throw new InvalidOperationException("InFlags");
			}
			// Fields follow the same stop-at-unsupported and null-to-empty rules as properties,
			// keeping the layout ReadObjectFields expects.
			var fields = InObject.GetType().GetFields(InFlags);
			foreach (var field in fields)
			{
				if (!IsSupportedType(field.FieldType))
				{
					return;
				}
				object value = field.GetValue(InObject);
				if (value == null)
				{
					value = String.Empty;
				}
				WriteObject(value);
			}
		}

		#endregion

		#region APPENDING

		public void AppendBytes(Byte[] InBytes)
		{
			if (InBytes == null)
			{
				throw new ArgumentNullException("InBytes");
			}
			// Grows by exactly the appended length and copies into the new tail; Position is not
			// touched, so appending never disturbs an ongoing read.
			Array.Resize<byte>(ref _Data, _Data.Length + InBytes.Length);
			Array.Copy(InBytes, 0, _Data, _Data.Length - InBytes.Length, InBytes.Length);
		}

		/// <summary>
		/// Appends the whole stream; an empty stream throws, because InStart 0 is not below its
		/// length.
		/// </summary>
		public void AppendBytes(Stream InStream)
		{
			AppendBytes(InStream, 0, (int) InStream.Length);
		}

		public void AppendBytes(Stream InStream, int InStart, int InCount)
		{
			if (InStream == null)
			{
				throw new ArgumentNullException("InStream");
			}
			if (InStart < 0 || (InStart >= InStream.Length))
			{
				throw new ArgumentOutOfRangeException("InStream");
			}
			if (InCount <= 0 || InStart + InCount > InStream.Length)
			{
				throw new ArgumentOutOfRangeException("InCount");
			}
			// The array grows first so Read can fill the last InCount slots directly; the stream's
			// Position is moved to InStart and left after the data.
			Array.Resize<byte>(ref _Data, Data.Length + InCount);
			InStream.Position = InStart;
			InStream.Read(_Data, _Data.Length - InCount, InCount);
		}

		public void AppendBoolean(bool InValue)
		{
			AppendByte(InValue ? (Byte) 1 : (Byte) 0);
		}
		
		public void AppendSByte(SByte InValue)
		{
			// Always extends the end by one byte, whatever Position is.
			Array.Resize<byte>(ref _Data, _Data.Length + 1);
			_Data[_Data.Length - 1] = (Byte) InValue;
		}
		
		public void AppendByte(Byte InValue)
		{
			Array.Resize<byte>(ref _Data, _Data.Length + 1);
			_Data[_Data.Length - 1] = InValue;
		}

		public void AppendInt16(Int16 InValue)
		{
			// Appends the value's bytes in host byte order at the end of the array.
			AppendBytes(BitConverter.GetBytes(InValue));
		}

		public void AppendUInt16(UInt16 InValue)
		{
			AppendBytes(BitConverter.GetBytes(InValue));
		}

		public void AppendInt32(Int32 InValue)
		{
			AppendBytes(BitConverter.GetBytes(InValue));
		}
		
		public void AppendUInt32(UInt32 InValue)
		{
			AppendBytes(BitConverter.GetBytes(InValue));
		}
		
		public void AppendInt64(Int64 InValue)
		{
			AppendBytes(BitConverter.GetBytes(InValue));
		}
		
		public void AppendUInt64(UInt64 InValue)
		{
			AppendBytes(BitConverter.GetBytes(InValue));
		}

		public void AppendSingle(Single InValue)
		{
			AppendBytes(BitConverter.GetBytes(InValue));
		}

		public void AppendDouble(Double InValue)
		{
			AppendBytes(BitConverter.GetBytes(InValue));
		}

		public void AppendChar(Char InValue)
		{
			AppendBytes(BitConverter.GetBytes(InValue));
		}

		public void AppendString(String InValue)
		{
			if (InValue == null)
			{
				throw new ArgumentNullException("InValue");
			}
			if (InValue.Length > UInt16.MaxValue)
			{
				throw new ArgumentOutOfRangeException("InValue");
			}
			// Same two-byte byte-count prefix and UTF-8 body as WriteString, but placed at the end
			// so ReadString can read it back once the cursor reaches it.
			Byte[] BytesToAppend = Encoding.UTF8.GetBytes(InValue);
			AppendUInt16((UInt16) BytesToAppend.Length);
			AppendBytes(BytesToAppend);
		}

		// N.B. you can pass a null type in to have it infer it from the value
		// if you only have a base class instance
		public void AppendObject(Object InValue, Type InType = null)
		{
			if (InValue == null)
			{
				throw new ArgumentNullException("InValue");
			}
			if (InType == null)
			{
				// As in WriteObject, the type picks the append method, and unmatched types append
				// nothing.
				InType = InValue.GetType();
			}
			if (InType == typeof(bool))		{ AppendBoolean((bool) InValue);	return;	}
			if (InType == typeof(SByte))	{ AppendSByte((SByte) InValue);		return;	}
			if (InType == typeof(Byte))		{ AppendByte((Byte) InValue);		return;	}
			if (InType == typeof(Int16))	{ AppendInt16((Int16) InValue);		return;	}
			if (InType == typeof(UInt16))	{ AppendUInt16((UInt16) InValue);	return;	}
			if (InType == typeof(Int32))	{ AppendInt32((Int32) InValue);		return;	}
			if (InType == typeof(UInt32))	{ AppendUInt32((UInt32) InValue);	return;	}
			if (InType == typeof(Int64))	{ AppendInt64((Int64) InValue);		return;	}
			if (InType == typeof(UInt64))	{ AppendUInt64((UInt64) InValue);	return;	}
			if (InType == typeof(Single))	{ AppendSingle((Single) InValue);	return;	}
			if (InType == typeof(Double))	{ AppendDouble((Double) InValue);	return;	}
			if (InType == typeof(Char))		{ AppendChar((Char) InValue);		return;	}
			if (InType == typeof(String))	{ AppendString((String) InValue);	}
		}

		// append all public properties using default binding flags
		public void AppendObjectProperties(object InObject)
		{
			AppendObjectProperties(InObject, DEFAULT_BINDING_FLAGS);
		}

		// append all public fields using default binding flags
		public void AppendObjectFields(object InObject)
		{
			AppendObjectFields(InObject, DEFAULT_BINDING_FLAGS);
		}

		// append all matching properties
		// throws an exception if the static flag is passed in
		public void AppendObjectProperties(object InObject, BindingFlags InFlags)
		{
			if (InObject == null)
			{
				throw new ArgumentNullException("InObject");
			}
			if (InFlags.HasFlag(BindingFlags.Static))
			{
				throw new InvalidOperationException("InFlags");
			}
			// Same member filtering and order as WriteObjectProperties, but each value goes to the
			// end of the buffer, so an object can be queued behind data not yet read.
			var props = InObject.GetType().GetProperties(InFlags);
			foreach (var prop in props)
			{
				if (!prop.CanRead || !prop.CanWrite)
				{
					continue;
				}

				if (!IsSupportedType(prop.PropertyType))
				{
					return;
				}
				object value = prop.GetValue(InObject);
				if (value == null)
				{
					value = String.Empty;
				}
				AppendObject(value);
			}
		}

		// append all matching fields using the passed in flags
		// throws an exception if the static flag is passed in
		public void AppendObjectFields(object InObject, BindingFlags InFlags)
		{
			if (InObject == null)
			{
				throw new ArgumentNullException("InObject");
			}
			if (InFlags.HasFlag(BindingFlags.Static))
			{
				throw new InvalidOperationException("InFlags");
			}
			var fields = InObject.GetType().GetFields(InFlags);
			foreach (var field in fields)
			{
				if (!IsSupportedType(field.FieldType))
				{
					return;
				}
				// Among the supported types only a String can be null, so a null field is appended
				// as an empty string with a 00 00 prefix.
				object value = field.GetValue(InObject);
				if (value == null)
				{
					value = String.Empty;
				}
				AppendObject(value);
			}
		}

		#endregion
	}

}
