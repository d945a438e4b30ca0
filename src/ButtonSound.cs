/*
 * Plays clickSound through a temporary source at the world origin whenever this object's Button is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonSound : MonoBehaviour
{
    public AudioClip clickSound; // перетащите звук из Project

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            if (clickSound != null)
                AudioSource.PlayClipAtPoint(clickSound, Vector3.zero);
        });
    }
}
