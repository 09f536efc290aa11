/*
 * Buys game points by SMS and reacts to the SMS component's sent and delivered results. BuyPoints
 * records which of two point packages is wanted, builds a text from the current profile and sends
 * it to one of two numbers, then shows a waiting panel; off Android it shows a QR code instead.
 * SentNotification later uses the stored flag to award the matching points entry, and falls back
 * to the QR code on unlisted statuses.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Vehicles.Car;

public class sms : MonoBehaviour {

	/// <summary>
	/// Set by BuyPoints and read when the sent result arrives: true selects points_shop[1] and
	/// number 8023, false selects points_shop[0] and 8022.
	/// </summary>
	public bool expensive;

	public Text textSentNotification;

	public Text textDeliveredStatus;

	public SmsComponent smsComponent;

	public QRSMS qr;

	public void SentNotification (MessageStatus sentStatus)
	{
		// The raw status name is shown first and then replaced in the RESULT_OK and cancellation
		// cases.
		if (textSentNotification != null) {
			textSentNotification.text = sentStatus.ToString ();
		}
			

		switch (sentStatus) {
		case MessageStatus.RESULT_OK:


			// Points are granted only here, on a successful send; a delivery result never awards
			// points.
			if (!expensive) {
				UIManager.instance.AddPoints (GameStore.instance.points_shop [0]);

				UIManager.instance.info_ui_tile.text = "Compra Realizada";
				UIManager.instance.info_ui_message.text = "Su compra se ha efectuado satisfactoriamente. Usted ha obtenido " +
				GameStore.instance.points_shop [0].ToString () + " puntos";
				UIManager.instance.info_ui.SetActive(true);
			}
			else {
				UIManager.instance.AddPoints (GameStore.instance.points_shop [1]);

				UIManager.instance.info_ui_tile.text = "Compra Realizada";
				UIManager.instance.info_ui_message.text = "Su compra se ha efectuado satisfactoriamente. Usted ha obtenido " +
				GameStore.instance.points_shop [1].ToString () + " puntos";
				UIManager.instance.info_ui.SetActive(true);
			}

			if(textSentNotification != null){
				textSentNotification.text = "The message has been sent.";
			}

			break;
		case MessageStatus.RESULT_USER_CANCELLED:
		
			UIManager.instance.info_ui.SetActive(false);
			if(textSentNotification != null){
				textSentNotification.text = "USER_CANCELLED";
			}

			break;
		case MessageStatus.RESULT_ERROR_SHORT_CODE_NOT_ALLOWED:
		
			UIManager.instance.info_ui.SetActive(false);
			if(textSentNotification != null){
				textSentNotification.text = "USER_CANCELLED";
			}

			break;
		// Any status not listed above hides the info panel and switches from the points shop to a
		// QR code for the same package.
		default:

			UIManager.instance.info_ui.SetActive(false);
			qr.GeneratePointsQRData (expensive);

			qr.points_shop_ui.SetActive(false);
			qr.qr_code_ui.SetActive (true);

			break;

		}
	}

	public void Delivereds_notification(MessageStatus deliveredStatus){

		if(textDeliveredStatus != null){
			textDeliveredStatus.text = deliveredStatus.ToString ();
		}

		// Delivery results award nothing; only RESULT_USER_CANCELLED touches the shared info
		// panel.
		switch (deliveredStatus) {
		case MessageStatus.RESULT_OK:
			
			Debug.Log ("The message has been recived."); 
			if (textDeliveredStatus != null) {
				textDeliveredStatus.text = "The message has been recived."; 
			}

			break;
		case MessageStatus.RESULT_USER_CANCELLED:

			Debug.Log ("The message has not been recived."); 
			UIManager.instance.info_ui.SetActive(false);
			if (textDeliveredStatus != null) {
				textDeliveredStatus.text = "The message has not been recived."; 
			}

			break;
		default:
			break;

		}
	}

	//This function get the actual profile to buy
	public void BuyPoints(bool expensive){

		ProfileElement _profile = ProfileManager.instance.GetCurrentProfile ();
		// Stored before sending because SentNotification reads it when the result comes back.
		this.expensive = expensive;

			if (Application.platform == RuntimePlatform.Android) {
			
			Debug.Log ("Probando debug");

					if (expensive) {
							// Fields follow a fixed prefix, separated by slashes; for example,
							// user p1, character 2, wheels 1 and engine 3 give GAM KAR p1/2/1/3.
							string message = "GAM KAR " + _profile.player_user + "/" + _profile.selected_character + "/" + _profile.car_wheels + "/" + _profile.car_engine;
							smsComponent.sendSmsMessage (message, "8023");
					} else {
							string message = "GPRE KAR " + _profile.player_user + "/" + _profile.selected_character + "/" + _profile.car_wheels + "/" + _profile.car_engine;
						Debug.Log("Mensaje" + message);
							smsComponent.sendSmsMessage (message, "8022");
					}

				// Shown after the send call; SentNotification then overwrites this title and
				// message or hides the panel when the sent result arrives.
				UIManager.instance.info_ui_tile.text = "Compra en proceso";
				UIManager.instance.info_ui_message.text = "Espere mientras se procesa su compra.";
				UIManager.instance.info_ui.SetActive(true);
			} else {
			// Outside Android no SMS is sent, and the QR code for the chosen package is shown
			// directly.
			qr.GeneratePointsQRData (expensive);

			qr.points_shop_ui.SetActive(false);
			qr.qr_code_ui.SetActive (true);
				
			}
	}
}
