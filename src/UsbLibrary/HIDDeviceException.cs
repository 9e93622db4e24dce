namespace UsbLibrary
{
	#region using

	using System;
	using System.Runtime.InteropServices;
    using ASCOM.ActiveFocus;

	#endregion

	/// <summary>
	/// Hidデバイス独自の例外定義クラス
	/// </summary>
	public class HIDDeviceException : ApplicationException
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="strMessage">メッセージ</param>
		public HIDDeviceException(string strMessage) : base(strMessage)
		{ }

		/// <summary>
		/// Win32エラーで失敗した場合にシステムのエラー番号を含めたHidDeviceExceptionを生成する
		/// </summary>
		/// <param name="strMessage">原因説明のメッセージ</param>
		/// <returns>HIDデバイスの独自例外</returns>
		public static HIDDeviceException GenerateWithWinError(string strMessage)
		{
			// The Win32 error is read when this runs, so call it straight after the failing call,
			// before another call overwrites it. The code is shown as 8 hex digits, e.g. 5 becomes
			// 00000005.
			return new HIDDeviceException(string.Format("Msg:{0} WinEr:{1:X8}", strMessage, Marshal.GetLastWin32Error()));
		}

		/// <summary>
		/// HIDライブラリ独自のエラーの新規生成
		/// </summary>
		/// <param name="strMessage">原因説明のメッセージ</param>
		/// <returns>HIDデバイスの独自例外</returns>
		public static HIDDeviceException GenerateError(string strMessage)
		{
			// Carries no system error code.
			return new HIDDeviceException( string.Format("Msg:{0}", strMessage));
		}
	}
}
