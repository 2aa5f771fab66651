/*
 * Stand-in for a Modbus RTU device (the slave at the far end of a serial line), which is not
 * here. It keeps its own holding registers and answers a request frame as such a device does:
 * function 3 reads registers, 6 writes one register, 16 writes several, each reply sealed with
 * its own CRC. A frame with a bad CRC or for another address gets no answer (null); another
 * function code, a bad length or registers it does not have get an exception reply.
 */
namespace ModbusDevice
{
    public class RtuDevice
    {
        private readonly byte _address;

        /// <summary>The holding registers, as the device keeps them (one 16-bit value each).</summary>
        public readonly ushort[] Registers;

        public RtuDevice(byte address, int registerCount)
        {
            _address = address;
            Registers = new ushort[registerCount];
        }

        /// <summary>Answers one request frame; null when the device stays silent.</summary>
        public byte[] Answer(byte[] request)
        {
            if (request == null || request.Length < 4 || request[0] != _address)
            {
                return null;
            }
            int crcAt = request.Length - 2;
            if (Crc(request, crcAt) != (request[crcAt] | request[crcAt + 1] << 8))
            {
                return null;
            }
            byte function = request[1];
            if (function != 3 && function != 6 && function != 16)
            {
                return Refuse(function, 1);
            }
            if (request.Length < 8)
            {
                return Refuse(function, 3);
            }
            int start = request[2] << 8 | request[3];
            int value = request[4] << 8 | request[5];
            int count = function == 6 ? 1 : value;
            if (function == 3 && (request.Length != 8 || count < 1 || count > 125) ||
                function == 6 && request.Length != 8 ||
                function == 16 && (count < 1 || request[6] != count * 2 || request.Length != 9 + count * 2))
            {
                return Refuse(function, 3);
            }
            if (start + count > Registers.Length)
            {
                return Refuse(function, 2);
            }
            byte[] reply;
            if (function == 3)
            {
                reply = new byte[5 + count * 2];
                reply[2] = (byte)(count * 2);
                for (int i = 0; i < count; i++)
                {
                    reply[3 + i * 2] = (byte)(Registers[start + i] >> 8);
                    reply[4 + i * 2] = (byte)Registers[start + i];
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    int at = function == 6 ? 4 : 7 + i * 2;
                    Registers[start + i] = (ushort)(request[at] << 8 | request[at + 1]);
                }
                // Both writes answer with the first six bytes of the request.
                reply = new byte[8];
                System.Array.Copy(request, reply, 6);
            }
            reply[0] = _address;
            reply[1] = function;
            return Seal(reply);
        }

        private byte[] Refuse(byte function, byte code)
        {
            return Seal(new byte[] { _address, (byte)(function | 0x80), code, 0, 0 });
        }

        /// <summary>Writes the CRC of the frame into its last two bytes, low byte first.</summary>
        private static byte[] Seal(byte[] frame)
        {
            int crc = Crc(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>CRC-16 of a Modbus RTU frame: start 0xFFFF, reflected polynomial 0xA001.</summary>
        private static int Crc(byte[] frame, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= frame[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }
    }
}
