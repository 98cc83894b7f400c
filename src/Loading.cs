/*
 * Fades a randomly chosen loading image in and out around scene changes, and holds an input gate
 * (Globals.preventEverything) shut while it does. Other code asks for a fade by setting the static
 * open or close flag, which Update turns into a coroutine and clears. A hook registered before the
 * first scene load sets close whenever an arriving scene contains /Player. Opening shuts the gate
 * and records the time. Closing fades out and then reopens the gate, and Update also reopens any
 * gate still shut more than two seconds after the last shut or scene arrival.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class Loading : MonoBehaviour
{
    /// <summary>
    /// Update consumes these flags, so setting one twice before a frame runs still starts only one
    /// fade.
    /// </summary>
    public static bool open = false;
    public static bool close = false;
    private GameObject currentLoadingScreen;

    // When the input gate was last shut or a scene last arrived. Update
    // reopens a gate that stays shut longer than GateMaxSeconds after that.
    private static float gateShutAt = 0f;
    private const float GateMaxSeconds = 2f;

    /// <summary>
    /// This runs once, before the first scene loads, so the sceneLoaded handler is added a single
    /// time and also sees the very first scene.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void WatchScenes()
    {
        SceneManager.sceneLoaded += SceneArrived;
    }

    static void SceneArrived(Scene scene, LoadSceneMode mode)
    {
        // Restarting the timer on arrival gives the new scene's close (a 0.3 s wait plus the fade)
        // the full two seconds before Update forces the gate open.
        gateShutAt = Time.unscaledTime;
        // A world map is a scene with the player in it: chat is allowed there, and its loading screen fades out.
        Globals.canChat = GameObject.Find("/Player") != null;
        // A scene without /Player does not set close here, so its loading screen stays until
        // something else sets close or the gate times out.
        if (Globals.canChat) close = true;
    }

    void Update()
    {
        if (open) {
            StartCoroutine(OpenLoadingScreen());
            open = false;
        }
        if (close) {
            StartCoroutine(CloseLoadingScreen());
            close = false;
        }

        // A gate shut for this long means the closing half never ran, so it
        // is reopened here.
        if (Globals.preventEverything && Time.unscaledTime - gateShutAt > GateMaxSeconds) {
            Debug.LogWarning("[Loading] input gate was still shut " + GateMaxSeconds + "s after a transition - reopening it. CloseLoadingScreen did not run.");
            OpenTheGate();
        }
    }

    private static void OpenTheGate()
    {
        Globals.preventEverything = false;
        // A match countdown running under the loading screen releases the fight itself.
        if (CTFCountdown.Holding) return;
        Globals.canMove = true;
        Globals.canAttack = true;
    }

    System.Collections.IEnumerator OpenLoadingScreen()
    {
        // Shut the gate first of all, whether or not the fade can run.
        Globals.preventEverything = true;
        gateShutAt = Time.unscaledTime;

        if (GameObject.Find("/LoadingScreens/Canvas/") != null)
        {
            // All five images are hidden first so that only the chosen one is active, which is how
            // CloseLoadingScreen later finds it.
            GameObject.Find("/LoadingScreens/Canvas/chargement1").SetActive(false);
            GameObject.Find("/LoadingScreens/Canvas/chargement2").SetActive(false);
            GameObject.Find("/LoadingScreens/Canvas/chargement3").SetActive(false);
            GameObject.Find("/LoadingScreens/Canvas/chargement4").SetActive(false);
            GameObject.Find("/LoadingScreens/Canvas/chargement5").SetActive(false);
            // The integer Random.Range excludes its upper bound, so the result is 1 to 5, matching
            // chargement1 to chargement5.
            Globals.loadingScreen = UnityEngine.Random.Range(1, 6);
            GameObject currentLoadingScreen = GameObject.Find("/LoadingScreens/Canvas/chargement" + Globals.loadingScreen);
            GameObject.Find("/LoadingScreens/Canvas/chargement" + Globals.loadingScreen).SetActive(true);
            // Keeps the LoadingScreens object through the scene load so that the image covers the
            // switch and the next scene's close can fade it out.
            DontDestroyOnLoad(GameObject.Find("/LoadingScreens"));

            // The alpha rises by 0.1 per physics step, so from 0 it takes about ten steps to
            // become opaque.
            while (currentLoadingScreen.GetComponent<Image>().color.a < 1f)
            {
                Color originalColor = currentLoadingScreen.GetComponent<Image>().color;
                originalColor.a += 0.1f;
                currentLoadingScreen.GetComponent<Image>().color = originalColor;
                yield return new WaitForFixedUpdate();
            }
        }
    }
    
    System.Collections.IEnumerator CloseLoadingScreen()
    {
        yield return new WaitForSeconds(0.3f);
        GameObject canvasGroup = GameObject.Find("/LoadingScreens/Canvas/");
        if (canvasGroup != null)
        {
            currentLoadingScreen = null;
            // The last active child wins; after OpenLoadingScreen there is just one.
            foreach (Transform child in canvasGroup.transform) {
                if ( child.gameObject.activeInHierarchy ) {
                    currentLoadingScreen = child.gameObject;
                }
            }
        
            if (currentLoadingScreen != null)
            {
                while (currentLoadingScreen.GetComponent<Image>().color.a > 0f)
                {
                    Color originalColor = currentLoadingScreen.GetComponent<Image>().color;
                    originalColor.a -= 0.1f;
                    currentLoadingScreen.GetComponent<Image>().color = originalColor;
                    yield return new WaitForFixedUpdate();
                }
                GameObject.Find("/LoadingScreens/Canvas/chargement1").SetActive(false);
                GameObject.Find("/LoadingScreens/Canvas/chargement2").SetActive(false);
                GameObject.Find("/LoadingScreens/Canvas/chargement3").SetActive(false);
                GameObject.Find("/LoadingScreens/Canvas/chargement4").SetActive(false);
                GameObject.Find("/LoadingScreens/Canvas/chargement5").SetActive(false);
            }
        }
        // This runs even when no canvas was found, so the gate reopens regardless.
        OpenTheGate();
    }
}
