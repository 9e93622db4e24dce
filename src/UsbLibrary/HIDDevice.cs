namespace UsbLibrary
{
	#region using

	using System;
	using System.Threading;

	#endregion

	/// <summary>
	/// HIDデバイスの基底クラス: HidSharpのデバイスを開き、Reportを読み書きする
	/// </summary>
	public abstract class HIDDevice : IDisposable
	{
		/// <summary>
		/// 開いたデバイスのストリーム
		/// </summary>
		private HidSharp.HidStream m_oStream;

		/// <summary>
		/// 閉じたか、デバイスが外れたか
		/// </summary>
		private volatile bool m_bClosed;

		/// <summary>
		/// 出力Reportの長さ (Report ID を含む)
		/// </summary>
		internal int OutputReportLength { get; private set; }

		/// <summary>
		/// 閉じたか、デバイスが外れたか
		/// </summary>
		internal bool IsClosed
		{
			get { return m_bClosed; }
		}

		/// <summary>
		/// デバイスを開き、受信スレッドを始める
		/// </summary>
		/// <param name="oDev">開くデバイス</param>
		protected void Initialise(HidSharp.HidDevice oDev)
		{
			if (!oDev.TryOpen(out m_oStream))
			{
				throw HIDDeviceException.GenerateError("Failed to open device " + oDev.DevicePath);
			}
			m_oStream.ReadTimeout = Timeout.Infinite;
			OutputReportLength = oDev.GetMaxOutputReportLength();
			Thread oThread = new Thread(ReadReports);
			oThread.IsBackground = true;
			oThread.Start();
		}

		/// <summary>
		/// 受信スレッド: 読めなくなるまで入力Reportを読む
		/// </summary>
		private void ReadReports()
		{
			try
			{
				while (true)
				{
					SpecifiedInputReport oInRep = new SpecifiedInputReport(this);
					oInRep.SetData(m_oStream.Read());
					HandleDataReceived(oInRep);
				}
			}
			catch (Exception)
			{
				// 閉じたか、デバイスが外れた
				m_bClosed = true;
			}
		}

		/// <summary>
		/// 受信した入力Reportを処理する
		/// </summary>
		/// <param name="oInRep">入力Report</param>
		internal abstract void HandleDataReceived(SpecifiedInputReport oInRep);

		/// <summary>
		/// 出力Reportを書き込む
		/// </summary>
		/// <param name="oOutRep">出力Report</param>
		internal void Write(OutputReport oOutRep)
		{
			m_oStream.Write(oOutRep.Buffer);
		}

		/// <summary>
		/// デバイスを閉じる
		/// </summary>
		public void Dispose()
		{
			m_bClosed = true;
			m_oStream.Close();
		}
	}
}
