/*
 * Keeps this object's Canvas camera set to the current main camera, both at start and after every
 * scene load.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class SceneChangeCameraUpdate : MonoBehaviour
{
    void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        GetComponent<Canvas>().worldCamera = Camera.main;
    }
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        GetComponent<Canvas>().worldCamera = Camera.main;
    }
}
