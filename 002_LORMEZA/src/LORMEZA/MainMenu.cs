/*
 * Runs the title menu. Start resets game data, hides the HUD, reads every JSON save in the saves
 * folder under persistentDataPath, and shows the first screen. Each screen is a group that is
 * switched on while the others are switched off, and a button is selected each time so controller
 * navigation has a focus. Loading a save goes ChooseContinue, then a list item's ChooseFile, then
 * ContinueFile, which points GameManager.saveLocation at that file and loads the scene stored
 * under "$lastScene". saves and filenames are parallel lists, and activeFile indexes both.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using System.IO;
using TMPro;

namespace LORMEZA
{
    public class MainMenu : MonoBehaviour
    {
        public RectTransform firstScreen;
        public RectTransform fileSelectScreen;
        public RectTransform fileDetailsScreen;
        public RectTransform saveFileList;
        public RectTransform creditsScreen;
        public SettingsMenu settingsScreen;
        public Selectable continueBtn;
        public Selectable startBtn;
        public ScrollRect nameListScroll;
        public SaveSelectListItem saveSelectListItemPrefab;

        public TMP_Text detailsName;
        public TMP_Text detailsTime;
        public TMP_Text detailsChapter;
        public Selectable detailsContinueBtn;
        public Selectable creditsBackBtn;
        public Selectable settingsBackBtn;

        public string folder = "saves";

        List<DataStorage> saves = new List<DataStorage>();
        List<string> filenames = new List<string>();
        /// <summary>
        /// Stays -1 until ChooseFile sets it. ContinueFile and DeleteFile index with it, so they
        /// need a file to have been chosen first.
        /// </summary>
        int activeFile = -1;

        void Start()
        {
            GameManager.instance.ResetData();
            GameManager.instance.ui.hud.gameObject.SetActive(false);
            LoadSaves();
            FirstScreen();

            StartCoroutine(InitSettings());
        }

        public void FirstScreen()
        {
            firstScreen.gameObject.SetActive(true);

            // Continue appears only when at least one save loaded, and focus goes to whichever
            // first-screen button is visible.
            if (saves.Count > 0)
            {
                continueBtn.gameObject.SetActive(true);
                continueBtn.Select();
            }
            else
            {
                continueBtn.gameObject.SetActive(false);
                startBtn.Select();
            }

            fileSelectScreen.gameObject.SetActive(false);
            fileDetailsScreen.gameObject.SetActive(false);
            creditsScreen.gameObject.SetActive(false);
            settingsScreen.gameObject.SetActive(false);
        }

        IEnumerator InitSettings()
        {
            // Init runs two frames after Start instead of straight away.
            yield return null;
            yield return null;
            settingsScreen.Init();
        }

        void LoadSaves()
        {
            saves.Clear();
            filenames.Clear();

            string saveFolder = Application.persistentDataPath + "/" + folder;
            // Creating the folder on first run keeps Directory.GetFiles from throwing on a missing
            // directory.
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }

            string[] files = System.IO.Directory.GetFiles(saveFolder, "*.json");
            // Rebuilt from scratch on each load, so names from deleted saves drop out.
            GameManager.instance.otherNames = new List<string>();
            foreach (string f in files)
            {
                // Files that don't parse, parse to null or have no strings list are left out, so
                // saves and filenames stay index-aligned.
                DataStorage data = null;
                try { data = JsonUtility.FromJson<DataStorage>(File.ReadAllText(f)); }
                catch (System.ArgumentException) { }
                if (data != null && data.strings != null)
                {
                    saves.Add(data);
                    filenames.Add(f);
                    var sv = data.strings.FirstOrDefault(x => x.key == "$playerName");
                    // FirstOrDefault on the struct entry gives a default with a null value when the
                    // key is missing; neither that nor an empty name is added.
                    if (!string.IsNullOrEmpty(sv.val)) GameManager.instance.otherNames.Add(sv.val);
                }

            }
        }

        void BuildSaveFileList()
        {
            // Destroy takes effect at the end of the frame, so the old rows are still children
            // while the new ones are added.
            foreach (Transform child in saveFileList) Destroy(child.gameObject);

            GameManager.instance.otherNames = new List<string>();
            for (int i = 0; i < saves.Count; i++)
            {
                SaveSelectListItem item = Instantiate(saveSelectListItemPrefab, saveFileList);
                item.Set(saves[i], i, this);
                // The first row gets focus so the list can be navigated straight away.
                if (i == 0) item.button.Select();
            }
        }

        public void NewGame()
        {
            // Starts at the number of loaded saves and counts up past any file that exists. For
            // example, with game_0 and game_2 present the count is 2; game_2 exists, so the new
            // path is game_3.
            int fileNumber = filenames.Count;
            while (File.Exists(Application.persistentDataPath + "/" + folder + "/" + "game_" + fileNumber + ".json")) fileNumber++;
            // Only the path is chosen here; nothing is written to it.
            GameManager.saveLocation = Application.persistentDataPath + "/" + folder + "/" + "game_" + fileNumber + ".json";
            if (GameManager.instance.useAddressables)
            {
                GameManager.instance.ui.hud.gameObject.SetActive(true);
                // Both branches load the same scene, by Addressables key or by scene name. The HUD
                // is turned on before the load starts.
                Addressables.LoadSceneAsync(GameManager.instance.sharedData.scenes["intro"]);
            }
            else
            {
                GameManager.instance.ui.hud.gameObject.SetActive(true);
                SceneManager.LoadSceneAsync("intro");
            }
        }

        public void ChooseContinue()
        {
            firstScreen.gameObject.SetActive(false);
            fileSelectScreen.gameObject.SetActive(true);
            fileDetailsScreen.gameObject.SetActive(false);

            BuildSaveFileList();
        }

        public void FixScroll(int index, RectTransform selectedRT)
        {
            // Rows sit 55 units apart, and the content's y is clamped so the chosen row stays in a
            // 440-unit window. For index 10 the range is 110 to 550, so y = 0 becomes 110 and y =
            // 600 becomes 550.
            nameListScroll.content.anchoredPosition = new Vector2(nameListScroll.content.anchoredPosition.x, Mathf.Clamp(nameListScroll.content.anchoredPosition.y, 55*index - 440, 55*index));
        }

        public void ChooseFile(int fileIndex)
        {
            activeFile = fileIndex;
            fileSelectScreen.gameObject.SetActive(false);
            fileDetailsScreen.gameObject.SetActive(true);
            firstScreen.gameObject.SetActive(false);

            var name = saves[fileIndex].strings.FirstOrDefault(x => x.key == "$playerName").val;
            var time = saves[fileIndex].totalTimePlayed;
            detailsName.SetText(name);
            // The colons are escaped so they print as literal separators.
            detailsTime.SetText(time.ToString(@"hh\:mm\:ss"));
            detailsChapter.SetText("1");

            detailsContinueBtn.Select();
        }

        public void ContinueFile()
        {
            GameManager.saveLocation = filenames[activeFile];
            GameManager.instance.RestoreSave();

            // The scene name comes from the menu's own copy of the save.
            var sceneSV = saves[activeFile].strings.FirstOrDefault(x => x.key == "$lastScene");
            var doorSV = saves[activeFile].strings.FirstOrDefault(x => x.key == "$lastDoor");

            if (GameManager.instance.useAddressables)
            {
                GameManager.instance.ui.hud.gameObject.SetActive(true);
                Addressables.LoadSceneAsync(GameManager.instance.sharedData.scenes[sceneSV.val]);
            }
            else
            {
                GameManager.instance.ui.hud.gameObject.SetActive(true);
                SceneManager.LoadSceneAsync(sceneSV.val);
            }
        }

        public void Credits()
        {
            // Clearing the selection first deselects the current button before its screen is
            // hidden.
            EventSystem.current.SetSelectedGameObject(null);

            firstScreen.gameObject.SetActive(false);
            creditsScreen.gameObject.SetActive(true);
            creditsBackBtn.Select();
        }

        public void Settings()
        {
            // Settings opens over the first screen, which stays active.
            settingsScreen.gameObject.SetActive(true);
            settingsBackBtn.Select();
        }

        public void DeleteFile()
        {
            System.IO.File.Delete(filenames[activeFile]);
            // Reloading from disk brings saves, filenames and otherNames back in line with the
            // folder. With none left, FirstScreen hides Continue.
            LoadSaves();
            if (saves.Count > 0)
            {
                ChooseContinue();
            }
            else
            {
                FirstScreen();
            }
        }

        public void QuitGame()
        {
            Application.Quit();
        }
    }
}
