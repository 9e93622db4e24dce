/*
 * Sends one HID report to the controller and waits for its reply, which another part of Controller
 * places in the shared resarray list. The report is sent up to three times. Each attempt polls the
 * list every 50 ms for about 100 ms and pumps the message loop between polls. The reply's status
 * byte is turned into a short display message, which is raised through setLCD.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace ASCOM.b_SGR
{
	delegate void SetText(string Text);

	class sendthread
	{

		byte[] data;
		UsbLibrary.UsbHidPort usb;
		Controller ctrl;
		/// <summary>
		/// 0xff means no reply has been matched yet. Any other value is the status byte taken from
		/// the reply.
		/// </summary>
		byte ans = 0xff;
		int errors = 3;

		internal sendthread(Controller ctrl, UsbLibrary.UsbHidPort usb, byte[] data)
		{
			this.ctrl = ctrl;
			this.usb = usb;
			this.data = data;
		}

		
		internal event SetText setLCD;

		internal void send()
		{
			if (usb.SpecifiedDevice != null)
			{
				string outS;

				for (int j = 0; j < errors; j++)
				{
					int t = Environment.TickCount;
					if (usb.SpecifiedDevice != null)
						usb.SpecifiedDevice.SendData(data);
					else
						return;

					// Subtracting tick counts stays correct even when Environment.TickCount wraps,
					// because the int subtraction is unchecked.
					while (Environment.TickCount - t < 100)
					{
						
						Thread.Sleep(50); Application.DoEvents();

						try
						{
							lock (ctrl.resarrayusing)
							{
								for (int i = 0; i < ctrl.resarray.Count; i++)
								{
									response res = (response)ctrl.resarray[i];
									// A reply matches only if it has header 0x01, echoes the sent
									// command byte and arrived no earlier than this attempt.
									// Removing it under the resarrayusing lock keeps it from
									// matching another sender.
									if (res.header == 0x01 && res.body[0] == data[0] && res.tick >= t)
									{
										ans = res.body[1];
										ctrl.resarray.RemoveAt(i);
										break;
									}
								}
							}
						}
						catch { }

						if (ans != 0xff)
							break;
					}
					if (ans != 0xff)
						break;
				}

				outS = "";
				switch (ans)
				{
					case 0x00:
						if (outS.Trim() != "")
							outS = " ";
						else
							outS = "";
						break;

					case 0x01:
						outS = "* CONTROLOR  *     BUSY";
						break;

					case 0x02:
						outS = "*  COMMAND   *     ERROR";
						break;

					default:
						// When there is no reply, "not respond" is shown only for commands whose
						// top bit is clear and that are not 0x08; other commands fail silently.
						if (((data[0] & 0x80) == 0) && (data[0] != 0x08))
							outS = "* CONTROLOR  *   NOT RESPOND";
						break;
				}

				// Status 0x00 always leaves outS empty, so a successful reply raises no setLCD
				// event.
				if (outS != "" && setLCD != null)
					setLCD(outS);

			}
		}


	}
}
