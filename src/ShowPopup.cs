/*
 * On Start hands its panel to the KarmaSystem singleton and, when that singleton's isShowPopup
 * flag is set, activates the panel half a second later.
 */
using System.Collections;
using UnityEngine;

public class ShowPopup:MonoBehaviour
{
    public KarmaSystem karmaSystem;
    public GameObject popupPanel;
    private void Start()
    {
        karmaSystem = KarmaSystem.Instance;
        karmaSystem.popupPanel = popupPanel;
        if (karmaSystem.isShowPopup)
        {
            StartCoroutine(ShowPopupAfterDelay());
        }
    }
    private IEnumerator ShowPopupAfterDelay()
    {
        yield return new WaitForSeconds(0.5f);
        popupPanel.SetActive(true);
    }
}
