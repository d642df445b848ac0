using System.Collections.Generic;
using System.IO;

namespace MILEVIA.AppCore
{
    /// <summary>
    /// Reads a .hex.b16 file: a run of records, each a 16-bit little-endian length and then that
    /// many bytes. The records, in order, are the commands sent to the bootloader; the first is the
    /// hardware record and the second the software record.
    /// </summary>
    public class FirmwareEncoderH16
    {
        private readonly BinaryReader reader;

        public FirmwareEncoderH16(BinaryReader reader)
        {
            this.reader = reader;
        }

        public List<byte[]> GetCommands()
        {
            var commands = new List<byte[]>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                int length = reader.ReadUInt16();
                byte[] record = reader.ReadBytes(length);
                if (record.Length < length)
                {
                    throw new EndOfStreamException("Truncated firmware record");
                }
                commands.Add(record);
            }
            return commands;
        }
    }
}
