/*
 * Publishes the current profile's best total time for one track to a ranking web service and shows
 * the reply in the info panel held by UIManager. Both senders build a plaintext from username,
 * pin, a track identifier and the total record time. They wrap it in six random charset characters
 * on each side, encipher it with Vigenere using the lowercased key, and post it with a fixed
 * prefix under the "sms" field. StartConection posts a WWWForm through the AskWebservice
 * coroutine, while StartConnectionAndroid posts JSON synchronously with WebClient. Both route
 * failures to handleWebClientException and build the success text with rankingTable.
 */
using System.Net;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class ShareRanking : MonoBehaviour
{

    [SerializeField] private string url = "https://api.ranking-portal.example/api/web/ranking";
    /// <summary>
    /// Salt characters are drawn from this alphabet, which matches Vigenere's, so the salt is
    /// enciphered along with the record.
    /// </summary>
    public string charset = "abcdefghijklmnopqrstuvwxyz0123456789";
    public Text WebDirecction;

    /// <summary>
    /// Written by StartConection and read by AskWebservice, so it must be filled before the
    /// coroutine starts.
    /// </summary>
    WWWForm form;

    /// <summary>
    /// Uses the active scene's build index as the track number; SelectedLevel is printed only for
    /// logging.
    /// </summary>
    public void StartConection2()
    {
        int currentLevel = SceneManager.GetActiveScene().buildIndex;
        print(UIManager.instance.SelectedLevel);
        StartConection(currentLevel);
    }

    public void Share()
    {
        int currentLevel = UIManager.instance.SelectedLevel;
        StartConnectionAndroid(currentLevel);
    }

    public void StartConection(int sceneIndex)
    {
        form = new WWWForm();

        ProfileElement prof = ProfileManager.instance.GetCurrentProfile();
        string username = prof.player_user;
        string pin = prof.player_pin;
        string Key = "REPLACE_WITH_RANKING_KEY";
        // Both start as null, and each += treats null as empty, so after the loop each holds
        // exactly six characters.
        string salt = null, endsalt = null;

        for (int i = 0; i < 6; i++)
        {
            salt += charset[UnityEngine.Random.Range(0, charset.Length)];
            endsalt += charset[UnityEngine.Random.Range(0, charset.Length)];
        }

        // sceneIndex is 1-based into tt_record_time: 1 reads element 0, while 0 or a value past
        // the count throws.
        string nombreTxT = username + " " + pin + " " + sceneIndex + "**" + prof.tt_record_time[sceneIndex - 1].total_record_time;
        nombreTxT = salt + nombreTxT + endsalt;
        int longi = nombreTxT.Length;

        // The key is cut to the plaintext length when the plaintext is shorter; Vigenere then
        // drops any characters outside its alphabet.
        Vigenere vig = new Vigenere(nombreTxT, Key.ToLower().Substring(0, Mathf.Min(longi, Key.Length)));

        string coded = vig.Code();
        print("GPRE KAR R " + coded);
        form.AddField("sms", "GPRE KAR R " + coded);
        // Started by name, so it runs as a coroutine that reads the form field just filled.
        StartCoroutine("AskWebservice");
    }

    IEnumerator AskWebservice()
    {
        using (UnityWebRequest w = UnityWebRequest.Post(url, form))
        {
            yield return w.SendWebRequest();
            // Any network or HTTP error shows the generic connection message instead of parsing a
            // body.
            if (w.isNetworkError || w.isHttpError)
            {
                handleWebClientException(new System.Exception(w.error));
            }
            else
            {
                string title = "Ranking publicado con éxito";
                string result = w.downloadHandler.text;
                JSONNode parseResults = JSON.Parse(result);
                string message;

                // Status is compared as the string "403"; any other value, including a missing
                // field, takes the success branch.
                if (parseResults["status"].Value == "403")
                {
                    title = "No se pudo publicar el Ranking";
                    message = parseResults["errorMessage"].Value;
                }
                else
                {
                    int currentPosition = parseResults["currentPos"].AsInt;
                    JSONArray top = parseResults["firstRanking"].AsArray;
                    message = rankingTable(top, currentPosition);
                    WebDirecction.text = "Ver ranking completo: <color=#008EFF>https://ranking-portal.example</color>";
                }

                UIManager.instance.info_ui_tile.text = title;
                UIManager.instance.info_ui_message.text = message;
                UIManager.instance.info_ui.SetActive(true);

                print(result);
            }
        }
    }

    /// <summary>
    /// Builds one text line per ranking entry, with the rank padded to three characters and the
    /// username to twelve so the columns line up. Other players in the first three rows get i+1,
    /// and later rows from other players get position-1; with position 10, such a fifth-row entry
    /// shows 9. The row whose username matches the current profile shows position in white.
    /// </summary>
    public string rankingTable(JSONArray players, int position)
    {
        string rankingTable = "";

        for (int i = 0; i < players.Count; i++)
        {
            JSONObject p = players[i].AsObject;
            if (p["username"] != ProfileManager.instance.GetCurrentProfile().player_user)
            {
                if (i < 3)
                {
                    rankingTable += (i + 1).ToString().PadLeft(3) + " " + p["best_time"] + " - " + p["username"].Value.PadRight(12);
                }
                else
                {
                    rankingTable += (position - 1).ToString().PadLeft(3) + " " + p["best_time"] + " - " + p["username"].Value.PadRight(12);
                }
            }
            else
            {
                rankingTable += "<color=white>" + position.ToString().PadLeft(3) + " " + p["best_time"] + " - " + p["username"].Value.PadRight(12) + "</color>"; ;
            }
            rankingTable += "\n";
        }
        return rankingTable;
    }

    /// <summary>
    /// Builds the same plaintext as StartConection, but uses the record's trackBridetiaToken in
    /// place of the track number and sends a JSON body with a single "sms" field.
    /// </summary>
    public void StartConnectionAndroid(int sceneIndex)
    {
        //Create seed and name-file
        #region Code the name-file
        ProfileElement prof = ProfileManager.instance.GetCurrentProfile();
        string username = prof.player_user;
        string pin = prof.player_pin;
        string Key = "REPLACE_WITH_RANKING_KEY";
        string salt = null, endsalt = null;

        for (int i = 0; i < 6; i++)
        {
            salt += charset[UnityEngine.Random.Range(0, charset.Length)];
            endsalt += charset[UnityEngine.Random.Range(0, charset.Length)];
        }

        string trackToken = prof.tt_record_time[sceneIndex - 1].trackBridetiaToken;

        string nombreTxT = username + " " + pin + " " + trackToken + "**" + prof.tt_record_time[sceneIndex - 1].total_record_time;

        nombreTxT = salt + nombreTxT + endsalt;
        int longi = nombreTxT.Length;

        Vigenere vig = new Vigenere(nombreTxT, Key.ToLower().Substring(0, Mathf.Min(longi, Key.Length)));

        string coded = vig.Code();
        print("GPRE KAR R " + coded);
        #endregion

        //Code JSON with #JsonNode
        #region Code the JASON of the game proces

        string msg = "GPRE KAR R " + coded;

        var jsonToSend = new JSONObject();
        jsonToSend.Add("sms", msg);
        print(jsonToSend.ToString());

        #endregion

        //Send request
        #region Send Request

        WebClient client = new WebClient();
        // Tells the server to read the body as JSON rather than form data.
        client.Headers["content-type"] = "application/json";           //Header for the request of tipe JASON

        string response = "";
        #endregion

        //Stablish conection
        #region Establish Conection
        try
        {
            // UploadString blocks until the reply arrives or throws. On a throw the error panel is
            // shown and the method returns, while finally still disposes the client.
            response = client.UploadString(url, "POST", jsonToSend.ToString());
        }
        catch (System.Exception e)
        {
            handleWebClientException(e);
            return;
        }
        finally
        {
            client.Dispose();
        }
        #endregion

        //Read response
        #region Parse Conection

        string title = "Ranking publicado con éxito";
        // From here the handling mirrors AskWebservice: a 403 status shows errorMessage, and
        // anything else shows the ranking table.
        JSONNode parseResults = JSON.Parse(response);
        string resMessage;

        if (parseResults["status"].Value == "403")
        {
            title = "No se pudo publicar el Ranking";
            resMessage = parseResults["errorMessage"].Value;
        }
        else
        {
            int currentPosition = parseResults["currentPos"].AsInt;
            JSONArray top = parseResults["firstRanking"].AsArray;
            resMessage = rankingTable(top, currentPosition);
            WebDirecction.text = "Ver ranking completo: <color=#008EFF>https://ranking-portal.example</color>";
        }

        UIManager.instance.info_ui_tile.text = title;
        UIManager.instance.info_ui_message.text = resMessage;
        UIManager.instance.info_ui.SetActive(true);

        print(response);
        #endregion
    }

    public void ShowNotReadyInfo()
    {

        UIManager.instance.info_ui_tile.text = "Funcionalidad en Desarrollo";
        UIManager.instance.info_ui_message.text = "Esta funcionalidad depende del portal de videojuegos. Una vez culminado será posible publicar el mejor tiempo en la pista.";
        UIManager.instance.info_ui.SetActive(true);
    }

    public void GoToWebAddress()
    {
        Application.OpenURL("https://ranking-portal.example/frontend/web/videogame/view-ranking?id=39");
    }

    /// <summary>
    /// Logs the exception text but shows the same connection message for every kind of failure.
    /// </summary>
    public void handleWebClientException(System.Exception e)
    {
        Debug.Log(e.Message);
        UIManager.instance.info_ui_tile.text = "Error de conexión";
        UIManager.instance.info_ui_message.text = "Por favor, revise su conexión a internet.\n";
        UIManager.instance.info_ui.SetActive(true);
    }
}

/// <summary>
/// A Vigenère-style shift cipher over a 36-character alphabet. Letters and digits are shifted by
/// the index of the current key character modulo 36, and all other characters are copied unchanged.
/// </summary>
public class Vigenere
{
    public string TxT;
    public string seed;
    public string charset = "abcdefghijklmnopqrstuvwxyz0123456789";

    public Vigenere(string TxT, string seed)
    {
        this.seed = Desn(seed);
        this.TxT = TxT;
    }

    public string Code()
    {
        string secret = "";
        string TxTs = TxT.ToLower();

        for (int i = 0, j = 0; i < TxT.Length; ++i)
        {
            if (charset.IndexOf(TxTs[i]) != -1)
            {
                // Example: 'z' (25) with key 'k' (10) gives 35, which is '9'; '9' (35) with key
                // 'b' (1) gives 36 mod 36 = 0, which is 'a'.
                int index = (charset.IndexOf(TxTs[i]) + charset.IndexOf(seed[j])) % charset.Length;
                // An uppercase input letter is not itself in the lowercase charset, so its output
                // is uppercased, which keeps the case.
                secret += (charset.IndexOf(TxT[i]) != -1) ? charset[index] : System.Char.ToUpper(charset[index]);
            }
            else
            {
                // Cancels the j++ below so spaces, '*' and other copied characters do not use up a
                // key character.
                j--;
                secret += TxT[i];
            }
            j++;
            // Wraps the key index; the seed must be non-empty whenever the text holds any charset
            // character.
            j = j % seed.Length;
        }
        return secret;
    }

    public string Decode() {
        string origTxT = "";
        string TxTs = TxT.ToLower();

        for (int i = 0, j = 0; i < TxTs.Length; ++i)
        {
            if (charset.IndexOf(TxTs[i]) != -1)
            {
                // Reverses Code by subtracting the key index and adding 36 when the result is
                // negative: 'a' (0) with key 'b' (1) gives -1, then 35, which is '9'.
                int index = charset.IndexOf(TxTs[i]) - charset.IndexOf(seed[j]);
                index = (index < 0) ? index + charset.Length : index;
                origTxT += (charset.IndexOf(TxT[i]) != -1) ? charset[index] : System.Char.ToUpper(charset[index]);
            }
            else
            {
                j--;
                origTxT += TxT[i];
            }
            j++;
            j = j % seed.Length;
        }
        return origTxT;
    }

    /// <summary>
    /// Keeps only characters whose lowercase form is in charset, keeping uppercase letters as they
    /// are and dropping spaces and punctuation.
    /// </summary>
    public string Desn(string a)
    {
        string s = "";
        for (int i = 0; i < a.Length; i++)
        {
            if (charset.IndexOf(a[i]) != -1 || charset.IndexOf(char.ToLower(a[i])) != -1)
                s += a[i];
        }
        return s;
    }
}
