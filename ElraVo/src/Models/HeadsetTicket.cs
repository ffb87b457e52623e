/*
 * Converts a 16-byte ticket between four unsigned 32-bit fields and raw bytes, each field at its
 * own 4-byte offset in BitConverter's host byte order. The byte[] constructor reads a ticket,
 * GetBytes writes one, and UpdateChecksum sets Checksum to the CRC-32 of the first 12 bytes, so it
 * has to run after the other fields change and before GetBytes.
 */
using System;
using Force.Crc32;
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class HeadsetTicket
    {
        [JsonProperty("user_id")]
        public UInt32 UserId = 0;

        [JsonProperty("sequence_number")]
        public UInt32 SequenceNumber = 0;

        [JsonProperty("time")]
        public UInt32 Time = 0;

        [JsonProperty("checksum")]
        public UInt32 Checksum = 0;

        public HeadsetTicket()
        {
        }

        /// <summary>
        /// Reads offsets 0, 4 and 8; Checksum is read only when the array is exactly 16 bytes, so a
        /// 12-byte array leaves it 0.
        /// </summary>
        public HeadsetTicket(byte[]? bytes)
        {
            UserId = BitConverter.ToUInt32(bytes, 0); ;
            SequenceNumber = BitConverter.ToUInt32(bytes, 4);
            Time = BitConverter.ToUInt32(bytes, 8);

            if (bytes.Length == 16)
            {
                Checksum = BitConverter.ToUInt32(bytes, 12);
            }
        }

        public byte[] GetBytes()
        {
            byte[] bytes = new byte[16];

            Array.Copy(BitConverter.GetBytes(UserId), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(SequenceNumber), 0, bytes, 4, 4);
            Array.Copy(BitConverter.GetBytes(Time), 0, bytes, 8, 4);
            Array.Copy(BitConverter.GetBytes(Checksum), 0, bytes, 12, 4);

            return bytes;
        }

        public override string ToString()
        {
            return $"[HeadsetTicket] UserId: {UserId}, SeqNumber: {SequenceNumber}, Time: {Time}, Checksum: {Checksum}";
        }

        public void UpdateChecksum()
        {
            byte[] checksumBytes = new byte[12];

            Array.Copy(BitConverter.GetBytes(UserId), 0, checksumBytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(SequenceNumber), 0, checksumBytes, 4, 4);
            Array.Copy(BitConverter.GetBytes(Time), 0, checksumBytes, 8, 4);

            Checksum = Crc32Algorithm.Compute(checksumBytes);
        }
    }
}
