namespace UsbLibrary
{
	#region using

	using System;

	#endregion

	/// <summary>
	/// Reportクラス
	/// </summary>
	internal abstract class Report
	{
		/// <summary>
		/// The buffer and its length are set together by SetBuffer.
		/// </summary>
		byte[] m_arrBuffer;
		int m_nLength;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="oDev">誰のHIDレポートなのか</param>
		internal	Report( HIDDevice oDev ) {
		}

		/// <summary>
		/// Reportバッファを初期化する
		/// </summary>
		/// <param name="arrBytes">成型したReportバイト</param>
		protected void SetBuffer( byte[] arrBytes ) {
			m_arrBuffer = arrBytes;
			// The length is captured here only; assigning Buffer directly leaves BufferLength at
			// the length of the array last given to SetBuffer.
			m_nLength = m_arrBuffer.Length;
		}

		/// <summary>
		/// Report
		/// </summary>
		internal byte[] Buffer {
			get { return m_arrBuffer; }
            set { m_arrBuffer = value; }
		}

		/// <summary>
		/// Reportの長さ
		/// </summary>
		internal int BufferLength {
			get {return m_nLength;}
		}
	}


	/// <summary>
	/// Output Reportクラス
	/// </summary>
	internal abstract class OutputReport : Report
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="oDev">誰のHIDレポートなのか</param>
		internal OutputReport(HIDDevice oDev) : base(oDev) {
			// Output reports are always sized to the device's output report length.
			SetBuffer(new byte[oDev.OutputReportLength]);
		}
	}


    /// <summary>
    /// カスタムデータを送信するReport
    /// </summary>
    internal class SpecifiedOutputReport : OutputReport
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="oDev">誰のReportか</param>
        public SpecifiedOutputReport(HIDDevice oDev) : base(oDev) { }

        /// <summary>
        /// データを送信する
        /// </summary>
        internal bool SendData(byte[] data)
        {
            // Layout: byte 0 is 0, byte 1 holds the full data length, and the payload starts at
            // byte 2. For a 10-byte report and 12 bytes of data, 8 bytes are copied and byte 1
            // still reads 12.
            byte[] buf = this.Buffer;
            int count = (buf.Length - 2 > data.Length ? data.Length : buf.Length - 2);
            buf[0] = 0;
            buf[1] = (byte) data.Length;
            for (int i = 0; i < count; i++)
            {
                buf[i + 2] = data[i];
            }
            // False means the payload did not fit and was truncated.
            if (buf.Length - 2 < data.Length) return false;
            return true;
        }
	}
}
