/*
 * Builds a one-sheet BIFF8 workbook in memory and packs it into a compound file. Callers first
 * register styles with Stil and sizes with SetColWidth or SetRowHeight, then add cells with Write.
 * Save or ToBytes then serialises everything. The shared lists of fonts, XF records and strings
 * are indexed by position, so the indices that Stil and Write hand out stay valid only because
 * entries are only ever appended. ToBytes writes the globals stream, the sheet stream and the OLE
 * wrapper in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ErpRecete {
  // Tek sayfalık .XLS (BIFF8) yazıcı; çalışma kitabı OLE2/CFB dosyasına sarılır.
  internal class XlsYazici {
    /// <summary>
    /// Pending cell. V is null for a blank cell, an int index into sst for text, or a double for a
    /// number.
    /// </summary>
    private class Hucre {
      public int R, C, Xf;
      public Object V;
    }

    private readonly String sheetName;
    /// <summary>
    /// Written as the PALETTE record. SetColour overwrites entry index-8, so colour index 8 maps to
    /// slot 0.
    /// </summary>
    private readonly int[] palette = {
      0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF,
      0x00FFFF, 0x800000, 0x008000, 0x000080, 0x808000, 0x800080, 0x008080,
      0xC0C0C0, 0x808080, 0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066,
      0xFF8080, 0x0066CC, 0xCCCCFF, 0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF,
      0x800080, 0x800000, 0x008080, 0x0000FF, 0x00CCFF, 0xCCFFFF, 0xCCFFCC,
      0xFFFF99, 0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99, 0x3366FF, 0x33CCCC,
      0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696, 0x003366,
      0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333,
    };

    private readonly SortedDictionary<int, int> colWidths = new SortedDictionary<int, int>();
    private readonly SortedDictionary<int, int> rowHeights = new SortedDictionary<int, int>();
    private readonly List<Hucre> cells = new List<Hucre>();
    /// <summary>
    /// Unique strings in first-seen order. sstIndex maps each string to its position, and sstTotal
    /// counts every text cell, duplicates included, as the SST header needs.
    /// </summary>
    private readonly List<String> sst = new List<String>();
    private readonly Dictionary<String, int> sstIndex = new Dictionary<String, int>(
      StringComparer.Ordinal);
    private int sstTotal;

    /// <summary>
    /// fontCache and xfCache map a style key to a record index, so an identical Stil request reuses
    /// the record already created.
    /// </summary>
    private readonly List<byte[]> fonts = new List<byte[]>();
    private readonly Dictionary<String, int> fontCache = new Dictionary<String, int>();
    private readonly List<byte[]> xfs = new List<byte[]>();
    private readonly Dictionary<String, int> xfCache = new Dictionary<String, int>();

    public XlsYazici(String sheetName) {
      this.sheetName = sheetName;
      // Varsayılan yazı tipleri (0-3; BIFF8'de 4 numara atlanır).
      for (int i = 0; i < 4; i++)
        fonts.Add(FontRec("Arial", 200, false, 0x7FFF));
      // The first 15 XFs are style records. The 16th, index 15, is the default cell XF, so indices
      // that Stil returns start at 16.
      for (int i = 0; i < 15; i++)
        xfs.Add(XfRec(0, 0xFFF5, 0x20, (byte)(i == 0 ? 0 : 0xF4), 0, 0, 0x20C0));
      xfs.Add(XfRec(0, 0x0001, 0x20, 0, 0, 0, 0x20C0));
    }

    public void SetColour(int index, int r, int g, int b) {
      palette[index - 8] = (r << 16) | (g << 8) | b;
    }

    public void SetColWidth(int col, int width) { colWidths[col] = width; }
    public void SetRowHeight(int row, int twips) { rowHeights[row] = twips; }

    /// <summary>
    /// Returns an XF index for Write. The key covers every parameter, so repeated calls with the
    /// same arguments add nothing.
    /// </summary>
    public int Stil(int bg, int fg, bool bold, bool center, int size, bool wrap) {
      String key = bg + "|" + fg + "|" + bold + "|" + center + "|" + size + "|" + wrap;
      int hit;
      if (xfCache.TryGetValue(key, out hit)) return hit;
      String ck = fg + "|" + bold + "|" + size;
      int f;
      if (!fontCache.TryGetValue(ck, out f)) {
        fonts.Add(FontRec("Calibri", size * 20, bold, fg));
        // The count after appending is used as the index: the first custom font is at list
        // position 4, but because BIFF8 skips font index 4 it is addressed as 5.
        f = fonts.Count;
        fontCache[ck] = f;
      }
      int align = (center ? 2 : 1) | (wrap ? 8 : 0) | 16;   // + VALIGN_CENTER
      uint border1 = 0x20401111, border2 = 0x04002040;      // ince kenarlıklar
      const int noRight = 0x2080;
      // Bold styles drop the thin borders and keep the alignment.
      if (bold) { border1 = 0; border2 = 0x04000000; }
      xfs.Add(XfRec(f, 1, align, 0x7C, border1, border2, bg | noRight));
      // The new XF is last in the list, so its index is Count-1.
      int x = xfs.Count - 1;
      xfCache[key] = x;
      return x;
    }

    /// <summary>
    /// Cells are kept in call order. Writing the same row and column twice emits two records.
    /// </summary>
    public void Write(int row, int col, Object value, int xf) {
      Hucre c = new Hucre();
      c.R = row; c.C = col; c.Xf = xf;
      String text = value as String;
      // A null value or an empty string becomes a BLANK record that still carries the style.
      if (value == null || (text != null && text.Length == 0)) {
        c.V = null;   // boş hücre
      } else if (text != null) {
        int i;
        if (!sstIndex.TryGetValue(text, out i)) {
          i = sst.Count; sst.Add(text); sstIndex[text] = i;
        }
        sstTotal++;
        c.V = i;
      } else {
        // Every non-string value becomes a double. A boxed int in V is therefore always a string
        // index, which ToBytes uses to pick LABELSST. Values with no numeric conversion throw
        // here.
        c.V = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      }
      cells.Add(c);
    }

    public void Save(String path) { File.WriteAllBytes(path, ToBytes()); }

    public byte[] ToBytes() {
      MemoryStream g = new MemoryStream();

      // Çalışma kitabı genel kayıtları
      Rec(g, 0x0809, Bof(0x0005));
      Rec(g, 0x0042, U16(1200));                 // CODEPAGE UTF-16LE
      Rec(g, 0x003D, Cat(U16(0), U16(0), U16(0x4000), U16(0x2000),
                         U16(56), U16(0), U16(0), U16(1), U16(600)));   // WINDOW1
      Rec(g, 0x0022, U16(0));                    // 1904 = false
      foreach (byte[] font in fonts) Rec(g, 0x0031, font);
      foreach (byte[] xf in xfs) Rec(g, 0x00E0, xf);
      { MemoryStream pal = new MemoryStream();
        W16(pal, 56); foreach (int x in palette) { pal.WriteByte((byte)(x >> 16)); pal.WriteByte((byte)(x >> 8)); pal.WriteByte((byte)x); pal.WriteByte(0); }
        Rec(g, 0x0092, pal.ToArray()); }
      Rec(g, 0x0293, new byte[] { 0, 0x80, 0, 0xFF });   // STYLE: Normal
      // Skips the 4-byte record header, so the position lands on BOUNDSHEET's leading U32 stream
      // offset, written as 0 for now.
      long sheetPosAt = g.Position + 4;
      Rec(g, 0x0085, Cat(U32(0), new byte[2],
                         new byte[] { (byte)sheetName.Length, 1 },
                         Encoding.Unicode.GetBytes(sheetName)));   // BOUNDSHEET
      WriteSst(g);
      Rec(g, 0x000A, new byte[0]);
      // The sheet stream directly follows the globals, so the final globals length is the sheet
      // offset patched into BOUNDSHEET.
      byte[] globals = g.ToArray();
      // BOUNDSHEET: sayfa akışının başlangıç konumu
      Array.Copy(U32((uint)globals.Length), 0L, globals, sheetPosAt, 4L);

      // Sayfa kayıtları
      MemoryStream sheet = new MemoryStream();
      Rec(sheet, 0x0809, Bof(0x0010));
      foreach (KeyValuePair<int, int> w in colWidths)
        Rec(sheet, 0x007D, Cat(U16(w.Key), U16(w.Key), U16(w.Value), U16(0x000F), U16(0), U16(0)));   // COLINFO

      // Collects the first and last column per row for ROW records, plus the overall extent for
      // DIMENSIONS. With no cells, both stay -1 and DIMENSIONS records 0 rows and 0 columns.
      int maxRow = -1, maxCol = -1;
      SortedDictionary<int, int[]> rows = new SortedDictionary<int, int[]>();
      foreach (Hucre c in cells) {
        if (c.R > maxRow) maxRow = c.R;
        if (c.C > maxCol) maxCol = c.C;
        int[] span;
        if (!rows.TryGetValue(c.R, out span)) {
          rows[c.R] = new int[] { c.C, c.C };
        } else {
          if (c.C < span[0]) span[0] = c.C;
          if (c.C > span[1]) span[1] = c.C;
        }
      }
      // A row that only has a height gets span {0,-1}, which writes first and last+1 column as 0
      // and 0, an empty row that still carries its height.
      foreach (int r in rowHeights.Keys) {
        if (!rows.ContainsKey(r)) {
          rows[r] = new int[] { 0, -1 };
          if (r > maxRow) maxRow = r;
        }
      }
      Rec(sheet, 0x0200, Cat(U32(0), U32((uint)(maxRow + 1)), U16(0), U16(maxCol + 1), U16(0)));   // DIMENSIONS
      foreach (KeyValuePair<int, int[]> row in rows) {
        int h;
        // Rows without SetRowHeight get 0x80FF as the height field.
        int height = rowHeights.TryGetValue(row.Key, out h) ? h : 0x80FF;
        Rec(sheet, 0x0208, Cat(U16(row.Key), U16(row.Value[0]), U16(row.Value[1] + 1), U16(height),
                               U16(0), U16(0), U32(0x000F0100)));   // ROW
      }
      foreach (Hucre c in cells) {
        byte[] head = Cat(U16(c.R), U16(c.C), U16(c.Xf));
        if (c.V == null) Rec(sheet, 0x0201, head);                                  // BLANK
        else if (c.V is int) Rec(sheet, 0x00FD, Cat(head, U32((uint)(int)c.V)));   // LABELSST
        else Rec(sheet, 0x0203, Cat(head, BitConverter.GetBytes((double)c.V)));     // NUMBER
      }
      Rec(sheet, 0x023E, Cat(U16(0x06B6), U16(0), U16(0), U32(0x40), U16(0), U16(0), U32(0)));   // WINDOW2
      Rec(sheet, 0x000A, new byte[0]);

      // The workbook bytes are globals followed by the sheet, wrapped as a single stream.
      return Ole(Cat(globals, sheet.ToArray()));
    }

    // SST; 8224 baytı aşan kısım CONTINUE kayıtlarına bölünür.
    private void WriteSst(MemoryStream g) {
      // Starts as SST. Every later record is a CONTINUE, because no record may exceed 8224 data
      // bytes.
      int id = 0x00FC;
      MemoryStream rec = new MemoryStream();
      W32(rec, (uint)sstTotal); W32(rec, (uint)sst.Count);
      foreach (String s in sst) {
        // A string's 3-byte header and its first character (2 bytes) must fit, otherwise a new
        // record starts before the string.
        if (8224 - rec.Length < 3 + (s.Length > 0 ? 2 : 0)) {
          Rec(g, id, rec.ToArray()); id = 0x003C; rec = new MemoryStream();
        }
        W16(rec, s.Length);
        rec.WriteByte(1);
        int i = 0;
        while (i < s.Length) {
          // Characters are 2 bytes. For example, 5 bytes left and 10 characters to write gives
          // part = 2; after writing, 1 byte is left, so part becomes 0 and a CONTINUE is opened.
          int part = Math.Min(s.Length - i, (int)(8224 - rec.Length) / 2);
          if (part == 0) {
            Rec(g, id, rec.ToArray()); id = 0x003C; rec = new MemoryStream();
            // Each CONTINUE that resumes a string starts by repeating the option byte, 1 for
            // UTF-16.
            rec.WriteByte(1);
          } else {
            byte[] chars = Encoding.Unicode.GetBytes(s.Substring(i, part));
            rec.Write(chars, 0, chars.Length); i += part;
          }
        }
      }
      Rec(g, id, rec.ToArray());
    }

    private static byte[] Bof(int type) {
      return Cat(U16(0x0600), U16(type), U16(0x0DBB), U16(0x07CC), U32(0), U32(0x0006));
    }

    private static byte[] FontRec(String name, int height, bool bold, int colour) {
      return Cat(U16(height),
                 U16(bold ? 1 : 0),
                 U16(colour),
                 U16(bold ? 700 : 400),
                 U16(0),               // super/subscript yok
                 new byte[] { 0, 0, 1, 0, (byte)name.Length, 1 },  // underline=0, family=0, charset=1, ad UTF-16
                 Encoding.Unicode.GetBytes(name));
    }

    private static byte[] XfRec(int font, int typeProt, int align, byte used, uint border1, uint border2, int pattern) {
      return Cat(U16(font), U16(0), U16(typeProt),
                 new byte[] { (byte)align, 0, 0, used },  // text align, rotation, indent=0
                 U32(border1), U32(border2),
                 U16(pattern));
    }

    /// <summary>
    /// Frames a BIFF record as id, length and data. Anything over 8224 bytes throws rather than
    /// being split, which is why WriteSst splits on its own.
    /// </summary>
    private static void Rec(Stream s, int id, byte[] data) {
      if (data.Length > 8224) throw new InvalidOperationException("BIFF kaydı çok uzun: 0x" + id.ToString("X4"));
      W16(s, id); W16(s, data.Length); s.Write(data, 0, data.Length);
    }
    private static void W16(Stream s, int v) { s.WriteByte((byte)v); s.WriteByte((byte)(v >> 8)); }
    private static void W32(Stream s, uint v) { s.WriteByte((byte)v); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 24)); }
    private static byte[] U16(int v) { return new byte[] { (byte)v, (byte)(v >> 8) }; }
    private static byte[] U32(uint v) { return new byte[] { (byte)v, (byte)(v >> 8), (byte)(v >> 16), (byte)(v >> 24) }; }
    private static byte[] Cat(params byte[][] parts) {
      int n = 0; foreach (byte[] p in parts) n += p.Length;
      byte[] a = new byte[n]; int at = 0;
      foreach (byte[] p in parts) { Array.Copy(p, 0, a, at, p.Length); at += p.Length; }
      return a;
    }

    // Çalışma kitabını "Workbook" akışı olarak OLE2/CFB dosyasına sarar.
    private static byte[] Ole(byte[] workbook) {
      // Rounded up to whole 512-byte sectors and at least 4096 bytes, the mini-stream cutoff
      // written below, so the stream always lives in regular sectors. For example, 10000 bytes
      // gives 10240 bytes and 20 sectors.
      int streamLen = Math.Max(4096, ((workbook.Length + 511) / 512) * 512);
      int dataSectors = streamLen / 512;
      // Each FAT sector maps 128 sectors and must also cover the directory sector and the FAT
      // sectors themselves. For 20 data sectors, 1 FAT sector covers 22.
      int fatSectors = 1;
      while (fatSectors * 128 < dataSectors + 1 + fatSectors) fatSectors++;
      // The header's DIFAT array has 109 slots, which is the most FAT sectors this writer can
      // list.
      if (fatSectors > 109) throw new InvalidOperationException("Dosya bu yazıcı için çok büyük.");

      MemoryStream o = new MemoryStream();
      byte[] sig = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
      o.Write(sig, 0, 8);
      o.Write(new byte[16], 0, 16);   // CLSID
      W16(o, 0x003E); W16(o, 0x0003); W16(o, 0xFFFE);   // sürüm, bayt sırası
      W16(o, 9); W16(o, 6);                             // sektör boyları
      o.Write(new byte[6], 0, 6);
      // The directory sector comes right after the data, at sector number dataSectors.
      W32(o, 0); W32(o, (uint)fatSectors); W32(o, (uint)dataSectors);
      W32(o, 0);
      W32(o, 4096);    // mini akış sınırı
      W32(o, 0xFFFFFFFE); W32(o, 0); W32(o, 0xFFFFFFFE); W32(o, 0);   // mini-FAT, DIFAT
      // FAT sectors follow the directory sector. The remaining DIFAT slots are marked unused.
      for (int i = 0; i < 109; i++) W32(o, i < fatSectors ? (uint)(dataSectors + 1 + i) : 0xFFFFFFFF);

      o.Write(workbook, 0, workbook.Length);
      // The stream is zero-padded to its full sector count.
      o.Write(new byte[streamLen - workbook.Length], 0, streamLen - workbook.Length);

      // Four 128-byte entries fill one 512-byte directory sector. The root's child 1 points at the
      // Workbook entry, and the root has no mini stream.
      DirEntry(o, "Root Entry", 5, 1, 0xFFFFFFFE, 0);
      DirEntry(o, "Workbook", 2, 0xFFFFFFFF, 0, (uint)streamLen);
      DirEntry(o, "", 0, 0xFFFFFFFF, 0, 0); DirEntry(o, "", 0, 0xFFFFFFFF, 0, 0);

      // The FAT covers, in order: the workbook chain, its end marker, the directory sector, the
      // FAT's own sectors, and free slots up to a full FAT sector.
      for (int i = 0; i < fatSectors * 128; i++) {
        uint v;
        if (i < dataSectors - 1) v = (uint)(i + 1);        // akış zinciri
        else if (i == dataSectors - 1 || i == dataSectors) v = 0xFFFFFFFE;   // zincir sonu / dizin
        else if (i <= dataSectors + fatSectors) v = 0xFFFFFFFD;   // FAT sektörleri
        else v = 0xFFFFFFFF;   // boş
        W32(o, v);
      }
      return o.ToArray();
    }

    /// <summary>
    /// Writes one 128-byte directory entry with no siblings and zeroed CLSID, state and timestamps.
    /// </summary>
    private static void DirEntry(Stream o, String name, int type, uint child, uint start, uint size) {
      byte[] nm = new byte[64];
      byte[] u = Encoding.Unicode.GetBytes(name);
      Array.Copy(u, nm, u.Length);
      o.Write(nm, 0, 64);
      // The name length counts the UTF-16 terminator, for example "Workbook" gives 18. Unused
      // entries use 0.
      W16(o, name.Length == 0 ? 0 : u.Length + 2);
      o.WriteByte((byte)type); o.WriteByte(1);
      W32(o, 0xFFFFFFFF); W32(o, 0xFFFFFFFF); W32(o, child);
      o.Write(new byte[36], 0, 36);
      W32(o, start); W32(o, size); W32(o, 0);
    }
  }
}
