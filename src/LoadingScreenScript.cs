/*
 * Shows a loading animation while the scene at build index 1 loads in the background. A "Player"
 * child runs left to right across the camera view and wraps around, and a text's alpha pulses.
 * Scene activation is held back until the logo's anchored y drops below -50, so the switch waits
 * on that position as well as on loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class LoadingScreenScript : MonoBehaviour
{
    Transform player;
    TextMeshPro loadingText;
    Color loadingTextStartColor;
    float minPos;
    float maxPos;

    RectTransform obtanixLogo;

    // Start is called before the first frame update
    void Start()
    {
        Application.targetFrameRate = 60;
        player = transform.Find("Player");

        obtanixLogo = GameObject.Find("Canvas/Logos/ObtaNix").GetComponent<RectTransform>();

        Camera c = Camera.main;
        float distance = player.position.z - c.transform.position.z;
        // The bounds lie 2.5 units past the left and right viewport edges at the player's depth,
        // so the player enters and leaves off-screen.
        minPos = c.ViewportToWorldPoint(new Vector3(0f, 0f, distance)).x - 2.5f;
        maxPos = c.ViewportToWorldPoint(new Vector3(1f, 0f, distance)).x + 2.5f;

        player.position = new Vector3(minPos, player.position.y, player.position.z);

        loadingText = transform.Find("Text").GetComponent<TextMeshPro>();
        loadingTextStartColor = loadingText.color;

        StartCoroutine(LoadMainScene());
    }

    IEnumerator LoadMainScene()
    {

        yield return new WaitForSeconds(0.2f);
        AsyncOperation asyncLoadLevel = SceneManager.LoadSceneAsync(1);

        // With activation held back, isDone stays false, so the loop keeps running until
        // allowSceneActivation is set to true.
        asyncLoadLevel.allowSceneActivation = false;

        while (!asyncLoadLevel.isDone)
        {

            // Moves at 9 units per second and jumps back to the left bound once it passes the
            // right one.
            player.position += Vector3.right * 9f * Time.deltaTime;
            if (player.position.x > maxPos)
                player.position = new Vector3(minPos, player.position.y, player.position.z);

            // Alpha is 0.75 + 0.5·sin(4t), clamped: a sine of 1 gives 1.25, clamped to 1, and a
            // sine of -1 gives 0.25.
            loadingText.color = new Color(loadingTextStartColor.r, loadingTextStartColor.g, loadingTextStartColor.b,
              Mathf.Clamp(0.75f + Mathf.Sin(Time.timeSinceLevelLoad * 4f) * 0.5f, 0.25f, 1f));
            
            if(obtanixLogo.anchoredPosition.y < -50f)
            {
                asyncLoadLevel.allowSceneActivation = true;
            }
            
            yield return null;
        }
    }

}
