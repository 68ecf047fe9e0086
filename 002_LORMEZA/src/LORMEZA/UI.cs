/*
 * Glue between the HUD, menus, money counter and GameManager.instance. Opening menus may stop
 * time, hides the HUD and shows money, while closing starts time again, restores the HUD and hides
 * money. Both are ignored during scene transitions. SetMoney fades the counter on unscaled time so
 * it works while paused. CollectG moves a collected coin to the counter, plays a coin sound,
 * increments money, mirrors it into the Yarn variable $money, and hides the counter after a delay.
 * Quit loads the main menu through Addressables or SceneManager.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Yarn.Unity;
using Object = UnityEngine.Object;

namespace LORMEZA
{
    public class UI : MonoBehaviour
    {
        public HeartContainer heartContainer;
        public DialogueViewBase speechBubble;
        public YarnBottomText bottomText;
        public Menus menus;
        public CanvasGroup hud;
        public ButtonMap buttonMap;
        public CanvasGroup moneyUI;
        public AreaCard areaCard;
        public TMP_Text moneyText, moneyGLabel;
        public RectTransform gDestination;
        public AudioSource aud;
        public Color gColor;
        public InteractPrompt interactPrompt;
        public GameObject quitBtn;
        public SettingsMenu settings;

        private void Awake()
        {
        }

        public void OpenMenus()
        {
            if (GameManager.instance.transitioning)
                return;
            // Time stops unless a current scene has a menuClaw whose conditions are met;
            // CloseMenus restarts time in every case.
            if (GameManager.instance.currentScene == null || GameManager.instance.currentScene.menuClaw == null || !GameManager.instance.currentScene.menuClaw.MeetsConditions())
                GameManager.instance.StartCoroutine(GameManager.StopTime());

            menus.Open();
            hud.gameObject.SetActive(false);

            moneyText.SetText(GameManager.instance.money.ToString());
            SetMoney(true);
        }

        public void CloseMenus()
        {
            if (GameManager.instance.transitioning)
                return;
            GameManager.instance.StartCoroutine(GameManager.StartTime());
            
            menus.Close(true);
            hud.gameObject.SetActive(true);
            SetMoney(false);
        }

        public void Wishlist()
        {   
            // Opens a store page in the system browser.
            Application.OpenURL("https://store.steampowered.com/app/2428450/");
        }

        public void Quit()
        {
            // timeScale is reset to 1 so the loaded scene does not start paused.
            Time.timeScale = 1;
            if (GameManager.instance.useAddressables)
            {
                Addressables.LoadSceneAsync(GameManager.instance.sharedData.scenes["mainMenu"]);
            }
            else
            {
                SceneManager.LoadSceneAsync("mainMenu");
            }
        }

        public void SetMoney(bool show)
        {
            if (show)
            {
                var money = GameManager.instance.money;
                moneyText.SetText(money.ToString());
                
                // Fades run only when not already at the target alpha; SetUpdate(true) ignores
                // timeScale so they play while paused.
                if(moneyUI.alpha < 1)
                    moneyUI.DOFade(1, .5f).SetUpdate(true);
            }
            else
            {
                if(moneyUI.alpha > 0)
                    moneyUI.DOFade(0, .5f).SetUpdate(true);
            }
        }

        public async Awaitable CollectG(MoneyG g)
        {
            SetMoney(true);
            g.gameObject.layer = 11;
            g.transform.DOLocalRotate(Vector3.zero, 1);
            // Parenting the coin to the camera keeps its flight fixed relative to the view. The
            // counter's position is taken as a screen point at depth 25 and converted to
            // camera-local space.
            g.transform.parent = Camera.main.transform;
            Vector3 destinationWorld = new Vector3(gDestination.transform.position.x, gDestination.transform.position.y, 25);
            Vector3 destinationMainCam = Camera.main.ScreenToWorldPoint(destinationWorld);
            Vector3 destinationLocal = Camera.main.transform.InverseTransformPoint(destinationMainCam);
            
            g.transform.DOLocalMove(destinationLocal, 1f).SetEase(Ease.InOutQuad);

            // The one-second wait matches the move tween, so the sound and count change land on
            // arrival.
            await Awaitable.WaitForSecondsAsync(1f);

            // The integer Random.Range upper bound is exclusive, so this picks coin_1, coin_2 or
            // coin_3.
            var sndName = "coin_" + UnityEngine.Random.Range(1, 4); //Sound IDs start at 1.
            aud.clip = GameManager.instance.sharedData.audioClips[sndName];
            aud.Play();
            
            // The label flashes gColor and fades back to white over one second.
            moneyGLabel.color = gColor;
            moneyGLabel.DOColor(Color.white, 1);
            GameManager.instance.money++;
            SetMoney(true);
            // Yarn scripts read the same money value through this variable.
            GameManager.instance.dialogueRunner.VariableStorage.SetValue("$money", GameManager.instance.money);
            Destroy(g.gameObject);
            // The counter stays visible for two seconds after the coin lands before fading out.
            await Awaitable.WaitForSecondsAsync(2f);
            SetMoney(false);
        }
    }
}
