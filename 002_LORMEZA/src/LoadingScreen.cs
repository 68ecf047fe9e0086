/*
 * Downloads the Addressables dependencies of the main menu scene while showing a progress bar,
 * percent text and rotating messages, then loads that scene. Start runs two coroutines side by
 * side. DownloadAssets polls the download status every frame until the Completed callback sets
 * isDone. ShuffeMessages cycles through the messages indefinitely.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using TMPro;
using LORMEZA;

public class LoadingScreen : MonoBehaviour
{
    public TMP_Text percent;
    public Image progressBar;
    public AssetReference mainMenuScene;

    [Header("Random Messages")]
    public string[] progressMessages;
    public TMP_Text messageDisplay;
    public float timePerMessage = 2;


    private void Start()
    {
        StartCoroutine(DownloadAssets());
        StartCoroutine(ShuffeMessages());
    }

    private IEnumerator DownloadAssets()
    {
        var isDone = false;
        var download = Addressables.DownloadDependenciesAsync(mainMenuScene);
        // The callback fills the bar, because the polling loop may exit before drawing the final
        // percent.
        download.Completed += handle =>
        {
            isDone = true;
            progressBar.fillAmount = 1;
        };

        yield return null;

        while(!isDone)
        {
            var downloadStatus = download.GetDownloadStatus();
            progressBar.fillAmount = downloadStatus.Percent;
            // Percent runs from 0 to 1 and is truncated, so 0.437 shows "43%".
            percent.text = $"{(int)(downloadStatus.Percent * 100)}%";
            yield return null;
        }

        yield return new WaitUntil(()=>isDone);
        Addressables.Release(download);
        Addressables.LoadSceneAsync(mainMenuScene);
    }

    private IEnumerator ShuffeMessages()
    {
        // With no messages, the coroutine ends and the display keeps whatever text it had.
        if (progressMessages == null || progressMessages.Length == 0)
            yield break;
        while (true)
        {
            // Ordering by a random key shuffles the list. Each pass reshuffles, so every message
            // is shown once per cycle, for timePerMessage seconds each.
            var randomMessages = progressMessages.OrderBy(x => Random.value).ToArray();
            foreach(var message in randomMessages)
            {
                messageDisplay.text = message;
                yield return new WaitForSeconds(timePerMessage);
            }
        }
    }
}
