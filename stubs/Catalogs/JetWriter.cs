// Stand-in helper (not product code): a minimal writer for Jet4 (Access 2000) .mdb files, written
// from the published file-format notes (mdbtools' HACKING.md). It writes small tables with Long,
// Integer, Double, Text, Memo, Yes/No and (always empty) OLE columns, no indexes, plus the
// MSysObjects catalog, so that mdbtools can read the sample catalogues.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SampleCatalogs
{
    enum JetType : byte { Boolean = 0x01, Integer = 0x03, Long = 0x04, Double = 0x07, Text = 0x0A, Ole = 0x0B, Memo = 0x0C }

    class JetColumn
    {
        public string Name;
        public JetType Type;
        public int MaxChars; // Text only

        public bool IsFixed { get { return Type != JetType.Text && Type != JetType.Memo && Type != JetType.Ole; } }

        /// <summary>Bytes in the fixed part of a row; a Yes/No value lives in the null mask.</summary>
        public int FixedSize
        {
            get
            {
                switch (Type)
                {
                    case JetType.Integer: return 2;
                    case JetType.Long: return 4;
                    case JetType.Double: return 8;
                    default: return 0;
                }
            }
        }
    }

    class JetTable
    {
        public readonly string Name;
        public bool IsSystem;
        public readonly List<JetColumn> Columns = new List<JetColumn>();
        public readonly List<object[]> Rows = new List<object[]>();

        public JetTable(string name) { Name = name; }

        public JetTable Column(string name, JetType type, int maxChars = 0)
        {
            Columns.Add(new JetColumn { Name = name, Type = type, MaxChars = maxChars });
            return this;
        }

        /// <summary>Values: int (Long), short (Integer), double, string (Text/Memo), bool, or null.</summary>
        public void Add(params object[] values)
        {
            if (values.Length != Columns.Count)
                throw new ArgumentException(Name + ": expected " + Columns.Count + " values, got " + values.Length);
            Rows.Add(values);
        }
    }

    /// <summary>
    /// File layout: page 0 header, page 1 usage maps, page 2 MSysObjects definition, then for each
    /// table its definition page followed by its data pages (and LVAL pages for long memos), and
    /// the MSysObjects data pages last.
    /// </summary>
    class JetWriter
    {
        const int PageSize = 4096;
        const int RowTable = 14;          // data page: offset of the row offset table
        const int MapBits = 59 * 8;        // pages covered by a 64-byte type-0 usage map
        const int InlineMemoBytes = 1024;  // longer memos go to LVAL pages
        const int CompressMaxChars = 1024; // Access compresses memo text only up to this length

        readonly List<byte[]> _pages = new List<byte[]>();

        public static void Write(string path, params JetTable[] tables)
        {
            var writer = new JetWriter();
            writer.Build(tables);
            using (var file = File.Create(path))
            {
                foreach (byte[] page in writer._pages)
                    file.Write(page, 0, PageSize);
            }
        }

        void Build(JetTable[] userTables)
        {
            NewPage(); // 0: header
            NewPage(); // 1: usage maps
            NewPage(); // 2: MSysObjects definition (fixed place: readers bootstrap from it)

            var catalog = new JetTable("MSysObjects") { IsSystem = true }
                .Column("Id", JetType.Long)
                .Column("Name", JetType.Text, 128)
                .Column("Type", JetType.Integer)
                .Column("Flags", JetType.Long)
                .Column("LvProp", JetType.Ole);

            var tables = new List<JetTable> { catalog };
            tables.AddRange(userTables);
            var tdefPages = new int[tables.Count];
            var dataPages = new List<int>[tables.Count];
            tdefPages[0] = 2;

            for (int i = 1; i < tables.Count; i++)
            {
                tdefPages[i] = NewPage();
                dataPages[i] = WriteRows(tables[i], tdefPages[i]);
            }

            // Catalog rows: Id is the definition page, Type 1 a table; flag 0x80000002 marks a system table.
            catalog.Add(2, "MSysObjects", (short)1, unchecked((int)0x80000002), null);
            for (int i = 1; i < tables.Count; i++)
                catalog.Add(tdefPages[i], tables[i].Name, (short)1, 0, null);
            dataPages[0] = WriteRows(catalog, 2);

            // Page 1 rows: 0 = global map of all pages, 1 = an empty map shared as every table's
            // free-space map, 2 + i = the pages owned by table i.
            byte[] mapPage = _pages[1];
            InitDataPage(mapPage, 0);
            var all = new List<int>();
            for (int p = 0; p < _pages.Count; p++) all.Add(p);
            AddRow(mapPage, UsageMap(all, 0, Math.Max(59, (_pages.Count + 7) / 8)));
            AddRow(mapPage, UsageMap(new List<int>(), 0, 59));
            for (int i = 0; i < tables.Count; i++)
            {
                int start = dataPages[i].Count > 0 ? dataPages[i][0] : 0;
                AddRow(mapPage, UsageMap(dataPages[i], start, 59));
                WriteTableDefinition(_pages[tdefPages[i]], tables[i], PageRow(1, 2 + i), PageRow(1, 1));
            }

            WriteHeader(_pages[0]);
        }

        int NewPage()
        {
            _pages.Add(new byte[PageSize]);
            return _pages.Count - 1;
        }

        static int PageRow(int page, int row) { return (page << 8) | row; }

        // ---- data pages ----

        static void InitDataPage(byte[] page, int owner)
        {
            page[0] = 0x01;
            page[1] = 0x01;
            Put32(page, 4, owner);
            Put16(page, 12, 0);
            Put16(page, 2, PageSize - RowTable);
        }

        static int FreeSpace(byte[] page) { return BitConverter.ToUInt16(page, 2); }

        /// <summary>Rows grow down from the end of the page; returns the new row's number.</summary>
        static int AddRow(byte[] page, byte[] row)
        {
            int count = BitConverter.ToUInt16(page, 12);
            if (FreeSpace(page) < row.Length + 2)
                throw new InvalidOperationException("row does not fit the page");
            int end = count == 0 ? PageSize : BitConverter.ToUInt16(page, RowTable + 2 * (count - 1));
            int start = end - row.Length;
            Array.Copy(row, 0, page, start, row.Length);
            Put16(page, RowTable + 2 * count, start);
            Put16(page, 12, count + 1);
            Put16(page, 2, start - (RowTable + 2 * (count + 1)));
            return count;
        }

        List<int> WriteRows(JetTable table, int tdefPage)
        {
            var pages = new List<int>();
            int current = -1;
            foreach (object[] values in table.Rows)
            {
                byte[] row = EncodeRow(table, values);
                if (current < 0 || FreeSpace(_pages[current]) < row.Length + 2)
                {
                    current = NewPage();
                    InitDataPage(_pages[current], tdefPage);
                    pages.Add(current);
                }
                AddRow(_pages[current], row);
            }
            return pages;
        }

        /// <summary>
        /// Jet4 row: column count, fixed values, variable values, then (if the table has variable
        /// columns) the end-of-data offset, the variable offsets in reverse order and their count,
        /// and last the null mask (bit set = not null; for Yes/No the value itself).
        /// </summary>
        byte[] EncodeRow(JetTable table, object[] values)
        {
            int count = table.Columns.Count;
            var nullMask = new byte[(count + 7) / 8];
            var fixedPart = new MemoryStream();
            var varParts = new List<byte[]>();

            for (int i = 0; i < count; i++)
            {
                JetColumn col = table.Columns[i];
                object v = values[i];
                if (col.Type == JetType.Boolean)
                {
                    if (v != null && (bool)v) nullMask[i / 8] |= (byte)(1 << (i % 8));
                    continue;
                }
                if (v != null) nullMask[i / 8] |= (byte)(1 << (i % 8));
                byte[] bytes = v == null ? new byte[col.IsFixed ? col.FixedSize : 0] : ValueBytes(table, col, v);
                if (col.IsFixed) fixedPart.Write(bytes, 0, bytes.Length);
                else varParts.Add(bytes);
            }

            var row = new MemoryStream();
            var w = new BinaryWriter(row);
            w.Write((ushort)count);
            w.Write(fixedPart.ToArray());
            if (varParts.Count > 0)
            {
                var offsets = new List<int>();
                foreach (byte[] part in varParts)
                {
                    offsets.Add((int)row.Position);
                    w.Write(part);
                }
                w.Write((ushort)row.Position); // end of data
                for (int i = offsets.Count - 1; i >= 0; i--) w.Write((ushort)offsets[i]);
                w.Write((ushort)varParts.Count);
            }
            w.Write(nullMask);
            byte[] result = row.ToArray();
            if (result.Length > PageSize - RowTable - 2)
                throw new InvalidOperationException(table.Name + ": row too long (" + result.Length + " bytes)");
            return result;
        }

        byte[] ValueBytes(JetTable table, JetColumn col, object v)
        {
            switch (col.Type)
            {
                case JetType.Integer: return BitConverter.GetBytes(Convert.ToInt16(v));
                case JetType.Long: return BitConverter.GetBytes(Convert.ToInt32(v));
                case JetType.Double: return BitConverter.GetBytes(Convert.ToDouble(v));
                case JetType.Text:
                    string s = (string)v;
                    if (s.Length > col.MaxChars)
                        throw new ArgumentException(table.Name + "." + col.Name + ": text longer than " + col.MaxChars);
                    return EncodeText(s, true);
                case JetType.Memo:
                    string m = (string)v;
                    return MemoField(EncodeText(m, m.Length <= CompressMaxChars));
                default:
                    throw new NotSupportedException(table.Name + "." + col.Name + ": only null is supported for " + col.Type);
            }
        }

        /// <summary>
        /// UCS-2, or the compressed form (marker FF FE, then one byte per character) when every
        /// character is in 1..255 and that makes the text shorter.
        /// </summary>
        static byte[] EncodeText(string s, bool mayCompress)
        {
            bool latin = s.Length > 2;
            foreach (char c in s)
                if (c == 0 || c > 255) latin = false;
            if (!mayCompress || !latin)
                return Encoding.Unicode.GetBytes(s);
            var bytes = new byte[s.Length + 2];
            bytes[0] = 0xFF;
            bytes[1] = 0xFE;
            for (int i = 0; i < s.Length; i++) bytes[i + 2] = (byte)s[i];
            return bytes;
        }

        /// <summary>
        /// 12-byte memo header (length with flags in the top byte, LVAL pointer, unused) followed
        /// by the text when it is stored inline (flag 0x80); otherwise the text goes into a chain
        /// of LVAL pages, one row each, whose rows start with the pointer to the next one.
        /// </summary>
        byte[] MemoField(byte[] data)
        {
            var field = new byte[12 + (data.Length <= InlineMemoBytes ? data.Length : 0)];
            if (data.Length <= InlineMemoBytes)
            {
                Put32(field, 0, data.Length | unchecked((int)0x80000000));
                Array.Copy(data, 0, field, 12, data.Length);
                return field;
            }

            int chunk = PageSize - RowTable - 2 - 4;
            int pageCount = (data.Length + chunk - 1) / chunk;
            var lvalPages = new int[pageCount];
            for (int i = 0; i < pageCount; i++) lvalPages[i] = NewPage();
            for (int i = 0; i < pageCount; i++)
            {
                byte[] page = _pages[lvalPages[i]];
                InitDataPage(page, 0);
                Encoding.ASCII.GetBytes("LVAL", 0, 4, page, 4);
                int length = Math.Min(chunk, data.Length - i * chunk);
                var row = new byte[4 + length];
                Put32(row, 0, i + 1 < pageCount ? PageRow(lvalPages[i + 1], 0) : 0);
                Array.Copy(data, i * chunk, row, 4, length);
                AddRow(page, row);
            }
            Put32(field, 0, data.Length);
            Put32(field, 4, PageRow(lvalPages[0], 0));
            return field;
        }

        // ---- usage maps, table definitions, header ----

        /// <summary>Type-0 map: type byte, first page, then one bit per page from there.</summary>
        static byte[] UsageMap(List<int> pages, int start, int bitmapBytes)
        {
            var map = new byte[5 + bitmapBytes];
            Put32(map, 1, start);
            foreach (int p in pages)
            {
                int bit = p - start;
                if (bit < 0 || bit >= bitmapBytes * 8)
                    throw new InvalidOperationException("table spans more pages than one usage map covers (" + MapBits + ")");
                map[5 + bit / 8] |= (byte)(1 << (bit % 8));
            }
            return map;
        }

        static void WriteTableDefinition(byte[] page, JetTable table, int usedMap, int freeMap)
        {
            int varCount = 0;
            foreach (JetColumn c in table.Columns) if (!c.IsFixed) varCount++;

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)0x02);
            w.Write((byte)0x01);
            w.Write((ushort)0);           // free space - 8, patched below
            w.Write(0);                   // next definition page
            w.Write(0);                   // definition length, patched below
            w.Write(0);
            w.Write(table.Rows.Count);
            w.Write(0);                   // next autonumber
            w.Write(new byte[16]);
            w.Write((byte)(table.IsSystem ? 0x53 : 0x4E));
            w.Write((ushort)table.Columns.Count); // max columns
            w.Write((ushort)varCount);
            w.Write((ushort)table.Columns.Count);
            w.Write(0);                   // logical indexes
            w.Write(0);                   // index entries
            w.Write(usedMap);
            w.Write(freeMap);

            int varIndex = 0, fixedOffset = 0;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                JetColumn c = table.Columns[i];
                bool text = c.Type == JetType.Text || c.Type == JetType.Memo;
                w.Write((byte)c.Type);
                w.Write(0);
                w.Write((ushort)i);
                w.Write((ushort)(c.IsFixed ? 0 : varIndex));
                w.Write((ushort)i);
                w.Write((ushort)(text ? 0x409 : 0)); // sort order "General"
                w.Write((ushort)0);
                w.Write((byte)(c.IsFixed ? 0x03 : 0x02)); // fixed length, may be null
                w.Write((byte)(text ? 0x01 : 0x00));      // compressed unicode
                w.Write(0);
                w.Write((ushort)(c.IsFixed ? fixedOffset : 0));
                w.Write((ushort)(c.Type == JetType.Text ? c.MaxChars * 2 : c.Type == JetType.Boolean ? 1 : c.FixedSize));
                if (c.IsFixed) fixedOffset += c.FixedSize;
                else varIndex++;
            }
            foreach (JetColumn c in table.Columns)
            {
                byte[] name = Encoding.Unicode.GetBytes(c.Name);
                w.Write((ushort)name.Length);
                w.Write(name);
            }
            w.Write((ushort)0xFFFF);      // no per-column usage maps

            byte[] def = ms.ToArray();
            if (def.Length > PageSize)
                throw new InvalidOperationException(table.Name + ": definition needs more than one page");
            Array.Copy(def, page, def.Length);
            Put16(page, 2, PageSize - def.Length - 8);
            Put32(page, 8, def.Length - 8);
        }

        /// <summary>Page 0: magic, Jet version 1 (Jet4), and the RC4-encoded region from 0x18.</summary>
        static void WriteHeader(byte[] page)
        {
            page[0] = 0x00;
            page[1] = 0x01;
            Encoding.ASCII.GetBytes("Standard Jet DB", 0, 15, page, 4);
            page[0x14] = 0x01;
            var region = new byte[128];
            Put16(region, 0x3C - 0x18, 1252);   // code page
            Put16(region, 0x6E - 0x18, 0x409);  // sort order
            Rc4(new byte[] { 0xC7, 0xDA, 0x39, 0x6B }, region);
            Array.Copy(region, 0, page, 0x18, region.Length);
        }

        static void Rc4(byte[] key, byte[] data)
        {
            var s = new byte[256];
            for (int i = 0; i < 256; i++) s[i] = (byte)i;
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
            }
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
                data[n] ^= s[(s[i] + s[j]) & 0xFF];
            }
        }

        static void Put16(byte[] b, int at, int v) { b[at] = (byte)v; b[at + 1] = (byte)(v >> 8); }

        static void Put32(byte[] b, int at, int v)
        {
            b[at] = (byte)v; b[at + 1] = (byte)(v >> 8); b[at + 2] = (byte)(v >> 16); b[at + 3] = (byte)(v >> 24);
        }
    }
}
