/*
 * Runs every physics step: caps HP at its maximum, resizes the bar, and treats HP at or below zero
 * as death, hiding the bar's three images and setting Globals.alive false, which HideWhenDead and
 * PlayerDamage read.
 */
using UnityEngine;
using UnityEngine.UI;

// Scales the HP bar by current/max of the locally-replicated Globals.
public class Life : MonoBehaviour
{
    RectTransform HpBar;

    void Start()
    {
        HpBar = GameObject.Find("/UI/Canvas/MainBox/HP/Repeat").GetComponent<RectTransform>();
    }

    void FixedUpdate()
    {
        // Capping first keeps the computed width at most 91.
        if (Globals.currentHP >= Globals.maxHP)
        {
            Globals.currentHP = Globals.maxHP;
        }

        // Width is the HP fraction of 91 units, e.g. 30 of 120 HP gives 22.75, rounded to 23.
        int barWidth = Mathf.RoundToInt((float)Globals.currentHP / Globals.maxHP * 91);
        HpBar.sizeDelta = new Vector2(barWidth, HpBar.sizeDelta.y);

        if (Globals.currentHP <= 0)
        {
            Globals.currentHP = 0;
            Globals.alive = false;

            GameObject LeftBar = GameObject.Find("/UI/Canvas/MainBox/HP/Left");
            GameObject MiddleBar = GameObject.Find("/UI/Canvas/MainBox/HP/Repeat");
            GameObject RightBar = GameObject.Find("/UI/Canvas/MainBox/HP/Repeat/Right");

            LeftBar.GetComponent<Image>().enabled = false;
            MiddleBar.GetComponent<Image>().enabled = false;
            RightBar.GetComponent<Image>().enabled = false;

            return;
        }

        // Any HP above zero sets alive back to true on the next step.
        Globals.alive = true;

        GameObject leftPart = GameObject.Find("/UI/Canvas/MainBox/HP/Left");
        GameObject middlePart = GameObject.Find("/UI/Canvas/MainBox/HP/Repeat");
        GameObject rightPart = GameObject.Find("/UI/Canvas/MainBox/HP/Repeat/Right");

        leftPart.GetComponent<Image>().enabled = true;
        middlePart.GetComponent<Image>().enabled = true;
        rightPart.GetComponent<Image>().enabled = true;
    }
}
