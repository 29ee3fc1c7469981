using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace Bravibex
{
    /// <summary>
    /// Binary serializer in which one Serialize call per value both saves and loads (IsLoading tells
    /// which). Entries are named and typed: loading takes the first unread entry of the key in the
    /// current object (so repeated keys load in order and call order does not matter), a missing key
    /// loads its default, and ToDebugString prints any blob.
    /// Format: "BVS", version byte 1, int32 byte length of the rest, the root's entries. An entry is
    /// a type byte, its key (a BinaryWriter string in EncodingHelper.s_UsedEncoding; list elements
    /// have none) and its value: bool 1 byte, int 4, long 8, enum 8 + its name as a string; object
    /// int32 byte length + entries; polymorphic int32 type enum + object; list int32 byte length +
    /// int32 count + elements.
    /// </summary>
    public class Serializer
    {
        public interface ISerializable
        {
            /// <summary>
            /// Saves and loads the object's fields through the serializer's Serialize calls.
            /// </summary>
            void Serialize(Serializer serializer);

            string ToFullRecursiveContentString();
        }

        /// <summary>
        /// An ISerializable whose subclass is saved as GetTypeEnum(), so loading can make it again
        /// through the factory the caller passes.
        /// </summary>
        public interface ISerializablePolymorphic : ISerializable
        {
            int GetTypeEnum();
        }

        private enum EntryType : byte
        {
            Bool = 1,
            Int = 2,
            Long = 3,
            Enum = 4,
            Object = 5,
            Polymorphic = 6,
            List = 7
        }

        /// <summary>
        /// One entry of loaded data: Start/End enclose its value, or for objects, polymorphic
        /// objects and lists their body.
        /// </summary>
        private class Entry
        {
            public string Key;
            public EntryType Type;
            public int TypeEnum;
            public int Start;
            public int End;
            public bool Read;
        }

        private class Scope
        {
            public string Path;
            public List<Entry> Entries;
        }

        private static readonly byte[] s_Header = { (byte)'B', (byte)'V', (byte)'S', 1 };
        private const string INDENT = "    ";

        private bool m_Loading;
        private MemoryStream m_Stream;
        private BinaryWriter m_Writer;
        private BinaryReader m_Reader;
        private bool m_Strict;
        private Stack<Scope> m_Scopes = new Stack<Scope>();

        #region Begin/End
        /// <summary>
        /// Starts a new blob; Serialize calls then write until EndSaving returns it.
        /// </summary>
        public void BeginSaving()
        {
            m_Stream = new MemoryStream();
            m_Writer = new BinaryWriter(m_Stream, EncodingHelper.s_UsedEncoding);
            m_Writer.Write(s_Header);
            m_Writer.Write(0);
        }

        public byte[] EndSaving()
        {
            WriteLengthSince(s_Header.Length);
            m_Writer.Flush();
            return m_Stream.ToArray();
        }

        /// <summary>
        /// strict: true throws on entries left unread when an object (or the root) ends; false ignores them.
        /// A null, short or malformed blob throws here (EndOfStreamException / InvalidDataException).
        /// </summary>
        public void BeginLoading(byte[] data, bool strict)
        {
            if (data == null)
            {
                throw new InvalidDataException("Serializer: no data to load (null).");
            }
            m_Strict = strict;
            m_Stream = new MemoryStream(data, false);
            m_Reader = new BinaryReader(m_Stream, EncodingHelper.s_UsedEncoding);
            Exception fault = CheckRootLength(ReadHeader(m_Reader), data.Length - m_Stream.Position);
            if (fault != null)
            {
                throw fault;
            }
            m_Scopes.Push(new Scope { Path = "", Entries = ReadEntries(m_Reader, (int)m_Stream.Position, data.Length, "") });
            m_Loading = true;
        }

        public void EndLoading()
        {
            m_Loading = false;
            CheckAllRead(m_Scopes.Pop());
        }

        /// <summary>
        /// True between BeginLoading and EndLoading: Serialize calls then read into their refs.
        /// </summary>
        public bool IsLoading()
        {
            return m_Loading;
        }
        #endregion

        #region Values
        /// <summary>
        /// A missing key loads false.
        /// </summary>
        public void Serialize(string key, ref bool value)
        {
            Serialize(key, ref value, false);
        }

        public void Serialize(string key, ref bool value, bool defaultValue)
        {
            if (!m_Loading)
            {
                WriteEntryHeader(key, EntryType.Bool);
                m_Writer.Write(value);
            }
            else
            {
                value = SeekEntry(key, EntryType.Bool) != null ? m_Reader.ReadBoolean() : defaultValue;
            }
        }

        /// <summary>
        /// A missing key loads 0.
        /// </summary>
        public void Serialize(string key, ref int value)
        {
            Serialize(key, ref value, 0);
        }

        public void Serialize(string key, ref int value, int defaultValue)
        {
            if (!m_Loading)
            {
                WriteEntryHeader(key, EntryType.Int);
                m_Writer.Write(value);
            }
            else
            {
                value = SeekEntry(key, EntryType.Int) != null ? m_Reader.ReadInt32() : defaultValue;
            }
        }

        /// <summary>
        /// A missing key loads 0.
        /// </summary>
        public void Serialize(string key, ref long value)
        {
            if (!m_Loading)
            {
                WriteEntryHeader(key, EntryType.Long);
                m_Writer.Write(value);
            }
            else
            {
                value = SeekEntry(key, EntryType.Long) != null ? m_Reader.ReadInt64() : 0;
            }
        }

        /// <summary>
        /// Any enum: saved as its number (which loading uses) and its name (for ToDebugString).
        /// </summary>
        public void Serialize<T>(string key, ref T value, T defaultValue) where T : struct, Enum
        {
            if (!m_Loading)
            {
                WriteEntryHeader(key, EntryType.Enum);
                m_Writer.Write(Convert.ToInt64(value));
                m_Writer.Write(value.ToString());
            }
            else
            {
                value = SeekEntry(key, EntryType.Enum) != null ? (T)Enum.ToObject(typeof(T), m_Reader.ReadInt64()) : defaultValue;
            }
        }
        #endregion

        #region Objects
        /// <summary>
        /// inPlace (loading only): true loads into the value as it is (a struct such as GameTicks, an
        /// existing object), false into a new T(). A missing key loads new T().
        /// </summary>
        public void Serialize<T>(string key, ref T value, bool inPlace) where T : ISerializable, new()
        {
            if (!m_Loading)
            {
                WriteEntryHeader(key, EntryType.Object);
                WriteObjectBody(ref value);
                return;
            }
            Entry entry = SeekEntry(key, EntryType.Object);
            if (entry == null || !inPlace || value == null)
            {
                value = new T();
            }
            if (entry != null)
            {
                ReadObjectBody(ref value, entry, key);
            }
        }

        /// <summary>
        /// inPlace (loading only): true loads into the list and its elements by index (new T() past
        /// its end, trimmed to the saved count), false into a new list of new T(). A missing key
        /// loads an empty list.
        /// </summary>
        public void Serialize<T>(string key, ref List<T> list, bool inPlace) where T : ISerializable, new()
        {
            if (!m_Loading)
            {
                WriteEntryHeader(key, EntryType.List);
                WriteList(list, EntryType.Object);
                return;
            }
            List<T> target = inPlace && list != null ? list : new List<T>();
            Entry entry = SeekEntry(key, EntryType.List);
            List<Entry> elements = entry == null ? new List<Entry>() : ReadListElements(entry, key, EntryType.Object);
            T[] items = new T[elements.Count];
            for (int i = 0; i < elements.Count; i++)
            {
                items[i] = i < target.Count && target[i] != null ? target[i] : new T();
                ReadObjectBody(ref items[i], elements[i], key + "[" + i + "]");
            }
            target.Clear();
            target.AddRange(items);
            list = target;
        }

        /// <summary>
        /// Saves GetTypeEnum() with the object; loading makes the object with factory(typeEnum) and
        /// then loads its fields. A missing key loads null.
        /// </summary>
        public void Serialize<T>(string key, ref T value, Func<int, T> factory) where T : class, ISerializablePolymorphic
        {
            if (!m_Loading)
            {
                WriteEntryHeader(key, EntryType.Polymorphic);
                WritePolymorphicBody(value);
                return;
            }
            Entry entry = SeekEntry(key, EntryType.Polymorphic);
            value = entry == null ? null : ReadPolymorphicBody(entry, factory, key);
        }

        /// <summary>
        /// A list of polymorphic objects, each made by factory(typeEnum) on loading. A missing key
        /// loads an empty list.
        /// </summary>
        public void Serialize<T>(string key, ref List<T> list, Func<int, T> factory) where T : class, ISerializablePolymorphic
        {
            if (!m_Loading)
            {
                WriteEntryHeader(key, EntryType.List);
                WriteList(list, EntryType.Polymorphic);
                return;
            }
            Entry entry = SeekEntry(key, EntryType.List);
            List<Entry> elements = entry == null ? new List<Entry>() : ReadListElements(entry, key, EntryType.Polymorphic);
            list = new List<T>(elements.Count);
            for (int i = 0; i < elements.Count; i++)
            {
                list.Add(ReadPolymorphicBody(elements[i], factory, key + "[" + i + "]"));
            }
        }
        #endregion

        #region Saving
        private void WriteEntryHeader(string key, EntryType type)
        {
            m_Writer.Write((byte)type);
            m_Writer.Write(key);
        }

        private void WriteObjectBody<T>(ref T value) where T : ISerializable
        {
            long lengthPosition = m_Stream.Position;
            m_Writer.Write(0);
            value.Serialize(this);
            WriteLengthSince(lengthPosition);
        }

        /// <summary>
        /// Fills the int32 length reserved at lengthPosition with the byte count written after it.
        /// </summary>
        private void WriteLengthSince(long lengthPosition)
        {
            long end = m_Stream.Position;
            m_Stream.Position = lengthPosition;
            m_Writer.Write((int)(end - lengthPosition - 4));
            m_Stream.Position = end;
        }

        private void WritePolymorphicBody<T>(T value) where T : ISerializablePolymorphic
        {
            m_Writer.Write(value.GetTypeEnum());
            WriteObjectBody(ref value);
        }

        private void WriteList<T>(List<T> list, EntryType elementType) where T : ISerializable
        {
            long lengthPosition = m_Stream.Position;
            m_Writer.Write(0);
            m_Writer.Write(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                T item = list[i];
                m_Writer.Write((byte)elementType);
                if (elementType == EntryType.Polymorphic)
                {
                    WritePolymorphicBody((ISerializablePolymorphic)item);
                }
                else
                {
                    WriteObjectBody(ref item);
                }
            }
            WriteLengthSince(lengthPosition);
        }
        #endregion

        #region Loading
        /// <summary>
        /// Finds the first unread entry with the key in the current object and puts the reader at
        /// its value; null if there is none. Throws if it holds another type.
        /// </summary>
        private Entry SeekEntry(string key, EntryType type)
        {
            Scope scope = m_Scopes.Peek();
            foreach (Entry entry in scope.Entries)
            {
                if (entry.Read || entry.Key != key)
                {
                    continue;
                }
                if (entry.Type != type)
                {
                    throw new InvalidDataException("Serializer: '" + JoinPath(scope.Path, key) + "' holds " + entry.Type + ", not " + type + ".");
                }
                entry.Read = true;
                m_Stream.Position = entry.Start;
                return entry;
            }
            return null;
        }

        private void ReadObjectBody<T>(ref T value, Entry entry, string name) where T : ISerializable
        {
            string path = JoinPath(m_Scopes.Peek().Path, name);
            Scope scope = new Scope { Path = path, Entries = ReadEntries(m_Reader, entry.Start, entry.End, path) };
            m_Scopes.Push(scope);
            value.Serialize(this);
            m_Scopes.Pop();
            CheckAllRead(scope);
        }

        private T ReadPolymorphicBody<T>(Entry entry, Func<int, T> factory, string name) where T : class, ISerializablePolymorphic
        {
            T value = factory(entry.TypeEnum);
            if (value == null)
            {
                throw new InvalidDataException("Serializer: the factory made no object for type enum " + entry.TypeEnum + " of '" + JoinPath(m_Scopes.Peek().Path, name) + "'.");
            }
            ReadObjectBody(ref value, entry, name);
            return value;
        }

        private List<Entry> ReadListElements(Entry entry, string key, EntryType elementType)
        {
            string path = JoinPath(m_Scopes.Peek().Path, key);
            m_Stream.Position = entry.Start;
            Require(m_Reader, 4, entry.End, path);
            int count = m_Reader.ReadInt32();
            if (count < 0 || count > entry.End - m_Stream.Position)
            {
                throw new InvalidDataException("Serializer: list '" + path + "' has a bad count " + count + ".");
            }
            List<Entry> elements = new List<Entry>(count);
            for (int i = 0; i < count; i++)
            {
                Entry element = ReadEntry(m_Reader, entry.End, false, path);
                if (element.Type != elementType)
                {
                    throw new InvalidDataException("Serializer: '" + path + "[" + i + "]' holds " + element.Type + ", not " + elementType + ".");
                }
                elements.Add(element);
            }
            if (m_Stream.Position != entry.End)
            {
                throw new InvalidDataException("Serializer: list '" + path + "' has bytes past its " + count + " elements.");
            }
            return elements;
        }

        private void CheckAllRead(Scope scope)
        {
            if (!m_Strict)
            {
                return;
            }
            List<string> unread = new List<string>();
            foreach (Entry entry in scope.Entries)
            {
                if (!entry.Read)
                {
                    unread.Add(entry.Key);
                }
            }
            if (unread.Count > 0)
            {
                throw new InvalidDataException("Serializer: '" + (scope.Path == "" ? "(root)" : scope.Path) + "' has entries nothing read: " + string.Join(", ", unread) + ".");
            }
        }

        private static string JoinPath(string path, string name)
        {
            return path == "" ? name : path + "." + name;
        }
        #endregion

        #region Parsing (shared by loading and ToDebugString)
        /// <summary>
        /// Checks the header and returns the root's byte length, the reader left at its entries.
        /// </summary>
        private static int ReadHeader(BinaryReader reader)
        {
            long length = reader.BaseStream.Length;
            if (length < s_Header.Length + 4)
            {
                throw new EndOfStreamException("Serializer: data ends early: " + length + " bytes, shorter than the header.");
            }
            byte[] header = reader.ReadBytes(s_Header.Length);
            if (header[0] != s_Header[0] || header[1] != s_Header[1] || header[2] != s_Header[2])
            {
                throw new InvalidDataException("Serializer: not serializer data (no BVS header).");
            }
            if (header[3] != s_Header[3])
            {
                throw new InvalidDataException("Serializer: unknown format version " + header[3] + ".");
            }
            return reader.ReadInt32();
        }

        /// <summary>
        /// Null if the root's length fits the data after the header, else the fault.
        /// </summary>
        private static Exception CheckRootLength(int rootLength, long rest)
        {
            if (rootLength < 0 || rootLength > rest)
            {
                return new EndOfStreamException("Serializer: data ends early: the root needs " + rootLength + " bytes, " + rest + " left.");
            }
            if (rootLength < rest)
            {
                return new InvalidDataException("Serializer: " + (rest - rootLength) + " bytes follow the end of the data.");
            }
            return null;
        }

        private static List<Entry> ReadEntries(BinaryReader reader, int start, int end, string path)
        {
            List<Entry> entries = new List<Entry>();
            reader.BaseStream.Position = start;
            while (reader.BaseStream.Position < end)
            {
                entries.Add(ReadEntry(reader, end, true, path));
            }
            return entries;
        }

        /// <summary>
        /// Reads an entry's type, its key if keyed, and the extent of its value, leaving the reader
        /// after the value; nothing may reach past end.
        /// </summary>
        private static Entry ReadEntry(BinaryReader reader, int end, bool keyed, string path)
        {
            Entry entry = new Entry { Key = "" };
            Require(reader, 1, end, path);
            long typePosition = reader.BaseStream.Position;
            entry.Type = (EntryType)reader.ReadByte();
            if (keyed)
            {
                entry.Key = ReadString(reader, end, path);
                path = JoinPath(path, entry.Key);
            }
            switch (entry.Type)
            {
                case EntryType.Bool:
                case EntryType.Int:
                case EntryType.Long:
                    int size = entry.Type == EntryType.Bool ? 1 : entry.Type == EntryType.Int ? 4 : 8;
                    entry.Start = (int)reader.BaseStream.Position;
                    Require(reader, size, end, path);
                    reader.BaseStream.Position += size;
                    break;
                case EntryType.Enum:
                    entry.Start = (int)reader.BaseStream.Position;
                    Require(reader, 8, end, path);
                    reader.BaseStream.Position += 8;
                    ReadString(reader, end, path);
                    break;
                case EntryType.Polymorphic:
                case EntryType.Object:
                case EntryType.List:
                    if (entry.Type == EntryType.Polymorphic)
                    {
                        Require(reader, 4, end, path);
                        entry.TypeEnum = reader.ReadInt32();
                    }
                    Require(reader, 4, end, path);
                    int length = reader.ReadInt32();
                    if (length < 0)
                    {
                        throw new InvalidDataException("Serializer: '" + path + "' has a negative length.");
                    }
                    entry.Start = (int)reader.BaseStream.Position;
                    Require(reader, length, end, path);
                    reader.BaseStream.Position += length;
                    break;
                default:
                    throw new InvalidDataException("Serializer: unknown type " + (byte)entry.Type + " at byte " + typePosition + InPath(path) + ".");
            }
            entry.End = (int)reader.BaseStream.Position;
            return entry;
        }

        private static void Require(BinaryReader reader, long count, int end, string path)
        {
            long position = reader.BaseStream.Position;
            if (position + count > end)
            {
                throw new EndOfStreamException("Serializer: data ends early" + InPath(path) + ": " + count + " bytes needed at byte " + position + ", " + (end - position) + " left.");
            }
        }

        /// <summary>
        /// Where a fault lies, for its message: " in 'path'", or nothing at the root.
        /// </summary>
        private static string InPath(string path)
        {
            return path == "" ? "" : " in '" + path + "'";
        }

        private static string ReadString(BinaryReader reader, int end, string path)
        {
            long position = reader.BaseStream.Position;
            string text;
            try
            {
                text = reader.ReadString();
            }
            catch (EndOfStreamException)
            {
                text = null;
            }
            catch (FormatException e)
            {
                throw new InvalidDataException("Serializer: bad string at byte " + position + InPath(path) + ": " + e.Message);
            }
            if (text == null || reader.BaseStream.Position > end)
            {
                reader.BaseStream.Position = position;
                throw new EndOfStreamException("Serializer: data ends early" + InPath(path) + ": the string at byte " + position + " runs past the end at byte " + end + ".");
            }
            return text;
        }
        #endregion

        #region Debug
        /// <summary>
        /// Prints any blob as text, one "key: type = value" line per entry, objects and lists
        /// indented in braces, without knowing the classes. Bad data prints up to the fault and then
        /// a line starting with "!! ".
        /// </summary>
        public static string ToDebugString(byte[] data)
        {
            StringBuilder text = new StringBuilder();
            try
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(data, false), EncodingHelper.s_UsedEncoding);
                Exception fault = CheckRootLength(ReadHeader(reader), data.Length - reader.BaseStream.Position);
                AppendEntries(text, reader, (int)reader.BaseStream.Position, data.Length, "", true);
                if (fault != null)
                {
                    throw fault;
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException)
            {
                text.Append("!! ").Append(e.Message).Append('\n');
            }
            return text.ToString();
        }

        private static void AppendEntries(StringBuilder text, BinaryReader reader, int start, int end, string indent, bool keyed)
        {
            reader.BaseStream.Position = start;
            int index = 0;
            while (reader.BaseStream.Position < end)
            {
                Entry entry = ReadEntry(reader, end, keyed, "");
                long next = reader.BaseStream.Position;
                text.Append(indent).Append(keyed ? entry.Key : "[" + index + "]").Append(": ");
                reader.BaseStream.Position = entry.Start;
                switch (entry.Type)
                {
                    case EntryType.Bool:
                        text.Append("bool = ").Append(reader.ReadBoolean() ? "true" : "false").Append('\n');
                        break;
                    case EntryType.Int:
                        text.Append("int = ").Append(reader.ReadInt32()).Append('\n');
                        break;
                    case EntryType.Long:
                        text.Append("long = ").Append(reader.ReadInt64()).Append('\n');
                        break;
                    case EntryType.Enum:
                        long number = reader.ReadInt64();
                        text.Append("enum = ").Append(reader.ReadString()).Append(" (").Append(number).Append(")\n");
                        break;
                    case EntryType.Object:
                    case EntryType.Polymorphic:
                        text.Append(entry.Type == EntryType.Object ? "object" : "polymorphic " + entry.TypeEnum).Append('\n').Append(indent).Append("{\n");
                        AppendEntries(text, reader, entry.Start, entry.End, indent + INDENT, true);
                        text.Append(indent).Append("}\n");
                        break;
                    case EntryType.List:
                        Require(reader, 4, entry.End, entry.Key);
                        int count = reader.ReadInt32();
                        text.Append("list of ").Append(count).Append('\n').Append(indent).Append("[\n");
                        AppendEntries(text, reader, entry.Start + 4, entry.End, indent + INDENT, false);
                        text.Append(indent).Append("]\n");
                        break;
                }
                reader.BaseStream.Position = next;
                index++;
            }
        }
        #endregion
    }
}
