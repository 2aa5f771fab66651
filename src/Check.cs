/*
 * Computes one-byte and 16-bit checksums over the first len bytes of a buffer: an additive sum,
 * XOR, CRC16 (start 0xFFFF, reflected polynomial 0xA001), LRC and a two's-complement sum. Each
 * method clamps the count to the array length and keeps no shared state.
 */
namespace PowerMonitor
{
	/// <summary>
	/// 校正和校验的处理函数
	/// </summary>
	public sealed class Check
	{
		#region byte[] => 校验算法

		/// <summary>
		/// 和校验
		/// </summary>
		public static byte CheckSum(byte[] buf,int len)
		{
			int sum = 0;
			int len1 = len;
			if(buf.Length < len) len1 = buf.Length;
			for(int i=0;i<len1;i++)
			{
				sum = sum + buf[i];
			}
			// Keeps only the low byte; bytes 0xFF and 0x02 sum to 257, giving 1.
			sum %= 256;

			return (byte)sum;
		}

		/// <summary>
		/// 异或CRC校验
		/// </summary>
		public static byte CheckXOR(byte[] strData, int len)
		{
			byte chXOR = 0;
			int len1 = len;
			if(strData.Length < len) len1 = strData.Length;
			for(int i=0;i<len1;i++)
			{
				chXOR^=strData[i];
			}
			return chXOR;
		}

		/// <summary>
		/// CRC16校验
		/// </summary>
		/// <param name="buf">校验的数组</param>
		/// <param name="leng">数组的大小</param>
		public static ushort CheckCRC16(byte[] buf,int leng)
		{
			ushort crcReg = 0xFFFF;
			int len1 = leng;
			if(buf.Length < leng) len1 = buf.Length;
			for(int i=0;i<len1;i++)
			{
				crcReg = (ushort)(crcReg ^ buf[i]);
				for(int j = 0;j < 8; j++)
				{
					// Low bit set means shift right and XOR 0xA001, processing each byte
					// least-significant bit first.
					if((crcReg & 0x01) == 1)
					{
						crcReg = (ushort)((crcReg >> 1) ^ 0xa001);
					}
					else
					{
						crcReg = (ushort)(crcReg >> 1);
					}
				}
			}
			return crcReg;
		}

		/// <summary>
		/// LRC校验
		/// </summary>
		public static byte CheckLRC(byte[] auchMsg,int Len)
		{
			int i = Len;							
			int len1 = Len;
			int p = 0;
			byte uchLRC = 0;
			if(auchMsg.Length < Len) 
			{
				len1 = auchMsg.Length;
				i = len1;
			}
			while(i-- > 0)
			{
				uchLRC += auchMsg[p++];
			}

			// Negation yields the two's complement, so the summed bytes plus this result wrap to
			// zero; a sum of 0x05 gives 0xFB.
			return (byte)(-uchLRC);
		}

		#region 暂时没有用
		/// <summary>
		/// 4-20mA的累计校验和（补码和）：满足取模256后为零C
		/// 计算方法：把8位二进制数据相加，丢弃溢出部分，而且使偏移编码扣除一个偏移量。
		/// </summary>
		/// <param name="len">校验数的偏移量</param>
		public static byte CheckNSum(byte[] buf,int len)
		{
			int sum = 0;
			int len1 = len;
			if(buf.Length < len) len1 = buf.Length;
			for(int i=0;i<len1;i++)
			{
				sum = sum + buf[i];
			}

			// The sum is not reduced first, but the cast keeps the low byte: a sum of 300 gives
			// -44, which becomes 0xD4.
			sum = 256 - sum;
			return (byte)sum;
		}
		#endregion

		#endregion

	}
}
