// Stand-in helper (not product code): small sample files for the catalogues: JPEG images (logos,
// textures) and minimal 3D Studio (.3ds) box models.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace SampleCatalogs
{
    static class SampleFiles
    {
        /// <summary>A JPEG with a background colour and diagonal stripes of a second colour.</summary>
        public static void Jpeg(string path, int width, int height, Color background, Color stripes)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bitmap))
            using (var pen = new Pen(stripes, 6))
            {
                g.Clear(background);
                for (int x = -height; x < width; x += 16)
                    g.DrawLine(pen, x, height, x + height, 0);
                g.DrawRectangle(pen, 0, 0, width - 1, height - 1);
                bitmap.Save(path, ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// A 3DS file holding one named box mesh: main chunk 0x4D4D with version 0x0002 and editor
        /// 0x3D3D, which holds object 0x4000 (name), mesh 0x4100, vertices 0x4110 and faces 0x4120.
        /// </summary>
        public static void Box3ds(string path, string objectName, float w, float h, float d)
        {
            var vertices = new MemoryStream();
            var vw = new BinaryWriter(vertices);
            vw.Write((ushort)8);
            foreach (float y in new[] { 0f, h })
                foreach (float[] xz in new[] { new[] { 0f, 0f }, new[] { w, 0f }, new[] { w, d }, new[] { 0f, d } })
                {
                    vw.Write(xz[0]);
                    vw.Write(xz[1]); // 3DS is z-up: x, y on the floor, z the height
                    vw.Write(y);
                }

            ushort[] faces = { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4,
                               1, 2, 6, 1, 6, 5, 2, 3, 7, 2, 7, 6, 3, 0, 4, 3, 4, 7 };
            var faceList = new MemoryStream();
            var fw = new BinaryWriter(faceList);
            fw.Write((ushort)(faces.Length / 3));
            for (int i = 0; i < faces.Length; i += 3)
            {
                fw.Write(faces[i]);
                fw.Write(faces[i + 1]);
                fw.Write(faces[i + 2]);
                fw.Write((ushort)7); // edge visibility flags
            }

            byte[] mesh = Chunk(0x4100, Chunk(0x4110, vertices.ToArray()), Chunk(0x4120, faceList.ToArray()));
            byte[] name = Encoding.ASCII.GetBytes(objectName + "\0");
            byte[] editor = Chunk(0x3D3D, Chunk(0x3D3E, Int(3)), Chunk(0x4000, name, mesh));
            File.WriteAllBytes(path, Chunk(0x4D4D, Chunk(0x0002, Int(3)), editor));
        }

        static byte[] Int(int v) { return System.BitConverter.GetBytes(v); }

        /// <summary>Chunk: id (2 bytes), total length including this 6-byte header (4 bytes), content.</summary>
        static byte[] Chunk(ushort id, params byte[][] parts)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            int length = 6;
            foreach (byte[] p in parts) length += p.Length;
            w.Write(id);
            w.Write(length);
            foreach (byte[] p in parts) w.Write(p);
            return ms.ToArray();
        }
    }
}
