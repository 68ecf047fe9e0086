using System;
using System.Linq;
using LORMEZA;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

/// <summary>
/// The program's start, doing the host's part: it registers what the engine would load (the
/// GameManager prefab and the main menu scene), builds the boot scene, runs frames until the main
/// menu is up and prints what it shows.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Engine.RegisterAsset("GameManager", Prefabs.GameManager());
        Engine.RegisterScene("mainMenu", Prefabs.MainMenuScene);

        var loading = Prefabs.LoadingScene("Every letter of your name is an ability.", "Names can change.", "Read the signs.");
        // The download is the host's part: it advances a little every frame.
        Addressables.downloadProgress = 0;
        for (int frame = 1; SceneManager.GetActiveScene().name != "mainMenu"; frame++)
        {
            Addressables.downloadProgress += 0.02f;
            Engine.Step();
            if (loading && frame % 10 == 0)
                Console.WriteLine($"Loading {loading.percent.text}: {loading.messageDisplay.text}");
        }
        Engine.Step(3);

        var menu = UnityEngine.Object.FindFirstObjectByType<MainMenu>();
        Console.WriteLine("Main menu");
        foreach (Transform button in menu.firstScreen)
            if (button.gameObject.activeSelf)
                Console.WriteLine("  " + button.GetComponentInChildren<TMP_Text>(true).text);
        var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        Console.WriteLine("Selected: " + (selected ? selected.name : "nothing"));
    }
}
