/*
 * End-of-demo screen that selects its default control on Awake so controller input works at once.
 * It can open an external store page in the browser, or return to the main menu, loaded through
 * Addressables or by scene name depending on GameManager's useAddressables flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using LORMEZA;
using UnityEngine.UI;

public class DemoEndMenu : MonoBehaviour
{
    public Selectable defaultSelect;

    void Awake()
    {
        defaultSelect.Select();
    }
    public void Wishlist()
    {
        Application.OpenURL("https://store.steampowered.com/app/2428450/");
    }

    public void ToMainMenu()
    {
        if(GameManager.instance.useAddressables)
            Addressables.LoadSceneAsync(GameManager.instance.sharedData.scenes["mainMenu"]);
        else
            SceneManager.LoadSceneAsync("mainMenu");
    }
}
