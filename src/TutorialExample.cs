/*
 * On start, requests the server's api/tutoriallink endpoint and logs the returned text.
 */
using System;
using MVC.Login;
using UnityEngine;


public class TutorialExample : MonoBehaviour
{
    async void Start() {
        var uri = new Uri(HttpClientsHolder.Instance.ServerClient.BaseAddress, "api/tutoriallink"); 
        Debug.Log( await HttpClientsHolder.Instance.ServerClient.GetStringAsync(uri));
    }
}
