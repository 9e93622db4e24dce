/*
 * Keeps at most one open SpecifiedDevice, found in the static Devices list by VendorId and
 * ProductId, and relays its received data to OnDataRecieved. CheckDevicePresent opens a device
 * only when none is open. The SpecifiedDevice getter forgets a device whose stream has closed, so
 * the next check opens it again.
 */
namespace UsbLibrary
{
	#region using

	using HidSharp;

	#endregion

	/// <summary>
	/// 指定したHIDデバイスへのポート
	/// </summary>
	public class UsbHidPort
	{
		/// <summary>
		/// デバイスを探す一覧。既定はこの機械のデバイス
		/// </summary>
		public static DeviceList Devices = DeviceList.Local;

		private SpecifiedDevice m_oSpecifiedDevice;

		/// <summary>
		/// ベンダーID
		/// </summary>
		public int VendorId { get; set; }

		/// <summary>
		/// プロダクトID
		/// </summary>
		public int ProductId { get; set; }

		/// <summary>
		/// データ受信イベント
		/// </summary>
		public event DataRecievedEventHandler OnDataRecieved;

		/// <summary>
		/// 開いているデバイス。閉じたか、外れたらnull
		/// </summary>
		public SpecifiedDevice SpecifiedDevice
		{
			get
			{
				if (m_oSpecifiedDevice != null && m_oSpecifiedDevice.IsClosed)
				{
					m_oSpecifiedDevice = null;
				}
				return m_oSpecifiedDevice;
			}
		}

		/// <summary>
		/// 指定のデバイスを開いていなければ、探して開く
		/// </summary>
		public void CheckDevicePresent()
		{
			if (SpecifiedDevice != null)
			{
				return;
			}
			m_oSpecifiedDevice = SpecifiedDevice.FindSpecifiedDevice(VendorId, ProductId);
			if (m_oSpecifiedDevice != null)
			{
				// The handler reads OnDataRecieved at each report, so subscribers added after
				// opening still get data.
				m_oSpecifiedDevice.DataRecieved += delegate(object sender, DataRecievedEventArgs args)
				{
					if (OnDataRecieved != null)
					{
						OnDataRecieved(sender, args);
					}
				};
			}
		}
	}
}
