/*
 * Plays the splash video and loads the next scene when it ends or when any key is pressed.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour
{
    /// <summary>
    /// Defaults to the loading scene name from TagManager and can be overridden in the inspector.
    /// </summary>
    [SerializeField] string nextSceneName = TagManager.TAG_LOADING_SCENE;
    [SerializeField] private VideoPlayer videoPlayer;

    private void Start()
    {
        // Subscribing before Play ensures the end-of-clip callback is in place when playback
        // finishes.
        videoPlayer.loopPointReached += OnVideoEnd;
        videoPlayer.Play();
    }

    private void OnVideoEnd(VideoPlayer vp)
    {
        SceneManager.LoadScene(nextSceneName);
    }

    void Update()
    {
        if (Input.anyKeyDown)
        {
            SceneManager.LoadScene(nextSceneName);
        }
    }
}
