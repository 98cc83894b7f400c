/*
 * Runs every physics step: caps MP at its maximum, resizes the MP bar, and hides its three images
 * while MP is at or below zero, showing them again otherwise; unlike the HP bar it never touches
 * Globals.alive.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// Scales the MP bar by current/max of the locally-replicated Globals.
public class Mana : MonoBehaviour
{
    RectTransform MpBar;

    void Start()
    {
        MpBar = GameObject.Find("/UI/Canvas/MainBox/MP/Repeat").GetComponent<RectTransform>();
    }

    void FixedUpdate()
    {
        if (Globals.currentMP >= Globals.maxMP)
        {
            Globals.currentMP = Globals.maxMP;
        }

        // Width is the MP fraction of 91 units, e.g. 45 of 60 MP gives 68.25, rounded to 68.
        int barWidth = Mathf.RoundToInt((float)Globals.currentMP / Globals.maxMP * 91);
        MpBar.sizeDelta = new Vector2(barWidth, MpBar.sizeDelta.y);

        if (Globals.currentMP <= 0)
        {
            // Negative MP is floored to zero, so the next step's width is zero rather than
            // negative.
            Globals.currentMP = 0;

            GameObject LeftBar = GameObject.Find("/UI/Canvas/MainBox/MP/Left");
            GameObject MiddleBar = GameObject.Find("/UI/Canvas/MainBox/MP/Repeat");
            GameObject RightBar = GameObject.Find("/UI/Canvas/MainBox/MP/Repeat/Right");

            LeftBar.GetComponent<Image>().enabled = false;
            MiddleBar.GetComponent<Image>().enabled = false;
            RightBar.GetComponent<Image>().enabled = false;

            return;
        }

        GameObject leftPart = GameObject.Find("/UI/Canvas/MainBox/MP/Left");
        GameObject middlePart = GameObject.Find("/UI/Canvas/MainBox/MP/Repeat");
        GameObject rightPart = GameObject.Find("/UI/Canvas/MainBox/MP/Repeat/Right");

        leftPart.GetComponent<Image>().enabled = true;
        middlePart.GetComponent<Image>().enabled = true;
        rightPart.GetComponent<Image>().enabled = true;
    }
}
