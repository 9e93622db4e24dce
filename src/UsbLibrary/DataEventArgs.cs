namespace UsbLibrary
{
	#region using

	using System;

	#endregion

	/// <summary>
	/// 受信データのイベント引数
	/// </summary>
	public class DataRecievedEventArgs : EventArgs
	{
		/// <summary>
		/// 受信したデータ
		/// </summary>
		public readonly byte[] data;

		public DataRecievedEventArgs(byte[] data)
		{
			this.data = data;
		}
	}

	/// <summary>
	/// 送信データのイベント引数
	/// </summary>
	public class DataSendEventArgs : EventArgs
	{
	}
}
