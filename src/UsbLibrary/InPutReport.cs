namespace UsbLibrary
{
	#region using

	using System;

	#endregion

	/// <summary>
	/// Input Reportクラス
	/// </summary>
	internal abstract class InputReport : Report
	{
		/// <summary>
		/// 受信データを加工する
		/// </summary>
        internal abstract void ProcessData();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="oDev">誰のHIDレポートなのか</param>
		internal InputReport(HIDDevice oDev) : base(oDev) {
		}

		/// <summary>
		/// データを追加する
		/// </summary>
		/// <param name="arrData">Input Report data</param>
		internal void SetData(byte[] arrData) {
			// The buffer is stored before ProcessData so the override sees the new report.
			SetBuffer(arrData);
			ProcessData();
		}
	}

    /// <summary>
    /// カスタムデータを受信するReport
    /// </summary>
    internal class SpecifiedInputReport : InputReport
    {
        byte[] arrData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="oDev">誰のReportか</param>
        internal SpecifiedInputReport(HIDDevice oDev)
            : base(oDev)
        {
        }

        /// <summary>
        /// 受信Reportを加工する
        /// </summary>
        internal override void ProcessData()
        {
            // Keeps a reference to the received array, not a copy.
            arrData = this.Buffer;
        }

        /// <summary>
        /// Recieve data from device.
        /// </summary>
        internal byte[] Data
        {
            get
            {
                // Byte 1 holds the payload length and the payload starts at byte 2, as in
                // SpecifiedOutputReport: [0, 3, a, b, c, …] yields {a, b, c}. A length byte larger
                // than the received bytes minus 2 makes the copy throw IndexOutOfRangeException.
                byte[] val = new byte[arrData[1]];
                for (int i = 0; i < val.Length; i++)
                {
                    val[i] = arrData[i + 2];
                }
                return val;
            }
        }
    }
}
