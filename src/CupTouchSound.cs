/*
 * Plays kruzkazong when a collider tagged "Hand" enters this object's trigger.
 */
using UnityEngine;

public class CupTouchSound : MonoBehaviour
{
    [Header("Звук касания")]
    public AudioSource kruzkazong;
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Hand"))
        {
            kruzkazong.Play();
        }
    }
}
