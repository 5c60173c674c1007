using System;
using System.IO;
using System.Text.RegularExpressions;

namespace BelroLia.UI.Communications.Serial.UsbSerial
{
    /// <summary>
    /// The 16-bit CRC of the unit controllers (polynomial 0xA001 reflected, start 0xFFFF). A message
    /// ends in a two-byte CRC slot, low byte first, so the CRC covers every byte before the last
    /// two: serial frames and firmware images (UV 1.05 and later) both carry it that way.
    /// </summary>
    public class CRCCheck
    {
        public ushort GetMessageCRC(byte[] message)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < message.Length - 2; i++)
            {
                crc ^= message[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// True for a unit ventilator image whose file name holds version 1.05 or later, e.g.
        /// "UV_01.05.00.bin"; a name without "UV" or without a version gives false.
        /// </summary>
        public bool IsUV1_05OrLaterVersion(string filePath)
        {
            string name = Path.GetFileName(filePath ?? "");
            Match version = Regex.Match(name, @"(\d+)\.(\d+)");
            if (name.IndexOf("UV", StringComparison.OrdinalIgnoreCase) < 0 || !version.Success)
            {
                return false;
            }
            int major = int.Parse(version.Groups[1].Value);
            int minor = int.Parse(version.Groups[2].Value);
            return major > 1 || (major == 1 && minor >= 5);
        }
    }
}
