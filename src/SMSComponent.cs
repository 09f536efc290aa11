/*
 * Bridges Unity to a native Android SMS controller and turns its asynchronous results into two
 * inspector-wired UnityEvents. Awake keeps a single persistent instance, creates the Java
 * controller with the current activity, registers this GameObject's name and two callback method
 * names with it, and then selects development or release mode. sendSmsMessage forwards a text to
 * the controller. The native side later calls sentNotification and deliveredNotification with a
 * numeric string, which is parsed into a MessageStatus and raised on the matching event. Off
 * Android no controller exists, and sending raises both events with RESULT_OK at once.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class EventReceived : UnityEngine.Events.UnityEvent<MessageStatus>{}

public class SmsComponent : MonoBehaviour{

        //Simleton definition
        public static SmsComponent instance = null;

        [SerializeField]
        public Mode appMode = Mode.RELEASE;

        [SerializeField]
        public bool showLogs = true;

        //Event thrown when a SMS is send.
        public EventReceived sent_Notification;
        //Event thrown when a SMS is delivered.
        public EventReceived delivered_Notification;

        /// <summary>
        /// All three native handles stay null on every platform other than Android, which is what
        /// DebugToast and sendSmsMessage test the controller object for.
        /// </summary>
        private AndroidJavaObject _ActivityContext=null;

        private AndroidJavaClass _SmsControllerClass=null;

        private AndroidJavaObject _SmsControllerObject=null;

        public void Update(){}

        public void Awake()
        {
            // Climbs to the root transform because DontDestroyOnLoad acts on root objects, so the
            // whole hierarchy holding this component survives scene loads.
            Transform WaitingParent = transform;

            while(WaitingParent.parent != null)
            {
                WaitingParent = WaitingParent.parent;
            }

            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(WaitingParent.gameObject);
            }
            else
            {
                // A duplicate removes its own GameObject and returns before any native setup, so
                // only the first instance owns a controller.
                Destroy(gameObject);
                return;
            }

            if (Application.platform == RuntimePlatform.Android)
            {
                //Inicia proceso de reconocimiento de codigo java
                using (AndroidJavaClass _activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    _ActivityContext = _activity.GetStatic<AndroidJavaObject>("currentActivity");
                }

                //Instancia a la clase SMSController que es la provee las funciones core para enviar el SMS.
                _SmsControllerObject = new AndroidJavaObject("cu.uci.vertex.smscomponent.SmsController", _ActivityContext);

                // A missing controller ends Awake here, before listener registration, mode
                // selection and the listener checks below.
                if (_SmsControllerObject != null)
                {
                    if(showLogs)Debug.Log("SmsController instance created.");

                }else
                {
                    if(showLogs)Debug.Log("Cannot create SmsController instance.");
                    return;
                }

                //Registrar todos los listeners para clases nativos de java
                registerSentNotificationListener(_SmsControllerObject);
                registerDeliveredNotificationListener(_SmsControllerObject);

                //determinar el modo de la aplicacion (PRUEBA-DESARROLLO/ PRUEBA-PUBLICACION)
                if (appMode == Mode.DEVELOPMENT) {
                    _SmsControllerObject.Call ("setDevMode");
                } else {
                    _SmsControllerObject.Call ("setRelMode");
                }
            }

            // GetPersistentEventCount counts only listeners assigned in the inspector, so
            // listeners added from code with AddListener still trigger this error.
            if(sent_Notification.GetPersistentEventCount()== 0){

                Debug.LogError("No event atached to 'Sent Notification Event'. Unable to recive event notificacion from Android OS.");
            }

            if(delivered_Notification.GetPersistentEventCount()== 0){

                Debug.LogError("No event atached to 'Delivered Notification Event'. Unable to recive event notificacion from Android OS.");
            }
        }

    public void DebugToast(string message){

        // Unlike sendSmsMessage, this does not check the platform; off Android it always takes
        // this null-controller branch.
        if (_SmsControllerObject == null){

             if(showLogs)Debug.Log("Error cannot debug toast message. No instance of SmsController class avaliable.");
               return;
            }

        _SmsControllerObject.Call ("runOnUiThread",new AndroidJavaRunnable (() => {
                _SmsControllerObject.Call ("debugToast",message);
            }));
    }

    public bool sendSmsMessage(string message, string number){

        if (Application.platform == RuntimePlatform.Android) {

            if (_SmsControllerObject == null) {

                if (showLogs)
                    Debug.Log ("Error cannot send the message. No instance of SmsController class avaliable.");
                
                return false;
            }

            // The boolean returned by the native sendSMS decides this method's result; a false
            // result is logged as a possible mode problem.
            if (_SmsControllerObject.Call<bool> ("sendSMS", message, number)) {

                if (showLogs)
                    Debug.Log ("Message sent.");
                return true;

            } else {

                if (showLogs)
                    Debug.Log ("Message not sent. Check if the Mode is in RELEASE.");
                return false;
            }
        } else 
        {
            // Without a native controller the send is simulated: both events fire synchronously,
            // sent before delivered, each with RESULT_OK, and the call reports success.
            sent_Notification.Invoke(MessageStatus.RESULT_OK);

            if(showLogs) Debug.Log("Sent Notification raise: "+MessageStatus.RESULT_OK.ToString());

            delivered_Notification.Invoke(MessageStatus.RESULT_OK);

            if(showLogs) Debug.Log("Delivered Notification raise: "+MessageStatus.RESULT_OK.ToString());
            return true;
        }
    }

    //REGION: Method managments. Used internly by unity.
    void registerSentNotificationListener(AndroidJavaObject _Instance){

        if(showLogs) Debug.Log("Register Sent Notification Listener");

        // Passes this GameObject's name and the exact name of a public method below; renaming the
        // object or sentNotification would stop sent results from reaching this handler. The same
        // holds for deliveredNotification.
        _Instance.Call ("registerSentNotificationListener",transform.gameObject.name,"sentNotification");
    }

    void registerDeliveredNotificationListener(AndroidJavaObject _Instance){

        if(showLogs) Debug.Log("Register Delivered Notification Listener");

        _Instance.Call ("registerDeliveredNotificationListener", transform.gameObject.name, "deliveredNotification");
    }

    //ASINCRONOUS FROM JAVA CALL
    public void deliveredNotification(string message){

        if(showLogs) Debug.Log("Delivered message recived from javaClass: "+message);

        int value=0;

        // When parsing fails, the out value is 0, so the event is still raised with MessageStatus
        // cast from 0.
        if (!int.TryParse(message, out value)){

            Debug.LogError ("Message cannot be cast to int value");
        }

       MessageStatus _output = (MessageStatus) value;

        delivered_Notification.Invoke (_output);
    }

    //ASINCRONOUS FROM JAVA CALL
    public void sentNotification(string message){

        if(showLogs) Debug.Log("Sent message recived from javaClass: "+message);

        int value=0;
        if (!int.TryParse(message, out value)){

            Debug.LogError ("Message cannot be cast to int value");
        }

        MessageStatus _output = (MessageStatus) value;

        sent_Notification.Invoke (_output);
    }

    [System.Serializable]
    public enum Mode{
        DEVELOPMENT,
        RELEASE
    }
}
