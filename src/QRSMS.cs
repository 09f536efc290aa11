/*
 * Builds a points purchase request, encrypts it with MD5.Encriptar and shows it as a 256 by 256 QR
 * code, then checks a code the user types against the random four-digit code inside that request.
 * GeneratePointsQRData must run before ValidateCode, since it sets points_code and the expensive
 * flag that ValidateCode reads. A matching code credits points from GameStore's points_shop, index
 * 0 for the cheap tier and 1 for the expensive one, and returns to the shop UI; a wrong code only
 * shows an error message.
 */
using UnityEngine;
using ZXing;
using ZXing.QrCode;
using UnityEngine.UI;

public class QRSMS : MonoBehaviour
{
    public RawImage imgQR;
    public InputField inputCode;
    string sms_type = "";
    string user_points_code = "";

    public GameObject points_shop_ui;
    public GameObject qr_code_ui;

    [TextArea]
    public string data;

    bool expensive;
    int points_code;
    int sms_number;

    ProfileElement current_profile;

    static string game_name = "KubaKart";
    static string game_def = "KAR";

    public void SowQR(string data)
    {
        this.data = data;
        inputCode.text = "";

        imgQR.texture = generateQR(data);
    }

    public Texture2D generateQR(string text)
    {
        // A new RGBA32 texture is filled with the pixels from the ZXing writer, and Apply uploads
        // them so the RawImage shows them.
        var encoded = new Texture2D(256, 256, TextureFormat.RGBA32, false);
        var color32 = Encode(text, encoded.width, encoded.height);
        encoded.SetPixels32(color32);
        encoded.Apply();
        return encoded;
    }

    private static Color32[] Encode(string textForEncoding, int width, int height)
    {
        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Height = height,
                Width = width
            }
        };
        return writer.Write(textForEncoding);
    }

    private static int SecureRange(int min, int max)
    {
        byte[] bytes = new byte[4];
        using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            rng.GetBytes(bytes);
        uint value = System.BitConverter.ToUInt32(bytes, 0);
        // The modulo maps the 32-bit value into min up to but not including max: for 1000 and
        // 9999, value % 8999 gives 0 to 8998, so the result is 1000 to 9998.
        return min + (int)(value % (uint)(max - min));
    }

    public void GeneratePointsQRData(bool expensive)
    {
        this.expensive = expensive;

        current_profile = ProfileManager.instance.GetCurrentProfile ();

        points_code = SecureRange(1000, 9999);
        if (expensive)
        {
            sms_type = "GAM";
            sms_number = 8023;
        }
        else
        {
            sms_type = "GPRE";
            sms_number = 8022;
        }

        // Fields are joined with '|' as code, game_name, SMS number and type, with game_def after
        // a space; a cheap request with code 4821 starts 4821| followed by game_name, 8022 and
        // GPRE.
        data = points_code.ToString() + "|" + game_name + "|" + sms_number.ToString() + "|" + sms_type + " " + game_def;


        // The profile's user, selected character, wheels and engine are appended after a space,
        // separated by '/', before the whole string is encrypted.
        data += " "+current_profile.player_user+"/"+current_profile.selected_character.ToString()+"/"+current_profile.car_wheels.ToString()+"/"+current_profile.car_engine.ToString();


        data = MD5.Encriptar(data);

        SowQR(data);
    }

    public void ValidateCode()
    {
        user_points_code = inputCode.text;

        // This is an exact string match against the decimal code, so any extra spaces or
        // characters make it fail.
        if (user_points_code == points_code.ToString())
        {

            if (!expensive)
            {
                UIManager.instance.AddPoints(GameStore.instance.points_shop[0]);
                UIManager.instance.info_ui_tile.text = "Compra Realizada";
                UIManager.instance.info_ui_message.text = "Su compra se ha efectuado satisfactoriamente. Usted ha obtenido "+ GameStore.instance.points_shop[0].ToString()+" puntos";
                UIManager.instance.info_ui.SetActive(true);
            }
            else
            {
                UIManager.instance.AddPoints(GameStore.instance.points_shop[1]);
                UIManager.instance.info_ui_tile.text = "Compra Realizada";
                UIManager.instance.info_ui_message.text = "Su compra se ha efectuado satisfactoriamente. Usted ha obtenido " + GameStore.instance.points_shop[1].ToString() + " puntos";
                UIManager.instance.info_ui.SetActive(true);
            }
            points_shop_ui.SetActive(true);
            qr_code_ui.SetActive(false);
        }
        else
        {
            UIManager.instance.info_ui_tile.text = "Código Incorrecto";
            UIManager.instance.info_ui_message.text = "El código introducido no es válido. Introduzca nuevamente su código.";
            UIManager.instance.info_ui.SetActive(true);
        }
    }
}
