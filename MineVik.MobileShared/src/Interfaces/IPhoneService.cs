/*
 * Telephony contract: carrier name and the ICC, MCC and MNC codes, nullable network flags, and
 * dialing or SMS sending guarded by CanDialNumber and CanSendSMS.
 */
using MineVik.MobileShared.Models;

namespace MineVik.MobileShared.Interfaces
{
	/// <summary>
	/// Phone service.
	/// </summary>
	public interface IPhoneService {
		string CellularProvider		{ get; }
		bool? IsCellularDataEnabled		{ get; }
		bool? IsCellularDataRoamingEnabled		{ get; }
		bool? IsNetworkAvailable		{ get; }

		string ICC {get; }
		string MCC {get; }
		string MNC {get; }

		bool CanSendSMS {	get;	}
		bool CanDialNumber { get; }
		void DialNumber (string number);
		void SendSMS (string to, string body);
	}
}
