using System;
using System.IO;

namespace TelbeLia.Utilities
{
    /// <summary>
    /// CRC-32 (IEEE 802.3) checksums, the ones the FTP agents compute while reading a file.
    /// </summary>
    public static class CRCTool
    {
        private static readonly uint[] m_table = MakeTable();

        // Continues the checksum crc over count more bytes; start with 0.
        public static uint Update(uint crc, byte[] buffer, int count)
        {
            uint value = ~crc;
            for (int i = 0; i < count; i++)
                value = m_table[(value ^ buffer[i]) & 0xFF] ^ (value >> 8);
            return ~value;
        }

        // The file's checksum in hex, or a text holding the ERROR text when it cannot be read.
        public static string GetDefaultCRCStrEx(string path)
        {
            try
            {
                return FileChecksum(path).ToString("X8");
            }
            catch (Exception e)
            {
                return Album_FTP_Uploader.LocalLanguage.ERROR.ToLangString() + ": " + e.Message;
            }
        }

        public static uint FileChecksum(string path)
        {
            uint crc = 0;
            byte[] buffer = new byte[65536];
            using (FileStream file = File.OpenRead(path))
            {
                int read;
                while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                    crc = Update(crc, buffer, read);
            }
            return crc;
        }

        private static uint[] MakeTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint value = i;
                for (int bit = 0; bit < 8; bit++)
                    value = (value & 1) != 0 ? 0xEDB88320 ^ (value >> 1) : value >> 1;
                table[i] = value;
            }
            return table;
        }
    }
}
