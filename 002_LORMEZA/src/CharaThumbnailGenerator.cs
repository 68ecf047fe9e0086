/*
 * Renders each character in the shared data through a camera into a 400x400 render texture and
 * saves one PNG thumbnail per character. Generate starts an async loop that rebuilds the preview
 * character from each entry's chosen options, waits briefly, then snaps the camera's target
 * texture.
 */
using System.IO;
using UnityEngine;

public class CharaThumbnailGenerator : MonoBehaviour
{
    public Camera cam;
    public CharacterCreator.CreatedCharacter chara;
    public LORMEZA.SharedData data;
    public string folder;

    public void Generate() {
        GenerateThumbnails();
    }

    private async void GenerateThumbnails() {
        RenderTexture rt = new RenderTexture(400, 400, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);

        cam.targetTexture = rt;
        foreach (var character in data.characters) {
            chara.Generate(character.Value.chosenOptions);

            // Waiting 0.1 s lets the camera render the rebuilt character before its pixels are
            // read.
            await Awaitable.WaitForSecondsAsync(.1f);

            // Take picture
            SnapPhoto(character.Value.charaName);

            await Awaitable.WaitForSecondsAsync(.1f);
        }
    }

    private void SnapPhoto(string charaName) {
        RenderTexture currentActiveRT = RenderTexture.active;
        RenderTexture.active = cam.targetTexture;
        Texture2D snap = new Texture2D(cam.targetTexture.width, cam.targetTexture.height, TextureFormat.ARGB32, false);
        snap.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
        snap.Apply();

        var bytes = snap.EncodeToPNG();
        Destroy(snap);
        File.WriteAllBytes($"{Application.dataPath}\\{folder}\\thumb_{charaName}.png", bytes);
        // Restores the previously active render texture so other rendering is unaffected.
        RenderTexture.active = currentActiveRT;
    }
}
