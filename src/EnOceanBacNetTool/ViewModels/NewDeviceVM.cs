/*
 * Presents the gateway's most recently seen device as display strings and raises NewDeviceFound
 * when a different telegram or sender shows up. The constructor takes the gateway's NewDevice
 * data. Both configuration and volatile refreshes run DisplayVolatile, which formats each field,
 * notifies bindings by property name and calls EvalNewDeviceFound. That method keeps the previous
 * sender ID and telegram counter between calls, so it relies on running exactly once per refresh.
 */
using Nortaza.Documents;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.ViewModels;
using System;

namespace EnOceanBacNetTool.ViewModels
{
	public class NewDeviceVM : GatewayDataVM<IEnOceanBacNetGateway>
	{
		readonly NewDevice data;

		public NewDeviceVM(IDocument<IEnOceanBacNetGateway> document) : base(document)
		{
			this.data = gateway.Data.NewDevice;
		}

		public string EepImage { get; private set; } = Resources.EepDatabase.GetEepImage(0, 0, 0);
		public string ID { get; private set; }
		public string Rorg { get; private set; }
		public string Func { get; private set; }
		public string Type { get; private set; }
		public Manufacturer ManufacturerID { get; private set; }
		public string ManufacturerName { get; private set; }
		public int SignalStrength { get; private set; }
		public int TelegramCounter { get; private set; }
		public int LastTelegramCounter { get; private set; }

		/// <summary>
		/// Sender ID and counter from the last two refreshes, kept apart from the public properties
		/// so only EvalNewDeviceFound shifts them.
		/// </summary>
		EnOceanID lastTeachinID, teachinID;
		int lastTelegramCounter, telegramCounter;
		/// <summary>
		/// Makes the first refresh only seed the previous values, so whatever is already stored at
		/// start-up never raises the event.
		/// </summary>
		bool isFirstRefresh = true;

		public event EventHandler NewDeviceFound;

		protected override void DisplayConfig()
		{
			DisplayVolatile();
		}

		protected override void DisplayVolatile()
		{
			this.ID = this.data.SenderID.ToString();
			this.GenerateEvent("ID");

			// Two uppercase hex digits after 0x: a value of 165 gives "0xA5" and 5 gives "0x05".
			this.Rorg = string.Format("0x{0,0:X2}", this.data.Rorg);
			this.GenerateEvent("Rorg");

			if (this.data.Func == NewDevice.NotAvailable)
			{
				this.Func = "NotAvailable";
			}
			else
			{
				this.Func = string.Format("0x{0,0:X2}", this.data.Func);
			}
			this.GenerateEvent("Func");

			if (this.data.Type == NewDevice.NotAvailable)
			{
				this.Type = "NotAvailable";
			}
			else
			{
				this.Type = string.Format("0x{0,0:X2}", this.data.Type);
			}
			this.GenerateEvent("Type");


			var man = this.data.Manufacturer;
			this.ManufacturerID = man;
			this.GenerateEvent("ManufacturerID");
			// https://tools.enocean-alliance.org/TCPMServices/Default.aspx?page=StaticPages/PMIDsecured.htm&menuItem=PmidInformation
			switch (man)
			{
				case Nortaza.Gateway.EnOcean.Manufacturer.None:
					this.ManufacturerName = "";
					break;
				case Nortaza.Gateway.EnOcean.Manufacturer.NotAvailable:
					this.ManufacturerName = man.ToString() ?? "";
					break;
				default:
					// A value of 0 shows only its hex code; any other value shows the enum text
					// followed by a three-digit hex code, e.g. 11 gives "<name> (0x00B)".
					this.ManufacturerName = (int)man == 0
						? string.Format("0x{0,0:X3}", (int)man)
						: string.Format("{0} (0x{1,0:X3})", man.ToString(), (int)man);
					break;
			}
			this.GenerateEvent("ManufacturerName");
			this.SignalStrength = this.data.Signal;
			this.GenerateEvent("SignalStrength");
			// The shown counter moves into LastTelegramCounter before the new one is read, so the
			// two properties hold the values of consecutive refreshes.
			this.LastTelegramCounter = this.TelegramCounter;
			this.TelegramCounter = this.data.TelegramCounter;
			this.EvalNewDeviceFound();
			this.GenerateEvent("TelegramCounter");

			this.EepImage = Resources.EepDatabase.GetEepImage(
				(byte)this.data.Rorg, (byte)this.data.Func, (byte)this.data.Type);
			this.GenerateEvent("EepImage");
		}

		private void EvalNewDeviceFound()
		{
			var nd = this.data;

			this.lastTeachinID = this.teachinID;
			this.teachinID = nd.SenderID;

			this.lastTelegramCounter = this.telegramCounter;
			this.telegramCounter = nd.TelegramCounter;

			// && binds tighter than ||, so a new sender ID always counts, while a changed counter
			// counts only when it isn't 65534. E.g. counter 7 to 8 with the same ID passes; 7 to
			// 65534 with the same ID does not.
			if (this.telegramCounter != this.lastTelegramCounter && this.telegramCounter != 65534 || this.teachinID != this.lastTeachinID)
			{
				// The first refresh never fires, and neither does a sender ID equal to
				// EnOceanID.Min.
				if (!this.isFirstRefresh && nd.SenderID != EnOceanID.Min)
				{
					this.NewDeviceFound?.Invoke(this, EventArgs.Empty);
				}
			}

			isFirstRefresh = false;
		}
	}

}
