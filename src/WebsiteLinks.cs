using UnityEngine;

public class WebsiteLinks : MonoBehaviour
{
    public void OpenFeedbackForm()
    {
        AudioManager.instance.PlayEffect("UI_Click",1);
        if (!GlobalVariables.DemoMode)
        {
            OpenThisLink("https://forms.gle/EXAMPLE_FORM_ID");
        }
        else
        {
           OpenThisLink("https://docs.google.com/forms/d/e/EXAMPLE_DEMO_FORM_ID/viewform?usp=sf_link"); 
        }
    }

    void OpenThisLink(string link)
    {
        #if !UNITY_SERVER
            Application.OpenURL(link);
        #endif
    }

    public void OpenWebsite()
    {
        AudioManager.instance.PlayEffect("UI_Click",1);
        OpenThisLink("https://www.examplestudio.example");
    }

    public void OpenYouTube()
    {
        AudioManager.instance.PlayEffect("UI_Click",1);
        OpenThisLink("https://www.youtube.com/c/ExampleStudio");
    }

    public void OpenYTDevlog()
    {
        AudioManager.instance.PlayEffect("UI_Click",1);
        OpenThisLink("https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_ID");
    }

    public void OpenTwitter()
    {
        AudioManager.instance.PlayEffect("UI_Click",1);
        OpenThisLink("https://twitter.com/ExampleStudio");
    }

    public void OpenDiscord()
    {
        AudioManager.instance.PlayEffect("UI_Click",1);
        OpenThisLink("https://discord.gg/EXAMPLE_INVITE");
    }



    public void OpenMoreGames()
    {
        AudioManager.instance.PlayEffect("UI_Click",1);
        if (SteamIntegration.instance.BuildPlatform == GamePlatform.GOG)
            Application.OpenURL("https://www.gog.com/en/games?developers=example-studio");
            else
                Application.OpenURL("https://store.steampowered.com/developer/ExampleStudio/#browse");
    }
}
