namespace UsbLibrary
{
	/// <summary>
	/// ベンダーIDとプロダクトIDで指定したHIDデバイス
	/// </summary>
	public class SpecifiedDevice : HIDDevice
	{
		/// <summary>
		/// データ受信イベント
		/// </summary>
		public event DataRecievedEventHandler DataRecieved;

		/// <summary>
		/// 指定のデバイスを UsbHidPort.Devices から探して開く
		/// </summary>
		/// <param name="vendor_id">ベンダーID</param>
		/// <param name="product_id">プロダクトID</param>
		/// <returns>開いたデバイス、見つからなければnull</returns>
		public static SpecifiedDevice FindSpecifiedDevice(int vendor_id, int product_id)
		{
			HidSharp.HidDevice oDev = UsbHidPort.Devices.GetHidDeviceOrNull(vendor_id, product_id, null, null);
			if (oDev == null)
			{
				return null;
			}
			SpecifiedDevice oSpecified = new SpecifiedDevice();
			oSpecified.Initialise(oDev);
			return oSpecified;
		}

		/// <summary>
		/// データを送信する
		/// </summary>
		/// <param name="data">送るデータ</param>
		public void SendData(byte[] data)
		{
			SpecifiedOutputReport oRep = new SpecifiedOutputReport(this);
			oRep.SendData(data);
			Write(oRep);
		}

		/// <summary>
		/// 受信したデータを DataRecieved で渡す
		/// </summary>
		/// <param name="oInRep">入力Report</param>
		internal override void HandleDataReceived(SpecifiedInputReport oInRep)
		{
			if (DataRecieved != null)
			{
				DataRecieved(this, new DataRecievedEventArgs(oInRep.Data));
			}
		}
	}
}
