/*
 * Reports the executing assembly's version and computes a checksum by adding each byte's inverted
 * low eight bits, then inverting the sum.
 */
using System;
using System.Reflection;

namespace GarnoBex
{
    public class ElreTra
    {
        public string GetLibraryVersion() { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }

        public int CalculateCRC(byte[] data,int len)
        {
            int i;
            int crc = 0;

            // A len above data.Length throws IndexOutOfRangeException; for example, {0x01} adds
            // 254, and the final inversion returns -255.
            for (i = 0; i < len; i++)
                crc = crc + (~data[i] & 0xff);

            crc = ~crc;

            return (crc);
        }
    }
}
