/*
 * When the scene starts, sends an account-existence query for a fixed user name and waits for the
 * request to finish.
 */
using UnityEngine;
using System.Collections;
using BestHTTP;
using System.Collections.Generic;
using System;

public class HttpSceneController : MonoBehaviour {


    IEnumerator Start() {
		string type = "userName";
		string val = "SampleUser42";
		// Both values go into the query string unescaped, so they must contain only URL-safe
		// characters.
		string url = "https://api.game-service.example:443/v2/accounts?exists=" + type + "&val=" + val;

        HTTPRequest request = new HTTPRequest(new Uri(url), (HTTPRequest req, HTTPResponse resp) =>
        {
        });

        request.Send();
        // Yielding the request's coroutine suspends Start until the request finishes.
        yield return StartCoroutine(request);
    }


}
