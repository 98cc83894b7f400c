/*
 * Drives the login button: it swaps the button sprite on hover, moves focus between the nickname
 * and password fields with Tab, and on Enter or click posts both fields to the login endpoint. The
 * static allowLaunch flag is cleared while a request is in flight, so repeated presses start no
 * second request, and it is set back at the end of the attempt. A reply starting with "__" is
 * stored in Globals.uid as the session before the loading screen opens and the LoginQueue scene
 * loads. Any other non-empty reply is printed in red to the on-screen console.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class Launch : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public Sprite normalImage; 
    public Sprite hoverImage;  
    private Image image;

    public Text console;
    /// <summary>
    /// Static, so it keeps its value across scenes; Load sets it true only after the server and
    /// version checks pass, and until then Enter and clicks do nothing.
    /// </summary>
    public static bool allowLaunch = false;

    void Start()
    {
        Cursor.visible = true;
        image = GetComponent<Image>();
        image.sprite = normalImage;
    }

    void Update()
        {
        // Tab with neither field focused goes to the nickname field. Tab in the nickname field
        // goes to the password field. Tab in the password field matches no branch, so focus stays
        // there.
        if (!GameObject.Find("/Canvas/Pseudo").GetComponent<InputField>().isFocused && !GameObject.Find("/Canvas/Pass").GetComponent<InputField>().isFocused && Keys.Pressed(Key.Tab))
        {
            GameObject.Find("/Canvas/Pseudo").GetComponent<InputField>().ActivateInputField();
        }
        else if (GameObject.Find("/Canvas/Pseudo").GetComponent<InputField>().isFocused && Keys.Pressed(Key.Tab))
        {
            GameObject.Find("/Canvas/Pass").GetComponent<InputField>().ActivateInputField();
        }
        else if (Keys.Pressed(Key.Enter))
        {
            StartCoroutine(CheckSession());
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        image.sprite = hoverImage;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        image.sprite = normalImage;
    }

    public void Click()
    {
        StartCoroutine(CheckSession());
    }

    System.Collections.IEnumerator CheckSession()
    {
        if ( allowLaunch ) {
            // The flag is cleared before the first yield, so a second press during the wait or the
            // request finds it false.
            allowLaunch = false;
            yield return new WaitForSeconds(0.5f);
            // Reads what was typed, not the visible Text child, which a masked field fills with its mask.
            var Pseudo = GameObject.Find("/Canvas/Pseudo").GetComponent<InputField>().text;
            var Password = GameObject.Find("/Canvas/Pass").GetComponent<InputField>().text;

            WWWForm form = new WWWForm();
            form.AddField("nickname", Pseudo);
            form.AddField("password", Password);

            using (UnityWebRequest www = UnityWebRequest.Post("https://www.game-portal.example/events/game/classic/login/", form))
            {
                // Request and wait for the desired page.
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success) {
                    Debug.Log(www.error);
                } else {
                    string session = www.downloadHandler.text;
                    // A session reply is logged only as a marker, so the id itself never reaches
                    // the log; other replies are logged as they are.
                    Debug.Log(session.StartsWith("__") ? "session received" : session);
                    if ( session is not null && session != "" ) {
                        if ( session.StartsWith("__") ) {
                            console.text += DateTime.Now.ToString("[HH:mm:ss]") + " <color=#048E8D>Connexion en cours...</color>\n";
                            // Replace removes every "__", not just the prefix: "__abc" becomes
                            // "abc".
                            session = session.Replace("__", "");
                            Globals.uid = session;
                            yield return new WaitForSeconds(1.5f);
                            // Loading.Update picks this flag up and starts the fade-in; the
                            // half-second wait lets the image cover the screen before the scene
                            // changes.
                            Loading.open = true;
                            yield return new WaitForSeconds(0.5f);
                            SceneManager.LoadScene("LoginQueue");
                        }
                        else {
                            console.text += DateTime.Now.ToString("[HH:mm:ss]") + " <color=#DD0000>" + session + "</color>\n";
                        }
                        // The console text ends with a newline, so the split has one empty last
                        // element: after the twelfth line there are 13 pieces, and the oldest is
                        // dropped. Only one line is dropped per reply.
                        string[] lines = console.text.Split('\n');
                        
                        if (lines.Length > 12) {
                            console.text = string.Join("\n", lines, 1, lines.Length - 1);
                        }
                        yield return null;
                    }
                }
                // Whatever the reply, even a network error or an empty body, the player may try again.
                allowLaunch = true;
            }
        }
    }
}
