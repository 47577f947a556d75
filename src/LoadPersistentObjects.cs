/*
 * Keeps the first instance as a static singleton and destroys later copies; only that first
 * instance additively loads the PersistentObjects scene in Awake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadPersistentObjects : MonoBehaviour
{
   public static LoadPersistentObjects instance;

    private void Awake()
    {
        if(instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;

        SceneManager.LoadScene("PersistentObjects", LoadSceneMode.Additive);

    }
}
